using ObjectSearch.SearchCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace ObjectSearch.Vehicle.SearchUserControl
{
    /// <summary>
    /// One node of the checkable tree. True and false are explicit states; null means the node's
    /// children are mixed.
    /// </summary>
    public class TreeItemViewModel : INotifyPropertyChanged
    {
        #region Constructor

        public TreeItemViewModel(string key, string display, string countryKey)
        {
            Key = key;
            Display = display;
            CountryKey = countryKey;
            Children = new ObservableCollection<TreeItemViewModel>();
        }

        #endregion

        #region Properties

        public string Key { get; }
        public string Display { get; }
        public string CountryKey { get; }
        public ObservableCollection<TreeItemViewModel> Children { get; }
        public TreeItemViewModel Parent { get; set; }
        public TreeSelectionEditControl EditControl { get; set; }

        private bool _isVisible = true;

        public bool IsVisible
        {
            get => _isVisible;
            // Visibility is computed from IsVisible, so both change notifications must be raised
            // for the bound TreeViewItem to update.
            set { if (_isVisible != value) { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); OnPropertyChanged(nameof(Visibility)); } }
        }

        public Visibility Visibility => IsVisible ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Starts as null, so every node is indeterminate until a restore sets the leaves and
        /// derives the parents.
        /// </summary>
        private bool? _isChecked;

        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                // When a checked box is cycled by the user, skip the indeterminate state and go straight to unchecked.
                if (_isChecked == true && value == null)
                    value = false;

                SetIsChecked(value, updateParent: true, updateSelectedIds: true);
            }
        }

        #endregion

        #region Check state

        /// <summary>
        /// Sets the check state of this node and propagates downward.
        /// <para>
        /// Caller controls how far the update propagates to avoid redundant recursion:
        /// </para>
        /// <para>
        /// - <paramref name="updateParent"/> = true: after updating this node, call the parent's
        ///   SyncFromChildren to refresh the parent's state from all children.
        /// </para>
        /// <para>
        /// - <paramref name="updateSelectedIds"/> = true: also flush the control's selected ID list.
        ///   Should only be true on the user-initiated entry-point (see IsChecked setter).
        /// </para>
        /// </summary>
        public void SetIsChecked(bool? value, bool updateParent, bool updateSelectedIds)
        {
            // Returning on an unchanged value is what ends upward propagation. Once an ancestor's
            // derived state stays the same, nothing above it can change either.
            if (_isChecked == value) return;
            _isChecked = value;

            OnPropertyChanged(nameof(IsChecked));

            // If this node is now explicitly checked/unchecked, propagate that state to all descendants.
            if (value != null)
            {
                // Children are told not to sync this node. The single sync below runs once all of
                // them are set.
                foreach (var child in Children)
                    child.SetIsChecked(value, updateParent: false, updateSelectedIds: false);
            }

            if (updateParent && Parent != null) Parent.SyncFromChildren(updateSelectedIds);

            if (updateSelectedIds) EditControl?.RebuildSelectedIds();
        }

        /// <summary>
        /// Derives this node's check state from its children (all-checked -> true, none -> false, mixed -> null/indeterminate).
        /// <para>
        /// Assumes children are already in their final state. Callers that changed a child should
        /// propagate upward via SetIsChecked(updateParent: true) rather than calling this directly on every ancestor.
        /// </para>
        /// </summary>
        public void SyncFromChildren(bool updateSelectedIds)
        {
            // Leaves keep whatever state was set on them.
            if (Children.Count == 0) return;

            // An indeterminate child counts as neither checked nor unchecked, so it alone makes
            // this node indeterminate. Example: 3 children with 2 checked and 1 unchecked give
            // null, and all 3 checked give true.
            int checkedCount = Children.Count(c => c.IsChecked == true);
            int uncheckedCount = Children.Count(c => c.IsChecked == false);

            bool? state = checkedCount == Children.Count ? true
                        : uncheckedCount == Children.Count ? false
                        : (bool?)null;

            SetIsChecked(state, updateParent: true, updateSelectedIds: updateSelectedIds);
        }

        #endregion

        #region Expansion

        private bool _isExpanded;

        public bool IsExpanded
        {
            get => _isExpanded;
            set { if (_isExpanded != value) { _isExpanded = value; OnPropertyChanged(nameof(IsExpanded)); } }
        }

        #endregion

        #region Model builder

        /// <summary>
        /// Converts a domain TreeNode list into observable view models and wires up parent links.
        /// The returned list is a fresh list of top-level view models; children are added to each node's Children collection.
        /// </summary>
        public static IList<TreeItemViewModel> BuildViewModels(List<TreeNode> nodes, TreeSelectionEditControl editControl, TreeItemViewModel parent = null)
        {
            var result = new List<TreeItemViewModel>();
            if (nodes == null) return result;

            foreach (var node in nodes)
            {
                // One edit control instance is shared by every view model in the tree.
                var vm = new TreeItemViewModel(node.Key, node.Display, node.CountryKey)
                {
                    Parent = parent,
                    EditControl = editControl
                };

                if (node.Children != null && node.Children.Count > 0)
                {
                    // Passing vm as the parent wires each child's Parent link before the child is
                    // added to vm.Children.
                    foreach (var child in BuildViewModels(node.Children, editControl, vm))
                        vm.Children.Add(child);
                }

                result.Add(vm);
            }

            return result;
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
