// Stands in for the host SDK's ConfigurationItems view of plug-in items (MIPKindFolder, MIPKind,
// MIPItemFolder, MIPItem): the same item configurations Configuration keeps, grouped by kind.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VideoOS.Platform
{
    public partial class Configuration
    {
        /// <summary>Copies of every stored item configuration of any plug-in.</summary>
        internal List<Item> AllItemConfigurations()
        {
            lock (_items) return _items.Select(kv => Copy(kv.Value)).ToList();
        }
    }
}

namespace VideoOS.Platform.ConfigurationItems
{
    public class MIPKindFolder
    {
        private readonly ServerId _serverId;

        public MIPKindFolder(ServerId serverId)
        {
            _serverId = serverId;
        }

        public List<MIPKind> MIPKinds =>
            Configuration.Instance.AllItemConfigurations().GroupBy(i => i.FQID.Kind).Select(g => new MIPKind(g.Key, g.ToList())).ToList();
    }

    public class MIPKind
    {
        internal MIPKind(Guid kind, List<Item> items)
        {
            Guid = kind;
            MIPItemFolder = new MIPItemFolder(items);
        }

        public Guid Guid { get; }
        public MIPItemFolder MIPItemFolder { get; }
    }

    public class MIPItemFolder
    {
        internal MIPItemFolder(List<Item> items)
        {
            MIPItems = items.Select(i => new MIPItem(i)).ToList();
        }

        public List<MIPItem> MIPItems { get; }
    }

    public class MIPItem
    {
        internal MIPItem(Item item)
        {
            Guid = item.FQID.ObjectId;
            Name = item.Name;
            Properties = new MIPItemProperties(item.Properties);
        }

        public Guid Guid { get; }
        public string Name { get; }
        public MIPItemProperties Properties { get; }

        public string GetProperty(string key) => Properties.GetValue(key);
    }

    public class MIPItemProperties
    {
        private readonly Dictionary<string, string> _values;

        internal MIPItemProperties(Dictionary<string, string> values)
        {
            _values = values;
        }

        /// <summary>The property's value, or null when the item has none.</summary>
        public string GetValue(string key) => _values.TryGetValue(key, out var value) ? value : null;
    }
}
