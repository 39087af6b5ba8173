/*
 * Provides a human search for the VideoOS.Platform search framework: HumanSearchAgent publishes a
 * filter category with ten filters, and HumanSearchDefinition runs each search. Init creates a
 * MetadataSearch for human objects and registers DealSearchResult and SearchFilter with it. Search
 * copies the first value of each filter from SearchCriteria into fields, then hands the time range
 * and items to MetadataSearch. SearchFilter reads those fields to accept or reject a
 * SearchMetadata record, and DealSearchResult forwards results to the framework. Init must run
 * before Search, because SearchInternal uses _metadataSearch without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterCategories;
using VideoOS.Platform.UI.Controls;
using ObjectSearch.SearchCommon.Common;
using ObjectSearch.Base;

namespace ObjectSearch.Human.SearchAgent
{
    class HumanSearchAgent : SearchAgentPlugin
    {
        public override Guid Id { get; protected set; } = ObjectSearchPluginDef.HumanSearchPluginId;

        public override string Name { get; protected set; } = ObjectSearchPluginDef.HumanSearchPluginName;

        /// <summary>
        /// Null until Init assigns it.
        /// </summary>
        public override SearchFilterCategory SearchFilterCategory { get; protected set; }

        /// <summary>
        /// A new definition is created per search scope, and each one gets its own MetadataSearch
        /// and filter values.
        /// </summary>
        public override SearchDefinition CreateSearchDefinition(SearchScope searchScope)
        {
            return new HumanSearchDefinition(searchScope);
        }

        public override void Init()
        {
            // These are the same static instances that HumanSearchDefinition passes to
            // SearchCriteria.GetFilterValues, so the category and the lookups in Search refer to
            // identical filter objects.
            List<SearchFilter> filters = new List<SearchFilter>
            {
                HumanSearchDefinition.RegionFilter,
                HumanSearchDefinition.TopClothFilter,
                HumanSearchDefinition.BottomClothFilter,
                HumanSearchDefinition.HatFilter,
                HumanSearchDefinition.HelmetFilter,
                HumanSearchDefinition.GlassesFilter,
                HumanSearchDefinition.MaskFilter,
                HumanSearchDefinition.VestFilter,
                HumanSearchDefinition.GenderFilter,
                HumanSearchDefinition.AgeFilter,
            };
            var icon = MsBitmap.LoadBitmapImage("human-search-blue.png");
            var iconSource = new VideoOSIconBitmapSource { BitmapSource = icon };
            // The category label depends on VersionInfo.r_oem: when it is 0 the label is
            // prefixed with "MS ".
            SearchFilterCategory = new OtherSearchFilterCategory(VersionInfo.r_oem == 0 ? "MS " + "Human Search" : "Human Search", iconSource, filters);
        }

        public override void Close()
        {
            base.Close();
        }
    }

    class HumanSearchDefinition : SearchDefinition
    {
        /// <summary>
        /// Static and shared by every definition and by the agent's category.
        /// </summary>
        internal static readonly SearchCommon.SearchFilter_Region RegionFilter = new SearchCommon.SearchFilter_Region();
        internal static readonly SearchFilter_ClothingColorUpper TopClothFilter = new SearchFilter_ClothingColorUpper();
        internal static readonly SearchFilter_ClothingColorLower BottomClothFilter = new SearchFilter_ClothingColorLower();
        internal static readonly SearchFilter_Hat HatFilter = new SearchFilter_Hat();
        internal static readonly SearchFilter_Helmet HelmetFilter = new SearchFilter_Helmet();
        internal static readonly SearchFilter_Glasses GlassesFilter = new SearchFilter_Glasses();
        internal static readonly SearchFilter_Mask MaskFilter = new SearchFilter_Mask();
        internal static readonly SearchFilter_Vest VestFilter = new SearchFilter_Vest();
        internal static readonly SearchFilter_Gender GenderFilter = new SearchFilter_Gender();
        internal static readonly SearchFilter_Age AgeFilter = new SearchFilter_Age();

        /// <summary>
        /// Created in Init and null before then.
        /// </summary>
        private ObjectSearch.SearchCommon.Metadata.MetadataSearch _metadataSearch;
        /// <summary>
        /// Filter values captured by Search and read by SearchFilter; a null field means that
        /// filter is not set, and it is skipped.
        /// </summary>
        VideoOS.Platform.Search.FilterValues.RegionSelectionFilterValue _regionValue;
        VideoOS.Platform.Search.FilterValues.SelectionFilterValue _topClothValue;
        VideoOS.Platform.Search.FilterValues.SelectionFilterValue _bottomClothValue;
        VideoOS.Platform.Search.FilterValues.SelectionFilterValue _hatValue;
        VideoOS.Platform.Search.FilterValues.SelectionFilterValue _helmetValue;
        VideoOS.Platform.Search.FilterValues.SelectionFilterValue _glassesValue;
        VideoOS.Platform.Search.FilterValues.SelectionFilterValue _maskValue;
        VideoOS.Platform.Search.FilterValues.SelectionFilterValue _vestValue;
        VideoOS.Platform.Search.FilterValues.SelectionFilterValue _genderValue;
        VideoOS.Platform.Search.FilterValues.SelectionFilterValue _ageValue;

        public HumanSearchDefinition(SearchScope searchScope) : base(searchScope)
        {
        }

        public override void Init()
        {
            _metadataSearch = new ObjectSearch.SearchCommon.Metadata.MetadataSearch(ObjectSearch.SearchCommon.Metadata.ObjType.ObjType_Human);
            _metadataSearch.Init();
            // Results and per-record filtering both come back through these two methods, which
            // read this instance's fields.
            _metadataSearch.SetSearchResultMethod(DealSearchResult);
            _metadataSearch.SetSearchFilterMethod(SearchFilter);
        }

        public override void Close()
        {
            // The null-conditional call lets Close run even when Init never did.
            _metadataSearch?.Close();
        }

        protected override void Search(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, System.Threading.CancellationToken cancellationToken)
        {
            // Only the first value of each filter is kept. FirstOrDefault gives null when none is
            // set, and the as cast gives null for any other value type; either way that filter is
            // turned off.
            _regionValue = SearchCriteria.GetFilterValues(RegionFilter).FirstOrDefault() as VideoOS.Platform.Search.FilterValues.RegionSelectionFilterValue;
            _topClothValue = SearchCriteria.GetFilterValues(TopClothFilter).FirstOrDefault() as VideoOS.Platform.Search.FilterValues.SelectionFilterValue;
            _bottomClothValue = SearchCriteria.GetFilterValues(BottomClothFilter).FirstOrDefault() as VideoOS.Platform.Search.FilterValues.SelectionFilterValue;
            _hatValue = SearchCriteria.GetFilterValues(HatFilter).FirstOrDefault() as VideoOS.Platform.Search.FilterValues.SelectionFilterValue;
            _helmetValue = SearchCriteria.GetFilterValues(HelmetFilter).FirstOrDefault() as VideoOS.Platform.Search.FilterValues.SelectionFilterValue;
            _glassesValue = SearchCriteria.GetFilterValues(GlassesFilter).FirstOrDefault() as VideoOS.Platform.Search.FilterValues.SelectionFilterValue;
            _maskValue = SearchCriteria.GetFilterValues(MaskFilter).FirstOrDefault() as VideoOS.Platform.Search.FilterValues.SelectionFilterValue;
            _vestValue = SearchCriteria.GetFilterValues(VestFilter).FirstOrDefault() as VideoOS.Platform.Search.FilterValues.SelectionFilterValue;
            _genderValue = SearchCriteria.GetFilterValues(GenderFilter).FirstOrDefault() as VideoOS.Platform.Search.FilterValues.SelectionFilterValue;
            _ageValue = SearchCriteria.GetFilterValues(AgeFilter).FirstOrDefault() as VideoOS.Platform.Search.FilterValues.SelectionFilterValue;
            // Results are always requested latest first.
            SearchInternal(sessionId, from, to, items, SearchSortOrder.LatestFirst, cancellationToken);
        }

        private void SearchInternal(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, SearchSortOrder sortOrder, System.Threading.CancellationToken cancellationToken)
        {
            _metadataSearch.Search(sessionId, from, to, items, sortOrder, cancellationToken);
        }

        /// <summary>
        /// Passes the results straight to the framework under the same session id.
        /// </summary>
        private void DealSearchResult(Guid sessionId, IEnumerable<SearchResultData> searchResults)
        {
            FireSearchResultsReadyEvent(sessionId, searchResults);
        }

        /// <summary>
        /// Checks run in order, region first, and the first one that fails returns false; with
        /// every filter unset the record is accepted.
        /// </summary>
        private bool SearchFilter(ObjectSearch.SearchCommon.Metadata.SearchMetadata searchData)
        {
            var objData = searchData.objData;

            var regionFilterValue = _regionValue;
            if (regionFilterValue != null)
            {
                bool isRegionInclude = true;
                // Only regions on this record's camera apply, and every one of them must contain
                // at least one path point. With two regions on the camera and all points inside
                // the first, the second finds none and the record is rejected; regions on other
                // cameras, or none at all, leave it accepted.
                foreach (var region in regionFilterValue.Selections)
                {
                    if (region.Item.FQID.ObjectId != searchData.cameraItem.FQID.ObjectId)
                    {
                        continue;
                    }
                    // FindIndex returns -1 when no path point satisfies RegionCheck for this
                    // region and its mask.
                    int pointIndex = searchData.pathPoints.FindIndex(point =>
                    {
                        return _metadataSearch.RegionCheck(region, region.Mask, point.X, point.Y);
                    });
                    if (pointIndex == -1)
                    {
                        isRegionInclude = false;
                        break;
                    }
                }
                if (!isRegionInclude)
                {
                    return false;
                }
            }

            // Each attribute filter rejects the record when ContainValue returns false for the
            // selected ids and the matching human attribute.
            var topClothFilterValue = _topClothValue;
            if (topClothFilterValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(topClothFilterValue.SelectedIds, objData.human.topColorName))
            {
                return false;
            }

            var bottomClothFilterValue = _bottomClothValue;
            if (bottomClothFilterValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(bottomClothFilterValue.SelectedIds, objData.human.bottomColorName))
            {
                return false;
            }

            var hatFilterValue = _hatValue;
            if (hatFilterValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(hatFilterValue.SelectedIds, objData.human.hat))
            {
                return false;
            }

            var helmetFilterValue = _helmetValue;
            if (helmetFilterValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(helmetFilterValue.SelectedIds, objData.human.helmet))
            {
                return false;
            }

            var glassesFilterValue = _glassesValue;
            if (glassesFilterValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(glassesFilterValue.SelectedIds, objData.human.glasses))
            {
                return false;
            }

            var maskFilterValue = _maskValue;
            if (maskFilterValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(maskFilterValue.SelectedIds, objData.human.mask))
            {
                return false;
            }

            var vestFilterValue = _vestValue;
            if (vestFilterValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(vestFilterValue.SelectedIds, objData.human.vest))
            {
                return false;
            }

            var genderFilterValue = _genderValue;
            if (genderFilterValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(genderFilterValue.SelectedIds, objData.human.gender))
            {
                return false;
            }

            var ageFilterValue = _ageValue;
            if (ageFilterValue != null && !ObjectSearch.SearchCommon.Metadata.ObjectData.ContainValue(ageFilterValue.SelectedIds, objData.human.age))
            {
                return false;
            }

            return true;
        }
    }
}
