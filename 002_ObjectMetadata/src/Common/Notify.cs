using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Common
{
    /// <summary>
    /// Short notice that shows on top of the owner's window (or the screen when there is no owner)
    /// without taking the focus, and closes by itself after a few seconds or when clicked.
    /// </summary>
    public class Notify : Form
    {
        /// <summary>
        /// The notice stays for 3 seconds unless it is clicked first.
        /// </summary>
        private const int ShowMilliseconds = 3000;
        private readonly Timer _timer;

        private Notify(string msg, string title, Image image)
        {
            Text = title;
            Font = MsFont.RegularFont;
            BackColor = MsColor.MsLightBlue;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            // TopMost together with ShowWithoutActivation keeps the notice above other windows
            // without taking the focus from them.
            TopMost = true;
            ClientSize = new Size(360, 64);

            var picture = new PictureBox
            {
                Image = image,
                SizeMode = PictureBoxSizeMode.Zoom,
                Location = new Point(16, 20),
                Size = new Size(24, 24),
            };
            var label = new Label
            {
                Text = title + "\n" + msg,
                Location = new Point(52, 8),
                Size = new Size(296, 48),
                TextAlign = ContentAlignment.MiddleLeft,
            };
            Controls.Add(picture);
            Controls.Add(label);
            label.Click += (s, e) => Close();
            picture.Click += (s, e) => Close();

            _timer = new Timer { Interval = ShowMilliseconds };
            _timer.Tick += (s, e) => Close();
        }

        protected override bool ShowWithoutActivation => true;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The timer starts only once the notice is shown, so the full 3 seconds count from
            // display.
            _timer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Disposing the timer stops it, so no Tick calls Close again after the form has
            // closed.
            _timer.Dispose();
            base.OnFormClosed(e);
        }

        public static void Show(Control owner, string msg, string title, Image image)
        {
            var notify = new Notify(msg, title, image);
            Form form = owner?.FindForm();
            // The owner's form is used only while it is visible; otherwise the primary screen's
            // working area is used.
            Rectangle area = form != null && form.Visible ? form.Bounds : Screen.PrimaryScreen.WorkingArea;
            // Centred horizontally and 48 px below the top: in a 1920 px area a 360 px notice is
            // placed at X + 780.
            notify.Location = new Point(area.X + (area.Width - notify.Width) / 2, area.Y + 48);
            // Show is modeless and returns at once; a modeless form is disposed when it closes.
            notify.Show();
        }
    }
}
