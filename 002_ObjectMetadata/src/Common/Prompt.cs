using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// Modal message box in the plugin's style: an icon, the message, OK and (unless showCancel is
    /// false) Cancel, and optionally a check box with a hint text.
    /// </summary>
    public class Prompt : Form
    {
        /// <summary>
        /// Null when no hint text is given.
        /// </summary>
        private CheckBox _check;

        private Prompt(string msg, string title, Image image, bool showCancel, string hint, bool isChecked)
        {
            Text = title;
            Font = MsFont.RegularFont;
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 170);

            var picture = new PictureBox
            {
                Image = image,
                SizeMode = PictureBoxSizeMode.Zoom,
                Location = new Point(24, 24),
                Size = new Size(24, 24),
            };
            var label = new Label
            {
                Text = msg,
                Location = new Point(60, 26),
                Size = new Size(336, 80),
            };
            Controls.Add(picture);
            Controls.Add(label);

            // The check box exists only for a non-empty hint.
            if (!string.IsNullOrEmpty(hint))
            {
                _check = new CheckBox
                {
                    Text = hint,
                    Checked = isChecked,
                    AutoSize = true,
                    Location = new Point(60, 104),
                };
                Controls.Add(_check);
            }

            var buttonOK = new MsButtonMain
            {
                Text = "OK",
                BackColor = MsColor.MsBlue,
                ForeColor = Color.White,
                Font = MsFont.BlackFont,
                Size = new Size(96, 30),
                Location = new Point(showCancel ? 200 : 304, 128),
            };
            // When the title-bar close button is used instead, a modal form returns
            // DialogResult.Cancel.
            buttonOK.Click += (s, e) => { DialogResult = DialogResult.OK; Close(); };
            Controls.Add(buttonOK);

            if (showCancel)
            {
                var buttonCancel = new MsButtonSecond
                {
                    Text = "Cancel",
                    BackColor = Color.White,
                    ForeColor = Color.Black,
                    BorderColor = MsColor.MsBorderGray,
                    BorderWidth = 1,
                    Font = MsFont.BlackFont,
                    Size = new Size(96, 30),
                    Location = new Point(304, 128),
                };
                buttonCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
                Controls.Add(buttonCancel);
            }
        }

        public static DialogResult Show(string msg, string title, Image image, bool showCancel = true)
        {
            // The check state is discarded, because without a hint it is always false.
            return Show(msg, title, image, showCancel, null, false, out bool isChecked);
        }

        /// <summary>
        /// With a hint, a check box with that text is shown, checked at first when isCheckedDefault
        /// is true; isChecked tells its state when the box closed. Without a hint it is false.
        /// </summary>
        public static DialogResult Show(string msg, string title, Image image, bool showCancel,
            string hint, bool isCheckedDefault, out bool isChecked)
        {
            // A form shown with ShowDialog is not disposed on close, so the using block disposes
            // it, and _check is read before that.
            using (var prompt = new Prompt(msg, title, image, showCancel, hint, isCheckedDefault))
            {
                DialogResult ret = prompt.ShowDialog();
                // Without a hint there is no check box, so the result is false.
                isChecked = prompt._check?.Checked ?? false;
                return ret;
            }
        }
    }
}
