using System.Collections.Generic;
using VideoOS.Platform.Search.FilterConfigurations;

namespace ObjectSearch.Vehicle.SearchUserControl
{
    /// <summary>
    /// Configuration of the tree editor (TreeSelectionEditControl): the country/region tree and the
    /// search box hint.
    /// </summary>
    public class TreeSelectionFilterConfiguration : FilterConfigurationBase
    {
        public List<TreeNode> TreeItems { get; set; }
        public string SearchBoxWatermark { get; set; }
    }

    /// <summary>
    /// One node of the tree: Key is the label whose GuidPool id is selected; a region's CountryKey
    /// names its country, which is selected along with it.
    /// </summary>
    public class TreeNode
    {
        public string Key { get; set; }
        public string Display { get; set; }
        public string CountryKey { get; set; }
        public List<TreeNode> Children { get; set; }
    }
}
