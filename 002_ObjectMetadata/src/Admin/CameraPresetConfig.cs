/*
 * Edits one action preset: a name, a set of cameras and an action picked from the rules list. The
 * host fills the list with RefreshAction, then loads a state with NewItem, Clear or SetItem. Edits
 * reach valueChanged through the event handlers, which track unsaved changes and whether the last
 * test still applies. Test runs the action on every selected camera at once and marks success only
 * if all succeed. ValueSave needs both valueCheck and a successful test before valueRead builds
 * the item to save and CameraActionControl.Instance is told about it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using MsPresetItem = RalvaRio.Common.MsPresetItem;
using MsActionItem = RalvaRio.Common.MsActionItem;
using VideoOS.Platform;
using ObjectMetadata.Background;
using ObjectMetadata.Common;

namespace ObjectMetadata.Admin
{
    public partial class CameraPresetConfig : UserControl
    {
        /// <summary>
        /// Stays true until the first successful save; it is passed to NewPresetItem and decides
        /// whether a name-only edit re-enables Save.
        /// </summary>
        private bool _isNew;
        /// <summary>
        /// Cleared by any change to action or devices; SetItem starts it true so a loaded preset
        /// can be re-saved without retesting if only the name changes.
        /// </summary>
        private bool _isTestSuc;
        private bool _isChange;
        /// <summary>
        /// Null after Clear; valueCheck treats null and empty alike as no devices.
        /// </summary>
        private List<MsCam> _camsSelected;
        private MsPresetItem _itemPreset;
        private FQID _fqidPreset;
        /// <summary>
        /// Timestamp in the sortable "s" format, e.g. 2024-05-01T08:30:00, copied into the item by
        /// valueRead.
        /// </summary>
        private string _tsItem;

        public bool IsChange { get { return _isChange; } }

        public CameraPresetConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BeginUpdate and EndUpdate keep the combo from repainting once per added rule.
        /// </summary>
        public void RefreshAction()
        {
            var rules = Base.GetRule();
            comboAction.BeginUpdate();
            comboAction.Items.Clear();
            comboAction.Items.AddRange(rules.OrderBy(i => i.Name).ToArray());
            comboAction.EndUpdate();
        }

        /// <summary>
        /// Flags are assigned last because setting the text and the selection raises the change
        /// handlers, which would otherwise overwrite them; _isChange is true since the prefilled
        /// content is unsaved.
        /// </summary>
        public void NewItem(MsActionItem item, List<MsCam> cams)
        {
            setComboAction(item.FQID.ObjectId);
            comboAction.Enabled = true;

            textName.Text = item.Name + " on cameras";
            textName.Enabled = true;
            textName.BorderColor = Color.Black;

            textDevice.Text = Base.GetDeviceStr(cams);
            textDevice.BorderColor = Color.Black;

            warnAction.Visible = false;
            warnName.Visible = false;
            warnDevice.Visible = false;

            buttonDevice.Enabled = true;
            buttonSave.Enable = true;
            buttonTest.Enable = true;

            _isNew = true;
            _isTestSuc = false;
            _isChange = true;

            _camsSelected = cams;
            _itemPreset = null;
            // A new preset gets a fresh FQID with a new ObjectId and the preset kind, so it never
            // shares identity with a saved one.
            _fqidPreset = new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()));
            _fqidPreset.ObjectId = Guid.NewGuid();
            _fqidPreset.Kind = RalvaRio.Common.ItemPresetKindId;
            _tsItem = DateTime.UtcNow.ToString("s");
        }

        /// <summary>
        /// Resets to a blank new preset, selecting the first action when any exist; _isChange ends
        /// false because nothing has been entered.
        /// </summary>
        public void Clear()
        {
            comboAction.SelectedIndex = comboAction.Items.Count > 0 ? 0 : -1;
            comboAction.Enabled = true;

            textName.Text = "";
            textName.Enabled = true;
            textName.BorderColor = Color.Black;

            textDevice.Text = "";
            textDevice.BorderColor = Color.Black;

            warnAction.Visible = false;
            warnName.Visible = false;
            warnDevice.Visible = false;

            buttonDevice.Enabled = true;
            buttonSave.Enable = true;
            buttonTest.Enable = true;

            _isNew = true;
            _isTestSuc = false;
            _isChange = false;

            _camsSelected = null;
            _itemPreset = null;
            _fqidPreset = new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()));
            _fqidPreset.ObjectId = Guid.NewGuid();
            _fqidPreset.Kind = RalvaRio.Common.ItemPresetKindId;
            _tsItem = DateTime.UtcNow.ToString("s");
        }

        /// <summary>
        /// If the stored action is not among the combo items, the selection stays -1 and editing,
        /// device and test controls are disabled, leaving the preset read-only here.
        /// </summary>
        public void SetItem(MsPresetItem item)
        {
            Guid.TryParse(item.Action, out var actionId);
            setComboAction(actionId);
            bool isOk = comboAction.SelectedIndex >= 0;
            comboAction.Enabled = isOk;

            textName.Text = item.Name;
            textName.Enabled = isOk;
            textName.BorderColor = Color.Black;

            var cams = Base.ParseDeviceId(item.Devs);
            textDevice.Text = Base.GetDeviceStr(cams);
            textDevice.BorderColor = Color.Black;

            warnAction.Visible = false;
            warnName.Visible = false;
            warnDevice.Visible = false;

            buttonDevice.Enabled = isOk;
            // Set after the handlers fired by the text and selection changes, so a freshly loaded
            // preset shows Save disabled.
            buttonSave.Enable = false;
            buttonTest.Enable = isOk;

            _isNew = false;
            _isTestSuc = true;
            _isChange = false;

            _camsSelected = cams;
            _itemPreset = item;
            _fqidPreset = item.FQID;
            _tsItem = item.Ts;
        }

        /// <summary>
        /// Linear search by ObjectId; the first match wins, and no match clears the selection.
        /// </summary>
        private void setComboAction(Guid actionId)
        {
            foreach (Item it in comboAction.Items)
            {
                if (it.FQID.ObjectId == actionId)
                {
                    comboAction.SelectedItem = it;
                    return;
                }
            }
            comboAction.SelectedIndex = -1;
        }

        /// <summary>
        /// needTest is true for action and device changes, which invalidate the last test; a name
        /// edit needs no retest and only has to enable Save for saved presets, as new ones already
        /// have it enabled.
        /// </summary>
        private void valueChanged(bool needTest)
        {
            _isChange = true;
            if (needTest)
            {
                _isTestSuc = false;
                buttonSave.Enable = true;
            }
            else
            {
                if (!_isNew)
                    buttonSave.Enable = true;
            }
        }

        /// <summary>
        /// Runs every check instead of stopping at the first, so all warnings show together; it
        /// only raises warnings, and the change handlers clear them.
        /// </summary>
        public bool valueCheck()
        {
            bool isOk = true;

            var presetName = textName.Text?.Trim();
            if (string.IsNullOrWhiteSpace(presetName))
            {
                textName.BorderColor = Color.Red;
                warnName.Visible = true;
                warnName.Text = "Please input the correct Name";
                isOk = false;
            }
            var control = CameraActionControl.Instance;
            // Runs even when the name is blank; its text then replaces the blank-name warning.
            if (control != null && control.ContainPreset(_fqidPreset.ObjectId, presetName))
            {
                textName.BorderColor = Color.Red;
                warnName.Visible = true;
                warnName.Text = "Duplicate name. Change and try again!";
                isOk = false;
            }

            if (comboAction.SelectedIndex < 0)
            {
                warnAction.Visible = true;
                isOk = false;
            }

            if (_camsSelected == null || _camsSelected.Count == 0)
            {
                textDevice.BorderColor = Color.Red;
                warnDevice.Visible = true;
                isOk = false;
            }

            return isOk;
        }

        /// <summary>
        /// Builds a new item from the current controls rather than updating the loaded one; Action
        /// stays unset if the selection is not an MsActionItem.
        /// </summary>
        private void valueRead()
        {
            var item = new MsPresetItem(_fqidPreset, textName.Text?.Trim());
            item.Ts = _tsItem;
            if (comboAction.SelectedItem is MsActionItem itemAction)
                item.Action = itemAction.FQID.ObjectId.ToString();
            item.Devs = Base.GetDeviceId(_camsSelected);
            _itemPreset = item;
        }

        /// <summary>
        /// Order matters: validation, then the test requirement, then reading, saving and
        /// notifying; afterwards _isNew is false so later name edits re-enable Save.
        /// </summary>
        public bool ValueSave()
        {
            if (!valueCheck()) return false;
            if (!_isTestSuc)
            {
                Prompt.Show("Please click the Test button and ensure that the action is successfully tested on all devices!",
                    "Prompt", MsImage.Png24PromptWarn, false);
                return false;
            }
            valueRead();
            _itemPreset.Save();
            Notify.Show(this, "Save Action Preset data successfully!", "Success", MsImage.Png24PromptSuc);
            CameraActionControl.Instance?.NewPresetItem(_itemPreset, _isNew);
            _isNew = false;
            _isChange = false;
            buttonSave.Enable = false;
            return true;
        }

        private void textName_TextChanged(object sender, EventArgs e)
        {
            valueChanged(false);

            // Any non-blank text clears the warning, including a duplicate-name one, which is
            // checked again at the next valueCheck.
            if (!string.IsNullOrWhiteSpace(textName.Text?.Trim()))
            {
                textName.BorderColor = Color.Black;
                warnName.Visible = false;
            }
        }

        private void comboAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            valueChanged(true);

            if (comboAction.SelectedIndex >= 0)
            {
                warnAction.Visible = false;
            }
        }

        private void buttonDevice_Click(object sender, EventArgs e)
        {
            // The current selection is handed to the picker and its result replaces the list.
            _camsSelected = Base.SelectDevice(FindForm(), _camsSelected, null, null);
            textDevice.Text = Base.GetDeviceStr(_camsSelected);

            valueChanged(true);

            if (_camsSelected != null && _camsSelected.Count > 0)
            {
                textDevice.BorderColor = Color.Black;
                warnDevice.Visible = false;
            }
        }

        private void buttonTest_Click(object sender, EventArgs e)
        {
            // The custom button is checked by its Enable flag, which also blocks a second test
            // while one runs.
            if (!buttonTest.Enable) return;
            if (!valueCheck()) return;

            valueRead();
            var itemAction = comboAction.SelectedItem as MsActionItem;
            if (itemAction == null)
            {
                Prompt.Show("Please select an action.", "Warning", MsImage.Png24PromptWarn, false);
                return;
            }

            buttonTest.Enable = false;
            buttonTest.Text = "Testing";

            // A snapshot, so the background work is unaffected by the user picking other devices
            // mid-test.
            var camsSelected = new List<MsCam>(_camsSelected);

            Task.Run(async () =>
            {
                try
                {
                    var tasks = new List<Task>();
                    // Concurrent because each camera task writes from its own thread; a camera is
                    // recorded whether the action returns false or throws.
                    var dicFail = new ConcurrentDictionary<Guid, MsCam>();
                    foreach (var cam in camsSelected)
                    {
                        tasks.Add(Task.Run(async () =>
                        {
                            try
                            {
                                var isOk = await Base.ExecAction(itemAction, cam);
                                if (!isOk) dicFail[cam.CameraId] = cam;
                            }
                            catch (Exception)
                            {
                                dicFail[cam.CameraId] = cam;
                            }
                        }));
                    }
                    await Task.WhenAll(tasks);

                    // The continuation runs off the UI thread, so control updates go through
                    // Base.SafeInvoke with this control.
                    Base.SafeInvoke(this, () =>
                    {
                        // Set only when every camera succeeded and the action and devices are still
                        // the ones tested; a failure or a change made meanwhile leaves the flag.
                        if (dicFail.Count == 0 && comboAction.SelectedItem == itemAction && Base.GetDeviceId(_camsSelected) == Base.GetDeviceId(camsSelected))
                        {
                            _isTestSuc = true;
                        }
                        buttonTest.Enable = true;
                        buttonTest.Text = "Test";
                        Base.ShowFailDevice(camsSelected.Count, dicFail);
                    });
                }
                catch (Exception ex)
                {
                    // Reached if the wait or the result handling itself throws; the button is
                    // restored so testing can be retried.
                    Base.SafeInvoke(this, () =>
                    {
                        buttonTest.Enable = true;
                        buttonTest.Text = "Test";
                        Prompt.Show("Test failed: " + ex.Message, "Error", MsImage.Png24PromptFail, false);
                    });
                }
            });
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Guards on Enable because the custom button's click is raised even when it is marked
            // disabled.
            if (!buttonSave.Enable) return;
            ValueSave();
        }
    }
}
