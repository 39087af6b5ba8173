using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Admin
{
    partial class LPRImportProcess
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            labelMessage = new Label();
            labelProgress = new Label();
            progressBar = new ProgressBar();
            buttonStop = new Button();
            SuspendLayout();
            // 
            // labelMessage
            // 
            labelMessage.AutoSize = true;
            labelMessage.Location = new Point(32, 32);
            labelMessage.Name = "labelMessage";
            labelMessage.Size = new Size(161, 15);
            labelMessage.TabIndex = 0;
            labelMessage.Text = "Importing, please wait...";
            // 
            // labelProgress
            // 
            labelProgress.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            labelProgress.AutoSize = true;
            labelProgress.BackColor = Color.Transparent;
            labelProgress.Location = new Point(529, 80);
            labelProgress.Name = "labelProgress";
            labelProgress.Size = new Size(23, 15);
            labelProgress.TabIndex = 3;
            labelProgress.Text = "0%";
            labelProgress.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // progressBar
            // 
            progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            progressBar.Location = new Point(35, 76);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(489, 23);
            progressBar.Style = ProgressBarStyle.Continuous;
            progressBar.TabIndex = 1;
            // 
            // buttonStop
            // 
            buttonStop.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonStop.Location = new Point(444, 143);
            buttonStop.Name = "buttonStop";
            buttonStop.Size = new Size(108, 23);
            buttonStop.TabIndex = 2;
            buttonStop.Text = "&Stop";
            buttonStop.UseVisualStyleBackColor = true;
            buttonStop.Click += buttonStop_Click;
            // 
            // LPRImportProcess
            // 
            AutoScaleDimensions = new SizeF(8F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(582, 203);
            ControlBox = false;
            Controls.Add(labelProgress);
            Controls.Add(buttonStop);
            Controls.Add(progressBar);
            Controls.Add(labelMessage);
            Font = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LPRImportProcess";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Import";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private Label labelMessage;
        private Label labelProgress;
        private ProgressBar progressBar;
        private Button buttonStop;
    }
}
