/*
 * Runs a two-panel wizard for upgrading camera firmware. The start panel shows intro text and a
 * Start button. The main panel holds a grid with one row for each camera in
 * DeviceAssistant.AllMsCams: a check box, name and status, address, model, current and latest
 * firmware, and upgrade progress. Start fills the grid and launches two background tasks per row:
 * a firmware check, which can enable the row's check box and feeds _totalCnt, and a reachability
 * check. Their results reach the grid through Base.SafeInvoke. Upgrade runs one task per checked
 * row that takes the camera through download, stop and reboot polling, and _process gates which
 * buttons and check boxes respond at each stage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ObjectMetadata.Background;
using ObjectMetadata.Common;
using VideoOS.Platform;

namespace ObjectMetadata.Admin
{
    public class CameraUpgradeControl : UserControl
    {

        /// <summary>
        /// Phase values kept in _process for the whole control; processDone is also stored per row
        /// in _processInfo when that row's upgrade task ends.
        /// </summary>
        private const int processInit = 0;
        private const int processDoing = 1;
        private const int processDone = 2;

        /// <summary>
        /// _selectCnt is the number of CheckedNormal rows, recomputed by showSelect; _totalCnt is
        /// the number of rows whose firmware check reported a state above 0. The header box and the
        /// Upgrade button compare the two.
        /// </summary>
        private int _selectCnt;
        private int _totalCnt;
        private int _process;
        /// <summary>
        /// One slot per camera, added in the same order the rows are created and replaced on every
        /// fresh Start. _updateInfo holds the last firmware-check state and _processInfo whether
        /// the row's upgrade task has finished.
        /// </summary>
        private List<int> _updateInfo;
        private List<int> _processInfo;
        /// <summary>
        /// Separate locks, because firmware-check tasks and upgrade tasks update these lists from
        /// thread-pool threads at the same time.
        /// </summary>
        private readonly object _updateInfoLock = new object();
        private readonly object _processInfoLock = new object();

        /// <summary>
        /// These indexes must match the column order passed to dataCamera.Columns.AddRange in
        /// InitializeComponent.
        /// </summary>
        const int colCheckIdx = 0;
        const int colCamIdx = 1;
        const int colAddrIdx = 2;
        const int colModelIdx = 3;
        const int colCurFirmIdx = 4;
        const int colLstFirmIdx = 5;
        const int colProcessIdx = 6;

        private const CheckBoxState DefCheckBoxState = CheckBoxState.UncheckedDisabled;
        /// <summary>
        /// Shown in place of empty values and as the latest-firmware text until a check answers.
        /// </summary>
        private const string DefCellVal = "-";
        /// <summary>
        /// Returns DefCellVal for null or empty input, so a camera whose CurModel is "" shows "-"
        /// in the Model column.
        /// </summary>
        private static string getValue(string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                val = DefCellVal;
            }

            return val;
        }

        /// <summary>
        /// Written to the latest-firmware column when the firmware check reports state 0.
        /// </summary>
        private const string LstFirmwareAlready = "It is already the latest firmware";

        /// <summary>
        /// MaxTimeout is passed as the timeout to DeviceAssistant calls. The others are in seconds:
        /// the download may take at most 30 minutes overall, may go 180 seconds without a new
        /// progress value, and the stop and boot waits are each capped at 300 seconds.
        /// </summary>
        private const int MaxTimeout = 30000;
        private const int MaxDownloadSeconds = 30 * 60;
        private const int MaxProgressCheckSeconds = 180;
        private const int MaxWaitSeconds = 300;

        /// <summary>
        /// Created in the constructor and disposed and nulled in Dispose; the mouse handlers use ?.
        /// so they do nothing once it is gone.
        /// </summary>
        private ToolTip toolTip;

        public CameraUpgradeControl()
        {
            InitializeComponent();
            toolTip = new ToolTip();

            // Makes the check column draw its boxes disabled as soon as _process leaves
            // processInit.
            colCheck.ShouldDisable = () =>
            {
                return _process != processInit;
            };
            // Clicking a camera's status text re-runs both checks for that row through refreshRow.
            colCamera.StatusTextClick += ColCamera_StatusTextClick;

            // Only when VersionInfo.r_oem is 0 are an extra sentence and a link appended to the
            // intro text.
            if (VersionInfo.r_oem == 0)
            {
                textStart.AppendText("\nIf you wish to update the firmware version to the specified firmware, please use ");
                textStart.AppendLink("Smart Tool", "https://vendor.example/support/resources/software-and-platform#auxiliary-software");
            }

            // Called directly so the intro box is sized to its final text, including the appended
            // link, before it is first shown.
            panelStart_SizeChanged(null, null);
            buttonStart.Enable = true;

            // Built-in tooltips are off; the handler below shows the full text only when it is
            // clipped. For example, text measuring 250 pixels in a 200-pixel cell with 10 pixels
            // of horizontal padding gets a tooltip 15 pixels right of and below the cursor.
            dataCamera.ShowCellToolTips = false;
            dataCamera.CellMouseEnter += (s, e) =>
            {
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
                {
                    var cell = dataCamera[e.ColumnIndex, e.RowIndex];
                    string text = cell.Value?.ToString();
                    if (!string.IsNullOrEmpty(text))
                    {
                        var rect = dataCamera.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                        using (var g = dataCamera.CreateGraphics())
                        {
                            var style = cell.InheritedStyle;
                            var textSize = g.MeasureString(text, style.Font);
                            int avaWid = rect.Width - style.Padding.Horizontal;
                            if (textSize.Width > avaWid)
                            {
                                Point cursorPos = dataCamera.PointToClient(Cursor.Position);
                                toolTip?.Show(text, dataCamera, cursorPos.X + 15, cursorPos.Y + 15);
                            }
                        }
                    }
                }
            };
            // Any tooltip shown by CellMouseEnter is hidden when the pointer leaves the cell.
            dataCamera.CellMouseLeave += (s, e) => { toolTip?.Hide(dataCamera); };
        }

        /// <summary>
        /// If a session already exists (phase not processInit), this goes straight to the main
        /// panel and refreshes the rows, keeping the grid. Otherwise it shows the start panel.
        /// </summary>
        public void ShowStart()
        {
            if (_process != processInit)
            {
                buttonStart_MouseClick(null, null);
            }
            else
            {
                buttonBack_MouseClick(null, null);
            }
        }

        /// <summary>
        /// Disposes the control rather than hiding it, which also releases the tooltip through
        /// Dispose.
        /// </summary>
        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Sets the box's width to the panel width minus 6, and its height to the last character's
        /// position plus one line plus 6. With ScrollBars set to None this lets the text grow
        /// without scrolling, and the flow break keeps Start on its own line below.
        /// </summary>
        private void panelStart_SizeChanged(object sender, EventArgs e)
        {
            textStart.Width = panelStart.Width - 6;
            Point p = textStart.GetPositionFromCharIndex(textStart.TextLength);
            textStart.Height = p.Y + textStart.Font.Height + 6;
            panelStart.SetFlowBreak(textStart, true);
            panelStart.PerformLayout();
        }

        /// <summary>
        /// Switches to the main panel. Outside processInit it only refreshes rows, and that refresh
        /// does nothing while Refresh is disabled during an upgrade.
        /// </summary>
        private void buttonStart_MouseClick(object sender, MouseEventArgs e)
        {
            panelStart.Visible = false;
            panelMain.Visible = true;

            // second
            if (_process != processInit)
            {
                // refresh
                buttonRefresh_MouseClick(null, null);
                return;
            }

            // first
            dataCamera.Rows.Clear();
            // Counters are cleared before rows are built so showSelect starts from 0/0.
            _selectCnt = 0;
            _totalCnt = 0;
            _process = processInit;

            // The header stays disabled until some firmware check makes _totalCnt positive.
            colCheck.HeaderCheckBoxState = CheckBoxState.UncheckedDisabled;
            buttonBack.Visible = true;
            buttonBack.Enable = true;
            buttonRefresh.Visible = true;
            buttonRefresh.Enable = true;
            buttonUpgrade.Enable = false;
            buttonUpgrade.Text = "Upgrade";
            // With no instance or an empty camera set, showSelect still runs, so the label reads
            // 0/0 and Upgrade stays disabled.
            var allCams = DeviceAssistant.Instance?.AllMsCams;
            if (allCams == null || allCams.Count == 0)
            {
                showSelect();
                return;
            }

            // Adding one slot per camera inside the loop keeps slot i aligned with grid row i,
            // because the grid was just cleared and rows are added in the same order.
            _updateInfo = new List<int>(allCams.Count);
            _processInfo = new List<int>(allCams.Count);
            dataCamera.SuspendLayout();
            foreach (var camPair in allCams)
            {
                _updateInfo.Add(0);
                _processInfo.Add(0);
                var cam = camPair.Value;
                // The creation index is stored on the camera so later checks find its _updateInfo
                // slot even after sorting moves the row.
                int rawRowIdx = dataCamera.Rows.Add();
                cam.RawIdx = rawRowIdx;
                var row = dataCamera.Rows[rawRowIdx];
                // Tag holds the MsCam so refreshRow and startUpgrade can get the camera back from
                // a row.
                row.Tag = cam;
                // Every row starts disabled; only a firmware check with state above 0 enables its
                // box.
                row.Cells[colCheckIdx].Value = CheckBoxState.UncheckedDisabled;
                string status = "";
                // A camera not yet "online" shows "[connecting]" while its check runs.
                if (cam.Status != "online")
                {
                    status = "[connecting]";
                }

                // StatusCheck 0 marks a check in progress, and refreshRow skips such rows.
                // GetCamStatus later sets 1 for online and 2 otherwise.
                row.Cells[colCamIdx].Value = new StatusTextDisplayData(0, status, cam.Name);
                // A stored address that is not an absolute URI is shown as it is stored.
                row.Cells[colAddrIdx].Value = Uri.TryCreate(cam.Address, UriKind.Absolute, out Uri addr) ? $"{addr.Host}:{addr.Port}" : cam.Address;
                row.Cells[colModelIdx].Value = getValue(cam.CurModel);
                row.Cells[colCurFirmIdx].Value = getValue(cam.CurFirmware);
                row.Cells[colLstFirmIdx].Value = DefCellVal;
                // "-1" means no upgrade yet; upgradeProcess later writes "0", progress strings
                // from the camera, "fail" or "suc".
                row.Cells[colProcessIdx].Value = "-1";

                // Neither task is awaited, so the grid appears at once and fills in as results
                // arrive. Exceptions are caught and logged here because nothing else observes
                // these tasks.
                Task.Run(async () =>
                {
                    try
                    {
                        await GetCamNewFirmware(row, cam, rawRowIdx);
                    }
                    catch (Exception ex)
                    {
                        EnvironmentManager.Instance.Log(false, "buttonStart_MouseClick", $"GetCamNewFirmware failed for {cam.Name}: {ex.Message}");
                    }
                });

                Task.Run(async () =>
                {
                    try
                    {
                        await GetCamStatus(row, cam, rawRowIdx);
                    }
                    catch (Exception ex)
                    {
                        EnvironmentManager.Instance.Log(false, "buttonStart_MouseClick", $"GetCamStatus failed for {cam.Name}: {ex.Message}");
                        // The row no longer counts as being checked, so it can be refreshed.
                        Base.SafeInvoke(dataCamera, () => row.Cells[colCamIdx].Value = new StatusTextDisplayData(2, $"[{cam.Status}]", cam.Name));
                    }
                });
            }

            // Runs before any result arrives, so the label shows 0/N and the header stays disabled
            // at first.
            showSelect();
            dataCamera.ResumeLayout();
        }

        /// <summary>
        /// Does nothing while Back is disabled during an upgrade. Otherwise it only swaps panels
        /// and keeps the grid, so a later Start or ShowStart returns to the same rows.
        /// </summary>
        private void buttonBack_MouseClick(object sender, MouseEventArgs e)
        {
            if (!buttonBack.Enable)
            {
                return;
            }

            panelMain.Visible = false;
            panelStart.Visible = true;
        }

        /// <summary>
        /// Re-checks every row; rows whose check is still running are skipped inside refreshRow.
        /// </summary>
        private void buttonRefresh_MouseClick(object sender, MouseEventArgs e)
        {
            if (!buttonRefresh.Enable)
            {
                return;
            }

            for (int rowIdx = 0; rowIdx < dataCamera.RowCount; rowIdx++)
            {
                refreshRow(rowIdx);
            }
        }

        /// <summary>
        /// The button has two roles. In processInit it moves to processDoing, locks Back, Refresh
        /// and itself, and starts the upgrade tasks. Once the last task turns it into an enabled
        /// "Done" button, the next click resets to processInit and clears the grid, so the next
        /// Start rebuilds everything.
        /// </summary>
        private void buttonUpgrade_MouseClick(object sender, MouseEventArgs e)
        {
            if (!buttonUpgrade.Enable)
            {
                return;
            }

            // first
            if (_process == processInit)
            {
                _process = processDoing;

                buttonBack.Enable = false;
                buttonRefresh.Enable = false;
                buttonUpgrade.Enable = false;
                startUpgrade();
                return;

            }

            // second
            _process = processInit;
            dataCamera.Rows.Clear();
            buttonBack.Enable = true;
            buttonRefresh.Enable = true;
            // Back is re-enabled just above so this call is not stopped by its own Enable guard.
            buttonBack_MouseClick(null, null);
        }

        /// <summary>
        /// Only check-column clicks in processInit count. A header click checks every enabled row
        /// while fewer than all updatable rows are checked, and otherwise unchecks them. For
        /// example, 1 of 3 checked goes to 3 of 3, and 3 of 3 goes to 0. Disabled rows are never
        /// touched, and the header is ignored while no row is updatable.
        /// </summary>
        private void dataCamera_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex == colCheckIdx)
            {
                if (_process != processInit)
                {
                    return;
                }

                if (e.RowIndex == -1)
                {
                    // click on header
                    if (_totalCnt <= 0)
                    {
                        return;
                    }

                    var viewChecked = CheckBoxState.UncheckedNormal;
                    if (_selectCnt < _totalCnt)
                    {
                        viewChecked = CheckBoxState.CheckedNormal;
                    }

                    for (int i = 0; i < dataCamera.RowCount; i++)
                    {
                        object cellValue = dataCamera.Rows[i].Cells[colCheckIdx].Value;
                        if (!(cellValue is CheckBoxState))
                        {
                            continue;
                        }

                        var viewState = (CheckBoxState)cellValue;
                        if (viewState == CheckBoxState.UncheckedDisabled)
                        {
                            continue;
                        }
                        dataCamera.Rows[i].Cells[colCheckIdx].Value = viewChecked;
                    }
                }
                else
                {
                    // click on row
                    var viewChecked = CheckBoxState.UncheckedDisabled;
                    // A row click toggles CheckedNormal and UncheckedNormal, leaves
                    // UncheckedDisabled as it is, and turns any non-CheckBoxState value into
                    // UncheckedDisabled.
                    object cellValue = dataCamera.Rows[e.RowIndex].Cells[colCheckIdx].Value;
                    if (cellValue is CheckBoxState)
                    {
                        var viewState = (CheckBoxState)cellValue;
                        if (viewState == CheckBoxState.CheckedNormal)
                        {
                            viewChecked = CheckBoxState.UncheckedNormal;
                        }
                        else if (viewState == CheckBoxState.UncheckedDisabled)
                        {
                            viewChecked = CheckBoxState.UncheckedDisabled;
                        }
                        else
                        {
                            viewChecked = CheckBoxState.CheckedNormal;
                        }
                    }
                    dataCamera.Rows[e.RowIndex].Cells[colCheckIdx].Value = viewChecked;
                }
                // Counts, header and Upgrade button are recomputed after every change.
                showSelect();
            }
        }

        private void ColCamera_StatusTextClick(object sender, StatusTextClickEventArgs e)
        {
            refreshRow(e.RowIndex);
        }

        /// <summary>
        /// Camera cells hold StatusTextDisplayData and are ordered by its CompareTo; other columns
        /// use the default comparison. The casts rely on buttonStart setting that type in every
        /// camera cell.
        /// </summary>
        private void dataCamera_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            if (e.Column.Index == colCamIdx)
            {
                var val1 = (StatusTextDisplayData)e.CellValue1;
                var val2 = (StatusTextDisplayData)e.CellValue2;
                e.SortResult = val1.CompareTo(val2);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The label's denominator is the total row count, not the updatable count. The header is
        /// disabled with no updatable rows, unchecked with none selected, mixed with some (for
        /// example 2 of 5), and checked when the selection reaches _totalCnt. Upgrade is enabled
        /// only when at least one row is checked.
        /// </summary>
        private void showSelect()
        {
            // set selected
            int selectedCnt = 0;
            for (int i = 0; i < dataCamera.RowCount; i++)
            {
                object cellValue = dataCamera.Rows[i].Cells[colCheckIdx].Value;
                if (cellValue is CheckBoxState)
                {
                    var viewState = (CheckBoxState)cellValue;
                    if (viewState == CheckBoxState.CheckedNormal)
                    {
                        selectedCnt++;
                    }
                }
            }

            _selectCnt = selectedCnt;
            labelSelected.Text = $"Device Selected: {selectedCnt}/{dataCamera.RowCount}";

            // set check column header
            var stateChecked = CheckBoxState.UncheckedNormal;
            if (_totalCnt == 0)
            {
                stateChecked = CheckBoxState.UncheckedDisabled;
            }
            else if (_selectCnt == 0)
            {
                stateChecked = CheckBoxState.UncheckedNormal;
            }
            else if (_selectCnt < _totalCnt)
            {
                stateChecked = CheckBoxState.MixedNormal;
            }
            else
            {
                stateChecked = CheckBoxState.CheckedNormal;
            }
            colCheck.HeaderCheckBoxState = stateChecked;

            // set button state
            buttonUpgrade.Enable = _selectCnt > 0;
        }

        /// <summary>
        /// Rows whose check is still running (StatusCheck 0) are left alone. Otherwise the row is
        /// marked running and both checks are launched again. A prior text such as "[offline]"
        /// becomes "[connecting]", while an empty prior text stays empty.
        /// </summary>
        private void refreshRow(int rowIdx)
        {
            var row = dataCamera.Rows[rowIdx];
            var statusCell = row.Cells[colCamIdx].Value as StatusTextDisplayData;
            if (statusCell.StatusCheck == 0)
            {
                // ok
                return;
            }
            string status = "";
            if (!string.IsNullOrEmpty(statusCell.StatusText) && statusCell.StatusText != "online")
            {
                status = "[connecting]";
            }
            row.Cells[colCamIdx].Value = new StatusTextDisplayData(0, status, statusCell.MainText);
            var cam = (MsCam)row.Tag;
            // RawIdx comes from the camera, not the current row index, because sorting may have
            // moved the row.
            int rawRowIdx = cam.RawIdx;

            Task.Run(async () =>
            {
                try
                {
                    await GetCamNewFirmware(row, cam, rawRowIdx);
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log(false, "refreshRow", $"GetCamNewFirmware failed for {cam.Name}: {ex.Message}");
                }
            });

            Task.Run(async () =>
            {
                try
                {
                    await GetCamStatus(row, cam, rawRowIdx);
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log(false, "refreshRow", $"GetCamStatus failed for {cam.Name}: {ex.Message}");
                    // The row no longer counts as being checked, so it can be refreshed.
                    Base.SafeInvoke(dataCamera, () => row.Cells[colCamIdx].Value = new StatusTextDisplayData(2, $"[{cam.Status}]", cam.Name));
                }
            });
        }

        /// <summary>
        /// Invalidating the header and each check cell redraws them through ShouldDisable, which is
        /// now true, so they appear locked. Each CheckedNormal row then gets its own upgrade task.
        /// </summary>
        private void startUpgrade()
        {
            dataCamera.InvalidateCell(colCheckIdx, -1);
            for (int orgRowIdx = 0; orgRowIdx < dataCamera.RowCount; orgRowIdx++)
            {
                // copy value, it's important!
                int rawRowIdx = orgRowIdx;
                // The for-loop variable is shared by all iterations; without this per-iteration
                // copy every task would capture its final value, RowCount, and index past the end
                // of _processInfo.
                var row = dataCamera.Rows[rawRowIdx];
                var cam = (MsCam)row.Tag;
                dataCamera.InvalidateCell(colCheckIdx, rawRowIdx);
                // The cast relies on every check cell holding a CheckBoxState, as buttonStart
                // sets.
                if ((CheckBoxState)row.Cells[colCheckIdx].Value == CheckBoxState.CheckedNormal)
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            await upgradeCam(row, cam);
                        }
                        catch (Exception)
                        {
                            // Any exception is shown as "fail", and the row still counts as
                            // finished below.
                            upgradeProcess(row, "fail");
                        }

                        // Each task marks its slot done under the lock and counts finished slots;
                        // a task that sees the count reach _selectCnt switches the UI to the
                        // "Done" state. Because the boxes are locked during processDoing,
                        // _selectCnt no longer changes. For example, with 3 selected rows the
                        // third task to finish sees 3.
                        int doneCnt;
                        lock (_processInfoLock)
                        {
                            _processInfo[rawRowIdx] = processDone;
                            doneCnt = _processInfo.Count(x => x == processDone);
                        }

                        if (doneCnt >= _selectCnt)
                        {
                            Base.SafeInvoke(buttonUpgrade, () =>
                            {
                                buttonUpgrade.Text = "Done";
                                buttonBack.Visible = false;
                                buttonRefresh.Visible = false;
                                buttonUpgrade.Enable = true;
                            });
                        }
                    });
                }
            }
        }

        /// <summary>
        /// After CheckCamValid completes, cam.Status is read on the UI thread: "online" gives state
        /// 1 with no text and copies model and firmware unchanged (no dash for empty values),
        /// anything else gives state 2 with "[status]". An exception here is handled by the
        /// callers, which set state 2 so the row can be refreshed.
        /// </summary>
        private async Task GetCamStatus(DataGridViewRow row, MsCam cam, int rawRowIdx)
        {
            await DeviceAssistant.Instance?.CheckCamValid(cam, MaxTimeout);
            Base.SafeInvoke(dataCamera, () =>
            {
                string status = "";
                int state = 1;
                if (cam.Status != "online")
                {
                    state = 2;
                    status = $"[{cam.Status}]";
                }
                row.Cells[colCamIdx].Value = new StatusTextDisplayData(state, status, cam.Name);
                if (status == "")
                {
                    row.Cells[colModelIdx].Value = cam.CurModel;
                    row.Cells[colCurFirmIdx].Value = cam.CurFirmware;
                }
            });
        }

        /// <summary>
        /// The returned state is stored in the row's slot under the lock, and _totalCnt is
        /// recounted as the number of positive slots; states 1, 0, 2 and -1 give 2. The URL is kept
        /// on the camera for upgradeCam, and states below 0 leave the row's cells unchanged.
        /// </summary>
        private async Task GetCamNewFirmware(DataGridViewRow row, MsCam cam, int rawRowIdx)
        {
            var update = await DeviceAssistant.GetCamNewFirmware(cam, MaxTimeout);
            lock (_updateInfoLock)
            {
                if (rawRowIdx >= 0 && rawRowIdx < _updateInfo.Count)
                {
                    _updateInfo[rawRowIdx] = update.state;
                }

                _totalCnt = _updateInfo.Count(x => x > 0);
            }

            cam.UpgradeUrl = update.url;

            Base.SafeInvoke(dataCamera, () =>
            {
                if (update.state > 0)
                {
                    // update avaliable
                    object cellValue = row.Cells[colCheckIdx].Value;
                    if ((cellValue is CheckBoxState) &&
                        ((CheckBoxState)cellValue == CheckBoxState.UncheckedDisabled))
                    {
                        // Only a disabled box is enabled; a box the user already checked stays
                        // checked.
                        row.Cells[colCheckIdx].Value = CheckBoxState.UncheckedNormal;
                    }

                    row.Cells[colLstFirmIdx].Value = update.firmware;
                    // During an upgrade a late offer leaves Upgrade off: its click would clear the
                    // grid under the running tasks.
                    if (_process == processInit)
                    {
                        showSelect();
                    }
                }
                else if (update.state == 0)
                {
                    // In processInit a checked row that turns out to be current is unchecked and
                    // disabled. After an upgrade this branch runs in processDoing and leaves the
                    // box alone.
                    row.Cells[colLstFirmIdx].Value = update.state == 0 ? LstFirmwareAlready : DefCellVal;
                    if (_process == processInit)
                    {
                        object cellValue = row.Cells[colCheckIdx].Value;
                        if ((cellValue is CheckBoxState) &&
                            (CheckBoxState)cellValue == CheckBoxState.CheckedNormal)
                        {
                            row.Cells[colCheckIdx].Value = CheckBoxState.UncheckedDisabled;
                            showSelect();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Fails at once without a stored URL. Otherwise it sends updateonline with the URL
        /// appended and needs a reply starting with "OK ". It then polls updateprogress every
        /// second until a value starts with "100". Empty or repeated replies are skipped, and the
        /// 180-second limit is measured from the last change, so "40" seen at 100 s and still
        /// unchanged at 281 s fails. After that it waits for reloadflag to return empty, then
        /// non-empty again, and finally re-runs both checks so the row shows the new firmware. The
        /// result is not read by startUpgrade.
        /// </summary>
        private async Task<bool> upgradeCam(DataGridViewRow row, MsCam cam)
        {
            string upgradeVal = "-1";
            string url = cam.UpgradeUrl;
            int rawRowIdx = cam.RawIdx;
            if (string.IsNullOrEmpty(url))
            {
                upgradeProcess(row, "fail");
                return false;
            }
            upgradeProcess(row, "0");
            string subUrl = "/vb.htm?&updateonline=" + url;

            upgradeVal = await DeviceAssistant.CallVB(cam, subUrl, "UW ", true, MaxTimeout);
            if (!upgradeVal.StartsWith("OK "))
            {
                upgradeProcess(row, "fail");
                return false;
            }
            EnvironmentManager.Instance.Log(false, "upgradeCam", $"{cam.Name} {url}");

            // download
            string lstProcess = "";
            var lstTs = DateTime.Now;
            var startTime = DateTime.Now;
            while (true)
            {
                await Task.Delay(1000);
                var curTime = DateTime.Now;
                if (startTime.AddSeconds(MaxDownloadSeconds) < curTime)
                {
                    EnvironmentManager.Instance.Log(false, "upgradeCam", $"{cam.Name} download timeout");
                    upgradeProcess(row, "fail");
                    return false;
                }
                string process = await DeviceAssistant.CallVB(cam, "/vb.htm?&updateprogress", "updateprogress=", false, 5000);
                curTime = DateTime.Now;
                if (lstTs.AddSeconds(MaxProgressCheckSeconds) < curTime)
                {
                    EnvironmentManager.Instance.Log(false, "upgradeCam", $"{cam.Name} download invalid");
                    upgradeProcess(row, "fail");
                    return false;
                }
                if (process == "")
                {
                    continue;
                }

                if (lstProcess == process)
                {
                    continue;
                }

                lstProcess = process;
                lstTs = curTime;
                upgradeProcess(row, process);
                if (process.StartsWith("100"))
                {
                    break;
                }
            }

            EnvironmentManager.Instance.Log(false, "upgradeCam", $"{cam.Name} download");
            startTime = DateTime.Now;
            while (true)
            {
                await Task.Delay(1000);
                if (startTime.AddSeconds(MaxWaitSeconds) < DateTime.Now)
                {
                    EnvironmentManager.Instance.Log(false, "upgradeCam", $"{cam.Name} stop timeout");
                    upgradeProcess(row, "fail");
                    return false;
                }

                upgradeVal = await DeviceAssistant.CallVB(cam, "/vb.htm?&reloadflag", "", false, MaxTimeout);
                if (upgradeVal == "")
                {
                    break;
                }
            }
            EnvironmentManager.Instance.Log(false, "upgradeCam", $"{cam.Name} stop");
            startTime = DateTime.Now;
            while (true)
            {
                await Task.Delay(1000);
                if (startTime.AddSeconds(MaxWaitSeconds) < DateTime.Now)
                {
                    EnvironmentManager.Instance.Log(false, "upgradeCam", $"{cam.Name} boot timeout");
                    upgradeProcess(row, "fail");
                    return false;
                }

                upgradeVal = await DeviceAssistant.CallVB(cam, "/vb.htm?&reloadflag", "", false, MaxTimeout);

                if (upgradeVal != "")
                {
                    break;
                }
            }

            EnvironmentManager.Instance.Log(false, "upgradeCam", $"{cam.Name} suc");
            upgradeProcess(row, "suc");

            // update cam info
            await GetCamStatus(row, cam, rawRowIdx);
            await GetCamNewFirmware(row, cam, rawRowIdx);
            return true;
        }

        /// <summary>
        /// Marshals the write through Base.SafeInvoke because it is called from upgrade tasks on
        /// thread-pool threads.
        /// </summary>
        private void upgradeProcess(DataGridViewRow row, string process)
        {
            Base.SafeInvoke(dataCamera, () =>
            {
                row.Cells[colProcessIdx].Value = process;
            });
        }

        /// <summary>
        /// Designer-created controls; the grid's columns are referenced by the col*Idx constants
        /// rather than by these fields.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private FlowLayoutPanel panelStart;
        private MsRtfTextBox textStart;
        private MsButtonMain buttonStart;
        private Panel panelMain;
        private Label labelSelected;
        private MsButtonSecond buttonBack;
        private MsButtonSecond buttonRefresh;
        private MsButtonMain buttonUpgrade;
        private DataGridView dataCamera;
        private DataGridViewCustomCheckBoxColumn colCheck;
        private DataGridViewStatusTextColumn colCamera;
        private DataGridViewTextBoxColumn colAddress;
        private DataGridViewTextBoxColumn colModel;
        private DataGridViewTextBoxColumn colCurFirmware;
        private DataGridViewTextBoxColumn colLastFirmware;
        private DataGridViewProgressColumn colProcess;

        /// <summary>
        /// Besides the designer container, this disposes the tooltip and nulls it so the grid's
        /// mouse handlers skip it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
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

        /// <summary>
        /// Designer layout: both panels fill the same area under the title label, and the handlers
        /// swap their Visible flags to move between start and main views.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            label1 = new Label();
            panelStart = new FlowLayoutPanel();
            textStart = new MsRtfTextBox();
            buttonStart = new MsButtonMain();
            panelMain = new Panel();
            dataCamera = new DataGridView();
            colCheck = new DataGridViewCustomCheckBoxColumn();
            colCamera = new DataGridViewStatusTextColumn();
            colAddress = new DataGridViewTextBoxColumn();
            colModel = new DataGridViewTextBoxColumn();
            colCurFirmware = new DataGridViewTextBoxColumn();
            colLastFirmware = new DataGridViewTextBoxColumn();
            colProcess = new DataGridViewProgressColumn();
            buttonBack = new MsButtonSecond();
            buttonRefresh = new MsButtonSecond();
            buttonUpgrade = new MsButtonMain();
            labelSelected = new Label();
            panelStart.SuspendLayout();
            panelMain.SuspendLayout();
            ((ISupportInitialize)dataCamera).BeginInit();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("等线", 10.5F, FontStyle.Bold, GraphicsUnit.Point, 134);
            label1.Location = new Point(23, 13);
            label1.Name = "label1";
            label1.Size = new Size(163, 19);
            label1.TabIndex = 1;
            label1.Text = "Upgrade Firmware";
            // 
            // panelStart
            // 
            panelStart.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panelStart.AutoScroll = true;
            panelStart.Controls.Add(textStart);
            panelStart.Controls.Add(buttonStart);
            panelStart.Location = new Point(50, 50);
            panelStart.Name = "panelStart";
            panelStart.Size = new Size(748, 546);
            panelStart.TabIndex = 2;
            panelStart.SizeChanged += panelStart_SizeChanged;
            // 
            // textStart
            // 
            textStart.BorderStyle = BorderStyle.None;
            textStart.Location = new Point(3, 3);
            textStart.Name = "textStart";
            textStart.ScrollBars = RichTextBoxScrollBars.None;
            textStart.Size = new Size(736, 54);
            textStart.TabIndex = 2;
            textStart.Text = "This process will guide you through the cloud update of your device.";
            // 
            // buttonStart
            // 
            buttonStart.BackColor = Color.FromArgb(60, 159, 230);
            buttonStart.BorderColor = Color.Black;
            buttonStart.BorderWidth = 0;
            buttonStart.Enable = true;
            buttonStart.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, 134);
            buttonStart.ForeColor = Color.White;
            buttonStart.Location = new Point(3, 60);
            buttonStart.Name = "buttonStart";
            buttonStart.Size = new Size(112, 32);
            buttonStart.TabIndex = 3;
            buttonStart.Text = "Start";
            buttonStart.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            buttonStart.MouseClick += buttonStart_MouseClick;
            // 
            // panelMain
            // 
            panelMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panelMain.Controls.Add(dataCamera);
            panelMain.Controls.Add(buttonBack);
            panelMain.Controls.Add(buttonRefresh);
            panelMain.Controls.Add(buttonUpgrade);
            panelMain.Controls.Add(labelSelected);
            panelMain.Location = new Point(0, 44);
            panelMain.Name = "panelMain";
            panelMain.Size = new Size(800, 556);
            panelMain.TabIndex = 3;
            // 
            // dataCamera
            // 
            dataCamera.AllowUserToAddRows = false;
            dataCamera.AllowUserToDeleteRows = false;
            dataCamera.AllowUserToResizeColumns = false;
            dataCamera.AllowUserToResizeRows = false;
            dataCamera.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataCamera.BackgroundColor = Color.White;
            dataCamera.BorderStyle = BorderStyle.None;
            dataCamera.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = Color.FromArgb(200, 207, 213);
            dataGridViewCellStyle2.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, 134);
            dataGridViewCellStyle2.ForeColor = Color.Black;
            dataGridViewCellStyle2.SelectionBackColor = Color.FromArgb(200, 207, 213);
            dataGridViewCellStyle2.SelectionForeColor = Color.Black;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            dataCamera.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            dataCamera.ColumnHeadersHeight = 36;
            dataCamera.Columns.AddRange(new DataGridViewColumn[] { colCheck, colCamera, colAddress, colModel, colCurFirmware, colLastFirmware, colProcess });
            dataCamera.EnableHeadersVisualStyles = false;
            dataCamera.GridColor = Color.FromArgb(230, 233, 236);
            dataCamera.Location = new Point(27, 9);
            dataCamera.Name = "dataCamera";
            dataCamera.ReadOnly = true;
            dataCamera.RowHeadersVisible = false;
            dataCamera.RowHeadersWidth = 51;
            dataCamera.RowTemplate.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataCamera.RowTemplate.DefaultCellStyle.BackColor = Color.White;
            dataCamera.RowTemplate.DefaultCellStyle.Font = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            dataCamera.RowTemplate.DefaultCellStyle.ForeColor = Color.Black;
            dataCamera.RowTemplate.DefaultCellStyle.SelectionBackColor = Color.White;
            dataCamera.RowTemplate.DefaultCellStyle.SelectionForeColor = Color.Black;
            dataCamera.RowTemplate.Height = 36;
            dataCamera.Size = new Size(745, 499);
            dataCamera.TabIndex = 8;
            dataCamera.CellMouseClick += dataCamera_CellMouseClick;
            dataCamera.SortCompare += dataCamera_SortCompare;
            // 
            // colCheck
            // 
            colCheck.HeaderText = "";
            colCheck.MinimumWidth = 48;
            colCheck.Name = "colCheck";
            colCheck.ReadOnly = true;
            colCheck.Width = 48;
            // 
            // colCamera
            // 
            colCamera.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colCamera.HeaderText = "Camera";
            colCamera.MinimumWidth = 200;
            colCamera.Name = "colCamera";
            colCamera.ReadOnly = true;
            colCamera.Resizable = DataGridViewTriState.True;
            colCamera.SortMode = DataGridViewColumnSortMode.Automatic;
            // 
            // colAddress
            // 
            colAddress.HeaderText = "Address";
            colAddress.MinimumWidth = 6;
            colAddress.Name = "colAddress";
            colAddress.ReadOnly = true;
            colAddress.Width = 200;
            // 
            // colModel
            // 
            colModel.HeaderText = "Model";
            colModel.MinimumWidth = 6;
            colModel.Name = "colModel";
            colModel.ReadOnly = true;
            colModel.Width = 200;
            // 
            // colCurFirmware
            // 
            colCurFirmware.HeaderText = "Current Firemeware";
            colCurFirmware.MinimumWidth = 6;
            colCurFirmware.Name = "colCurFirmware";
            colCurFirmware.ReadOnly = true;
            colCurFirmware.Width = 200;
            // 
            // colLastFirmware
            // 
            colLastFirmware.HeaderText = "Lastest Firmware";
            colLastFirmware.MinimumWidth = 6;
            colLastFirmware.Name = "colLastFirmware";
            colLastFirmware.ReadOnly = true;
            colLastFirmware.Width = 228;
            // 
            // colProcess
            // 
            colProcess.HeaderText = "Upgrade Progress";
            colProcess.MinimumWidth = 6;
            colProcess.Name = "colProcess";
            colProcess.ReadOnly = true;
            colProcess.Width = 200;
            colProcess.SortMode = DataGridViewColumnSortMode.Automatic;
            // 
            // buttonBack
            // 
            buttonBack.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonBack.BackColor = Color.White;
            buttonBack.BorderColor = Color.FromArgb(200, 207, 213);
            buttonBack.BorderWidth = 1;
            buttonBack.Enable = true;
            buttonBack.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, 134);
            buttonBack.ForeColor = Color.Black;
            buttonBack.Location = new Point(413, 511);
            buttonBack.Name = "buttonBack";
            buttonBack.Size = new Size(112, 32);
            buttonBack.TabIndex = 5;
            buttonBack.Text = "Back";
            buttonBack.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            buttonBack.MouseClick += buttonBack_MouseClick;
            // 
            // buttonRefresh
            // 
            buttonRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonRefresh.BackColor = Color.White;
            buttonRefresh.BorderColor = Color.FromArgb(200, 207, 213);
            buttonRefresh.BorderWidth = 1;
            buttonRefresh.Enable = true;
            buttonRefresh.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, 134);
            buttonRefresh.ForeColor = Color.Black;
            buttonRefresh.Location = new Point(531, 511);
            buttonRefresh.Name = "buttonRefresh";
            buttonRefresh.Size = new Size(112, 32);
            buttonRefresh.TabIndex = 7;
            buttonRefresh.Text = "Refresh";
            buttonRefresh.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            buttonRefresh.MouseClick += buttonRefresh_MouseClick;
            // 
            // buttonUpgrade
            // 
            buttonUpgrade.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonUpgrade.BackColor = Color.FromArgb(60, 159, 230);
            buttonUpgrade.BorderColor = Color.Black;
            buttonUpgrade.BorderWidth = 0;
            buttonUpgrade.Enable = true;
            buttonUpgrade.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, 134);
            buttonUpgrade.ForeColor = Color.White;
            buttonUpgrade.Location = new Point(649, 511);
            buttonUpgrade.Name = "buttonUpgrade";
            buttonUpgrade.Size = new Size(112, 32);
            buttonUpgrade.TabIndex = 6;
            buttonUpgrade.Text = "Upgrade";
            buttonUpgrade.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            buttonUpgrade.MouseClick += buttonUpgrade_MouseClick;
            // 
            // labelSelected
            // 
            labelSelected.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            labelSelected.AutoSize = true;
            labelSelected.Font = new Font("等线", 9F);
            labelSelected.Location = new Point(24, 520);
            labelSelected.Name = "labelSelected";
            labelSelected.Size = new Size(139, 15);
            labelSelected.TabIndex = 4;
            labelSelected.Text = "Device Selected: 0/0";
            // 
            // CameraUpgradeControl
            // 
            AutoScaleDimensions = new SizeF(8F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            Controls.Add(panelMain);
            Controls.Add(label1);
            Controls.Add(panelStart);
            Name = "CameraUpgradeControl";
            Size = new Size(800, 600);
            panelStart.ResumeLayout(false);
            panelMain.ResumeLayout(false);
            panelMain.PerformLayout();
            ((ISupportInitialize)dataCamera).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }


    }
}
