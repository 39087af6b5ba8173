using static Torvonix.Player.Render;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.UI;

namespace VideoRender.Client
{
    /// <summary>
    /// The fisheye view item's settings in the smart client's setup mode: its camera, the camera's
    /// install mode and its lens angle.
    /// </summary>
    public class VideoRenderPropertiesUserControl : PropertiesUserControl
    {
        private readonly VideoRenderViewItemManager mViewItemManager;
        private readonly ItemPickerUserControl mCameraPicker = new ItemPickerUserControl();
        private readonly ComboBox mInstallTypeComboBox = new ComboBox();
        private readonly NumericUpDown mLensAngleNumericUpDown = new NumericUpDown();

        public VideoRenderPropertiesUserControl(VideoRenderViewItemManager viewItemManager)
        {
            mViewItemManager = viewItemManager;
            mCameraPicker.Dock = DockStyle.Fill;
            mCameraPicker.SingleSelect = true;
            mCameraPicker.ServerTabVisible = false;
            mInstallTypeComboBox.Dock = DockStyle.Top;
            mInstallTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (InstallType installType in Enum.GetValues(typeof(InstallType)))
            {
                mInstallTypeComboBox.Items.Add(installType);
            }
            mLensAngleNumericUpDown.Dock = DockStyle.Top;
            mLensAngleNumericUpDown.Maximum = 360;
            // Docked controls are laid out from the last added: the install mode comes first, the
            // camera picker fills the rest.
            Controls.Add(mCameraPicker);
            Controls.Add(new Label { Text = "Camera", Dock = DockStyle.Top });
            Controls.Add(mLensAngleNumericUpDown);
            Controls.Add(new Label { Text = "Lens angle", Dock = DockStyle.Top });
            Controls.Add(mInstallTypeComboBox);
            Controls.Add(new Label { Text = "Install mode", Dock = DockStyle.Top });
        }

        public override void Init()
        {
            mCameraPicker.ItemsToSelectFromGroup = Configuration.Instance.GetItemsByKind(Kind.Camera);
            if (mViewItemManager.SelectedCamera != null)
            {
                mCameraPicker.ItemsSelected = new List<Item> { mViewItemManager.SelectedCamera };
            }
            mInstallTypeComboBox.SelectedItem = mViewItemManager.FisheyeMode;
            mLensAngleNumericUpDown.Value = mViewItemManager.FishEyeFOVAngle;
        }

        public override void Save()
        {
            // With no camera checked the view item keeps the camera it has.
            Item camera = mCameraPicker.ItemsSelected.FirstOrDefault();
            if (camera != null)
            {
                mViewItemManager.SelectedCamera = camera;
            }
            mViewItemManager.FisheyeMode = (InstallType)mInstallTypeComboBox.SelectedItem;
            mViewItemManager.FishEyeFOVAngle = (int)mLensAngleNumericUpDown.Value;
            // The view item takes the new camera and settings as when the host loads its properties.
            mViewItemManager.PropertiesLoaded();
        }
    }
}
