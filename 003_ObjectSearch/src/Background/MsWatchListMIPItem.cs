/*
 * Reads watch-list MIP items into a name, an enable flag and a plate list, keyed by item Guid. The
 * plate list comes from Common.ParsePlateList applied to the MsPlateList property.
 */
using System;
using System.Collections.Generic;
using RalvaRio;
using VideoOS.Platform.ConfigurationItems;

namespace ObjectSearch.Background
{
    internal class MsWatchListMIPItem
    {
        public string Name;
        /// <summary>
        /// Kept as the raw property string; callers interpret it.
        /// </summary>
        public string Enable;
        public List<Common.MsLprItem> LprList;

        public static Dictionary<Guid, MsWatchListMIPItem> LoadAll(MIPItemFolder folder)
        {
            Dictionary<Guid, MsWatchListMIPItem> dic = new Dictionary<Guid, MsWatchListMIPItem>();
            foreach (MIPItem item in folder.MIPItems)
            {
                MsWatchListMIPItem watchItem = new MsWatchListMIPItem();
                watchItem.Name = item.Name;
                watchItem.Enable = item.Properties.GetValue("MsEnable");
                watchItem.LprList = Common.ParsePlateList(item.Properties.GetValue("MsPlateList"));
                // A repeated Guid overwrites the earlier entry.
                dic[item.Guid] = watchItem;
            }

            return dic;
        }

    }
}
