/*
 * Supplies the UI controls for vehicle search results and for the range filter. It declares one
 * result type and one filter configuration type. Its two factory methods build the matching
 * control for either and fall back to the base class for anything else.
 */
using System;
using System.Collections.Generic;
using ObjectSearch.SearchCommon;
using ObjectSearch.Vehicle.SearchAgent;
using CameraLPR.SearchUserControl;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterConfigurations;

namespace ObjectSearch.Vehicle.SearchUserControl
{
    class VehicleSearchUserControl : SearchUserControlsPlugin
    {
        public override Guid Id { get; protected set; } = VehicleSearchResultData.VehicleSearchUserControlPlugin;

        /// <summary>
        /// If the agent name does not contain "AgentPlugin", Replace returns it unchanged and both
        /// plugins end up with the same name.
        /// </summary>
        public override string Name { get; protected set; } = ObjectSearchPluginDef.VehicleSearchPluginName.Replace("AgentPlugin", "UserControlPlugin");

        public override IEnumerable<Guid> SearchResultUserControlTypes { get; protected set; } = new[] {VehicleSearchResultData.VehicleSearchResultType};
        public override IEnumerable<Type> SearchFilterConfigurationTypes { get; protected set; } = new[]{typeof(CameraLPRFilterConfigurationRangeControl)};

        public override SearchResultUserControl CreateSearchResultUserControl(Guid searchResultUserControlType)
        {
            // Only the GUID declared in SearchResultUserControlTypes yields a SearchResultControl;
            // any other GUID is left to the base implementation.
            if (searchResultUserControlType == VehicleSearchResultData.VehicleSearchResultType)
            {
                return new SearchResultControl();
            }
            return base.CreateSearchResultUserControl(searchResultUserControlType);
        }

        public override SearchFilterEditControl CreateSearchFilterEditControl(FilterConfigurationBase filterConfiguration)
        {
            // The pattern match both tests and casts, so the range control receives the exact
            // configuration it edits.
            if (filterConfiguration is CameraLPRFilterConfigurationRangeControl rangeConfiguration)
            {
                return new CameraLPRSearchFilterRangeControl(rangeConfiguration);
            }
            return base.CreateSearchFilterEditControl(filterConfiguration);
        }
    }
}
