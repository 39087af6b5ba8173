using System;
using System.Collections.Generic;
using System.Linq;
using CameraLPR.SearchUserControl;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;

namespace ObjectSearch.Vehicle.SearchAgent
{
    /// <summary>
    /// One search run over vehicle detections, in the same way as HumanSearchDefinition: filter
    /// selections are read in Search and checked per merged vehicle in the SearchFilter callback.
    /// </summary>
    class VehicleSearchDefinition : SearchDefinition
    {
        /// <summary>
        /// Static instances shared by every search run; Search looks up the selections by these
        /// same instances.
        /// </summary>
        internal static readonly SearchCommon.SearchFilter_Region RegionFilter = new SearchCommon.SearchFilter_Region();
        internal static readonly SearchFilter_CountryRegion CountryRegionFilter = new SearchFilter_CountryRegion();
        internal static readonly SearchFilter_DetectionRegion DetectionRegionFilter = new SearchFilter_DetectionRegion();
        internal static readonly SearchFilter_Direction DirectionFilter = new SearchFilter_Direction();
        internal static readonly SearchFilter_LicensePlate LicensePlateFilter = new SearchFilter_LicensePlate();
        internal static readonly SearchFilter_AdrPlate AdrPlateFilter = new SearchFilter_AdrPlate();
        internal static readonly SearchFilter_PlateColor PlateColorFilter = new SearchFilter_PlateColor();
        internal static readonly SearchFilter_PlateType PlateTypeFilter = new SearchFilter_PlateType();
        internal static readonly SearchFilter_Speed SpeedFilter = new SearchFilter_Speed();
        internal static readonly SearchFilter_VehicleBrand VehicleBrandFilter = new SearchFilter_VehicleBrand();
        internal static readonly SearchFilter_VehicleColor VehicleColorFilter = new SearchFilter_VehicleColor();
        internal static readonly SearchFilter_VehicleType VehicleTypeFilter = new SearchFilter_VehicleType();

        private ObjectSearch.SearchCommon.Metadata.MetadataSearch _metadataSearch;
        /// <summary>
        /// Filled by each Search and read by the SearchFilter callback; a later Search on the same
        /// instance overwrites them.
        /// </summary>
        RegionSelectionFilterValue _regionValue;
        SelectionFilterValue _countryRegionValue;
        StringFilterValue _detectionRegionValue;
        SelectionFilterValue _directionValue;
        StringFilterValue _licensePlateValue;
        StringFilterValue _adrPlateValue;
        SelectionFilterValue _plateColorValue;
        SelectionFilterValue _plateTypeValue;
        CameraLPRFilterValueRange _speedValue;
        StringFilterValue _vehicleBrandValue;
        SelectionFilterValue _vehicleColorValue;
        SelectionFilterValue _vehicleTypeValue;

        public VehicleSearchDefinition(SearchScope searchScope) : base(searchScope)
        {
        }

        public override void Init()
        {
            // Init must run before Search, because Search uses _metadataSearch without a null
            // check.
            _metadataSearch = new ObjectSearch.SearchCommon.Metadata.MetadataSearch(ObjectSearch.SearchCommon.Metadata.ObjType.ObjType_Vehicle);
            _metadataSearch.Init();
            _metadataSearch.SetSearchResultMethod(DealSearchResult);
            _metadataSearch.SetSearchFilterMethod(SearchFilter);
        }

        public override void Close()
        {
            // The null check lets Close run even when Init never did.
            _metadataSearch?.Close();
        }

