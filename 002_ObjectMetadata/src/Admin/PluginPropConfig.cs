/*
 * A WinForms settings panel for the plugin's LPR listener. It loads a stored MsPluginPropItem into
 * its controls and marks the form as edited when the user changes anything. Before saving it
 * checks the input. It first sends the settings to the event server as a SetLpr request, and only
 * stores them locally once the server accepts them. A background runner fetches the server's
 * network addresses and fills the address combo as they arrive. The Synchronize button then pushes
 * settings to every known camera in parallel. The _loading flag keeps handlers from marking the
 * form edited while values are set in code, and _isChanged together with buttonSave.Enable
 * controls whether a save can run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using RalvaRio;
using static RalvaRio.Common;
using ObjectMetadata.Background;
using ObjectMetadata.Common;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using VideoOS.Platform.JsonHandling;

namespace ObjectMetadata.Admin
{
    /// <summary>
    /// Keeps its state between the first LoadData and later reloads, so LoadData must run before
    /// Save or either button is used.
    /// </summary>
    public class PluginPropConfig : UserControl
    {
        #region <<< Fields >>>
        /// <summary>
        /// Created in the constructor rather than through components, so Dispose releases it
        /// separately and sets it to null.
        /// </summary>
        private ToolTip toolTip;
        /// <summary>
        /// Passed as the timeoutMs argument of ServerTransport.Send for both the GetAddresses and
        /// SetLpr requests.
        /// </summary>
        private const int MaxTimeout = 30000;
        /// <summary>
        /// Inclusive port range checked in textHttpsPort_TextChanged: 1023 and 65536 are rejected,
        /// while 1024 and 65535 pass.
        /// </summary>
        private const int PortMin = 1024;
        private const int PortMax = 65535;
        private BackgroundTaskRunner _taskRunner;
        /// <summary>
        /// The persisted settings item; null until LoadData runs, or created by SaveData if still
        /// missing.
        /// </summary>
        private MsPluginPropItem _item;
        /// <summary>
        /// The cameras chosen for LPR; an entry whose CameraId equals Base.AllCamerasGuid makes the
        /// sync expand to every LPR-type camera.
        /// </summary>
        private List<MsCam> _camsLprSelected;
        /// <summary>
        /// Set only after a full load whose stored password is present; while false, every LoadData
        /// reads the item from storage again.
        /// </summary>
        private bool _init;
        /// <summary>
        /// While true, the change handlers return early so that values set in code do not count as
        /// user edits.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// True after any edit; Save returns true at once without doing anything when it is false.
        /// </summary>
        private bool _isChanged;
        /// <summary>
        /// Re-entrancy guard: setting textLprUser.Text inside its own TextChanged handler raises
        /// the event again.
        /// </summary>
        private bool _filteringLprUser;
        /// <summary>
        /// Address and gateway pairs from the last successful GetAddresses reply; the gateway is an
        /// empty string when absent. SelectServerAddresses uses them to pick an address
        /// automatically.
        /// </summary>
        private List<(string Addr, string Gw)> _serverAddresses;
        #endregion

        #region <<< Constructor >>>
        public PluginPropConfig()
        {
            InitializeComponent();
            toolTip = new ToolTip();
            // Places the info icon one pixel to the right of the label, overriding the designer
            // location.
            pictureLprUrlInfo.Left = labelLprUrl.Right + 1;
            pictureLprUrlInfo.BackgroundImage = MsImage.Png24Info;
            pictureLprUrlInfo.BackgroundImageLayout = ImageLayout.Stretch;
            toolTip?.SetToolTip(pictureLprUrlInfo, $"Allows LPR cameras to push data to the {ManufacturerName} Plugin, where it is specifically used to trigger LPR Watch List events.");

            // --- Events ---
            textHttpsPort.TextChanged += textHttpsPort_TextChanged;
            toggleHttpsUse.CheckedChanged += toggleHttpsUse_CheckedChanged;
            // Enable and password do not affect the listening URL, so they only mark the form as
            // edited.
            toggleLprEnable.CheckedChanged += control_DataChanged;
            comboLprAddr.SelectedIndexChanged += comboLprAddr_SelectedIndexChanged;
            // Colons are blocked twice: KeyPress drops typed ones and this handler strips pasted
            // ones. CheckData also rejects any that remain.
            textLprUser.TextChanged += textLprUser_FilterColon;
            textLprUser.KeyPress += textLprUser_KeyPress;
            textLprPassword.TextChanged += control_DataChanged;
            // The result box stays hidden until a sync starts and is hidden again by any edit.
            textSyncResult.Visible = false;
            textSyncResult.BorderColor = MsColor.MsBorderGray;

            // PopulateServerAddresses routes its control updates through Base.SafeInvoke, so the
            // runner may call it away from the UI thread.
            _taskRunner = new BackgroundTaskRunner(PopulateServerAddresses, nameof(PluginPropConfig));
            _taskRunner.ScheduleInit();
        }
        #endregion

        #region <<< Public Methods >>>
        /// <summary>
        /// On the first call it fills every control from storage. On later calls it only drops
        /// cameras that are no longer valid. Both paths run under _loading and then schedule an
        /// address refresh.
        /// </summary>
        public void LoadData()
        {
            _loading = true;
            try
            {
                if (!_init)
                {
                    // Falls back to a new item when Load returns null, so _item is non-null from
                    // here on.
                    _item = MsPluginPropItem.Load();
                    if (_item == null)
                    {
                        _item = MsPluginPropItem.New();
                    }

                    // HTTPS port
                    textHttpsPort.Text = _item.Port.ToString();
                    // Stored values are shown as they are, so all warnings start hidden.
                    ShowPortError(false);

                    // HTTPS
                    toggleHttpsUse.Checked = _item.UseHttps;

                    // LPR enable
                    toggleLprEnable.Checked = _item.LprEnable;

                    // Server address — will be populated async by PopulateServerAddresses
                    if (comboLprAddr.Items.Count > 0)
                    {
                        // If the background fetch finished before this load, the saved address is
                        // selected now; otherwise PopulateServerAddresses selects it once the list
                        // arrives.
                        SelectServerAddresses();
                    }

                    // LPR URL
                    UpdateListeningUrl();
                    ShowLprUrlWarn(false);

                    // LPR User
                    textLprUser.Text = _item.LprUserName ?? string.Empty;
                    ShowLprUserWarn(false);

                    // LPR Password
                    textLprPassword.Text = _item.LprPassword ?? string.Empty;
                    ShowLprPasswordWarn(false);

                    // LPR device selector
                    _camsLprSelected = Base.ParseDeviceId(_item.LprDevs);
                    textLprDevice.Text = Base.GetDeviceStr(_camsLprSelected);
                    ShowLprDeviceWarn(false);

                    // Nothing is pending right after a load, so this clears the dirty state that
                    // textLprUser's handler may have set at the assignment above.
                    buttonSave.Enable = false;
                    _isChanged = false;

                    // If LPR username is set but password is empty, keep sync disabled
                    // and wait for the master key.
                    if (!string.IsNullOrEmpty(_item.LprUserName) && string.IsNullOrEmpty(_item.LprPassword))
                    {
                        EnvironmentManager.Instance.Log(nameof(PluginPropConfig), false,
                            "LoadData", "LPR username set but password is empty — waiting for master key");
                        buttonSync.Enable = false;
                    }
                    else
                    {
                        // Sync is offered only when at least one device is shown.
                        _init = true;
                        buttonSync.Enable = textLprDevice.Text.Length > 0;
                    }
                }
                else
                {
                    // A camera list that shrinks after filtering counts as an edit: ChangeData
                    // enables Save and disables Sync.
                    _camsLprSelected = Base.FilterValidCams(_camsLprSelected);
                    string deviceStr = Base.GetDeviceStr(_camsLprSelected);
                    if (textLprDevice.Text != deviceStr)
                    {
                        textLprDevice.Text = deviceStr;
                        ChangeData();
                    }
                }
            }
            finally
            {
                _loading = false;
            }

            // Runs on every call, so reopening the panel fetches the address list again.
            _taskRunner.ScheduleReload();
        }

        /// <summary>
        /// Returns false only when validation fails. True means that either nothing changed or a
        /// background save started; the server's verdict arrives later through Notify.
        /// </summary>
        public bool Save()
        {
            if (!_isChanged)
            {
                return true;
            }

            if (!CheckData())
            {
                return false;
            }

            SaveDataAsync();
            return true;
        }

        public void CloseControl()
        {
            // Stops the background runner; call it when the panel closes.
            _taskRunner?.Close();
        }
        #endregion

        #region <<< Private Methods >>>
        /// <summary>
        /// Selects an address in this order: the saved address, then the first IPv4 address with a
        /// gateway, then the first IPv6 address with a gateway, then item 0. Only the saved-address
        /// match runs under _loading; the automatic picks change the index with handlers active, so
        /// they mark the form edited.
        /// </summary>
        private void SelectServerAddresses()
        {
            if (comboLprAddr.Items.Count <= 0)
            {
                return;
            }

            _loading = true;

            // 1. Saved config takes priority
            try
            {
                if (!string.IsNullOrEmpty(_item?.LprServerAddress))
                {
                    for (int i = 0; i < comboLprAddr.Items.Count; i++)
                    {
                        if (comboLprAddr.Items[i].ToString() == _item.LprServerAddress)
                        {
                            comboLprAddr.SelectedIndex = i;
                            // The combo handler is suppressed here, so the URL has to be rebuilt
                            // explicitly.
                            UpdateListeningUrl();
                            return;
                        }
                    }
                }
            }
            finally
            {
                _loading = false;
            }

            // 2-4. Auto-select when no saved address
            if (!string.IsNullOrEmpty(_item?.LprServerAddress))
            {
                // A saved address that is no longer offered is not replaced automatically. After
                // PopulateServerAddresses clears the items nothing is selected, so the URL stays
                // empty and CheckData fails until the user picks an address.
                return;
            }

            if (_serverAddresses != null)
            {
                // 2. First IPv4 address with gateway
                foreach ((string Addr, string Gw) in _serverAddresses)
                {
                    // An address with no colon counts as IPv4. If the list holds an IPv6 address
                    // with a gateway and an IPv4 address with a gateway, the IPv4 one wins even
                    // when it comes second.
                    if (!string.IsNullOrEmpty(Gw) && !Addr.Contains(':'))
                    {
                        SetSelectedAddress(Addr);
                        return;
                    }
                }

                // 3. First IPv6 address with gateway
                foreach ((string Addr, string Gw) in _serverAddresses)
                {
                    if (!string.IsNullOrEmpty(Gw) && Addr.Contains(':'))
                    {
                        SetSelectedAddress(Addr);
                        return;
                    }
                }
            }

            // 4. Fallback: first item
            comboLprAddr.SelectedIndex = 0;
        }

        /// <summary>
        /// Selects the combo item whose text equals addr, or item 0 if none matches.
        /// </summary>
        private void SetSelectedAddress(string addr)
        {
            for (int i = 0; i < comboLprAddr.Items.Count; i++)
            {
                if (comboLprAddr.Items[i].ToString() == addr)
                {
                    comboLprAddr.SelectedIndex = i;
                    return;
                }
            }

            comboLprAddr.SelectedIndex = 0;
        }

        /// <summary>
        /// Blocks for up to MaxTimeout waiting for the server, then updates the controls on the UI
        /// thread. A failed or empty reply leaves both the combo and _serverAddresses as they were.
        /// </summary>
        private void PopulateServerAddresses(bool reselect)
        {
            var addresses = RequestServerAddresses(MaxTimeout);
            Base.SafeInvoke(this, () =>
            {
                // The panel may have closed during the wait.
                if (IsDisposed)
                {
                    return;
                }
                if (addresses != null && addresses.Count > 0)
                {
                    _serverAddresses = addresses;
                    comboLprAddr.Items.Clear();
                    // The selection is lost when the items are cleared; SelectServerAddresses
                    // rebuilds the URL.
                    textLprUrl.Text = string.Empty;
                    foreach ((string Addr, string Gw) in addresses)
                    {
                        comboLprAddr.Items.Add(Addr);
                    }
                    SelectServerAddresses();
                }
            });
        }

        /// <summary>
        /// Returns null when there is no response, when the status is not 200, when an exception is
        /// thrown or when the body yields no addresses. Each failure is logged.
        /// </summary>
        private List<(string Addr, string Gw)> RequestServerAddresses(int timeoutMs)
        {
            try
            {
                ServerTransport.ServerResponse response = ServerTransport.Send(new ServerTransport.ServerRequest
                {
                    Service = "GetAddresses",
                    Body    = string.Empty
                }, timeoutMs);

                if (response == null || response.StatusCode != 200)
                {
                    EnvironmentManager.Instance.Log("PluginPropConfig", true,
                        "RequestServerAddresses", $"GetAddresses failed: status={response?.StatusCode}");
                    return null;
                }

                List<(string Addr, string Gw)> result = ParseAddressList(response.Body);
                EnvironmentManager.Instance.Log("PluginPropConfig", false,
                    "RequestServerAddresses", $"Received {result?.Count ?? 0} addresses");
                return result;
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log("PluginPropConfig", true,
                    $"RequestServerAddresses", $"Error: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Reads the first list keyed "addresses" and, from each entry in it, the string fields
        /// "addr" and "gw". For example, entries {addr:A, gw:G} and {addr:B} give [(A, G), (B,
        /// "")]. Entries without addr are skipped, and an empty result or any parse error gives
        /// null.
        /// </summary>
        private static List<(string Addr, string Gw)> ParseAddressList(string body)
        {
            if (string.IsNullOrEmpty(body))
            {
                return null;
            }
            try
            {
                ElementList root = new JsonReader(body).Parse();
                if (root?.Elements == null)
                {
                    return null;
                }

                ElementList addrs = null;
                foreach (IElement el in root.Elements)
                {
                    if (el is ElementList list && list.Key == "addresses")
                    {
                        addrs = list;
                        break;
                    }
                }

                if (addrs?.Elements == null)
                {
                    return null;
                }

                var result = new List<(string, string)>();
                foreach (IElement el in addrs.Elements)
                {
                    if (el is ElementList entry)
                    {
                        string addr = null, gw = null;
                        foreach (IElement f in entry.Elements)
                        {
                            if (f is StringElement se)
                            {
                                if (se.Key == "addr")
                                {
                                    addr = se.Value;
                                }
                                else if (se.Key == "gw")
                                {
                                    gw = se.Value;
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(addr))
                        {
                            result.Add((addr, gw ?? ""));
                        }
                    }
                }
                return result.Count > 0 ? result : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Like the four helpers below it, this shows an error with a red border and the warning
        /// label, or clears it with a black border and a hidden label.
        /// </summary>
        private void ShowPortError(bool show)
        {
            textHttpsPort.BorderColor = show ? MsColor.MsRed : Color.Black;
            warnHttpsPort.Visible = show;
        }

        private void ShowLprUrlWarn(bool show)
        {
            textLprUrl.BorderColor = show ? MsColor.MsRed : Color.Black;
            warnLprUrl.Visible = show;
        }

        private void ShowLprUserWarn(bool show)
        {
            textLprUser.BorderColor = show ? MsColor.MsRed : Color.Black;
            warnLprUser.Visible = show;
        }

        private void ShowLprPasswordWarn(bool show)
        {
            textLprPassword.BorderColor = show ? MsColor.MsRed : Color.Black;
            warnLprPassword.Visible = show;
        }

        private void ShowLprDeviceWarn(bool show)
        {
            textLprDevice.BorderColor = show ? MsColor.MsRed : Color.Black;
            warnLprDevice.Visible = show;
        }

        /// <summary>
        /// Builds the URL from the selected address, the port text and the HTTPS toggle. It is
        /// empty when either the address or the port is missing. A port that fails to parse reaches
        /// BuildLprListeningUrl as 0.
        /// </summary>
        private void UpdateListeningUrl()
        {
            string addr = comboLprAddr.SelectedItem?.ToString() ?? string.Empty;
            string portStr = textHttpsPort.Text.Trim();
            if (string.IsNullOrEmpty(addr) || string.IsNullOrEmpty(portStr))
            {
                textLprUrl.Text = string.Empty;
                return;
            }

            _ = int.TryParse(portStr, out int port);
            textLprUrl.Text = Base.BuildLprListeningUrl(toggleHttpsUse.Checked, addr, port);
        }

        /// <summary>
        /// Marks the form as edited: Save becomes enabled, Sync is disabled until the next
        /// successful save, and any old sync results are cleared.
        /// </summary>
        private void ChangeData(bool reset = false)
        {
            if (!buttonSave.Enable)
            {
                buttonSave.Enable = true;
            }
            if (buttonSync.Enable)
            {
                buttonSync.Enable = false;
            }
            if (textSyncResult.Visible)
            {
                textSyncResult.Visible = false;
                textSyncResult.Text = "";
            }
            _isChanged = true;
        }

        /// <summary>
        /// Runs every check without stopping early, so all warnings update together. The port check
        /// relies on warnHttpsPort as set by the port handler. User name and password must be both
        /// empty or both filled: an empty user with password "x" flags the user, and user "a" with
        /// no password flags the password.
        /// </summary>
        private bool CheckData()
        {
            bool bRet = true;

            // HTTPS port
            if (warnHttpsPort.Visible)
            {
                bRet = false;
            }

            // Server address
            if (comboLprAddr.SelectedIndex < 0)
            {
                bRet = false;
            }

            // LPR URL
            if (string.IsNullOrEmpty(textLprUrl.Text))
            {
                ShowLprUrlWarn(true);
                bRet = false;
            }
            else
            {
                ShowLprUrlWarn(false);
            }

            // LPR Username & Password
            bool userEmpty = string.IsNullOrEmpty(textLprUser.Text);
            bool passEmpty = string.IsNullOrEmpty(textLprPassword.Text);
            if (userEmpty && !passEmpty)
            {
                ShowLprUserWarn(true);
                bRet = false;
            }
            else if (textLprUser.Text.Contains(':'))
            {
                ShowLprUserWarn(true);
                bRet = false;
            }
            else
            {
                ShowLprUserWarn(false);
            }
            if (!userEmpty && passEmpty)
            {
                ShowLprPasswordWarn(true);
                bRet = false;
            }
            else
            {
                ShowLprPasswordWarn(false);
            }

            // Source device
            _camsLprSelected = Base.FilterValidCams(_camsLprSelected);
            // Refiltering can change the list; if the display text changes, ChangeData disables
            // Sync even when this is called from the Sync click.
            string deviceStr = Base.GetDeviceStr(_camsLprSelected);
            if (textLprDevice.Text != deviceStr)
            {
                textLprDevice.Text = deviceStr;
                ChangeData();
            }
            if (_camsLprSelected == null || _camsLprSelected.Count == 0)
            {
                ShowLprDeviceWarn(true);
                bRet = false;
            }
            else
            {
                ShowLprDeviceWarn(false);
            }

            return bRet;
        }

        /// <summary>
        /// Runs on the UI thread only after the server accepted SetLpr. It stores null strings as
        /// empty, persists the item, and re-enables Sync.
        /// </summary>
        private void SaveData(int port, bool useHttps, bool lprEnable,
            string lprServerAddress, string lprUserName, string lprPassword, string lprDevs)
        {
            if (_item == null)
            {
                _item = MsPluginPropItem.NewItem("PluginProperties");
            }
            _item.Port = port;
            _item.UseHttps = useHttps;
            _item.LprEnable = lprEnable;
            _item.LprServerAddress = lprServerAddress ?? string.Empty;
            _item.LprUserName = lprUserName ?? string.Empty;
            _item.LprPassword = lprPassword ?? string.Empty;
            _item.LprDevs = lprDevs ?? string.Empty;
            _item.Save();
            buttonSave.Enable = false;
            buttonSync.Enable = true;
            _isChanged = false;
            EnvironmentManager.Instance.Log(nameof(PluginPropConfig), false,
                "SaveData", $"Saved: Port={_item.Port} Https={_item.UseHttps} Enable={_item.LprEnable} Addr={_item.LprServerAddress}");
        }
        #endregion

        #region <<< Event Handlers >>>
        /// <summary>
        /// Every keystroke marks the form as edited, even an invalid one. An invalid port also
        /// clears the URL, so CheckData then fails on both the port and the URL.
        /// </summary>
        private void textHttpsPort_TextChanged(object sender, EventArgs e)
        {
            if (_loading)
            {
                return;
            }

            ChangeData();

            string portStr = textHttpsPort.Text.Trim();
            if (string.IsNullOrEmpty(portStr))
            {
                ShowPortError(true);
                textLprUrl.Text = string.Empty;
                return;
            }

            // Examples: "80" is below 1024 and "abc" fails to parse, so both show the error;
            // "8443" passes.
            if (!int.TryParse(portStr, out int port) || port < PortMin || port > PortMax)
            {
                ShowPortError(true);
                textLprUrl.Text = string.Empty;
                return;
            }

            ShowPortError(false);
            UpdateListeningUrl();
        }

        private void toggleHttpsUse_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading)
            {
                return;
            }
            ChangeData();
            // The scheme in the URL follows the toggle.
            UpdateListeningUrl();
        }

        private void comboLprAddr_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_loading)
            {
                return;
            }
            ChangeData();
            // The URL host follows the selected address.
            UpdateListeningUrl();
        }

        private void control_DataChanged(object sender, EventArgs e)
        {
            if (_loading)
            {
                return;
            }
            ChangeData();
        }

        private void textLprUser_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == ':')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Example: "ab:c" with the caret at 4 becomes "abc" with the caret at min(4, 3) = 3. This
        /// handler does not check _loading, so assignments made in code also call ChangeData.
        /// </summary>
        private void textLprUser_FilterColon(object sender, EventArgs e)
        {
            if (_filteringLprUser)
            {
                return;
            }
            if (textLprUser.Text.Contains(":"))
            {
                _filteringLprUser = true;
                int pos = textLprUser.SelectionStart;
                textLprUser.Text = textLprUser.Text.Replace(":", "");
                textLprUser.SelectionStart = Math.Min(pos, textLprUser.Text.Length);
                _filteringLprUser = false;
            }
            ChangeData();
        }

        /// <summary>
        /// Offers only cameras whose MsType is "LPR", starting from the current selection and with
        /// the all-cameras option. The form is marked edited after the dialog in every case; the
        /// warning is cleared here but never set.
        /// </summary>
        private void buttonLprDevice_MouseClick(object sender, MouseEventArgs e)
        {
            Dictionary<Guid, Item> dic = new Dictionary<Guid, Item>();
            Dictionary<Guid, MsCam> src = DeviceAssistant.Instance?.AllMsCams;
            if (src != null)
            {
                foreach (KeyValuePair<Guid, MsCam> kp in src)
                {
                    if (kp.Value.MsType != "LPR")
                    {
                        continue;
                    }
                    dic.Add(kp.Key, kp.Value);
                }
            }

            _camsLprSelected = Base.SelectDevice(FindForm(), _camsLprSelected, dic, Base.AllCamerasName);
            textLprDevice.Text = Base.GetDeviceStr(_camsLprSelected);
            if (_camsLprSelected != null && _camsLprSelected.Count > 0)
            {
                ShowLprDeviceWarn(false);
            }
            ChangeData();
        }

        /// <summary>
        /// CheckData is run again here because Save may be clicked without going through the
        /// control's Save method.
        /// </summary>
        private void buttonSave_MouseClick(object sender, MouseEventArgs e)
        {
            if (!buttonSave.Enable || !CheckData())
            {
                return;
            }
            SaveDataAsync(false);
        }

        /// <summary>
        /// Disables Save at once so a second click is ignored. It reads every control value on the
        /// UI thread, because the background task must not touch controls. Local storage is written
        /// only after the server accepts, and any failure re-enables Save through ChangeData so the
        /// user can retry.
        /// </summary>
        private void SaveDataAsync(bool sendSave = false)
        {
            if (!buttonSave.Enable)
            {
                return;
            }
            buttonSave.Enable = false;

            // Capture form values
            string lprUrl = textLprUrl.Text?.Trim();
            string lprUser = textLprUser.Text?.Trim() ?? "";
            string lprPassword = textLprPassword.Text?.Trim() ?? "";
            // A port that does not parse is sent as 0.
            int lprPort = int.TryParse(textHttpsPort.Text.Trim(), out int p) ? p : 0;
            bool lprUseHttps = toggleHttpsUse.Checked;
            bool lprEnable = toggleLprEnable.Checked;
            string lprServerAddress = comboLprAddr.SelectedItem?.ToString() ?? string.Empty;
            string lprDevs = Base.GetDeviceId(_camsLprSelected);

            // Send to server in background
            Task.Run(() =>
            {
                try
                {
                    // A null reply means success; any other value is a message to show the user.
                    string saveReply = RequestSetLpr(lprPort, lprUseHttps, lprEnable,
                        lprUser, lprPassword, MaxTimeout);

                    if (saveReply != null)
                    {
                        Base.SafeInvoke(this, () =>
                        {
                            ChangeData(true);
                            Notify.Show(this, saveReply, "Error", MsImage.Png24PromptFail);
                        });
                        return;
                    }

                    Base.SafeInvoke(this, () =>
                    {
                        SaveData(lprPort, lprUseHttps, lprEnable,
                            lprServerAddress, lprUser, lprPassword, lprDevs);
                        Notify.Show(this, "Save Configuration successful!", "Success", MsImage.Png24PromptSuc);
                        if (sendSave)
                        {
                            // Runs only when the caller passes sendSave as true, and only after a
                            // successful save.
                            PulginConfigControl.Instance?.SendSave(FindForm());
                        }
                    });
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log(nameof(PluginPropConfig), true,
                        "SaveDataAsync", $"Unhandled error in background save: {ex.Message}");
                    Base.SafeInvoke(this, () =>
                    {
                        ChangeData(true);
                        Notify.Show(this, $"Save failed: {ex.Message}", "Error", MsImage.Png24PromptFail);
                    });
                }
            });
        }

        /// <summary>
        /// Sends port, scheme, enable flag, user and password as JSON strings; bool.ToString gives
        /// "True" or "False", so port 8443 with HTTPS sends "port":"8443","useHttps":"True". The
        /// server address and device list are not sent; they are kept only in the local item.
        /// </summary>
        private static string RequestSetLpr(int port, bool useHttps, bool lprEnable,
            string lprUser, string lprPassword, int timeoutMs)
        {
            try
            {
                var jb = new JsonBuilder();
                jb.AppendKeyStringEscaped("port", port.ToString());
                jb.AppendKeyStringEscaped("useHttps", useHttps.ToString());
                jb.AppendKeyStringEscaped("enable", lprEnable.ToString());
                jb.AppendKeyStringEscaped("user", lprUser ?? "");
                jb.AppendKeyStringEscaped("pass", lprPassword ?? "");

                ServerTransport.ServerResponse response = ServerTransport.Send(new ServerTransport.ServerRequest
                {
                    Service = "SetLpr",
                    Body = jb.ToJson()
                }, timeoutMs);

                if (response == null || response.StatusCode != 200)
                {
                    string body = response?.Body;
                    // When the server gives no body, a message with the status code is used
                    // instead, so the caller never gets an empty error.
                    if (string.IsNullOrEmpty(body))
                    {
                        body = $"SetLpr failed: status={response?.StatusCode}";
                    }
                    EnvironmentManager.Instance.Log("PluginPropConfig", true,
                        "RequestSetLpr", body);
                    return body;
                }

                return null;
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log("PluginPropConfig", true,
                    "RequestSetLpr", $"Error: {ex.Message}");
                // Any exception, including a timeout from ServerTransport.Send, becomes this fixed
                // message.
                return "Unable to connect to event server.";
            }
        }

        /// <summary>
        /// Re-validates first. It returns with Sync still enabled when no cameras are known.
        /// Otherwise it disables Sync until the background work ends, when the finally block
        /// re-enables it.
        /// </summary>
        private void buttonSync_MouseClick(object sender, MouseEventArgs e)
        {
            if (!buttonSync.Enable)
            {
                return;
            }

            if (!CheckData())
            {
                return;
            }

            Dictionary<Guid, MsCam> dicCams = DeviceAssistant.Instance?.AllMsCams;
            if (dicCams == null || dicCams.Count == 0)
            {
                return;
            }

            buttonSync.Enable = false;
            textSyncResult.Text = "";
            textSyncResult.Visible = true;

            // Capture form values for async sync
            string lprUrl = textLprUrl.Text?.Trim() ?? "";
            string lprUser = textLprUser.Text?.Trim() ?? "";
            string lprPassword = textLprPassword.Text?.Trim() ?? "";
            bool lprEnable = toggleLprEnable.Checked;

            // Build LPR cams dictionary
            var lprCams = new Dictionary<Guid, MsCam>();
            // _camsLprSelected is non-null here because CheckData returns true only when it has at
            // least one entry.
            if (_camsLprSelected.Any(c => c.CameraId == Base.AllCamerasGuid))
            {
                Dictionary<Guid, MsCam> allCams = DeviceAssistant.Instance?.AllMsCams;
                if (allCams != null)
                {
                    foreach (KeyValuePair<Guid, MsCam> kp in allCams)
                    {
                        MsCam cam = kp.Value;
                        if (cam.MsType == "LPR")
                        {
                            lprCams[cam.CameraId] = cam;
                        }
                    }
                }
            }
            else
            {
                foreach (MsCam cam in _camsLprSelected)
                {
                    lprCams[cam.CameraId] = cam;
                }
            }

            // Sync in background
            Task.Run(async () =>
            {
                try
                {
                    var tasks = new List<Task>();

                    foreach (KeyValuePair<Guid, MsCam> kp in dicCams)
                    {
                        MsCam cam = kp.Value;
                        // Every known camera is synced, but it gets LPR settings only when LPR is
                        // enabled and the camera is in lprCams.
                        bool isLpr = lprEnable && lprCams.ContainsKey(cam.CameraId);
                        tasks.Add(SyncCams(kp.Value, isLpr, lprUrl, lprUser, lprPassword));
                    }

                    // SyncCams catches its own errors, so one camera that fails does not stop the
                    // others.
                    await Task.WhenAll(tasks);
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log(nameof(PluginPropConfig), true,
                        "AsyncData", $"Unhandled error in background save: {ex.Message}");
                }
                finally
                {
                    Base.SafeInvoke(this, new System.Action(() => buttonSync.Enable = true));
                }
            });
        }

        /// <summary>
        /// Calls SyncVmsCompatibleToCam for every camera. For LPR cameras it then runs the config
        /// and template syncs concurrently and adds one summary line. Non-LPR cameras wait on an
        /// empty task list, which completes at once, and write no line.
        /// </summary>
        private async Task SyncCams(MsCam cam, bool isLpr,
            string lprUrl, string lprUser, string lprPassword)
        {
            try
            {
                List<Task<bool>> syncTasks = new List<Task<bool>>();
                Base.SyncVmsCompatibleToCam(cam);
                if (isLpr)
                {
                    syncTasks.Add(Base.SyncLprConfigToCam(cam, lprUrl, lprUser, lprPassword));
                    syncTasks.Add(Base.SyncLprTemplateToCam(cam));
                }

                // results[0] is the config sync and results[1] the template sync, in the order
                // they were added.
                bool[] results = await Task.WhenAll(syncTasks);
                var succeed = new List<string>();
                var failed = new List<string>();
                if (isLpr)
                {
                    if (results[0])
                    {
                        succeed.Add("Lpr Config");
                    }
                    else
                    {
                        failed.Add("Lpr Config");
                    }

                    if (results[1])
                    {
                        succeed.Add("Lpr Template");
                    }
                    else
                    {
                        failed.Add("Lpr Template");
                    }

                    // Lines are appended in the order the cameras finish. For example, a config
                    // success with a template failure reports "Lpr Config configuration succeed;
                    // Lpr Template configuration failed".
                    Base.SafeInvoke(this, () =>
                    {
                        if (failed.Count == 0)
                        {
                            textSyncResult.Text += $"{cam.Name}: Synchronize succeed.\r\n";
                        }
                        else if (succeed.Count == 0)
                        {
                            textSyncResult.Text += $"{cam.Name}: Communication failed.\r\n";
                        }
                        else
                        {
                            textSyncResult.Text += $"{cam.Name}: {string.Join(", ", succeed)} configuration succeed; {string.Join(", ", failed)} configuration failed.\r\n";
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(nameof(PluginPropConfig), true,
                    "SyncCams", $"Sync Cams:{cam.Name} error: {ex.Message}");
            }
        }
        #endregion

        #region <<< Designer >>>
        private IContainer components = null;
        private Label labelHttpsPort8;
        private Label labelHttpsPort;
        private MsBorderedTextBox textHttpsPort;
        private Label warnHttpsPort;
        private Label labelHttpsUse;
        private MsToggleButton toggleHttpsUse;
        private Label labelTitleLpr;
        private Label labelLprEnable;
        private MsToggleButton toggleLprEnable;
        private Label labelLprAddr;
        private ComboBox comboLprAddr;
        private Label labelLprUrl;
        private PictureBox pictureLprUrlInfo;
        private MsBorderedTextBox textLprUrl;
        private Label warnLprUrl;
        private Label labelLprUser;
        private MsBorderedTextBox textLprUser;
        private Label warnLprUser;
        private Label labelLprPassword;
        private MsPasswordBox textLprPassword;
        private Label warnLprPassword;
        private Label labelTitleSync;
        private Label labelLprDevice8;
        private Label labelLprDevice;
        private MsBorderedTextBox textLprDevice;
        private Button buttonLprDevice;
        private Label warnLprDevice;
        private MsButtonMain buttonSave;
        private MsButtonSecond buttonSync;
        private MsBorderedRichTextBox textSyncResult;

        /// <summary>
        /// The tooltip is not held in components, so it is disposed here separately.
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
        /// Creates and lays out the controls. Only the button MouseClick handlers are wired here;
        /// the constructor wires the rest. User name and password are limited to 31 and 15
        /// characters.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureLprUrlInfo = new PictureBox();
            this.labelHttpsPort8 = new Label();
            this.labelHttpsPort = new Label();
            this.labelLprAddr = new Label();
            this.comboLprAddr = new ComboBox();
            this.labelLprUrl = new Label();
            this.labelHttpsUse = new Label();
            this.labelTitleLpr = new Label();
            this.labelLprEnable = new Label();
            this.labelLprUser = new Label();
            this.labelLprPassword = new Label();
            this.labelTitleSync = new Label();
            this.textLprPassword = new MsPasswordBox();
            this.textLprUser = new MsBorderedTextBox();
            this.textHttpsPort = new MsBorderedTextBox();
            this.textLprUrl = new MsBorderedTextBox();
            this.toggleHttpsUse = new MsToggleButton();
            this.toggleLprEnable = new MsToggleButton();
            this.buttonSave = new MsButtonMain();
            this.warnHttpsPort = new Label();
            this.labelLprDevice = new Label();
            this.textLprDevice = new MsBorderedTextBox();
            this.buttonLprDevice = new Button();
            this.warnLprUrl = new Label();
            this.warnLprUser = new Label();
            this.warnLprPassword = new Label();
            this.buttonSync = new MsButtonSecond();
            this.textSyncResult = new MsBorderedRichTextBox();
            this.warnLprDevice = new Label();
            this.labelLprDevice8 = new Label();
            ((ISupportInitialize)this.pictureLprUrlInfo).BeginInit();
            this.SuspendLayout();
            // 
            // pictureLprUrlInfo
            // 
            this.pictureLprUrlInfo.Location = new Point(212, 225);
            this.pictureLprUrlInfo.Name = "pictureLprUrlInfo";
            this.pictureLprUrlInfo.Size = new Size(24, 24);
            this.pictureLprUrlInfo.TabIndex = 2;
            this.pictureLprUrlInfo.TabStop = false;
            // 
            // labelHttpsPort8
            // 
            this.labelHttpsPort8.AutoSize = true;
            this.labelHttpsPort8.ForeColor = Color.Red;
            this.labelHttpsPort8.Location = new Point(112, 150);
            this.labelHttpsPort8.Name = "labelHttpsPort8";
            this.labelHttpsPort8.Size = new Size(13, 15);
            this.labelHttpsPort8.TabIndex = 36;
            this.labelHttpsPort8.Text = "*";
            // 
            // labelHttpsPort
            // 
            this.labelHttpsPort.AutoSize = true;
            this.labelHttpsPort.Location = new Point(122, 150);
            this.labelHttpsPort.Name = "labelHttpsPort";
            this.labelHttpsPort.Size = new Size(88, 15);
            this.labelHttpsPort.TabIndex = 3;
            this.labelHttpsPort.Text = "HTTP(S) Port";
            // 
            // labelLprAddr
            // 
            this.labelLprAddr.AutoSize = true;
            this.labelLprAddr.Location = new Point(105, 110);
            this.labelLprAddr.Name = "labelLprAddr";
            this.labelLprAddr.Size = new Size(105, 15);
            this.labelLprAddr.TabIndex = 7;
            this.labelLprAddr.Text = "Server Address";
            // 
            // comboLprAddr
            // 
            this.comboLprAddr.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboLprAddr.FormattingEnabled = true;
            this.comboLprAddr.Location = new Point(247, 107);
            this.comboLprAddr.Name = "comboLprAddr";
            this.comboLprAddr.Size = new Size(432, 23);
            this.comboLprAddr.TabIndex = 8;
            // 
            // labelLprUrl
            // 
            this.labelLprUrl.AutoSize = true;
            this.labelLprUrl.Location = new Point(116, 230);
            this.labelLprUrl.Name = "labelLprUrl";
            this.labelLprUrl.Size = new Size(94, 15);
            this.labelLprUrl.TabIndex = 31;
            this.labelLprUrl.Text = "Listening URL";
            // 
            // labelHttpsUse
            // 
            this.labelHttpsUse.AutoSize = true;
            this.labelHttpsUse.Location = new Point(133, 190);
            this.labelHttpsUse.Name = "labelHttpsUse";
            this.labelHttpsUse.Size = new Size(77, 15);
            this.labelHttpsUse.TabIndex = 37;
            this.labelHttpsUse.Text = "Use HTTPS";
            // 
            // labelTitleLpr
            // 
            this.labelTitleLpr.AutoSize = true;
            this.labelTitleLpr.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.labelTitleLpr.Location = new Point(40, 30);
            this.labelTitleLpr.Name = "labelTitleLpr";
            this.labelTitleLpr.Size = new Size(97, 15);
            this.labelTitleLpr.TabIndex = 38;
            this.labelTitleLpr.Text = "LPR Listening";
            // 
            // labelLprEnable
            // 
            this.labelLprEnable.AutoSize = true;
            this.labelLprEnable.Location = new Point(159, 70);
            this.labelLprEnable.Name = "labelLprEnable";
            this.labelLprEnable.Size = new Size(51, 15);
            this.labelLprEnable.TabIndex = 39;
            this.labelLprEnable.Text = "Enable";
            // 
            // labelLprUser
            // 
            this.labelLprUser.AutoSize = true;
            this.labelLprUser.Location = new Point(130, 270);
            this.labelLprUser.Name = "labelLprUser";
            this.labelLprUser.Size = new Size(80, 15);
            this.labelLprUser.TabIndex = 40;
            this.labelLprUser.Text = "User Name";
            // 
            // labelLprPassword
            // 
            this.labelLprPassword.AutoSize = true;
            this.labelLprPassword.Location = new Point(141, 310);
            this.labelLprPassword.Name = "labelLprPassword";
            this.labelLprPassword.Size = new Size(69, 15);
            this.labelLprPassword.TabIndex = 42;
            this.labelLprPassword.Text = "Password";
            // 
            // labelTitleSync
            // 
            this.labelTitleSync.AutoSize = true;
            this.labelTitleSync.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.labelTitleSync.Location = new Point(40, 350);
            this.labelTitleSync.Name = "labelTitleSync";
            this.labelTitleSync.Size = new Size(218, 15);
            this.labelTitleSync.TabIndex = 44;
            this.labelTitleSync.Text = "Allow optimize camera settings";
            // 
            // textLprPassword
            // 
            this.textLprPassword.BackColor = SystemColors.Window;
            this.textLprPassword.BorderColor = Color.Black;
            this.textLprPassword.Location = new Point(247, 308);
            this.textLprPassword.MaxLength = 15;
            this.textLprPassword.Name = "textLprPassword";
            this.textLprPassword.Size = new Size(432, 23);
            this.textLprPassword.TabIndex = 43;
            // 
            // textLprUser
            // 
            this.textLprUser.BackColor = SystemColors.Window;
            this.textLprUser.BorderColor = Color.Black;
            this.textLprUser.BorderStyle = BorderStyle.FixedSingle;
            this.textLprUser.BorderWidth = 1;
            this.textLprUser.Location = new Point(247, 268);
            this.textLprUser.MaxLength = 31;
            this.textLprUser.Name = "textLprUser";
            this.textLprUser.Size = new Size(432, 23);
            this.textLprUser.TabIndex = 41;
            // 
            // textHttpsPort
            // 
            this.textHttpsPort.BackColor = SystemColors.Window;
            this.textHttpsPort.BorderColor = Color.Black;
            this.textHttpsPort.BorderStyle = BorderStyle.FixedSingle;
            this.textHttpsPort.BorderWidth = 1;
            this.textHttpsPort.Location = new Point(247, 148);
            this.textHttpsPort.Name = "textHttpsPort";
            this.textHttpsPort.Size = new Size(432, 23);
            this.textHttpsPort.TabIndex = 4;
            // 
            // textLprUrl
            // 
            this.textLprUrl.BackColor = SystemColors.Window;
            this.textLprUrl.BorderColor = Color.Black;
            this.textLprUrl.BorderStyle = BorderStyle.FixedSingle;
            this.textLprUrl.BorderWidth = 1;
            this.textLprUrl.Enabled = false;
            this.textLprUrl.Location = new Point(247, 228);
            this.textLprUrl.Name = "textLprUrl";
            this.textLprUrl.ReadOnly = true;
            this.textLprUrl.Size = new Size(432, 23);
            this.textLprUrl.TabIndex = 32;
            // 
            // toggleHttpsUse
            // 
            this.toggleHttpsUse.BackColor = Color.Transparent;
            this.toggleHttpsUse.Cursor = Cursors.Hand;
            this.toggleHttpsUse.Location = new Point(247, 187);
            this.toggleHttpsUse.Name = "toggleHttpsUse";
            this.toggleHttpsUse.Size = new Size(36, 18);
            this.toggleHttpsUse.TabIndex = 47;
            this.toggleHttpsUse.Text = "msToggleButton1";
            // 
            // toggleLprEnable
            // 
            this.toggleLprEnable.BackColor = Color.Transparent;
            this.toggleLprEnable.Cursor = Cursors.Hand;
            this.toggleLprEnable.Location = new Point(247, 70);
            this.toggleLprEnable.Name = "toggleLprEnable";
            this.toggleLprEnable.Size = new Size(36, 18);
            this.toggleLprEnable.TabIndex = 48;
            this.toggleLprEnable.Text = "msToggleButton2";
            // 
            // buttonSave
            // 
            this.buttonSave.BackColor = Color.FromArgb(60, 159, 230);
            this.buttonSave.BorderColor = Color.Black;
            this.buttonSave.BorderWidth = 0;
            this.buttonSave.Enable = true;
            this.buttonSave.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.buttonSave.ForeColor = Color.White;
            this.buttonSave.Location = new Point(244, 450);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(112, 32);
            this.buttonSave.TabIndex = 49;
            this.buttonSave.Text = "Save";
            this.buttonSave.TextAlign = ContentAlignment.MiddleCenter;
            this.buttonSave.MouseClick += new MouseEventHandler(this.buttonSave_MouseClick);
            // 
            // warnHttpsPort
            // 
            this.warnHttpsPort.AutoSize = true;
            this.warnHttpsPort.ForeColor = Color.Red;
            this.warnHttpsPort.Location = new Point(244, 172);
            this.warnHttpsPort.Name = "warnHttpsPort";
            this.warnHttpsPort.Size = new Size(171, 15);
            this.warnHttpsPort.TabIndex = 50;
            this.warnHttpsPort.Text = "Please input 1024~65535";
            // 
            // labelLprDevice
            // 
            this.labelLprDevice.AutoSize = true;
            this.labelLprDevice.Location = new Point(53, 390);
            this.labelLprDevice.Name = "labelLprDevice";
            this.labelLprDevice.Size = new Size(157, 15);
            this.labelLprDevice.TabIndex = 51;
            this.labelLprDevice.Text = "LPR HTTP Post Settings";
            // 
            // textLprDevice
            // 
            this.textLprDevice.BackColor = SystemColors.Window;
            this.textLprDevice.BorderColor = Color.Black;
            this.textLprDevice.BorderStyle = BorderStyle.FixedSingle;
            this.textLprDevice.BorderWidth = 1;
            this.textLprDevice.Location = new Point(247, 388);
            this.textLprDevice.Name = "textLprDevice";
            this.textLprDevice.ReadOnly = true;
            this.textLprDevice.Size = new Size(432, 23);
            this.textLprDevice.TabIndex = 52;
            // 
            // buttonLprDevice
            // 
            this.buttonLprDevice.Location = new Point(685, 388);
            this.buttonLprDevice.Name = "buttonLprDevice";
            this.buttonLprDevice.Size = new Size(117, 23);
            this.buttonLprDevice.TabIndex = 53;
            this.buttonLprDevice.Text = "Select ...";
            this.buttonLprDevice.UseVisualStyleBackColor = true;
            this.buttonLprDevice.MouseClick += new MouseEventHandler(this.buttonLprDevice_MouseClick);
            // 
            // warnLprUrl
            // 
            this.warnLprUrl.AutoSize = true;
            this.warnLprUrl.ForeColor = Color.Red;
            this.warnLprUrl.Location = new Point(244, 252);
            this.warnLprUrl.Name = "warnLprUrl";
            this.warnLprUrl.Size = new Size(190, 15);
            this.warnLprUrl.TabIndex = 56;
            this.warnLprUrl.Text = "No available server address!";
            // 
            // warnLprUser
            // 
            this.warnLprUser.AutoSize = true;
            this.warnLprUser.ForeColor = Color.Red;
            this.warnLprUser.Location = new Point(244, 292);
            this.warnLprUser.Name = "warnLprUser";
            this.warnLprUser.Size = new Size(241, 15);
            this.warnLprUser.TabIndex = 57;
            this.warnLprUser.Text = "Please input the correct User Name!";
            // 
            // warnLprPassword
            // 
            this.warnLprPassword.AutoSize = true;
            this.warnLprPassword.ForeColor = Color.Red;
            this.warnLprPassword.Location = new Point(244, 332);
            this.warnLprPassword.Name = "warnLprPassword";
            this.warnLprPassword.Size = new Size(234, 15);
            this.warnLprPassword.TabIndex = 58;
            this.warnLprPassword.Text = "Please input the correct Password! ";
            // 
            // buttonSync
            // 
            this.buttonSync.BackColor = Color.White;
            this.buttonSync.BorderColor = Color.FromArgb(200, 207, 213);
            this.buttonSync.BorderWidth = 1;
            this.buttonSync.Enable = true;
            this.buttonSync.Font = new Font("等线", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.buttonSync.ForeColor = Color.Black;
            this.buttonSync.Location = new Point(379, 450);
            this.buttonSync.Name = "buttonSync";
            this.buttonSync.Size = new Size(196, 32);
            this.buttonSync.TabIndex = 59;
            this.buttonSync.Text = "Synchronize Now";
            this.buttonSync.TextAlign = ContentAlignment.MiddleCenter;
            this.buttonSync.MouseClick += new MouseEventHandler(this.buttonSync_MouseClick);
            // 
            // textSyncResult
            // 
            this.textSyncResult.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textSyncResult.BackColor = Color.White;
            this.textSyncResult.BorderColor = Color.DarkGray;
            this.textSyncResult.BorderStyle = BorderStyle.FixedSingle;
            this.textSyncResult.BorderWidth = 1;
            this.textSyncResult.Location = new Point(247, 500);
            this.textSyncResult.Name = "textSyncResult";
            this.textSyncResult.ReadOnly = true;
            this.textSyncResult.Size = new Size(555, 240);
            this.textSyncResult.TabIndex = 60;
            this.textSyncResult.Text = "";
            // 
            // warnLprDevice
            // 
            this.warnLprDevice.AutoSize = true;
            this.warnLprDevice.ForeColor = Color.Red;
            this.warnLprDevice.Location = new Point(244, 412);
            this.warnLprDevice.Name = "warnLprDevice";
            this.warnLprDevice.Size = new Size(209, 15);
            this.warnLprDevice.TabIndex = 61;
            this.warnLprDevice.Text = "Please select source device first";
            // 
            // labelLprDevice8
            // 
            this.labelLprDevice8.AutoSize = true;
            this.labelLprDevice8.ForeColor = Color.Red;
            this.labelLprDevice8.Location = new Point(42, 390);
            this.labelLprDevice8.Name = "labelLprDevice8";
            this.labelLprDevice8.Size = new Size(13, 15);
            this.labelLprDevice8.TabIndex = 62;
            this.labelLprDevice8.Text = "*";
            // 
            // PluginPropConfig
            // 
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = Color.White;
            this.Controls.Add(this.labelLprDevice8);
            this.Controls.Add(this.warnLprDevice);
            this.Controls.Add(this.textSyncResult);
            this.Controls.Add(this.buttonSync);
            this.Controls.Add(this.warnLprPassword);
            this.Controls.Add(this.warnLprUser);
            this.Controls.Add(this.warnLprUrl);
            this.Controls.Add(this.labelLprDevice);
            this.Controls.Add(this.textLprDevice);
            this.Controls.Add(this.buttonLprDevice);
            this.Controls.Add(this.warnHttpsPort);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.toggleLprEnable);
            this.Controls.Add(this.labelTitleSync);
            this.Controls.Add(this.labelLprPassword);
            this.Controls.Add(this.textLprPassword);
            this.Controls.Add(this.labelLprUser);
            this.Controls.Add(this.textLprUser);
            this.Controls.Add(this.labelLprEnable);
            this.Controls.Add(this.labelTitleLpr);
            this.Controls.Add(this.labelHttpsUse);
            this.Controls.Add(this.labelHttpsPort8);
            this.Controls.Add(this.labelHttpsPort);
            this.Controls.Add(this.textHttpsPort);
            this.Controls.Add(this.labelLprUrl);
            this.Controls.Add(this.textLprUrl);
            this.Controls.Add(this.labelLprAddr);
            this.Controls.Add(this.comboLprAddr);
            this.Controls.Add(this.toggleHttpsUse);
            this.Controls.Add(this.pictureLprUrlInfo);
            this.Font = new Font("等线", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.MinimumSize = new Size(900, 800);
            this.Name = "PluginPropConfig";
            this.Size = new Size(900, 800);
            ((ISupportInitialize)this.pictureLprUrlInfo).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
