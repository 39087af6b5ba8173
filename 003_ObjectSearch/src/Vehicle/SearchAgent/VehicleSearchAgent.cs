/*
 * Registers the vehicle search agent with the search framework. Init gathers the static filters
 * exposed by VehicleSearchDefinition into one list and wraps them, with an icon, in a filter
 * category. CreateSearchDefinition then hands each search scope to a new VehicleSearchDefinition.
 * Init must run before SearchFilterCategory is read, because the property has no initializer and
 * stays null until then.
 */
using ObjectSearch.Base;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterCategories;
using VideoOS.Platform.UI.Controls;

namespace ObjectSearch.Vehicle.SearchAgent
{
    internal class VehicleSearchAgent : SearchAgentPlugin
    {
        public override Guid Id { get; protected set; } = ObjectSearchPluginDef.VehicleSearchPluginId;
        public override string Name { get; protected set; } = ObjectSearchPluginDef.VehicleSearchPluginName;
        public override SearchFilterCategory SearchFilterCategory { get; protected set; }

        public override SearchDefinition CreateSearchDefinition(SearchScope searchScope)
        {
            // A fresh definition is built on every call, so no state is carried between searches.
            return new VehicleSearchDefinition(searchScope);
        }

        public override void Init()
        {
            // The filters are passed to the category in the order they are added here.
            List<SearchFilter> searchFilters = new List<SearchFilter>
            {
                VehicleSearchDefinition.RegionFilter
            };

            searchFilters.Add(VehicleSearchDefinition.CountryRegionFilter);

            searchFilters.Add(VehicleSearchDefinition.DetectionRegionFilter);
            searchFilters.Add(VehicleSearchDefinition.DirectionFilter);

            searchFilters.Add(VehicleSearchDefinition.LicensePlateFilter);
            searchFilters.Add(VehicleSearchDefinition.AdrPlateFilter);
            searchFilters.Add(VehicleSearchDefinition.PlateColorFilter);
            searchFilters.Add(VehicleSearchDefinition.PlateTypeFilter);
            searchFilters.Add(VehicleSearchDefinition.SpeedFilter);

            searchFilters.Add(VehicleSearchDefinition.VehicleBrandFilter);
            searchFilters.Add(VehicleSearchDefinition.VehicleColorFilter);
            searchFilters.Add(VehicleSearchDefinition.VehicleTypeFilter);
            
            var searchImg = MsBitmap.LoadBitmapImage("vehicle-search-blue.png");
            var searchIcon = new VideoOSIconBitmapSource
            {
                BitmapSource = searchImg
            };
            // The title gets an "MS " prefix only when r_oem is 0. For example, r_oem 0 gives "MS
            // Vehicle Search", and any other value gives "Vehicle Search".
            SearchFilterCategory = new OtherSearchFilterCategory((VersionInfo.r_oem == 0 ? "MS " : "") + "Vehicle Search", searchIcon, searchFilters);
        }
        public override void Close()
        {
            // No cleanup of its own; the call only delegates to the base class.
            base.Close();
        }
    }
}
