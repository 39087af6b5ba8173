using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace VideoRender.Client
{
    /// <summary>
    /// Plugin entry point of the fisheye view: it hands the smart client the view item plugin and
    /// the two view item toolbar buttons, and holds the ids and the message data they share.
    /// </summary>
    public class VideoRenderDefinition : PluginDefinition
    {
        public static Guid PluginId = new Guid("6B0E3F51-2C4A-4E7B-9D3A-5F1C8E2A7B40");
        public static Guid ViewItemPluginId = new Guid("0F4D6A2B-8E1C-4B3F-A7D5-2C9E6B1F3A84");
        public static Guid ToolbarCopyPluginId = new Guid("9C2E5B7A-3D1F-4A6E-8B4C-7E0D2F5A1C93");
        public static Guid ToolbarSettingPluginId = new Guid("4A7C1E9D-6B2F-4D8A-9E3B-1F5C7A0D2E68");

        public const string CopyToClipboardButtonId = "VideoRender.CopyToClipboardButton";
        public const string SettingButtonId = "VideoRender.SettingButton";

        /// <summary>
        /// Sent by both toolbar buttons; show is read only for the settings button.
        /// </summary>
        public class SettingButtonMessageData
        {
            public FQID ViewItemInstanceFQID { get; set; }
            public FQID WindowFQID { get; set; }
            public bool show { get; set; }
        }

        private List<ViewItemPlugin> _viewItemPlugins = new List<ViewItemPlugin>();
        private List<ViewItemToolbarPlugin> _viewItemToolbarPlugins = new List<ViewItemToolbarPlugin>();

        static VideoRenderDefinition()
        {
            RalvaRio.Common.Init();
        }

        public override Guid Id
        {
            get { return PluginId; }
        }

        public override string Name
        {
            get { return RalvaRio.Common.SharedNodeName + " Fisheye Dewarping"; }
        }

        public override string Manufacturer
        {
            get { return RalvaRio.Common.ManufacturerName; }
        }

        public override string VersionString
        {
            get { return RalvaRio.Common.GetVersionString(); }
        }

        public override List<ViewItemPlugin> ViewItemPlugins
        {
            get { return _viewItemPlugins; }
        }

        public override List<ViewItemToolbarPlugin> ViewItemToolbarPlugins
        {
            get { return _viewItemToolbarPlugins; }
        }

        public override void Init()
        {
            // The view item plugin's managers hold the settings button, so the view can uncheck it
            // in setup mode.
            ViewItemToolBarSettingButton settingButton = new ViewItemToolBarSettingButton();
            _viewItemPlugins.Add(new VideoRenderViewItemPlugin(settingButton));
            _viewItemToolbarPlugins.Add(new ViewItemToolBarCopyToClipboardButton());
            _viewItemToolbarPlugins.Add(settingButton);
        }

        public override void Close()
        {
            _viewItemPlugins.Clear();
            _viewItemToolbarPlugins.Clear();
        }
    }
}
