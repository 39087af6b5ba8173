/*
 * Admin-side item manager that shows a single detail control for a node and passes loading and
 * saving to that control, while keeping no items of its own. The control comes from a factory
 * delegate the caller supplies. It is built on the first request and cached until it is released,
 * and filling and saving happen only while a control exists. Item creation hands back the current
 * item, and item lookups return an empty list or null.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using ObjectMetadata.Background;

namespace ObjectMetadata.Admin
{
    internal class MsNodeManager : ItemManager
    {
        /// <summary>
        /// used to return the current item name after constructor in subclasses
        /// </summary>
        public string NodeName = string.Empty;
        public delegate MsNodeControl FnNewUserControl();

        /// <summary>
        /// Must be assigned before GenerateDetailUserControl is first called, since that method
        /// invokes it without a null check.
        /// </summary>
        public FnNewUserControl NewUserControl = null;

        private MsNodeControl _userControl = null;
        
        // constructor
        public MsNodeManager() {}

        public override void Init()
        {
        }

        public override void Close()
        {
            // Closes the cached control, if one was created, before the base cleanup runs.
            _userControl?.Close();
            base.Close();
        }

        public override UserControl GenerateDetailUserControl()
        {
            if (_userControl == null)
            {
                _userControl = NewUserControl();
                // Gives the new control a reference back to this manager.
                _userControl.ItemMgr = this;
            }
            return _userControl;
        }

        public override void ReleaseUserControl()
        {
            // Only drops the cached reference, so the next GenerateDetailUserControl call builds a
            // fresh control through the factory.
            if (_userControl != null)
                _userControl = null;
        }

        public override void ClearUserControl()
        {
        }

        public override void FillUserControl()
        {
        }

        public override void FillUserControl(Item item)
        {
            if (_userControl != null)
            {
                // Asks the DeviceAssistant singleton to check initialization, if an instance
                // exists, before the control fills its content.
                DeviceAssistant.Instance?.CheckInit();
                _userControl.FillContent();
            }
        }

        public override bool ValidateAddUserControl(UserControl addUserControl)
        {
            return true;
        }

        public override string GetItemName()
        {
            return "";
        }

        public override void SetItemName(string name)
        {
        }

        public override bool ValidateAndSaveUserControl()
        {
            // The control's Save result decides whether saving succeeds; with no control there is
            // nothing to check, so true is returned.
            if (_userControl != null)
                return _userControl.Save();
            return true;
        }

        public override bool ValidateAndSaveItemSummary(Item item, List<object> allValues, List<int> changedIndices,
            out int errIndex)
        {
            errIndex = -1;
            return true;
        }

        public override Item CreateItem(Item parentItem, FQID suggestedFQID)
        {
            // Returns the base manager's current item rather than building one from the parent or
            // the suggested FQID.
            return base.CurrentItem;
        }

        public override Item CreateItem(Item parentItem, FQID suggestedFQID, UserControl addUserControl)
        {
            return base.CurrentItem;
        }
        public override void DeleteItem(Item item)
        {
        }

        public override List<Item> GetItems()
        {
            return new List<Item>();
        }

        public override List<Item> GetItems(Item parentItem)
        {
            // Unlike GetItems(), which returns an empty list, this overload returns null.
            return null; // no sub items
        }

        public override Item GetItem(FQID fqid)
        {
            return null;
        }

        public override OperationalState GetOperationalState(Item item)
        {
            return OperationalState.Ok;
        }

        public override bool IsContextMenuValid(string command)
        {
            return true;
        }
    }
}
