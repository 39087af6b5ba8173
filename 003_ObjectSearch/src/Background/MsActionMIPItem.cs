/*
 * Turns every MIP item in a folder into an action definition keyed by the item's Guid. Each action
 * holds two request sets, Check/Method/Url/Body/Expected and their "2" counterparts, read from
 * Ms-prefixed properties. Bodies pass through Common.DecodeBody, while the other values are kept
 * as stored. An empty menu name falls back to the item's name.
 */
using System;
using System.Collections.Generic;
using RalvaRio;
using VideoOS.Platform.ConfigurationItems;

namespace ObjectSearch.Background
{
    internal class MsActionMIPItem
    {
        public string Check;
        public string MenuDir;
        public string MenuName;
        public string Method;
        public string Url;
        public string Body;
        public string Expected;

        public string Check2;
        public string Method2;
        public string Url2;
        public string Body2;
        public string Expected2;

        /// <summary>
        /// An empty folder yields an empty dictionary, not null.
        /// </summary>
        public static Dictionary<Guid, MsActionMIPItem> LoadAll(MIPItemFolder folder)
        {
            Dictionary<Guid, MsActionMIPItem> dic = new Dictionary<Guid, MsActionMIPItem>();
            foreach (MIPItem item in folder.MIPItems)
            {
                MsActionMIPItem actionItem = new MsActionMIPItem();
                actionItem.Check = item.Properties.GetValue("MsCheck");
                actionItem.MenuDir = item.Properties.GetValue("MsMenuDir");
                actionItem.MenuName = item.Properties.GetValue("MsMenuName");
                actionItem.Method = item.Properties.GetValue("MsMethod");
                actionItem.Url = item.Properties.GetValue("MsUrl");
                actionItem.Expected = item.Properties.GetValue("MsExpected");

                actionItem.Check2 = item.Properties.GetValue("MsCheck2");
                actionItem.Method2 = item.Properties.GetValue("MsMethod2");
                actionItem.Url2 = item.Properties.GetValue("MsUrl2");
                actionItem.Expected2 = item.Properties.GetValue("MsExpected2");

                // Only the two bodies are decoded.
                actionItem.Body = Common.DecodeBody(item.Properties.GetValue("MsBody"));
                actionItem.Body2 = Common.DecodeBody(item.Properties.GetValue("MsBody2"));

                // A missing or empty MsMenuName is replaced by item.Name, so every action gets a
                // label unless the item name is also empty.
                if (string.IsNullOrEmpty(actionItem.MenuName))
                {
                    actionItem.MenuName = item.Name;
                }

                // Indexer assignment means a repeated Guid overwrites the earlier entry instead of
                // throwing.
                dic[item.Guid] = actionItem;
            }

            return dic;
        }

    }
}
