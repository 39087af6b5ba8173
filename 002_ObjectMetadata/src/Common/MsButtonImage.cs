/*
 * Button that, when an image is set, replaces the inherited painting with its own: a background
 * fill, an image centred in the client area, the text starting at the image's right edge, and the
 * border drawn last. The mouse enter and leave overrides only flip _isMouseOver, which OnPaint
 * reads to prefer CenterHoverImage over CenterImage. With neither image set, the base painting
 * runs unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    public class MsButtonImage : MsButtonSecond
    {
        private Image _centerImage;
        private Image _centerHoverImage;
        private bool _isMouseOver = false;

        public MsButtonImage()
        {

        }

        public Image CenterImage
        {
            get { return _centerImage; }
            set { _centerImage = value; }
        }

        public Image CenterHoverImage
        {
            get { return _centerHoverImage; }
            set { _centerHoverImage = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Image imageToDraw = null;

            if (_isMouseOver && _centerHoverImage != null)
            {
                imageToDraw = _centerHoverImage;
            }
            else if (_centerImage != null)
            {
                imageToDraw = _centerImage;
            }

            // With neither image available, painting falls back entirely to MsButtonSecond, so
            // text-only buttons keep the inherited look.
            if (imageToDraw == null)
            {
                base.OnPaint(e);
                return;
            }

            using (Brush brush = new SolidBrush(this.BackColor))
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }

            // Centres the image; for a 100x40 client and a 24x24 image this gives x=38 and y=8,
            // and the text then starts at x=62.
            int x = (this.ClientRectangle.Width - imageToDraw.Width) / 2;
            int y = (this.ClientRectangle.Height - imageToDraw.Height) / 2;
            e.Graphics.DrawImage(imageToDraw, x, y, imageToDraw.Width, imageToDraw.Height);

            SizeF textSize = e.Graphics.MeasureString(this.Text, this.Font);
            
            int textX = x + imageToDraw.Width;
           
            int textY = (this.ClientRectangle.Height - (int)textSize.Height)/2 +2 ;

            using (Brush brush = new SolidBrush(this.ForeColor))
            {
                e.Graphics.DrawString(this.Text, this.Font, brush, textX, textY);
            }
            DrawBorder(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _isMouseOver = true;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _isMouseOver = false;
            base.OnMouseLeave(e);
        }
    }
}
