/*
 * Replaces a rich text box's standard single-line frame with a border of configurable color and
 * width, drawn in the non-client area. After the control has handled each WM_PAINT or WM_NCPAINT,
 * DrawBorder obtains a window DC. It paints over the outer two-pixel ring with the parent's
 * background color, then strokes the custom rectangle. Property changes, resizing, focus changes
 * and enable changes all call RedrawBorder, which sends WM_NCPAINT so the same WndProc path
 * repaints the border.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    public class MsBorderedRichTextBox : RichTextBox
    {
        // 导入Windows API函数
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetWindowDC(IntPtr hWnd);

        /// <summary>
        /// Releases the DC that DrawBorder gets from GetWindowDC; DrawBorder calls this in its
        /// finally block.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        private Color _borderColor = Color.Black;
        /// <summary>
        /// Zero makes WndProc skip drawing entirely, so the FixedSingle frame stays visible.
        /// </summary>
        private int _borderWidth = 1;

        /// <summary>
        /// 创建新的带边框的富文本框实例
        /// </summary>
        public MsBorderedRichTextBox()
        {
            // 设置为单线边框样式，再由我们自己覆盖绘制
            BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        }

        /// <summary>
        /// 获取或设置富文本框的边框颜色
        /// </summary>
        [Category("Appearance")]
        [Description("获取或设置富文本框的边框颜色")]
        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                // 强制重绘非客户区
                if (IsHandleCreated)
                {
                    // The border lies outside the client area, so a non-client paint message is
                    // sent instead of calling Invalidate.
                    RedrawBorder();
                }
            }
        }

        /// <summary>
        /// 获取或设置富文本框的边框宽度
        /// </summary>
        [Category("Appearance")]
        [Description("获取或设置富文本框的边框宽度")]
        public int BorderWidth
        {
            get { return _borderWidth; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "边框宽度不能为负数");
                }
                _borderWidth = value;
                // 强制重绘非客户区
                if (IsHandleCreated)
                {
                    RedrawBorder();
                }
            }
        }

        /// <summary>
        /// 重写WndProc方法以处理非客户区绘制
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // The base handling paints the standard frame first; drawing afterwards lets the
            // custom border cover it.
            base.WndProc(ref m);

            // 处理非客户区绘制消息或绘制消息
            if (m.Msg == 0x0085 || m.Msg == 0x0F) // WM_NCPAINT 或 WM_PAINT
            {
                if (_borderWidth > 0)
                {
                    DrawBorder();
                }
            }
        }

        /// <summary>
        /// 绘制边框
        /// </summary>
        private void DrawBorder()
        {
            // 获取窗口设备上下文
            IntPtr hdc = GetWindowDC(Handle);
            // A zero DC means GetWindowDC failed; the border is skipped and there is nothing to
            // release.
            if (hdc != IntPtr.Zero)
            {
                try
                {
                    using (Graphics g = Graphics.FromHdc(hdc))
                    {
                        // 填充整个边框区域使用背景色覆盖原有边框
                        using (SolidBrush bgBrush = new SolidBrush(Parent?.BackColor ?? SystemColors.Control))
                        {
                            // Two pixels covers the one-pixel FixedSingle frame set in the
                            // constructor. On a 100 x 20 control the strips are (0,0,100,2),
                            // (0,18,100,2), (0,0,2,20) and (98,0,2,20). The ring stays two pixels
                            // wide whatever BorderWidth is.
                            int fillWidth = 2; // 填充宽度要大于原始边框宽度
                            // 顶部边框
                            g.FillRectangle(bgBrush, 0, 0, Width, fillWidth);
                            // 底部边框
                            g.FillRectangle(bgBrush, 0, Height - fillWidth, Width, fillWidth);
                            // 左侧边框
                            g.FillRectangle(bgBrush, 0, 0, fillWidth, Height);
                            // 右侧边框
                            g.FillRectangle(bgBrush, Width - fillWidth, 0, fillWidth, Height);
                        }

                        // 绘制自定义边框
                        using (Pen borderPen = new Pen(_borderColor, _borderWidth))
                        {
                            // Width-1 and Height-1 put the right and bottom lines on the last
                            // pixel column and row. Because the pen is centered on these lines,
                            // strokes wider than one pixel are partly clipped at the window edge.
                            Rectangle borderRect = new Rectangle(0, 0, Width - 1, Height - 1);
                            g.DrawRectangle(borderPen, borderRect);
                        }
                    }
                }
                finally
                {
                    // Released in finally so a drawing exception does not leak the window DC.
                    ReleaseDC(Handle, hdc);
                }
            }
        }

        /// <summary>
        /// 触发边框重绘
        /// </summary>
        private void RedrawBorder()
        {
            // 强制重绘非客户区
            if (IsHandleCreated)
            {
                // 发送非客户区绘制消息
                NativeMethods.SendMessage(Handle, 0x0085, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// 当控件大小改变时重绘边框
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The new size moves the edges, so the border is painted again along them.
            RedrawBorder();
        }

        /// <summary>
        /// 当控件获得焦点时重绘边框
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // This handler and the focus and enabled handlers below each end with a forced
            // non-client paint, so the custom border is drawn again after the base handling.
            RedrawBorder();
        }

        /// <summary>
        /// 当控件失去焦点时重绘边框
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            RedrawBorder();
        }

        /// <summary>
        /// 当控件启用状态改变时重绘边框
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            RedrawBorder();
        }

        /// <summary>
        /// 本地方法类
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// SendMessage is synchronous, so the WM_NCPAINT is processed, and the border drawn,
            /// before RedrawBorder returns.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        }
    }
}
