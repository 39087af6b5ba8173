using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Search;
using RalvaRio;

namespace ObjectSearch
{
    /// <summary>
    /// Plugin entry point of the smart client's search plugin: the human and vehicle search agents,
    /// their result controls and the view item menu toolbar button.
    /// </summary>
    public class ObjectSearchPluginDef : PluginDefinition
    {
        public static Guid PluginId = new Guid("0B7E3A52-6C1D-4F8E-9A23-5D4C7B1E8F60");
        public static Guid HumanSearchPluginId = new Guid("4E2B9C71-0A5D-4B3E-8F16-2C7D9E0A1B34");
        public static string HumanSearchPluginName = "HumanSearchAgentPlugin";
        public static Guid VehicleSearchPluginId = new Guid("9A1C4E27-3B6F-4D58-B0E2-7F3A5C8D1E92");
        public static string VehicleSearchPluginName = "VehicleSearchAgentPlugin";
        public static Guid ViewItemMenuToolbarPluginId = new Guid("C53D8F10-7E2A-4C69-A4B1-6D0E9F2B3A75");
        /// <summary>
        /// Id of the smart client message shown when a search reaches its maximum result count.
        /// </summary>
        public static Guid MaxSearchCountGuid = new Guid("2F6A0D93-8C4B-4E17-95D3-1B7E4A6C0F28");

        private List<SearchAgentPlugin> _searchAgentPlugins;
        private List<SearchUserControlsPlugin> _searchUserControlsPlugins;
        private List<ViewItemToolbarPlugin> _viewItemToolbarPlugins;
        private MessageCommunication _messageCommunication;

        /// <summary>
        /// Common.Init runs first, so ManufacturerName is set before any search checks a camera's
        /// model against it.
        /// </summary>
        static ObjectSearchPluginDef()
        {
            Common.Init();
        }

        public override Guid Id => PluginId;

        public override string Name => Common.SharedNodeName;

        public override string Manufacturer => Common.ManufacturerName;

        public override string VersionString => Common.GetVersionString();

        public override List<SearchAgentPlugin> SearchAgentPlugins => _searchAgentPlugins;

        /// <summary>
        /// The result controls and the toolbar button are WPF; both lists are built on first read,
        /// like the other plugins' item nodes.
        /// </summary>
        public override List<SearchUserControlsPlugin> SearchUserControlsPlugins
        {
            get
            {
                if (_searchUserControlsPlugins == null)
                {
                    _searchUserControlsPlugins = new List<SearchUserControlsPlugin>
                    {
                        new Human.SearchAgent.HumanSearchUserControl(),
                        new Vehicle.SearchUserControl.VehicleSearchUserControl(),
                    };
                }
                return _searchUserControlsPlugins;
            }
        }

        public override List<ViewItemToolbarPlugin> ViewItemToolbarPlugins
        {
            get
            {
                if (_viewItemToolbarPlugins == null)
                {
                    _viewItemToolbarPlugins = new List<ViewItemToolbarPlugin> { new Toolbar.ViewItemMenuToolbar(ViewItemMenuToolbarPluginId) };
                }
                return _viewItemToolbarPlugins;
            }
        }

        public override void Init()
        {
            EnvironmentManager.Instance.Log(nameof(ObjectSearchPluginDef), false, "Init", "start", null);

            Background.ItemConfig.Instance = new Background.ItemConfig();
            Background.ItemConfig.Instance.LoadConfig();

            // The smart client cannot read camera passwords, so camera actions go to the event
            // server's ActionProxy over this channel.
            MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
            _messageCommunication = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);
            ServerTransport.StartMessageHandler(_messageCommunication);

            _searchAgentPlugins = new List<SearchAgentPlugin>
            {
                new Human.SearchAgent.HumanSearchAgent(),
                new Vehicle.SearchAgent.VehicleSearchAgent(),
            };
        }

        public override void Close()
        {
            EnvironmentManager.Instance.Log(nameof(ObjectSearchPluginDef), false, "Close", "", null);

            ServerTransport.Close();
            if (_messageCommunication != null)
            {
                _messageCommunication.Dispose();
                _messageCommunication = null;
            }
        }
    }
}
