// Test host for 002's LPR pages: a site with two LPR camera stand-ins and an administrator login, the
// event-server plug-in (001) and the admin plug-in (002) started from their definitions in one process
// as the example host's admin mode does, and the page of a node shown in a window. Ui drives a page
// as a user would: clicks, and answers to the modal dialogs (the plug-in's own, and file dialogs).
extern alias ObjectMetadata;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CameraStandIn;
using Newtonsoft.Json;
using VideoOS.Platform;
using VideoOS.Platform.StandIn;

namespace Plugins.Tests.Part002
{
    internal sealed class LprAdminHost : IDisposable
    {
        public readonly Camera[] Cams;
        private readonly PluginDefinition _server;
        private readonly PluginDefinition _admin;

        public LprAdminHost()
        {
            Cams = new[] { Cam("LPR Cam 1", "pw1", "00:11:22:33:44:01"), Cam("LPR Cam 2", "pw2", "00:11:22:33:44:02") };
            var rs = new SiteRecordingServer();
            foreach (var c in Cams)
                rs.Hardware.Add(new SiteHardware { Name = c.Name, Address = c.Address, UserName = c.UserName, Password = c.Password, Model = c.Model, Mac = c.Mac, Cameras = { new SiteDevice { Name = c.Name } } });
            var role = new SiteRole { Name = "Administrators", RoleType = "Adminstrative" };
            var site = new SiteFile { RecordingServers = { rs }, Roles = { role }, Login = { Groups = { role.Id.ToString() } } };
            string path = Path.Combine(Path.GetTempPath(), "p002-lpr-site-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(site));
            Configuration.Instance.LoadSite(path);

            var env = EnvironmentManager.Instance;
            _server = AdminHost.Load(new ObjectBackground.ObjectBackgroundPluginDef(), EnvironmentType.Service);
            _admin = AdminHost.Load(new ObjectMetadata::ObjectMetadata.ObjectMetadataPluginDef(), EnvironmentType.Administration);
            // The Device Assistant learns the cameras' types when it checks them, on the host's
            // configuration-changed message after it saved their items (or when its page is opened).
            AdminHost.Wait(() => LprCams() == 2, "The Device Assistant found no LPR cameras", 30000);
        }

        /// <summary>How many LPR cameras the Device Assistant knows (it is internal to 002).</summary>
        private static int LprCams()
        {
            var cams = (System.Collections.IDictionary)AdminHost.Assistant("AllMsCams");
            // The DeviceAssistant outlives a test: count this site's cameras only.
            var site = Configuration.Instance.Site.RecordingServers.SelectMany(r => r.Hardware).SelectMany(h => h.Cameras).Select(c => c.Id).ToList();
            return cams?.Values.Cast<ObjectMetadata::ObjectMetadata.Background.MsCam>().Count(c => c.MsType == "LPR" && site.Contains(c.FQID.ObjectId)) ?? 0;
        }

        private static Camera Cam(string name, string password, string mac) =>
            new Camera { Name = name, Password = password, Mac = mac, Model = "Torvonix LPR", LprSupport = 1 }.Start();

        /// <summary>The page of the node named so, made, shown in a window and filled as the admin client does.</summary>
        public T Page<T>(string nodeName) where T : Control
        {
            var node = _admin.ItemNodes.First(n => n.NodeText == nodeName);
            var page = (T)(Control)node.ItemManager.GenerateDetailUserControl();
            page.Dock = DockStyle.Fill;
            var window = new Form { ClientSize = new System.Drawing.Size(1200, 800) };
            window.Controls.Add(page);
            window.Show();
            node.ItemManager.FillUserControl(new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, node.Kind, FolderType.No, node.Kind), nodeName));
            return page;
        }

        public void Dispose()
        {
            AdminHost.Settle();
            foreach (var node in _admin.ItemNodes)
                node.ItemManager.Close();
            AdminHost.Close(_admin, EnvironmentType.Administration);
            AdminHost.Close(_server, EnvironmentType.Service);
            foreach (var c in Cams) c.Dispose();
        }

    }

    internal static class Ui
    {
        /// <summary>Runs a test body on its own UI thread and rethrows what it threw.</summary>
        public static void Run(Action body)
        {
            Exception error = null;
            var t = new Thread(() => { try { body(); } catch (Exception e) { error = e; } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            if (!t.Join(120000))
                throw new TimeoutException("open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " '" + f.Text + "' " + string.Join("|", All(f).OfType<Label>().Select(l => l.Text)))));
            if (error != null) throw new Exception(error.Message, error);
        }

        /// <summary>A field of the object, private ones of its base classes too.</summary>
        public static T Get<T>(object o, string field)
        {
            for (var t = o.GetType(); ; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(o);
            }
        }

        /// <summary>A user's click: Click and MouseClick, as Windows Forms raises them.</summary>
        public static void Click(Control c)
        {
            Call(c, "OnClick", EventArgs.Empty);
            Call(c, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        }

        public static void Click(object o, string field) => Click(Get<Control>(o, field));

        public static void ClickCell(DataGridView grid, int column, int row) =>
            Call(grid, "OnCellMouseClick", new DataGridViewCellMouseEventArgs(column, row, 1, 1, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)));

        private static void Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(o, args);

        /// <summary>In a picker dialog: checks the items so named in its first tree, then OK.</summary>
        public static void Pick(Form dialog, params string[] names)
        {
            var tree = All(dialog).OfType<TreeView>().First();
            var nodes = Nodes(tree.Nodes).Where(n => names.Contains(n.Text)).ToList();
            foreach (var node in nodes)
                node.Checked = true;
            All(dialog).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
        }

        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

        /// <summary>Answers the next modal form of type T when it shows (the timer runs in its modal loop).</summary>
        public static void OnModal<T>(Action<T> answer) where T : Form => OnModal(f => f is T, f => answer((T)f));

        /// <summary>Answers the next file dialog with the path, as a user types it and presses Open/Save.</summary>
        public static void OnFileDialog(string path) => OnModal(f => f.GetType().Name == "DialogForm", f =>
        {
            var dialog = Get<object>(f, "owner");
            Get<ComboBox>(dialog, "fileNameComboBox").Text = path;
            Get<Button>(dialog, "openSaveButton").PerformClick();
        });

        private static void OnModal(Func<Form, bool> match, Action<Form> answer)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal && match(f));
                if (form == null) return;
                timer.Dispose();
                answer(form);
            };
            timer.Start();
        }
    }
}
