/*
 * Draws a cell holding LinkTextDisplayData as a blue underlined link part followed by plain text.
 * A left click on the link part raises the owning DataGridViewLinkTextColumn's LinkTextClick.
 * Paint records the link's rectangle in linkTextBounds, and OnMouseMove and OnMouseClick hit-test
 * the pointer against that stored rectangle. The link therefore responds only after the cell has
 * been painted with a link. The link may be shortened with "..." to leave room for the plain text,
 * which is always drawn whole.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// 可渲染 LinkText 和 NormalText 的交互单元格
    /// </summary>
    public class DataGridViewLinkTextCell : DataGridViewTextBoxCell
    {
        // 链接文本颜色和字体
        private static readonly Color LinkTextColor = Color.Blue;
        /// <summary>
        /// The link part always uses this fixed font instead of the cell style's font, so its size
        /// does not follow the cell style.
        /// </summary>
        private static readonly Font LinkFont = new Font("等线", 9, FontStyle.Underline, GraphicsUnit.Point, 134);

        /// <summary>
        /// Rectangle of the last drawn link, in the grid coordinates that Paint receives. It is
        /// empty when no link was drawn, and it is shared between Paint and the mouse handlers.
        /// </summary>
        private Rectangle linkTextBounds = Rectangle.Empty;

        public DataGridViewLinkTextCell()
        {
            // Values are expected to be LinkTextDisplayData. Any other non-null value paints no
            // content.
            ValueType = typeof(LinkTextDisplayData);
        }

        protected override void Paint(
            Graphics graphics,
            Rectangle clipBounds,
            Rectangle cellBounds,
            int rowIndex,
            DataGridViewElementStates cellState,
            object value,
            object formattedValue,
            string errorText,
            DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            // 绘制背景
            if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
            {
                using (Brush backBrush = new SolidBrush(cellStyle.BackColor))
                {
                    graphics.FillRectangle(backBrush, cellBounds);
                }
            }

            // 绘制边框
            if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
            {
                PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }

            // 绘制链接文本和普通文本
            if (value != null && (paintParts & DataGridViewPaintParts.ContentForeground) == DataGridViewPaintParts.ContentForeground)
            {
                // A value that is not LinkTextDisplayData paints only background and border and
                // clears the link rectangle.
                var data = value as LinkTextDisplayData;
                if (data != null)
                {
                    linkTextBounds = DrawLinkText(graphics, cellBounds, data, cellStyle);
                }
                else
                {
                    linkTextBounds = Rectangle.Empty;
                }
            }
            else
            {
                // Clearing the rectangle whenever content is skipped keeps an old link area from
                // staying clickable.
                linkTextBounds = Rectangle.Empty;
            }
        }

        /// <summary>
        /// 绘制链接文本和普通文本
        /// </summary>
        /// <param name="graphics">绘图上下文</param>
        /// <param name="cellBounds">单元格边界</param>
        /// <param name="data">显示数据</param>
        /// <param name="cellStyle">单元格样式</param>
        /// <returns>链接文本区域（用于点击检测），如果没有链接文本则返回空矩形</returns>
        private Rectangle DrawLinkText(Graphics graphics, Rectangle cellBounds, LinkTextDisplayData data, DataGridViewCellStyle cellStyle)
        {
            // 确保有可绘制内容
            if (string.IsNullOrEmpty(data.LinkText) && string.IsNullOrEmpty(data.NormalText))
            {
                return Rectangle.Empty;
            }

            // Plain text uses the cell style's font, falling back to the grid's font when the
            // style has none.
            Font font = cellStyle.Font ?? DataGridView.Font;
            Color textColor = cellStyle.ForeColor;
            // Leaves 4 pixels of padding on each side, and text starts at X + 4.
            float totalAvailableWidth = cellBounds.Width - 8;

            // 计算普通文本宽度
            SizeF normalTextSize = SizeF.Empty;
            if (!string.IsNullOrEmpty(data.NormalText))
            {
                normalTextSize = graphics.MeasureString(data.NormalText, font);
            }

            // 计算链接文本可用的最大宽度（总宽度 - 普通文本宽度）
            float maxLinkTextWidth = totalAvailableWidth - normalTextSize.Width;

            // 处理链接文本的截断
            string linkText = data.LinkText;
            SizeF linkTextSize = SizeF.Empty;
            
            if (!string.IsNullOrEmpty(linkText))
            {
                linkTextSize = graphics.MeasureString(linkText, LinkFont);
                // 使用严格的大于判断
                if (linkTextSize.Width > maxLinkTextWidth && maxLinkTextWidth > 0)
                {
                    SizeF ellipsisSize = graphics.MeasureString("...", LinkFont);
                    float maxPrefixWidth = maxLinkTextWidth - ellipsisSize.Width;
                    if (maxPrefixWidth > 0)
                    {
                        // Drops characters from the end until the prefix fits beside "...". For
                        // example, with 72 available and "..." measuring 12, the longest prefix no
                        // wider than 60 is kept. If not even one character fits, the loop ends
                        // without a match and the full link text stays.
                        for (int i = linkText.Length - 1; i > 0; i--)
                        {
                            string testText = linkText.Substring(0, i);
                            SizeF testSize = graphics.MeasureString(testText, LinkFont);

                            if (testSize.Width <= maxPrefixWidth)
                            {
                                linkText = testText + "...";
                                linkTextSize = graphics.MeasureString(linkText, LinkFont);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // 空间非常小，返回 "..."
                        linkText = "...";
                        linkTextSize = ellipsisSize;
                    }
                }
            }

            // 计算起始坐标（左对齐）
            float startX = cellBounds.X + 4;
            
            // 计算垂直居中位置（链接文本和普通文本在同一水平线）
            float textY = cellBounds.Y + (cellBounds.Height - Math.Max(linkTextSize.Height, normalTextSize.Height)) / 2;

            float currentX = startX;
            Rectangle linkBounds = Rectangle.Empty;

            // 绘制链接文本（蓝色下划线）
            if (!string.IsNullOrEmpty(linkText))
            {
                using (Brush linkBrush = new SolidBrush(LinkTextColor))
                {
                    graphics.DrawString(
                        linkText,
                        LinkFont,
                        linkBrush,
                        currentX,
                        textY);
                }
                // The cast to int truncates the values. Hit tests use this rectangle, so it
                // defines the clickable area.
                linkBounds = new Rectangle((int)currentX, (int)textY, (int)linkTextSize.Width, (int)linkTextSize.Height);
                currentX += linkTextSize.Width;
            }

            // 绘制普通文本（使用原有颜色）
            if (!string.IsNullOrEmpty(data.NormalText))
            {
                using (Brush normalBrush = new SolidBrush(textColor))
                {
                    graphics.DrawString(
                        data.NormalText,
                        font,
                        normalBrush,
                        currentX,
                        textY);
                }
            }

            // 返回链接文本区域用于点击检测
            return linkBounds;
        }

        /// <summary>
        /// Returns the joined link and plain text as the formatted value instead of the data
        /// object.
        /// </summary>
        protected override object GetFormattedValue(
            object value,
            int rowIndex,
            ref DataGridViewCellStyle cellStyle,
            TypeConverter valueTypeConverter,
            TypeConverter formattedValueTypeConverter,
            DataGridViewDataErrorContexts context)
        {
            var data = value as LinkTextDisplayData;
            if (data != null)
            {
                return data.GetFullText();
            }
            return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
        }

        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (DataGridView == null) return;

            Rectangle cellBounds = DataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
            // e.Location is relative to the cell. Adding the display rectangle's origin moves it
            // into the same coordinates as linkTextBounds.
            Point relativeMouse = new Point(e.Location.X + cellBounds.Left, e.Location.Y + cellBounds.Top);

            if (!linkTextBounds.IsEmpty && linkTextBounds.Contains(relativeMouse))
            {
                // Shows a hand cursor over the link. Anywhere else in the cell, every move sets
                // the grid's cursor back to the default.
                DataGridView.Cursor = Cursors.Hand;
            }
            else
            {
                DataGridView.Cursor = Cursors.Default;
            }
        }

        protected override void OnMouseLeave(int rowIndex)
        {
            base.OnMouseLeave(rowIndex);
            if (DataGridView != null)
            {
                DataGridView.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Left clicks inside the last painted link rectangle raise the column's LinkTextClick with
        /// the row and column. Other clicks do nothing beyond the base handling.
        /// </summary>
        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseClick(e);

            if (e.Button != MouseButtons.Left)
                return;

            // 转换鼠标坐标
            Rectangle cellBounds = DataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
            Point relativeMouse = new Point(e.Location.X + cellBounds.Left, e.Location.Y + cellBounds.Top);

            // 检查是否点击了链接文本
            if (!linkTextBounds.IsEmpty && linkTextBounds.Contains(relativeMouse))
            {
                var linkTextColumn = OwningColumn as DataGridViewLinkTextColumn;
                if (linkTextColumn != null)
                {
                    linkTextColumn.OnLinkTextClick(new LinkTextClickEventArgs(e.RowIndex, e.ColumnIndex));
                }
            }
        }
    }
}
