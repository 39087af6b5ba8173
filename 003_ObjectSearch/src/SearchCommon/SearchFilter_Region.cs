using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterConfigurations;
using VideoOS.Platform.Search.FilterValues;

namespace ObjectSearch.SearchCommon
{
    /// <summary>
    /// Region filter: a mask per camera; an object passes when its path touches every region of
    /// its camera (see the definitions' SearchFilter).
    /// </summary>
    public class SearchFilter_Region : SearchFilter
    {
        public SearchFilter_Region()
        {
            Name = "Region";
        }

        public override FilterConfigurationBase GetFilterConfiguration()
        {
            return new RegionSelectionFilterConfiguration();
        }

        public override FilterValueBase CreateValue()
        {
            return new RegionSelectionFilterValue();
        }

        public override string GetDisplayValue(FilterValueBase value)
        {
            var f = value as RegionSelectionFilterValue;
            if (f != null)
            {
                return System.Linq.Enumerable.Count(f.Selections) + " region(s)";
            }

            return base.GetDisplayValue(value);
        }
    }
}
