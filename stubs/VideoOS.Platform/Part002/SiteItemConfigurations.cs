// Stand-in for the host's database of plug-in item configurations as an earlier run left it: the
// site file's ItemConfigurations (e.g. a camera item an earlier version of a plug-in saved), put into
// the store by the host side after LoadSite, which starts the store empty.
using System;
using System.Collections.Generic;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.StandIn
{
    public partial class SiteFile
    {
        public List<SiteItemConfiguration> ItemConfigurations = new List<SiteItemConfiguration>();
    }

    public partial class SiteItemConfiguration
    {
        public Guid PluginId;
        public Guid Kind;
        public Guid Id = Guid.NewGuid();
        public string Name;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
    }
}

namespace VideoOS.Platform
{
    public partial class Configuration
    {
        /// <summary>Host side: stores the site file's item configurations.</summary>
        public void LoadSiteItemConfigurations()
        {
            foreach (var c in Site.ItemConfigurations)
                Store(c.PluginId, new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, c.Id, FolderType.No, c.Kind), c.Name) { Properties = c.Properties });
        }
    }
}
