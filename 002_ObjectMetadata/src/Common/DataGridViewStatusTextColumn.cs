/*
 * Defines the value, event arguments and column for the status cell. StatusTextDisplayData carries
 * the state number, status text and main text that DataGridViewStatusTextCell draws. The column
 * installs that cell as its template and owns the ToolTip that all its cells share. It raises
 * StatusTextClick when a cell reports a click on its refresh icon.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// 状态文本点击事件参数
    /// </summary>
    public class StatusTextClickEventArgs : EventArgs
    {
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }

        public StatusTextClickEventArgs(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }
    }

    /// <summary>
    /// 状态文本显示数据
    /// 包含状态（0 正常，2 可点击刷新）、状态文本和主文本
    /// </summary>
    public class StatusTextDisplayData
    {
        /// <summary>
        /// The cell draws its refresh icon only when this value is 2.
        /// </summary>
        public int StatusCheck { get; set; }
        public string StatusText { get; set; }
        public string MainText { get; set; }

        public StatusTextDisplayData(int statusCheck, string statusText, string mainText)
        {
            StatusCheck = statusCheck;
            StatusText = statusText;
            MainText = mainText;
        }

        /// <summary>
        /// Status text and main text joined with no separator, in the order they are drawn.
        /// </summary>
        public string GetFullText()
        {
            return (StatusText ?? "") + (MainText ?? "");
        }

        /// <summary>
        /// Orders by the main text, then by the status text.
        /// </summary>
        public int CompareTo(StatusTextDisplayData other)
        {
            if (other == null)
                return 1;
            // string.Compare orders null before any string, so a null main text sorts first.
            int ret = string.Compare(MainText, other.MainText, StringComparison.CurrentCulture);
            if (ret != 0)
                return ret;
            return string.Compare(StatusText, other.StatusText, StringComparison.CurrentCulture);
        }

        public override string ToString()
        {
            return GetFullText();
        }
    }

    /// <summary>
    /// 状态与文本显示列
    /// </summary>
    public class DataGridViewStatusTextColumn : DataGridViewColumn
    {
        private ToolTip toolTip;
        
        public DataGridViewStatusTextColumn()
        {
            CellTemplate = new DataGridViewStatusTextCell();
            // Read-only, so the grid starts no edit in these cells.
            ReadOnly = true;
            toolTip = new ToolTip();
        }

        /// <summary>
        /// One ToolTip per column, shared by every cell in it. Cells hide it before showing new
        /// text.
        /// </summary>
        internal ToolTip ToolTip => toolTip;

        public override DataGridViewCell CellTemplate
        {
            get { return base.CellTemplate; }
            set
            {
                if (value != null &&
                    !value.GetType().IsAssignableFrom(typeof(DataGridViewStatusTextCell)))
                {
                    throw new InvalidCastException("Must be a DataGridViewStatusTextCell");
                }
                base.CellTemplate = value;
            }
        }

        /// <summary>
        /// 状态文本点击事件
        /// </summary>
        public event EventHandler<StatusTextClickEventArgs> StatusTextClick;

        /// <summary>
        /// Called by the cell when its icon is clicked. Without a subscriber the click has no
        /// effect.
        /// </summary>
        internal void OnStatusTextClick(StatusTextClickEventArgs e)
        {
            StatusTextClick?.Invoke(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            // The column owns the tooltip, so it disposes it and clears the field. Cells check for
            // null before using it.
            if (disposing && toolTip != null)
            {
                toolTip.Dispose();
                toolTip = null;
            }
            base.Dispose(disposing);
        }
    }
}
