/*
 * Label that paints an optional rectangular border on top of its normal content. Setting
 * BorderColor or BorderWidth stores the value and invalidates the control. OnPaint lets the base
 * label draw first and then calls DrawBorder, which derived controls also call at the end of their
 * own painting.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    public class MsBorderedLabel : Label
    {
        private int _borderWidth = 0;
        private Color _borderColor = Color.Black;

        public MsBorderedLabel():base()
        {
           
        }

        [Category("Appearance")]
        [Description("获取或设置标签的边框颜色")]
        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                this.Invalidate(); // 重绘控件
            }
        }

        [Category("Appearance")]
        [Description("获取或设置标签的边框宽度")]
        public int BorderWidth
        {
            get { return _borderWidth; }
            set
            {
                // Zero is allowed and means no border is drawn; a negative width is rejected
                // before the field changes, so the old value stays.
                if (value < 0) throw new ArgumentOutOfRangeException("value", "边框宽度不能为负数");
                _borderWidth = value;
                this.Invalidate(); // 重绘控件
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // 先调用基类的绘制方法绘制标签内容
            base.OnPaint(e);

            // 绘制边框
            DrawBorder(e);
        }

        protected void DrawBorder(PaintEventArgs e)
        {
            if (_borderWidth > 0)
            {
                using (Pen pen = new Pen(_borderColor, _borderWidth))
                {
                    // 确定边框绘制区域（考虑边框宽度避免被裁剪）
                    Rectangle borderRect = this.ClientRectangle;
                    // Shrinks the rectangle by the pen width on every side so the wide pen stays
                    // inside the client area; for example, a 100x30 label with width 2 gives
                    // (2,2,96,26).
                    borderRect.Inflate(-_borderWidth, -_borderWidth);

                    // 绘制边框
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    e.Graphics.DrawRectangle(pen, borderRect);
                }
            }
        }
    }
}
