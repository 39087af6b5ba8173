/*
 * Provides the administration page for license-plate watch lists. A list on the left holds the
 * stored watch lists, and the main panel switches between an editor for the selected list and a
 * synchronization panel, chosen by two title labels. The constructor loads every stored list in
 * timestamp order and selects the first one. The add button and any change of selection first go
 * through saveWatch, which offers to save unsaved editor changes; a failed save stops the action.
 * Public helpers, reachable through the static Instance, generate and check list names, refresh
 * rows, and export the plates of the chosen lists as CSV text.
 */
using ObjectMetadata.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VideoOS.Platform;

namespace ObjectMetadata.Admin
{
    public class LPRWatchListControl : MsNodeControl
    {
        /// <summary>
        /// Set by each constructor to the newest control and set to null by Close, no matter which
        /// instance is closing.
        /// </summary>
        public static LPRWatchListControl Instance = null;
        /// <summary>
        /// The add handler refuses to create a new list once the left list already holds this many
        /// rows.
        /// </summary>
        public const int MaxWatchListCount = 64;
        public const int MaxWatchListName = 64;
        public const int MaxPlateCount = 2000;
        /// <summary>
        /// Limit on distinct plates, ignoring case, that GetLprList will export across all chosen
        /// lists; the 100001st distinct plate aborts the export.
        /// </summary>
        public const int MaxPlateSync = 100000;
        public const int MaxFileSize = 10240;

        public const int MinColCnt = 2;

        public const int ColPlateIdx = 0;
        public const int MaxPlateName = 32;
        public const string ColPlateName = "License Plate";

        public const int ColNoteIdx = 1;
        public const int MaxNoteName = 64;
        public const string ColNoteName = "Note";

        /// <summary>
        /// Each instance of this control has its own sync panel, disposed with it; the constructor
        /// adds it to panelMain and clears it.
        /// </summary>
        LPRWatchListSync _syncWatchList = new LPRWatchListSync();
        MsItemListControl _controlWatchList = new MsItemListControl();
        LPRWatchListConfig _configWatchList = new LPRWatchListConfig();

        /// <summary>
        /// The captured background image, layout sizing and event wiring must all be in place
        /// before the stored lists are loaded, because showWatch and noWatch depend on them.
        /// </summary>
        public LPRWatchListControl()
        {
            InitializeComponent();
            Instance = this;
            
            _controlWatchList.SetTitle("LPR Watch List");
            _controlWatchList.Dock = DockStyle.Fill;
            panelLeft.Controls.Add(_controlWatchList);
            panelInfo.BackColor = MsColor.MsLightBlue;
            pictureInfo.BackgroundImage = MsImage.Png24PromptInfo;
            pictureInfo.BackgroundImageLayout = ImageLayout.Stretch;

            panelMain.Controls.Add(_configWatchList);
            panelMain.Controls.Add(_syncWatchList);
            // Keeps the designer's panelMain background image so that setPanelInfo can put it back
            // whenever there is nothing to edit.
            _backgroundImage = panelMain.BackgroundImage;
            UpdateConfigSize();

            _controlWatchList.ButtonAdd.MouseClick += WatchListView_AddButtonClick;
            _controlWatchList.ListView.ItemSelecting += WatchListView_ItemSelecting;
            _controlWatchList.ListView.ItemSelected += WatchListView_ItemSelected;
            _controlWatchList.ListView.OperateButtonClick += WatchListView_OperateButtonClick;

            // Sorting by Ts gives the rows their display order, and the first row in that order is
            // the one shown at start-up.
            List<RalvaRio.Common.MsLprWatchItem> itemList = RalvaRio.Common.MsLprWatchItem.LoadAll().Values.OrderBy(i => i.Ts).ToList();
            List<ListViewItem> viewItems = new List<ListViewItem>();
            foreach (RalvaRio.Common.MsLprWatchItem item in itemList)
            {
                viewItems.Add(Base.NewLprWatchItem(item));
            }
            _controlWatchList.AddItems(viewItems);
            if (itemList.Count > 0)
            {
                showWatch(itemList[0]);
                _controlWatchList.ListView.SelectItemIndex = 0;
            }
            else
            {
                noWatch();
                _controlWatchList.ListView.SelectItemIndex = -1;
            }
            _syncWatchList.Clear();
        }
        public override void FillContent()
        {
        }

