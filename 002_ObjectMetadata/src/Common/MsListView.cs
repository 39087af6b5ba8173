/*
 * Owner-drawn single-column list whose rows are cards with an icon, truncated text and a
 * right-hand lock or delete button, plus the event argument types it raises. Selection is kept in
 * _selectItemIndex rather than in the native ListView selection: OnMouseDown raises the cancelable
 * ItemSelecting, stores the new index, repaints the old and new rows, then raises ItemSelected.
 * The mouse move and leave handlers keep _hoverIndex and _hoverOperateIndex current, invalidate
 * only the affected rows, and show or hide a tooltip over the button. MsListView_DrawItem reads
 * those three indexes to colour each row. Drawing, hover and click code all compute the button
 * rectangle from IcoSize and MarginLen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{

    /// <summary>
    /// Set Cancel to true in an ItemSelecting handler to keep the current selection; OldItemIndex
    /// is -1 when nothing was selected.
    /// </summary>
    public class ItemSelectingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public int NewItemIndex { get; set; }
        public ListViewItem NewItem { get; set; }
        public int OldItemIndex { get; set; }
    }
    public class ItemSelectedEventArgs : EventArgs
    {
        public int NewItemIndex { get; set; }
        public ListViewItem NewItem { get; set; }
        public int OldItemIndex { get; set; }
    }

   


    /// <summary>
    /// Attach this as a ListViewItem's Tag to get the custom card drawing; Lock chooses the lock
    /// glyph and the "Locked" tooltip over the delete ones, and Tag carries caller data.
    /// </summary>
    public class MsListViewItemData
    {
        public bool Lock {  get; set; }
        public object Tag { get; set; }

        public MsListViewItemData()
        {
            this.Lock= false;
        }
    }

    public class MsListView : ListView
    {
        private bool _isTooltipShown = false;
        /// <summary>
        /// 48 equals 12 + 24 + 12, matching the icon placement with a margin above and below in
        /// MsListView_DrawItem.
        /// </summary>
        public const int DefItemHeight = 48; // 默认项目高度
        /// <summary>
        /// -1 means no row is selected; both hover indexes use the same sentinel.
        /// </summary>
        private int _selectItemIndex = -1;
        private int _hoverIndex = -1;
        private int _hoverOperateIndex = -1;
        public Image IcoImage { get; set; }
        public Image IcoSelectedImage { get; set; }
        private const int IcoSize = 24; // 图标大小
        private const int MarginLen = 12;
        private ToolTip toolTip;
        public event EventHandler<ItemSelectingEventArgs> ItemSelecting;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<ListViewItemMouseClickEventArgs> OperateButtonClick;

        /// <summary>
        /// Write-only. Row height in details view follows the small image list's image height, so
        /// an empty ImageList of value x value pixels sets the row height; a new list is created on
        /// every assignment.
        /// </summary>
        public int ItemHeight
        {
            set
            {
                ImageList imageList = new ImageList();
                imageList.ImageSize = new Size(value, value);
                this.SmallImageList = imageList;
            }
        }
        /// <summary>
        /// Setting this from code moves the highlight and repaints the old and new rows, but raises
        /// neither ItemSelecting nor ItemSelected. Out-of-range values are stored, but nothing is
        /// invalidated for them.
        /// </summary>
        public int SelectItemIndex
        {
            get
            {
                return _selectItemIndex;
            }
            set
            {
                if (_selectItemIndex != value)
                {
                    int oldIndex = _selectItemIndex;
                    _selectItemIndex = value;

                    this.BeginUpdate();

                    // 重绘旧选中项和新选中项
                    if (oldIndex >= 0 && oldIndex < this.Items.Count)
                        this.Invalidate(this.Items[oldIndex].Bounds);

                    if (_selectItemIndex >= 0 && _selectItemIndex < this.Items.Count)
                        this.Invalidate(this.Items[_selectItemIndex].Bounds);

                    this.EndUpdate();
                }
            }
        }
        public MsListView()
        {
            toolTip = new ToolTip();

            this.OwnerDraw = true;
            this.View = View.Details;
            this.FullRowSelect = true;
            this.HeaderStyle = ColumnHeaderStyle.None;
            this.BorderStyle = BorderStyle.None;
            this.BackColor = System.Drawing.Color.White;
            this.Scrollable = true;
            this.HideSelection = false;
            this.MultiSelect = false;
            this.DoubleBuffered = true;

            this.DrawItem += MsListView_DrawItem;
            this.DrawColumnHeader += MsListView_DrawColumnHeader;
            this.MouseMove += MsListView_MouseMove;
            this.MouseLeave += MsListView_MouseLeave;
            this.MouseClick += MsListView_MouseClick;

        }

        /// <summary>
        /// Hides and disposes the tooltip only on an explicit dispose; any failure is logged
        /// through the VideoOS.Platform environment manager, and base disposal still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !this.IsDisposed && toolTip != null)
                {
                    this.toolTip.Hide(this);

                    this.toolTip.Dispose();
                    this.toolTip = null;


                }
            }
            catch (Exception ex)
            {

                VideoOS.Platform.EnvironmentManager.Instance.Log(false, nameof(Dispose), "Failed to hide tooltip: " + ex.Message);

            }

            base.Dispose(disposing);

        }

        /// <summary>
        /// Left-button presses on a row drive selection; pressing the already-selected row, empty
        /// space or another button does nothing here. A press on the operate button also goes
        /// through this path, so it selects its row before MsListView_MouseClick raises
        /// OperateButtonClick.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {

            if (e.Button == MouseButtons.Left)
            {


                ListViewItem item = this.GetItemAt(e.X, e.Y);
                if (item != null)
                {
                    int newIndex = item.Index;
                    int oldIndex = _selectItemIndex;

                    if (newIndex == oldIndex)
                        return;

                    // 触发选择中事件
                    ItemSelectingEventArgs selectingArgs = new ItemSelectingEventArgs
                    {
                        NewItemIndex = newIndex,
                        NewItem = item,
                        OldItemIndex = oldIndex,
                        Cancel = false
                    };

                    ItemSelecting?.Invoke(this, selectingArgs);

                    // A cancelled ItemSelecting leaves _selectItemIndex and the painted rows
                    // untouched.
                    if (selectingArgs.Cancel)
                        return;

                    // 更新选中项
                    _selectItemIndex = newIndex;

                    // 重绘选中状态
                    this.BeginUpdate();

                    // 重绘旧选中项和新选中项
                    if (oldIndex >= 0 && oldIndex < this.Items.Count)
                        this.Invalidate(this.Items[oldIndex].Bounds);

                    if (newIndex >= 0 && newIndex < this.Items.Count)
                        this.Invalidate(this.Items[newIndex].Bounds);

                    this.EndUpdate();

                    // 触发已选中事件
                    ItemSelectedEventArgs selectedArgs = new ItemSelectedEventArgs
                    {
                        NewItemIndex = newIndex,
                        NewItem = item,
                        OldItemIndex = oldIndex
                    };


                    // Raised after the repaint request, so handlers already see the new index in
                    // SelectItemIndex.
                    ItemSelected?.Invoke(this, selectedArgs);


                }
            }
        }


        private void MsListView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            // With HeaderStyle set to None and DrawDefault false, headers paint nothing.
            e.DrawDefault = false; // 不绘制默认列头
        }

        private void MsListView_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            var data = e.Item.Tag as MsListViewItemData;
            // Rows without MsListViewItemData in Tag fall back to the stock ListView drawing.
            if (data == null)
            {
                e.DrawDefault = true;
                return;
            }

            bool isSelected = this.SelectItemIndex == e.Item.Index;
            bool isHover = e.ItemIndex == _hoverIndex;
            bool isHoverOperate = e.ItemIndex == _hoverOperateIndex;

            // 背景颜色
            Color bgColor = (isSelected || isHover) ? MsColor.MsLightBlue : MsColor.MsGray;

            // 绘制背景
            using (Brush brush = new SolidBrush(Color.White))
            {
                // The whole row is cleared to white first, then a coloured card inset 3 px on each
                // side is filled; for a 48 px row at Top 0, the card spans y 3 to 45.
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
            using (Brush brush = new SolidBrush(bgColor))
            {
                Rectangle bgRect = e.Bounds;
                bgRect.X += 3;
                bgRect.Y += 3;
                bgRect.Width -= 6;
                bgRect.Height -= 6;
                e.Graphics.FillRectangle(brush, bgRect);
            }

            // 绘制边框（选中时）
            if (isSelected)
            {
                using (Pen pen = new Pen(MsColor.MsBlue, 1))
                {
                    // The selection border is drawn 2 px in so it frames the card; for a 48 px
                    // row, the rectangle is at y 2 with height 44.
                    Rectangle rect = e.Bounds;
                    rect.X += 2;
                    rect.Y += 2;
                    rect.Width -= 4;
                    rect.Height -= 4;
                    e.Graphics.DrawRectangle(pen, rect);
                }
            }

            // 准备图标
            Image iconToDraw = isSelected && IcoSelectedImage != null ? IcoSelectedImage : IcoImage;
            // The selected icon is used only when the row is selected and IcoSelectedImage is set.
            // The operate glyph follows data.Lock and switches to its hover variant while the
            // pointer is over this row's button.
            Image operateImage = data.Lock ? MsImage.Png24Lock : MsImage.Png24Delete;

            if (isHoverOperate)
            {
                operateImage = data.Lock ? MsImage.Png24LockHover : MsImage.Png24DeleteHover;
            }

           

            // Both icons are drawn 24 px square, 12 px in from the top and sides, whatever the
            // images' own sizes; for example, a row from x 0 to 300 puts the icon at 12 and the
            // button at 264.
            int iconX = e.Bounds.Left + MarginLen;
            int operateX = e.Bounds.Right-MarginLen- IcoSize;
            int iconY = e.Bounds.Top + MarginLen;

            if (iconToDraw != null)
            {
                
                e.Graphics.DrawImage(iconToDraw, iconX,iconY, IcoSize, IcoSize);
            }

            // 绘制操作按钮
            if (operateImage != null)
            {
               
                e.Graphics.DrawImage(operateImage, operateX, iconY, IcoSize, IcoSize);
            }

            
            // Text starts right after the icon, or at the left margin when there is no icon, and
            // is centred vertically by its measured height.
            int textX = iconX + (iconToDraw != null ? IcoSize : 0);
           
            int textY = e.Bounds.Top + (e.Bounds.Height - (int)e.Graphics.MeasureString(e.Item.Text, this.Font).Height) / 2;

 
            Color textColor = isSelected ? MsColor.MsBlue : Color.Black;

            // 绘制文字（带省略逻辑）
            int maxTextWidth = operateX - textX- MarginLen;
            // Room for text ends one margin before the button; with the 300 px row above, text at
            // 36 leaves 264 - 36 - 12 = 216 px.
            string displayText = e.Item.Text;

            SizeF textSize = e.Graphics.MeasureString(displayText, this.Font);
            if (textSize.Width > maxTextWidth)
            {
                SizeF ellipsisSize = e.Graphics.MeasureString("...", this.Font);
                float availableWidth = maxTextWidth - ellipsisSize.Width;

                // Shortens the text one character at a time from the end until the prefix plus
                // "..." fits; when even the ellipsis alone is too wide, only "..." is drawn.
                if (availableWidth > 0)
                {
                    for (int i = displayText.Length - 1; i > 0; i--)
                    {
                        string testText = displayText.Substring(0, i);
                        float testWidth = e.Graphics.MeasureString(testText, this.Font).Width;

                        if (testWidth <= availableWidth)
                        {
                            displayText = testText + "...";
                            break;
                        }
                    }
                }
                else
                {
                    displayText = "...";
                }
            }

            // 绘制文本
            using (Brush brush = new SolidBrush(textColor))
            {
                e.Graphics.DrawString(displayText, this.Font, brush, textX, textY);
            }

        }

        private void MsListView_MouseMove(object sender, MouseEventArgs e)
        {
            // Hit-testing uses the same button rectangle as MsListView_DrawItem: the right edge
            // minus margin and icon size, 12 px from the row top.
            ListViewItem item = this.GetItemAt(e.X, e.Y);
            if (item != null)
            {
                int hoverIndex = item.Index;
                // Records whether this row's button was already hovered before this move, so the
                // code below avoids repainting on every move inside it.
                bool oldIsHover = _hoverOperateIndex == hoverIndex;

                Rectangle operateBounds = new Rectangle(
                    item.Bounds.Right - IcoSize - MarginLen ,
                    item.Bounds.Top + MarginLen,
                   IcoSize,
                    IcoSize);

                bool isHover = operateBounds.Contains(e.Location);

                // 悬停行变化
                if (_hoverIndex != hoverIndex)
                {
                    // Moving to another row repaints both the row left and the row entered, so
                    // their hover backgrounds update.
                    if (_hoverIndex >= 0 && _hoverIndex < this.Items.Count)
                        this.Invalidate(this.Items[_hoverIndex].Bounds);

                    _hoverIndex = hoverIndex;

                    if (_hoverIndex >= 0 && _hoverIndex < this.Items.Count)
                        this.Invalidate(this.Items[_hoverIndex].Bounds);
                }

                // 操作按钮悬停变化
                if (isHover)
                {
                    // Entering a different row's button hides the tooltip still showing for the
                    // previous one, so the next block can show it at the new position.
                    if (_hoverOperateIndex != hoverIndex)
                    {
                        if (_isTooltipShown)
                        {
                            SafeHideToolTip();
                            _isTooltipShown = false;
                        }
                    }
                    _hoverOperateIndex = hoverIndex;

                    if (!oldIsHover)
                    {
                        // 进入操作按钮悬停区域，重绘
                        this.Invalidate(item.Bounds);
                    }

                    // The tooltip is shown once per button entry, offset 15 px from the pointer,
                    // and only for rows carrying MsListViewItemData; its text follows Lock.
                    if (!_isTooltipShown)
                    {
                        // 显示ToolTip
                        var data = item.Tag as MsListViewItemData;
                        if(data!=null)
                        {
                            if (toolTip != null)
                            {
                                toolTip.Show(data.Lock ? "Locked" : "Delete", this, e.X + 15, e.Y + 15);
                                _isTooltipShown = true;
                            }

                        }
                      

                    }
                   
                }
                else
                {
                    // Leaving a button repaints that row back to its normal glyph and hides the
                    // tooltip.
                    if (_hoverOperateIndex != -1)
                    {
                        if (_hoverOperateIndex >= 0 && _hoverOperateIndex < this.Items.Count)
                            this.Invalidate(this.Items[_hoverOperateIndex].Bounds);

                        _hoverOperateIndex = -1;

                        if (_isTooltipShown)
                        {
                            SafeHideToolTip();
                            _isTooltipShown = false;
                        }
                    }
                }
            }
            else
            {
                // A pointer over empty space is treated like leaving the control; the handler
                // ignores its arguments, so null is passed.
                MsListView_MouseLeave(null, null);
            }
        }

        private void MsListView_MouseLeave(object sender, EventArgs e)
        {
            // 清除所有悬停状态
            if (_hoverIndex != -1 || _hoverOperateIndex != -1)
            {
                // Both hovered rows are repainted before the indexes are reset, so they draw
                // without hover state; the button row is invalidated separately only when it
                // differs from the hover row.
                if (_hoverIndex >= 0 && _hoverIndex < this.Items.Count)
                    this.Invalidate(this.Items[_hoverIndex].Bounds);

                if (_hoverOperateIndex != _hoverIndex && _hoverOperateIndex != -1 &&
                    _hoverOperateIndex >= 0 && _hoverOperateIndex < this.Items.Count &&
                    _hoverOperateIndex != _hoverIndex)
                {
                    this.Invalidate(this.Items[_hoverOperateIndex].Bounds);
                }

                _hoverIndex = -1;
                _hoverOperateIndex = -1;

                if (_isTooltipShown)
                {
                    SafeHideToolTip();
                    _isTooltipShown = false;
                }

            }
        }


        // 安全的ToolTip隐藏
        private void SafeHideToolTip()
        {
            // Skips a disposed control or a tooltip already released in Dispose, and swallows
            // ObjectDisposedException from Hide.
            if (!this.IsDisposed && toolTip != null)
            {
                try
                {
                    this.toolTip.Hide(this);
                }
                catch (ObjectDisposedException)
                {
                    // 静默处理已释放的情况
                }
            }
        }

        /// <summary>
        /// Raises OperateButtonClick when the click lands on a row's button rectangle; this handler
        /// ignores clicks elsewhere, since selection is done in OnMouseDown.
        /// </summary>
        private void MsListView_MouseClick(object sender, MouseEventArgs e)
        {
            ListViewItem item = this.GetItemAt(e.X, e.Y);

            if (item != null)
            {



                // 计算操作按钮区域
                Rectangle operateBounds = new Rectangle(
                    item.Bounds.Right - IcoSize - MarginLen,
                    item.Bounds.Top + MarginLen,
                    IcoSize,
                    IcoSize);

                if (operateBounds.Contains(e.Location))
                {
                    // 触发操作按钮点击事件
                    OperateButtonClick?.Invoke(this, new ListViewItemMouseClickEventArgs(item, e));

                }

            }
        }

    }

    /// <summary>
    /// Carries the row whose button was clicked, together with the original mouse event.
    /// </summary>
    public class ListViewItemMouseClickEventArgs : EventArgs
    {
        public ListViewItem Item { get; }
        public MouseEventArgs MouseEventArgs { get; }

        public ListViewItemMouseClickEventArgs(ListViewItem item, MouseEventArgs mouseEventArgs)
        {
            Item = item;
            MouseEventArgs = mouseEventArgs;
        }
    }
}
