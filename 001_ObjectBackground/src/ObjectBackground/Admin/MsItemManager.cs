/*
 * Lists this plugin's configuration items of one kind for the administration side. PluginId and
 * KindId are read each time GetItems runs, so they must be set before it is called; child-item and
 * single-item lookups return null, and every context-menu command is refused.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;

namespace ObjectBackground.Admin
{
    internal class MsItemManager : VideoOS.Platform.Admin.ItemManager
    {
        /// <summary>
        /// Filter values passed to the configuration lookup in GetItems; they start as Guid.Empty
        /// until a caller assigns them.
        /// </summary>
        public Guid PluginId = Guid.Empty;
        public Guid KindId = Guid.Empty;
        public string ItemName = string.Empty;

        public MsItemManager() : base() { }

        public override void Init() { }
        public override void Close()
        {
            base.Close();
        }

        public override List<Item> GetItems()
        {
            return VideoOS.Platform.Configuration.Instance.GetItemConfigurations(PluginId, null, KindId);
        }

        public override List<Item> GetItems(Item parentItem)
        {
            return null;
        }

        public override Item GetItem(FQID fqid)
        {
            return null;
        }

        public override bool IsContextMenuValid(string command)
        {
            return false;
        }
    }
}
