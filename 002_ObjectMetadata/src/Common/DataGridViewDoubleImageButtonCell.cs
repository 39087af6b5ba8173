/*
 * Draws a cell that shows one or two 24-pixel image buttons and reports hover and clicks through
 * its owning DataGridViewDoubleImageButtonColumn. It takes its images, tooltip texts and shared
 * ToolTip from that column. The integer cell value picks the layout: 2 shows a left and a right
 * button, and any other integer or null shows one button in the left slot. A string value shows
 * nothing and turns off interaction. Paint and DrawButtons place the buttons in grid coordinates,
 * while OnMouseMove and OnMouseClick recompute the same layout relative to the cell, so the three
 * layout calculations must change together.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// 双图片按钮单元格
    /// </summary>
    public class DataGridViewDoubleImageButtonCell : DataGridViewTextBoxCell
    {
        // 按钮尺寸
        private const int ButtonSize = 24;
        /// <summary>
        /// Gap between the two buttons. With ButtonSize this makes a 72-pixel group (24 + 24 + 24)
        /// that is centered in the cell.
        /// </summary>
        private const int ButtonSpacing = 24;

        // 鼠标悬停状态
        private int _hoverButtonIndex = -1; // -1=未悬停, 0=左按钮, 1=右按钮

        public DataGridViewDoubleImageButtonCell()
        {
            // Cell values are typed as int, matching the state checks in DrawButtons and the mouse
            // handlers.
            ValueType = typeof(int);
        }

        /// <summary>
        /// Paints background and border itself, then the buttons, and never draws the value as
        /// text. Each part is drawn only when it is requested in paintParts.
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

            // 绘制按钮
            if ((paintParts & DataGridViewPaintParts.ContentForeground) == DataGridViewPaintParts.ContentForeground)
            {
                DrawButtons(graphics, cellBounds, value);
            }
        }

        /// <summary>
        /// Without an owning column of the button column type nothing is drawn, because the images
        /// come from that column.
        /// </summary>
        protected void DrawButtons(Graphics graphics, Rectangle cellBounds, object value)
        {
            var column = OwningColumn as DataGridViewDoubleImageButtonColumn;
            if (column == null) return;

            // 获取状态
            bool isDoubleButton = false;
            if (value != null)
            {
                if (value is int)
                {
                    int state = (int)value;
                    isDoubleButton = (state == 2);
                }
                else if (value is string)
                {
                    // 文本状态不绘制图片
                    return;
                }
            }

            // 计算按钮位置（居中）
            int totalWidth = ButtonSize * 2 + ButtonSpacing;
            // Centers the 72-pixel group horizontally. For example, a cell at X=100 with width 120
            // gives x = 100 + (120 - 72) / 2 = 124, so the left button spans 124 to 148 and the
            // right one 172 to 196. A cell narrower than 72 pixels gives a negative offset.
            int x = cellBounds.X + (cellBounds.Width - totalWidth) / 2;
            int y = cellBounds.Y + (cellBounds.Height - ButtonSize) / 2;

            // 绘制左按钮 (State=1 单按钮, State=2 左按钮)
            Rectangle leftButtonBounds = new Rectangle(x, y, ButtonSize, ButtonSize);
            Image leftImage = null;
            // The single-button layout reuses the left slot, so a lone button sits left of center
            // rather than centered.
            if (isDoubleButton)
            {
                // The hover image is used only when the pointer is over button 0 and a hover image
                // is set. Otherwise the normal image is used, and if that is also null nothing is
                // drawn.
                leftImage = (_hoverButtonIndex == 0 && column.LeftButtonHoverImage != null) ? column.LeftButtonHoverImage : column.LeftButtonImage;
            }
            else
            {
                leftImage = (_hoverButtonIndex == 0 && column.SingleButtonHoverImage != null) ? column.SingleButtonHoverImage : column.SingleButtonImage;
            }
            
            if (leftImage != null)
            {
                graphics.DrawImage(leftImage, leftButtonBounds);
            }

            // 绘制右按钮 (仅 State=2)
            Rectangle rightButtonBounds = new Rectangle(x + ButtonSize + ButtonSpacing, y, ButtonSize, ButtonSize);
            // The right image is chosen in every state but drawn only in the two-button state
            // below.
            Image rightImage = (_hoverButtonIndex == 1 && column.RightButtonHoverImage != null) ? column.RightButtonHoverImage : column.RightButtonImage;
            
            if (isDoubleButton && rightImage != null)
            {
                graphics.DrawImage(rightImage, rightButtonBounds);
            }
        }

        /// <summary>
        /// Tracks which button the pointer is over. It uses the same layout as DrawButtons but in
        /// cell-relative coordinates, since e.Location is relative to the cell.
        /// </summary>
        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseMove(e);

            // 检查当前记录状态来判断是不是双按钮
            object value = DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            bool isDoubleButton = false;
            if (value != null)
            {
                if (value is int)
                {
                    int state = (int)value;
                    isDoubleButton = (state == 2);
                }
                else if (value is string)
                {
                    // In the text state there is no hover tracking, repaint or tooltip.
                    return; // 文字状态不作交互
                }
            }

            // 计算鼠标相对于单元格的位置
            Rectangle cellBounds = DataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);

            // 计算按钮区域
            int totalWidth = ButtonSize * 2 + ButtonSpacing;
            // Only the display rectangle's size is used. Its origin is left out so that the button
            // rectangles are relative to the cell, like e.Location.
            int x = (cellBounds.Width - totalWidth) / 2;
            int y = (cellBounds.Height - ButtonSize) / 2;

            Rectangle leftButtonBounds = new Rectangle(x, y, ButtonSize, ButtonSize);
            Rectangle rightButtonBounds = new Rectangle(x + ButtonSize + ButtonSpacing, y, ButtonSize, ButtonSize);

            int oldHover = _hoverButtonIndex;
            _hoverButtonIndex = -1;

            // The left button is tested first. In the single-button layout only the left rectangle
            // counts, so the pointer over the empty right slot clears the hover.
            if (leftButtonBounds.Contains(e.Location))
            {
                _hoverButtonIndex = 0;
            }
            else if (isDoubleButton && rightButtonBounds.Contains(e.Location))
            {
                _hoverButtonIndex = 1;
            }

            // 如果悬停状态改变，重绘单元格并更新 ToolTip
            if (oldHover != _hoverButtonIndex)
            {
                DataGridView?.InvalidateCell(this);
                UpdateToolTip(isDoubleButton);
            }
        }

        /// <summary>
        /// Hides the column's shared tooltip, then shows the hovered button's text 15 pixels right
        /// of and below the pointer if that text is not empty. With hover index -1 it only hides.
        /// </summary>
        private void UpdateToolTip(bool isDoubleButton)
        {
            var column = OwningColumn as DataGridViewDoubleImageButtonColumn;
            if (column == null || DataGridView == null) return;

            string toolTipText = null;
            
            if (_hoverButtonIndex == 0)
            {
                // 左侧/单按钮
                toolTipText = isDoubleButton ? column.LeftButtonToolTip : column.SingleButtonToolTip;
            }
            else if (_hoverButtonIndex == 1)
            {
                // 右侧按钮
                toolTipText = column.RightButtonToolTip;
            }

            if (column.ToolTip != null)
            {
                column.ToolTip.Hide(DataGridView);
            }

            if (!string.IsNullOrEmpty(toolTipText))
            {
                // 获取鼠标在控件中的坐标
                Point mousePos = DataGridView.PointToClient(Cursor.Position);
                if (column.ToolTip != null)
                {
                    column.ToolTip.Show(toolTipText, DataGridView, mousePos.X + 15, mousePos.Y + 15);
                }
            }
        }

        /// <summary>
        /// Clears hover, hides the tooltip and repaints only when a button was hovered, so leaving
        /// an idle cell does no work.
        /// </summary>
        protected override void OnMouseLeave(int rowIndex)
        {
            base.OnMouseLeave(rowIndex);
            if (_hoverButtonIndex != -1)
            {
                _hoverButtonIndex = -1;
                var column = OwningColumn as DataGridViewDoubleImageButtonColumn;
                if (DataGridView != null && column != null && column.ToolTip != null)
                {
                    column.ToolTip.Hide(DataGridView);
                }
                DataGridView?.InvalidateCell(this);
            }
        }

        /// <summary>
        /// Left clicks on a button raise the column's ButtonClick with button index 0 for the left
        /// or single button and 1 for the right one. Clicks elsewhere in the cell raise nothing.
        /// </summary>
        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseClick(e);

            if (e.Button != MouseButtons.Left)
                return;

            // 检查当前记录状态来判断是不是双按钮
            object value = DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            bool isDoubleButton = false;
            if (value != null)
            {
                if (value is int)
                {
                    int state = (int)value;
                    isDoubleButton = (state == 2);
                }
                else if (value is string)
                {
                    return; // 文字状态不做交互
                }
            }

            // 计算鼠标相对于单元格的位置
            Rectangle cellBounds = DataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
            
            // 计算按钮区域
            int totalWidth = ButtonSize * 2 + ButtonSpacing;
            // Uses the same cell-relative layout as OnMouseMove. Any change to ButtonSize,
            // ButtonSpacing or centering must be kept in step across DrawButtons, OnMouseMove and
            // this method.
            int x = (cellBounds.Width - totalWidth) / 2;
            int y = (cellBounds.Height - ButtonSize) / 2;

            Rectangle leftButtonBounds = new Rectangle(x, y, ButtonSize, ButtonSize);
            Rectangle rightButtonBounds = new Rectangle(x + ButtonSize + ButtonSpacing, y, ButtonSize, ButtonSize);

            // 检查左按钮
            if (leftButtonBounds.Contains(e.Location))
            {
                var column = OwningColumn as DataGridViewDoubleImageButtonColumn;
                if (column != null)
                {
                    column.OnButtonClick(new DoubleImageButtonClickEventArgs(e.RowIndex, e.ColumnIndex, 0));
                }
            }
            // 检查右按钮 (State=2)
            else if (isDoubleButton && rightButtonBounds.Contains(e.Location))
            {
                var column = OwningColumn as DataGridViewDoubleImageButtonColumn;
                if (column != null)
                {
                    column.OnButtonClick(new DoubleImageButtonClickEventArgs(e.RowIndex, e.ColumnIndex, 1));
                }
            }
        }
    }
}
