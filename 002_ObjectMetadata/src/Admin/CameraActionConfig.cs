/*
 * A Windows Forms control for editing one HTTP action (name, description, GET or POST method, URL
 * and body) and testing it against chosen cameras before saving it. Clear prepares a new item with
 * a fresh identity, and SetItem loads a stored one, locking some fields when it is builtin. Every
 * edit goes through valueChanged, which drops the earlier test result whenever method, URL or body
 * change. A test calls Base.ExecAction once per camera in parallel and counts as passed only if at
 * least one camera succeeded. ValueSave accepts the form only after valueCheck passes and a test
 * has passed; it then rebuilds the item with valueRead, saves it and reports it to
 * CameraActionControl.Instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using static RalvaRio.Common;
using ObjectMetadata.Background;
using ObjectMetadata.Common;
using VideoOS.Platform;

namespace ObjectMetadata.Admin
{
    /// <summary>
    /// Clear or SetItem must run before validation or testing, because valueCheck reads
    /// _fqidAction.ObjectId and the constructor leaves _fqidAction null.
    /// </summary>
    public class CameraActionConfig : UserControl
    {
        /// <summary>
        /// Passed to NewActionItem so the owning list can tell a first save from an update. While
        /// false, edits that need no retest enable Save again.
        /// </summary>
        private bool _isNew = true;
        /// <summary>
        /// The gate ValueSave checks. Only a passing test sets it true, or SetItem for an already
        /// stored item. Any edit to method, URL or body sets it false.
        /// </summary>
        private bool _isTestSuc = false;
        private bool _isChange = false;       // Identifies whether parameters has been changed
        /// <summary>
        /// Null or empty means no test device, and the test refuses to run.
        /// </summary>
        private List<MsCam> _camsSelected = null;
        private MsActionItem _itemAction;
        /// <summary>
        /// Identity of the edited item. ContainAction uses its ObjectId to leave the item itself
        /// out of the duplicate-name check.
        /// </summary>
        private FQID _fqidAction = null;
        /// <summary>
        /// The fields from here to _expected2 have no input on the form. SetItem copies them from
        /// the loaded item and valueRead writes them back, so saving keeps them unchanged.
        /// </summary>
        private string _builtin = "UserDefine";
        private string _checkCond = "";
        private string _menuDir = "";
        private string _menuName = "";
        private string _isRule = "True";
        /// <summary>
        /// Sortable UTC format "s", e.g. yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        private string _tsItem = DateTime.UtcNow.ToString("s");
        private string _expected = "";
        private string _checkCond2 = "";
        private string _method2 = "";
        private string _url2 = "";
        private string _body2 = "";
        private string _expected2 = "";

        private System.ComponentModel.IContainer components = null;
        private Label labelTitle;
        private Label labelName8;
        private Label labelName;
        private MsBorderedTextBox textName;
        private Label warnName;
        private Label labelDescript;
        private MsBorderedTextBox textDescript;
        private Label labelMethod;
        private ComboBox comboMethod;
        private Label labelUrl;
        private Label labelUrl8;
        private MsBorderedTextBox textUrl;
        private Label warnUrl;
        private Label labelBody;
        private Label labelBody8;
        private MsBorderedRichTextBox textBody;
        private Label warnBody;
        private Label labelTitle2;
        private Label labelDevice;
        private MsBorderedTextBox textDevice;
        private Button buttonDevice;
        private MsButtonMain buttonSave;
        private MsButtonSecond buttonTest;
        private MsButtonSecond buttonPreset;

        public bool IsChange { get { return _isChange; } }

        public CameraActionConfig()
        {
            InitializeComponent();

        }

        public void Clear()
        {
            CameraActionControl.Instance?.ShowActionInfo(true);

            textName.Text = "";
            textName.ReadOnly = false;
            textName.BorderColor = Color.Black;

            textDescript.Text = "";

            // Index 1 is POST, since the designer adds "GET" then "POST". Setting it can fire
            // comboMethod_SelectedIndexChanged.
            comboMethod.SelectedIndex = 1;
            comboMethod.Enabled = true;

            textUrl.Text = "";
            textUrl.ReadOnly = false;
            textUrl.BorderColor = Color.Black;

            labelBody8.Visible = true;
            textBody.Text = "";
            textBody.ReadOnly = false;
            textBody.BackColor = SystemColors.Window;
            textBody.BorderColor = Color.Black;

            textDevice.Text = "";
            textDevice.BorderColor = Color.Black;

            warnName.Visible = false;
            warnUrl.Visible = false;
            warnBody.Visible = false;

            buttonSave.Enable = true;
            buttonPreset.Enable = false;

            // The state is reset after the control writes above because those writes fire
            // TextChanged and SelectedIndexChanged handlers, which call valueChanged and would
            // otherwise leave _isChange set.
            _isNew = true;
            _isTestSuc = false;
            _isChange = false;
            _camsSelected = null;
            _itemAction = null;
            // A new action gets its own FQID: a local ServerId with a new Guid and a new ObjectId,
            // of the action item kind.
            _fqidAction = new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()));
            _fqidAction.ObjectId = Guid.NewGuid();
            _fqidAction.Kind = ItemActionKindId;

            _builtin = "UserDefine";
            _checkCond = "";
            _menuDir = "";
            _menuName = "";
            _isRule = "True";
            _tsItem = DateTime.UtcNow.ToString("s");
            _expected = "";
            _checkCond2 = "";
            _method2 = "";
            _url2 = "";
            _body2 = "";
            _expected2 = "";
        }

        public void SetItem(MsActionItem item)
        {
            // A builtin item keeps name, method and URL read-only, and its body too when the
            // method is POST. The description stays editable.
            bool isBuiltin = (item.Builtin == "Builtin");
            CameraActionControl.Instance?.ShowActionInfo(!isBuiltin);

            textName.Text = item.Name;
            textName.ReadOnly = isBuiltin;
            textName.BorderColor = Color.Black;

            textDescript.Text = item.Desc;

            comboMethod.SelectedItem = item.Method;
            comboMethod.Enabled = !isBuiltin;

            textUrl.Text = item.Url;
            textUrl.ReadOnly = isBuiltin;

            textBody.Text = item.Body;
            // Runs after the method is set because setBodyReadOnly reads SelectedIndex. It also
            // undoes the setBodyReadOnly(false) call made by the combo handler that the assignment
            // above may have fired.
            setBodyReadOnly(isBuiltin);
            textBody.BorderColor = Color.Black;

            List<MsCam> cams = Base.ParseDeviceId(item.Devs);
            textDevice.Text = Base.GetDeviceStr(cams);
            textDevice.BorderColor = Color.Black;

            warnName.Visible = false;
            warnUrl.Visible = false;
            warnBody.Visible = false;

            // Set after the field writes, whose change handlers enable Save and disable Preset. A
            // loaded item starts unchanged and can be saved as a preset.
            buttonSave.Enable = false;
            buttonPreset.Enable = true;

            _isNew = false;
            // A stored item counts as tested, so edits to name, description or devices can be
            // saved without a new test.
            _isTestSuc = true;
            _isChange = false;
            _camsSelected = cams;
            _itemAction = item;
            _fqidAction = item.FQID;

            _builtin = item.Builtin;
            _checkCond = item.CheckCond;
            _menuDir = item.MenuDir;
            _menuName = item.MenuName;
            _isRule = item.IsRule;
            _tsItem = item.Ts;
            _expected = item.Expected;
            _checkCond2 = item.CheckCond2;
            _method2 = item.Method2;
            _url2 = item.Url2;
            _body2 = item.Body2;
            _expected2 = item.Expected2;
        }

        private void showSaveButton(bool show)
        {
        }

        #region Value Setting

        /// <summary>
        /// For POST (index 1) the body is required, marked with the asterisk, and read-only with a
        /// grey background for builtin items. For any other index the body is optional and always
        /// editable.
        /// </summary>
        private void setBodyReadOnly(bool isBuiltin)
        {
            if (comboMethod.SelectedIndex == 1)         // POST
            {
                labelBody8.Visible = true;
                textBody.ReadOnly = isBuiltin;
                textBody.BackColor = isBuiltin ? SystemColors.Control : SystemColors.Window;
            }
            else
            {
                labelBody8.Visible = false;
                textBody.ReadOnly = false;
                textBody.BackColor = SystemColors.Window;
            }
        }

        /// <summary>
        /// needTest is true for method, URL and body edits. Those clear the test result, enable
        /// Save and disable Preset. Other edits only re-enable Save on an existing item. A new item
        /// keeps the Save state that Clear gave it.
        /// </summary>
        private void valueChanged(bool needTest)
        {
            _isChange = true;

            if (needTest)
            {
                _isTestSuc = false;
                buttonSave.Enable = true;
                buttonPreset.Enable = false;
            }
            else
            {
                if (!_isNew)
                {
                    buttonSave.Enable = true;
                    buttonPreset.Enable = false;
                }
            }
        }

        // Check the input data, return to true if correct
        private bool valueCheck()
        {
            // No check returns early, so every invalid field is marked in one pass.
            bool hasValue = true;

            // name
            string name = textName.Text?.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                textName.BorderColor = Color.Red;
                warnName.Visible = true;
                warnName.Text = "Please input the correct Name";
                hasValue = false;
            }
            // Runs even when the name is blank, in which case this message replaces the one above.
            // Without a CameraActionControl instance no duplicate check is made.
            if (CameraActionControl.Instance?.ContainAction(_fqidAction.ObjectId, name) == true)
            {
                textName.BorderColor = Color.Red;
                warnName.Visible = true;
                warnName.Text = "Duplicate name. Change and try again!";
                hasValue = false;
            }

            // method
            if (comboMethod.SelectedIndex < 0)
            {
                // A missing method fails validation but marks no field.
                hasValue = false;
            }

            // url
            string url = textUrl.Text?.Trim();
            if (string.IsNullOrWhiteSpace(url))
            {
                textUrl.BorderColor = Color.Red;
                warnUrl.Visible = true;
                hasValue = false;
            }

            // body
            if (comboMethod.SelectedIndex > 0)
            {
                string body = textBody.Text;
                if (string.IsNullOrWhiteSpace(body))
                {
                    textBody.BorderColor = Color.Red;
                    warnBody.Visible = true;
                    hasValue = false;
                }
            }

            return hasValue;
        }

        // Read value
        private void valueRead()
        {
            // Reuses the current FQID, so saving an edited item keeps its identity. Name,
            // description and URL are trimmed; the body is kept as typed.
            MsActionItem item = new MsActionItem(_fqidAction, textName.Text?.Trim());

            item.Builtin = _builtin;
            item.CheckCond = _checkCond;
            item.MenuDir = _menuDir;
            item.MenuName = _menuName;
            item.IsRule = _isRule;
            item.Ts = _tsItem;
            item.Expected = _expected;
            item.CheckCond2 = _checkCond2;
            item.Method2 = _method2;
            item.Url2 = _url2;
            item.Body2 = _body2;
            item.Expected2 = _expected2;

            item.Desc = textDescript.Text?.Trim();

            item.Method = comboMethod.SelectedItem?.ToString() ?? string.Empty;
            item.Url = textUrl.Text?.Trim();
            item.Body = textBody.Text;


            item.Devs = Base.GetDeviceId(_camsSelected);

            // Replaces the held item, so Preset and later saves use this snapshot.
            _itemAction = item;
        }

        #endregion Value Setting

        #region Check Data For Save / Test

        // Check the input data and save the configuration
        public bool ValueSave()
        {
            if (!valueCheck()) return false;

            if (!_isTestSuc)
            {
                Prompt.Show("Please click the Test button first and ensure that there is at least one successful call result", "Prompt", MsImage.Png24PromptWarn);
                return false;
            }

            // The item is read only after both gates pass, so a rejected save leaves _itemAction
            // as it was.
            valueRead();

            _itemAction.Save();
            Notify.Show(this, "Save Action data successfully!", "Success", MsImage.Png24PromptSuc);

            // Called before _isNew is cleared, so the owner still sees whether this was the first
            // save.
            CameraActionControl.Instance?.NewActionItem(_itemAction, _isNew);

            _isNew = false;
            _isChange = false;
            buttonSave.Enable = false;
            buttonPreset.Enable = true;

            return true;
        }

        #endregion Check Data For Save / Test

        #region Event Process

        private void textName_TextChanged(object sender, EventArgs e)
        {
            valueChanged(false);

            // Any non-blank text hides the warning, including the duplicate-name one. Uniqueness
            // is only checked again by valueCheck.
            if (!string.IsNullOrWhiteSpace(textName.Text?.Trim()))
            {
                textName.BorderColor = Color.Black;
                warnName.Visible = false;
            }
        }

        private void checkDisplay_CheckedChanged(object sender, EventArgs e)
        {
            valueChanged(false);
        }

        private void textDescript_TextChanged(object sender, EventArgs e)
        {
            valueChanged(false);
        }

        private void comboMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            valueChanged(true);
            // Passing false keeps the body editable. The combo can only be changed by the user
            // when the item is not builtin.
            setBodyReadOnly(false);
        }

        private void textUrl_TextChanged(object sender, EventArgs e)
        {
            valueChanged(true);

            if (!string.IsNullOrWhiteSpace(textUrl.Text?.Trim()))
            {
                textUrl.BorderColor = Color.Black;
                warnUrl.Visible = false;
            }
        }

        private void textBody_TextChanged(object sender, EventArgs e)
        {
            valueChanged(true);

            if (!string.IsNullOrWhiteSpace(textBody.Text))
            {
                textBody.BorderColor = Color.Black;
                warnBody.Visible = false;
            }
        }

        private void buttonDevice_Click(object sender, EventArgs e)
        {
            _camsSelected = Base.SelectDevice(FindForm(), _camsSelected);

            textDevice.Text = Base.GetDeviceStr(_camsSelected);
            // A new device selection does not invalidate a passed test.
            valueChanged(false);
        }

        private void buttonTest_Click(object sender, EventArgs e)
        {
            // The custom button's Enable is checked here, and it is false while a test runs, so a
            // second test cannot start.
            if (!buttonTest.Enable) return;

            // Check the input data
            if (!valueCheck()) return;

            // Check the selected device
            if (_camsSelected == null || _camsSelected.Count == 0)
            {
                Prompt.Show("Please select device first.", "Warning", MsImage.Png24PromptWarn);
                return;
            }

            // read data for testing
            valueRead();

            buttonTest.Enable = false;
            buttonTest.Text = "Testing";

            // Test in backgound
            List<MsCam> camsSelected = new List<MsCam>(_camsSelected);
            MsActionItem itemAction = _itemAction;
            Task.Run(async () =>
            {
                try
                {
                    List<Task> tasks = new List<Task>();
                    ConcurrentDictionary<Guid, MsCam> dicFail = new ConcurrentDictionary<Guid, MsCam>();
                    foreach (MsCam cam in camsSelected)
                    {
                        // Each camera runs in its own task. A false result or an exception records
                        // the camera by CameraId in a concurrent dictionary, so repeated IDs count
                        // once.
                        tasks.Add(Task.Run(async () =>
                        {
                            try
                            {
                                if (!await Base.ExecAction(itemAction, cam))
                                    dicFail[cam.CameraId] = cam;
                            }
                            catch (Exception)
                            {
                                dicFail[cam.CameraId] = cam;
                            }
                        }));
                    }
                    await Task.WhenAll(tasks);

                    // Results Processing
                    Base.SafeInvoke(this, () =>
                    {
                        // success, counted only while method, URL and body are still the ones tested
                        if (dicFail.Count < camsSelected.Count && itemAction.Method == (comboMethod.SelectedItem?.ToString() ?? string.Empty)
                            && itemAction.Url == textUrl.Text?.Trim() && itemAction.Body == textBody.Text)
                            _isTestSuc = true;

                        buttonTest.Enable = true;
                        buttonTest.Text = "Test";
                        Base.ShowFailDevice(camsSelected.Count, dicFail);
                    });
                }
                catch (Exception ex)
                {
                    Base.SafeInvoke(this, () =>
                    {
                        buttonTest.Enable = true;
                        buttonTest.Text = "Test";
                        Prompt.Show("Test failed: " + ex.Message, "Error", MsImage.Png24PromptFail);
                    });
                }
            });
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Clicks are ignored while the custom Enable flag is false.
            if (!buttonSave.Enable) return;

            ValueSave();
        }

        private void buttonPreset_Click(object sender, EventArgs e)
        {
            if (!buttonPreset.Enable) return;

            // Uses the last item read or loaded, together with the current device selection.
            CameraActionControl.Instance?.NewPreset(_itemAction, _camsSelected);
        }

        #endregion Event Process

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The warning labels are visible as built here until Clear or SetItem hides them. The
        /// GET/POST item order defines the indexes the code above tests.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelTitle = new Label();
            this.labelName8 = new Label();
            this.labelName = new Label();
            this.textName = new MsBorderedTextBox();
            this.warnName = new Label();
            this.labelDescript = new Label();
            this.textDescript = new MsBorderedTextBox();
            this.labelMethod = new Label();
            this.comboMethod = new ComboBox();
            this.labelUrl = new Label();
            this.labelUrl8 = new Label();
            this.textUrl = new MsBorderedTextBox();
            this.warnUrl = new Label();
            this.labelBody = new Label();
            this.labelBody8 = new Label();
            this.textBody = new MsBorderedRichTextBox();
            this.warnBody = new Label();
            this.labelTitle2 = new Label();
            this.labelDevice = new Label();
            this.textDevice = new MsBorderedTextBox();
            this.buttonDevice = new Button();
            this.buttonPreset = new MsButtonSecond();
            this.buttonTest = new MsButtonSecond();
            this.buttonSave = new MsButtonMain();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.labelTitle.Location = new Point(34, 29);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(150, 15);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Action Configuration";
            // 
            // labelName8
            // 
            this.labelName8.AutoSize = true;
            this.labelName8.ForeColor = Color.Red;
            this.labelName8.Location = new Point(127, 68);
            this.labelName8.Name = "labelName8";
            this.labelName8.Size = new Size(13, 15);
            this.labelName8.TabIndex = 1;
            this.labelName8.Text = "*";
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(137, 68);
            this.labelName.Name = "labelName";
            this.labelName.Size = new Size(47, 15);
            this.labelName.TabIndex = 2;
            this.labelName.Text = "Name";
            // 
            // textName
            // 
            this.textName.BorderColor = Color.Black;
            this.textName.BorderStyle = BorderStyle.FixedSingle;
            this.textName.BorderWidth = 1;
            this.textName.Location = new Point(216, 65);
            this.textName.MaxLength = 128;
            this.textName.Name = "textName";
            this.textName.Size = new Size(555, 23);
            this.textName.TabIndex = 3;
            this.textName.TextChanged += new EventHandler(this.textName_TextChanged);
            // 
            // warnName
            // 
            this.warnName.AutoSize = true;
            this.warnName.ForeColor = Color.Red;
            this.warnName.Location = new Point(213, 91);
            this.warnName.Name = "warnName";
            this.warnName.Size = new Size(204, 15);
            this.warnName.TabIndex = 23;
            this.warnName.Text = "Please input the correct Name";
            // 
            // labelDescript
            // 
            this.labelDescript.AutoSize = true;
            this.labelDescript.Location = new Point(104, 118);
            this.labelDescript.Name = "labelDescript";
            this.labelDescript.Size = new Size(80, 15);
            this.labelDescript.TabIndex = 6;
            this.labelDescript.Text = "Description";
            // 
            // textDescript
            // 
            this.textDescript.BorderColor = Color.Black;
            this.textDescript.BorderStyle = BorderStyle.FixedSingle;
            this.textDescript.BorderWidth = 1;
            this.textDescript.Location = new Point(216, 115);
            this.textDescript.MaxLength = 128;
            this.textDescript.Name = "textDescript";
            this.textDescript.Size = new Size(555, 23);
            this.textDescript.TabIndex = 7;
            this.textDescript.TextChanged += new EventHandler(this.textDescript_TextChanged);
            // 
            // labelMethod
            // 
            this.labelMethod.AutoSize = true;
            this.labelMethod.Location = new Point(87, 168);
            this.labelMethod.Name = "labelMethod";
            this.labelMethod.Size = new Size(97, 15);
            this.labelMethod.TabIndex = 8;
            this.labelMethod.Text = "HTTP Method";
            // 
            // comboMethod
            // 
            this.comboMethod.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboMethod.FormattingEnabled = true;
            this.comboMethod.Items.AddRange(new object[] {
            "GET",
            "POST"});
            this.comboMethod.Location = new Point(216, 165);
            this.comboMethod.Name = "comboMethod";
            this.comboMethod.Size = new Size(555, 23);
            this.comboMethod.TabIndex = 9;
            this.comboMethod.SelectedIndexChanged += new EventHandler(this.comboMethod_SelectedIndexChanged);
            // 
            // labelUrl
            // 
            this.labelUrl.AutoSize = true;
            this.labelUrl.Location = new Point(121, 218);
            this.labelUrl.Name = "labelUrl";
            this.labelUrl.Size = new Size(63, 15);
            this.labelUrl.TabIndex = 11;
            this.labelUrl.Text = "HTTP Url";
            // 
            // labelUrl8
            // 
            this.labelUrl8.AutoSize = true;
            this.labelUrl8.ForeColor = Color.Red;
            this.labelUrl8.Location = new Point(111, 218);
            this.labelUrl8.Name = "labelUrl8";
            this.labelUrl8.Size = new Size(13, 15);
            this.labelUrl8.TabIndex = 10;
            this.labelUrl8.Text = "*";
            // 
            // textUrl
            // 
            this.textUrl.BorderColor = Color.Black;
            this.textUrl.BorderStyle = BorderStyle.FixedSingle;
            this.textUrl.BorderWidth = 1;
            this.textUrl.Location = new Point(216, 215);
            this.textUrl.Name = "textUrl";
            this.textUrl.Size = new Size(555, 23);
            this.textUrl.TabIndex = 12;
            this.textUrl.TextChanged += new EventHandler(this.textUrl_TextChanged);
            // 
            // warnUrl
            // 
            this.warnUrl.AutoSize = true;
            this.warnUrl.ForeColor = Color.Red;
            this.warnUrl.Location = new Point(213, 240);
            this.warnUrl.Name = "warnUrl";
            this.warnUrl.Size = new Size(182, 15);
            this.warnUrl.TabIndex = 24;
            this.warnUrl.Text = "Please input the correct Url";
            // 
            // labelBody
            // 
            this.labelBody.AutoSize = true;
            this.labelBody.Location = new Point(106, 266);
            this.labelBody.Name = "labelBody";
            this.labelBody.Size = new Size(78, 15);
            this.labelBody.TabIndex = 14;
            this.labelBody.Text = "HTTP Body";
            // 
            // labelBody8
            // 
            this.labelBody8.AutoSize = true;
            this.labelBody8.ForeColor = Color.Red;
            this.labelBody8.Location = new Point(96, 266);
            this.labelBody8.Name = "labelBody8";
            this.labelBody8.Size = new Size(13, 15);
            this.labelBody8.TabIndex = 26;
            this.labelBody8.Text = "*";
            // 
            // textBody
            // 
            this.textBody.BorderColor = Color.Black;
            this.textBody.BorderStyle = BorderStyle.FixedSingle;
            this.textBody.BorderWidth = 1;
            this.textBody.Location = new Point(216, 266);
            this.textBody.Name = "textBody";
            this.textBody.Size = new Size(555, 232);
            this.textBody.TabIndex = 15;
            this.textBody.Text = "";
            this.textBody.TextChanged += new EventHandler(this.textBody_TextChanged);
            // 
            // warnBody
            // 
            this.warnBody.AutoSize = true;
            this.warnBody.ForeColor = Color.Red;
            this.warnBody.Location = new Point(213, 503);
            this.warnBody.Name = "warnBody";
            this.warnBody.Size = new Size(254, 15);
            this.warnBody.TabIndex = 25;
            this.warnBody.Text = "Please input the correct Request Body";
            // 
            // labelTitle2
            // 
            this.labelTitle2.AutoSize = true;
            this.labelTitle2.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.labelTitle2.Location = new Point(34, 522);
            this.labelTitle2.Name = "labelTitle2";
            this.labelTitle2.Size = new Size(82, 15);
            this.labelTitle2.TabIndex = 16;
            this.labelTitle2.Text = "Action Test";
            // 
            // labelDevice
            // 
            this.labelDevice.AutoSize = true;
            this.labelDevice.Location = new Point(103, 555);
            this.labelDevice.Name = "labelDevice";
            this.labelDevice.Size = new Size(81, 15);
            this.labelDevice.TabIndex = 17;
            this.labelDevice.Text = "Test Device";
            // 
            // textDevice
            // 
            this.textDevice.BackColor = SystemColors.Window;
            this.textDevice.BorderColor = Color.Black;
            this.textDevice.BorderStyle = BorderStyle.FixedSingle;
            this.textDevice.BorderWidth = 1;
            this.textDevice.Enabled = false;
            this.textDevice.Location = new Point(216, 551);
            this.textDevice.Name = "textDevice";
            this.textDevice.ReadOnly = true;
            this.textDevice.Size = new Size(432, 23);
            this.textDevice.TabIndex = 18;
            // 
            // buttonDevice
            // 
            this.buttonDevice.Location = new Point(654, 551);
            this.buttonDevice.Name = "buttonDevice";
            this.buttonDevice.Size = new Size(117, 23);
            this.buttonDevice.TabIndex = 19;
            this.buttonDevice.Text = "Select ...";
            this.buttonDevice.UseVisualStyleBackColor = true;
            this.buttonDevice.Click += new EventHandler(this.buttonDevice_Click);
            // 
            // buttonPreset
            // 
            this.buttonPreset.BackColor = Color.White;
            this.buttonPreset.BorderColor = Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(207)))), ((int)(((byte)(213)))));
            this.buttonPreset.BorderWidth = 1;
            this.buttonPreset.Enable = true;
            this.buttonPreset.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.buttonPreset.ForeColor = Color.Black;
            this.buttonPreset.Location = new Point(488, 600);
            this.buttonPreset.Name = "buttonPreset";
            this.buttonPreset.Size = new Size(196, 32);
            this.buttonPreset.TabIndex = 22;
            this.buttonPreset.Text = "Save as Action Preset";
            this.buttonPreset.TextAlign = ContentAlignment.MiddleCenter;
            this.buttonPreset.Click += new EventHandler(this.buttonPreset_Click);
            // 
            // buttonTest
            // 
            this.buttonTest.BackColor = Color.White;
            this.buttonTest.BorderColor = Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(207)))), ((int)(((byte)(213)))));
            this.buttonTest.BorderWidth = 1;
            this.buttonTest.Enable = true;
            this.buttonTest.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.buttonTest.ForeColor = Color.Black;
            this.buttonTest.Location = new Point(348, 600);
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.Size = new Size(112, 32);
            this.buttonTest.TabIndex = 21;
            this.buttonTest.Text = "Test";
            this.buttonTest.TextAlign = ContentAlignment.MiddleCenter;
            this.buttonTest.Click += new EventHandler(this.buttonTest_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.BackColor = Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(159)))), ((int)(((byte)(230)))));
            this.buttonSave.BorderColor = Color.Black;
            this.buttonSave.BorderWidth = 0;
            this.buttonSave.Enable = true;
            this.buttonSave.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.buttonSave.ForeColor = Color.White;
            this.buttonSave.Location = new Point(213, 600);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(112, 32);
            this.buttonSave.TabIndex = 20;
            this.buttonSave.Text = "Save";
            this.buttonSave.TextAlign = ContentAlignment.MiddleCenter;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            // 
            // CameraActionConfig
            // 
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = Color.White;
            this.Controls.Add(this.buttonPreset);
            this.Controls.Add(this.buttonTest);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonDevice);
            this.Controls.Add(this.textDevice);
            this.Controls.Add(this.labelDevice);
            this.Controls.Add(this.labelTitle2);
            this.Controls.Add(this.warnBody);
            this.Controls.Add(this.textBody);
            this.Controls.Add(this.labelBody);
            this.Controls.Add(this.labelBody8);
            this.Controls.Add(this.warnUrl);
            this.Controls.Add(this.textUrl);
            this.Controls.Add(this.labelUrl);
            this.Controls.Add(this.labelUrl8);
            this.Controls.Add(this.comboMethod);
            this.Controls.Add(this.labelMethod);
            this.Controls.Add(this.textDescript);
            this.Controls.Add(this.labelDescript);
            this.Controls.Add(this.warnName);
            this.Controls.Add(this.textName);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.labelName8);
            this.Controls.Add(this.labelTitle);
            this.Font = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.Name = "CameraActionConfig";
            this.Size = new Size(800, 700);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
