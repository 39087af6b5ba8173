// Stand-in for the host SDK's item picker: a plain Windows Forms picker over the items it is handed,
// one check-box tree per tab (groups, servers). Checked leaves are the selection; the owner may hide
// items through IsItemVisibleEvent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace VideoOS.Platform.UI
{
    public partial class ItemPickerForm
    {
        public delegate void IsItemVisibleHandler(IsItemVisibleEventArgs e);

        public class IsItemVisibleEventArgs : EventArgs
        {
            public IsItemVisibleEventArgs(Item item) { Item = item; }
            public Item Item { get; }
            public bool Visible { get; set; } = true;
        }
    }

    public partial class ItemPickerUserControl : UserControl
    {
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly TabPage _groupTab = new TabPage("Groups");
        private readonly TabPage _serverTab = new TabPage("Servers");
        private readonly TreeView _groupTree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true };
        private readonly TreeView _serverTree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true };
        /// <summary>The selection in order of choosing, one entry per object id.</summary>
        private readonly List<Item> _selected = new List<Item>();
        private bool _updating;

        public ItemPickerUserControl()
        {
            _groupTab.Controls.Add(_groupTree);
            _serverTab.Controls.Add(_serverTree);
            _tabs.TabPages.Add(_groupTab);
            _tabs.TabPages.Add(_serverTab);
            Controls.Add(_tabs);
            _groupTree.AfterCheck += Tree_AfterCheck;
            _serverTree.AfterCheck += Tree_AfterCheck;
        }

        public bool KindUserSelectable { get; set; }
        public bool CategoryUserSelectable { get; set; }
        public bool ShowDisabledItems { get; set; }
        public bool SingleSelect { get; set; }

        public bool GroupTabVisible
        {
            get => _tabs.TabPages.Contains(_groupTab);
            set => ShowTab(_groupTab, value, 0);
        }

        public bool ServerTabVisible
        {
            get => _tabs.TabPages.Contains(_serverTab);
            set => ShowTab(_serverTab, value, _tabs.TabPages.Count);
        }

        public event ItemPickerForm.IsItemVisibleHandler IsItemVisibleEvent;
        public event EventHandler ItemsSelectedChangedEvent;

        public List<Item> ItemsToSelectFromGroup { set => Fill(_groupTree, value); }
        public List<Item> ItemsToSelectFromServer { set => Fill(_serverTree, value); }

        public List<Item> ItemsSelected
        {
            get => new List<Item>(_selected);
            set
            {
                _selected.Clear();
                foreach (var item in value ?? new List<Item>())
                    if (!_selected.Any(i => i.FQID.ObjectId == item.FQID.ObjectId))
                        _selected.Add(item);
                SyncChecks();
            }
        }

        private void ShowTab(TabPage page, bool visible, int index)
        {
            if (visible && !_tabs.TabPages.Contains(page))
                _tabs.TabPages.Insert(Math.Min(index, _tabs.TabPages.Count), page);
            else if (!visible)
                _tabs.TabPages.Remove(page);
        }

        private void Fill(TreeView tree, List<Item> items)
        {
            _updating = true;
            tree.BeginUpdate();
            tree.Nodes.Clear();
            foreach (var item in items ?? new List<Item>())
                AddNode(tree.Nodes, item);
            tree.ExpandAll();
            tree.EndUpdate();
            _updating = false;
            SyncChecks();
        }

        private void AddNode(TreeNodeCollection nodes, Item item)
        {
            if (!ShowDisabledItems && !item.Enabled)
                return;
            var args = new ItemPickerForm.IsItemVisibleEventArgs(item);
            IsItemVisibleEvent?.Invoke(args);
            if (!args.Visible)
                return;
            var node = new TreeNode(item.Name) { Tag = item };
            foreach (var child in item.GetChildren())
                AddNode(node.Nodes, child);
            nodes.Add(node);
        }

        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n;
                foreach (var c in All(n.Nodes))
                    yield return c;
            }
        }

        private static bool IsLeaf(TreeNode node) => node.Nodes.Count == 0 && ((Item)node.Tag).GetChildren().Count == 0;

        /// <summary>Checks exactly the leaves that are selected, in both trees.</summary>
        private void SyncChecks()
        {
            _updating = true;
            foreach (var tree in new[] { _groupTree, _serverTree })
                foreach (var node in All(tree.Nodes))
                    node.Checked = IsLeaf(node) && _selected.Any(i => i.FQID.ObjectId == ((Item)node.Tag).FQID.ObjectId);
            _updating = false;
        }

        private void Tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (_updating)
                return;
            // A folder stands for its leaves: checking it checks them all.
            var leaves = IsLeaf(e.Node) ? new List<TreeNode> { e.Node } : All(e.Node.Nodes).Where(IsLeaf).ToList();
            if (SingleSelect && e.Node.Checked)
                _selected.Clear();
            foreach (var leaf in leaves)
            {
                var item = (Item)leaf.Tag;
                _selected.RemoveAll(i => i.FQID.ObjectId == item.FQID.ObjectId);
                if (e.Node.Checked)
                    _selected.Add(item);
                if (SingleSelect && e.Node.Checked)
                    break;
            }
            SyncChecks();
            ItemsSelectedChangedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
