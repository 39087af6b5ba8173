// Stand-in for the host SDK's plug-in base classes: PluginDefinition, BackgroundPlugin, the admin
// ItemManager/ItemNode, the rule engine's ActionManager and the base event.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VideoOS.Platform
{
    public abstract partial class PluginDefinition
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual string Manufacturer => "";
        public virtual string VersionString => "";
        public virtual System.Drawing.Image Icon => null;
        public virtual List<Background.BackgroundPlugin> BackgroundPlugins => new List<Background.BackgroundPlugin>();
        public virtual RuleAction.ActionManager ActionManager => null;
        public virtual List<Admin.ItemNode> ItemNodes => new List<Admin.ItemNode>();
        public abstract void Init();
        public abstract void Close();
    }
}

namespace VideoOS.Platform.Background
{
    public abstract partial class BackgroundPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual List<EnvironmentType> TargetEnvironments => new List<EnvironmentType>();
        public abstract void Init();
        public abstract void Close();
    }
}

namespace VideoOS.Platform.Admin
{
    public enum Category { Unknown, Text, VideoIn, VideoOut, AccessControl, Layout, CustomItems }
    public enum ItemsAllowed { None, One, Many }

    public abstract partial class ItemManager
    {
        public virtual void Init() { }
        public virtual void Close() { }
        public virtual List<Item> GetItems() => new List<Item>();
        public virtual List<Item> GetItems(Item parentItem) => new List<Item>();
        public virtual Item GetItem(FQID fqid) => null;
        public virtual bool IsContextMenuValid(string command) => false;
    }

    public partial class ItemNode
    {
        public ItemNode(Guid kind, Guid parentKind, string nodeText, System.Drawing.Image nodeImage,
            string nodesText, System.Drawing.Image nodesImage, Category category, bool includeInExport,
            ItemsAllowed itemsAllowed, ItemManager itemManager, List<ItemNode> children)
        {
            Kind = kind; ParentKind = parentKind; NodeText = nodeText; NodeImage = nodeImage;
            NodesText = nodesText; NodesImage = nodesImage; Category = category; IncludeInExport = includeInExport;
            ItemsAllowed = itemsAllowed; ItemManager = itemManager; Children = children;
        }
        public Guid Kind { get; }
        public Guid ParentKind { get; }
        public string NodeText { get; }
        public System.Drawing.Image NodeImage { get; }
        public string NodesText { get; }
        public System.Drawing.Image NodesImage { get; }
        public Category Category { get; }
        public bool IncludeInExport { get; }
        public ItemsAllowed ItemsAllowed { get; }
        public ItemManager ItemManager { get; }
        public List<ItemNode> Children { get; }
    }
}

namespace VideoOS.Platform.RuleAction
{
    public abstract partial class ActionManager
    {
        public abstract Collection<ActionDefinition> GetActionDefinitions();
        public abstract void ExecuteAction(Guid actionId, Collection<FQID> actionItems, Data.BaseEvent sourceEvent);
        public virtual void ExecuteAction2(Guid actionId, Collection<FQID> actionItems, Collection<FQID> actionItems2, Data.BaseEvent sourceEvent) { }
    }

    public partial class ActionDefinition
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SelectionText { get; set; }
        public string DescriptionText { get; set; }
        public ActionElement ActionItemKind { get; set; }
    }

    public partial class ActionElement
    {
        public string DefaultText { get; set; }
        public Collection<Guid> ItemKinds { get; set; }
    }
}

namespace VideoOS.Platform.Data
{
    public partial class BaseEvent { }
}

namespace VideoOS.Platform.UI
{
    public static partial class Util
    {
        public const int PluginIx = 0;
        private static System.Windows.Forms.ImageList _imageList;
        /// <summary>The host's tree images; blank placeholders here.</summary>
        public static System.Windows.Forms.ImageList ImageList
        {
            get
            {
                if (_imageList == null)
                {
                    _imageList = new System.Windows.Forms.ImageList();
                    _imageList.Images.Add(new System.Drawing.Bitmap(16, 16));
                }
                return _imageList;
            }
        }
    }
}
