using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// Outlined button for a page's other commands (white with a gray border as the designers set
    /// it); hovering turns the text blue. Enable only changes how it looks.
    /// </summary>
    public class MsButtonSecond : MsBorderedLabel
    {
        private bool _enable = true;
        private bool _isMouseOver = false;

        public MsButtonSecond()
        {
            this.Cursor = Cursors.Hand;
        }

        protected bool IsMouseOver => _isMouseOver;

        public bool Enable
        {
            get { return _enable; }
            set
            {
                _enable = value;
                this.Cursor = value ? Cursors.Hand : Cursors.Default;
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Color fore = this.ForeColor;
            if (!_enable)
                fore = MsColor.MsBorderGray;
            else if (_isMouseOver)
                fore = MsColor.MsBlue;

            using (Brush brush = new SolidBrush(this.BackColor))
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }
            TextRenderer.DrawText(e.Graphics, this.Text, this.Font, this.ClientRectangle, fore,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            DrawBorder(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _isMouseOver = true;
            this.Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _isMouseOver = false;
            this.Invalidate();
            base.OnMouseLeave(e);
        }
    }

    /// <summary>
    /// Filled button for a page's main command (blue with white text as the designers set it);
    /// hovering lightens it. Enable only changes how it looks: the click handlers check it themselves.
    /// </summary>
    public class MsButtonMain : MsButtonSecond
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            Color back = this.BackColor;
            if (!Enable)
                back = MsColor.MsBorderGray;
            else if (IsMouseOver)
                back = ControlPaint.Light(back, 0.3f);

            using (Brush brush = new SolidBrush(back))
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }
            TextRenderer.DrawText(e.Graphics, this.Text, this.Font, this.ClientRectangle, this.ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            DrawBorder(e);
        }
    }
}
