/*
 * Lists the cameras known to the device assistant in a tree, grouped by camera group folders, with
 * a search box that filters them by name, model, address or MAC. A right-hand panel shows a text
 * message, a shared upgrade control, or the selected camera's web page in an embedded WebView2
 * browser. FillContent and every search edit rebuild the tree through ResetIpcList then
 * ShowIpcList, and filterSearch reads the searchText those edits store. Every right-hand view
 * first clears panelMain and then adds its own control. Hover tooltips are tracked through
 * toolTipNode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Forms;

using RalvaRio;
using ObjectMetadata.Background;
using ObjectMetadata.Common;

using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.UI;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace ObjectMetadata.Admin
{
    /// <summary>
    /// Hosts the camera list and the per-camera configuration page inside the MsNodeControl frame.
    /// </summary>
    public class CameraItemControl : MsNodeControl
    {
        /// <summary>
        /// Root of the tree; every group and camera node hangs below it, and AfterSelect compares
        /// its Text to recognise a click on the root.
        /// </summary>
        private TreeNode nodeIpcList;
        /// <summary>
        /// Node whose tooltip is currently shown, so repeated mouse moves over the same node don't
        /// re-show the tip.
        /// </summary>
        private TreeNode toolTipNode;
        /// <summary>
        /// Static, so one upgrade control is created on the first root selection and reused by
        /// every instance afterwards.
        /// </summary>
        private static CameraUpgradeControl controlUpgrade;
        /// <summary>
        /// Message view, created lazily by ResetIpcWeb and reused for every later message.
        /// </summary>
        private RichTextBox textBrowser;
        /// <summary>
        /// Browser for the current camera; a new one replaces it on each selection, and the init
        /// completion handler compares against it.
        /// </summary>
        private WebView2 chromeBrowser;
        
        /// <summary>
        /// Runtime detection result: null until the first check, then kept for the life of the
        /// process, so a runtime installed later is only seen after a restart.
        /// </summary>
        private static bool? _isWebView2Available = null;
        private static string _webView2Version = null;
        
        #region Search Placeholder

        private const string SearchPlaceholder = "Device Name,Model,Address,Mac";
        /// <summary>
        /// Trimmed, lower-cased filter; empty means every camera is listed.
        /// </summary>
        private string searchText = "";
        /// <summary>
        /// True while the box shows the placeholder, so TextChanged ignores that text instead of
        /// filtering by it.
        /// </summary>
        private bool isPlaceholder = true;

        #endregion

        /// <summary>
        /// Per-attempt ping timeout in ms; with three attempts an unreachable camera delays
        /// SetIpcWeb by roughly 3 × 120 = 360 ms.
        /// </summary>
        private const int PingTimeoutMs = 120;
        
        private ToolTip toolTip;
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Panel panelSearch;
        private Label labelSearch;
        private TextBox textSearch;
        private PictureBox picSearchCancel;
        private MsTreeView treeIpcList;
        private TextBox textMain;
        private Panel panelMain;

        public CameraItemControl() {
            InitializeComponent();

            // Created here rather than through components, so Close and Dispose can dispose it and
            // set it to null.
            toolTip = new ToolTip();

            ShowPlaceholder();
            picSearchCancel.BackgroundImage = MsImage.Png24Close;
            picSearchCancel.BackgroundImageLayout = ImageLayout.Stretch;
            toolTip?.SetToolTip(picSearchCancel, "Clear");
            // Without the shared image list the nodes are shown without icons.
            if (Util.ImageList != null) {
                treeIpcList.ImageList = Util.ImageList;
            }

            string app = "Camera Assistant";
            // The manufacturer prefix is added only when r_oem is 0, the same condition that
            // enables the upgrade view in AfterSelect.
            if (VersionInfo.r_oem == 0) {
                app = RalvaRio.Common.ManufacturerName + " Camera Assistant";
            }
            nodeIpcList = new TreeNode(app);
            nodeIpcList.ImageIndex = nodeIpcList.SelectedImageIndex = Util.ServerIconIx;
            treeIpcList.Nodes.Add(nodeIpcList);
        }
        
        /// <summary>
        /// Calls Check(false) on the assistant before its camera dictionary is read, then rebuilds
        /// the tree inside one BeginUpdate/EndUpdate batch.
        /// </summary>
        public override void FillContent() {
            DeviceAssistant assistant = DeviceAssistant.Instance;
            assistant?.Check(false);

            treeIpcList.BeginUpdate();
            // Clearing first lets TextChanged, still live while the placeholder is off, reset
            // searchText to empty; ShowPlaceholder then sets the flag before its own text change.
            textSearch.Clear();
            ShowPlaceholder();
            ResetIpcList();
            ResetIpcWeb(null);
            ShowIpcList();
            // With no selected node, AfterSelect does not replace the default prompt set just
            // above.
            treeIpcList.SelectedNode = null;
            treeIpcList.EndUpdate();
        }
        
        /// <summary>
        /// Clears panelMain first, so the browser and text view are detached before they are
        /// disposed, then disposes the control itself; the shared upgrade control is only detached.
        /// </summary>
        public override void Close() {
            if (toolTip != null) {
                toolTip.Dispose();
                toolTip = null;
            }

            panelMain.Controls.Clear();

            if (chromeBrowser != null) {
                chromeBrowser.Dispose();
                chromeBrowser = null;
            }

            if (textBrowser != null) {
                textBrowser.Dispose();
                textBrowser = null;
            }

            this.Dispose();
        }

        /// <summary>
        /// Clears the placeholder on focus, so typing starts in an empty box.
        /// </summary>
        private void textSearch_Enter(object sender, EventArgs e) {
            if (isPlaceholder) {
                HidePlaceholder();
            }
        }

        /// <summary>
        /// Puts the placeholder back only if the box holds nothing but whitespace; real filter text
        /// is kept.
        /// </summary>
        private void textSearch_Leave(object sender, EventArgs e) {
            if (string.IsNullOrWhiteSpace(textSearch.Text)) {
                ShowPlaceholder();
            }
        }

        /// <summary>
        /// The flag is set before Text changes, so the TextChanged raised by that assignment
        /// returns early and the placeholder never becomes a filter.
        /// </summary>
        private void ShowPlaceholder() {
            isPlaceholder = true;
            textSearch.Text = SearchPlaceholder;
            textSearch.ForeColor = System.Drawing.Color.Gray;
            textSearch.Font = new System.Drawing.Font("等线", 9F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
        }

        /// <summary>
        /// The flag is cleared before the text is emptied, so that TextChanged runs and rebuilds
        /// the list with an empty filter.
        /// </summary>
        private void HidePlaceholder() {
            isPlaceholder = false;
            textSearch.Text = "";
            textSearch.ForeColor = System.Drawing.Color.Black;
            textSearch.Font = new System.Drawing.Font("等线", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
        }

        private void textSearch_TextChanged(object sender, EventArgs e) {
            if (isPlaceholder) {
                return;
            }

            this.searchText = textSearch.Text;
            // For example " Cam1 " becomes "cam1", and an all-space entry becomes "" (no filter).
            this.searchText = string.IsNullOrWhiteSpace(this.searchText)? "" : this.searchText.Trim().ToLower();
            treeIpcList.BeginUpdate();
            ResetIpcList();
            ShowIpcList();
            treeIpcList.EndUpdate();
        }

        private void picSearchCancel_Click(object sender, EventArgs e) {
            textSearch.Clear();
            // Focusing the box raises Enter, which drops the placeholder if it was showing.
            textSearch.Focus();
        }
        
        private void PicSearchCancel_MouseEnter(object sender, EventArgs e) {
            picSearchCancel.BackgroundImage = MsImage.Png24CloseHover;
        }

        private void PicSearchCancel_MouseLeave(object sender, EventArgs e) {
            picSearchCancel.BackgroundImage = MsImage.Png24Close;
        }

        private void treeIpcList_AfterSelect(object sender, TreeViewEventArgs e) {
            // Only camera nodes carry an MsCam in Tag; group nodes have no tag and do nothing.
            if (e.Node.Tag is MsCam msCam) {
                SetIpcWeb(msCam);
            }
            else {
                // The root is recognised by its text and opens the upgrade view only when r_oem is
                // 0.
                if (VersionInfo.r_oem == 0 && e.Node.Text == nodeIpcList.Text) {
                    SetIpcUpgrade();
                }
            }
        }

        private void treeIpcList_MouseMove(object sender, MouseEventArgs e) {
            // MouseMove fires continuously; ShowIpcTip skips the work while the pointer stays on
            // the same node.
            TreeNode node = treeIpcList.GetNodeAt(e.Location);
            ShowIpcTip(node);
        }
        
        private void treeIpcList_MouseLeave(object sender, EventArgs e) {
            var mousePos = MousePosition;
            var treeClientPos = treeIpcList.PointToClient(mousePos);
            
            // The tip stays while the pointer is still inside the tree's client area and is hidden
            // only once the pointer is outside it.
            if (treeIpcList.ClientRectangle.Contains(treeClientPos)) {
                return;
            }
            
            HideIpcTip();
        }

        private void ResetIpcList() {
            nodeIpcList.Nodes.Clear();
            // The removed node can no longer be hovered, so the reference is dropped.
            toolTipNode = null;
        }

        /// <summary>
        /// Adds groups first, then every camera no group claimed, at the root. For example, with
        /// cameras A, B and C where only A is in group G, the tree shows G{A} followed by B and C.
        /// Root-level cameras follow dictionary order and are not sorted.
        /// </summary>
        private void ShowIpcList() {
            DeviceAssistant assistant = DeviceAssistant.Instance;
            Dictionary<Guid, MsCam> allMsCams = assistant?.AllMsCams;
            // With no assistant or no cameras, the root stays empty.
            if (allMsCams == null || allMsCams.Count <= 0) {
                return;
            }

            CameraGroupFolder groups = new CameraGroupFolder();
            // A working copy: addCamera removes each grouped camera from it, so only ungrouped
            // cameras remain for the loop below.
            Dictionary<Guid, MsCam> rootCams = new Dictionary<Guid, MsCam>(allMsCams);
            addGroup(nodeIpcList.Nodes, groups, allMsCams,rootCams);
            foreach (var entry in rootCams) {
                MsCam cam = entry.Value;
                addCamera(nodeIpcList.Nodes, cam.FQID.ObjectId, allMsCams, null);
            }
            // Expanding every node keeps filter matches inside groups visible.
            treeIpcList.ExpandAll();
        }

        /// <summary>
        /// Shows a camera's details just below its node and hides the tip over any other node or
        /// empty space.
        /// </summary>
        private void ShowIpcTip(TreeNode node) {
            if (node?.Tag is MsCam msCam) {
                if(toolTipNode == node){
                    return;
                }

                toolTipNode = node;
                // A stored address that is not an absolute URI is shown as it is stored.
                string url = Uri.TryCreate(msCam.Address, UriKind.Absolute, out Uri uri) ? string.Format("{0}://{1}:{2}", uri.Scheme, uri.Host, uri.Port) : msCam.Address;
                string tip = string.Format(" {0}({1}) \n Model: {2}\n MAC: {3}\n URL: {4}",
                    msCam.Name, msCam.Status, msCam.Model, msCam.MacAddress, url);

                System.Drawing.Rectangle bounds = node.Bounds;
                if (toolTip != null && treeIpcList != null) {
                    toolTip.Show(tip, treeIpcList, bounds.Left, bounds.Bottom + 2);
                }
            }
            else {
                HideIpcTip();
            }
        }
        
        /// <summary>
        /// RemoveAll also strips the cancel icon's tip from the shared ToolTip, so "Clear" is
        /// registered again.
        /// </summary>
        private void HideIpcTip() {
            toolTipNode = null;
            if (toolTip != null && treeIpcList != null) {
                toolTip.Hide(treeIpcList);
                toolTip.RemoveAll();
                toolTip.SetToolTip(picSearchCancel, "Clear");
            }
        }

        /// <summary>
        /// Builds each group node recursively, sorted by name: subgroups first, then the group's
        /// cameras that pass the filter. A group node is added even when nothing under it matched.
        /// Returns the number of camera nodes added, nested ones included.
        /// </summary>
        private int addGroup(TreeNodeCollection nodes, CameraGroupFolder groups, Dictionary<Guid, MsCam> dicCams, Dictionary<Guid, MsCam> rootCams) {
            int count = 0;
            foreach (var group in groups.CameraGroups.OrderBy(i => i.Name)) {
                var node = new TreeNode(group.Name);
                node.ImageIndex = node.SelectedImageIndex = Util.FolderIconIx;

                count += addGroup(node.Nodes, group.CameraGroupFolder, dicCams,rootCams);
                
                foreach (var cam in group.CameraFolder.Cameras.OrderBy(i => i.Name)) {
                    count += addCamera(node.Nodes, cam.Guid, dicCams, rootCams);
                }
                
                nodes.Add(node);
            }
            
            return count;
        }

        /// <summary>
        /// Returns 1 when a node is added, or 0 when the id is unknown to the assistant or the
        /// camera fails the filter. rootCams is null for root-level cameras.
        /// </summary>
        private int addCamera(TreeNodeCollection nodes,Guid camId,Dictionary<Guid, MsCam> dicCams, Dictionary<Guid, MsCam> rootCams) {
            int count = 0;
            if (!dicCams.TryGetValue(camId, out MsCam msCam)) {
                return count;
            }
            
            // Removal happens before filtering, so a grouped camera that fails the filter does not
            // reappear at the root.
            if (rootCams != null && rootCams.ContainsKey(camId)) {
                rootCams.Remove(camId);
            }
            
            string name = msCam.Name;
            // A stored address that is not an absolute URI is searched as it is stored.
            string url = Uri.TryCreate(msCam.Address, UriKind.Absolute, out Uri uri) ? string.Format("{0}://{1}:{2}", uri.Scheme, uri.Host, uri.Port) : msCam.Address;
            
            if (!filterSearch(name, msCam.Model, url, msCam.MacAddress)) {
                return count;
            }
                    
            var node = new TreeNode(name);
            // Tag holds the camera so AfterSelect and ShowIpcTip can tell camera nodes apart and
            // read their details.
            node.ImageIndex = node.SelectedImageIndex = Util.BuiltInItemToImageIndex(msCam);
            node.Tag = msCam;
            nodes.Add(node);
            count++;
            return count;
        }
        
        /// <summary>
        /// With a filter, a camera matches when any field contains it; for example "00:1a" matches
        /// MAC "00:1A:22:…" after lower-casing.
        /// </summary>
        private bool filterSearch(string name, string model, string url, string mac) {
            if (string.IsNullOrEmpty(searchText)) {
                return true;
            }

            return filterSearch(name) || filterSearch(model) || filterSearch(url) || filterSearch(mac);
        }

        private bool filterSearch(string str) {
            // A missing field never matches a non-empty filter.
            if (string.IsNullOrEmpty(str)) {
                return false;
            }

            if (string.IsNullOrEmpty(searchText)) {
                return true;
            }

            str = str.ToLower();
            return str.Contains(this.searchText);
        }
        
        /// <summary>
        /// Asks WebView2 for the installed runtime version with no custom browser folder; an empty
        /// version or any exception counts as not available. The result is cached after the first
        /// call.
        /// </summary>
        private static bool IsWebView2RuntimeAvailable()
        {
            if (_isWebView2Available.HasValue)
            {
                return _isWebView2Available.Value;
            }
            
            try
            {
                _webView2Version = CoreWebView2Environment.GetAvailableBrowserVersionString(null, null);
                _isWebView2Available = !string.IsNullOrEmpty(_webView2Version);
                
                if (_isWebView2Available.Value)
                {
                    EnvironmentManager.Instance.Log(false, "IsWebView2RuntimeAvailable", "WebView2 Runtime detected: " + _webView2Version);
                }
                else
                {
                    EnvironmentManager.Instance.Log(false, "IsWebView2RuntimeAvailable", "WebView2 Runtime not found");
                }
            }
            catch (Exception ex)
            {
                _isWebView2Available = false;
                EnvironmentManager.Instance.Log(false, "IsWebView2RuntimeAvailable", "Failed to detect WebView2 Runtime: " + ex.Message);
            }
            
            return _isWebView2Available.Value;
        }
        
        /// <summary>
        /// Shown in the text view, where DetectUrls turns the address into a link that
        /// TextBrowser_LinkClicked opens.
        /// </summary>
        private void ShowWebView2NotInstalledMessage()
        {
            string message = "WebView2 Runtime is not installed on this system.\n\n" +
                             "To view camera web interface, please download and install the WebView2 Runtime from:\n" +
                             "https://developer.microsoft.com/microsoft-edge/webview2/\n\n" +
                             "After installation, please restart the Management Client.";
            
            ResetIpcWeb(message);
        }
        
        /// <summary>
        /// Replaces the right panel with the text view, passing the work to Base.SafeInvoke with
        /// panelMain. A null info shows the default prompt and resets the header to "Camera Name";
        /// any other text keeps the current header, such as the camera name.
        /// </summary>
        private void ResetIpcWeb(string info) {
            Base.SafeInvoke(panelMain, () => {
                panelMain.Controls.Clear();
                if (textBrowser == null) {
                    textBrowser = new RichTextBox();
                    textBrowser.BackColor = System.Drawing.Color.White;
                    textBrowser.BorderStyle = BorderStyle.None;
                    textBrowser.Dock = DockStyle.Fill;
                    textBrowser.Font = new System.Drawing.Font("等线", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
                    textBrowser.ReadOnly = true;
                    textBrowser.DetectUrls = true;
                    textBrowser.LinkClicked += TextBrowser_LinkClicked;
                    textBrowser.SelectionIndent = 20;
                    textBrowser.SelectionRightIndent = 20;
                    textBrowser.SelectionHangingIndent = 0;
                }
                
                if (info == null) {
                    textMain.Text = "Camera Name";
                    textBrowser.Text = "\nPlease select a camera from Camera List to do configuration.";
                }
                else {
                    textBrowser.Text = "\n" + info;
                }
                
                // Selection indents apply only to the current selection, so the whole new text is
                // selected to indent it and then deselected.
                textBrowser.SelectAll();
                textBrowser.SelectionIndent = 20;
                textBrowser.SelectionRightIndent = 20;
                textBrowser.DeselectAll();

                textMain.Show();
                panelMain.Controls.Add(textBrowser);
            });
        }
        
        private void TextBrowser_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            try
            {
                // UseShellExecute hands the link text to the shell, which opens it with the
                // system's default handler.
                var startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = e.LinkText,
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                // A failure is logged and shown to the user instead of being thrown from the event
                // handler.
                EnvironmentManager.Instance.Log(true, "CameraItemControl", "Failed to open link: " + ex.Message);
                MessageBox.Show("Failed to open link: " + e.LinkText + "\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Hides the camera header and shows the shared upgrade control, calling ShowStart on each
        /// selection.
        /// </summary>
        private void SetIpcUpgrade() {
            textMain.Hide();
            panelMain.Controls.Clear();
            if (controlUpgrade == null) {
                controlUpgrade = new CameraUpgradeControl();
                controlUpgrade.Dock = DockStyle.Fill;
            }
            controlUpgrade.ShowStart();
            
            panelMain.Controls.Add(controlUpgrade);
        }

        /// <summary>
        /// Shows the camera's web page. It checks the runtime, pings the host up to three times,
        /// and builds a fresh browser. Credentials are copied into locals here, so the basic-auth
        /// handler answers with the values read at selection time.
        /// </summary>
        private void SetIpcWeb(MsCam msCam) {
            string web = msCam.Address;
            string user = msCam.UserName;
            string passwd = msCam.Password;
            // An address that is not an absolute URI is pinged as it is stored.
            string host = Uri.TryCreate(web, UriKind.Absolute, out Uri uri) ? uri.Host : web;
            
            textMain.Text = msCam.Name;
            textMain.Show();
            panelMain.Controls.Clear();

            // Checked before pinging, so a missing runtime is reported without any network wait.
            if (!IsWebView2RuntimeAvailable())
            {
                ShowWebView2NotInstalledMessage();
                return;
            }

            bool isOk = false;
            using (var ping = new Ping())
            {
                // Each failed or throwing attempt moves on to the next one; a thrown exception,
                // such as from an empty host, is logged with its attempt number. The pings block
                // the calling thread.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        var reply = ping.Send(host, PingTimeoutMs);
                        if (reply.Status == IPStatus.Success)
                        {
                            isOk = true;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        EnvironmentManager.Instance.Log(false, "SetIpcWeb", string.Format("Ping attempt {0} failed: {1}", i + 1, ex.Message));
                    }
                }
            }

            if (!isOk) {
                ResetIpcWeb(" Can not access to the device. Please check the network settings.");
                return;
            }

            try
            {
                // The previous camera's browser is disposed before the new one is created.
                if (chromeBrowser != null)
                {
                    chromeBrowser.Dispose();
                    chromeBrowser = null;
                }
                
                chromeBrowser = new WebView2();
                
                // All browsers share one user data folder under the temp path. A failure to create
                // it is only logged, and initialization is still attempted.
                string userDataFolder = Path.Combine(Path.GetTempPath(), "RalvaRio", "WebView2");
                
                try
                {
                    if (!Directory.Exists(userDataFolder))
                    {
                        Directory.CreateDirectory(userDataFolder);
                    }
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log(true, "CameraItemControl", "Failed to create WebView2 user data folder: " + ex.Message);
                }
                                
                // WebView2 reads CreationProperties only before its core is created, so they must
                // be set before Source starts initialization.
                chromeBrowser.CreationProperties = new CoreWebView2CreationProperties
                {
                    UserDataFolder = userDataFolder
                };
                
                // An address that is not an absolute URI throws here, and the outer catch shows
                // the failure message.
                chromeBrowser.Source = new Uri(web);
                panelMain.Controls.Add(chromeBrowser);
                chromeBrowser.Dock = DockStyle.Fill;

                // Captured so the completion handler can tell whether this browser is still the
                // current one.
                WebView2 browser = chromeBrowser;
                Task initTask = chromeBrowser.EnsureCoreWebView2Async(null, null);
                // The continuation captures the current synchronization context, so when this runs
                // on the UI thread it resumes there.
                initTask.GetAwaiter().OnCompleted(() => {
                    // A browser that a later selection has replaced leaves the page to its successor.
                    if (browser != chromeBrowser) {
                        return;
                    }
                    try
                    {
                        if (initTask.IsCompleted && !initTask.IsFaulted)
                        {
                            var webView2 = chromeBrowser.CoreWebView2;
                            // Answers the device's HTTP basic-auth challenges with the camera's
                            // stored user name and password.
                            webView2.BasicAuthenticationRequested += (sender, e) => {
                                e.Response.UserName = user;
                                e.Response.Password = passwd;
                            };
                        }
                        else if (initTask.IsFaulted)
                        {
                            var ex = initTask.Exception?.GetBaseException();
                            EnvironmentManager.Instance.Log(true, "CameraItemControl", "WebView2 initialization failed: " + (ex?.Message));
                            // ResetIpcWeb clears the panel, which removes the failed browser and
                            // puts the error text in its place.
                            ResetIpcWeb(" Failed to initialize browser: " + ex?.Message +
                                        "\n\nThis may be caused by insufficient permissions or corrupted WebView2 installation." +
                                        "\nPlease try running the application as administrator or reinstall WebView2 Runtime.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Keeps exceptions from escaping the continuation; they are only logged.
                        EnvironmentManager.Instance.Log(true, "CameraItemControl", "Exception in WebView2 completion handler: " + ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(true, "CameraItemControl", "Failed to initialize WebView2: " + ex.Message);
                // Covers failures during setup, before the async initialization starts, including
                // a malformed address.
                ResetIpcWeb(" Failed to initialize browser: " + ex.Message +
                            "\n\nPlease make sure WebView2 Runtime is properly installed.");
            }
        }

        /// <summary>
        /// toolTip is not in components, so it is disposed separately; the null check covers Close
        /// having already disposed it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            if (disposing && (toolTip != null)) {
                toolTip.Dispose();
                toolTip = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the search label, search box and tree on the left and the camera header and
        /// content panel on the right, and wires all event handlers.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            label1 = new Label();
            labelSearch = new Label();
            panelSearch = new Panel();
            textSearch = new TextBox();
            picSearchCancel = new PictureBox();
            treeIpcList = new MsTreeView();
            textMain = new TextBox();
            panelMain = new Panel();
            panelSearch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)picSearchCancel).BeginInit();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("等线", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            label1.Location = new System.Drawing.Point(123, 22);
            label1.Margin = new Padding(4, 0, 4, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(105, 19);
            label1.TabIndex = 1;
            label1.Text = "Cameras List";
            // 
            // labelSearch
            // 
            labelSearch.AutoSize = true;
            labelSearch.Font = new System.Drawing.Font("等线", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            labelSearch.Location = new System.Drawing.Point(17, 60);
            labelSearch.Margin = new Padding(5, 0, 5, 0);
            labelSearch.Name = "labelSearch";
            labelSearch.Size = new System.Drawing.Size(51, 15);
            labelSearch.TabIndex = 2;
            labelSearch.Text = "Search";
            // 
            // panelSearch
            // 
            panelSearch.BackColor = System.Drawing.Color.White;
            panelSearch.BorderStyle = BorderStyle.FixedSingle;
            panelSearch.Controls.Add(textSearch);
            panelSearch.Controls.Add(picSearchCancel);
            panelSearch.Location = new System.Drawing.Point(76, 54);
            panelSearch.Name = "panelSearch";
            panelSearch.Size = new System.Drawing.Size(295, 28);
            panelSearch.TabIndex = 3;
            // 
            // textSearch
            // 
            textSearch.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                | AnchorStyles.Right)));
            textSearch.BorderStyle = BorderStyle.None;
            textSearch.Location = new System.Drawing.Point(6, 5);
            textSearch.Margin = new Padding(4);
            textSearch.Name = "textSearch";
            textSearch.Size = new System.Drawing.Size(256, 18);
            textSearch.TabIndex = 4;
            textSearch.TextChanged += textSearch_TextChanged;
            textSearch.Enter += textSearch_Enter;
            textSearch.Leave += textSearch_Leave;
            // 
            // picSearchCancel
            // 
            picSearchCancel.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            picSearchCancel.BackColor = System.Drawing.Color.Transparent;
            picSearchCancel.Location = new System.Drawing.Point(266, 2);
            picSearchCancel.Name = "picSearchCancel";
            picSearchCancel.Size = new System.Drawing.Size(24, 24);
            picSearchCancel.TabIndex = 5;
            picSearchCancel.TabStop = false;
            picSearchCancel.Click += picSearchCancel_Click;
            picSearchCancel.MouseEnter += PicSearchCancel_MouseEnter;
            picSearchCancel.MouseLeave += PicSearchCancel_MouseLeave;
            // 
            // treeIpcList
            // 
            treeIpcList.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)));
            treeIpcList.Location = new System.Drawing.Point(20, 89);
            treeIpcList.Margin = new Padding(4);
            treeIpcList.Name = "treeIpcList";
            treeIpcList.Size = new System.Drawing.Size(351, 508);
            treeIpcList.TabIndex = 6;
            treeIpcList.AfterSelect += treeIpcList_AfterSelect;
            treeIpcList.MouseLeave += treeIpcList_MouseLeave;
            treeIpcList.MouseMove += treeIpcList_MouseMove;
            // 
            // textMain
            // 
            textMain.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Right)
                | AnchorStyles.Left)));
            textMain.BorderStyle = BorderStyle.None;
            textMain.Font = new System.Drawing.Font("等线", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            textMain.Location = new System.Drawing.Point(380, 20);
            textMain.Margin = new Padding(4);
            textMain.Name = "textMain";
            textMain.ReadOnly = true;
            textMain.Size = new System.Drawing.Size(707, 19);
            textMain.TabIndex = 11;
            textMain.Text = "Camera Name";
            textMain.TextAlign = HorizontalAlignment.Center;
            // 
            // panelMain
            // 
            panelMain.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Right)
                | AnchorStyles.Left)));
            panelMain.BorderStyle = BorderStyle.FixedSingle;
            panelMain.Location = new System.Drawing.Point(380, 54);
            panelMain.Name = "panelMain";
            panelMain.Size = new System.Drawing.Size(706, 543);
            panelMain.TabIndex = 12;
            // 
            // CameraItemControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(label1);
            Controls.Add(labelSearch);
            Controls.Add(panelSearch);
            Controls.Add(treeIpcList);
            Controls.Add(textMain);
            Controls.Add(panelMain);
            Margin = new Padding(4);
            Name = "CameraItemControl";
            Size = new System.Drawing.Size(1108, 616);
            panelSearch.ResumeLayout(false);
            panelSearch.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)picSearchCancel).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
