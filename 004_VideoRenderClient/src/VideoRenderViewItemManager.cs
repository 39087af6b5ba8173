using static Torvonix.Player.Render;
using System;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace VideoRender.Client
{
    /// <summary>
    /// Keeps one fisheye view item's settings as its view item properties, and builds its view with
    /// the fisheye settings panel.
    /// </summary>
    public class VideoRenderViewItemManager : ViewItemManager
    {
        private Item mSelectedCamera;
        /// <summary>
        /// The settings toolbar button, shared by every fisheye view item.
        /// </summary>
        public ViewItemToolBarSettingButton mSettingButton;

        public event EventHandler PropertyChangedEvent;

        public VideoRenderViewItemManager(ViewItemToolBarSettingButton settingButton)
            : base("VideoRenderViewItemManager")
        {
            mSettingButton = settingButton;
        }

        public override void PropertiesLoaded()
        {
            Guid cameraId;
            mSelectedCamera = null;
            if (Guid.TryParse(GetProperty("SelectedGUID"), out cameraId))
            {
                mSelectedCamera = Configuration.Instance.GetItem(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, cameraId, FolderType.No, Kind.Camera));
            }
            PropertyChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Set by the properties control; the view item takes the camera on PropertiesLoaded.
        /// </summary>
        public Item SelectedCamera
        {
            get { return mSelectedCamera; }
            set
            {
                SetProperty("SelectedGUID", value.FQID.ObjectId.ToString());
                SaveProperties();
            }
        }

        /// <summary>
        /// The layout picked in the settings panel; 1O until one is picked.
        /// </summary>
        public DisplayType DisplayType
        {
            get
            {
                DisplayType displayType;
                return Enum.TryParse(GetProperty("DisplayType"), out displayType) ? displayType : DisplayType.OriginFrame;
            }
            set
            {
                SetProperty("DisplayType", value.ToString());
                SaveProperties();
            }
        }

        /// <summary>
        /// The display mode handed to the renderer: the layout picked in the settings panel.
        /// </summary>
        public DisplayType FisheyeDisplayType
        {
            get { return DisplayType; }
        }

        public bool FishEyeEnable
        {
            get
            {
                bool enable;
                return bool.TryParse(GetProperty("FishEyeEnable"), out enable) && enable;
            }
            set
            {
                SetProperty("FishEyeEnable", value.ToString());
                SaveProperties();
            }
        }

        /// <summary>
        /// The renderer's PTZ position, saved when the user lets go of the image.
        /// </summary>
        public string FishEyePtz
        {
            get { return GetProperty("FishEyePtz") ?? ""; }
            set
            {
                SetProperty("FishEyePtz", value);
                SaveProperties();
            }
        }

        public InstallType FisheyeMode
        {
            get
            {
                InstallType installType;
                return Enum.TryParse(GetProperty("FisheyeMode"), out installType) ? installType : InstallType._Ceiling;
            }
            set
            {
                SetProperty("FisheyeMode", value.ToString());
                SaveProperties();
            }
        }

        public int FishEyeFOVAngle
        {
            get
            {
                int angle;
                return int.TryParse(GetProperty("FishEyeFOVAngle"), out angle) ? angle : 180;
            }
            set
            {
                SetProperty("FishEyeFOVAngle", value.ToString());
                SaveProperties();
            }
        }

        public override ViewItemWpfUserControl GenerateViewItemWpfUserControl()
        {
            return new VideoRenderViewItemWpfUserControl(this, new FishEyeControlUserControl(this));
        }

        public override PropertiesUserControl GeneratePropertiesUserControl()
        {
            return new VideoRenderPropertiesUserControl(this);
        }
    }
}
