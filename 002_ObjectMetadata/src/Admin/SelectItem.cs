/*
 * A modal dialog that wraps an ItemPickerUserControl so the user can pick several items from a
 * group tab and a server tab. When the public DicItem map is set, it narrows what can be chosen:
 * the group tree is rebuilt around the mapped items, and leaves not in the map are hidden. Callers
 * should set DicItem before calling Init, then show the form. The OK button stays disabled until
 * the selection changes after the form is created.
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
    public class SelectItem : Form
    {
        /// <summary>
        /// Keyed by FQID.ObjectId. When it is null, no filtering happens; when it is set, only keys
        /// present here count as selectable leaves.
        /// </summary>
        public Dictionary<Guid, Item> DicItem;
        private IContainer components;
        private Panel panelItemPicker;
        private Button buttonOK;
        private Button buttonCancel;
        public ItemPickerUserControl ItemPicker = new ItemPickerUserControl();

        public SelectItem()
        {
            InitializeComponent();
            ItemPicker.Dock = DockStyle.Fill;
            ItemPicker.KindUserSelectable = false;
            ItemPicker.CategoryUserSelectable = false;
            ItemPicker.GroupTabVisible = true;
            ItemPicker.ServerTabVisible = true;
            ItemPicker.ShowDisabledItems = true;
            ItemPicker.SingleSelect = false;
            // The picker asks about each item. Items are hidden only while a map exists and
            // IsValid rejects them.
            ItemPicker.IsItemVisibleEvent += delegate(ItemPickerForm.IsItemVisibleEventArgs e)
            {
                if (DicItem != null && !IsValid(e.Item))
                {
                    e.Visible = false;
                }
            };
            panelItemPicker.Controls.Add(ItemPicker);
        }

        public void Init(string caption, List<Item> items, List<Item> itemsSvr, List<Item> selectItems)
        {
            Text = caption;
            if (items != null && items.Count > 0)
            {
                // Rebuild the group tree so that mapped items come from DicItem instead of the
                // caller's tree.
                if (DicItem != null)
                {
                    List<Item> list = new List<Item>();
                    CopyChildItems(list, items);
                    ItemPicker.ItemsToSelectFromGroup = list;
                }
                else
                {
                    ItemPicker.ItemsToSelectFromGroup = items;
                }
            }
            else
            {
                // An empty or null list hides the tab rather than showing it blank.
                ItemPicker.GroupTabVisible = false;
            }
            if (itemsSvr != null && itemsSvr.Count > 0)
            {
                ItemPicker.ItemsToSelectFromServer = itemsSvr;
            }
            else
            {
                ItemPicker.ServerTabVisible = false;
            }
            if (selectItems != null && selectItems.Count > 0)
            {
                ItemPicker.ItemsSelected = selectItems;
            }
            ItemPicker.ItemsSelectedChangedEvent += delegate(object sender, EventArgs e)
            {
                // Created is still false before the form is shown, so selection changes made
                // during setup leave OK disabled.
                if (base.Created)
                {
                    buttonOK.Enabled = true;
                }
            };
        }

        /// <summary>
        /// Walks the source tree depth first. A mapped item is added as the dictionary's own Item
        /// and its subtree is not copied. Any other item becomes a new Item with the same FQID and
        /// Name, and its children are copied the same way.
        /// </summary>
        private void CopyChildItems(List<Item> itemsNew, List<Item> itemSrc)
        {
            foreach (Item item in itemSrc)
            {
                Item value;
                if (DicItem.TryGetValue(item.FQID.ObjectId, out value))
                {
                    itemsNew.Add(value);
                    continue;
                }
                Item copy = new Item(item.FQID, item.Name);
                List<Item> children = item.GetChildren();
                if (children.Count > 0)
                {
                    List<Item> list = new List<Item>();
                    CopyChildItems(list, children);
                    copy.SetChildren(list);
                }
                itemsNew.Add(copy);
            }
        }

        /// <summary>
        /// Post-order walk that appends every item in the subtree, the root included, whose
        /// ObjectId is in DicItem. Children come before their parent.
        /// </summary>
        private void GetChildItems(List<Item> items, Item item)
        {
            List<Item> children = item.GetChildren();
            if (children.Count > 0)
            {
                foreach (Item child in children)
                {
                    GetChildItems(items, child);
                }
            }
            if (DicItem.ContainsKey(item.FQID.ObjectId))
            {
                items.Add(item);
            }
        }

        /// <summary>
        /// Folders are kept so the tree can still be browsed: a user-defined folder or any item
        /// with children passes. A leaf passes only when its ObjectId is in DicItem.
        /// </summary>
        private bool IsValid(Item item)
        {
            if (DicItem == null)
            {
                return false;
            }
            if (item.FQID.FolderType == FolderType.UserDefined)
            {
                return true;
            }
            if (item.GetChildren().Count > 0)
            {
                return true;
            }
            if (DicItem.ContainsKey(item.FQID.ObjectId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts the mapped items in the subtree, the root included. For example, a folder with
        /// two children, one of them mapped, gives 0 + 1 + 0 = 1.
        /// </summary>
        private int GetValidCnt(Item item)
        {
            if (DicItem == null)
            {
                return 0;
            }
            int count = 0;
            List<Item> children = item.GetChildren();
            if (children.Count > 0)
            {
                foreach (Item child in children)
                {
                    count += GetValidCnt(child);
                }
            }
            if (DicItem.ContainsKey(item.FQID.ObjectId))
            {
                count++;
            }
            return count;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// OK starts disabled and is enabled only by the selection-changed handler added in Init.
        /// </summary>
        private void InitializeComponent()
        {
            panelItemPicker = new System.Windows.Forms.Panel();
            buttonOK = new System.Windows.Forms.Button();
            buttonCancel = new System.Windows.Forms.Button();
            base.SuspendLayout();
            panelItemPicker.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            panelItemPicker.Location = new System.Drawing.Point(0, 1);
            panelItemPicker.Name = "panelItemPicker";
            panelItemPicker.Size = new System.Drawing.Size(781, 498);
            panelItemPicker.TabIndex = 0;
            buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonOK.Enabled = false;
            buttonOK.Location = new System.Drawing.Point(544, 518);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(110, 23);
            buttonOK.TabIndex = 1;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(660, 518);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(110, 23);
            buttonCancel.TabIndex = 2;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            base.AcceptButton = buttonOK;
            base.AutoScaleDimensions = new System.Drawing.SizeF(8f, 15f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.WhiteSmoke;
            base.CancelButton = buttonCancel;
            base.ClientSize = new System.Drawing.Size(782, 553);
            base.Controls.Add(buttonCancel);
            base.Controls.Add(buttonOK);
            base.Controls.Add(panelItemPicker);
            Font = new System.Drawing.Font("等线", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.MinimumSize = new System.Drawing.Size(600, 400);
            base.Name = "SelectItem";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Select devices";
            base.ResumeLayout(false);
        }
    }
}
