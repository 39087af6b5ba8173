/*
 * Shows the outcome of an import: how many plates were imported and, when failed rows were
 * collected, a button that saves them to a CSV file. Show builds the dialog, fills it, shows it
 * modally and disposes it. The failed rows are kept by reference in _failedRows, so the download
 * click writes whatever text the builder holds at that moment.
 */
using ObjectMetadata.Common;
using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace ObjectMetadata.Admin
{
    public partial class LPRImportResult : Form
    {
        /// <summary>
        /// Stays null unless Show received a non-empty builder.
        /// </summary>
        private StringBuilder _failedRows;
        public LPRImportResult()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the dialog modally and disposes it on return. A null or empty failedRows hides the
        /// download controls.
        /// </summary>
        public static void Show(int importedCount, StringBuilder failedRows)
        {
            using (var win = new LPRImportResult())
            {
                win.labelResult.Text = $"Import {importedCount} license plate(s) successfully!";
                if(failedRows == null || failedRows.Length == 0)
                {
                    win.labelFail.Visible = false;
                    win.buttonDownload.Visible = false;
                }
                else
                {
                    win._failedRows = failedRows;
                }
                win.ShowDialog();
            }
        }

        private void buttonDownload_Click(object sender, EventArgs e)
        {
            // Guards the click handler on its own, independent of the visibility set in Show.
            if (_failedRows == null || _failedRows.Length == 0)
            {
                Prompt.Show("No failed data to download.", "Warning", MsImage.Png24PromptWarn, false);
                return;
            }

            using (var saveFileDialog = new SaveFileDialog())
            {
                // The save dialog starts in the folder of the executing assembly; when no
                // directory can be derived, the dialog's default folder is kept.
                string dllPath = Assembly.GetExecutingAssembly().Location;
                string dllDir = System.IO.Path.GetDirectoryName(dllPath);
                if(!string.IsNullOrEmpty(dllDir))
                {
                    saveFileDialog.InitialDirectory = dllDir;
                }
                saveFileDialog.Filter = "CSV file|";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.Title = "Save LPR Failed Result";
                saveFileDialog.FileName = "LPR Failed Result";
                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string filePath = saveFileDialog.FileName;
                // Forces the extension: "LPR Failed Result" becomes "LPR Failed Result.csv", while
                // "a.CSV" is kept as is because the comparison ignores case.
                if (!filePath.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                {
                    filePath += ".csv";
                }

                try
                {
                    // UTF8Encoding(true) writes a byte order mark, which lets readers of the CSV
                    // detect UTF-8 text.
                    System.IO.File.WriteAllText(filePath, _failedRows.ToString(), new UTF8Encoding(true));
                    Notify.Show(LPRWatchListControl.Instance, "Download succeed! Path:" + filePath, "Success", MsImage.Png24PromptSuc);
                }
                catch (System.Exception ex)
                {
                    // A failed write, such as a locked file or a denied path, is shown in a prompt
                    // and does not escape the handler.
                    Prompt.Show("Save LPR Failed Result failed: " + ex.Message, "Error", MsImage.Png24PromptFail, false);
                }
            }
        }
    }
}
