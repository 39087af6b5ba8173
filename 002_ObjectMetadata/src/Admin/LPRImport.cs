/*
 * Dialog that imports license plates from a CSV file and can also save a template for that file.
 * Browse picks a file and enables OK. OK checks the file size and header, then passes each
 * non-blank line to ParseLpr, which validates it and adds accepted items to DicImport keyed by
 * lower-cased plate. Rejected lines and their reasons are gathered into a CSV-shaped report
 * exposed as FailString, and the accepted count is exposed as ImportCount. The dialog closes with
 * OK when at least one plate was accepted and with Abort when none were; errors show a prompt and
 * keep the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ObjectMetadata.Common;
using static RalvaRio.Common;

namespace ObjectMetadata.Admin
{
    public class LPRImport : Form
    {
        /// <summary>
        /// Cap on the plates accepted from one file, checked before each non-blank line; with 0,
        /// the first such line already stops the import.
        /// </summary>
        public int MaxImportCount { private get; set; } = 0;

        /// <summary>
        /// Existing plates keyed by lower-cased plate; a file row matching a key is rejected as a
        /// duplicate, and null skips this check.
        /// </summary>
        public Dictionary<string, MsLprItem> DicLpr { private get; set; } = null;

        /// <summary>
        /// Accepted items keyed by lower-cased plate; recreated on each OK click.
        /// </summary>
        public Dictionary<string, MsLprItem> DicImport { get; private set; } = null;

        public int ImportCount { get; private set; } = 0;

        /// <summary>
        /// Report of rejected rows, or null when no row failed.
        /// </summary>
        public StringBuilder FailString { get; private set; } = null;

        public LPRImport()
        {
            InitializeComponent();

            // Default result until an import finishes, so any close before that reports Cancel.
            DialogResult = DialogResult.Cancel;
            // OK stays disabled until Browse selects a file.
            buttonSave.Enable = false;
        }

        private void buttonFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                //setting default path for OFD
                string dllDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (!string.IsNullOrEmpty(dllDir))
                {
                    ofd.InitialDirectory = dllDir;
                }

                ofd.Filter = "CSV file (*.csv)|*.csv";
                ofd.FilterIndex = 1;
                ofd.Title = "Select File";

                if (ofd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                textFile.Text = ofd.FileName;
                buttonSave.Enable = true;
            }
        }

        private void linkDownload_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                //setting default path for SFD
                string dllDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (!string.IsNullOrEmpty(dllDir))
                {
                    sfd.InitialDirectory = dllDir;
                }

                // The filter has no pattern, so the .csv extension is added below when it is
                // missing.
                sfd.Filter = "CSV file|";
                sfd.FilterIndex = 1;
                sfd.Title = "Save Template";
                sfd.FileName = "License Plate template";

                if (sfd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string filePath = sfd.FileName;
                if (!filePath.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                {
                    filePath += ".csv";
                }

                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("License Plate,Note");
                    // This instruction row is skipped silently by ParseLpr through its "Mandatory
                    // 1~" prefix. The limits are the ones ParseLpr and LPRConfig apply.
                    sb.AppendLine(string.Format("\"Mandatory 1~{0} characters; Delete this line when importing\",\"Optional 0~{1} characters\"", LPRWatchListControl.MaxPlateName, LPRWatchListControl.MaxNoteName));
                    sb.AppendLine("ABC123,Note1");
                    sb.AppendLine("DEF456,Note2");
                    // UTF8Encoding(true) writes a byte order mark before the text.
                    File.WriteAllText(filePath, sb.ToString(), new UTF8Encoding(true));
                    Notify.Show(LPRWatchListControl.Instance, "Save template succeed! Path:" + filePath, "Success", MsImage.Png24PromptSuc);
                }
                catch (Exception ex)
                {
                    Prompt.Show("Save Template failed: " + ex.Message, "Error", MsImage.Png24PromptFail, false);
                }
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            if (!buttonSave.Enable)
            {
                return;
            }

            string filePath = textFile.Text;
            // The path box is editable, so the file is checked again here.
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                Prompt.Show("Please select a valid CSV file first.", "Error", MsImage.Png24PromptFail, false);
                return;
            }

            // A fresh result set on each attempt keeps an earlier pass's plates from counting as
            // duplicates in this one.
            DicImport = new Dictionary<string, MsLprItem>();
            StringBuilder failBuilder = new StringBuilder();
            int succCnt = 0;
            int failCnt = 0;

            try
            {
                //file size limit 10 MB
                FileInfo f = new FileInfo(filePath);
                // MaxFileSize is treated as kilobytes: the file's byte length is compared against
                // it times 1024.
                if (f.Length > LPRWatchListControl.MaxFileSize * 1024)
                {
                    Prompt.Show(string.Format("File too large (limit {0} KB).", LPRWatchListControl.MaxFileSize), "Error", MsImage.Png24PromptFail, false);
                    return;
                }

                //check encode and line number
                Encoding fileEncoding = ReadFile.DetectFileEncoding(filePath);
                int lineCount = ReadFile.GetLineCnt(filePath, fileEncoding);

                using (StreamReader sr = new StreamReader(filePath, fileEncoding))
                {
                    string head = sr.ReadLine();
                    // An empty file, or a header without the plate and note column names, is
                    // rejected before any row is read.
                    if (head == null || !IsHeadValid(head))
                    {
                        Prompt.Show("File Content Format Error!", "Error", MsImage.Png24PromptFail, false);
                        return;
                    }

                    // The report starts with the file's own header plus an error column, so each
                    // failed line keeps its columns; a duplicate "ABC123,Note1" becomes
                    // "ABC123,Note1,Duplicate license plates".
                    failBuilder.AppendLine(head + ",Error Info");
                    Application.DoEvents();

                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (string.IsNullOrWhiteSpace(line))
                        {
                            continue;
                        }

                        //license plate limit
                        if (DicImport.Count >= MaxImportCount
                        )
                        {
                            // The limit is checked before parsing, so once DicImport holds
                            // MaxImportCount plates, any further non-blank line, even one that
                            // would fail, aborts the whole import.
                            Prompt.Show(string.Format(
                                "Each group supports a maximum of {0} license plates, you can currently add {1} license plate(s). Please modify the number of imported license plates!",
                                LPRWatchListControl.MaxPlateCount,
                                MaxImportCount), "Error", MsImage.Png24PromptFail, false);
                            return;
                        }

                        string errInfo;
                        MsLprItem item = ParseLpr(line, out errInfo);
                        // ParseLpr has already added accepted items to DicImport; a null item with
                        // null errInfo is the template instruction row and is counted nowhere.
                        if (item != null)
                        {
                            ++succCnt;
                        }
                        else if (errInfo != null)
                        {
                            failBuilder.AppendLine(line + "," + errInfo);
                            ++failCnt;
                        }
                    }
                }

                // Abort tells the caller that the file was read but yielded no plate, as distinct
                // from Cancel.
                if (succCnt > 0)
                {
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    DialogResult = DialogResult.Abort;
                }

                Close();

                ImportCount = succCnt;
                FailString = failCnt > 0 ? failBuilder : null;
            }
            catch (Exception ex)
            {
                Prompt.Show("Import failed: " + ex.Message, "Error", MsImage.Png24PromptFail, false);
            }
        }

        private bool IsHeadValid(string head)
        {
            // The header needs at least MinColCnt columns, and the plate and note columns must
            // match their names, ignoring case and surrounding spaces.
            string[] cols = ParseCsvLine(head);
            if (cols.Length < LPRWatchListControl.MinColCnt)
            {
                return false;
            }

            string plateHead = cols[LPRWatchListControl.ColPlateIdx].Trim();
            string noteHead = cols[LPRWatchListControl.ColNoteIdx].Trim();

            if (!string.Equals(plateHead, LPRWatchListControl.ColPlateName, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(noteHead, LPRWatchListControl.ColNoteName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks run in this order: the instruction row (skipped silently), a blank or too-long
        /// plate, a too-long note, a duplicate within this file, then a duplicate of an existing
        /// plate. A missing note column gives an empty note. Keys are lower-cased, so after
        /// "ABC123", a later "abc123" in the same file is rejected.
        /// </summary>
        private MsLprItem ParseLpr(string line, out string errInfo)
        {
            errInfo = null;

            string[] cols = ParseCsvLine(line);
            if (cols.Length == 0)
            {
                errInfo = "License plate data error";
                return null;
            }

            string plate = cols[LPRWatchListControl.ColPlateIdx].Trim();
            string note = cols.Length > LPRWatchListControl.ColNoteIdx ? cols[LPRWatchListControl.ColNoteIdx].Trim() : "";

            // Matches the instruction row written by linkDownload_Click; returning null with
            // errInfo still null keeps it out of both counts.
            if (plate.StartsWith("Mandatory 1~"))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(plate) || plate.Length > LPRWatchListControl.MaxPlateName)
            {
                errInfo = "License plate data error";
                return null;
            }

            if (note.Length > LPRWatchListControl.MaxNoteName)
            {
                errInfo = "Note data error";
                return null;
            }

            string key = plate.ToLower();
            if (DicImport.ContainsKey(key))
            {
                errInfo = "Duplicate license plates";
                return null;
            }

            if (DicLpr != null && DicLpr.ContainsKey(key))
            {
                errInfo = "Duplicate license plates";
                return null;
            }

            MsLprItem item = new MsLprItem();
            item.Id = Guid.NewGuid();
            item.Plate = plate;
            item.Note = note;

            // Registering the plate here is what makes later rows of the same file fail the
            // duplicate check above.
            DicImport[key] = item;

            return item;
        }

        #region windows code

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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelFile = new System.Windows.Forms.Label();
            this.textFile = new System.Windows.Forms.TextBox();
            this.buttonFile = new System.Windows.Forms.Button();
            this.linkDownload = new System.Windows.Forms.LinkLabel();
            buttonCancel = new MsButtonSecond();
            buttonSave = new MsButtonMain();
            SuspendLayout();
            // 
            // labelFile
            // 
            labelFile.AutoSize = true;
            labelFile.Location = new System.Drawing.Point(43, 28);
            labelFile.Name = "labelFile";
            labelFile.Size = new System.Drawing.Size(80, 15);
            labelFile.TabIndex = 0;
            labelFile.Text = "Import File:";
            // 
            // textFile
            // 
            this.textFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.textFile.Location = new System.Drawing.Point(46, 50);
            this.textFile.Name = "textFile";
            this.textFile.Size = new System.Drawing.Size(504, 23);
            this.textFile.TabIndex = 1;
            // 
            // buttonFile
            // 
            this.buttonFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonFile.Location = new System.Drawing.Point(559, 50);
            this.buttonFile.Name = "buttonFile";
            this.buttonFile.Size = new System.Drawing.Size(109, 23);
            this.buttonFile.TabIndex = 2;
            this.buttonFile.Text = "Browse";
            this.buttonFile.UseVisualStyleBackColor = true;
            this.buttonFile.Click += new System.EventHandler(this.buttonFile_Click);
            // 
            // linkDownload
            // 
            this.linkDownload.AutoSize = true;
            this.linkDownload.Location = new System.Drawing.Point(43, 94);
            this.linkDownload.Name = "linkDownload";
            this.linkDownload.Size = new System.Drawing.Size(137, 15);
            this.linkDownload.TabIndex = 3;
            this.linkDownload.TabStop = true;
            this.linkDownload.Text = "Download template";
            this.linkDownload.Click += new System.EventHandler(this.linkDownload_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.BackColor = Color.White;
            buttonCancel.BorderColor = Color.FromArgb(200, 207, 213);
            buttonCancel.BorderWidth = 1;
            buttonCancel.Enable = true;
            buttonCancel.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, 134);
            buttonCancel.ForeColor = Color.Black;
            buttonCancel.Location = new System.Drawing.Point(438, 145);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(112, 32);
            buttonCancel.TabIndex = 8;
            buttonCancel.Text = "Cancel";
            buttonCancel.TextAlign = ContentAlignment.MiddleCenter;
            buttonCancel.Click += buttonCancel_Click;
            // 
            // buttonSave
            // 
            buttonSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonSave.BackColor = Color.FromArgb(60, 159, 230);
            buttonSave.BorderColor = Color.Black;
            buttonSave.BorderWidth = 0;
            buttonSave.Enable = true;
            buttonSave.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, 134);
            buttonSave.ForeColor = Color.White;
            buttonSave.Location = new System.Drawing.Point(556, 145);
            buttonSave.Name = "buttonSave";
            buttonSave.Size = new System.Drawing.Size(112, 32);
            buttonSave.TabIndex = 9;
            buttonSave.Text = "OK";
            buttonSave.TextAlign = ContentAlignment.MiddleCenter;
            buttonSave.Click += buttonSave_Click;
            // 
            // LPRImport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(702, 229);
            Controls.Add(buttonCancel);
            Controls.Add(buttonSave);
            this.Controls.Add(this.linkDownload);
            this.Controls.Add(this.buttonFile);
            this.Controls.Add(this.textFile);
            this.Controls.Add(labelFile);
            this.Font = new System.Drawing.Font("等线", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LPRImport";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import";
            ResumeLayout(false);
            PerformLayout();
        }
        private System.Windows.Forms.Label labelFile;
        /// <summary>
        /// Holds the chosen path, which buttonSave_Click reads from here rather than from the
        /// dialog.
        /// </summary>
        private System.Windows.Forms.TextBox textFile;
        private System.Windows.Forms.Button buttonFile;
        private System.Windows.Forms.LinkLabel linkDownload;
        private MsButtonSecond buttonCancel;
        private MsButtonMain buttonSave;

        #endregion
    }
}
