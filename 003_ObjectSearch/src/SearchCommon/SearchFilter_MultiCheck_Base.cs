using System;
using System.Collections.Generic;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterConfigurations;
using VideoOS.Platform.Search.FilterValues;

namespace ObjectSearch.SearchCommon
{
    /// <summary>
    /// A filter offering a check list; the selected ids are the keys of the dictionary given to
    /// Init.
    /// </summary>
    public class SearchFilter_MultiCheck_Base : SearchFilter
    {
        /// <summary>
        /// Stays empty until a subclass calls Init, and such a filter offers no items.
        /// </summary>
        private Dictionary<Guid, string> _items = new Dictionary<Guid, string>();

        protected void Init(string name, Dictionary<Guid, string> items)
        {
            Name = name;
            // The dictionary is kept by reference; filters given the same dictionary share it.
            _items = items;
        }

        public override FilterConfigurationBase GetFilterConfiguration()
        {
            return new SelectionFilterConfiguration { Items = _items };
        }

        public override FilterValueBase CreateValue()
        {
            return new SelectionFilterValue();
        }

        public override string GetDisplayValue(FilterValueBase value)
        {
            var f = value as SelectionFilterValue;
            if (f != null)
            {
                return Common.Common.getDisplayValue(f, _items);
            }

            return base.GetDisplayValue(value);
        }
    }
}
