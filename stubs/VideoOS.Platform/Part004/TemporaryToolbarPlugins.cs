// TEMPORARY (004 helper): PluginDefinition.ViewItemToolbarPlugins, shared by 003 and 004; to be replaced by 003's.
using System.Collections.Generic;

namespace VideoOS.Platform
{
    public abstract partial class PluginDefinition
    {
        public virtual List<Client.ViewItemToolbarPlugin> ViewItemToolbarPlugins => new List<Client.ViewItemToolbarPlugin>();
    }
}
