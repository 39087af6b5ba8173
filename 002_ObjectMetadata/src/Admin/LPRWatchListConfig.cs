/*
 * Provides the editing panel for one license-plate watch list: its enabled flag, its name, and a
 * grid of plates with notes that can be added, edited, deleted, imported, exported, filtered and
 * multi-selected. Clear or SetItem loads the panel, and both must run before any grid button is
 * used, because the handlers read _lprList and _fqidLprWatch. Edits change both the working list
 * _lprList and the grid rows, with each row's Tag holding its MsLprItem, and they set the two
 * change flags that enable Save. ValueSave validates the name, renames or deletes the matching
 * analytics event, saves the item, and reports it to LPRWatchListControl. Row visibility from the
 * search box decides which rows the select, delete, export and counter logic act on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using static RalvaRio.Common;
using ObjectMetadata.Common;
using VideoOS.Platform;

namespace ObjectMetadata.Admin
{
    /// <summary>
    /// Only hidden rows are skipped by the check, delete, export and count loops, so the search
    /// filter also limits every bulk action to the rows in view.
    /// </summary>
    public class LPRWatchListConfig : UserControl
    {
        /// <summary>
        /// These grid column positions must match the order of the columns added to dataLpr in
        /// InitializeComponent.
        /// </summary>
        private const int colCheckIdx = 0;
        private const int colPlateIdx = 1;
        private const int colNoteIdx = 2;
        private const int colOperateIdx = 3;

        private ToolTip toolTip;
        private const string SearchPlaceholder = "Search";
        /// <summary>
        /// Holds the name the analytics event has now, so that a rename in ValueSave can find the
        /// old event; it is updated only after that step succeeds.
        /// </summary>
        private string _oldAnalyticName;//当前正在修改的白名单的旧名称
        /// <summary>
        /// Both counts are recomputed by showSelect over visible rows only and read by the header
        /// checkbox, Delete and Export handlers.
        /// </summary>
        private int _selectCnt = 0;
        private int _totalCnt = 0;
        private bool _isNew = false;
        /// <summary>
        /// The two flags are kept apart so ValueSave can tell list-level edits from plate edits;
        /// IsChange reports either one.
        /// </summary>
        private bool _isChange = false;  //是否修改除LPR列表外的其它项
        private bool _isChangeLpr = false;  //LPR列表是否修改
        /// <summary>
        /// Working copy of the plates being edited; it is never the same list object as the loaded
        /// item's list, so edits stay local until a save.
        /// </summary>
        private List<MsLprItem> _lprList;
        private MsLprWatchItem _itemLprWatch;
        private FQID _fqidLprWatch;
        private string _tsItem;

        public bool IsNew
        {
            get { return _isNew; }
        }

        public bool IsChange
        {
            get { return _isChange || _isChangeLpr; }
        }

        /// <summary>
        /// Sets up tooltips, icons and grid hover behaviour; the data itself stays empty until
        /// Clear or SetItem is called.
        /// </summary>
        public LPRWatchListConfig()
        {
            InitializeComponent();

            dataLpr.ColumnHeadersDefaultCellStyle.Font = MsFont.BlackFont;

            //鼠标hover事件
            toolTip = new ToolTip();
            if (toolTip != null)
            {
                toolTip.SetToolTip(pictureInfo, "When a List is created, Analytics Events with the same name are automatically created to trigger the watch list events. When the List is disabled, the corresponding watch list events cannot be triggered!");

                toolTip.SetToolTip(buttonAdd, "Add");
                toolTip.SetToolTip(buttonDelete, "Delete");
                toolTip.SetToolTip(buttonImport, "Import");
                toolTip.SetToolTip(buttonExport, "Export");

                toolTip.SetToolTip(picSearchCancel, "Clear");
            }

            //配置

            pictureInfo.Left = labelTitle.Right + 1;
            pictureInfo.BackgroundImage = MsImage.Png24Info;
            pictureInfo.BackgroundImageLayout = ImageLayout.Zoom;

            // Replaces the designer's fixed length limit with the shared limit from
            // LPRWatchListControl.
            textName.MaxLength = LPRWatchListControl.MaxWatchListName;

            buttonAdd.DefImage = MsImage.Png24Add;
            buttonAdd.HoverImage = MsImage.Png24AddHover;

            buttonDelete.DefImage = MsImage.Png24Delete;
            buttonDelete.HoverImage = MsImage.Png24DeleteHover;

            buttonImport.DefImage = MsImage.Png24Import;
            buttonImport.HoverImage = MsImage.Png24ImportHover;

            buttonExport.DefImage = MsImage.Png24Export;
            buttonExport.HoverImage = MsImage.Png24ExportHover;

            ShowPlaceholder();

            picSearchCancel.BackgroundImage = MsImage.Png24Close;
            picSearchCancel.BackgroundImageLayout = ImageLayout.Zoom;

            colOperation.LeftButtonToolTip = "Edit";
            colOperation.LeftButtonImage = MsImage.Png24Edit;
            colOperation.LeftButtonHoverImage = MsImage.Png24EditHover;

            colOperation.RightButtonToolTip = "Delete";
            colOperation.RightButtonImage = MsImage.Png24Delete;
            colOperation.RightButtonHoverImage = MsImage.Png24DeleteHover;
            // The operation column reports which of its two buttons was clicked; index 0 is the
            // left (Edit) button and any other index is handled as Delete.
            colOperation.ButtonClick += (sender, e) =>
            {
                ColOperation_ButtonClick(e.RowIndex, e.ButtonIndex);
            };

            // Built-in cell tooltips are turned off so that only the custom tooltip below appears,
            // and only for text that does not fit.
            dataLpr.ShowCellToolTips = false;
            dataLpr.CellMouseEnter += (s, e) =>
            {
                // Applies only to data rows in the plate and note columns, and skips the checkbox
                // and operation columns.
                if (e.RowIndex >= 0 && e.ColumnIndex > colCheckIdx && e.ColumnIndex != colOperateIdx)
                {
                    DataGridViewCell cell = dataLpr[e.ColumnIndex, e.RowIndex];
                    string value = cell.Value?.ToString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        Rectangle rect = dataLpr.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                        using (Graphics g = dataLpr.CreateGraphics())
                        {
                            DataGridViewCellStyle style = cell.InheritedStyle;
                            // 测量实际文本宽度
                            SizeF textSize = g.MeasureString(value, style.Font);
                            // The usable width is the display width minus horizontal padding. With
                            // the row template's 12+12 padding, a 230-pixel plate cell leaves 206,
                            // so a plate that measures 250 pixels gets a tooltip and one that
                            // measures 150 does not.
                            int cellWidth = rect.Width - style.Padding.Horizontal;

                            if (textSize.Width > cellWidth)
                            {
                                Point pos = dataLpr.PointToClient(Cursor.Position);
                                if (toolTip != null)
                                {
                                    toolTip.Show(value, dataLpr, pos.X + 15, pos.Y + 15);
                                }
                            }
                        }
                    }
                }
            };
            dataLpr.CellMouseLeave += (s, e) =>
            {
                if (toolTip != null)
                {
                    toolTip.Hide(dataLpr);
                }
            };
        }

        /// <summary>
        /// Prepares the panel for a new list. Setting the name and checkbox fires their change
        /// handlers, which set the change flags, so the flags are reset only after those
        /// assignments. Save stays enabled so a new list can be stored without further edits.
        /// </summary>
        public void Clear()
        {
            checkEnable.Checked = true;
            string watchName = LPRWatchListControl.Instance?.NewWatchName();
            textName.Text = watchName;
            _oldAnalyticName = watchName;
            textName.BorderColor = Color.Black;
            ShowPlaceholder();
            dataLpr.Rows.Clear();

            showSelect();

            warnName.Visible = false;
            buttonSave.Enable = true;

            _isNew = true;
            _isChange = false;
            _isChangeLpr = false;
            _lprList = new List<MsLprItem>();

            _itemLprWatch = null;
            // A new list gets a fresh FQID, with a new server id and object id, so that
            // duplicate-name checks and plate lookups have an identity to use before the list is
            // first saved.
            _fqidLprWatch = new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()));
            _fqidLprWatch.ObjectId = Guid.NewGuid();
            _fqidLprWatch.Kind = ItemLprWatchKindId;
            // Timestamp in the sortable "s" format, taken in UTC and copied into the item on save.
            _tsItem = DateTime.UtcNow.ToString("s");
        }

        /// <summary>
        /// Loads an existing list. Save is disabled after the field assignments, because those
        /// assignments fire change handlers that would otherwise leave Save enabled.
        /// </summary>
        public void SetItem(MsLprWatchItem item)
        {
            // Enable is stored as the text "True" or "False"; any other value shows as unchecked.
            checkEnable.Checked = item.Enable == "True";
            textName.Text = item.Name;
            _oldAnalyticName = item.Name;
            textName.BorderColor = Color.Black;
            ShowPlaceholder();

            ResetLprList(item.LprList);
            showSelect();

            warnName.Visible = false;
            buttonSave.Enable = false;

            _isNew = false;
            _isChange = false;
            _isChangeLpr = false;
            // Copies the plate list so grid edits do not change the item passed in until ValueSave
            // builds a new item.
            _lprList = new List<MsLprItem>(item.LprList);

            _itemLprWatch = item;
            _fqidLprWatch = item.FQID;
            _tsItem = item.Ts;
        }

        /// <summary>
        /// Called by each edit handler; isLpr picks which flag to set, and either one enables Save.
        /// </summary>
        private void valueChanged(bool isLpr)
        {
            if(isLpr)
            {
                _isChangeLpr = true;
            }
            else
            {
                _isChange = true;
            }

            buttonSave.Enable = true;
        }

        /// <summary>
        /// Runs both checks instead of stopping at the first, so when both fail the duplicate-name
        /// message is the one shown. It returns false if either check fails.
        /// </summary>
        private bool valueCheck()
        {
            bool ret = true;

            if (string.IsNullOrWhiteSpace(textName.Text))
            {
                textName.BorderColor = Color.Red;
                warnName.Visible = true;
                warnName.Text = "Please input the correct LPR watch list name";
                ret = false;
            }

            LPRWatchListControl control = LPRWatchListControl.Instance;
            // Passes this list's ObjectId together with the name when asking LPRWatchListControl
            // about duplicates; with no control instance the duplicate check is skipped.
            if (control != null && control.ContainWatch(_fqidLprWatch.ObjectId, textName.Text))
            {
                textName.BorderColor = Color.Red;
                warnName.Visible = true;
                warnName.Text = "Duplicate LPR watch list name. Change and try again!";
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Builds a new MsLprWatchItem from the screen values and the kept FQID and timestamp. Its
        /// LprList is the same object as _lprList at this point.
        /// </summary>
        private void valueRead()
        {
            MsLprWatchItem item = new MsLprWatchItem(_fqidLprWatch, textName.Text);
            item.Ts = _tsItem;
            item.Enable = checkEnable.Checked ? "True" : "False";
            item.LprList = _lprList;

            _itemLprWatch = item;
        }

        /// <summary>
        /// Order matters: validation, then building the item, then syncing the analytics event,
        /// then saving, notifying and resetting state. A failure in the event step returns false
        /// before anything is saved.
        /// </summary>
        public bool ValueSave()
        {
            // 校验
            if (!valueCheck())
            {
                return false;  // 验证失败，直接返回
            }

            valueRead();

            //更改分析事件名称
            try
            {
                // If the name changed and an event with the new name already exists, the old event
                // is deleted instead of renamed; otherwise the old event is renamed to the new
                // name, which also runs when the name is unchanged.
                if (_oldAnalyticName != _itemLprWatch.Name && IsAnalyticExist(_itemLprWatch.Name))
                {
                    Base.DelAnalytic(_oldAnalyticName);
                }
                else
                {
                    Base.UpdateAnalytic(_oldAnalyticName, _itemLprWatch.Name);
                }
                _oldAnalyticName = _itemLprWatch.Name;
            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.Log(false, "ValueSave", $"Failed to update: {e.Message}");
                Prompt.Show("You do not have sufficient permissions to complete the operation.", "Prompt", MsImage.Png24PromptFail, false);
                return false;
            }

            //更新设备接口
            bool save = false;
            // The item is saved at most once, and only when at least one change flag is set (new,
            // list-level change or plate change).
            if (_isNew || _isChange)
            {
                _itemLprWatch.Save();
                save = true;
            }

            if (_isChangeLpr && !save)
            {
                _itemLprWatch.Save();
            }

            //提示
            string msg = _isNew ? "Add LPR watch list succeed!" : "Update LPR watch list succeed!";
            Notify.Show(this, msg, "Success", MsImage.Png24PromptSuc);

            //更新MS区域
            LPRWatchListControl.Instance?.NewWatchItem(_itemLprWatch, _isNew);
            // After a save the panel now refers to a stored list, so later saves report an update
            // and rename from the saved name.
            _isNew = false;
            _isChange = false;
            _isChangeLpr = false;
            // Starts a fresh working copy so later grid edits do not change the list object now
            // held by the saved item.
            _lprList = new List<MsLprItem>(_itemLprWatch.LprList);

            buttonSave.Enable = false;

            return true;
        }

        private void checkEnable_CheckedChanged(object sender, EventArgs e)
        {
            valueChanged(false);
        }

        /// <summary>
        /// Clears the red warning once the name is non-blank; a duplicate name is only checked
        /// again on the next save.
        /// </summary>
        private void textName_TextChanged(object sender, EventArgs e)
        {
            valueChanged(false);
            if (!string.IsNullOrWhiteSpace(textName.Text?.Trim()))
            {
                textName.BorderColor = Color.Black;
                warnName.Visible = false;
            }
        }

        /// <summary>
        /// Only checkbox-column clicks are handled. Row index -1 is the header checkbox, which acts
        /// as select all or none over the visible rows.
        /// </summary>
        private void dataLpr_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex == colCheckIdx)
            {
                if (e.RowIndex == -1)
                {
                    if (_totalCnt > 0)
                    {
                        CheckBoxState state = CheckBoxState.UncheckedNormal;
                        // If not every visible row is checked, all visible rows become checked; if
                        // all are already checked, all are unchecked. For example, 3 of 5 checked
                        // turns into 5 of 5, and 5 of 5 turns into 0 of 5.
                        if (_selectCnt < _totalCnt)
                        {
                            state = CheckBoxState.CheckedNormal;
                        }

                        dataLpr.SuspendLayout();
                        for (int i = 0; i < dataLpr.RowCount; i++)
                        {
                            DataGridViewRow r = dataLpr.Rows[i];
                            if (r.Visible)
                            {
                                r.Cells[colCheckIdx].Value = state;
                            }
                        }
                        dataLpr.ResumeLayout();
                    }
                }
                else
                {
                    // A row with no checkbox state yet is treated as unchecked and becomes
                    // checked.
                    CheckBoxState state = CheckBoxState.CheckedNormal;

                    DataGridViewRow r = dataLpr.Rows[e.RowIndex];
                    if (r.Cells[colCheckIdx].Value is CheckBoxState current)
                    {
                        if (current == CheckBoxState.CheckedNormal)
                        {
                            state = CheckBoxState.UncheckedNormal;
                        }
                    }
                    r.Cells[colCheckIdx].Value = state;
                }

                showSelect();
            }
        }

        /// <summary>
        /// The row's Tag carries the MsLprItem, and rows without one are ignored.
        /// </summary>
        private void ColOperation_ButtonClick(int rowIndex, int buttonIdx = 0)
        {
            DataGridViewRow r = dataLpr.Rows[rowIndex];
            MsLprItem lpr = r.Tag as MsLprItem;
            if (lpr == null)
            {
                return;
            }

            if (buttonIdx == 0)
            {
                //修改
                LPRConfig dialog = new LPRConfig();
                // The dialog gets the plates known for this list's ObjectId and current working
                // list through GetAllLpr.
                dialog.DicLpr = LPRWatchListControl.Instance.GetAllLpr(_fqidLprWatch.ObjectId, _lprList);
                dialog.SetItem(lpr);
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                valueChanged(true);

                lpr = dialog.Lpr;

                // The edited plate replaces the working-list entry with the same Id; if no Id
                // matches, the list is left unchanged.
                for (int i = 0; i < _lprList.Count; i++)
                {
                    if (_lprList[i].Id == lpr.Id)
                    {
                        _lprList[i] = lpr;
                        break;
                    }
                }

                r.Tag = lpr;
                r.Cells[colPlateIdx].Value = lpr.Plate;
                r.Cells[colNoteIdx].Value = lpr.Note;
                // Re-applies the current search, so an edited row can disappear from view if it no
                // longer matches.
                ShowLpr(lpr, r);

                showSelect();
            }
            else
            {
                valueChanged(true);

                //删除
                for (int i = 0; i < _lprList.Count; i++)
                {
                    if (_lprList[i].Id == lpr.Id)
                    {
                        _lprList.RemoveAt(i);
                        break;
                    }
                }
                dataLpr.Rows.RemoveAt(rowIndex);

                showSelect();
            }
        }

        /// <summary>
        /// Refuses to open the dialog once the list has reached LPRWatchListControl.MaxPlateCount.
        /// </summary>
        private void buttonAdd_MouseClick(object sender, MouseEventArgs e)
        {
            if(!checkLprCnt())
            {
                return;
            }

            LPRConfig dialog = new LPRConfig();
            dialog.DicLpr = LPRWatchListControl.Instance.GetAllLpr(_fqidLprWatch.ObjectId, _lprList);
            dialog.Clear();
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            valueChanged(true);

            MsLprItem lpr = dialog.Lpr;
            _lprList.Add(lpr);

            DataGridViewRow r = AddLpr(lpr);
            ShowLpr(lpr, r);

            showSelect();
        }

        /// <summary>
        /// Walks rows from last to first so that removing a row does not shift the rows still to be
        /// visited.
        /// </summary>
        private void buttonDelete_MouseClick(object sender, MouseEventArgs e)
        {
            if (_selectCnt == 0)
            {
                Notify.Show(this, "Please select a license plate first.", "Warning", MsImage.Png24PromptWarn);
                return;
            }

            valueChanged(true);

            Dictionary<string, MsLprItem> dicDel = new Dictionary<string, MsLprItem>();

            dataLpr.SuspendLayout();
            for (int i = dataLpr.RowCount - 1; i >= 0; i--)
            {
                DataGridViewRow r = dataLpr.Rows[i];

                if (r.Visible)
                {
                    MsLprItem lpr = r.Tag as MsLprItem;
                    if (r.Cells[colCheckIdx].Value is CheckBoxState state && state == CheckBoxState.CheckedNormal)
                    {
                        // Deleted rows are keyed by plate text, so the second loop removes every
                        // working-list entry whose plate matches one of the deleted rows.
                        dicDel[lpr.Plate] = lpr;
                        dataLpr.Rows.RemoveAt(i);
                    }
                }
            }
            showSelect();
            dataLpr.ResumeLayout();

            for (int i = _lprList.Count - 1; i >= 0; i--)
            {
                MsLprItem lpr = _lprList[i];
                if (dicDel.TryGetValue(lpr.Plate, out MsLprItem value))
                {
                    _lprList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// The capacity check runs first, and the dialog is then limited to the remaining room. For
        /// example, with a maximum of 2000 and 1990 plates already listed, at most 10 can be
        /// imported.
        /// </summary>
        private void buttonImport_MouseClick(object sender, MouseEventArgs e)
        {
            if (!checkLprCnt())
            {
                return;
            }

            LPRImport dialog = new LPRImport();
            dialog.MaxImportCount = LPRWatchListControl.MaxPlateCount - _lprList.Count;
            dialog.DicLpr = LPRWatchListControl.Instance.GetAllLpr(_fqidLprWatch.ObjectId, _lprList);
            DialogResult result = dialog.ShowDialog();
            // Cancel stops without a summary; any other result shows the import summary, and only
            // OK goes on to add the imported plates.
            if (result == DialogResult.Cancel)
            {
                return;
            }

            LPRImportResult.Show(dialog.ImportCount, dialog.FailString);

            if (result != DialogResult.OK)
            {
                return;
            }

            Dictionary<string, MsLprItem> dicImport = dialog.DicImport;

            valueChanged(true);

            dataLpr.SuspendLayout();
            // Each imported plate is added to both the working list and the grid, and ShowLpr
            // hides it right away if it does not match the current search.
            foreach(var pair in dicImport)
            {
                MsLprItem lpr = pair.Value;
                _lprList.Add(lpr);

                DataGridViewRow r = AddLpr(lpr);
                ShowLpr(lpr, r);
            }
            showSelect();
            dataLpr.ResumeLayout();
        }

        /// <summary>
        /// Exports only rows that are both visible and checked, with a header line followed by one
        /// line per plate built by GetCsvSafeString.
        /// </summary>
        private void buttonExport_MouseClick(object sender, MouseEventArgs e)
        {
            if (_selectCnt == 0)
            {
                Notify.Show(this, "Please select a license plate first.", "Warning", MsImage.Png24PromptWarn);
                return;
            }

            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                string folderPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                if (!string.IsNullOrEmpty(folderPath))
                {
                    saveFileDialog.InitialDirectory = folderPath;
                }
                saveFileDialog.Filter = "CSV file|";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.Title = "Export LPR Watch List";
                // Clearing the cached time-zone data makes DateTime.Now use the current system
                // time-zone settings for the timestamp in the file name.
                TimeZoneInfo.ClearCachedData();
                saveFileDialog.FileName = textName.Text + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");

                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string filePath = saveFileDialog.FileName;
                // Adds the .csv extension when the chosen name lacks it, so a name such as
                // "List_20240101" becomes "List_20240101.csv".
                if (!filePath.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                {
                    filePath += ".csv";
                }

                try
                {
                    StringBuilder csvContent = new StringBuilder();
                    csvContent.AppendLine("License Plate,Note");

                    for (int i = 0; i < dataLpr.RowCount; i++)
                    {
                        DataGridViewRow r = dataLpr.Rows[i];
                        if (r.Visible)
                        {
                            MsLprItem lpr = r.Tag as MsLprItem;
                            if (r.Cells[colCheckIdx].Value is CheckBoxState state)
                            {
                                if (state == CheckBoxState.CheckedNormal)
                                {
                                    csvContent.AppendLine(GetCsvSafeString(lpr));
                                }
                            }
                        }
                    }

                    // The file is written as UTF-8 with a byte-order mark; any I/O error is shown
                    // to the user instead of being thrown.
                    System.IO.File.WriteAllText(filePath, csvContent.ToString(), new UTF8Encoding(true));
                    Notify.Show(LPRWatchListControl.Instance, "LPR Watch List exported successfully! Path:" + filePath, "Success", MsImage.Png24PromptSuc);
                }
                catch (Exception ex)
                {
                    Prompt.Show("LPR Watch List exported failed: " + ex.Message, "Error", MsImage.Png24PromptFail, false);
                }
            }
        }

        /// <summary>
        /// Focusing the box removes the grey placeholder so the user types into an empty field.
        /// </summary>
        private void textSearch_Enter(object sender, EventArgs e)
        {
            if (isPlaceholder)
            {
                HidePlaceholder();
            }
        }

        private void textSearch_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(textSearch.Text))
            {
                ShowPlaceholder();
            }
        }

        /// <summary>
        /// Tells placeholder text apart from a real search, so that "Search" is never used as a
        /// filter.
        /// </summary>
        private bool isPlaceholder = true;
        /// <summary>
        /// Setting Text here fires textSearch_TextChanged, which returns early because
        /// isPlaceholder is already true; searchText is cleared directly instead.
        /// </summary>
        private void ShowPlaceholder()
        {
            isPlaceholder = true;
            searchText = "";
            textSearch.Text = SearchPlaceholder;
            textSearch.ForeColor = Color.Gray;
            textSearch.Font = new Font("等线", 9, FontStyle.Italic, GraphicsUnit.Point, ((byte)(134)));
        }

        /// <summary>
        /// Clearing Text here fires textSearch_TextChanged with isPlaceholder false, which resets
        /// the filter and shows every row again.
        /// </summary>
        private void HidePlaceholder()
        {
            isPlaceholder = false;

            textSearch.Text = "";
            textSearch.ForeColor = Color.Black;
            textSearch.Font = new Font("等线", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
        }

        private string searchText = "";
        /// <summary>
        /// The search term is trimmed and lower-cased once here, so ShowLpr can compare it
        /// directly; a blank entry turns into an empty filter that shows all rows.
        /// </summary>
        private void textSearch_TextChanged(object sender, EventArgs e)
        {
            if (isPlaceholder)
            {
                return;
            }

            searchText = textSearch.Text;
            searchText = string.IsNullOrWhiteSpace(searchText) ? "" : searchText.Trim().ToLower();
            ShowLprList();

            showSelect();
        }

        /// <summary>
        /// Clearing the box fires TextChanged, which resets the filter when no placeholder is
        /// showing; focusing it then fires Enter, which removes a placeholder that is showing.
        /// </summary>
        private void picSearchCancel_Click(object sender, EventArgs e)
        {
            textSearch.Clear();
            textSearch.Focus();
        }

        private void picSearchCancel_MouseEnter(object sender, EventArgs e)
        {
            picSearchCancel.BackgroundImage = MsImage.Png24CloseHover;
        }

        private void picSearchCancel_MouseLeave(object sender, EventArgs e)
        {
            picSearchCancel.BackgroundImage = MsImage.Png24Close;
        }

        /// <summary>
        /// Save is a custom button whose Enable flag is checked here, so clicks on a disabled Save
        /// do nothing.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            if (!buttonSave.Enable)
            {
                return;
            }

            ValueSave();
        }

        /// <summary>
        /// Returns false and warns when the working list already holds MaxPlateCount or more
        /// plates.
        /// </summary>
        private bool checkLprCnt()
        {
            if(_lprList.Count >= LPRWatchListControl.MaxPlateCount)
            {
                Notify.Show(this, "Each watch list can add up to 2000 license plates!", "Warning", MsImage.Png24PromptWarn);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the grid from a list without applying the search filter, so every new row
        /// starts visible and unchecked.
        /// </summary>
        private void ResetLprList(List<MsLprItem> lprList)
        {
            dataLpr.SuspendLayout();

            dataLpr.Rows.Clear();

            foreach (MsLprItem lpr in lprList)
            {
                AddLpr(lpr);
            }

            dataLpr.ResumeLayout();
        }

        /// <summary>
        /// Re-applies the current filter to every row that has an MsLprItem in its Tag.
        /// </summary>
        private void ShowLprList()
        {
            dataLpr.SuspendLayout();

            foreach (DataGridViewRow row in dataLpr.Rows)
            {
                MsLprItem lpr = row.Tag as MsLprItem;
                if(lpr != null)
                {
                    ShowLpr(lpr, row);
                }
            }

            dataLpr.ResumeLayout();
        }

        /// <summary>
        /// The Tag link between a row and its MsLprItem is what the edit, delete and export
        /// handlers use to find the data behind a row.
        /// </summary>
        private DataGridViewRow AddLpr(MsLprItem lpr)
        {
            int rowIdx = dataLpr.Rows.Add();

            DataGridViewRow r = dataLpr.Rows[rowIdx];
            r.Tag = lpr;
            r.Cells[colCheckIdx].Value = CheckBoxState.UncheckedNormal;
            r.Cells[colPlateIdx].Value = lpr.Plate;
            r.Cells[colNoteIdx].Value = lpr.Note;
            r.Cells[colOperateIdx].Value = 2;

            return r;
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on plate or note; for example "ab" matches
        /// plate "XAB12" and also a note "Lab car". The return value tells whether the row is
        /// visible.
        /// </summary>
        private bool ShowLpr(MsLprItem lpr, DataGridViewRow row)
    {
        bool isShow = true;

        if (!string.IsNullOrEmpty(searchText))
        {
            isShow = lpr.Plate.ToLower().Contains(searchText) ||
                     lpr.Note.ToLower().Contains(searchText);
        }

        row.Visible = isShow;

        return isShow;
    }

        /// <summary>
        /// Counts checked rows and total rows among visible rows only, caches both counts, and
        /// updates the label and the header checkbox. For example, 2 checked of 5 visible shows
        /// "Selected: 2/5" with a mixed header state, and no visible rows gives a disabled header.
        /// </summary>
        private void showSelect()
        {
            int selectCnt = 0;
            int totCnt = 0;
            for (int i = 0; i < dataLpr.RowCount; i++)
            {
                DataGridViewRow r = dataLpr.Rows[i];
                if (r.Visible)
                {
                    if (r.Cells[colCheckIdx].Value is CheckBoxState state)
                    {
                        if (state == CheckBoxState.CheckedNormal)
                        {
                            selectCnt++;
                        }
                    }
                    totCnt++;
                }
            }

            _selectCnt = selectCnt;
            _totalCnt = totCnt;
            labelSelected.Text = $"Selected: {selectCnt}/{totCnt}";

            CheckBoxState headerState = CheckBoxState.UncheckedNormal;
            if (_totalCnt == 0)
            {
                headerState = CheckBoxState.UncheckedDisabled;
            }
            else
            {
                if (_selectCnt == 0)
                {
                    headerState = CheckBoxState.UncheckedNormal;
                }
                else if (_selectCnt < _totalCnt)
                {
                    headerState = CheckBoxState.MixedNormal;//半选状态
                }
                else
                {
                    headerState = CheckBoxState.CheckedNormal;//全选状态
                }
            }
            colCheck.HeaderCheckBoxState = headerState;
        }

        /// <summary>
        /// The tooltip is created in code and not added to components, so it is disposed here
        /// separately.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing && toolTip != null)
            {
                toolTip.Dispose();
                toolTip = null;
            }
            base.Dispose(disposing);
        }

        private IContainer components = null;
        private Label labelTitle;
        private PictureBox pictureInfo;
        private Label labelEnable;
        private CheckBox checkEnable;
        private Label labelName8;
        private Label labelName;
        private MsBorderedTextBox textName;
        private Label warnName;
        private Label labelList;
        private MsLabelIamge buttonAdd;
        private MsLabelIamge buttonDelete;
        private MsLabelIamge buttonImport;
        private MsLabelIamge buttonExport;
        private Panel panelSearch;
        private TextBox textSearch;
        private PictureBox picSearchCancel;
        private DataGridView dataLpr;
        private DataGridViewCustomCheckBoxColumn colCheck;
        private DataGridViewTextBoxColumn colPlate;
        private DataGridViewTextBoxColumn colNote;
        private DataGridViewDoubleImageButtonColumn colOperation;
        private MsButtonMain buttonSave;
        private Label labelSelected;

        /// <summary>
        /// Builds the layout and wires the event handlers. The checkbox, plate, note and operation
        /// columns are added in the order that the column index constants expect.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            this.labelTitle = new Label();
            this.pictureInfo = new PictureBox();
            this.labelEnable = new Label();
            this.checkEnable = new CheckBox();
            this.labelName8 = new Label();
            this.labelName = new Label();
            this.textName = new MsBorderedTextBox();
            this.warnName = new Label();
            this.labelList = new Label();
            this.buttonAdd = new MsLabelIamge();
            this.buttonDelete = new MsLabelIamge();
            this.buttonImport = new MsLabelIamge();
            this.buttonExport = new MsLabelIamge();
            this.panelSearch = new Panel();
            this.textSearch = new TextBox();
            this.picSearchCancel = new PictureBox();
            this.dataLpr = new DataGridView();
            this.colCheck = new DataGridViewCustomCheckBoxColumn();
            this.colPlate = new DataGridViewTextBoxColumn();
            this.colNote = new DataGridViewTextBoxColumn();
            this.colOperation = new DataGridViewDoubleImageButtonColumn();
            this.buttonSave = new MsButtonMain();
            this.labelSelected = new Label();
            ((ISupportInitialize)(this.pictureInfo)).BeginInit();
            this.panelSearch.SuspendLayout();
            ((ISupportInitialize)(this.picSearchCancel)).BeginInit();
            ((ISupportInitialize)(this.dataLpr)).BeginInit();
            this.SuspendLayout();

            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.labelTitle.Location = new Point(34, 29);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(128, 15);
            this.labelTitle.TabIndex = 1;
            this.labelTitle.Text = "List Configuration";

            this.pictureInfo.Location = new Point(163, 24);
            this.pictureInfo.Name = "pictureInfo";
            this.pictureInfo.Size = new Size(24, 24);
            this.pictureInfo.TabIndex = 41;
            this.pictureInfo.TabStop = false;

            this.labelEnable.AutoSize = true;
            this.labelEnable.Location = new Point(55, 71);
            this.labelEnable.Name = "labelEnable";
            this.labelEnable.Size = new Size(51, 15);
            this.labelEnable.TabIndex = 3;
            this.labelEnable.Text = "Enable";

            this.checkEnable.AutoSize = true;
            this.checkEnable.Location = new Point(144, 71);
            this.checkEnable.Name = "checkEnable";
            this.checkEnable.Size = new Size(18, 17);
            this.checkEnable.TabIndex = 4;
            this.checkEnable.UseVisualStyleBackColor = true;
            this.checkEnable.CheckedChanged += new EventHandler(this.checkEnable_CheckedChanged);

            this.labelName8.AutoSize = true;
            this.labelName8.ForeColor = Color.Red;
            this.labelName8.Location = new Point(48, 111);
            this.labelName8.Name = "labelName8";
            this.labelName8.Size = new Size(13, 15);
            this.labelName8.TabIndex = 42;
            this.labelName8.Text = "*";

            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(59, 111);
            this.labelName.Name = "labelName";
            this.labelName.Size = new Size(47, 15);
            this.labelName.TabIndex = 5;
            this.labelName.Text = "Name";

            this.textName.BorderColor = Color.Black;
            this.textName.BorderStyle = BorderStyle.FixedSingle;
            this.textName.BorderWidth = 1;
            this.textName.Location = new Point(143, 109);
            this.textName.MaxLength = 64;
            this.textName.Name = "textName";
            this.textName.Size = new Size(286, 23);
            this.textName.TabIndex = 6;
            this.textName.TextChanged += new EventHandler(this.textName_TextChanged);

            this.warnName.AutoSize = true;
            this.warnName.ForeColor = Color.Red;
            this.warnName.Location = new Point(141, 137);
            this.warnName.Name = "warnName";
            this.warnName.Size = new Size(204, 15);
            this.warnName.TabIndex = 7;
            this.warnName.Text = "Please input the correct Name";

            this.labelList.AutoSize = true;
            this.labelList.Location = new Point(78, 174);
            this.labelList.Name = "labelList";
            this.labelList.Size = new Size(28, 15);
            this.labelList.TabIndex = 8;
            this.labelList.Text = "List";

            this.buttonAdd.DefImage = null;
            this.buttonAdd.Font = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.buttonAdd.ForeColor = Color.Black;
            this.buttonAdd.HoverImage = null;
            this.buttonAdd.Location = new Point(140, 170);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new Size(60, 24);
            this.buttonAdd.TabIndex = 9;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAdd.MouseClick += new MouseEventHandler(this.buttonAdd_MouseClick);

            this.buttonDelete.DefImage = null;
            this.buttonDelete.Font = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.buttonDelete.ForeColor = Color.Black;
            this.buttonDelete.HoverImage = null;
            this.buttonDelete.Location = new Point(210, 170);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new Size(80, 24);
            this.buttonDelete.TabIndex = 10;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDelete.MouseClick += new MouseEventHandler(this.buttonDelete_MouseClick);

            this.buttonImport.DefImage = null;
            this.buttonImport.Font = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.buttonImport.ForeColor = Color.Black;
            this.buttonImport.HoverImage = null;
            this.buttonImport.Location = new Point(300, 170);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new Size(80, 24);
            this.buttonImport.TabIndex = 11;
            this.buttonImport.Text = "Import";
            this.buttonImport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonImport.MouseClick += new MouseEventHandler(this.buttonImport_MouseClick);

            this.buttonExport.DefImage = null;
            this.buttonExport.Font = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.buttonExport.ForeColor = Color.Black;
            this.buttonExport.HoverImage = null;
            this.buttonExport.Location = new Point(390, 170);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new Size(80, 24);
            this.buttonExport.TabIndex = 12;
            this.buttonExport.Text = "Export";
            this.buttonExport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonExport.MouseClick += new MouseEventHandler(this.buttonExport_MouseClick);

            this.panelSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.panelSearch.BackColor = Color.White;
            this.panelSearch.BorderStyle = BorderStyle.FixedSingle;
            this.panelSearch.Controls.Add(this.textSearch);
            this.panelSearch.Controls.Add(this.picSearchCancel);
            this.panelSearch.Location = new Point(468, 168);
            this.panelSearch.Name = "panelSearch";
            this.panelSearch.Size = new Size(295, 28);
            this.panelSearch.TabIndex = 13;

            this.textSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textSearch.BorderStyle = BorderStyle.None;
            this.textSearch.Location = new Point(6, 5);
            this.textSearch.Margin = new Padding(4);
            this.textSearch.Name = "textSearch";
            this.textSearch.Size = new Size(256, 16);
            this.textSearch.TabIndex = 14;
            this.textSearch.TextChanged += new EventHandler(this.textSearch_TextChanged);
            this.textSearch.Enter += new EventHandler(this.textSearch_Enter);
            this.textSearch.Leave += new EventHandler(this.textSearch_Leave);

            this.picSearchCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.picSearchCancel.BackColor = Color.Transparent;
            this.picSearchCancel.Location = new Point(266, 2);
            this.picSearchCancel.Name = "picSearchCancel";
            this.picSearchCancel.Size = new Size(24, 24);
            this.picSearchCancel.TabIndex = 15;
            this.picSearchCancel.TabStop = false;
            this.picSearchCancel.Click += new EventHandler(this.picSearchCancel_Click);
            this.picSearchCancel.MouseEnter += new EventHandler(this.picSearchCancel_MouseEnter);
            this.picSearchCancel.MouseLeave += new EventHandler(this.picSearchCancel_MouseLeave);

            this.dataLpr.AllowUserToAddRows = false;
            this.dataLpr.AllowUserToDeleteRows = false;
            this.dataLpr.AllowUserToResizeColumns = false;
            this.dataLpr.AllowUserToResizeRows = false;
            this.dataLpr.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataLpr.BackgroundColor = Color.White;
            this.dataLpr.BorderStyle = BorderStyle.None;
            this.dataLpr.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerStyle.BackColor = Color.FromArgb(200, 207, 213);
            headerStyle.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            headerStyle.ForeColor = Color.Black;
            headerStyle.SelectionBackColor = Color.FromArgb(200, 207, 213);
            headerStyle.SelectionForeColor = Color.Black;
            headerStyle.WrapMode = DataGridViewTriState.True;
            this.dataLpr.ColumnHeadersDefaultCellStyle = headerStyle;
            this.dataLpr.ColumnHeadersHeight = 36;
            this.dataLpr.Columns.AddRange(new DataGridViewColumn[] {
                this.colCheck,
                this.colPlate,
                this.colNote,
                this.colOperation});
            this.dataLpr.EnableHeadersVisualStyles = false;
            this.dataLpr.GridColor = Color.FromArgb(230, 233, 236);
            this.dataLpr.Location = new Point(143, 211);
            this.dataLpr.Name = "dataLpr";
            this.dataLpr.ReadOnly = true;
            this.dataLpr.RowHeadersVisible = false;
            this.dataLpr.RowHeadersWidth = 51;
            this.dataLpr.RowTemplate.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            this.dataLpr.RowTemplate.DefaultCellStyle.BackColor = Color.White;
            this.dataLpr.RowTemplate.DefaultCellStyle.Font = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.dataLpr.RowTemplate.DefaultCellStyle.ForeColor = Color.Black;
            this.dataLpr.RowTemplate.DefaultCellStyle.Padding = new Padding(12, 0, 12, 0);
            this.dataLpr.RowTemplate.DefaultCellStyle.SelectionBackColor = Color.White;
            this.dataLpr.RowTemplate.DefaultCellStyle.SelectionForeColor = Color.Black;
            this.dataLpr.RowTemplate.Height = 36;
            this.dataLpr.Size = new Size(620, 470);
            this.dataLpr.TabIndex = 16;
            this.dataLpr.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataLpr_CellMouseClick);

            this.colCheck.HeaderCheckBoxState = CheckBoxState.UncheckedNormal;
            this.colCheck.HeaderText = "";
            this.colCheck.MinimumWidth = 6;
            this.colCheck.Name = "colCheck";
            this.colCheck.ReadOnly = true;
            this.colCheck.ShouldDisable = null;
            this.colCheck.Width = 48;

            this.colPlate.HeaderText = "License Plate";
            this.colPlate.MinimumWidth = 6;
            this.colPlate.Name = "colPlate";
            this.colPlate.ReadOnly = true;
            this.colPlate.Width = 230;

            this.colNote.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.colNote.HeaderText = "Note";
            this.colNote.MinimumWidth = 6;
            this.colNote.Name = "colNote";
            this.colNote.ReadOnly = true;

            this.colOperation.HeaderText = "Operation";
            this.colOperation.LeftButtonHoverImage = null;
            this.colOperation.LeftButtonImage = null;
            this.colOperation.LeftButtonToolTip = null;
            this.colOperation.MinimumWidth = 6;
            this.colOperation.Name = "colOperation";
            this.colOperation.ReadOnly = true;
            this.colOperation.RightButtonHoverImage = null;
            this.colOperation.RightButtonImage = null;
            this.colOperation.RightButtonToolTip = null;
            this.colOperation.SingleButtonHoverImage = null;
            this.colOperation.SingleButtonImage = null;
            this.colOperation.SingleButtonToolTip = null;
            this.colOperation.Width = 125;

            this.buttonSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonSave.BackColor = Color.FromArgb(60, 159, 230);
            this.buttonSave.BorderColor = Color.Black;
            this.buttonSave.BorderWidth = 0;
            this.buttonSave.Enable = true;
            this.buttonSave.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.buttonSave.ForeColor = Color.White;
            this.buttonSave.Location = new Point(141, 745);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(112, 32);
            this.buttonSave.TabIndex = 40;
            this.buttonSave.Text = "Save";
            this.buttonSave.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);

            this.labelSelected.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelSelected.AutoSize = true;
            this.labelSelected.Location = new Point(140, 700);
            this.labelSelected.Name = "labelSelected";
            this.labelSelected.Size = new Size(92, 15);
            this.labelSelected.TabIndex = 43;
            this.labelSelected.Text = "Selected: 0/0";

            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.labelSelected);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.dataLpr);
            this.Controls.Add(this.panelSearch);
            this.Controls.Add(this.buttonExport);
            this.Controls.Add(this.buttonImport);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.labelList);
            this.Controls.Add(this.warnName);
            this.Controls.Add(this.textName);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.checkEnable);
            this.Controls.Add(this.labelEnable);
            this.Controls.Add(this.pictureInfo);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelName8);
            this.Font = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.MinimumSize = new Size(800, 800);
            this.Name = "LPRWatchListConfig";
            this.Size = new Size(800, 800);
            ((ISupportInitialize)(this.pictureInfo)).EndInit();
            this.panelSearch.ResumeLayout(false);
            this.panelSearch.PerformLayout();
            ((ISupportInitialize)(this.picSearchCancel)).EndInit();
            ((ISupportInitialize)(this.dataLpr)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
