/*
 * A white user control that stacks a bold title label, an add button and an owner-drawn list view
 * in one column. The constructor runs the designer layout first and then sets the button's border
 * width and images and adds the single list column. Because of that order, these settings replace
 * the designer's zero border and null images. Callers reach the button and list through read-only
 * properties and fill the list through the add and clear methods.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    public class MsItemListControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private Label labelTitle;
        private MsButtonImage buttonAdd;
        private MsListView listView;

        public MsButtonImage ButtonAdd { get { return buttonAdd; } }
        public MsListView ListView { get { return listView; } }

        public MsItemListControl()
        {
            InitializeComponent();

            // ButtonAdd
            this.buttonAdd.BorderWidth = 1;
            this.buttonAdd.CenterImage = MsImage.Png24Add;
            this.buttonAdd.CenterHoverImage = MsImage.Png24AddHover;

            // ListView
            this.listView.ItemHeight = 48;
            // The width is computed once, here: with the designer width of 346, the column is 346
            // minus the system scroll bar width. It does not follow later resizes of the anchored
            // list.
            this.listView.Columns.Add("Item", this.listView.Width - SystemInformation.VerticalScrollBarWidth, HorizontalAlignment.Left);
        }

        /// <summary>
        /// Set Title
        /// </summary>
        /// <param name="title"></param>
        public void SetTitle(string title)
        {
            this.labelTitle.Text = title;
        }

        /// <summary>
        /// Add Item
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(ListViewItem item)
        {
            // BeginUpdate and EndUpdate hold off repainting until the item is in the list.
            this.listView.BeginUpdate();
            this.listView.Items.Add(item);
            this.listView.EndUpdate();
        }

        /// <summary>
        /// Add Items
        /// </summary>
        /// <param name="items"></param>
        public void AddItems(System.Collections.Generic.List<ListViewItem> items)
        {
            // One BeginUpdate and EndUpdate pair covers the whole batch, so the list repaints once
            // rather than once for each item.
            this.listView.BeginUpdate();
            foreach (var item in items)
            {
                this.listView.Items.Add(item);
            }
            this.listView.EndUpdate();
        }

        /// <summary>
        /// Clear Items
        /// </summary>
        public void ClearItems()
        {
            this.listView.Items.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelTitle = new Label();
            this.listView = new MsListView();
            this.buttonAdd = new MsButtonImage();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.labelTitle.Location = new Point(16, 13);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(63, 15);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Item List";
            // 
            // listView
            // 
            this.listView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.listView.BackColor = Color.White;
            this.listView.BorderStyle = BorderStyle.None;
            this.listView.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.listView.FullRowSelect = true;
            this.listView.HeaderStyle = ColumnHeaderStyle.None;
            this.listView.HideSelection = false;
            this.listView.IcoImage = null;
            this.listView.IcoSelectedImage = null;
            this.listView.Location = new Point(11, 86);
            this.listView.Name = "listView";
            this.listView.OwnerDraw = true;
            this.listView.Size = new Size(346, 611);
            this.listView.TabIndex = 2;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = View.Details;
            // 
            // buttonAdd
            // 
            this.buttonAdd.BackColor = Color.White;
            this.buttonAdd.BorderColor = Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(207)))), ((int)(((byte)(213)))));
            this.buttonAdd.BorderWidth = 0;
            this.buttonAdd.CenterHoverImage = null;
            this.buttonAdd.CenterImage = null;
            this.buttonAdd.Enable = true;
            this.buttonAdd.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.buttonAdd.ForeColor = Color.Black;
            this.buttonAdd.Location = new Point(12, 42);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new Size(321, 38);
            this.buttonAdd.TabIndex = 1;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // MsItemListControl
            // 
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.listView);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.labelTitle);
            this.Name = "MsItemListControl";
            this.Size = new Size(360, 700);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
