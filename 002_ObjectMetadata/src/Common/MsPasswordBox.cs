using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// Bordered text box that hides what is typed, with an eye icon at its right end that shows or
    /// hides the password.
    /// </summary>
    public class MsPasswordBox : MsBorderedTextBox
    {
        private readonly PictureBox _eye;

        public MsPasswordBox()
        {
            UseSystemPasswordChar = true;
            _eye = new PictureBox
            {
                Dock = DockStyle.Right,
                Width = 20,
                SizeMode = PictureBoxSizeMode.Zoom,
                Cursor = Cursors.Hand,
                BackColor = Color.Transparent,
                Image = MsImage.Png48EyeClose,
            };
            _eye.Click += eye_Click;
            Controls.Add(_eye);
        }

        private void eye_Click(object sender, EventArgs e)
        {
            UseSystemPasswordChar = !UseSystemPasswordChar;
            _eye.Image = UseSystemPasswordChar ? MsImage.Png48EyeClose : MsImage.Png48EyeOpen;
        }
    }
}
