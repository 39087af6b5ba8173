using ObjectSearch.SearchCommon;
using ObjectSearch.SearchUserControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;

namespace ObjectSearch.Vehicle.SearchUserControl
{
    public partial class TreeSelectionEditControl : SearchFilterEditControl, INotifyPropertyChanged
    {
        #region Fields

        private IList<TreeItemViewModel> _allItems;
        private bool _updatingSelectedIds; // guards against re-entrant Changed events while we mutate FilterValue.

        #endregion

        #region Properties

        public ObservableCollection<TreeItemViewModel> TreeItems { get; } = new ObservableCollection<TreeItemViewModel>();

        private string _searchText = string.Empty;

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    ApplySearchFilter();
                }
            }
        }

        #endregion


        #region Constructor

        public TreeSelectionEditControl(TreeSelectionFilterConfiguration config)
        {
            InitializeComponent();
            DataContext = this;

            // A null config.TreeItems yields an empty tree.
            _allItems = TreeItemViewModel.BuildViewModels(config.TreeItems, this);
            foreach (var item in _allItems)
                TreeItems.Add(item);

            if (!string.IsNullOrEmpty(config.SearchBoxWatermark))
                searchBox.Tag = config.SearchBoxWatermark;
        }

        #endregion

        #region SearchFilterEditControl

        public override void Init()
        {
            var filterValue = (SelectionFilterValue)FilterValue;
            // The initial restore never writes the filter value, because restore paths pass
            // updateSelectedIds false.
            RestoreCheckStates(filterValue.SelectedIds);
            filterValue.Changed += FilterValueChanged;

            ApplySearchWatermark();
        }

        /// <summary>
        /// Mirrors the subscription in Init, so the filter value stops calling into this control
        /// after it is closed.
        /// </summary>
        public override void Close()
        {
            ((SelectionFilterValue)FilterValue).Changed -= FilterValueChanged;
        }

        private void FilterValueChanged(object sender, EventArgs e)
        {
            // Changes made outside the control re-derive the whole tree, and this path never
            // writes back to the filter value; the control's own write in RebuildSelectedIds is
            // skipped.
            if (_updatingSelectedIds) return;
            var filterValue = (SelectionFilterValue)FilterValue;
            RestoreCheckStates(filterValue.SelectedIds);
        }

        #endregion

        #region Mouse handling

        /// <summary>
        /// Makes clicking a row toggle its checkbox without the checkbox having to be clicked directly.
        /// Ignores clicks that originated on a CheckBox, the expander toggle, or a nested TreeViewItem
        /// so those keep their standard behavior.
        /// </summary>
        private void OnTreeViewItemPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is TreeViewItem item)) return;
            if (!(item.DataContext is TreeItemViewModel vm)) return;

            var current = e.OriginalSource as DependencyObject;
            // Walks from the clicked element up to this row container only.
            // PreviewMouseLeftButtonDown tunnels through every ancestor row first, so stopping at
            // a nested TreeViewItem leaves the click to the inner row's own handler.
            while (current != null && current != sender)
            {
                if (current is CheckBox || current is ToggleButton || current is TreeViewItem)
                    return;
                current = VisualTreeHelper.GetParent(current);
            }

            // Unlike the checkbox's own cycle, a row click on an indeterminate node checks it.
            vm.IsChecked = vm.IsChecked == true ? false : true;
            // Marking the event handled stops it from tunnelling further and marks the matching
            // bubbling mouse-down as handled too.
            e.Handled = true;
        }

        #endregion

        #region Selection helpers

        /// <summary>
        /// Rebuilds the control's selected-ID set from the current tree state and pushes it into the filter value.
        /// <para>
        /// Must be called after any user-driven check change; pairs with TreeItemViewModel.SetIsChecked(updateSelectedIds: true),
        /// which is the only intended entry point. Not for internal SyncFromChildren/RestoreCheckStates paths.
        /// </para>
        /// <para>
        /// Re-entrancy-guarded by _updatingSelectedIds: mutating FilterValue may raise Changed synchronously,
        /// which would otherwise trigger RestoreCheckStates and overwrite the ID list we just wrote.
        /// </para>
        /// </summary>
        public void RebuildSelectedIds()
        {
            if (_updatingSelectedIds) return;
            _updatingSelectedIds = true;
            try
            {
                var filterValue = (SelectionFilterValue)FilterValue;
                // Returning here still runs the finally block, so the guard is reset.
                if (filterValue == null) return;

                // A set is used because a country key can be shared by many checked nodes or equal
                // a checked node's key. Each ID is added only once.
                var ids = new HashSet<Guid>();
                CollectCheckedIds(_allItems, ids);
                CollectCountryKeys(_allItems, ids);
                filterValue.SetSelectedIds(ids);
            }
            finally
            {
                _updatingSelectedIds = false;
            }
        }

        /// <summary>
        /// A checked parent is added along with all its descendants, since checking propagates
        /// down. An indeterminate parent is not added.
        /// </summary>
        private static void CollectCheckedIds(IList<TreeItemViewModel> items, HashSet<Guid> ids)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                if (item.IsChecked == true)
                    ids.Add(GuidPool.guid(item.Key));
                CollectCheckedIds(item.Children, ids);
            }
        }

        /// <summary>
        /// Also collects CountryKeys of checked nodes so the country of each checked item is part of the selection.
        /// </summary>
        private static void CollectCountryKeys(IList<TreeItemViewModel> items, HashSet<Guid> ids)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                if (item.IsChecked == true && !string.IsNullOrEmpty(item.CountryKey))
                    ids.Add(GuidPool.guid(item.CountryKey));
                if (item.Children != null)
                    CollectCountryKeys(item.Children, ids);
            }
        }

        /// <summary>
        /// Restores the tree to match the supplied selected IDs and normalizes parent check states bottom-up.
        /// <para>
        /// Children are restored first; parents are then derived via SyncFromChildren so indeterminate (null)
        /// check state reflects the actual children mix rather than stale state.
        /// </para>
        /// <para>
        /// Setters use updateSelectedIds: false to avoid reacting to our own restore step.
        /// </para>
        /// </summary>
        private void RestoreCheckStates(IReadOnlyCollection<Guid> selectedIds)
        {
            // A null selection unchecks every leaf.
            var selectedSet = new HashSet<Guid>(selectedIds ?? Array.Empty<Guid>());
            RestoreLeafStates(_allItems, selectedSet);
            SyncAllParentsFromChildren(_allItems);
        }

        /// <summary>
        /// Only leaves read the selection. Parent IDs in it are ignored, and parents are derived
        /// afterwards. Example: a set holding only a parent's ID leaves that parent unchecked if
        /// none of its leaves' IDs are present.
        /// </summary>
        private static void RestoreLeafStates(IList<TreeItemViewModel> items, HashSet<Guid> selectedIds)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                if (item.Children.Count == 0)
                {
                    bool isSelected = selectedIds.Contains(GuidPool.guid(item.Key));
                    item.SetIsChecked(isSelected, updateParent: false, updateSelectedIds: false);
                }
                RestoreLeafStates(item.Children, selectedIds);
            }
        }

        private static void SyncAllParentsFromChildren(IList<TreeItemViewModel> items)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                // Bottom-up: child parents must be synced before this node's state can be derived.
                SyncAllParentsFromChildren(item.Children);
                // Skip leaves explicitly - SyncFromChildren no-ops on Count == 0, which would leave
                // a leaf's state as-is; the explicit guard documents the intent.
                if (item.Children.Count > 0)
                    item.SyncFromChildren(updateSelectedIds: false);
            }
        }

        #endregion

        #region Search filter

        /// <summary>
        /// Applies the current search text to item visibility and auto-expands top-level branches containing matches.
        /// <para>
        /// When the search text is empty, everything becomes visible again.
        /// </para>
        /// </summary>
        private void ApplySearchFilter()
        {
            // Matching is a case-insensitive substring test on Display, with surrounding
            // whitespace in the search text ignored.
            string filter = (_searchText ?? string.Empty).Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(filter))
            {
                // Clearing the filter shows everything again but leaves branches expanded by
                // earlier searches expanded.
                SetAllVisible(_allItems, true);
                return;
            }

            // Hide everything first; MarkMatches selectively reveals matches + their ancestors.
            SetAllVisible(_allItems, false);
            MarkMatches(_allItems, filter);

            // Expand top-level branches that contain matches so the user sees where they are.
            foreach (var item in _allItems)
                if (item.IsVisible && item.Children.Count > 0)
                    item.IsExpanded = true;
        }

        private static void SetAllVisible(IList<TreeItemViewModel> items, bool visible)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                item.IsVisible = visible;
                SetAllVisible(item.Children, visible);
            }
        }

        /// <summary>
        /// Returns whether any item in the list or below it matched. A matching parent does not
        /// reveal its children. Each descendant stays hidden unless it or one of its own
        /// descendants matches.
        /// </summary>
        private static bool MarkMatches(IList<TreeItemViewModel> items, string filter)
        {
            if (items == null) return false;
            bool anyMatch = false;
            foreach (var item in items)
            {
                bool selfMatch = item.Display?.ToLowerInvariant().Contains(filter) == true;
                // Computed before the test below, so the recursion always runs. Folding it into
                // the || would skip marking the descendants of an item that matches itself.
                bool childMatch = MarkMatches(item.Children, filter);

                if (selfMatch || childMatch)
                {
                    item.IsVisible = true;
                    anyMatch = true;
                }
            }
            return anyMatch;
        }

        private void ApplySearchWatermark()
        {
            var cfg = FilterConfiguration as TreeSelectionFilterConfiguration;
            // The constructor already puts the watermark in the search box Tag from its config
            // argument. Here it comes from FilterConfiguration instead, with fixed text when that
            // is missing or of another type.
            string watermark = cfg?.SearchBoxWatermark ?? "Search...";
            searchBox.ToolTip = watermark;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
