using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// 进度列
    /// Cells hold the progress as text: "-1" before any run (drawn empty), "0" to "100" (a bar with
    /// the percentage; text after the number is ignored), "fail" or "suc".
    /// </summary>
    public class DataGridViewProgressColumn : DataGridViewColumn
    {
        public DataGridViewProgressColumn()
        {
            CellTemplate = new DataGridViewProgressCell();
            // Read-only, because the progress text is only set by code.
            ReadOnly = true;
        }
    }

    /// <summary>
    /// 进度单元格
    /// </summary>
    public class DataGridViewProgressCell : DataGridViewTextBoxCell
    {
        public DataGridViewProgressCell()
        {
            ValueType = typeof(string);
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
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

            // A non-string value counts as empty and draws nothing.
            string process = value as string;
            if (string.IsNullOrEmpty(process) || process == "-1")
            {
                return;
            }

            // Content is inset 8 px on each side, so a 200 px cell leaves 184 px.
            Rectangle content = new Rectangle(cellBounds.X + 8, cellBounds.Y, cellBounds.Width - 16, cellBounds.Height);
            if (process == "fail" || process == "suc")
            {
                bool suc = process == "suc";
                Image icon = suc ? MsImage.Png40Complete : MsImage.Png40Fail;
                int x = content.X;
                // Without an icon, the text starts at the content's left edge.
                if (icon != null)
                {
                    graphics.DrawImage(icon, x, content.Y + (content.Height - 20) / 2, 20, 20);
                    x += 24;
                }
                TextRenderer.DrawText(graphics, suc ? "Success" : "Failed", cellStyle.Font,
                    new Rectangle(x, content.Y, content.Right - x, content.Height),
                    suc ? MsColor.MsGreen : MsColor.MsRed, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
                return;
            }

            // Any other text is read as a percentage: "45%" gives 45, "250" gives 100 and "abc"
            // gives 0.
            int percent = ParsePercent(process);
            string text = percent + "%";
            // The label space is always the width of "100%", so the bar keeps its length while the
            // number changes.
            int textWidth = TextRenderer.MeasureText("100%", cellStyle.Font).Width;
            // Math.Max keeps the bar width at 0 or more in very narrow cells.
            Rectangle bar = new Rectangle(content.X, content.Y + (content.Height - 8) / 2, Math.Max(0, content.Width - textWidth - 4), 8);
            using (Brush brush = new SolidBrush(MsColor.MsGray))
            {
                graphics.FillRectangle(brush, bar);
            }
            using (Brush brush = new SolidBrush(MsColor.MsBlue))
            {
                // Integer filled width: a 150 px bar at 45% fills 150 * 45 / 100 = 67 px.
                graphics.FillRectangle(brush, bar.X, bar.Y, bar.Width * percent / 100, bar.Height);
            }
            TextRenderer.DrawText(graphics, text, cellStyle.Font,
                new Rectangle(bar.Right + 4, content.Y, textWidth, content.Height),
                cellStyle.ForeColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
        }

        /// <summary>
        /// The leading digits of the text, kept within 0..100.
        /// </summary>
        private static int ParsePercent(string process)
        {
            int i = 0;
            while (i < process.Length && char.IsDigit(process[i]))
                i++;
            // A failed parse leaves 0; this covers no leading digits and a run of digits too long
            // for int.
            int.TryParse(process.Substring(0, i), out int percent);
            return Math.Max(0, Math.Min(100, percent));
        }
    }
}
