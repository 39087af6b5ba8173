using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// 自定义复选框列
    /// Cells hold a CheckBoxState and draw it; the header draws HeaderCheckBoxState. Clicks are
    /// handled by the grid's owner, which sets the states. While ShouldDisable returns true every
    /// box is drawn disabled.
    /// </summary>
    public class DataGridViewCustomCheckBoxColumn : DataGridViewColumn
    {
        /// <summary>
        /// The header box starts unchecked until the owner sets a state.
        /// </summary>
        private CheckBoxState _headerCheckBoxState = CheckBoxState.UncheckedNormal;

        public DataGridViewCustomCheckBoxColumn()
        {
            // With the custom template and header cell, every cell and the header draw through
            // DrawCheckBox.
            CellTemplate = new DataGridViewCustomCheckBoxCell();
            HeaderCell = new DataGridViewCustomCheckBoxHeaderCell();
        }

        /// <summary>
        /// ShouldDisable is asked on every paint, so a change only shows after the grid repaints.
        /// </summary>
        public Func<bool> ShouldDisable { get; set; }

        public CheckBoxState HeaderCheckBoxState
        {
            get { return _headerCheckBoxState; }
            set
            {
                _headerCheckBoxState = value;
                // Before the column is in a grid, DataGridView is null; the state is then only
                // stored and is drawn on the first paint.
                DataGridView?.InvalidateCell(HeaderCell);
            }
        }

        /// <summary>
        /// Any column type is accepted; only a DataGridViewCustomCheckBoxColumn with ShouldDisable
        /// set can draw disabled boxes.
        /// </summary>
        internal static void DrawCheckBox(Graphics graphics, Rectangle cellBounds, CheckBoxState state, DataGridViewColumn column)
        {
            var col = column as DataGridViewCustomCheckBoxColumn;
            if (col?.ShouldDisable != null && col.ShouldDisable())
            {
                state = ToDisabled(state);
            }
            Size size = CheckBoxRenderer.GetGlyphSize(graphics, state);
            // The glyph is centred in the cell: a 13 px glyph in a 60 px wide cell at X 100 is
            // drawn at X 100 + (60 - 13) / 2 = 123.
            var pt = new Point(cellBounds.X + (cellBounds.Width - size.Width) / 2,
                cellBounds.Y + (cellBounds.Height - size.Height) / 2);
            CheckBoxRenderer.DrawCheckBox(graphics, pt, state);
        }

        /// <summary>
        /// Hot and pressed states fold into the disabled state of the same check value; states
        /// already disabled come back unchanged.
        /// </summary>
        private static CheckBoxState ToDisabled(CheckBoxState state)
        {
            switch (state)
            {
                case CheckBoxState.CheckedNormal:
                case CheckBoxState.CheckedHot:
                case CheckBoxState.CheckedPressed:
                    return CheckBoxState.CheckedDisabled;
                case CheckBoxState.MixedNormal:
                case CheckBoxState.MixedHot:
                case CheckBoxState.MixedPressed:
                    return CheckBoxState.MixedDisabled;
                case CheckBoxState.UncheckedNormal:
                case CheckBoxState.UncheckedHot:
                case CheckBoxState.UncheckedPressed:
                    return CheckBoxState.UncheckedDisabled;
            }
            return state;
        }
    }

    /// <summary>
    /// 自定义复选框单元格
    /// </summary>
    public class DataGridViewCustomCheckBoxCell : DataGridViewTextBoxCell
    {
        public DataGridViewCustomCheckBoxCell()
        {
            // Values must be CheckBoxState; any other value draws an empty cell.
            ValueType = typeof(CheckBoxState);
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            // Only background and border are painted by hand, and no base paint runs, so the value
            // is never drawn as text.
            if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
            {
                using (Brush backBrush = new SolidBrush(cellStyle.BackColor))
                {
                    graphics.FillRectangle(backBrush, cellBounds);
                }
            }
            if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
            {
                PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }
            // A cell without a state yet draws no box.
            if (value is CheckBoxState state)
            {
                DataGridViewCustomCheckBoxColumn.DrawCheckBox(graphics, cellBounds, state, OwningColumn);
            }
        }
    }

    /// <summary>
    /// 自定义复选框列头
    /// </summary>
    public class DataGridViewCustomCheckBoxHeaderCell : DataGridViewColumnHeaderCell
    {
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            // The header text is left out of the base paint so the check box takes its place.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue,
                errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);
            // A header cell on another column type draws no box.
            if (OwningColumn is DataGridViewCustomCheckBoxColumn col)
            {
                DataGridViewCustomCheckBoxColumn.DrawCheckBox(graphics, cellBounds, col.HeaderCheckBoxState, col);
            }
        }
    }
}
