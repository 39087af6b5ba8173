// Stand-in for the host SDK's admin-client parts used by 002: where a plug-in's nodes are placed, its
// top page, the item manager's page members, and the host's tree images.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VideoOS.Platform.Admin
{
    public enum AdminPlacementHint { Root, ItemNodeChildren, RootAndItemNodeChildren }

    public enum OperationalState { Ok, OkActive, Warning, Error, Disabled }

    public abstract partial class ItemManager
    {
        /// <summary>The item the admin client has chosen; set by the host before it fills the page.</summary>
        public Item CurrentItem { get; set; }

        public virtual UserControl GenerateDetailUserControl() => null;
        public virtual void ReleaseUserControl() { }
        public virtual void ClearUserControl() { }
        public virtual void FillUserControl() { }
        public virtual void FillUserControl(Item item) { }
        public virtual bool ValidateAddUserControl(UserControl addUserControl) => true;
        public virtual string GetItemName() => "";
        public virtual void SetItemName(string name) { }
        public virtual bool ValidateAndSaveUserControl() => true;
        public virtual bool ValidateAndSaveItemSummary(Item item, List<object> allValues, List<int> changedIndices, out int errIndex)
        {
            errIndex = -1;
            return true;
        }
        public virtual Item CreateItem(Item parentItem, FQID suggestedFQID) => null;
        public virtual Item CreateItem(Item parentItem, FQID suggestedFQID, UserControl addUserControl) => null;
        public virtual void DeleteItem(Item item) { }
        public virtual OperationalState GetOperationalState(Item item) => OperationalState.Ok;
    }

    public partial class ItemNode
    {
        public ItemNode(Guid kind, Guid parentKind, string nodeText, System.Drawing.Image nodeImage,
            string nodesText, System.Drawing.Image nodesImage, Category category, bool includeInExport,
            ItemsAllowed itemsAllowed, ItemManager itemManager)
            : this(kind, parentKind, nodeText, nodeImage, nodesText, nodesImage, category, includeInExport,
                itemsAllowed, itemManager, null)
        {
        }
    }
}

namespace VideoOS.Platform
{
    public abstract partial class PluginDefinition
    {
        public virtual Admin.AdminPlacementHint AdminPlacementHint => Admin.AdminPlacementHint.Root;
        /// <summary>True when the top page should take the whole panel of the admin client.</summary>
        public virtual bool UserControlFillEntirePanel => true;
        /// <summary>The page the admin client shows for the plug-in's top node.</summary>
        public virtual UserControl GenerateUserControl() => null;
    }
}

namespace VideoOS.Platform.UI
{
    public static partial class Util
    {
        // The host's tree images are blank placeholders here, all at index PluginIx.
        public const int ServerIconIx = PluginIx;
        public const int FolderIconIx = PluginIx;

        public static int BuiltInItemToImageIndex(Item item) => PluginIx;
    }
}
