/*
 * Declares the plugin to the VideoOS platform: its identity, its icon, the background plugin and
 * action manager it provides, and the admin tree nodes for cameras, actions and presets. The
 * static constructor runs first. It picks the plugin and background ids from VersionInfo.r_oem and
 * creates the shared ConfigAssistant and CameraLPR instances that other classes reach through
 * their Instance fields. Init then builds the background plugin list and action manager, and Close
 * empties that list.
 */
using System;
using System.Collections.Generic;

using VideoOS.Platform.RuleAction;

namespace ObjectBackground
{
    public class ObjectBackgroundPluginDef : VideoOS.Platform.PluginDefinition
    {
        /// <summary>
        /// Set in Init from the platform's image list; Icon returns null until then, and item nodes
        /// built before Init hold null images.
        /// </summary>
        private static System.Drawing.Image topTreeNodeImage = null;

        private List<VideoOS.Platform.Background.BackgroundPlugin> _backgroundPlugins = null;
        private VideoOS.Platform.RuleAction.ActionManager _actionManager = null;
        private List<VideoOS.Platform.Admin.ItemNode> _itemNodes = null;

        /// <summary>
        /// Chosen in the static constructor; for r_oem values other than 0 or 1, both stay
        /// Guid.Empty.
        /// </summary>
        public static Guid pluginId = Guid.Empty;
        public static Guid backgroundId = Guid.Empty;

        public override Guid Id
        {
            get { return pluginId; }
        }

        public override string Name
        {
            get { return RalvaRio.Common.SharedNodeName; }
        }

        public override string Manufacturer
        {
            get { return RalvaRio.Common.ManufacturerName; }
        }

        public override string VersionString
        {
            get { return RalvaRio.Common.GetVersionString(); }
        }

        public override System.Drawing.Image Icon
        {
            get { return topTreeNodeImage; }
        }

        public override List<VideoOS.Platform.Background.BackgroundPlugin> BackgroundPlugins
        {
            get { return _backgroundPlugins; }
        }

        public override VideoOS.Platform.RuleAction.ActionManager ActionManager
        {
            get { return _actionManager; }
        }

        /// <summary>
        /// Adds one admin tree node per item manager, with the same image for both states, the
        /// AccessControl category and many items allowed of that kind.
        /// </summary>
        void addItemManager(ObjectBackground.Admin.MsItemManager itemManager)
        {
            _itemNodes.Add(new VideoOS.Platform.Admin.ItemNode(itemManager.KindId,
                        Guid.Empty,
                        itemManager.ItemName,
                        topTreeNodeImage,
                        itemManager.ItemName,
                        topTreeNodeImage,
                        VideoOS.Platform.Admin.Category.AccessControl,
                        true,
                        VideoOS.Platform.Admin.ItemsAllowed.Many,
                        itemManager,
                        null));
        }

        public override List<VideoOS.Platform.Admin.ItemNode> ItemNodes
        {
            get
            {
                // Built once on first access and cached, so later calls return the same list.
                if (_itemNodes != null)
                {
                    return _itemNodes;
                }

                _itemNodes = new List<VideoOS.Platform.Admin.ItemNode>();
                // All three managers share one plugin id and differ only in kind id and display
                // name.
                addItemManager(new ObjectBackground.Admin.MsItemManager { PluginId = RalvaRio.Common.ItemPluginId, KindId = RalvaRio.Common.ItemCamKindId, ItemName = "Camera" });
                addItemManager(new ObjectBackground.Admin.MsItemManager { PluginId = RalvaRio.Common.ItemPluginId, KindId = RalvaRio.Common.ItemActionKindId, ItemName = "Action" });
                addItemManager(new ObjectBackground.Admin.MsItemManager { PluginId = RalvaRio.Common.ItemPluginId, KindId = RalvaRio.Common.ItemPresetKindId, ItemName = "Preset" });

                return _itemNodes;
            }
        }

        /// <summary>
        /// Runs once before any member of this class is used, so Common.Init has run and the shared
        /// instances exist before Init.
        /// </summary>
        static ObjectBackgroundPluginDef()
        {
            RalvaRio.Common.Init();
            switch (VersionInfo.r_oem)
            {
                case 0:
                    pluginId = new Guid("EAE5C5AB-CCC1-4657-B302-9F6C83DD8A4A");
                    backgroundId = new Guid("CB111E2E-19A3-413B-B022-98DACC2753DF");
                    break;
                case 1:
                    pluginId = new Guid("77E7C604-9570-44BF-8A78-D138558F0E90");
                    backgroundId = new Guid("349A40C3-2EAA-4104-A2E7-73A8A1BD5D2D");
                    break;
            }

            Background.ConfigAssistant.Instance = new Background.ConfigAssistant();
            Background.CameraLPR.Instance = new Background.CameraLPR();
        }

        public override void Init()
        {
            VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ObjectBackgroundPluginDef), false, "Init", "start", null);
            topTreeNodeImage = VideoOS.Platform.UI.Util.ImageList.Images[VideoOS.Platform.UI.Util.PluginIx];

            try
            {
                // Initialization of the plugin.
                _backgroundPlugins = new List<VideoOS.Platform.Background.BackgroundPlugin>();
                // An exception here is logged and Init still returns, so any list or manager not
                // yet assigned stays null.
                _backgroundPlugins.Add(new Background.EventTracerBackgroundPlugin());
                _actionManager = new PluginActionManager();
            }
            catch (Exception ex)
            {
                VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ObjectBackgroundPluginDef), false, "Init", ex.ToString(), null);
            }
        }

        public override void Close()
        {
            VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ObjectBackgroundPluginDef), false, "Close", "", null);
            // Shut down the plugin
            _backgroundPlugins.Clear();
        }
    }
}
