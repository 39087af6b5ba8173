// 002's admin window: the plug-in's item nodes for an administrator and for a login without the
// administrative role, each in its own application domain, as each admin client is its own process
// (the plug-in makes its admin check once per process).
extern alias ObjectMetadata;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using VideoOS.Platform;
using VideoOS.Platform.StandIn;
using Xunit;

namespace Plugins.Tests.Part002
{
    public class AdminNodesTests
    {
        private static readonly Guid AdminRole = Guid.NewGuid();
        private static readonly Guid OperatorRole = Guid.NewGuid();

        [Fact]
        public void Administrator_gets_five_nodes_whose_pages_open()
        {
            Assert.Equal(new[] { "Device Assistant", "Action Management", "Event Subscriptions", "LPR Watch List", "Plugin Properties" },
                InAdminClient(AdminRole));
        }

        [Fact]
        public void Login_without_the_administrative_role_gets_device_assistant_and_watch_list()
        {
            Assert.Equal(new[] { "Device Assistant", "LPR Watch List" }, InAdminClient(OperatorRole, Guid.NewGuid()));
        }

        /// <summary>Starts the plug-in in a new domain for a login in the given roles; gives its node names.</summary>
        private static string[] InAdminClient(params Guid[] groups)
        {
            var site = new SiteFile
            {
                Login = { Groups = groups.Select(g => g.ToString()).Concat(new[] { "not-a-role-id" }).ToList() },
                Roles =
                {
                    new SiteRole { Id = AdminRole, Name = "Administrators", RoleType = "Adminstrative" },
                    new SiteRole { Id = OperatorRole, Name = "Operators", RoleType = "UserDefined" },
                },
                RecordingServers = { new SiteRecordingServer() },
            };
            string path = Path.Combine(Path.GetTempPath(), "p002-site-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(site));
            var domain = AppDomain.CreateDomain("admin-client", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var client = (AdminClient)domain.CreateInstanceAndUnwrap(typeof(AdminClient).Assembly.FullName, typeof(AdminClient).FullName);
                return client.Start(path);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(path);
            }
        }

        /// <summary>The host's admin client: Init, then each node's page built and filled, then Close.</summary>
        public class AdminClient : MarshalByRefObject
        {
            public string[] Start(string sitePath)
            {
                Configuration.Instance.LoadSite(sitePath);
                EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Administration;
                var def = new ObjectMetadata::ObjectMetadata.ObjectMetadataPluginDef();
                def.Init();
                Assert.NotNull(def.GenerateUserControl());
                var names = new List<string>();
                foreach (var node in def.ItemNodes)
                {
                    names.Add(node.NodeText);
                    node.ItemManager.Init();
                    using (node.ItemManager.GenerateDetailUserControl())
                    {
                        node.ItemManager.FillUserControl(new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, node.Kind, FolderType.No, node.Kind), node.NodeText));
                        node.ItemManager.Close();
                    }
                }
                def.Close();
                return names.ToArray();
            }
        }
    }
}
