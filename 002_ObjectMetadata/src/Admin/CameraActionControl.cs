/*
 * Two-tab editor for camera actions and action presets: each tab pairs a list in panelLeft with an
 * editor in panelMain, and clicking a title label shows one pair and hides the other. The
 * constructor loads actions through Base.GetRule, sorted by Base.SortRuleItem, and presets ordered
 * by Ts, then selects the first row of each or clears its editor. Adding a row or changing the
 * selection first runs saveAction or savePreset, and a failed save cancels the selection change.
 * An action can't be deleted while a preset row's Action equals its ObjectId string, and after any
 * delete the row before the removed one is selected. The public methods add or rename rows, test
 * for duplicate names and open a new preset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static RalvaRio.Common;
using ObjectMetadata.Background;
using ObjectMetadata.Common;

namespace ObjectMetadata.Admin
{
	public class CameraActionControl : MsNodeControl
	{
		/// <summary>
		/// Set by each constructor run and cleared by Close, so it refers to the most recently
		/// opened control or is null.
		/// </summary>
		public static CameraActionControl Instance;
		private IContainer components = null;

		private Panel panelTitle;

		private Label labelAction;

		private Label labelPresets;

		private Panel panelTitleUnder;

		private Panel panelLeft;

		private Panel panelMain;

		private Panel panelInfo;

		private Label labelInfo;

		private PictureBox pictureInfo;

		/// <summary>
		/// Whether the info bar is shown right now; setPanelInfo lays out panelMain from it.
		/// </summary>
		private bool _showInfo = true;

		/// <summary>
		/// Info bar setting for the action tab only; the presets tab sets _showInfo to true
		/// whatever this holds.
		/// </summary>
		private bool _showActionInfo = true;

		private MsItemListControl _controlAction = new MsItemListControl();

		private MsItemListControl _controlPreset = new MsItemListControl();

		/// <summary>
		/// Both editors are docked to fill panelMain. _configAction is added first, so it sits in
		/// front, and hiding it reveals _configPreset.
		/// </summary>
		private CameraActionConfig _configAction = new CameraActionConfig();

		private CameraPresetConfig _configPreset = new CameraPresetConfig();

		public CameraActionControl()
		{
			InitializeComponent();
			Instance = this;
			panelTitleUnder.BackColor = MsColor.MsBlue;
			_controlAction.SetTitle("Action List");
			_controlAction.ListView.IcoImage = MsImage.Png24Action;
			_controlAction.ListView.IcoSelectedImage = MsImage.Png24ActionHover;
			_controlPreset.SetTitle("Action Preset List");
			_controlPreset.ListView.IcoImage = MsImage.Png24Preset;
			_controlPreset.ListView.IcoSelectedImage = MsImage.Png24PresetHover;
			_controlAction.Dock = DockStyle.Fill;
			_controlPreset.Dock = DockStyle.Fill;
			panelLeft.Controls.Add(_controlAction);
			panelLeft.Controls.Add(_controlPreset);
			// Opens on the action tab. The handler ignores its arguments, so nulls are passed.
			labelAction_MouseClick(null, null);
			panelInfo.BackColor = MsColor.MsLightBlue;
			pictureInfo.BackgroundImage = MsImage.Png24PromptInfo;
			pictureInfo.BackgroundImageLayout = ImageLayout.Stretch;
			_configAction.Dock = DockStyle.Fill;
			_configPreset.Dock = DockStyle.Fill;
			panelMain.Controls.Add(_configAction);
			panelMain.Controls.Add(_configPreset);
			_controlAction.ButtonAdd.MouseClick += ActionListView_AddButtonClick;
			_controlAction.ListView.ItemSelecting += ActionListView_ItemSelecting;
			_controlAction.ListView.ItemSelected += ActionListView_ItemSelected;
			_controlAction.ListView.OperateButtonClick += ActionListView_OperateButtonClick;
			_controlPreset.ButtonAdd.MouseClick += PresetListView_AddButtonClick;
			_controlPreset.ListView.ItemSelecting += PresetListView_ItemSelecting;
			_controlPreset.ListView.ItemSelected += PresetListView_ItemSelected;
			_controlPreset.ListView.OperateButtonClick += PresetListView_OperateButtonClick;

			List<MsActionItem> actions = Base.GetRule();
			Base.SortRuleItem(actions);
			List<ListViewItem> items = new List<ListViewItem>();
			foreach (MsActionItem i in actions)
			{
				items.Add(Base.NewActionItem(i));
			}

			_controlAction.AddItems(items);
			// Index -1 means no selection, with an empty editor to match.
			if (actions.Count > 0)
			{
				_configAction.SetItem(actions[0]);
				_controlAction.ListView.SelectItemIndex = 0;
			}
			else
			{
				_configAction.Clear();
				_controlAction.ListView.SelectItemIndex = -1;
			}

			// Called again after every add, rename or delete of an action, so the preset editor
			// keeps up with the action list.
			_configPreset.RefreshAction();
			// Oldest first: a preset with Ts 5 is listed before one with Ts 9.
			List<MsPresetItem> presets = MsPresetItem.LoadAll().Values.OrderBy((MsPresetItem i) => i.Ts).ToList();
			items = new List<ListViewItem>();
			foreach (MsPresetItem i in presets)
			{
				items.Add(Base.NewPresetItem(i));
			}

			_controlPreset.AddItems(items);
			if (presets.Count > 0)
			{
				_configPreset.SetItem(presets[0]);
				_controlPreset.ListView.SelectItemIndex = 0;
				// Returns early so the clearing below only runs when there are no presets.
				return;
			}

			_configPreset.Clear();
			_controlPreset.ListView.SelectItemIndex = -1;
		}

		public override void FillContent()
		{
		}

		public override void Close()
		{
			Instance = null;
		}

		/// <summary>
		/// Takes effect at once through setPanelInfo, and the stored value is applied again each
		/// time the action tab is opened.
		/// </summary>
		public void ShowActionInfo(bool show)
		{
			_showActionInfo = show;
			// The presets tab always shows the info bar.
			_showInfo = _showActionInfo || _controlPreset.Visible;
			setPanelInfo();
		}

		/// <summary>
		/// Exact, case-sensitive name match that skips the row whose ObjectId equals id. An action
		/// being renamed doesn't clash with itself, but another action with the same name does.
		/// </summary>
		public bool ContainAction(Guid id, string nameAction)
		{
			foreach (ListViewItem i in _controlAction.ListView.Items)
			{
				MsActionItem item = Base.GetActionItem(i);
				if (item != null && item.Name == nameAction && !(item.FQID.ObjectId == id))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A new item gets an appended row. Otherwise the row is found by ObjectId and its text and
		/// data are updated, and if no row matches nothing changes. Either way the preset editor's
		/// action list is refreshed.
		/// </summary>
		public void NewActionItem(MsActionItem item, bool isNew)
		{
			if (isNew)
			{
				_controlAction.AddItem(Base.NewActionItem(item));
			}
			else
			{
				foreach (ListViewItem i in _controlAction.ListView.Items)
				{
					MsActionItem a = Base.GetActionItem(i);
					if (a != null && a.FQID.ObjectId == item.FQID.ObjectId)
					{
						i.Text = item.Name;
						Base.UpdateItem(i, item);
						break;
					}
				}
			}

			_configPreset.RefreshAction();
		}

		/// <summary>
		/// Switches to the presets tab even when the save fails. The new preset is only started
		/// after pending edits are saved or discarded, and the list selection is then cleared.
		/// </summary>
		public void NewPreset(MsActionItem item, List<MsCam> cams)
		{
			labelPresets_MouseClick(null, null);
			if (savePreset())
			{
				_configPreset.NewItem(item, cams);
				_controlPreset.ListView.SelectItemIndex = -1;
			}
		}

		public bool ContainPreset(Guid id, string namePreset)
		{
			foreach (ListViewItem i in _controlPreset.ListView.Items)
			{
				MsPresetItem item = Base.GetPresetItem(i);
				if (item != null && item.Name == namePreset && !(item.FQID.ObjectId == id))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same matching as NewActionItem, but without refreshing the actions, since presets don't
		/// feed the action editor.
		/// </summary>
		public void NewPresetItem(MsPresetItem item, bool isNew)
		{
			if (isNew)
			{
				_controlPreset.AddItem(Base.NewPresetItem(item));
				return;
			}

			foreach (ListViewItem i in _controlPreset.ListView.Items)
			{
				MsPresetItem a = Base.GetPresetItem(i);
				if (a != null && a.FQID.ObjectId == item.FQID.ObjectId)
				{
					i.Text = item.Name;
					Base.UpdateItem(i, item);
					break;
				}
			}
		}

		private void labelAction_MouseClick(object sender, MouseEventArgs e)
		{
			labelInfo.Text = "After configuring the action, please restart the Event Server and press F5 to refresh the changes in Rules!";
			_showInfo = _showActionInfo;
			setPanelInfo();
			labelAction.Font = MsFont.BlackFont;
			labelPresets.Font = MsFont.RegularFont;
			setTitleUnder(labelAction);
			// _configPreset is left visible. On this tab it is hidden behind _configAction.
			_controlPreset.Visible = false;
			_controlAction.Visible = true;
			_configAction.Visible = true;
		}

		private void labelPresets_MouseClick(object sender, MouseEventArgs e)
		{
			labelInfo.Text = "After configuring the preset, please press F5 to refresh the changes in Rules!";
			_showInfo = true;
			setPanelInfo();
			labelAction.Font = MsFont.RegularFont;
			labelPresets.Font = MsFont.BlackFont;
			setTitleUnder(labelPresets);
			_controlAction.Visible = false;
			// Hiding the action editor is enough to show _configPreset behind it.
			_configAction.Visible = false;
			_controlPreset.Visible = true;
		}

		private void setTitleUnder(Label label)
		{
			// The underline is inset by 2 pixels on each side of the label. For a label at X 50
			// and width 155, it sits at X 52 with width 151.
			panelTitleUnder.Location = new Point(label.Location.X + 2, panelTitleUnder.Location.Y);
			panelTitleUnder.Size = new Size(label.Size.Width - 4, panelTitleUnder.Size.Height);
		}

		/// <summary>
		/// With the bar shown, panelMain starts below it and is shorter by the bar's height: 644 -
		/// 34 = 610, as in the designer layout. With the bar hidden, panelMain moves up to the
		/// bar's position at full height.
		/// </summary>
		private void setPanelInfo()
		{
			if (_showInfo)
			{
				panelInfo.Visible = true;
				panelMain.Location = new Point(panelInfo.Left, panelInfo.Top + panelInfo.Height);
				panelMain.Size = new Size(panelMain.Width, panelLeft.Height - panelInfo.Height);
			}
			else
			{
				panelInfo.Visible = false;
				panelMain.Location = panelInfo.Location;
				panelMain.Size = new Size(panelMain.Width, panelLeft.Height);
			}
		}

		private void ActionListView_OperateButtonClick(object sender, ListViewItemMouseClickEventArgs e)
		{
			MsActionItem item = Base.GetActionItem(e.Item);
			if (item == null)
			{
				VideoOS.Platform.EnvironmentManager.Instance.Log("CameraActionControl", true, "ActionListView_OperateButtonClick", "Item is null", null);
				return;
			}

			// Builtin actions can't be deleted, and the request is dropped without a message.
			if (item.Builtin == "Builtin")
			{
				return;
			}

			// Presets refer to actions by ObjectId string, so this string is compared with each
			// preset's Action.
			string id = item.FQID.ObjectId.ToString();
			foreach (ListViewItem i in _controlPreset.ListView.Items)
			{
				MsPresetItem preset = Base.GetPresetItem(i);
				if (preset != null && preset.Action == id)
				{
					Prompt.Show("This action has been referenced by Action Preset and cannot be deleted!", "Warning", MsImage.Png24PromptWarn, false);
					return;
				}
			}

			if (Prompt.Show("The operation will delete the selected Action item, deleted data cannot be restored. Continue?", "Prompt", MsImage.Png24PromptWarn) != DialogResult.OK)
			{
				return;
			}

			// Taken before the row is removed, because afterwards it no longer belongs to the
			// list.
			int index = e.Item.Index;
			_controlAction.ListView.Items.Remove(e.Item);
			item.Delete();
			Notify.Show(this, "Action data deleted successfully!", "Success", MsImage.Png24PromptSuc);
			_configPreset.RefreshAction();
			MsListView listView = _controlAction.ListView;
			if (listView.Items.Count > 0)
			{
				// Selects the previous row. Deleting row 3 selects row 2, and deleting row 0
				// selects the new row 0.
				int newIdx = ((index > 0) ? (index - 1) : 0);
				if (newIdx < listView.Items.Count)
				{
					listView.SelectItemIndex = newIdx;
					MsActionItem action = Base.GetActionItem(listView.Items[newIdx]);
					if (action != null)
					{
						_configAction.SetItem(action);
					}
				}
			}
			else
			{
				_configAction.Clear();
				listView.SelectItemIndex = -1;
			}
		}

		private void ActionListView_AddButtonClick(object sender, MouseEventArgs e)
		{
			if (saveAction())
			{
				_configAction.Clear();
				_controlAction.ListView.SelectItemIndex = -1;
			}
		}

		private void ActionListView_ItemSelecting(object sender, ItemSelectingEventArgs e)
		{
			if (!saveAction())
			{
				// Keeps the current row selected so that the editor's unsaved values stay on
				// screen.
				e.Cancel = true;
			}
		}

		private void ActionListView_ItemSelected(object sender, ItemSelectedEventArgs e)
		{
			// Rows with no action data are ignored, and the editor keeps showing the previous
			// item.
			MsActionItem item = Base.GetActionItem(e.NewItem);
			if (item != null)
			{
				_configAction.SetItem(item);
			}
		}

		private bool saveAction()
		{
			// Returns false only when the user agrees to save and ValueSave fails. With no change,
			// or when the user declines, it returns true and the edits are dropped once the editor
			// loads another item.
			if (_configAction.IsChange && Prompt.Show("Do you want to save change?", "Prompt", MsImage.Png24PromptWarn) == DialogResult.OK && !_configAction.ValueSave())
			{
				return false;
			}

			return true;
		}

		private void PresetListView_OperateButtonClick(object sender, ListViewItemMouseClickEventArgs e)
		{
			MsPresetItem item = Base.GetPresetItem(e.Item);
			if (item == null)
			{
				VideoOS.Platform.EnvironmentManager.Instance.Log("CameraActionControl", true, "PresetListView_OperateButtonClick", "Item is null", null);
				return;
			}

			// No reference check is done here, because nothing in this control refers to presets.
			if (Prompt.Show("The operation will delete the selected Action Preset item, deleted data cannot be restored. Continue?", "Prompt", MsImage.Png24PromptWarn) != DialogResult.OK)
			{
				return;
			}

			int index = e.Item.Index;
			_controlPreset.ListView.Items.Remove(e.Item);
			item.Delete();
			Notify.Show(this, "Successfully deleted Action data!", "Success", MsImage.Png24PromptSuc);
			MsListView listView = _controlPreset.ListView;
			if (listView.Items.Count > 0)
			{
				// Same choice of the previous row as in the action delete.
				int newIdx = ((index > 0) ? (index - 1) : 0);
				if (newIdx < listView.Items.Count)
				{
					listView.SelectItemIndex = newIdx;
					MsPresetItem preset = Base.GetPresetItem(listView.Items[newIdx]);
					if (preset != null)
					{
						_configPreset.SetItem(preset);
					}
				}
			}
			else
			{
				_configPreset.Clear();
				listView.SelectItemIndex = -1;
			}
		}

		private void PresetListView_AddButtonClick(object sender, MouseEventArgs e)
		{
			if (savePreset())
			{
				_configPreset.Clear();
				_controlPreset.ListView.SelectItemIndex = -1;
			}
		}

		private void PresetListView_ItemSelecting(object sender, ItemSelectingEventArgs e)
		{
			// Like the action list: a failed preset save cancels the selection change.
			if (!savePreset())
			{
				e.Cancel = true;
			}
		}

		private void PresetListView_ItemSelected(object sender, ItemSelectedEventArgs e)
		{
			MsPresetItem item = Base.GetPresetItem(e.NewItem);
			if (item != null)
			{
				_configPreset.SetItem(item);
			}
		}

		private bool savePreset()
		{
			// Same rule as saveAction, applied to the preset editor.
			if (_configPreset.IsChange && Prompt.Show("Do you want to save change?", "Prompt", MsImage.Png24PromptWarn) == DialogResult.OK && !_configPreset.ValueSave())
			{
				return false;
			}

			return true;
		}

		protected override void Dispose(bool disposing)
		{
			// components stays null here, so only base disposal happens in practice.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. panelInfo sits at Y 56 with height 34, so panelMain starts at Y 90,
		/// directly beneath it. setPanelInfo recomputes these positions at run time.
		/// </summary>
		private void InitializeComponent()
		{
			panelTitle = new Panel();
			panelTitleUnder = new Panel();
			labelPresets = new Label();
			labelAction = new Label();
			panelLeft = new Panel();
			panelMain = new Panel();
			panelInfo = new Panel();
			labelInfo = new Label();
			pictureInfo = new PictureBox();
			panelTitle.SuspendLayout();
			panelInfo.SuspendLayout();
			((ISupportInitialize)pictureInfo).BeginInit();
			SuspendLayout();
			panelTitle.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			panelTitle.BackColor = Color.White;
			panelTitle.Controls.Add(panelTitleUnder);
			panelTitle.Controls.Add(labelPresets);
			panelTitle.Controls.Add(labelAction);
			panelTitle.Location = new Point(0, 0);
			panelTitle.Name = "panelTitle";
			panelTitle.Size = new Size(1000, 50);
			panelTitle.TabIndex = 0;
			panelTitleUnder.BackColor = Color.DodgerBlue;
			panelTitleUnder.Location = new Point(50, 35);
			panelTitleUnder.Name = "panelTitleUnder";
			panelTitleUnder.Size = new Size(152, 3);
			panelTitleUnder.TabIndex = 2;
			labelPresets.AutoSize = true;
			labelPresets.Font = new Font("等线", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
			labelPresets.Location = new Point(255, 16);
			labelPresets.Name = "labelPresets";
			labelPresets.Size = new Size(99, 15);
			labelPresets.TabIndex = 1;
			labelPresets.Text = "Action Presets";
			labelPresets.MouseClick += labelPresets_MouseClick;
			labelAction.AutoSize = true;
			labelAction.Font = new Font("等线", 9f, FontStyle.Bold, GraphicsUnit.Point, 134);
			labelAction.Location = new Point(50, 16);
			labelAction.Name = "labelAction";
			labelAction.Size = new Size(155, 15);
			labelAction.TabIndex = 0;
			labelAction.Text = "Action Manangement";
			labelAction.MouseClick += labelAction_MouseClick;
			panelLeft.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
			panelLeft.Location = new Point(0, 56);
			panelLeft.Name = "panelLeft";
			panelLeft.Size = new Size(360, 644);
			panelLeft.TabIndex = 1;
			panelMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			panelMain.Location = new Point(366, 90);
			panelMain.Name = "panelMain";
			panelMain.Size = new Size(634, 610);
			panelMain.TabIndex = 2;
			panelInfo.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			panelInfo.Controls.Add(labelInfo);
			panelInfo.Controls.Add(pictureInfo);
			panelInfo.Location = new Point(366, 56);
			panelInfo.Name = "panelInfo";
			panelInfo.Size = new Size(634, 34);
			panelInfo.TabIndex = 28;
			labelInfo.AutoSize = true;
			labelInfo.Location = new Point(37, 9);
			labelInfo.Name = "labelInfo";
			labelInfo.Size = new Size(863, 15);
			labelInfo.TabIndex = 1;
			labelInfo.Text = "After configuring the action, please restart the Event Server and press F5 to refresh the changes in Rules!";
			pictureInfo.Location = new Point(4, 4);
			pictureInfo.Name = "pictureInfo";
			pictureInfo.Size = new Size(24, 24);
			pictureInfo.TabIndex = 0;
			pictureInfo.TabStop = false;
			base.AutoScaleDimensions = new SizeF(8f, 15f);
			base.AutoScaleMode = AutoScaleMode.Font;
			BackColor = Color.WhiteSmoke;
			base.Controls.Add(panelInfo);
			base.Controls.Add(panelMain);
			base.Controls.Add(panelLeft);
			base.Controls.Add(panelTitle);
			base.Name = "CameraActionControl";
			base.Size = new Size(1000, 700);
			panelTitle.ResumeLayout(false);
			panelTitle.PerformLayout();
			panelInfo.ResumeLayout(false);
			panelInfo.PerformLayout();
			((ISupportInitialize)pictureInfo).EndInit();
			ResumeLayout(false);
		}
	}
}
