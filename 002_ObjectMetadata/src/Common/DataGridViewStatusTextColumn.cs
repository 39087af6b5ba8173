using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// 状态与文本显示列
    /// </summary>
    public class DataGridViewStatusTextColumn : DataGridViewColumn
    {
        /// <summary>
        /// One tooltip per column, shared by all of its cells; the cells reach it through the
        /// ToolTip property.
        /// </summary>
        private ToolTip toolTip;
        
        public DataGridViewStatusTextColumn()
        {
            CellTemplate = new DataGridViewStatusTextCell();
            ReadOnly = true;
            toolTip = new ToolTip();
        }

        internal ToolTip ToolTip => toolTip;

        public override DataGridViewCell CellTemplate
        {
            get { return base.CellTemplate; }
            set
            {
                // Accepts null, or a cell whose runtime type DataGridViewStatusTextCell can be
                // assigned to. Any other type throws.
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

        internal void OnStatusTextClick(StatusTextClickEventArgs e)
        {
            StatusTextClick?.Invoke(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            // The cells check ToolTip for null, so once the column is disposed they stop showing
            // tips.
            if (disposing && toolTip != null)
            {
                toolTip.Dispose();
                toolTip = null;
            }
            base.Dispose(disposing);
        }
    }
}
