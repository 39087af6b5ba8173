// Test host for 002's admin pages: two camera stand-ins of the manufacturer (Basic and
// Digest) with device events, the event server's plug-in and the admin plug-in started from their
// definitions as the example host's admin mode does, one window showing a node's page, and a
// user at the modal dialogs (Prompt, the camera picker) who answers them.
extern alias ObjectMetadata;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CameraStandIn;
using Newtonsoft.Json;
using ObjectBackground;
using ObjectMetadata::ObjectMetadata;
using Plugins.Tests.Part001;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.StandIn;

namespace Plugins.Tests.Part002
{
    internal sealed class AdminHost : IDisposable
    {
        static AdminHost()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "p002-admin-registry-" + Guid.NewGuid().ToString("N")));
        }

        public readonly Camera[] Cams;
        public readonly SiteHardware[] Hardware;
        public readonly Form Window = new Form { Width = 1280, Height = 860 };
        /// <summary>Texts of the Prompt and Notify boxes shown, in order.</summary>
        public readonly List<string> Shown = new List<string>();
        /// <summary>What the user does at the next dialogs: Prompt gets OK or Cancel; the picker gets the names to check.</summary>
        public readonly Queue<object> Answers = new Queue<object>();
        public readonly ObjectBackgroundPluginDef Server;
        private readonly ObjectMetadataPluginDef _admin;
        private readonly System.Windows.Forms.Timer _user = new System.Windows.Forms.Timer { Interval = 100 };
        /// <summary>The dialogs read; one an earlier test left open is not this test's.</summary>
        private readonly HashSet<Form> _seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());

        public AdminHost()
        {
            Cams = new[]
            {
                new Camera { Name = "Gate", UserName = "admin", Password = "pw1", Model = "Torvonix TV-200", Mac = "00:11:22:33:44:01", VcaSupport = 1 }.Start(),
                new Camera { Name = "Lobby", UserName = "root", Password = "pw2", Model = "Torvonix TV-300", Mac = "00:11:22:33:44:02", AuthScheme = "Digest", VcaSupport = 1 }.Start()
            };
            Hardware = Cams.Select(c => new SiteHardware
            {
                Name = c.Name, Address = c.Address, UserName = c.UserName, Password = c.Password, Model = c.Model, Mac = c.Mac,
                Cameras = { new SiteDevice { Name = c.Name, Events = { new SiteDeviceEvent { Name = "MotionStart", DisplayName = "Motion Started" }, new SiteDeviceEvent { Name = "MotionStop", DisplayName = "Motion Stopped" } } } },
                Inputs = { new SiteDevice { Name = c.Name + " Input", Events = { new SiteDeviceEvent { Name = "InputOn", DisplayName = "Input Activated" } } } },
            }).ToArray();
            var role = new SiteRole { Name = "Administrators", RoleType = "Adminstrative" };
            var site = new SiteFile { Roles = { role }, Login = { Groups = { role.Id.ToString() } }, RecordingServers = { new SiteRecordingServer() } };
            site.RecordingServers[0].Hardware.AddRange(Hardware);
            string path = Path.Combine(Path.GetTempPath(), "p002-admin-site-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(site));
            Configuration.Instance.LoadSite(path);

            Server = Load(new ObjectBackgroundPluginDef(), EnvironmentType.Service);
            _admin = Load(new ObjectMetadataPluginDef(), EnvironmentType.Administration);
            // The DeviceAssistant outlives a test: wait for this site's cameras, not an earlier one's.
            var ids = Hardware.Select(h => h.Cameras[0].Id).OrderBy(g => g);
            Wait(() => Assistant("AllMsCams") is System.Collections.IDictionary c && c.Keys.Cast<Guid>().OrderBy(g => g).SequenceEqual(ids), "DeviceAssistant's cameras");

            _user.Tick += (s, e) => User();
            // Mono starts a timer only on a thread that already has a message queue: show first.
            Window.Show();
            _user.Start();
        }

        /// <summary>A plug-in started as the host starts it in the given environment.</summary>
        internal static T Load<T>(T def, EnvironmentType env) where T : PluginDefinition
        {
            EnvironmentManager.Instance.EnvironmentType = env;
            def.Init();
            foreach (var bp in def.BackgroundPlugins.Where(b => b.TargetEnvironments.Contains(env)))
                bp.Init();
            return def;
        }

        internal static void Close(PluginDefinition def, EnvironmentType env)
        {
            EnvironmentManager.Instance.EnvironmentType = env;
            foreach (var bp in def.BackgroundPlugins.Where(b => b.TargetEnvironments.Contains(env)))
                bp.Close();
            def.Close();
        }

        /// <summary>
        /// Waits until what this site's changes started is done (the host's messages delivered, the
        /// admin plug-in's reloads and camera checks run, until no new message comes), so that none
        /// of it reaches the next test's site: the plug-ins' singletons outlive a test.
        /// </summary>
        internal static void Settle()
        {
            var bp = typeof(ObjectMetadataPluginDef).Assembly.GetType("ObjectMetadata.Background.MsBackgroundPlugin");
            for (int sent = -1; sent != EnvironmentManager.Instance.SentMessages.Count;)
            {
                sent = EnvironmentManager.Instance.SentMessages.Count + 1;
                EventServer.Delivered();
                var runner = bp.GetField("TaskRunner", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                (runner == null ? null : Field<Task>(runner, "_last"))?.Wait(30000);
                var da = DeviceAssistant();
                (da == null ? null : Field<Task>(da, "_task"))?.Wait(30000);
            }
        }

        /// <summary>A member of the admin plug-in's DeviceAssistant.</summary>
        public static object Assistant(string property)
        {
            var da = DeviceAssistant();
            return da == null ? null : da.GetType().GetProperty(property).GetValue(da);
        }

        /// <summary>The admin plug-in's DeviceAssistant (it is internal to 002); null before its first Init.</summary>
        private static object DeviceAssistant() =>
            typeof(ObjectMetadataPluginDef).Assembly.GetType("ObjectMetadata.Background.DeviceAssistant").GetField("Instance").GetValue(null);

        /// <summary>The page of the node named text, as the host shows it: generated, placed, filled.</summary>
        public T Page<T>(string text) where T : Control
        {
            var node = _admin.ItemNodes.Single(n => n.NodeText == text);
            node.ItemManager.ReleaseUserControl();
            var page = node.ItemManager.GenerateDetailUserControl();
            page.Dock = DockStyle.Fill;
            Window.Controls.Clear();
            Window.Controls.Add(page);
            node.ItemManager.FillUserControl(new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, node.Kind, FolderType.No, node.Kind), text));
            Application.DoEvents();
            return (T)(Control)page;
        }

        /// <summary>The user at the modal dialogs: reads each new one and answers it from Answers.</summary>
        private void User()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!f.Visible || !_seen.Add(f))
                    continue;
                string kind = f.GetType().Name;
                if (kind == "Prompt" || kind == "Notify")
                    Shown.Add(string.Join("\n", f.Controls.OfType<Label>().Select(l => l.Text)));
                if (kind == "Prompt")
                    f.DialogResult = Answers.Count > 0 ? (DialogResult)Answers.Dequeue() : DialogResult.OK;
                else if (kind == "SelectItem")
                {
                    var names = (string[])Answers.Dequeue();
                    var tree = All(f).OfType<TreeView>().First(t => t.Visible);
                    foreach (var node in All(tree.Nodes).Where(n => names.Contains(n.Text) && n.Nodes.Count == 0))
                        node.Checked = true;
                    All(f).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                }
            }
        }

        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));

        /// <summary>Waits until a Prompt or Notify holding text has been shown.</summary>
        public void Saw(string text) => Wait(() => Shown.Any(s => s.Contains(text)), text);

        /// <summary>Pumps the window's messages until cond holds (at most ms, 20 s unless told).</summary>
        public static void Wait(Func<bool> cond, string what, int ms = 20000)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); !cond(); Thread.Sleep(20))
            {
                if (DateTime.Now > end) throw new TimeoutException(what);
                Application.DoEvents();
            }
        }

        public static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        public static object Call(object o, string method, params object[] args)
        {
            for (var t = o.GetType(); ; t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (m != null) return m.Invoke(o, args);
            }
        }

        /// <summary>A click on a page's control: a Button's own PerformClick, else its Click and MouseClick as a mouse raises them.</summary>
        public static void Click(object owner, string control)
        {
            var c = Field<Control>(owner, control);
            if (c is Button b) b.PerformClick();
            else
            {
                Call(c, "OnClick", EventArgs.Empty);
                Call(c, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
            }
            Application.DoEvents();
        }

        public void Dispose()
        {
            Settle();
            _user.Dispose();
            Window.Close();
            Window.Dispose();
            Close(_admin, EnvironmentType.Administration);
            Close(Server, EnvironmentType.Service);
            foreach (var c in Cams) c.Dispose();
        }
    }
}
