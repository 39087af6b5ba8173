/*
 * Dialog for adding or editing one license plate entry with an optional single-line note. The
 * caller prepares it with Clear for a new entry with a fresh Id, or with SetItem for an existing
 * entry, which keeps its Id. The caller may also assign DicLpr so that saving rejects a plate
 * already used by another entry. Editing either box enables OK, which runs ValueSave: it
 * validates, builds a new MsLprItem exposed through Lpr, and closes with DialogResult.OK. The note
 * box refuses Enter and strips line breaks from pasted text.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using ObjectMetadata.Common;
using static RalvaRio.Common;

namespace ObjectMetadata.Admin
{
    public class LPRConfig : Form
    {
        /// <summary>
        /// Built by ValueRead on a successful save; null until then and replaced on each later
        /// save.
        /// </summary>
        private MsLprItem _itemLpr;
        /// <summary>
        /// Id given to the saved item, and used by ContainLpr to tell the entry being edited apart
        /// from other entries with the same plate.
        /// </summary>
        private Guid _idLpr;

        /// <summary>
        /// Existing entries keyed by lower-cased plate, which is how ContainLpr looks them up; null
        /// turns the duplicate check off.
        /// </summary>
        public Dictionary<string, MsLprItem> DicLpr { get; set; } = null;

        public MsLprItem Lpr { get { return _itemLpr; } }

        public LPRConfig()
        {
            InitializeComponent();

            // Set after InitializeComponent, so these limits override the designer's 32 and 64.
            textName.MaxLength = LPRWatchListControl.MaxPlateName;
            textNote.MaxLength = LPRWatchListControl.MaxNoteName;

            textNote.Multiline = true;
            textNote.WordWrap = true;
            textNote.ScrollBars = RichTextBoxScrollBars.Vertical;

            //copy/cut/paste forbidding newline
            textNote.KeyPress += (sender, e) =>
            {
                if (e.KeyChar == (char)Keys.Enter /*Enter*/ || e.KeyChar == (char)Keys.Return /*Return*/)
                {
                    e.Handled = true;  //disable Enter
                }
            };

            // Pasted text could carry line breaks that the Enter filter never sees, so Ctrl+V is
            // handled here, and SuppressKeyPress stops the control's own paste.
            textNote.KeyDown += (sender, e) =>
            {
                //handle paste
                if (e.Control && e.KeyCode == Keys.V)  //Ctrl+V
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    PasteTextWithoutNewlines(textNote);
                }
            };
        }

        private void PasteTextWithoutNewlines(RichTextBox textBox)
        {
            if (Clipboard.ContainsText())
            {
                string clipboardText = Clipboard.GetText().Replace("\r", "").Replace("\n", "");

                int selectionStart = textBox.SelectionStart;
                int selectionLength = textBox.SelectionLength;

                //control max length
                if (textBox.MaxLength > 0)
                {
                    // Room left once the selection is replaced. With MaxLength 64, 60 characters
                    // of text and 5 selected, available is 9, so a 20-character paste is cut to
                    // its first 9.
                    int available = textBox.MaxLength - (textBox.Text.Length - selectionLength);
                    if (available <= 0)
                    {
                        return;
                    }

                    if (clipboardText.Length > available)
                    {
                        clipboardText = clipboardText.Substring(0, available);
                    }
                }

                // Rebuilding Text drops the selection, so the caret is put back just after the
                // inserted text.
                textBox.Text =
                    textBox.Text.Remove(selectionStart, selectionLength)
                    .Insert(selectionStart, clipboardText);

                textBox.SelectionStart = selectionStart + clipboardText.Length;
                textBox.SelectionLength = 0;
            }
        }

        public void Clear()
        {
            Text = "Add License Plate";

            textName.Text = "";
            textName.BorderColor = Color.Black;

            textNote.Text = "";

            warnName.Visible = false;
            // Disabled after the text assignments, because they fire TextChanged, which would
            // otherwise leave OK enabled before any user edit.
            buttonSave.Enable = false;

            // A fresh Id makes ContainLpr treat any existing entry with this plate as a duplicate.
            _idLpr = Guid.NewGuid();
        }

        public void SetItem(MsLprItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            Text = "Edit License Plate";

            textName.Text = item.Plate;
            textName.BorderColor = Color.Black;

            textNote.Text = item.Note;

            warnName.Visible = false;
            buttonSave.Enable = false;

            // Keeping the item's Id lets its own unchanged plate pass ContainLpr.
            _idLpr = item.Id;
        }

        private void ValueChanged()
        {
            buttonSave.Enable = true;
        }

        private bool ValueCheck()
        {
            bool ret = true;

            // Blank and duplicate plates fail with a red border and warning text; buttonSave_Click
            // then returns, so the dialog stays open.
            string plate = textName.Text.Trim();
            if (string.IsNullOrWhiteSpace(plate))
            {
                textName.BorderColor = Color.Red;

                warnName.Visible = true;
                warnName.Text = "Please input the correct license plate number!";

                ret = false;
            }
            else if (ContainLpr(_idLpr, plate))
            {
                textName.BorderColor = Color.Red;

                warnName.Visible = true;
                warnName.Text = "Duplicate license plate number. Change and try again!";

                ret = false;
            }

            return ret;
        }

        private void ValueRead()
        {
            MsLprItem item = new MsLprItem();

            item.Id = _idLpr;
            item.Plate = textName.Text.Trim();
            // Line breaks are stripped again so the stored note is single-line however the text
            // got into the box.
            item.Note = textNote.Text.Trim().Replace("\r", "").Replace("\n", "");

            _itemLpr = item;
        }

        public bool ValueSave()
        {
            if (!ValueCheck())
            {
                return false;
            }

            ValueRead();

            buttonSave.Enable = false;

            return true;
        }

        private void textName_TextChanged(object sender, EventArgs e)
        {
            ValueChanged();

            // Any non-blank edit clears the warning, including a duplicate warning; duplicates are
            // checked again only on save.
            if (!string.IsNullOrWhiteSpace(textName.Text?.Trim()))
            {
                textName.BorderColor = Color.Black;
                warnName.Visible = false;
            }
        }

        private void textNote_TextChanged(object sender, EventArgs e)
        {
            ValueChanged();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Enable stays false until something is edited after Clear or SetItem, so an untouched
            // dialog cannot be confirmed.
            if (!buttonSave.Enable)
            {
                return;
            }

            if (!ValueSave())
            {
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// True only when another entry owns the plate. When editing Id X with plate "ABC123",
        /// DicLpr["abc123"].Id equals X and the result is false; a new entry with a fresh Id gets
        /// true.
        /// </summary>
        private bool ContainLpr(Guid id, string plate)
        {
            if (null == DicLpr || string.IsNullOrWhiteSpace(plate))
            {
                return false;
            }

            if (!DicLpr.TryGetValue(plate.ToLower(), out MsLprItem li))
            {
                return false;
            }

            return li.Id != id;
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
            this.labelName8 = new System.Windows.Forms.Label();
            this.labelName = new System.Windows.Forms.Label();
            this.warnName = new System.Windows.Forms.Label();
            this.labelNote = new System.Windows.Forms.Label();
            buttonCancel = new MsButtonSecond();
            buttonSave = new MsButtonMain();
            textName = new MsBorderedTextBox();
            textNote = new MsBorderedRichTextBox();
            SuspendLayout();
            // 
            // labelName8
            // 
            labelName8.AutoSize = true;
            labelName8.ForeColor = Color.Red;
            labelName8.Location = new System.Drawing.Point(20, 29);
            labelName8.Name = "labelName8";
            labelName8.Size = new System.Drawing.Size(13, 15);
            labelName8.TabIndex = 0;
            labelName8.Text = "*";
            // 
            // labelName
            // 
            labelName.AutoSize = true;
            labelName.Location = new System.Drawing.Point(29, 30);
            labelName.Name = "labelName";
            labelName.Size = new System.Drawing.Size(148, 15);
            labelName.TabIndex = 1;
            labelName.Text = "License Plate Number";
            // 
            // textName
            // 
            textName.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            textName.BorderColor = Color.Black;
            textName.BorderStyle = BorderStyle.FixedSingle;
            textName.BorderWidth = 1;
            textName.Location = new System.Drawing.Point(32, 48);
            textName.MaxLength = 32;
            textName.Name = "textName";
            textName.Size = new System.Drawing.Size(377, 23);
            textName.TabIndex = 2;
            textName.TextChanged += textName_TextChanged;
            // 
            // warnName
            // 
            warnName.AutoSize = true;
            warnName.ForeColor = Color.Red;
            warnName.Location = new System.Drawing.Point(29, 74);
            warnName.Name = "warnName";
            warnName.Size = new System.Drawing.Size(308, 15);
            warnName.TabIndex = 3;
            warnName.Text = "Please input the correct license plater number!";
            // 
            // labelNote
            // 
            labelNote.AutoSize = true;
            labelNote.Location = new System.Drawing.Point(29, 100);
            labelNote.Name = "labelNote";
            labelNote.Size = new System.Drawing.Size(40, 15);
            labelNote.TabIndex = 4;
            labelNote.Text = "Note";
            // 
            // textNote
            // 
            textNote.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            textNote.BorderColor = Color.Black;
            textNote.BorderStyle = BorderStyle.FixedSingle;
            textNote.BorderWidth = 1;
            textNote.Location = new System.Drawing.Point(32, 119);
            textNote.MaxLength = 64;
            textNote.Name = "textNote";
            textNote.Size = new System.Drawing.Size(377, 246);
            textNote.TabIndex = 5;
            textNote.Text = "";
            textNote.TextChanged += textNote_TextChanged;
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
            buttonCancel.Location = new System.Drawing.Point(177, 394);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(112, 32);
            buttonCancel.TabIndex = 6;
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
            buttonSave.Location = new System.Drawing.Point(295, 394);
            buttonSave.Name = "buttonSave";
            buttonSave.Size = new System.Drawing.Size(112, 32);
            buttonSave.TabIndex = 7;
            buttonSave.Text = "OK";
            buttonSave.TextAlign = ContentAlignment.MiddleCenter;
            buttonSave.Click += buttonSave_Click;
            // 
            // LPRConfig
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(444, 450);
            Controls.Add(labelName8);
            Controls.Add(buttonCancel);
            Controls.Add(buttonSave);
            Controls.Add(textNote);
            Controls.Add(labelNote);
            Controls.Add(warnName);
            Controls.Add(textName);
            Controls.Add(labelName);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Font = new System.Drawing.Font("等线", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LPRConfig";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Add License Plate";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }
        private System.Windows.Forms.Label labelName8;
        private System.Windows.Forms.Label labelName;
        private MsBorderedTextBox textName;
        private System.Windows.Forms.Label warnName;
        private System.Windows.Forms.Label labelNote;
        private MsBorderedRichTextBox textNote;
        private MsButtonSecond buttonCancel;
        private MsButtonMain buttonSave;

        #endregion
    }
}
