/*
 * Draws a cell holding StatusTextDisplayData as a red status text followed by the main text, with
 * an optional 24-pixel refresh icon in front that acts as a button. Paint draws through
 * DrawStatusTextInternal and stores the icon rectangle in statusIconBounds. OnMouseMove uses that
 * rectangle to switch the cursor, tooltip and hover flag, and OnMouseClick uses it to raise the
 * owning DataGridViewStatusTextColumn's StatusTextClick. The hover flag feeds into the next paint
 * to pick the hover icon, so every hover change is followed by a repaint. Without a status text,
 * the main text is drawn centered and no icon appears.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// 可渲染 MainText + StatusText 的自定义单元格
    /// </summary>
    public class DataGridViewStatusTextCell : DataGridViewTextBoxCell
    {
        // 状态文本颜色
        private static readonly Color StatusTextColor = Color.Red;

        /// <summary>
        /// Icon rectangle from the last paint, in the grid coordinates that Paint receives. It is
        /// empty when no icon was drawn.
        /// </summary>
        private Rectangle statusIconBounds = Rectangle.Empty;
        /// <summary>
        /// True while the pointer is over the icon. Only OnMouseMove and OnMouseLeave change it,
        /// and each change repaints the cell.
        /// </summary>
        private bool _isHoveringIcon = false;

        public DataGridViewStatusTextCell()
        {
            // Values are expected to be StatusTextDisplayData. Any other value paints only
            // background and border.
            ValueType = typeof(StatusTextDisplayData);
        }

        /// <summary>
        /// Paints background, border and then content. statusIconBounds is reset to empty whenever
        /// content is not drawn, so an old icon area never stays clickable.
        /// </summary>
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

            // 绘制状态文本和主文本
            if (value != null && (paintParts & DataGridViewPaintParts.ContentForeground) == DataGridViewPaintParts.ContentForeground)
            {
                var data = value as StatusTextDisplayData;
                if (data != null)
                {
                    // Text that does not fit, e.g. a main text left no width by the status text, is
                    // cut at the cell's edge rather than drawn over the next cells.
                    var state = graphics.Save();
                    graphics.IntersectClip(cellBounds);
                    statusIconBounds = DrawStatusText(graphics, cellBounds, data, cellStyle);
                    graphics.Restore(state);
                }
                else
                {
                    statusIconBounds = Rectangle.Empty;
                }
            }
            else
            {
                statusIconBounds = Rectangle.Empty;
            }
        }

        /// <summary>
        /// 绘制状态文本和主文本
        /// </summary>
        /// <param name="graphics">绘图上下文</param>
        /// <param name="cellBounds">单元格边界</param>
        /// <param name="data">显示数据</param>
        /// <param name="cellStyle">单元格样式</param>
        /// <returns>状态图标区域（用于点击检测），如果没有状态文本则返回空矩形</returns>
        private Rectangle DrawStatusText(Graphics graphics, Rectangle cellBounds, StatusTextDisplayData data, DataGridViewCellStyle cellStyle)
        {
            // Passes the current hover flag in, so the static drawing code needs no instance
            // state.
            return DrawStatusTextInternal(graphics, cellBounds, data, cellStyle, _isHoveringIcon);
        }

        /// <summary>
        /// 内部实现：绘制状态文本和主文本
        /// </summary>
        private static Rectangle DrawStatusTextInternal(Graphics graphics, Rectangle cellBounds, StatusTextDisplayData data, DataGridViewCellStyle cellStyle, bool isHoveringIcon = false)
        {
            // 确保有可绘制内容
            if (string.IsNullOrEmpty(data.StatusText) && string.IsNullOrEmpty(data.MainText))
            {
                // With neither text, nothing is drawn and no icon appears, even when StatusCheck
                // is 2.
                return Rectangle.Empty;
            }

            // Uses the style's font, with no fallback to the grid's font.
            Font font = cellStyle.Font;
            Color textColor = cellStyle.ForeColor;
            // Leaves 4 pixels of padding on each side of the cell.
            float totalAvailableWidth = cellBounds.Width - 8;

            // 计算状态文本宽度
            if (string.IsNullOrEmpty(data.StatusText))
            {
                // 如果没有状态文本，只绘制主文本（带截断保护）
                string displayMainText = data.MainText;
                if (!string.IsNullOrEmpty(displayMainText))
                {
                    SizeF displayMainTextSize = graphics.MeasureString(displayMainText, font);
                    // Shortens the text against the whole available width. For example, width 100
                    // gives 92, and with "..." measuring 12 the kept prefix is at most 80 wide.
                    if (displayMainTextSize.Width > totalAvailableWidth && totalAvailableWidth > 0)
                    {
                        // 截断文本，确保不超出对象边界
                        SizeF ellipsisSize = graphics.MeasureString("...", font);
                        float maxPrefixWidth = totalAvailableWidth - ellipsisSize.Width;
                        if (maxPrefixWidth > 0)
                        {
                            // Tries the longest prefix first, so the first match is the longest
                            // one that fits. If no prefix of at least one character fits, the full
                            // text stays and is cut by the clip set in Paint.
                            for (int i = displayMainText.Length - 1; i > 0; i--)
                            {
                                string testText = displayMainText.Substring(0, i);
                                SizeF testSize = graphics.MeasureString(testText, font);

                                if (testSize.Width <= maxPrefixWidth)
                                {
                                    displayMainText = testText + "...";
                                    displayMainTextSize = graphics.MeasureString(displayMainText, font);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // 空间非常小，返回 "..."
                            displayMainText = "...";
                            displayMainTextSize = graphics.MeasureString("...", font);
                        }
                    }
                    
                    // 计算主文本位置（水平垂直居中）
                    float mainTextX = cellBounds.X + (cellBounds.Width - displayMainTextSize.Width) / 2;
                    float displayMainTextY = cellBounds.Y + (cellBounds.Height - displayMainTextSize.Height) / 2;
                    
                    // 确保文本不会超出左右边界（加入安全边距）
                    if (mainTextX < cellBounds.X + 4)
                    {
                        mainTextX = cellBounds.X + 4;
                    }

                    // 绘制主文本
                    if (!string.IsNullOrEmpty(displayMainText))
                    {
                        using (Brush mainTextBrush = new SolidBrush(textColor))
                        {
                            graphics.DrawString(displayMainText, font, mainTextBrush, mainTextX, displayMainTextY);
                        }
                    }
                }
                // No status text means no icon, so nothing in the cell is clickable.
                return Rectangle.Empty;
            }

            // 有状态文本时，使用 DrawString 并通过调整 MainText 长度实现左右结构
            bool drawAnimation = data.StatusCheck == 2 && MsImage.Png24Refresh != null;
            float animationWidth = drawAnimation ? 24 : 0;
            
            // 测量状态文本宽度
            SizeF statusTextSize = graphics.MeasureString(data.StatusText, font);
            
            // 计算 MainText 可用的最大宽度（总宽度 - 动画宽度 - 状态文本宽度）
            float maxMainTextWidth = totalAvailableWidth - animationWidth - statusTextSize.Width;
            
            string truncatedMainText = data.MainText;
            SizeF mainTextSize = SizeF.Empty;

            // 如果 MainText 太长，截断
            if (!string.IsNullOrEmpty(truncatedMainText))
            {
                mainTextSize = graphics.MeasureString(truncatedMainText, font);
                // 使用严格的大于判断
                if (mainTextSize.Width > maxMainTextWidth && maxMainTextWidth > 0)
                {
                    // 截断文本，确保不超出对象边界
                    SizeF ellipsisSize = graphics.MeasureString("...", font);
                    float maxPrefixWidth = maxMainTextWidth - ellipsisSize.Width;
                    if (maxPrefixWidth > 0)
                    {
                        for (int i = truncatedMainText.Length - 1; i > 0; i--)
                        {
                            string testText = truncatedMainText.Substring(0, i);
                            SizeF testSize = graphics.MeasureString(testText, font);

                            if (testSize.Width <= maxPrefixWidth)
                            {
                                truncatedMainText = testText + "...";
                                mainTextSize = graphics.MeasureString(truncatedMainText, font);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // 空间非常小，返回 "..."
                        truncatedMainText = "...";
                        mainTextSize = graphics.MeasureString("...", font);
                    }
                }
            }
            
            // 计算整体内容宽度（动画 + 状态文本 + 主文本）
            float totalWidth = animationWidth + statusTextSize.Width + mainTextSize.Width;
            
            // 计算起始 X 坐标（水平居中）
            float startX = cellBounds.X + (cellBounds.Width - totalWidth) / 2;
            // 确保不会超出左右边界（加入安全边距）
            if (startX < cellBounds.X + 4)
            {
                startX = cellBounds.X + 4;
            }

            // 计算垂直居中位置
            int animationY = cellBounds.Y + (cellBounds.Height - 24) / 2;

            // 当前绘制位置
            float currentX = startX;

            // 先绘制动画图标
            if (drawAnimation)
            {
                // 悬停时使用悬停图标
                Image animationImage = isHoveringIcon && MsImage.Png24RefreshHover != null ? MsImage.Png24RefreshHover : MsImage.Png24Refresh;
                graphics.DrawImage(
                    animationImage,
                    currentX,
                    animationY,
                    24,
                    24);
                
                // 更新 X 坐标
                currentX += 24;
            }

            // 计算垂直居中位置（状态文本和主文本在同一水平线）
            float textY = cellBounds.Y + (cellBounds.Height - statusTextSize.Height) / 2;

            // 绘制状态文本
            using (Brush redBrush = new SolidBrush(StatusTextColor))
            {
                graphics.DrawString(
                    data.StatusText,
                    font,
                    redBrush,
                    currentX,
                    textY);
            }
            currentX += statusTextSize.Width;

            // 绘制主文本
            float mainTextY = cellBounds.Y + (cellBounds.Height - mainTextSize.Height) / 2;
            if (!string.IsNullOrEmpty(truncatedMainText))
            {
                using (Brush mainTextBrush = new SolidBrush(textColor))
                {
                    graphics.DrawString(
                        truncatedMainText,
                        font,
                        mainTextBrush,
                        currentX,
                        mainTextY);
                }
            }

            // 返回状态图标区域用于点击检测
            if (drawAnimation)
            {
                // Drawing started at startX, so this rectangle matches the drawn icon exactly. It
                // is the area the mouse handlers hit-test.
                return new Rectangle((int)startX, animationY, 24, 24);
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// Returns the status text and main text joined, instead of the data object.
        /// </summary>
        protected override object GetFormattedValue(
            object value,
            int rowIndex,
            ref DataGridViewCellStyle cellStyle,
            TypeConverter valueTypeConverter,
            TypeConverter formattedValueTypeConverter,
            DataGridViewDataErrorContexts context)
        {
            var data = value as StatusTextDisplayData;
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
            // e.Location is relative to the cell. Adding the cell's display origin puts it in the
            // same coordinates as statusIconBounds.
            Point relativeMouse = new Point(e.Location.X + cellBounds.Left, e.Location.Y + cellBounds.Top);

            // Hit-tests against the rectangle from the last paint. Before the first paint, or when
            // there is no icon, the rectangle is empty and never matches.
            if (!statusIconBounds.IsEmpty && statusIconBounds.Contains(relativeMouse))
            {
                DataGridView.Cursor = Cursors.Hand;
                
                // 动态设置提示
                UpdateToolTip("Refresh");

                if (!_isHoveringIcon)
                {
                    _isHoveringIcon = true;
                    DataGridView.InvalidateCell(this);
                }
            }
            else
            {
                DataGridView.Cursor = Cursors.Default;
                
                // 隐藏提示
                UpdateToolTip(string.Empty);

                if (_isHoveringIcon)
                {
                    _isHoveringIcon = false;
                    DataGridView.InvalidateCell(this);
                }
            }
        }

        /// <summary>
        /// Hides the column's shared tooltip, then shows the given text near the pointer. An empty
        /// text only hides it, and nothing happens if the owner is not a status column.
        /// </summary>
        private void UpdateToolTip(string toolTipText)
        {
            var statusTextColumn = OwningColumn as DataGridViewStatusTextColumn;
            if (statusTextColumn == null || DataGridView == null) return;

            if (statusTextColumn.ToolTip != null && DataGridView != null)
            {
                statusTextColumn.ToolTip.Hide(DataGridView);
            }

            if (!string.IsNullOrEmpty(toolTipText))
            {
                // 获取鼠标在控件中的坐标
                Point mousePos = DataGridView.PointToClient(Cursor.Position);
                // +15px 偏移
                if (statusTextColumn.ToolTip != null)
                {
                    statusTextColumn.ToolTip.Show(toolTipText, DataGridView, mousePos.X + 15, mousePos.Y + 15);
                }
            }
        }

        /// <summary>
        /// Resets the cursor, tooltip and hover state, so the icon goes back to its normal image on
        /// the next repaint.
        /// </summary>
        protected override void OnMouseLeave(int rowIndex)
        {
            base.OnMouseLeave(rowIndex);

            if (DataGridView != null)
            {
                DataGridView.Cursor = Cursors.Default;
            }
            
            // 隐藏提示
            UpdateToolTip(string.Empty);
            
            if (_isHoveringIcon)
            {
                _isHoveringIcon = false;
                DataGridView?.InvalidateCell(this);
            }
        }

        /// <summary>
        /// Left clicks on the icon raise StatusTextClick with the row and column. Clicks on the
        /// texts do nothing, because only the icon has a rectangle.
        /// </summary>
        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseClick(e);

            if (e.Button != MouseButtons.Left)
                return;

            // 转换鼠标坐标
            Rectangle cellBounds = DataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
            Point relativeMouse = new Point(e.Location.X + cellBounds.Left, e.Location.Y + cellBounds.Top);

            // 检查是否点击了状态图标
            if (!statusIconBounds.IsEmpty && statusIconBounds.Contains(relativeMouse))
            {
                var statusTextColumn = OwningColumn as DataGridViewStatusTextColumn;
                if (statusTextColumn != null)
                {
                    statusTextColumn.OnStatusTextClick(new StatusTextClickEventArgs(e.RowIndex, e.ColumnIndex));
                }
            }
        }
    }
}
