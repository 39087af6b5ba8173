/*
 * Carries one human object found by the metadata search and presents it to the search framework.
 * The object's snapshot image, box, path, timed track boxes and attribute strings are all set by
 * the creator after construction. GetPropertiesAsync lists a fixed classification entry plus each
 * attribute that is not null, and GetMetadataObjectsAsync supplies no metadata objects.
 * GetBoundingShapesAsync hands the path, the track boxes and the requested time to
 * Common.GetTrackAndPath with the human object type to draw the overlay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Data;
using VideoOS.Platform.Search.Results;
using VideoOS.Platform.Search;
using System.Collections;
using ObjectSearch.SearchCommon.Metadata;
using ObjectSearch.SearchCommon.Common;
using ObjectSearch.SearchCommon.ImageDownload;

namespace ObjectSearch.Human.SearchAgent
{
    public class HumanSearchResultData : SearchResultData
    {
        /// <summary>
        /// Unique type identifier for search results of a plugin. Shall be unique across all plugin!
        /// </summary>
        public static Guid HumanSearchResultType = new Guid("7482BA5C-2C6A-424B-93F0-DEF63F80AF13");

        /// <summary>
        /// Unique type identifier for search result plugins (user controls). Shall be unique across all plugin!
        /// </summary>
        public static Guid HumanSearchUserControlPlugin = new Guid("6D8F8FC6-3501-4662-9278-82861190CC02");

        public string Image { get; set; }
        public Rect Box { get; set; }
        /// <summary>
        /// Box centers, ordered oldest first. GetTrackAndPath reads its Count, so it has to be set
        /// before bounding shapes are requested.
        /// </summary>
        public List<Point> PathPoints { get; set; }
        /// <summary>
        /// Track boxes keyed by detection time; GetTrackAndPath picks the one in effect at the
        /// playback time.
        /// </summary>
        public SortedList<DateTime, Rect> TrackBoxs {  get; set; }
        /// <summary>
        /// Each attribute is optional: null leaves its entry out of the property list, while an
        /// empty string still produces an entry.
        /// </summary>
        public string TopClothingColor { get; set; }
        public string BottomClothingColor { get; set; }
        public string Hat { get; set; }
        public string Helmet { get; set; }
        public string Glasses { get; set; }
        public string FaceMask { get; set; }
        public string Vest { get; set; }
        public string Gender { get; set; }
        public string Age { get; set; }

        public HumanSearchResultData(Guid id)
            : base(id)
        {
            SearchResultUserControlType = HumanSearchResultType;
        }

        protected override Task<ICollection<ResultProperty>> GetPropertiesAsync(CancellationToken token)
        {
            Collection<ResultProperty> properties = new Collection<ResultProperty>();
            // Added before the attribute checks, so the list holds at least this entry even when
            // every attribute is null.
            properties.Add(new ResultProperty("ObjectClassification", "Human"));
            if (TopClothingColor != null)
            {
                properties.Add(new ResultProperty("Clothing(upper) color", TopClothingColor));
            }
            if (BottomClothingColor != null)
            {
                properties.Add(new ResultProperty("Cothing(lower) color", BottomClothingColor));
            }
            if (Hat != null) 
            {
                properties.Add(new ResultProperty("Hat", Hat));
            }
            if (Helmet != null)
            {
                properties.Add(new ResultProperty("Helmet", Helmet));
            }
            if (Glasses != null) 
            {
                properties.Add(new ResultProperty("Glasses", Glasses));
            }
            if (FaceMask != null) 
            {
                properties.Add(new ResultProperty("Face mask", FaceMask));
            }
            if ( Vest != null) 
            {
                properties.Add(new ResultProperty("Vest", Vest));
            }
            if (Gender != null) 
            {
                properties.Add(new ResultProperty("Gender", Gender));
            }
            if (Age != null) 
            {
                properties.Add(new ResultProperty("Age", Age));
            }

            // All work is synchronous, so the result is returned as an already completed task and
            // the token is not consulted.
            return Task.FromResult((ICollection<ResultProperty>)properties);
        }

        protected override Task<ICollection<SearchResultDataMetadataObjects>> GetMetadataObjectsAsync(CancellationToken cancellationToken)
        {
            Collection<SearchResultDataMetadataObjects> metadataObjects = new Collection<SearchResultDataMetadataObjects>();

            return Task.FromResult((ICollection<SearchResultDataMetadataObjects>)metadataObjects);
        }

        protected override Task<ICollection<BoundingShape>> GetBoundingShapesAsync(DateTime time, CancellationToken cancellationToken)
        {
            // The requested time only chooses which track box is drawn; the path markers are the
            // same for any time.
            return Task.FromResult((ICollection<BoundingShape>)Common.GetTrackAndPath(PathPoints,TrackBoxs,ObjType.ObjType_Human,time));
        }
    }
}