        /// <summary>
        /// A filter with no value becomes null and lets every record through for that criterion.
        /// </summary>
        protected override void Search(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, System.Threading.CancellationToken cancellationToken)
        {
            // Only the first value of each filter is used; no value, or a value of another type,
            // gives null and that criterion is skipped.
            _regionValue = SearchCriteria.GetFilterValues(RegionFilter).FirstOrDefault() as RegionSelectionFilterValue;
            _countryRegionValue = SearchCriteria.GetFilterValues(CountryRegionFilter).FirstOrDefault() as SelectionFilterValue;
            _detectionRegionValue = SearchCriteria.GetFilterValues(DetectionRegionFilter).FirstOrDefault() as StringFilterValue;
            _directionValue = SearchCriteria.GetFilterValues(DirectionFilter).FirstOrDefault() as SelectionFilterValue;
            _licensePlateValue = SearchCriteria.GetFilterValues(LicensePlateFilter).FirstOrDefault() as StringFilterValue;
            _adrPlateValue = SearchCriteria.GetFilterValues(AdrPlateFilter).FirstOrDefault() as StringFilterValue;
            _plateColorValue = SearchCriteria.GetFilterValues(PlateColorFilter).FirstOrDefault() as SelectionFilterValue;
            _plateTypeValue = SearchCriteria.GetFilterValues(PlateTypeFilter).FirstOrDefault() as SelectionFilterValue;
            _speedValue = SearchCriteria.GetFilterValues(SpeedFilter).FirstOrDefault() as CameraLPRFilterValueRange;
            _vehicleBrandValue = SearchCriteria.GetFilterValues(VehicleBrandFilter).FirstOrDefault() as StringFilterValue;
            _vehicleColorValue = SearchCriteria.GetFilterValues(VehicleColorFilter).FirstOrDefault() as SelectionFilterValue;
            _vehicleTypeValue = SearchCriteria.GetFilterValues(VehicleTypeFilter).FirstOrDefault() as SelectionFilterValue;
            // Results are requested newest first; each batch reaches DealSearchResult.
            _metadataSearch.Search(sessionId, from, to, items, SearchSortOrder.LatestFirst, cancellationToken);
        }

        private void DealSearchResult(Guid sessionId, IEnumerable<SearchResultData> searchResults)
        {
            // Batches are passed on unchanged under the caller's session id.
            FireSearchResultsReadyEvent(sessionId, searchResults);
        }

        /// <summary>
        /// Callback per vehicle: true only if it passes every active filter. Text filters match as
        /// subsequences, check lists through the GuidPool ids, the speed by its condition.
        /// </summary>
        private bool SearchFilter(ObjectSearch.SearchCommon.Metadata.SearchMetadata searchData)
        {
            // Every check below reads this one vehicle record.
            var vehicle = searchData.objData.vehicle;

            // The field is read once into a local, so the whole region check uses the same value.
            var regionFilterValue = _regionValue;
            if (regionFilterValue != null)
            {
                // Same rule as the human search: every region on this record's camera must hold a
                // point of the path.
                foreach (var region in regionFilterValue.Selections)
                {
                    // Regions on other cameras are skipped, so a record passes this check when no
                    // selected region is on its camera.
                    if (region.Item.FQID.ObjectId != searchData.cameraItem.FQID.ObjectId)
                    {
                        continue;
                    }
                    // A record with no path points fails every selected region on its own camera.
                    if (searchData.pathPoints.FindIndex(point => _metadataSearch.RegionCheck(region, region.Mask, point.X, point.Y)) == -1)
                    {
                        return false;
                    }
                }
            }

            // For each check list, the record's value must be one of the selected ids.
            if (_countryRegionValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(_countryRegionValue.SelectedIds, vehicle.countryCode))
            {
                return false;
            }

            // For each text filter, the typed text must match the record's field as a subsequence.
            if (_detectionRegionValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainSubsequence(vehicle.region, _detectionRegionValue.Text))
            {
                return false;
            }

            if (_directionValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(_directionValue.SelectedIds, vehicle.direction))
            {
                return false;
            }

            if (_licensePlateValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainSubsequence(vehicle.plateNumber, _licensePlateValue.Text))
            {
                return false;
            }

            if (_adrPlateValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainSubsequence(vehicle.plateAdr, _adrPlateValue.Text))
            {
                return false;
            }

            if (_plateColorValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(_plateColorValue.SelectedIds, vehicle.plateColor))
            {
                return false;
            }

            if (_plateTypeValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(_plateTypeValue.SelectedIds, vehicle.plateType))
            {
                return false;
            }

            // The speed is tested against the chosen condition and speed.
            if (_speedValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainSpeed(_speedValue.Condition, _speedValue.Speed, vehicle.speed))
            {
                return false;
            }

            if (_vehicleBrandValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainSubsequence(vehicle.brand, _vehicleBrandValue.Text))
            {
                return false;
            }

            if (_vehicleColorValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(_vehicleColorValue.SelectedIds, vehicle.vehicleColor))
            {
                return false;
            }

            if (_vehicleTypeValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(_vehicleTypeValue.SelectedIds, vehicle.vehicleType))
            {
                return false;
            }

            // Reached only when every active filter passed, or when no filter is active.
            return true;
        }
    }
}