        public override void Close()
        {
            LPRWatchListControl.Instance = null;
        }

        /// <summary>
        /// Returns the base name followed by one more than the highest number found after that base
        /// in any existing name. For example, "LPR Watch List 3" and "LPR Watch List 7" give "LPR
        /// Watch List 8", and with no numbered names the result is "... 1".
        /// </summary>
        public string NewWatchName()
        {
            int seq = 1;
            string watchName = VersionInfo.r_oem == 0 ? "LPR Watch List" : "LPR List";
            Regex regex = new Regex(@"\d+", RegexOptions.Compiled);
            foreach (ListViewItem viewItem in _controlWatchList.ListView.Items)
            {
                RalvaRio.Common.MsLprWatchItem item = Base.GetLprWatchItem(viewItem);
                if (item == null)
                {
                    continue;
                }
                // The base name holds no digits, so searching from its start finds the first run
                // of digits after it; names with no digits, or numbers too large to parse, leave
                // seq unchanged.
                int toIdx = item.Name.IndexOf(watchName);
                if (toIdx >= 0)
                {
                    Match match = regex.Match(item.Name.Substring(toIdx));
                    if (match.Success && Int32.TryParse(match.Value, out int num) && num >= seq)
                    {
                        seq = num + 1;
                    }
                }
            }
            return string.Format("{0} {1}", watchName, seq);
        }

