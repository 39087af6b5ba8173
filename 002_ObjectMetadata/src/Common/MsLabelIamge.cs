/*
 * Label that draws a left-aligned image with optional text to its right, switching to HoverImage
 * while the pointer is over it. The constructor turns on user painting with double buffering and
 * sets a 9 pt font. Mouse enter and leave flip _isMouseOver and set the fore colour through
 * SetStyleEnter and SetStyle. That colour change triggers the repaint that picks the image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    public class MsLabelIamge : Label
    {

        private Image _defImage;
        private Image _hoverImage;
        private bool _isMouseOver = false;

        public MsLabelIamge():base()
        {
            // Written as base.SetStyle to reach the flag-taking Control method, since the class
            // declares its own parameterless SetStyle.
            base.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            SetStyle();
            this.Font = new System.Drawing.Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point,134);

        }

        public Image DefImage
        {
            get { return _defImage; }
            set { _defImage = value; }
        }

        public Image HoverImage
        {
            get { return _hoverImage; }
            set { _hoverImage = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Image imageToDraw = null;

            if (_isMouseOver && _hoverImage != null)
            {
                imageToDraw = _hoverImage;
            }
            else if (_defImage != null)
            {
                imageToDraw = _defImage;
            }

            // Without any image, the ordinary Label painting is used.
            if (imageToDraw == null)
            {
                base.OnPaint(e);
                return;
            }


            using (Brush brush = new SolidBrush(this.BackColor))
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }

            int x = 0;
            int y = (this.ClientRectangle.Height - imageToDraw.Height) / 2;
            e.Graphics.DrawImage(imageToDraw, x, y, imageToDraw.Width, imageToDraw.Height);
            // Empty text skips measuring and drawing, leaving only the image.
            if(!string.IsNullOrEmpty(this.Text))
            {
                SizeF textSize = e.Graphics.MeasureString(this.Text, this.Font);

                // Text begins 2 px after the image and is nudged 2 px below vertical centre.
                int textX = x + imageToDraw.Width + 2;

                int textY = (this.ClientRectangle.Height - (int)textSize.Height) / 2 + 2;

                using (Brush brush = new SolidBrush(this.ForeColor))
                {
                    e.Graphics.DrawString(this.Text, this.Font, brush, textX, textY);
                }
            }
           
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _isMouseOver = true;
            SetStyleEnter();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _isMouseOver = false;
            SetStyle();
            base.OnMouseLeave(e);
        }

        private void SetStyle()
        {
            this.ForeColor = System.Drawing.Color.Black;
        }
        private void SetStyleEnter()
        {
            this.ForeColor = MsColor.MsBlue;

        }
    }

  
}
