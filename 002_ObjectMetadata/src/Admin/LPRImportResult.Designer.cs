using System.Drawing;
using System.Windows.Forms;

namespace ObjectMetadata.Admin
{
    partial class LPRImportResult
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
            buttonOK = new Button();
            labelResult = new Label();
            labelFail = new Label();
            buttonDownload = new Common.MsButtonMain();
            SuspendLayout();
            // 
            // buttonOK
            // 
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(430, 153);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(108, 23);
            buttonOK.TabIndex = 3;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            // 
            // labelResult
            // 
            labelResult.AutoSize = true;
            labelResult.Location = new Point(30, 28);
            labelResult.Name = "labelResult";
            labelResult.Size = new Size(46, 15);
            labelResult.TabIndex = 4;
            labelResult.Text = "label1";
            // 
            // labelFail
            // 
            labelFail.AutoSize = true;
            labelFail.Location = new Point(30, 59);
            labelFail.Name = "labelFail";
            labelFail.Size = new Size(147, 15);
            labelFail.TabIndex = 5;
            labelFail.Text = "Download failed data";
            // 
            // buttonDownload
            // 
            buttonDownload.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonDownload.BackColor = Color.FromArgb(60, 159, 230);
            buttonDownload.BorderColor = Color.Black;
            buttonDownload.BorderWidth = 0;
            buttonDownload.Enable = true;
            buttonDownload.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, 134);
            buttonDownload.ForeColor = Color.White;
            buttonDownload.Location = new Point(34, 89);
            buttonDownload.Name = "buttonDownload";
            buttonDownload.Size = new Size(112, 32);
            buttonDownload.TabIndex = 10;
            buttonDownload.Text = "Download";
            buttonDownload.TextAlign = ContentAlignment.MiddleCenter;
            buttonDownload.Click += buttonDownload_Click;
            // 
            // LPRImportResult
            // 
            AutoScaleDimensions = new SizeF(8F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(582, 203);
            Controls.Add(buttonDownload);
            Controls.Add(labelFail);
            Controls.Add(labelResult);
            Controls.Add(buttonOK);
            Font = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LPRImportResult";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Import";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Button buttonOK;
        private Label labelResult;
        private Label labelFail;
        private Common.MsButtonMain buttonDownload;
    }
}
