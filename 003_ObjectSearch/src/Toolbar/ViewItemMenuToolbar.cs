/*
 * Adds a "Show view item menu" action to the toolbar of built-in camera view items, always placed
 * in the overflow. It shows only in the Live and Playback workspaces in the Normal state. The
 * constructor stores the id and builds one recolored camera icon. Init sets where the toolbar may
 * appear, and GenerateViewItemToolbarPluginInstance hands that same icon to each
 * ViewItemMenuToolbarPluginInstance it creates.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace ObjectSearch.Toolbar
{
    internal class ViewItemMenuToolbar : ViewItemToolbarPlugin
    {
        public override Guid Id => _id;

        public override string Name => "Show view item menu";

        /// <summary>
        /// Starts as Guid.Empty and is replaced by the id given to the constructor, which Id then
        /// returns.
        /// </summary>
        private Guid _id = Guid.Empty;

        private System.Windows.Media.Imaging.BitmapImage _ico;

        public ViewItemMenuToolbar(Guid id)
        {
            _id = id;
            System.Windows.Media.Imaging.BitmapImage source = ObjectSearch.Base.MsBitmap.LoadBitmapImage("png24-camera.png");
            // The icon is built once per plugin, so every generated instance holds a reference to
            // this same bitmap instead of loading its own copy.
            _ico = ObjectSearch.Base.MsBitmap.RecolorBitmapImage(source, System.Drawing.Color.Black, System.Drawing.Color.FromArgb(224, 224, 224), 50);
        }

        public override ToolbarPluginOverflowMode ToolbarPluginOverflowMode => ToolbarPluginOverflowMode.AlwaysInOverflow;

        public override ToolbarPluginType ToolbarPluginType => ToolbarPluginType.Action;

        public override void Init()
        {
            // Each placement list holds a single set of allowed values, so the button is offered
            // only on camera view items, only in Live or Playback, and only in
            // WorkSpaceState.Normal.
            ViewItemToolbarPlaceDefinition.ViewItemIds =
                new List<Guid> { ViewAndLayoutItem.CameraBuiltinId };
            ViewItemToolbarPlaceDefinition.WorkSpaceIds =
                new List<Guid> { ClientControl.LiveBuildInWorkSpaceId, ClientControl.PlaybackBuildInWorkSpaceId };
            ViewItemToolbarPlaceDefinition.WorkSpaceStates =
                new List<WorkSpaceState> { WorkSpaceState.Normal };
        }

        public override void Close()
        {
        }

        public override ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance()
        {
            // A new instance is created on every call, but all instances share _ico.
            return new ViewItemMenuToolbarPluginInstance(_ico);
        }
    }
}
