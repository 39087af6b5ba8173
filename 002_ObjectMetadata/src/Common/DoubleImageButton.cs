/*
 * Defines the double image button column and its click event arguments. The column supplies
 * DataGridViewDoubleImageButtonCell as its template. It also holds everything the cells read while
 * painting and handling the mouse: normal and hover images for the left, right and single buttons,
 * their tooltip texts, and one ToolTip shared by all its cells. Cells report clicks through
 * OnButtonClick, which raises ButtonClick with the row, column and button index.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// 双图片按钮点击事件参数
    /// </summary>
    public class DoubleImageButtonClickEventArgs : EventArgs
    {
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        /// <summary>
        /// 0 is also used for the single button, since it occupies the left slot.
        /// </summary>
        public int ButtonIndex { get; set; } // 0=左按钮, 1=右按钮

        public DoubleImageButtonClickEventArgs(int rowIndex, int columnIndex, int buttonIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            ButtonIndex = buttonIndex;
        }
    }

    /// <summary>
    /// 双图片按钮列
    /// </summary>
    public class DataGridViewDoubleImageButtonColumn : DataGridViewColumn
    {
        private ToolTip toolTip;

        public DataGridViewDoubleImageButtonColumn()
        {
            CellTemplate = new DataGridViewDoubleImageButtonCell();
            // Read-only, so the grid starts no edit in these cells.
            ReadOnly = true;
            toolTip = new ToolTip();
        }

        /// <summary>
        /// Shared by all cells of the column. Each cell hides it before showing its own text.
        /// </summary>
        internal ToolTip ToolTip => toolTip;

        public override DataGridViewCell CellTemplate
        {
            get { return base.CellTemplate; }
            set
            {
                if (value != null &&
                    !value.GetType().IsAssignableFrom(typeof(DataGridViewDoubleImageButtonCell)))
                {
                    throw new InvalidCastException("Must be a DataGridViewDoubleImageButtonCell");
                }
                base.CellTemplate = value;
            }
        }

        /// <summary>
        /// 左按钮工具提示
        /// </summary>
        public string LeftButtonToolTip { get; set; }

        /// <summary>
        /// 右按钮工具提示
        /// </summary>
        public string RightButtonToolTip { get; set; }

        /// <summary>
        /// 单个按钮工具提示
        /// </summary>
        public string SingleButtonToolTip { get; set; }

        /// <summary>
        /// 左按钮图片
        /// </summary>
        public Image LeftButtonImage { get; set; }

        /// <summary>
        /// 右按钮图片
        /// </summary>
        public Image RightButtonImage { get; set; }

        /// <summary>
        /// 左按钮鼠标悬停图片
        /// </summary>
        public Image LeftButtonHoverImage { get; set; }

        /// <summary>
        /// 右按钮鼠标悬停图片
        /// </summary>
        public Image RightButtonHoverImage { get; set; }

        /// <summary>
        /// 单个按钮图片
        /// </summary>
        public Image SingleButtonImage { get; set; }

        /// <summary>
        /// 单个按钮鼠标悬停图片
        /// </summary>
        public Image SingleButtonHoverImage { get; set; }

        /// <summary>
        /// 按钮点击事件
        /// </summary>
        public event EventHandler<DoubleImageButtonClickEventArgs> ButtonClick;

        /// <summary>
        /// Called by the cell when a click lands on a button. Nothing happens without subscribers.
        /// </summary>
        internal void OnButtonClick(DoubleImageButtonClickEventArgs e)
        {
            ButtonClick?.Invoke(this, e);
        }

        /// <summary>
        /// A copy of the column (the designer's column editor copies columns) keeps its images and
        /// tooltip texts.
        /// </summary>
        public override object Clone()
        {
            var column = (DataGridViewDoubleImageButtonColumn)base.Clone();
            // Only references are copied, so the clone and the original share the same Image
            // objects.
            column.LeftButtonToolTip = LeftButtonToolTip;
            column.RightButtonToolTip = RightButtonToolTip;
            column.SingleButtonToolTip = SingleButtonToolTip;
            column.LeftButtonImage = LeftButtonImage;
            column.RightButtonImage = RightButtonImage;
            column.LeftButtonHoverImage = LeftButtonHoverImage;
            column.RightButtonHoverImage = RightButtonHoverImage;
            column.SingleButtonImage = SingleButtonImage;
            column.SingleButtonHoverImage = SingleButtonHoverImage;
            return column;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && toolTip != null)
            {
                // Disposes the shared tooltip together with the column. Cells check for null
                // before using it.
                toolTip.Dispose();
                toolTip = null;
            }
            base.Dispose(disposing);
        }
    }
}
