/*
 * Progress dialog for an import whose work may run on a non-UI thread. Callers report progress
 * through UpdateProgress and read IsCancelled to learn that a stop was asked for. The Stop button
 * and a user close both go through CancelImport, which only sets the flag and changes the texts;
 * the form never stops the work itself.
 */
using System;
using System.Windows.Forms;

namespace ObjectMetadata.Admin
{
    public partial class LPRImportProcess : Form
    {
        public bool IsCancelled { get; private set; }

        public LPRImportProcess()
        {
            InitializeComponent();

            IsCancelled = false;
        }

        /// <summary>
        /// Calls from other threads are re-run on the UI thread. Maximum follows total and Value is
        /// clamped to it; for example current 3 and total 8 shows 37%, since 300/8 truncates, and
        /// total 0 shows 0%.
        /// </summary>
        public void UpdateProgress(int current, int total)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => UpdateProgress(current, total)));
                return;
            }

            if (progressBar.Maximum != total)
            {
                progressBar.Maximum = total;
            }
            progressBar.Value = Math.Min(current, total);

            int percent = total > 0 ? (current * 100) / total : 0;
            labelProgress.Text = $"{percent}%";
        }

        private void CancelImport()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(CancelImport));
                return;
            }

            // The flag check turns repeated Stop clicks or close attempts into no-ops.
            if (!IsCancelled)
            {
                IsCancelled = true;

                buttonStop.Enabled = false;
                buttonStop.Text = "Stopping...";
                labelMessage.Text = "Cancelling import, please wait...";
            }
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            CancelImport();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A user close before cancelling becomes a cancel request and the window stays open;
            // after that, or for any other close reason, closing goes ahead.
            if (!IsCancelled && e.CloseReason == CloseReason.UserClosing)
            {
                CancelImport();
                e.Cancel = true;
            }

            base.OnFormClosing(e);
        }
    }
}
