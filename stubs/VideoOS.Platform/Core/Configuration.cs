// Stand-in for the host SDK's Configuration: plug-in item configurations kept in memory (copies, as
// the host keeps them in its database), and the site read from the JSON site file. Each change a
// plug-in makes is followed by the host's configuration-changed message.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform
{
    public partial class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        private readonly List<KeyValuePair<Guid, Item>> _items = new List<KeyValuePair<Guid, Item>>();

        /// <summary>The site the host serves; empty until LoadSite.</summary>
        public SiteFile Site { get; private set; } = new SiteFile();

        /// <summary>Host side: reads the site file and forgets the item configurations of an earlier site.</summary>
        public void LoadSite(string path)
        {
            Site = JsonConvert.DeserializeObject<SiteFile>(File.ReadAllText(path)) ?? new SiteFile();
            lock (_items) _items.Clear();
        }

        public List<Item> GetItemConfigurations(Guid pluginId, Item parentItem, Guid kind)
        {
            var list = new List<Item>();
            lock (_items)
                foreach (var kv in _items)
                    if (kv.Key == pluginId && kv.Value.FQID.Kind == kind)
                        list.Add(Copy(kv.Value));
            return list;
        }

        public Item GetItemConfiguration(Guid pluginId, Guid kind, Guid id)
        {
            lock (_items)
                foreach (var kv in _items)
                    if (kv.Key == pluginId && kv.Value.FQID.Kind == kind && kv.Value.FQID.ObjectId == id)
                        return Copy(kv.Value);
            return null;
        }

        public void SaveItemConfiguration(Guid pluginId, Item item)
        {
            Store(pluginId, item);
            EnvironmentManager.Instance.ConfigurationChanged();
        }

        private void Store(Guid pluginId, Item item)
        {
            lock (_items)
            {
                _items.RemoveAll(kv => kv.Key == pluginId && kv.Value.FQID.ObjectId == item.FQID.ObjectId);
                _items.Add(new KeyValuePair<Guid, Item>(pluginId, Copy(item)));
            }
        }

        public void DeleteItemConfiguration(Guid pluginId, Item item)
        {
            lock (_items) _items.RemoveAll(kv => kv.Key == pluginId && kv.Value.FQID.ObjectId == item.FQID.ObjectId);
            EnvironmentManager.Instance.ConfigurationChanged();
        }

        private static Item Copy(Item item)
        {
            var f = item.FQID;
            return new Item(new FQID(f.ServerId, f.ParentId, f.ObjectId, f.FolderType, f.Kind), item.Name)
            {
                Properties = new Dictionary<string, string>(item.Properties ?? new Dictionary<string, string>())
            };
        }
    }
}
