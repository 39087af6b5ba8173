/*
 * Registers the user-control side of the human search: it declares no filter configuration types
 * and creates a SearchResultControl for results of HumanSearchResultType.
 */
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterConfigurations;
using System;
using System.Collections.Generic;
using ObjectSearch.SearchCommon;

namespace ObjectSearch.Human.SearchAgent
{

    class HumanSearchUserControl : SearchUserControlsPlugin
    {
        public override Guid Id { get; protected set; } = HumanSearchResultData.HumanSearchUserControlPlugin;

        /// <summary>
        /// Derived from the agent plugin name; if that name lacks AgentPlugin, Replace leaves it
        /// unchanged.
        /// </summary>
        public override string Name { get; protected set; } = ObjectSearchPluginDef.HumanSearchPluginName.Replace("AgentPlugin", "UserControlPlugin");

        /// <summary>
        /// An empty array, so no filter configuration types are declared.
        /// </summary>
        public override IEnumerable<Type> SearchFilterConfigurationTypes { get; protected set; } = new Type[0];

        public override IEnumerable<Guid> SearchResultUserControlTypes { get; protected set; } = new[] {
            HumanSearchResultData.HumanSearchResultType
        };

        public override SearchFilterEditControl CreateSearchFilterEditControl(FilterConfigurationBase filterConfiguration)
        {
            return base.CreateSearchFilterEditControl(filterConfiguration);
        }

        /// <summary>
        /// Only HumanSearchResultType gets a SearchResultControl; any other id goes to the base
        /// implementation.
        /// </summary>
        public override SearchResultUserControl CreateSearchResultUserControl(Guid searchResultUserControlType)
        {
            if (searchResultUserControlType == HumanSearchResultData.HumanSearchResultType)
            {
                return new SearchResultControl();
            }
            return base.CreateSearchResultUserControl(searchResultUserControlType);
        }
    }
}
