/*
 * Draws a solid rectangular border of configurable color and width around a panel whose own border
 * style is turned off. The border is painted twice in each paint cycle. OnPaint draws it on the
 * client Graphics. WndProc draws it again after WM_PAINT or WM_NCPAINT, on a window device context
 * that also covers the non-client area. Changing BorderColor or BorderWidth, or resizing,
 * invalidates the panel so that both paths run again with the new values.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    public class MsBorderedPanel : Panel
    {
        // 导入Windows API函数
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetWindowDC(IntPtr hWnd);

        /// <summary>
        /// Every DC that DrawBorder obtains with GetWindowDC is handed back through this call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        private Color _borderColor = Color.Black;
        /// <summary>
        /// Zero turns off both drawing paths; the setter keeps the value from going negative.
        /// </summary>
        private int _borderWidth = 1;

        /// <summary>
        /// 创建新的带边框的面板实例
        /// </summary>
        public MsBorderedPanel()
        {
            // 设置为无边框样式，由我们自己绘制
            BorderStyle = System.Windows.Forms.BorderStyle.None;
        }

        /// <summary>
        /// 获取或设置面板的边框颜色
        /// </summary>
        [Category("Appearance")]
        [Description("获取或设置面板的边框颜色")]
        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                // 强制重绘
                if (IsHandleCreated)
                {
                    // Before the handle exists there is nothing to repaint; the first paint picks
                    // up the stored value.
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// 获取或设置面板的边框宽度
        /// </summary>
        [Category("Appearance")]
        [Description("获取或设置面板的边框宽度")]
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
                // 强制重绘
                if (IsHandleCreated)
                {
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// 重写WndProc方法以处理非客户区绘制
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Default handling runs first, so the border is drawn on top of what it painted and is
            // not erased by it.
            base.WndProc(ref m);

            // 处理绘制消息或非客户区绘制消息
            if (m.Msg == 0x0F || m.Msg == 0x0085) // WM_PAINT 或 WM_NCPAINT
            {
                if (_borderWidth > 0)
                {
                    DrawBorder();
                }
            }
        }

        /// <summary>
        /// 在控件绘制时绘制边框
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_borderWidth > 0)
            {
                // Draws in client coordinates on the clipped paint surface; DrawBorder repeats the
                // same figure on the window DC.
                DrawCustomBorder(e.Graphics);
            }
        }

        /// <summary>
        /// 绘制边框（通过WndProc调用）
        /// </summary>
        private void DrawBorder()
        {
            // Reading Handle on a control that has none would create it, so the method returns
            // instead.
            if (!IsHandleCreated)
                return;

            // 获取窗口设备上下文
            IntPtr hdc = GetWindowDC(Handle);
            // GetWindowDC returns zero on failure; then nothing is drawn and nothing needs
            // releasing.
            if (hdc != IntPtr.Zero)
            {
                try
                {
                    using (Graphics g = Graphics.FromHdc(hdc))
                    {
                        DrawCustomBorder(g);
                    }
                }
                finally
                {
                    // This runs in finally so the DC is released even when drawing throws; the
                    // Graphics has already been disposed by then.
                    ReleaseDC(Handle, hdc);
                }
            }
        }

        /// <summary>
        /// 绘制自定义边框
        /// </summary>
        private void DrawCustomBorder(Graphics g)
        {
            // 绘制自定义边框
            if (_borderWidth > 0)
            {
                using (Pen borderPen = new Pen(_borderColor, _borderWidth))
                {
                    // The integer half of the pen width insets the rectangle so the centered
                    // stroke stays inside the control. Width 3 gives halfWidth 1 and the rectangle
                    // (1, 1, Width-3, Height-3), whose stroke roughly covers pixels 0..2 and
                    // Width-3..Width-1. Width 1 gives (0, 0, Width-1, Height-1).
                    int halfWidth = _borderWidth / 2;
                    Rectangle borderRect = new Rectangle(
                        halfWidth, 
                        halfWidth, 
                        Width - _borderWidth, 
                        Height - _borderWidth);
                    g.DrawRectangle(borderPen, borderRect);
                }
            }
        }

        /// <summary>
        /// 当控件大小改变时重绘边框
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Repaints after a size change so the border is drawn along the new edges.
            Invalidate();
        }
    }
}