        /// <summary>
        /// True when some other list already uses newWatch, compared ignoring case. The list whose
        /// ObjectId equals id is skipped, so a list being edited can keep its own name.
        /// </summary>
        public bool ContainWatch(Guid id, string newWatch)
        {
            foreach (ListViewItem viewItem in _controlWatchList.ListView.Items)
            {
                RalvaRio.Common.MsLprWatchItem item = Base.GetLprWatchItem(viewItem);
                if (item == null)
                {
                    continue;
                }
                if (string.Compare(item.Name, newWatch, StringComparison.OrdinalIgnoreCase) == 0 && item.FQID.ObjectId != id)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// When isNew is false, the row whose ObjectId matches has its text and attached item
        /// refreshed; if no row matches, nothing changes.
        /// </summary>
        public void NewWatchItem(RalvaRio.Common.MsLprWatchItem item, bool isNew)
        {
            if (isNew)
            {
                _controlWatchList.AddItem(Base.NewLprWatchItem(item));
                return;
            }
            foreach (ListViewItem viewItem in _controlWatchList.ListView.Items)
            {
                RalvaRio.Common.MsLprWatchItem listed = Base.GetLprWatchItem(viewItem);
                if (listed == null)
                {
                    continue;
                }
                if (listed.FQID.ObjectId == item.FQID.ObjectId)
                {
                    viewItem.Text = item.Name;
                    Base.UpdateItem(viewItem, item);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns a single folder item named "All Lists" that holds one child per list. Each child
        /// carries a clone of the list's FQID with Kind set to TriggerEvent. The folder gets a new
        /// server Guid on every call.
        /// </summary>
        public List<Item> GetWatchList()
        {
            List<Item> itemList = new List<Item>();
            foreach (ListViewItem viewItem in _controlWatchList.ListView.Items)
            {
                RalvaRio.Common.MsLprWatchItem item = Base.GetLprWatchItem(viewItem);
                if (item == null)
                {
                    continue;
                }
                FQID fqid = item.FQID.Clone();
                fqid.Kind = Kind.TriggerEvent;
                Item listItem = new Item(fqid, item.Name)
                {
                    HasChildren = VideoOS.Platform.HasChildren.Yes
                };
                itemList.Add(listItem);
            }
            
            Item parent = new Item(new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()), FolderType.SystemDefined, Kind.Folder), "All Lists");
            parent.SetChildren(itemList);
            List<Item> parentList = new List<Item>();
            parentList.Add(parent);
            return parentList;
        }
        /// <summary>
        /// Keys are the lowercased plates, so "AB123" and "ab123" share one entry and the later
        /// item in curLprList wins; id is not used.
        /// </summary>
        public Dictionary<string, RalvaRio.Common.MsLprItem> GetAllLpr(Guid id, List<RalvaRio.Common.MsLprItem> curLprList)
        {
            Dictionary<string, RalvaRio.Common.MsLprItem> dicPlates = new Dictionary<string, RalvaRio.Common.MsLprItem>();
            foreach (RalvaRio.Common.MsLprItem item in curLprList)
            {
                dicPlates[item.Plate.ToLower()] = item;
            }
            return dicPlates;
        }
        /// <summary>
        /// Builds CSV text with a header row and one "type,plate,,Always,note" row per plate. It
        /// covers only the lists whose ObjectId appears in list, taken in list-view order. Plates
        /// are deduplicated across all those lists, ignoring case, and the first occurrence's
        /// spelling and note are kept. It shows a prompt and returns null when the count exceeds
        /// MaxPlateSync or when no plate is found.
        /// </summary>
        public string GetLprList(string plateType, List<VideoOS.Platform.Item> list)
        {
            Dictionary<Guid, VideoOS.Platform.Item> map = new Dictionary<Guid, VideoOS.Platform.Item>();
            foreach (VideoOS.Platform.Item item in list)
            {
                map[item.FQID.ObjectId] = item;
            }
            // Used only as a set of lowercased plates; the values are always null.
            Dictionary<string, object> dicPlate = new Dictionary<string, object>();
            int totalCnt = 0;
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Type,Plate,Rule,Valid Time,Note");
            foreach (ListViewItem viewItem in _controlWatchList.ListView.Items)
            {
                RalvaRio.Common.MsLprWatchItem item = Base.GetLprWatchItem(viewItem);
                if (item == null || !map.ContainsKey(item.FQID.ObjectId))
                {
                    continue;
                }
                foreach (RalvaRio.Common.MsLprItem lpr in item.LprList)
                {
                    string plate = lpr.Plate.ToLower();
                    if (!dicPlate.ContainsKey(plate))
                    {
                        dicPlate[plate] = null;
                        totalCnt++;
                        if (totalCnt > MaxPlateSync)
                        {
                            Prompt.Show(string.Format("The number of license plates in the selected list exceeds {0}. Please modify and try again!", MaxPlateSync), "Prompt", MsImage.Png24PromptFail, false);
                            return null;
                        }
                        builder.AppendLine(plateType + "," + lpr.Plate + ",,Always," + lpr.Note);
                    }
                }
            }
            if (totalCnt <= 0)
            {
                Prompt.Show("There are no license plates in the selected list. Please modify and try again!", "Prompt", MsImage.Png24PromptFail, false);
                return null;
            }
            return builder.ToString();
        }
        /// <summary>
        /// Shows the editor again only when there is a list to show or a new one is being created;
        /// otherwise the editor keeps whatever visibility it had.
        /// </summary>
        void labelManager_MouseClick(object sender, MouseEventArgs e)
        {
            labelManager.Font = MsFont.BlackFont;
            labelSync.Font = MsFont.RegularFont;
            setTitleUnder(labelManager);
            setPanelInfo(true);
            _syncWatchList.Visible = false;
            if (_controlWatchList.ListView.Items.Count > 0 || _configWatchList.IsNew)
            {
                _configWatchList.Visible = true;
            }
        }
        /// <summary>
        /// Hides the left list and the info banner so the synchronization panel can span the full
        /// width.
        /// </summary>
        void labelSync_MouseClick(object sender, MouseEventArgs e)
        {
            labelManager.Font = MsFont.RegularFont;
            labelSync.Font = MsFont.BlackFont;
            setTitleUnder(labelSync);
            setPanelInfo(false);
            _configWatchList.Visible = false;
            _syncWatchList.Visible = true;
        }
        /// <summary>
        /// Places the underline bar beneath the label, inset 2 pixels on each side.
        /// </summary>
        void setTitleUnder(Label label)
        {
            panelTitleUnder.Location = new Point(label.Location.X + 2, panelTitleUnder.Location.Y);
            panelTitleUnder.Size = new Size(label.Size.Width - 4, panelTitleUnder.Size.Height);
        }
        /// <summary>
        /// leftWidth is the left panel's width plus a 6-pixel gap, which matches the designer
        /// layout (360 wide, with panelMain at x 366). When there is content to show, panelMain
        /// sits below the banner and has no background image. Otherwise it fills the full height
        /// and shows the saved background image. With showLeft false, panelMain moves to the left
        /// panel's position and takes the full control width while keeping its current height.
        /// </summary>
        void setPanelInfo(bool showLeft, bool showInfo = false)
        {
            if (showLeft)
            {
                int leftWidth = panelLeft.Width + 6;
                panelLeft.Visible = true;
                if (showInfo || _controlWatchList.ListView.Items.Count > 0 || _configWatchList.IsNew)
                {
                    panelInfo.Visible = true;
                    panelMain.Location = new Point(panelLeft.Left + leftWidth, panelLeft.Top + panelInfo.Height);
                    panelMain.Size = new Size(this.Width - leftWidth, panelLeft.Height - panelInfo.Height);
                    panelMain.BackgroundImage = null;
                }
                else
                {
                    panelInfo.Visible = false;
                    panelMain.Location = new Point(panelLeft.Left + leftWidth, panelLeft.Top);
                    panelMain.Size = new Size(this.Width - leftWidth, panelLeft.Height);
                    panelMain.BackgroundImage = _backgroundImage;
                }
            }
            else
            {
                panelLeft.Visible = false;
                panelInfo.Visible = false;
                panelMain.Location = panelLeft.Location;
                panelMain.Size = new Size(this.Width, panelMain.Height);
                panelMain.BackgroundImage = null;
            }
        }

        /// <summary>
        /// Returns false only when the user accepts the save prompt and ValueSave fails. Declining
        /// the prompt returns true and lets the caller continue without saving.
        /// </summary>
        bool saveWatch()
        {
            if (_configWatchList.IsChange)
            {
                // 有修改询问是否需要同步配置
                if (Prompt.Show("Do you want to save change?", "Prompt", MsImage.Png24PromptWarn, true) == DialogResult.OK)
                {
                    if (!_configWatchList.ValueSave())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the list whose row button was clicked, after the user confirms.
        /// </summary>
        void WatchListView_OperateButtonClick(object sender, ListViewItemMouseClickEventArgs e)
        {
            RalvaRio.Common.MsLprWatchItem item = Base.GetLprWatchItem(e.Item);
            if (item == null)
            {
                EnvironmentManager.Instance.Log("LPRWatchListControl", true, "WatchListView_OperateButtonClick", "Item is null");
                return;
            }

            bool isChecked = false;
            // The checkbox hint is offered only when an analytics event with the same name exists;
            // isChecked reports whether the user ticked it.
            string hint = RalvaRio.Common.IsAnalyticExist(item.Name) ? "Delete the same named Analytics Event" : null;
            if (Prompt.Show("The operation will delete the selected watch list and and its corresponding license plate, deleted data cannot be restored. Continue?",
                "Prompt", MsImage.Png24PromptInfo, true, hint, true, out isChecked) != DialogResult.OK)
            {
                return;
            }

            MsListView listView = _controlWatchList.ListView;
            if (isChecked)
            {
                // The analytics event is deleted first, so if that fails the method returns before
                // the watch list is removed.
                try
                {
                    Base.DelAnalytic(item.Name);
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log(false, "WatchListView_OperateButtonClick", "Failed to delete: " + ex.Message);
                    Prompt.Show("You do not have sufficient permissions to complete the operation.", "Prompt", MsImage.Png24PromptFail, false);
                    return;
                }
            }

            // The index is read before Remove because the removed row no longer has a position in
            // the list.
            int index = e.Item.Index;
            listView.Items.Remove(e.Item);
            item.Delete();
            Notify.Show(this, "Watch list deleted successfully!", "Success", MsImage.Png24PromptSuc);
            if (listView.Items.Count > 0)
            {
                // Moves the selection to the previous row. For example, deleting row 3 selects row
                // 2, and deleting row 0 selects the new row 0.
                int newIdx = index > 0 ? index - 1 : 0;
                if (newIdx < listView.Items.Count)
                {
                    listView.SelectItemIndex = newIdx;
                    RalvaRio.Common.MsLprWatchItem newItem = Base.GetLprWatchItem(listView.Items[newIdx]);
                    if (newItem != null)
                    {
                        showWatch(newItem);
                    }
                }
            }
            else
            {
                noWatch();
                listView.SelectItemIndex = -1;
            }
        }
        /// <summary>
        /// Unsaved edits are handled before the limit check, so saving still happens even when no
        /// new list can be added.
        /// </summary>
        void WatchListView_AddButtonClick(object sender, MouseEventArgs e)
        {
            if (!saveWatch())
            {
                return;
            }
            if (_controlWatchList.ListView.Items.Count >= MaxWatchListCount)
            {
                Notify.Show(this, string.Format("Supports creating up to {0} watch lists!", MaxWatchListCount), "Warning", MsImage.Png24PromptWarn);
                return;
            }
            newWatch();
            // Clears the selection so that no existing row looks selected while the blank editor
            // is shown.
            _controlWatchList.ListView.SelectItemIndex = -1;
        }
        void WatchListView_ItemSelecting(object sender, ItemSelectingEventArgs e)
        {
            // Cancelling keeps the current list selected, so edits that failed to save are not
            // lost.
            if (!saveWatch())
            {
                e.Cancel = true;
            }
        }
        void WatchListView_ItemSelected(object sender, ItemSelectedEventArgs e)
        {
            RalvaRio.Common.MsLprWatchItem item = Base.GetLprWatchItem(e.NewItem);
            if (item == null)
            {
                return;
            }
            showWatch(item);
        }
        void noWatch()
        {
            setPanelInfo(true);
            _syncWatchList.Visible = false;
            _configWatchList.Visible = false;
        }
        void newWatch()
        {
            // showInfo is true so that the banner and editor layout appear even when there are no
            // lists yet.
            setPanelInfo(true, true);
            _syncWatchList.Visible = false;
            _configWatchList.Visible = true;
            _configWatchList.Clear();
        }
        void showWatch(RalvaRio.Common.MsLprWatchItem item)
        {
            setPanelInfo(true);
            _syncWatchList.Visible = false;
            _configWatchList.Visible = true;
            _configWatchList.SetItem(item);
        }
        /// <summary>
        /// The resize is deferred with BeginInvoke so it runs after the current layout pass. The
        /// handle check is needed because BeginInvoke requires a created window handle.
        /// </summary>
        void panelMain_SizeChanged(object sender, EventArgs e)
        {
            if (panelMain.IsHandleCreated && !panelMain.IsDisposed)
            {
                panelMain.BeginInvoke(new Action(() =>
                {
                    this.UpdateConfigSize();
                }));
            }
        }
        /// <summary>
        /// Sizes both child panels to panelMain's client area minus the scrollbar sizes. For
        /// example, a 634x600 client area with 17-pixel scrollbars gives 617x583. If the editor's
        /// MinimumSize is larger, that minimum is used, and panelMain, which has AutoScroll,
        /// scrolls instead of shrinking the editor.
        /// </summary>
        void UpdateConfigSize()
        {
            Size clientArea = panelMain.ClientSize;
            int width = clientArea.Width - SystemInformation.VerticalScrollBarWidth;
            int height = clientArea.Height - SystemInformation.HorizontalScrollBarHeight;

            if (width < _configWatchList.MinimumSize.Width)
            {
                width = _configWatchList.MinimumSize.Width;  // Very important, prevent internal dynamic layout issues
            }
            if (height < _configWatchList.MinimumSize.Height)
            {
                height = _configWatchList.MinimumSize.Height;  // Very important, prevent internal dynamic layout issues
            }

            _configWatchList.Size = new Size(width, height);
            // The synchronization panel is always given the same size as the editor.
            _syncWatchList.Size = new Size(width, height);
        }
        #region 界面设置

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LPRWatchListControl));
            this.panelLeft = new System.Windows.Forms.Panel();
            this.panelMain = new System.Windows.Forms.Panel();
            this.panelTitle = new System.Windows.Forms.Panel();
            this.panelTitleUnder = new System.Windows.Forms.Panel();
            this.labelSync = new System.Windows.Forms.Label();
            this.labelManager = new System.Windows.Forms.Label();
            this.panelInfo = new System.Windows.Forms.Panel();
            this.labelInfo = new System.Windows.Forms.Label();
            this.pictureInfo = new System.Windows.Forms.PictureBox();
            this.panelTitle.SuspendLayout();
            this.panelInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureInfo)).BeginInit();
            this.SuspendLayout();
            //
            // panelLeft
            //
            this.panelLeft.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.panelLeft.Location = new System.Drawing.Point(0, 56);
            this.panelLeft.Name = "panelLeft";
            this.panelLeft.Size = new System.Drawing.Size(360, 644);
            this.panelLeft.TabIndex = 2;
            //
            // panelMain
            //
            this.panelMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panelMain.AutoScroll = true;
            this.panelMain.BackColor = System.Drawing.Color.White;
            this.panelMain.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelMain.BackgroundImage")));
            this.panelMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panelMain.Location = new System.Drawing.Point(366, 100);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(634, 600);
            this.panelMain.TabIndex = 3;
            this.panelMain.SizeChanged += new System.EventHandler(this.panelMain_SizeChanged);
            //
            // panelTitle
            //
            this.panelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panelTitle.BackColor = System.Drawing.Color.White;
            this.panelTitle.Controls.Add(this.panelTitleUnder);
            this.panelTitle.Controls.Add(this.labelSync);
            this.panelTitle.Controls.Add(this.labelManager);
            this.panelTitle.Location = new System.Drawing.Point(0, 0);
            this.panelTitle.Name = "panelTitle";
            this.panelTitle.Size = new System.Drawing.Size(1000, 50);
            this.panelTitle.TabIndex = 4;
            //
            // panelTitleUnder
            //
            this.panelTitleUnder.BackColor = System.Drawing.Color.DodgerBlue;
            this.panelTitleUnder.Location = new System.Drawing.Point(50, 35);
            this.panelTitleUnder.Name = "panelTitleUnder";
            this.panelTitleUnder.Size = new System.Drawing.Size(132, 3);
            this.panelTitleUnder.TabIndex = 2;
            //
            // labelSync
            //
            this.labelSync.AutoSize = true;
            this.labelSync.Font = new System.Drawing.Font("等线", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelSync.Location = new System.Drawing.Point(235, 16);
            this.labelSync.Name = "labelSync";
            this.labelSync.Size = new System.Drawing.Size(135, 15);
            this.labelSync.TabIndex = 1;
            this.labelSync.Text = "List Synchronization";
            this.labelSync.MouseClick += new System.Windows.Forms.MouseEventHandler(this.labelSync_MouseClick);
            //
            // labelManager
            //
            this.labelManager.AutoSize = true;
            this.labelManager.Font = new System.Drawing.Font("等线", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelManager.Location = new System.Drawing.Point(50, 16);
            this.labelManager.Name = "labelManager";
            this.labelManager.Size = new System.Drawing.Size(133, 15);
            this.labelManager.TabIndex = 0;
            this.labelManager.Text = "List Manangement";
            this.labelManager.MouseClick += new System.Windows.Forms.MouseEventHandler(this.labelManager_MouseClick);
            //
            // panelInfo
            //
            this.panelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panelInfo.Controls.Add(this.labelInfo);
            this.panelInfo.Controls.Add(this.pictureInfo);
            this.panelInfo.Location = new System.Drawing.Point(366, 56);
            this.panelInfo.Name = "panelInfo";
            this.panelInfo.Size = new System.Drawing.Size(634, 44);
            this.panelInfo.TabIndex = 29;
            //
            // labelInfo
            //
            this.labelInfo.AutoSize = true;
            this.labelInfo.Location = new System.Drawing.Point(31, 7);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(487, 30);
            this.labelInfo.TabIndex = 1;
            this.labelInfo.Text = "After adding a new list, please press F5 to refresh.\r\nAfter changing a list name" +
    ", please restart the Event Server.";
            //
            // pictureInfo
            //
            this.pictureInfo.Location = new System.Drawing.Point(4, 10);
            this.pictureInfo.Name = "pictureInfo";
            this.pictureInfo.Size = new System.Drawing.Size(24, 24);
            this.pictureInfo.TabIndex = 0;
            this.pictureInfo.TabStop = false;
            //
            // LPRWatchListControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelInfo);
            this.Controls.Add(this.panelTitle);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.panelLeft);
            this.Name = "LPRWatchListControl";
            this.Size = new System.Drawing.Size(1000, 700);
            this.panelTitle.ResumeLayout(false);
            this.panelTitle.PerformLayout();
            this.panelInfo.ResumeLayout(false);
            this.panelInfo.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureInfo)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// Holds the designer's empty-state background image, which the constructor captures and
        /// setPanelInfo swaps in and out.
        /// </summary>
        private System.Drawing.Image _backgroundImage;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panelLeft;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.Panel panelTitle;
        private System.Windows.Forms.Panel panelTitleUnder;
        private System.Windows.Forms.Label labelSync;
        private System.Windows.Forms.Label labelManager;
        private Panel panelInfo;
        private Label labelInfo;
        private PictureBox pictureInfo;
        #endregion
    }
}
