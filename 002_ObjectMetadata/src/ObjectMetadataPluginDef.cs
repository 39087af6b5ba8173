/*
 * Registers this plugin with the VideoOS platform and builds its administration tree. The static
 * constructor runs shared initialization, picks OEM-specific GUIDs, loads images and creates the
 * DeviceAssistant singleton. ItemNodes builds the node list once, calling init() first so that the
 * administrator-role check has set IsAdmin before the admin-only nodes are decided. Init also runs
 * that check and creates the background plugin list. GenerateUserControl hands out a cached help
 * page, and Close logs, clears the background plugins and disposes that page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using RalvaRio;

namespace ObjectMetadata
{
    public class ObjectMetadataPluginDef : PluginDefinition
    {
        /// <summary>
        /// Static and assigned once in the static constructor from the loaded image set; Icon
        /// returns it.
        /// </summary>
        private static Image _topTreeNodeImage;
        /// <summary>
        /// Static so the role lookup in init() runs at most once per process, although both Init
        /// and ItemNodes call it.
        /// </summary>
        private static bool isInit;

        /// <summary>
        /// Null until Init runs; BackgroundPlugins returns whatever is stored here.
        /// </summary>
        private List<VideoOS.Platform.Background.BackgroundPlugin> _backgroundPlugins;
        /// <summary>
        /// Null until ItemNodes is first read, then reused.
        /// </summary>
        private List<ItemNode> _itemNodes;

        // Background plugin
        public static Guid BackgroundPluginId;

        // Per-camera Event Subscription node
        public static Guid NodeEventKindId;

        // LPR Watch List configuration node
        public static Guid LPRWatchKindId;

        // Plugin Properties tree node (admin-only, plugin-level settings - not tied to a camera)
        public static Guid PluginConfigKindId;

        public override Guid Id => RalvaRio.Common.ItemPluginId;

        public override AdminPlacementHint AdminPlacementHint => AdminPlacementHint.RootAndItemNodeChildren;

        public override string Name => RalvaRio.Common.SharedNodeName; // 用于配置树节点

        public override string Manufacturer => RalvaRio.Common.ManufacturerName;

        public override string VersionString => RalvaRio.Common.GetVersionString();

        public override Image Icon => _topTreeNodeImage;

        public override bool UserControlFillEntirePanel => false; // 显示插件状态控件

        public override List<VideoOS.Platform.Background.BackgroundPlugin> BackgroundPlugins => _backgroundPlugins;

        // 插件节点 - Root
        public override List<ItemNode> ItemNodes
        {
            get
            {
                // The list is built once. IsAdmin is read only during this first build, so later
                // changes to it do not alter the tree.
                if (_itemNodes != null) { return _itemNodes; }

                _itemNodes = new List<ItemNode>();
                // Must come before the IsAdmin checks below, so that they see the result of the
                // role lookup even when ItemNodes is read before Init has been called.
                init();

                // Each node gets its own manager, whose NewUserControl factory builds the control
                // for that node; NodeName is passed to ItemNode twice.
                var nodeManager = new Admin.MsNodeManager()
                {
                    NodeName = "Device Assistant",
                    NewUserControl = () => { return new Admin.CameraItemControl(); },
                };
                _itemNodes.Add(new ItemNode(
                    RalvaRio.Common.NodeCamKindId,
                    Guid.Empty,
                    nodeManager.NodeName,
                    Common.MsImage.Png32Camera,
                    nodeManager.NodeName,
                    Common.MsImage.Png32Camera,
                    Category.CustomItems,
                    true, ItemsAllowed.None, nodeManager));

                // Action Management and Event Subscriptions are added only for administrators.
                if (Background.DeviceAssistant.Instance.IsAdmin)
                {
                    nodeManager = new Admin.MsNodeManager()
                    {
                        NodeName = "Action Management",
                        NewUserControl = () => { return new Admin.CameraActionControl(); },
                    };
                    _itemNodes.Add(new ItemNode(
                        RalvaRio.Common.NodeActionKindId,
                        Guid.Empty,
                        nodeManager.NodeName,
                        Common.MsImage.Png24Action,
                        nodeManager.NodeName,
                        Common.MsImage.Png24Action,
                        Category.CustomItems,
                        true, ItemsAllowed.None, nodeManager));

                    nodeManager = new Admin.MsNodeManager()
                    {
                        NodeName = "Event Subscriptions",
                        NewUserControl = () => { return new Admin.CameraEventControl(); },
                    };
                    _itemNodes.Add(new ItemNode(
                        NodeEventKindId,
                        Guid.Empty,
                        nodeManager.NodeName,
                        Common.MsImage.Png24EventSubscription,
                        nodeManager.NodeName,
                        Common.MsImage.Png24EventSubscription,
                        Category.CustomItems,
                        true, ItemsAllowed.None, nodeManager));
                }

                // LPR Watch List
                nodeManager = new Admin.MsNodeManager()
                {
                    NodeName = "LPR Watch List",
                    NewUserControl = () => { return new Admin.LPRWatchListControl(); },
                };
                // The LPR Watch List node is added for every user, between the two admin-only
                // blocks.
                _itemNodes.Add(new ItemNode(
                    LPRWatchKindId,
                    Guid.Empty,
                    nodeManager.NodeName,
                    Common.MsImage.Png24LprWatch,
                    nodeManager.NodeName,
                    Common.MsImage.Png24LprWatch,
                    Category.CustomItems,
                    true, ItemsAllowed.None, nodeManager));

                // Plugin Properties (admin-only; plugin-level settings)
                if (Background.DeviceAssistant.Instance.IsAdmin)
                {
                    nodeManager = new Admin.MsNodeManager()
                    {
                        NodeName = "Plugin Properties",
                        NewUserControl = () => { return new Admin.PulginConfigControl(); },
                    };
                    // Plugin Properties is appended last and, like the other admin nodes, only
                    // when IsAdmin is true.
                    _itemNodes.Add(new ItemNode(
                        PluginConfigKindId,
                        Guid.Empty,
                        nodeManager.NodeName,
                        Common.MsImage.Png24PluginProp,
                        nodeManager.NodeName,
                        Common.MsImage.Png24PluginProp,
                        Category.CustomItems,
                        true, ItemsAllowed.None, nodeManager));
                }

                return _itemNodes;
            }
        }

        #region static constructor & init

        /// <summary>
        /// Runs once before the type is first used, so the GUIDs, the icon and
        /// DeviceAssistant.Instance are ready before any instance member reads them.
        /// </summary>
        static ObjectMetadataPluginDef()
        {
            RalvaRio.Common.Init();
            // OEM-versioned IDs
            switch (VersionInfo.r_oem)
            {
                // Only OEM values 0 and 1 are mapped; for any other value the four GUIDs keep
                // their default Guid.Empty.
                case 0:
                    BackgroundPluginId = new Guid("13E49363-49CE-47B2-9D51-12B9EA6AC1A8");
                    NodeEventKindId = new Guid("97A580C6-87D0-4550-9252-ECCBA8215C2D");
                    LPRWatchKindId = new Guid("8924B4B8-C363-4140-B01D-93D4B74758FE");
                    PluginConfigKindId = new Guid("5D76DAD2-FA48-4BDF-A534-E2BB2C40FD1B");
                    break;
                case 1:
                    BackgroundPluginId = new Guid("A21C2EB7-07FB-4350-8A6C-A24791F653FA");
                    NodeEventKindId = new Guid("C85F148C-8D69-4282-8208-B22EEE1D3D4E");
                    LPRWatchKindId = new Guid("B6CA7602-817A-4A5B-8164-DA44DA6CD892");
                    PluginConfigKindId = new Guid("5C8A14FA-5629-40E1-99E7-4535FF97C9E3");
                    break;
            }
            // Images must be loaded before Png32Manufacturer is read on the next line.
            Common.MsImage.LoadImages();
            _topTreeNodeImage = Common.MsImage.Png32Manufacturer;

            // Created here so that init() has an instance on which to set IsAdmin, and ItemNodes
            // has one to read it from.
            Background.DeviceAssistant.Instance = new Background.DeviceAssistant();
        }

        private void init()
        {
            if (isInit) return;
            // The flag is set before the lookups, so if they throw, the check is not tried again.
            isInit = true;

            // Get login settings for admin check
            var loginSettings = VideoOS.Platform.Login.LoginSettingsCache.GetLoginSettings(
                VideoOS.Platform.EnvironmentManager.Instance.MasterSite);

            // Administrative role check
            var allRoles = new VideoOS.Platform.ConfigurationItems.RoleFolder();
            // Keyed by the role's configuration Guid so that membership entries can be matched by
            // lookup.
            var allAdminGUIDs = new Dictionary<Guid, VideoOS.Platform.ConfigurationItems.Role>();
            foreach (var role in allRoles.Roles)
            {
                if (role.RoleType == "Adminstrative")
                {
                    allAdminGUIDs.Add(((VideoOS.Platform.ConfigurationItems.IConfigurationItem)role).Guid, role);
                }
            }

            // GroupMemberShip entries that do not parse as a Guid are skipped; the first one
            // naming an administrative role sets IsAdmin and ends the loop. Nothing here resets
            // IsAdmin to false.
            foreach (string str in loginSettings.GroupMemberShip)
            {
                if (!Guid.TryParse(str, out Guid userRoleId)) { continue; }
                if (allAdminGUIDs.ContainsKey(userRoleId))
                {
                    Background.DeviceAssistant.Instance.IsAdmin = true;
                    break;
                }
            }
        }

        #endregion

        #region Lifecycle

        public override void Init()
        {
            init();
            // Each call creates a new list holding one background plugin.
            _backgroundPlugins = new List<VideoOS.Platform.Background.BackgroundPlugin>()
            {
                new Background.MsBackgroundPlugin(),
            };
            EnvironmentManager.Instance.Log(false, "ObjectMetadata plugin", "Init");
        }

        public override void Close()
        {
            EnvironmentManager.Instance.Log(false, "ObjectMetadata plugin", "Close");
            _backgroundPlugins.Clear();

            // Disposes the cached help page so that GenerateUserControl builds a new one next
            // time.
            if (_nodeInfoControl != null)
            {
                _nodeInfoControl.Dispose();
                _nodeInfoControl = null;
            }
        }

        #endregion

        #region GenerateUserControl

        private UserControl _nodeInfoControl;

        public override UserControl GenerateUserControl()
        {
            // A page that was disposed elsewhere is replaced rather than handed out again.
            if (_nodeInfoControl == null || _nodeInfoControl.IsDisposed)
            {
                _nodeInfoControl = new Admin.HelpPage();
            }
            return _nodeInfoControl;
        }

        #endregion
    }
}
