/*
 * Holds one vehicle hit returned by an object search: an image string, a box, the path points,
 * time-keyed track boxes and text attributes such as plate, speed and colour. The constructor tags
 * the result with VehicleSearchResultType. The property list starts with a fixed classification
 * entry, followed by each attribute that is not null. No metadata objects are supplied. For any
 * playback time, the bounding shapes are rebuilt from PathPoints and TrackBoxs by
 * Common.GetTrackAndPath.
 */
using ObjectSearch.SearchCommon.Common;
using ObjectSearch.SearchCommon.Metadata;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.Results;

namespace ObjectSearch.Vehicle.SearchAgent
{
    public class VehicleSearchResultData : SearchResultData
    {
        /// <summary>
        /// Unique type identifier for search results of a plugin. Shall be unique across all plugin!
        /// </summary>
        public static Guid VehicleSearchResultType = new Guid("3C9E5A18-7B2D-4F06-A8E1-5D4B0C7F2E69");

        /// <summary>
        /// Unique type identifier for search result plugins (user controls). Shall be unique across all plugin!
        /// </summary>
        public static Guid VehicleSearchUserControlPlugin = new Guid("8F1B3D6E-2A4C-4E97-B5D0-9C7A1E3F6B42");

        public string Image { get; set; }

        public Rect Box { get; set; }

        public List<Point> PathPoints { get; set; }

        /// <summary>
        /// Keyed and ordered by timestamp, so the box for a requested playback time can be looked
        /// up alongside PathPoints in GetBoundingShapesAsync.
        /// </summary>
        public SortedList<DateTime, Rect> TrackBoxs { get; set; }

        public string CountryRegion { get; set; }
        public string DetectionRegion { get; set; }

        public string Direction { get; set; }
        public string LicensePlate { get; set; }
        public string AdrPlate { get; set; }

        public string PlateColor { get; set; }
        public string PlateType { get; set; }
        public string Speed { get; set; }
        public string VehicleBrand { get; set; }
        public string VehicleColor { get; set; }
        public string VehicleType { get; set; }

        public VehicleSearchResultData(Guid id) : base(id)
        {
            // Sets SearchResultUserControlType to this class's result type id, which ties the
            // result to the vehicle result type rather than to the base default.
            SearchResultUserControlType = VehicleSearchResultType;
        }

        protected override Task<ICollection<ResultProperty>> GetPropertiesAsync(CancellationToken token)
        {
            Collection<ResultProperty> properties = new Collection<ResultProperty>();
            // This entry is added unconditionally, so a result whose attributes are all null still
            // yields one property: ObjectClassification = Vehicle.
            properties.Add(new ResultProperty("ObjectClassification", "Vehicle"));

            // Only null is skipped. An empty string still produces a property with an empty value,
            // and the added entries keep the order of the checks below.
            if (CountryRegion != null)
                properties.Add(new ResultProperty("Country/Region", CountryRegion));
            if (DetectionRegion != null)
                properties.Add(new ResultProperty("Detection Region", DetectionRegion.ToString()));
            if (Direction != null)
                properties.Add(new ResultProperty("Direction", Direction));
            if (LicensePlate != null)
                properties.Add(new ResultProperty("License Plate", LicensePlate));
            if (AdrPlate != null)
                properties.Add(new ResultProperty("ADR Plate", AdrPlate));
            if (PlateColor != null)
                properties.Add(new ResultProperty("Plate Color", PlateColor));
            if (PlateType != null)
                properties.Add(new ResultProperty("Plate Type", PlateType));
            // The label carries the unit, but Speed is passed through as stored text with no
            // conversion or parsing.
            if (Speed != null)
                properties.Add(new ResultProperty("Speed(kph)", Speed));
            if (VehicleBrand != null)
                properties.Add(new ResultProperty("Vehicle Brand", VehicleBrand));
            if (VehicleColor != null)
                properties.Add(new ResultProperty("Vehicle Color", VehicleColor));
            if (VehicleType != null)
                properties.Add(new ResultProperty("Vehicle Type", VehicleType));
            // Every property is computed from fields already in memory, so the task is returned
            // already completed.
            return Task.FromResult<ICollection<ResultProperty>>(properties);
        }

        protected override Task<ICollection<SearchResultDataMetadataObjects>> GetMetadataObjectsAsync(CancellationToken cancellationToken)
        {
            // Always an empty collection, so no metadata objects are attached to vehicle results.
            return Task.FromResult<ICollection<SearchResultDataMetadataObjects>>(new Collection<SearchResultDataMetadataObjects>());
        }

        protected override Task<ICollection<BoundingShape>> GetBoundingShapesAsync(DateTime time, CancellationToken cancellationToken)
        {
            // Recomputed on every call for the given time with nothing cached, so changes to
            // PathPoints or TrackBoxs show up on the next request.
            ICollection<BoundingShape> boundingShapes =  Common.GetTrackAndPath(PathPoints, TrackBoxs, ObjType.ObjType_Vehicle, time);
            return Task.FromResult(boundingShapes);
        }
    }
}
