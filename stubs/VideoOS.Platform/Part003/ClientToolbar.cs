// Stands in for the host SDK's smart-client toolbar types (VideoOS.Platform.Client: view-item toolbar
// plug-ins and their instances, where they are placed) and the icon sources they show
// (VideoOS.Platform.UI.Controls). Shared by 003 and 004. The host places an instance on each matching
// view item, calls Init(viewItemInstance, window), Activate() on a click and OnIsCheckedChanged() when
// an Auxiliary button is toggled.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace VideoOS.Platform.Client
{
    public enum ToolbarPluginOverflowMode
    {
        AlwaysInOverflow,
    }

    public enum ToolbarPluginType
    {
        Action,
        Auxiliary,
    }

    public enum WorkSpaceState
    {
        Normal,
    }

    public partial class ClientControl
    {
        public static readonly Guid LiveBuildInWorkSpaceId = new Guid("5b8e6c4a-0c9e-4d57-8c2a-1f0d1c3a7e01");
        public static readonly Guid PlaybackBuildInWorkSpaceId = new Guid("5b8e6c4a-0c9e-4d57-8c2a-1f0d1c3a7e02");
    }

    public partial class ViewAndLayoutItem
    {
        public static readonly Guid CameraBuiltinId = new Guid("5b8e6c4a-0c9e-4d57-8c2a-1f0d1c3a7e10");
    }

    /// <summary>Where the host shows a view-item toolbar plug-in: empty lists mean everywhere.</summary>
    public class ViewItemToolbarPlaceDefinition
    {
        public List<Guid> ViewItemIds { get; set; } = new List<Guid>();
        public List<Guid> WorkSpaceIds { get; set; } = new List<Guid>();
        public List<WorkSpaceState> WorkSpaceStates { get; set; } = new List<WorkSpaceState>();
    }

    public abstract class ViewItemToolbarPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract ToolbarPluginOverflowMode ToolbarPluginOverflowMode { get; }
        public abstract ToolbarPluginType ToolbarPluginType { get; }
        public ViewItemToolbarPlaceDefinition ViewItemToolbarPlaceDefinition { get; } = new ViewItemToolbarPlaceDefinition();
        public abstract void Init();
        public abstract void Close();
        public abstract ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance();
    }

    public abstract class ViewItemToolbarPluginInstance
    {
        public string Title { get; set; }
        public string Tooltip { get; set; }
        public VideoOS.Platform.UI.Controls.VideoOSIconSourceBase IconSource { get; set; }

        private bool _isChecked;
        /// <summary>Set by the host when the user toggles an Auxiliary button; a change calls OnIsCheckedChanged.</summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                OnIsCheckedChanged();
            }
        }

        public virtual void Init(Item viewItemInstance, Item window) { }
        public virtual void Activate() { }
        public virtual void OnIsCheckedChanged() { }
        public abstract void Close();
    }
}

namespace VideoOS.Platform.UI.Controls
{
    public abstract class VideoOSIconSourceBase
    {
    }

    public class VideoOSIconBitmapSource : VideoOSIconSourceBase
    {
        public ImageSource BitmapSource { get; set; }
    }

    public class VideoOSIconBuiltInSource : VideoOSIconSourceBase
    {
        public enum Icons
        {
            CopyToClipboard,
            Setup,
        }

        public Icons Icon { get; set; }
    }
}

namespace VideoOS.Platform
{
    public abstract partial class PluginDefinition
    {
        /// <summary>The smart client asks each definition for its view-item toolbar plug-ins after Init.</summary>
        public virtual List<Client.ViewItemToolbarPlugin> ViewItemToolbarPlugins => new List<Client.ViewItemToolbarPlugin>();
    }
}
