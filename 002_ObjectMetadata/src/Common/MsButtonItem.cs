/*
 * List-style entry label showing a left icon, its text and a right-hand operate icon, which is a
 * lock or a delete glyph depending on Lock. Selected and mouse hover feed SetStyle, which sets
 * border, back and fore colours through the inherited properties, so each change repaints. OnPaint
 * records where the operate icon landed in _operateBounds. The mouse move and click overrides
 * hit-test against that rectangle to switch to the hover glyph and to raise OperateMsMouseClick
 * instead of the normal click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    public class MsButtonItem : MsBorderedLabel
    {
        private bool _selected = false;
        private bool _isMouseOver = false;

        private bool _isMouseOverOperate = false;
        /// <summary>
        /// These are public fields rather than properties, so assigning them does not repaint by
        /// itself; the new image shows on the next paint.
        /// </summary>
        public System.Drawing.Image IcoImage = null;
        public System.Drawing.Image IcoSelectedImage = null;
        private Rectangle _operateBounds = Rectangle.Empty;
        /// <summary>
        /// Raised when a click lands on the operate icon; such clicks do not reach
        /// base.OnMouseClick, so MouseClick is not raised for them.
        /// </summary>
        public event EventHandler<MouseEventArgs> OperateMsMouseClick;
        /// <summary>
        /// Picks the lock glyph instead of the delete glyph for the operate icon; it is read only
        /// while painting.
        /// </summary>
        public bool Lock = false;
        public MsButtonItem()
        {
            this.BorderColor = MsColor.MsBlue;
            this.BorderWidth = 0;
        }
        public bool Selected
        {
            get { return _selected; }
            set
            {
                // SetStyle runs on every assignment, even to the same value, and reapplies the
                // colours for the selected or unselected state.
                _selected = value;
                SetStyle();
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            System.Drawing.Image useImage = null;
            System.Drawing.Image useOperateImage = null;

            if (_selected)
            {
                useImage = IcoSelectedImage;
            }
            else
            {
                useImage = IcoImage;
            }

            if (_isMouseOverOperate)
            {
                if(this.Lock)
                {
                    useOperateImage = MsImage.Png24LockHover;

                }
                else
                {
                    useOperateImage = MsImage.Png24DeleteHover;

                }
                
            }
            else
            {

                if (this.Lock)
                {
                    useOperateImage = MsImage.Png24Lock;

                }
                else
                {
                    useOperateImage = MsImage.Png24Delete;

                }
            }



            // Reached only when the chosen MsImage glyph is null; the bordered-label painting is
            // then used and _operateBounds keeps its last value.
            if (useOperateImage == null)
            {
                base.OnPaint(e);
                return;
            }


            using (Brush brush = new SolidBrush(this.BackColor))
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }

            // The icon sits 12 px from the left and the operate icon 36 px from the right edge, so
            // a 200 px wide item gets operateX 164. Both share a y that centres the operate icon
            // vertically.
            int x = 12;
            int operateX = this.ClientRectangle.Width - 36;
            int y = (this.ClientRectangle.Height - useOperateImage.Height) / 2;

            if (useImage != null)
            {
                e.Graphics.DrawImage(useImage, x, y, useImage.Width, useImage.Height);
            }
            e.Graphics.DrawImage(useOperateImage, operateX, y, useOperateImage.Width, useOperateImage.Height);
            // Saved on every paint so hit-testing follows resizes. It stays empty until the first
            // custom paint, and until then hover and clicks go to the normal handlers.
            _operateBounds = new Rectangle(operateX, y, useOperateImage.Width, useOperateImage.Height);
            SizeF textSize = e.Graphics.MeasureString(this.Text, this.Font);
            int textX = x + useOperateImage.Width;
            int textY = (this.ClientRectangle.Height - (int)textSize.Height) / 2;

            using (Brush brush = new SolidBrush(this.ForeColor))
            {
                e.Graphics.DrawString(this.Text, this.Font, brush, textX, textY);
            }

            DrawBorder(e);


        }


        protected override void OnMouseEnter(EventArgs e)
        {
            _isMouseOver = true;
            SetStyle();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _isMouseOver = false;
            // Clears the operate hover too, because OnMouseMove stops firing once the pointer has
            // left the control.
            _isMouseOverOperate= false;
            SetStyle();
            base.OnMouseLeave(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            bool oldHover = _isMouseOverOperate;
            _isMouseOverOperate = !_operateBounds.IsEmpty && _operateBounds.Contains(e.Location);

            // Repaints only when the pointer crosses the operate icon's edge, not on every move.
            if (oldHover != _isMouseOverOperate)
            {
                this.Invalidate();
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {

            if (!_operateBounds.IsEmpty && _operateBounds.Contains(e.Location))
            {
                OperateMsMouseClick?.Invoke(this, e);
                return;
            }

            base.OnMouseClick(e);
        }


        private void SetStyle()
        {
            if (_selected)
            {
                // Each of these property setters invalidates, so a state change repaints the item.
                BorderWidth = 1;
                this.BackColor = MsColor.MsLightBlue;
                BorderColor = MsColor.MsBlue;
                this.ForeColor = MsColor.MsBlue;
            }
            else
            {
                BorderWidth = 0;
                this.BackColor = _isMouseOver ? MsColor.MsLightBlue : MsColor.MsGray;
                BorderColor = MsColor.MsBorderGray;
                this.ForeColor = System.Drawing.Color.Black;
            }
        }
    }

  
}
