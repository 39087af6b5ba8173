using System.Windows.Forms;
using VideoOS.Platform.Admin;

namespace ObjectMetadata.Admin
{
    /// <summary>
    /// Page of one plugin tree node. MsNodeManager creates it, fills it when the node is chosen,
    /// saves it when the user saves and closes it with the node.
    /// </summary>
    public class MsNodeControl : UserControl
    {
        /// <summary>
        /// The node's manager, set by MsNodeManager after creating the page.
        /// </summary>
        public ItemManager ItemMgr { get; set; }

        public virtual void FillContent()
        {
        }

        public virtual void Close()
        {
        }

        /// <summary>
        /// Pages without their own save report success.
        /// </summary>
        public virtual bool Save()
        {
            return true;
        }
    }
}
