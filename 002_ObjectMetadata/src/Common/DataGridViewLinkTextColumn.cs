/*
 * Holds the types behind the link column. These are the click event arguments, the
 * LinkTextDisplayData value that DataGridViewLinkTextCell draws, and the column itself. The column
 * installs that cell as its template and passes the cell's link clicks on to LinkTextClick
 * subscribers.
 */
using System;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// 链接文本点击事件参数
    /// </summary>
    public class LinkTextClickEventArgs : EventArgs
    {
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }

        public LinkTextClickEventArgs(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }
    }

    /// <summary>
    /// 链接文本显示数据
    /// 包含链接文本和普通文本
    /// </summary>
    public class LinkTextDisplayData
    {
        public string LinkText { get; set; }
        public string NormalText { get; set; }

        public LinkTextDisplayData(string linkText, string normalText)
        {
            LinkText = linkText;
            NormalText = normalText;
        }

        /// <summary>
        /// Nulls count as empty, so the result is never null. For example, link "abc" with a null
        /// normal text gives "abc", and both null give "".
        /// </summary>
        public string GetFullText()
        {
            if (string.IsNullOrEmpty(NormalText))
                return LinkText ?? "";
            if (string.IsNullOrEmpty(LinkText))
                return NormalText ?? "";
            return LinkText + NormalText;
        }

        public override string ToString()
        {
            return GetFullText();
        }
    }

    /// <summary>
    /// 链接文本列
    /// </summary>
    public class DataGridViewLinkTextColumn : DataGridViewTextBoxColumn
    {
        public DataGridViewLinkTextColumn()
        {
            // New cells of this column are copied from this template, so they draw and hit-test
            // links.
            CellTemplate = new DataGridViewLinkTextCell();
        }

        public override DataGridViewCell CellTemplate
        {
            get { return base.CellTemplate; }
            set
            {
                if (value != null &&
                    !value.GetType().IsAssignableFrom(typeof(DataGridViewLinkTextCell)))
                {
                    throw new InvalidCastException("Must be a DataGridViewLinkTextCell");
                }
                base.CellTemplate = value;
            }
        }

        /// <summary>
        /// 链接文本点击事件
        /// </summary>
        public event EventHandler<LinkTextClickEventArgs> LinkTextClick;

        /// <summary>
        /// Called by the cell when its link is clicked. Nothing happens when no handler is
        /// attached.
        /// </summary>
        internal void OnLinkTextClick(LinkTextClickEventArgs e)
        {
            LinkTextClick?.Invoke(this, e);
        }
    }
}
