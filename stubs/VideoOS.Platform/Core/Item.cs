// Stand-in for the host SDK's Item: a configuration item or a site device, with its properties.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform
{
    public enum HasChildren { No, Yes }
    public enum HasRelated { No, Yes }

    public partial class Item
    {
        public Item() { Properties = new Dictionary<string, string>(); }
        public Item(FQID fqid, string name) : this() { FQID = fqid; Name = name; }

        public FQID FQID { get; set; }
        public virtual string Name { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public HasChildren HasChildren { get; set; }
        public HasRelated HasRelated { get; set; }
        public bool Enabled { get; set; } = true;
        /// <summary>Asks the host to keep the properties encrypted; kept as a flag here.</summary>
        public bool Encrypt { get; set; }

        /// <summary>Children of a site item (hardware's devices); the stand-in's Configuration fills them.</summary>
        internal List<Item> Children = new List<Item>();
        internal List<Item> Related = new List<Item>();

        public virtual List<Item> GetChildren() => new List<Item>(Children);
        public virtual List<Item> GetRelated() => new List<Item>(Related);

        public override string ToString() => Name;
    }
}
