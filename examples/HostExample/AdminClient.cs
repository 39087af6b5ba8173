// The example host's admin mode: the event server's plug-in and the admin client's plug-in in one
// process, joined by the in-process bus, and one window as the admin client shows a plug-in: its top
// page and its item nodes; choosing a node shows the page its ItemManager builds, and Save calls
// ValidateAndSaveUserControl.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;

namespace HostExample
{
    public static class AdminClient
    {
        public static int Run()
        {
            var env = EnvironmentManager.Instance;
            env.EnvironmentType = EnvironmentType.Service;
            // Program.Load inits the definition and then only the background plug-ins that target
            // Service.
            var server = Program.Load(new ObjectBackground.ObjectBackgroundPluginDef(), EnvironmentType.Service);
            // Switched before the admin plug-in loads, and it stays Administration while the
            // window runs.
            env.EnvironmentType = EnvironmentType.Administration;
            var admin = Program.Load(new ObjectMetadata.ObjectMetadataPluginDef(), EnvironmentType.Administration);

            Application.EnableVisualStyles();
            // Application.Run blocks until the window closes; using then disposes the window.
            using (var window = new AdminWindow(admin))
                Application.Run(window);

            // Program.Close picks background plug-ins by the current EnvironmentType. The admin
            // definition is therefore closed while the mode is still Administration, and the
            // server's only after switching back to Service.
            Program.Close(new List<PluginDefinition> { admin });
            env.EnvironmentType = EnvironmentType.Service;
            Program.Close(new List<PluginDefinition> { server });
            return 0;
        }
    }

    /// <summary>The plug-in's tree on the left, the chosen node's page on the right.</summary>
    public class AdminWindow : Form
    {
        private readonly PluginDefinition _definition;
        /// <summary>
        /// HideSelection false keeps the chosen node highlighted when focus moves to the page.
        /// </summary>
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Left, Width = 240, HideSelection = false };
        private readonly Panel _page = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly Button _save = new Button { Text = "Save", Dock = DockStyle.Right, Width = 96 };
        private readonly Label _status = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };

        public AdminWindow(PluginDefinition definition)
        {
            _definition = definition;
            Text = "Admin client - " + definition.Name;
            ClientSize = new Size(1280, 860);

            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 36, Padding = new Padding(4) };
            // The status label is added before the Right-docked Save button, so Save takes the
            // right edge first and the label fills the remainder.
            bottom.Controls.Add(_status);
            bottom.Controls.Add(_save);
            // Docking is laid out from the last added control. The tree takes the full left
            // height, the bottom bar spans only the width right of it, and the page fills the
            // rest.
            Controls.Add(_page);
            Controls.Add(bottom);
            Controls.Add(_tree);

            var images = new ImageList { ImageSize = new Size(24, 24) };
            // A blank 24x24 bitmap holds the slot when there is no icon, so index 0 stays the root
            // image.
            images.Images.Add(definition.Icon ?? new Bitmap(24, 24));
            var root = new TreeNode(definition.Name) { ImageIndex = 0, SelectedImageIndex = 0 };
            foreach (var node in definition.ItemNodes)
            {
                // Each ItemManager is initialized once here and closed in OnFormClosed.
                node.ItemManager.Init();
                images.Images.Add(node.NodeImage ?? new Bitmap(24, 24));
                // The image just appended is at Count - 1, e.g. 1 for the first item node.
                int ix = images.Images.Count - 1;
                root.Nodes.Add(new TreeNode(node.NodeText) { Tag = node, ImageIndex = ix, SelectedImageIndex = ix });
            }
            _tree.ImageList = images;
            _tree.Nodes.Add(root);
            _tree.ExpandAll();
            // Hooked before the root is selected, so selecting it below shows the top page at
            // start.
            _tree.AfterSelect += (s, e) => ShowNode(e.Node);
            _save.Click += (s, e) => Save();
            _tree.SelectedNode = root;
        }

        /// <summary>The top page for the root, else the node's page, filled for the node.</summary>
        public void ShowNode(TreeNode treeNode)
        {
            _page.Controls.Clear();
            _status.Text = "";
            var node = treeNode.Tag as ItemNode;
            // Only item nodes carry an ItemNode tag, so Save is disabled on the root's top page.
            _save.Enabled = node != null;
            if (node == null)
            {
                var top = _definition.GenerateUserControl();
                // Otherwise the top control keeps its own size, and the AutoScroll panel scrolls
                // it.
                if (_definition.UserControlFillEntirePanel)
                    top.Dock = DockStyle.Fill;
                _page.Controls.Add(top);
                return;
            }
            var page = node.ItemManager.GenerateDetailUserControl();
            page.Dock = DockStyle.Fill;
            _page.Controls.Add(page);
            // The node's Kind serves as both object id and kind, with the master site's server id
            // and the node text as name.
            var item = new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, node.Kind, FolderType.No, node.Kind), node.NodeText);
            // CurrentItem is set before FillUserControl fills the already added page.
            node.ItemManager.CurrentItem = item;
            node.ItemManager.FillUserControl(item);
        }

        private void Save()
        {
            // No selection or the root node gives null, and Save does nothing.
            var node = _tree.SelectedNode?.Tag as ItemNode;
            if (node == null)
                return;
            // A false result from ValidateAndSaveUserControl leaves the status pointing at the
            // page.
            _status.Text = node.ItemManager.ValidateAndSaveUserControl() ? "Saved." : "Not saved: see the page.";
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Closes the same ItemManagers the constructor initialized; Run closes the definitions
            // after the form is gone.
            foreach (var node in _definition.ItemNodes)
                node.ItemManager.Close();
            base.OnFormClosed(e);
        }
    }
}
