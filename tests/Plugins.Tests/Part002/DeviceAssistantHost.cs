// Test host for 002's admin client: a site with two of the manufacturer's cameras and one of
// another maker, a camera item saved earlier with a legacy (v1) password, the event server's plug-in
// and the admin client's plug-in started from their definitions in one process as the example host
// does, and a UI thread that shows the plug-in's pages.
extern alias ObjectMetadata;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CameraStandIn;
using Newtonsoft.Json;
using VideoOS.Platform;
using VideoOS.Platform.StandIn;
using Common = ObjectMetadata::RalvaRio.Common;

namespace Plugins.Tests.Part002
{
    internal sealed class DeviceAssistantHost : IDisposable
    {
        static DeviceAssistantHost()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "p002-assistant-registry-" + Guid.NewGuid().ToString("N")));
        }

        public readonly Camera[] Cams;
        public readonly Guid[] CameraIds;
        public readonly Guid LegacyItemId = Guid.NewGuid();
        private ObjectBackground.ObjectBackgroundPluginDef _server;
        public ObjectMetadata::ObjectMetadata.ObjectMetadataPluginDef Def;
        private static Form _form;
        private static Thread _ui;
        /// <summary>The windows the UI thread is to run, one after another: each is shown, then run until closed.</summary>
        private static readonly System.Collections.Concurrent.BlockingCollection<ManualResetEventSlim> Runs = new System.Collections.Concurrent.BlockingCollection<ManualResetEventSlim>();
        private bool _shown;

        /// <summary>The site; with wrongPassword the second camera's own password is not the one the host stores; more: further hardware of the site.</summary>
        public DeviceAssistantHost(bool wrongPassword = false, params SiteHardware[] more)
        {
            Common.Init();
            Cams = new[]
            {
                new Camera { Name = "Gate", UserName = "admin", Password = "pw1", Model = "Torvonix TC-2040", Firmware = "V1.2.0", NewFirmware = "V1.3.0", Mac = "00:11:22:33:44:01", LprSupport = 1, RebootSeconds = 1 }.Start(),
                new Camera { Name = "Lobby", UserName = "root", Password = wrongPassword ? "changed" : "pw2", Model = "Torvonix TC-3120", Firmware = "V2.0.1", NewFirmware = "V2.1.0", Mac = "00:11:22:33:44:02", VcaSupport = 1, AuthScheme = "Digest", RebootSeconds = 1 }.Start(),
                new Camera { Name = "Yard", UserName = "admin", Password = "pw3", Model = "Othermaker OM-100", Firmware = "5.0", Mac = "00:11:22:33:44:03", VcaSupport = 1 }.Start(),
            };
            var rs = new SiteRecordingServer();
            foreach (var c in Cams)
                rs.Hardware.Add(new SiteHardware { Name = c.Name, Address = c.Address, UserName = c.UserName, Password = c.Name == "Lobby" ? "pw2" : c.Password, Model = c.Model, Mac = c.Mac, Cameras = { new SiteDevice { Name = c.Name } } });
            rs.Hardware.AddRange(more);
            CameraIds = rs.Hardware.Select(h => h.Cameras[0].Id).ToArray();
            var admins = new SiteRole { Name = "Administrators", RoleType = "Adminstrative" };
            var site = new SiteFile { RecordingServers = { rs }, Roles = { admins }, Login = { Groups = { admins.Id.ToString() } } };
            site.ItemConfigurations.Add(new SiteItemConfiguration
            {
                PluginId = Common.ItemPluginId, Kind = Common.ItemCamKindId, Id = LegacyItemId, Name = "Gate",
                Properties = { [Common.CamPropId] = CameraIds[0].ToString(), [Common.CamPropModel] = Cams[0].Model, [Common.CamPropAddr] = Cams[0].Address,
                               [Common.CamPropUser] = "admin", [Common.CamPropPass] = LegacyV1("pw1"), ["MacAddress"] = Cams[0].Mac, ["MsType"] = Common.TypeLPR },
            });
            string path = Path.Combine(Path.GetTempPath(), "p002-assistant-site-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(site));
            Configuration.Instance.LoadSite(path);
            Configuration.Instance.LoadSiteItemConfigurations();

            // A new admin client process holds no master key yet.
            typeof(ObjectMetadata::ObjectMetadata.Background.PasswordKeyClient).GetField("_bootstrapped", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ObjectMetadata::ObjectMetadata.Background.PasswordKeyClient.Instance, 0);
            ObjectMetadata::ObjectMetadata.Background.PasswordKeyClient.Instance.Close();

            _server = AdminHost.Load(new ObjectBackground.ObjectBackgroundPluginDef(), EnvironmentType.Service);
            Def = AdminHost.Load(new ObjectMetadata::ObjectMetadata.ObjectMetadataPluginDef(), EnvironmentType.Administration);
        }

        /// <summary>A password as the plug-in's first version stored it (AES-CBC with the v1 key, Base64).</summary>
        private static string LegacyV1(string plain)
        {
            using (var aes = Aes.Create())
            using (var enc = aes.CreateEncryptor(Encoding.UTF8.GetBytes("LEGACY_V1_KEY_PLACEHOLDER_32CHRS"), Encoding.UTF8.GetBytes("V1_IV_PLACEHOLDR")))
            {
                byte[] b = Encoding.UTF8.GetBytes(plain);
                return Convert.ToBase64String(enc.TransformFinalBlock(b, 0, b.Length));
            }
        }

        /// <summary>The stored password property of the legacy item.</summary>
        public string StoredPassword(Guid itemId) =>
            Configuration.Instance.GetItemConfiguration(Common.ItemPluginId, Common.ItemCamKindId, itemId)?.Properties[Common.CamPropPass];

        /// <summary>
        /// Shows the Device Assistant node's page in the window, filled as the admin client fills it. One
        /// UI thread serves every test, as the admin client has one (the page keeps a control in a static).
        /// It runs a window only until the test that showed it ends: Windows Forms under Mono crashes
        /// natively (in libX11's input-method calls) when two threads drive it at once, as a later
        /// test's own UI thread would.
        /// </summary>
        public UserControl ShowDeviceAssistant()
        {
            lock (typeof(DeviceAssistantHost))
                if (_form == null)
                {
                    if (_ui == null)
                    {
                        _ui = new Thread(() =>
                        {
                            foreach (var run in Runs.GetConsumingEnumerable())
                            {
                                _form = new Form { ClientSize = new System.Drawing.Size(1300, 700) };
                                _form.Shown += (s, e) => run.Set();
                                Application.Run(_form);
                            }
                        });
                        _ui.SetApartmentState(ApartmentState.STA);
                        _ui.IsBackground = true;
                        _ui.Start();
                    }
                    var shown = new ManualResetEventSlim();
                    Runs.Add(shown);
                    shown.Wait(20000);
                }
            var node = Def.ItemNodes.First(n => n.NodeText == "Device Assistant");
            _shown = true;
            return Ui(() =>
            {
                var page = node.ItemManager.GenerateDetailUserControl();
                page.Dock = DockStyle.Fill;
                _form.Controls.Add(page);
                node.ItemManager.FillUserControl(new Item());
                return page;
            });
        }

        /// <summary>The cameras the page's tree lists, once this site's cameras are loaded and probed (the page is filled again as they are).</summary>
        public List<ObjectMetadata::ObjectMetadata.Background.MsCam> ProbedCameras(UserControl page)
        {
            List<ObjectMetadata::ObjectMetadata.Background.MsCam> listed = null;
            Xunit.Assert.True(Wait(() =>
            {
                Def.ItemNodes[0].ItemManager.FillUserControl(null);
                listed = Listed(page);
                return listed.Count > 0 && listed.All(c => CameraIds.Contains(c.CameraId) && (c.Status == "online" || c.Status == "unauthorized"));
            }), "the site's cameras were not probed");
            return listed;
        }

        /// <summary>The cameras the page's tree lists (under the root and its groups).</summary>
        public static List<ObjectMetadata::ObjectMetadata.Background.MsCam> Listed(UserControl page)
        {
            var nodes = Find<TreeView>(page, "treeIpcList").Nodes[0].Nodes.Cast<TreeNode>();
            return nodes.Concat(nodes.SelectMany(n => n.Nodes.Cast<TreeNode>())).Select(n => n.Tag as ObjectMetadata::ObjectMetadata.Background.MsCam).Where(c => c != null).ToList();
        }

        public T Ui<T>(Func<T> f) => (T)_form.Invoke(f);
        public void Ui(Action a) => _form.Invoke(a);
        public static T Find<T>(Control c, string name) where T : Control => (T)c.Controls.Find(name, true)[0];
        public static object Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);

        /// <summary>Polls until the condition holds (on the UI thread when the window is up), up to the timeout.</summary>
        public bool Wait(Func<bool> cond, int seconds = 20)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                if (_shown ? Ui(cond) : cond())
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            AdminHost.Settle();
            // As the admin window closes the pages.
            Action close = () => { foreach (var n in Def.ItemNodes) n.ItemManager.Close(); _form?.Controls.Clear(); _form?.Close(); };
            if (_shown) Ui(close); else close();
            _form = null;
            AdminHost.Close(Def, EnvironmentType.Administration);
            AdminHost.Close(_server, EnvironmentType.Service);
            foreach (var c in Cams) c.Dispose();
        }
    }
}
