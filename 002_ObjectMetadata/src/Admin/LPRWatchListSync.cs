/*
 * Pushes license-plate watch lists to LPR cameras from a WinForms admin panel. The user picks
 * lists and cameras through dialogs and chooses black or white plate type. The sync button checks
 * both picks, builds one upload text from the lists, locks the inputs and starts one thread-pool
 * task per camera. Each task waits for a free slot, then clears the camera's list, uploads the new
 * one and polls its import status, writing progress into that camera's grid row. The per-camera
 * states in _processInfo are shared under _processInfoLock, and a task that sees every camera done
 * re-enables the inputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using VideoOS.Platform;
using RalvaRio;
using ObjectMetadata.Common;
using ObjectMetadata.Background;

namespace ObjectMetadata.Admin
{
    public class LPRWatchListSync : UserControl
    {
        ToolTip toolTip;

        /// <summary>
        /// These three values are used for the whole-run state in _process and for each camera's
        /// entry in _processInfo; Clear refuses to run while _process is processDoing.
        /// </summary>
        const int processInit = 0;
        const int processDoing = 1;
        const int processDone = 2;
        int _process = processInit;
        /// <summary>
        /// One entry per camera, indexed by the camera's grid row; this lines up because StartSync
        /// clears the rows before adding them, so row i holds the i-th selected camera.
        /// </summary>
        List<int> _processInfo;
        readonly object _processInfoLock = new object();

        /// <summary>
        /// Cell positions in dataCamera; they match the order colCamera, colAddress, colResult are
        /// added in InitializeComponent.
        /// </summary>
        const int colCamIdx = 0;
        const int colAddrIdx = 1;
        const int colResultIdx = 2;

        /// <summary>
        /// MaxSyncTime bounds the whole status-polling loop of one camera, MaxTimeout is passed to
        /// each CallVB request, and MaxSyncCnt caps how many cameras sync at the same time.
        /// </summary>
        const int MaxSyncTime = 300000; // milliseconds
        const int MaxTimeout = 30000; // milliseconds
        const int MaxSyncCnt = 5;

        /// <summary>
        /// Last picks from the dialogs, passed back in so a reopened dialog shows them; null or
        /// empty means nothing picked, which blocks a sync.
        /// </summary>
        List<Item> _listSelected = null;
        List<MsCam> _camsSelected = null;

        private System.ComponentModel.IContainer components = null;
        private Label labelTitle;
        private PictureBox pictureInfo;
        private Label labelList8;
        private Label labelList;
        private MsBorderedTextBox textList;
        private Button buttonList;
        private Label warnList;
        private Label labelPlateType8;
        private Label labelPlateType;
        private ComboBox comboPlateType;
        private Label labelDevice8;
        private Label labelDevice;
        private MsBorderedTextBox textDevice;
        private Button buttonDevice;
        private Label warnDevice;
        private MsButtonMain buttonSync;
        private DataGridView dataCamera;
        private DataGridViewTextBoxColumn colCamera;
        private DataGridViewTextBoxColumn colAddress;
        private DataGridViewTextBoxColumn colResult;

        /// <summary>
        /// Places the info icon just right of the title, starts with the first plate type (Black
        /// List) and keeps the grid hidden until a sync runs.
        /// </summary>
        public LPRWatchListSync()
        {
            InitializeComponent();

            toolTip = new System.Windows.Forms.ToolTip();

            pictureInfo.Left = labelTitle.Right + 1;
            pictureInfo.BackgroundImage = MsImage.Png24Info;
            pictureInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            if (toolTip != null)
            {
                toolTip.SetToolTip(pictureInfo, "This feature updates and synchronizes the license plate data " +
                    "of the selected devices with the data in the selected List. Please operate with caution.");
            }

            warnList.Visible = false;
            comboPlateType.SelectedIndex = 0;
            dataCamera.ColumnHeadersDefaultCellStyle.Font = MsFont.BlackFont;
            dataCamera.Visible = false;
        }

        /// <summary>
        /// Resets picks, borders and warnings and unlocks the inputs; it does nothing while a sync
        /// runs, so the inputs stay locked until the tasks finish.
        /// </summary>
        public void Clear()
        {
            if (_process == processDoing) return;

            textList.Text = "";
            textList.BorderColor = Color.Black;
            textDevice.Text = "";
            textDevice.BorderColor = Color.Black;
            warnList.Visible = false;
            warnDevice.Visible = false;
            dataCamera.Visible = false;

            _listSelected = null;
            _camsSelected = null;
            SetSync(true);
        }

        void buttonList_Click(object sender, EventArgs e)
        {
            if (!buttonList.Enabled) return;

            // On cancel SelectList returns the previous picks unchanged; the red border and
            // warning are cleared only when at least one list is picked.
            _listSelected = SelectList(FindForm(), _listSelected);
            textList.Text = GetListStr(_listSelected);
            if (_listSelected != null && _listSelected.Count > 0)
            {
                textList.BorderColor = Color.Black;
                warnList.Visible = false;
            }
        }

        void buttonDevice_Click(object sender, EventArgs e)
        {
            if (!buttonDevice.Enabled) return;

            // Only cameras whose MsType is "LPR" are offered; with no DeviceAssistant instance or
            // no cameras the dialog gets an empty dictionary.
            Dictionary<Guid, Item> items = new Dictionary<Guid, Item>();
            Dictionary<Guid, MsCam> cams = DeviceAssistant.Instance?.AllMsCams;
            if (cams != null)
            {
                foreach(var cam in cams)
                {
                    if (cam.Value.MsType != "LPR") continue;
                    items.Add(cam.Key, cam.Value);
                }
            }

            _camsSelected = Base.SelectDevice(FindForm(), _camsSelected, items, null);
            textDevice.Text = Base.GetDeviceStr(_camsSelected);
            if (_camsSelected != null && _camsSelected.Count > 0)
            {
                textDevice.BorderColor = Color.Black;
                warnDevice.Visible = false;
            }
        }

        void buttonSync_MouseClick(object sender, MouseEventArgs e)
        {
            // MsButtonMain uses its own Enable property, so the handler checks it itself while
            // SetSync(false) has it locked.
            if (!buttonSync.Enable) return;

            dataCamera.Visible = false;
            dataCamera.Rows.Clear();

            // Both checks run before returning, so a missing list and missing devices are flagged
            // red together.
            bool ret = true;
            if (_listSelected == null || _listSelected.Count == 0)
            {
                textList.BorderColor = Color.Red;
                warnList.Visible = true;
                ret = false;
            }
            if (_camsSelected == null || _camsSelected.Count == 0)
            {
                textDevice.BorderColor = Color.Red;
                warnDevice.Visible = true;
                ret = false;
            }
            if (!ret) return;
            // "White List" maps to "White" and the other item, "Black List", to "Black"; an empty
            // upload text stops here, before the inputs are locked.
            string postLpr = LPRWatchListControl.Instance.GetLprList(comboPlateType.Text == "White List" ? "White" : "Black", _listSelected);
            if (string.IsNullOrEmpty(postLpr)) return;

            SetSync(false);
            StartSync(postLpr);
        }

        /// <summary>
        /// Returns the previous picks on cancel, or on OK the picked items sorted by name.
        /// </summary>
        static List<Item> SelectList(Form formCur, List<Item> selected)
        {
            var dlgSelect = new SelectItem();
            var lists = LPRWatchListControl.Instance.GetWatchList();
            dlgSelect.Init("Select Lists", lists, null, selected);
            if (dlgSelect.ShowDialog(formCur) != DialogResult.OK) return selected;

            return dlgSelect.ItemPicker.ItemsSelected.OrderBy(i => i.Name).ToList();
        }

        /// <summary>
        /// Lists named A and B give " 2 items selected (A, B) "; null or empty gives "".
        /// </summary>
        static string GetListStr(List<Item> lists)
        {
            if (lists == null || lists.Count == 0) return "";
            StringBuilder sb = new StringBuilder();
            if (lists.Count == 1)
            {
                sb.AppendFormat(" 1 item selected (");
            }
            else
            {
                sb.AppendFormat(" {0} items selected (", lists.Count);
            }

            int cnt = 0;
            foreach (var item in lists)
            {
                cnt++;
                if (cnt > 1)
                {
                    sb.Append(", ");
                }
                sb.Append(item.Name);
            }
            sb.Append(") ");
            return sb.ToString();
        }

        /// <summary>
        /// Greys the read-only text boxes and toggles every input: false while a sync runs, true on
        /// Clear and when the run ends.
        /// </summary>
        void SetSync(bool enable)
        {
            var color = enable ? SystemColors.Window : SystemColors.Control;
            textList.BackColor = color;
            textDevice.BackColor = color;
            buttonList.Enabled = enable;
            comboPlateType.Enabled = enable;
            buttonDevice.Enabled = enable;
            buttonSync.Enable = enable;
        }

        /// <summary>
        /// Adds one grid row per camera and starts a task for each, then returns at once with the
        /// grid shown while the tasks run.
        /// </summary>
        void StartSync(string postLpr)
        {
            _process = processDoing;
            dataCamera.SuspendLayout();
            dataCamera.Rows.Clear();
            // One entry per selected camera, all starting as processInit and all made before the
            // first task starts, since each task counts the whole list; the tasks change the
            // entries under _processInfoLock.
            _processInfo = _camsSelected.Select(c => processInit).ToList();
            foreach (var cam in _camsSelected)
            {
                int rawRowIdx = dataCamera.Rows.Add();
                cam.RawIdx = rawRowIdx;
                var row = dataCamera.Rows[rawRowIdx];
                row.Tag = cam;
                row.Cells[colCamIdx].Value = cam.Name;
                var uri = new Uri(cam.Address);
                // Shows only host and port; for a camera at host cam1 on port 8080 the cell reads
                // cam1:8080, and with no port in the address Uri gives the scheme's default.
                row.Cells[colAddrIdx].Value = $"{uri.Host}:{uri.Port}";
                row.Cells[colResultIdx].Value = "Waiting for synchronization...";
                // Each camera runs on the thread pool; the grid is touched only through
                // setResult and SafeInvoke.
                Task.Run(async () => {
                    // A task claims a slot only when fewer than five entries are processDoing,
                    // otherwise it retries once a second; with eight cameras the first five to
                    // take the lock start and the other three wait until an entry turns
                    // processDone.
                    bool goOn = false;
                    lock (_processInfoLock)
                    {
                        if (_processInfo.Count(x => x == processDoing) < MaxSyncCnt)
                        {
                            _processInfo[rawRowIdx] = processDoing;
                            goOn = true;
                        }
                    }
                    while (!goOn)
                    {
                        await Task.Delay(1000);
                        lock (_processInfoLock)
                        {
                            if (_processInfo.Count(x => x == processDoing) < MaxSyncCnt)
                            {
                                _processInfo[rawRowIdx] = processDoing;
                                goOn = true;
                            }
                        }
                    }

                    // Exceptions from syncCam are logged and shown as a failure, so the entry
                    // still reaches processDone and the run can end.
                    try
                    {
                        await syncCam(row, cam, postLpr);
                    }
                    catch (Exception e)
                    {
                        EnvironmentManager.Instance.Log(nameof(LPRWatchListSync), false, "StartSync", $"UpgradeCam failed for {cam.Name}: {e.Message}");
                        setResult(row, "Synchronize failed");
                    }

                    // Marks this camera done and, once every entry is done, marks the whole run
                    // done; a task that then sees processDone unlocks the inputs on buttonSync's
                    // thread.
                    lock (_processInfoLock)
                    {
                        _processInfo[rawRowIdx] = processDone;
                        if (_processInfo.Count(x => x == processDone) >= _processInfo.Count)
                        {
                            _process = processDone;
                        }
                    }

                    if (_process == processDone)
                    {
                        Base.SafeInvoke(buttonSync, new Action(() => { SetSync(true); }));
                    }
                });
            }
            dataCamera.Visible = true;
            dataCamera.ResumeLayout();
        }

        /// <summary>
        /// Deletes the camera's list, uploads the text as the multipart file lprlist.txt, then
        /// polls the import status once a second; it returns true only when every entry imported,
        /// and each failure path writes its own result text first.
        /// </summary>
        async Task<bool> syncCam(DataGridViewRow row, MsCam cam, string postLpr)
        {
            setResult(row, "Synchronize in progressing...");

            string resp;

            // A reply not starting with "OK " means the list could not be cleared, and nothing is
            // uploaded.
            resp = await DeviceAssistant.CallVB(cam, $"/vb.htm?lprdellist=0;;", "", true, MaxTimeout);
            if (!resp.StartsWith("OK "))
            {
                setResult(row, "Communication failed");
                return false;
            }

            var request = new RalvaRio.Common.WebCall
            {
                Url = "/dataloader.cgi?up=lprlist",
                Method = "POST",
                Address = cam.Address,
                Username = cam.UserName,
                Password = cam.Password,
                Timeout = 60000,
                FileFieldName = "file",
                FileName = "lprlist.txt",
                FileContent = Encoding.UTF8.GetBytes(postLpr),
            };
            var retCall = await RalvaRio.Common.ExecWebCall(request);
            if (!retCall.StartsWith("OK"))
            {
                setResult(row, "Synchronize failed");
                return false;
            }

            var startTime = DateTime.Now;
            string[] fields;
            do
            {
                await Task.Delay(1000);
                // The time check comes after each delay and before each status request, so polling
                // gives up after MaxSyncTime.
                if (startTime.AddMilliseconds(MaxSyncTime) < DateTime.Now)
                {
                    setResult(row, "Synchronize timeout");
                    return false;
                }

                resp = await DeviceAssistant.CallVB(cam, $"/vb.htm?uploadlprliststatus", "", true, MaxTimeout);
                if (!resp.StartsWith("OK "))
                {
                    setResult(row, "Synchronize failed");
                    return false;
                }

                // The reply is split on '=', ';', CR and LF; fields[1] equal to "2" keeps the loop
                // polling, fields[2] and fields[3] hold the counts read below, and fewer than five
                // fields is a failure.
                fields = resp.Split(new char[] { '=', ';', '\r', '\n' });
                if (fields.Length <= 4)
                {
                    setResult(row, "Synchronize failed");
                    return false;
                }
            } while (fields[1] == "2");

            // Counts that fail to parse become 0 and fail; a total of 100 with 97 imported shows
            // "97 succeed, 3 failed" and returns false, while 100 and 100 succeeds.
            int cnt; int.TryParse(fields[2], out cnt);
            int cntImport; int.TryParse(fields[3], out cntImport);
            if (cnt <= 0 || cntImport <= 0 || cnt < cntImport)
            {
                setResult(row, "Synchronize failed");
                return false;
            }
            int cntFail = cnt - cntImport;
            if (cntFail > 0)
            {
                setResult(row, $"Import completed. {cntImport} succeed, {cntFail} failed");
                return false;
            }

            setResult(row, "Synchronize succeed");
            return true;

        }

        /// <summary>
        /// Callers run on thread-pool tasks, so the cell write is handed to dataCamera's thread
        /// through Base.SafeInvoke.
        /// </summary>
        void setResult(DataGridViewRow row, string result)
        {
            Base.SafeInvoke(dataCamera, new Action(() =>
            {
                row.Cells[colResultIdx].Value = result;
            }));
        }

        /// <summary>
        /// Also disposes the tool tip made in the constructor, which is not held in components.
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

        /// <summary>
        /// Builds and places every control and wires buttonList and buttonDevice Click and
        /// buttonSync MouseClick; the plate combo lists "Black List" before "White List", which the
        /// constructor's SelectedIndex 0 relies on.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            labelTitle = new Label();
            pictureInfo = new PictureBox();
            labelList8 = new Label();
            labelList = new Label();
            textList = new MsBorderedTextBox();
            buttonList = new Button();
            warnList = new Label();
            labelPlateType8 = new Label();
            labelPlateType = new Label();
            comboPlateType = new ComboBox();
            labelDevice8 = new Label();
            labelDevice = new Label();
            textDevice = new MsBorderedTextBox();
            buttonDevice = new Button();
            warnDevice = new Label();
            buttonSync = new MsButtonMain();
            dataCamera = new DataGridView();
            colCamera = new DataGridViewTextBoxColumn();
            colAddress = new DataGridViewTextBoxColumn();
            colResult = new DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)pictureInfo).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dataCamera).BeginInit();
            SuspendLayout();
            // 
            // labelTitle
            // 
            labelTitle.AutoSize = true;
            labelTitle.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, 134);
            labelTitle.Location = new Point(34, 29);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new Size(217, 15);
            labelTitle.TabIndex = 1;
            labelTitle.Text = "Replace Camera's License Plate";
            // 
            // pictureInfo
            // 
            pictureInfo.Location = new Point(253, 25);
            pictureInfo.Name = "pictureInfo";
            pictureInfo.Size = new Size(24, 24);
            pictureInfo.TabIndex = 2;
            pictureInfo.TabStop = false;
            // 
            // labelList8
            // 
            labelList8.AutoSize = true;
            labelList8.ForeColor = Color.Red;
            labelList8.Location = new Point(106, 75);
            labelList8.Name = "labelList8";
            labelList8.Size = new Size(13, 15);
            labelList8.TabIndex = 36;
            labelList8.Text = "*";
            // 
            // labelList
            // 
            labelList.AutoSize = true;
            labelList.Location = new Point(116, 75);
            labelList.Name = "labelList";
            labelList.Size = new Size(28, 15);
            labelList.TabIndex = 3;
            labelList.Text = "List";
            // 
            // textList
            // 
            textList.BackColor = SystemColors.Window;
            textList.BorderColor = Color.Black;
            textList.BorderStyle = BorderStyle.FixedSingle;
            textList.BorderWidth = 1;
            textList.Location = new Point(181, 73);
            textList.Name = "textList";
            textList.ReadOnly = true;
            textList.Size = new Size(432, 23);
            textList.TabIndex = 4;
            // 
            // buttonList
            // 
            buttonList.Location = new Point(619, 73);
            buttonList.Name = "buttonList";
            buttonList.Size = new Size(117, 23);
            buttonList.TabIndex = 5;
            buttonList.Text = "Select ...";
            buttonList.UseVisualStyleBackColor = true;
            buttonList.Click += new EventHandler(buttonList_Click);
            // 
            // warnList
            // 
            warnList.AutoSize = true;
            warnList.ForeColor = Color.Red;
            warnList.Location = new Point(179, 99);
            warnList.Name = "warnList";
            warnList.Size = new Size(180, 15);
            warnList.TabIndex = 6;
            warnList.Text = "Please select watch list first";
            // 
            // labelPlateType8
            // 
            labelPlateType8.AutoSize = true;
            labelPlateType8.ForeColor = Color.Red;
            labelPlateType8.Location = new Point(59, 124);
            labelPlateType8.Name = "labelPlateType8";
            labelPlateType8.Size = new Size(13, 15);
            labelPlateType8.TabIndex = 37;
            labelPlateType8.Text = "*";
            // 
            // labelPlateType
            // 
            labelPlateType.AutoSize = true;
            labelPlateType.Location = new Point(69, 125);
            labelPlateType.Name = "labelPlateType";
            labelPlateType.Size = new Size(75, 15);
            labelPlateType.TabIndex = 7;
            labelPlateType.Text = "Plate Type";
            // 
            // comboPlateType
            // 
            comboPlateType.DropDownStyle = ComboBoxStyle.DropDownList;
            comboPlateType.FormattingEnabled = true;
            comboPlateType.Items.AddRange(new object[] { "Black List", "White List" });
            comboPlateType.Location = new Point(181, 123);
            comboPlateType.Name = "comboPlateType";
            comboPlateType.Size = new Size(432, 23);
            comboPlateType.TabIndex = 8;
            // 
            // labelDevice8
            // 
            labelDevice8.AutoSize = true;
            labelDevice8.ForeColor = Color.Red;
            labelDevice8.Location = new Point(81, 175);
            labelDevice8.Name = "labelDevice8";
            labelDevice8.Size = new Size(13, 15);
            labelDevice8.TabIndex = 34;
            labelDevice8.Text = "*";
            // 
            // labelDevice
            // 
            labelDevice.AutoSize = true;
            labelDevice.Location = new Point(92, 175);
            labelDevice.Name = "labelDevice";
            labelDevice.Size = new Size(52, 15);
            labelDevice.TabIndex = 31;
            labelDevice.Text = "Source";
            // 
            // textDevice
            // 
            textDevice.BackColor = SystemColors.Window;
            textDevice.BorderColor = Color.Black;
            textDevice.BorderStyle = BorderStyle.FixedSingle;
            textDevice.BorderWidth = 1;
            textDevice.Location = new Point(182, 173);
            textDevice.Name = "textDevice";
            textDevice.ReadOnly = true;
            textDevice.Size = new Size(432, 23);
            textDevice.TabIndex = 32;
            // 
            // buttonDevice
            // 
            buttonDevice.Location = new Point(620, 173);
            buttonDevice.Name = "buttonDevice";
            buttonDevice.Size = new Size(117, 23);
            buttonDevice.TabIndex = 33;
            buttonDevice.Text = "Select ...";
            buttonDevice.UseVisualStyleBackColor = true;
            buttonDevice.Click += new EventHandler(buttonDevice_Click);
            // 
            // warnDevice
            // 
            warnDevice.AutoSize = true;
            warnDevice.ForeColor = Color.Red;
            warnDevice.Location = new Point(179, 199);
            warnDevice.Name = "warnDevice";
            warnDevice.Size = new Size(209, 15);
            warnDevice.TabIndex = 35;
            warnDevice.Text = "Please select source device first";
            // 
            // buttonSync
            // 
            buttonSync.BackColor = Color.FromArgb(60, 159, 230);
            buttonSync.BorderColor = Color.Black;
            buttonSync.BorderWidth = 0;
            buttonSync.Enable = true;
            buttonSync.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, 134);
            buttonSync.ForeColor = Color.White;
            buttonSync.Location = new Point(178, 233);
            buttonSync.Name = "buttonSync";
            buttonSync.Size = new Size(153, 32);
            buttonSync.TabIndex = 12;
            buttonSync.Text = "Synchronize Now";
            buttonSync.TextAlign = ContentAlignment.MiddleCenter;
            buttonSync.MouseClick += new MouseEventHandler(buttonSync_MouseClick);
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
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerStyle.BackColor = Color.FromArgb(200, 207, 213);
            headerStyle.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, 134);
            headerStyle.ForeColor = Color.Black;
            headerStyle.SelectionBackColor = Color.FromArgb(200, 207, 213);
            headerStyle.SelectionForeColor = Color.Black;
            headerStyle.WrapMode = DataGridViewTriState.True;
            dataCamera.ColumnHeadersDefaultCellStyle = headerStyle;
            dataCamera.ColumnHeadersHeight = 36;
            dataCamera.Columns.AddRange(new DataGridViewColumn[] { colCamera, colAddress, colResult });
            dataCamera.EnableHeadersVisualStyles = false;
            dataCamera.GridColor = Color.FromArgb(230, 233, 236);
            dataCamera.Location = new Point(181, 288);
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
            dataCamera.Size = new Size(690, 455);
            dataCamera.TabIndex = 9;
            // 
            // colCamera
            // 
            colCamera.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colCamera.HeaderText = "Camera";
            colCamera.MinimumWidth = 200;
            colCamera.Name = "colCamera";
            colCamera.ReadOnly = true;
            colCamera.Resizable = DataGridViewTriState.True;
            // 
            // colAddress
            // 
            colAddress.HeaderText = "Address";
            colAddress.MinimumWidth = 6;
            colAddress.Name = "colAddress";
            colAddress.ReadOnly = true;
            colAddress.Width = 200;
            // 
            // colResult
            // 
            colResult.HeaderText = "Result";
            colResult.MinimumWidth = 6;
            colResult.Name = "colResult";
            colResult.ReadOnly = true;
            colResult.Width = 400;
            // 
            // LPRWatchListSync
            // 
            AutoScaleDimensions = new SizeF(8F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Controls.Add(labelList8);
            Controls.Add(labelPlateType8);
            Controls.Add(labelDevice8);
            Controls.Add(labelTitle);
            Controls.Add(pictureInfo);
            Controls.Add(labelList);
            Controls.Add(textList);
            Controls.Add(buttonList);
            Controls.Add(warnList);
            Controls.Add(labelDevice);
            Controls.Add(textDevice);
            Controls.Add(buttonDevice);
            Controls.Add(warnDevice);
            Controls.Add(labelPlateType);
            Controls.Add(comboPlateType);
            Controls.Add(buttonSync);
            Controls.Add(dataCamera);
            Font = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            MinimumSize = new Size(900, 800);
            Name = "LPRWatchListSync";
            Size = new Size(900, 800);
            ((System.ComponentModel.ISupportInitialize)pictureInfo).EndInit();
            ((System.ComponentModel.ISupportInitialize)dataCamera).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
