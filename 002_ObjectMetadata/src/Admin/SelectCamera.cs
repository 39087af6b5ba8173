/*
 * A modal dialog for picking cameras, with two trees built from the camera group hierarchy.
 * Cameras that are in DicCams but not in SelectCams go in the left tree, and those in SelectCams
 * go in the right tree. Add and Remove walk the highlighted node's subtree and change SelectCams.
 * Init then rebuilds both trees from that dictionary and keeps the expanded folders open. OK
 * becomes enabled only after the first add or remove.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.UI;

namespace ObjectMetadata.Admin
{
    public class SelectCamera : System.Windows.Forms.Form
    {
        /// <summary>
        /// Cameras eligible for display, keyed by camera Guid; a camera missing here appears in
        /// neither tree.
        /// </summary>
        public Dictionary<Guid, VideoOS.Platform.Item> DicCams;
        /// <summary>
        /// The working selection, Guid to camera name, which add and remove change in place;
        /// whether a camera is in it decides which tree shows it.
        /// </summary>
        public Dictionary<Guid, string> SelectCams;
        private System.ComponentModel.IContainer components;
        private Label labelLeft;
        private Label labelSelected;
        private TreeView treeLeft;
        private TreeView treeSelected;
        private Button buttonAdd;
        private Button buttonRemove;
        private Button buttonOK;
        private Button buttonCancel;
        public static void test()
        {
            // With both dictionaries empty no camera matches, so no group node is added and both
            // trees open empty.
            SelectCamera w = new SelectCamera()
            {
                DicCams = new Dictionary<Guid, Item>(),
                SelectCams = new Dictionary<Guid, string>()
            };
            w.Init(true);
            w.ShowDialog();
        }
        public SelectCamera()
        {
            InitializeComponent();
            // All icons below are available in VideoOS.Platform.UI.Util.ImageList
            treeLeft.ImageList = Util.ImageList;
            treeLeft.ImageIndex = treeLeft.SelectedImageIndex = Util.ServerIconIx;

            treeSelected.ImageList = Util.ImageList;
            treeSelected.ImageIndex = treeSelected.SelectedImageIndex = Util.ServerIconIx;
            Resize += new EventHandler(SelectCamera_Resize);
            // Runs the layout once straight away so controls fit the designer's client size before
            // any resize happens; the handler ignores both arguments.
            SelectCamera_Resize(null, null);
        }
        public void Init(bool ExpandAll = false)
        {
            // Expanded paths must be captured before Nodes.Clear, which discards the nodes that
            // hold that state.
            HashSet<string> leftExpandedState = SaveExpandedState(treeLeft);
            HashSet<string> selectedExpandedState = SaveExpandedState(treeSelected);

            treeLeft.BeginUpdate();
            treeSelected.BeginUpdate();
            treeLeft.Nodes.Clear();
            treeSelected.Nodes.Clear();
            this.addGroup(treeLeft.Nodes, new VideoOS.Platform.ConfigurationItems.CameraGroupFolder(), false); // top folder
            this.addGroup(treeSelected.Nodes, new VideoOS.Platform.ConfigurationItems.CameraGroupFolder(), true); // top folder

            if (ExpandAll)
            {
                treeLeft.ExpandAll();
                treeSelected.ExpandAll();
            }
            else
            {
                RestoreExpandedState(treeLeft, leftExpandedState);
                RestoreExpandedState(treeSelected, selectedExpandedState);
            }

            treeLeft.EndUpdate();
            treeSelected.EndUpdate();

            // Rebuilding the trees drops the selected node, so neither button may act until a node
            // is picked again.
            buttonAdd.Enabled = false;
            buttonRemove.Enabled = false;
        }

        private void treeLeft_AfterSelect(object sender, TreeViewEventArgs e)
        {
            buttonAdd.Enabled = true;
            buttonRemove.Enabled = false;
        }

        private void treeSelected_AfterSelect(object sender, TreeViewEventArgs e)
        {
            buttonAdd.Enabled = false;
            buttonRemove.Enabled = true;
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            this.addSelect(treeLeft.SelectedNode, true);
            this.Init();
            buttonOK.Enabled = true;
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            this.addSelect(treeSelected.SelectedNode, false);
            this.Init();
            buttonOK.Enabled = true;
        }
        void SelectCamera_Resize(object sender, EventArgs e)
        {
            int ClientWidth = ClientSize.Width;
            int ClientHeight = ClientSize.Height;
            // Leaves 48 pixels for four 12-pixel gaps and 120 for the button column, split between
            // two equal trees; at width 782 each tree is (782-168)/2 = 307.
            int W = (ClientWidth - 48 - 120) / 2;

            labelLeft.Left = 12;
            labelLeft.Top = 24;
            treeLeft.Left = 12;
            treeLeft.Top = 42;
            treeLeft.Width = W;
            treeLeft.Height = ClientHeight - 42 - 60;

            int x1 = treeLeft.Right + 12;
            // The midpoint of the tree's span; at height 553 the tree is 451 tall, Y is (42+451)/2
            // = 246, and Add sits 60 pixels above Remove.
            int Y = (42 + treeLeft.Height) / 2;

            buttonAdd.Left = x1 + (120 - buttonAdd.Width) / 2;
            buttonAdd.Top = Y - 60;
            buttonRemove.Left = x1 + (120 - buttonRemove.Width) / 2;
            buttonRemove.Top = Y;

            // At width 782 this is 12+307+12+120+12 = 463, and the right tree ends at 770, leaving
            // a 12-pixel margin.
            int x2 = x1 + 120 + 12;

            labelSelected.Left = x2;
            labelSelected.Top = 24;
            treeSelected.Left = x2;
            treeSelected.Top = 42;
            treeSelected.Width = W;
            treeSelected.Height = ClientHeight - 42 - 60;
        }

        // CameraGroupFolder is special
        // Create branches for each group recursively, and then create camera nodes
        int addGroup(TreeNodeCollection nodes, VideoOS.Platform.ConfigurationItems.CameraGroupFolder groups, bool contain)
        {
            // C counts matched cameras in this folder and every nested folder, so a group with no
            // direct cameras is still kept when a subgroup has one.
            int C = 0;

            foreach (VideoOS.Platform.ConfigurationItems.CameraGroup G in groups.CameraGroups)
            {
                int before = C;
                TreeNode tn = new TreeNode(G.Name);
                tn.ImageIndex = tn.SelectedImageIndex = Util.FolderIconIx;
                // Subgroup nodes are attached before the group's own cameras, so folders list
                // above cameras inside each branch.
                C += this.addGroup(tn.Nodes, G.CameraGroupFolder, contain);
                foreach (VideoOS.Platform.ConfigurationItems.Camera cam in G.CameraFolder.Cameras)
                {
                    VideoOS.Platform.Item camItem;
                    // With contain false a camera goes in only when it is not selected, and with
                    // contain true only when it is, so each camera from DicCams lands in exactly
                    // one of the two trees.
                    if (this.DicCams.TryGetValue(cam.Guid, out camItem) && (this.SelectCams.ContainsKey(cam.Guid) == contain))
                    {
                        TreeNode tnCam = new TreeNode(camItem.Name);
                        tnCam.ImageIndex = tnCam.SelectedImageIndex = Util.BuiltInItemToImageIndex(camItem);
                        tnCam.Tag = camItem;

                        tn.Nodes.Add(tnCam);
                        C++;
                    }
                }
                // A group whose subtree matched nothing is left out, which keeps empty folders out
                // of both trees.
                if (C > before)
                {
                    nodes.Add(tn);
                }
            }
            return C;
        }
        void addSelect(TreeNode tn, bool add)
        {
            if (tn == null)
            {
                return;
            }
            // Recursing into children first lets a folder node apply add or remove to every camera
            // beneath it; folder nodes carry no Tag and change nothing themselves.
            foreach (Object node in tn.Nodes)
            {
                this.addSelect(node as TreeNode, add);
            }

            Item item = tn.Tag as Item;
            if (item != null)
            {
                if (add)
                {
                    // A camera in two groups under the node is met twice and kept once.
                    this.SelectCams[item.FQID.ObjectId] = item.Name;
                }
                else
                {
                    // Removing a Guid that is not present does nothing, so a camera met twice
                    // under the node is harmless here too.
                    this.SelectCams.Remove(item.FQID.ObjectId);
                }
            }
        }

        private HashSet<string> SaveExpandedState(TreeView tree)
        {
            HashSet<string> expandedPaths = new HashSet<string>();
            SaveExpandedStateRecursive(tree.Nodes, "", expandedPaths);
            return expandedPaths;
        }

        private void SaveExpandedStateRecursive(TreeNodeCollection nodes, string parentPath, HashSet<string> expandedPaths)
        {
            foreach (TreeNode node in nodes)
            {
                // Paths join node texts with a backslash, so two sibling groups with the same name
                // share one key and are saved and restored together.
                string currentPath = string.IsNullOrEmpty(parentPath) ? node.Text : parentPath + "\\" + node.Text;
                if (node.IsExpanded)
                {
                    expandedPaths.Add(currentPath);
                }
                if (node.Nodes.Count > 0)
                {
                    SaveExpandedStateRecursive(node.Nodes, currentPath, expandedPaths);
                }
            }
        }

        private void RestoreExpandedState(TreeView tree, HashSet<string> expandedPaths)
        {
            // Init already wraps this call in BeginUpdate and EndUpdate.
            tree.BeginUpdate();
            RestoreExpandedStateRecursive(tree.Nodes, "", expandedPaths);
            tree.EndUpdate();
        }

        private void RestoreExpandedStateRecursive(TreeNodeCollection nodes, string parentPath, HashSet<string> expandedPaths)
        {
            foreach (TreeNode node in nodes)
            {
                string currentPath = string.IsNullOrEmpty(parentPath) ? node.Text : parentPath + "\\" + node.Text;
                // Paths that no longer exist after the rebuild are never matched and stay unused.
                if (expandedPaths.Contains(currentPath))
                {
                    node.Expand();
                }
                if (node.Nodes.Count > 0)
                {
                    RestoreExpandedStateRecursive(node.Nodes, currentPath, expandedPaths);
                }
            }
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is only disposed when Dispose is called explicitly; finalizer calls skip
            // it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            labelLeft = new Label();
            labelSelected = new Label();
            treeLeft = new TreeView();
            treeSelected = new TreeView();
            buttonAdd = new Button();
            buttonRemove = new Button();
            buttonOK = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // labelLeft
            // 
            labelLeft.AutoSize = true;
            labelLeft.LiveSetting = System.Windows.Forms.Automation.AutomationLiveSetting.Assertive;
            labelLeft.Location = new Point(12, 24);
            labelLeft.Name = "labelLeft";
            labelLeft.Size = new Size(39, 15);
            labelLeft.TabIndex = 0;
            labelLeft.Text = "Left:";
            // 
            // labelSelected
            // 
            labelSelected.AutoSize = true;
            labelSelected.Location = new Point(467, 24);
            labelSelected.Name = "labelSelected";
            labelSelected.Size = new Size(71, 15);
            labelSelected.TabIndex = 1;
            labelSelected.Text = "Selected:";
            // 
            // treeLeft
            // 
            treeLeft.Location = new Point(12, 42);
            treeLeft.Name = "treeLeft";
            treeLeft.Size = new Size(300, 455);
            treeLeft.TabIndex = 2;
            treeLeft.AfterSelect += new TreeViewEventHandler(treeLeft_AfterSelect);
            // 
            // treeSelected
            // 
            treeSelected.Location = new Point(470, 42);
            treeSelected.Name = "treeSelected";
            treeSelected.Size = new Size(300, 455);
            treeSelected.TabIndex = 3;
            treeSelected.AfterSelect += new TreeViewEventHandler(treeSelected_AfterSelect);
            // 
            // buttonAdd
            // 
            buttonAdd.FlatStyle = FlatStyle.Popup;
            buttonAdd.Location = new Point(358, 150);
            buttonAdd.Name = "buttonAdd";
            buttonAdd.Size = new Size(75, 23);
            buttonAdd.TabIndex = 4;
            buttonAdd.Text = "Add";
            buttonAdd.UseVisualStyleBackColor = true;
            buttonAdd.Click += new EventHandler(buttonAdd_Click);
            // 
            // buttonRemove
            // 
            buttonRemove.FlatStyle = FlatStyle.Popup;
            buttonRemove.Location = new Point(358, 205);
            buttonRemove.Name = "buttonRemove";
            buttonRemove.Size = new Size(75, 23);
            buttonRemove.TabIndex = 5;
            buttonRemove.Text = "Remove";
            buttonRemove.UseVisualStyleBackColor = true;
            buttonRemove.Click += new EventHandler(buttonRemove_Click);
            // 
            // buttonOK
            // 
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Enabled = false;
            buttonOK.FlatStyle = FlatStyle.Popup;
            buttonOK.Location = new Point(614, 518);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 6;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.FlatStyle = FlatStyle.Popup;
            buttonCancel.Location = new Point(695, 518);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 7;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // SelectCamera
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(8F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(782, 553);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Controls.Add(buttonRemove);
            Controls.Add(buttonAdd);
            Controls.Add(treeSelected);
            Controls.Add(treeLeft);
            Controls.Add(labelSelected);
            Controls.Add(labelLeft);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(600, 400);
            Name = "SelectCamera";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Select Cameras";
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
