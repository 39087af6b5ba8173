/*
 * Holds detection results for an object search and folds repeated detections of the same object
 * into one record. ObjectData carries the shared fields plus a vehicle and a human sub-record. Its
 * + operator adds a newer detection's text attributes to a comma-framed set of distinct values,
 * and replaces image fields only when the newer detection has a higher likelihood. init must run
 * after likelihood is set and before the record is the left operand of +, because the
 * per-attribute likelihood list is read there. Static helpers match these comma-framed strings
 * against filters, and SearchMetadata wraps an ObjectData with camera, time and track data.
 */
using ObjectSearch.SearchCommon.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using VideoOS.Platform;

namespace ObjectSearch.SearchCommon.Metadata
{
    public class ObjectData
    {
        /// <summary>
        /// Tolerance for likelihood equality in setValue: two values closer than 0.001 count as
        /// equal, so the merge callback runs instead of a replace or a skip.
        /// </summary>
        private static readonly double MIN_LIKE = 0.001;

        public String guid;
        public String imageUrl;
        public ObjType objType;
        public String objectId;
        public string image = string.Empty;
        public DateTime dateTime;
        /// <summary>
        /// Seeds every per-attribute likelihood in init, and is the value that + compares and
        /// records when this object is the newer operand.
        /// </summary>
        public double likelihood;
        public uint analyticsTime;

        public VehicleData vehicle;
        public HumanData human;

        /// <summary>
        /// One likelihood per ObjAttr index, sized by ObjAttr.AttrMax; each slot holds the
        /// likelihood of the detection whose value currently fills that attribute. It stays null
        /// until init runs.
        /// </summary>
        private List<double> attrLikelihood;

        /// <summary>
        /// Takes the first run of digits from a speed string, e.g. "45 km/h" gives "45" and "12.5"
        /// gives "12".
        /// </summary>
        private static readonly Regex SpeedPattern = new Regex(@"\d+", RegexOptions.Compiled);

        /// <summary>
        /// These markers mean "no value": they are never stored over a real value and are always
        /// overwritten by one.
        /// </summary>
        private const string InvalidValue = "-";
        private const string InvalidPlate = "No Plates";
        private const string InvalidAdr = "Unknown";


        public ObjectData()
        {
            vehicle = new VehicleData();
            human = new HumanData();
        }

        /// <summary>
        /// Fills every slot with this object's own likelihood, so the object's initial values count
        /// as coming from itself. Calling it again resets all slots.
        /// </summary>
        public void init()
        {
            attrLikelihood = Enumerable.Repeat<double>(likelihood, (int)ObjAttr.AttrMax).ToList();
        }

        /// <summary>
        /// Chooses by likelihood whether the newer value wins. An empty or "-" origin is always
        /// replaced. Otherwise a strictly higher next.likelihood replaces it, and a near-equal one
        /// merges if fnMerge is given. A lower one leaves it unchanged. For example, stored 0.6 and
        /// next 0.8 replaces and records 0.8; next 0.4 keeps; next 0.6004 is within MIN_LIKE. The
        /// slot is updated only when fnSet reports that it stored the value.
        /// </summary>
        private void setValue(ref string origin, string value, ObjAttr attrIdx, ObjectData next, FnSet fnSet, FnMerge fnMerge)
        {
            double storedLikelihood = attrLikelihood[(int)attrIdx];

            if (origin == null || origin == string.Empty || origin == InvalidValue)
            {
                if (fnSet(ref origin, value) == true)
                    attrLikelihood[(int)attrIdx] = next.likelihood;
            }
            else if (storedLikelihood < next.likelihood)
            {
                if (fnSet(ref origin, value) == true)
                    attrLikelihood[(int)attrIdx] = next.likelihood;
            }
            else if (Math.Abs(storedLikelihood - next.likelihood) < MIN_LIKE)
            {
                if (fnMerge != null)
                    fnMerge(ref origin, value);
            }
        }

        private delegate bool FnSet(ref string origin, string value);
        private delegate void FnMerge(ref string origin, string value);

        /// <summary>
        /// Refuses null, empty and "-", so an absent value never overwrites a present one; the
        /// return value tells setValue whether to record the new likelihood.
        /// </summary>
        private static bool SetValue(ref string origin, string value)
        {
            if (value == null || value == string.Empty || value == InvalidValue)
                return false;

            origin = value;

            return true;
        }

        /// <summary>
        /// Builds a comma-framed set of distinct values. With origin "red" and value "blue" the
        /// result is ",red,blue,". A later "red" finds ",red," and changes nothing, and "white"
        /// appends to give ",red,blue,white,". A single value stays plain until a second, different
        /// one arrives.
        /// </summary>
        private static void MergeValue(ref string origin, string value)
        {
            if (value == null || value == string.Empty || value == InvalidValue)
                return;

            if (origin == null || origin == string.Empty || origin == InvalidValue)
            {
                origin = value;

                return;
            }

            // A leading comma marks the list form. Framing each item with commas makes Contains
            // match whole items only, so "re" is not found inside ",red,".
            if (string.IsNullOrEmpty(origin) == false && origin[0] == ',')
            {
                string _item = "," + value + ",";
                if (origin.Contains(_item) == true)
                    return;

                origin = origin + value + ",";

                return;
            }

            if (origin == value)
                return;

            origin = "," + origin + "," + value + ",";
        }


        /// <summary>
        /// Same as SetValue, but "No Plates" also counts as absent.
        /// </summary>
        private static bool SetPlate(ref string origin, string value)
        {
            if (value == null || value == string.Empty || value == InvalidValue || value == InvalidPlate)
                return false;

            origin = value;

            return true;
        }

        /// <summary>
        /// Same set-building as MergeValue, but "No Plates" counts as absent on both sides. A
        /// placeholder origin is replaced by the first real plate, and the placeholder never joins
        /// the set.
        /// </summary>
        private static void MergePlate(ref string origin, string value)
        {
            if (value == null || value == string.Empty || value == InvalidValue || value == InvalidPlate)
                return;

            if (origin == null || origin == string.Empty || origin == InvalidValue || origin == InvalidPlate)
            {
                origin = value;

                return;
            }

            if (string.IsNullOrEmpty(origin) == false && origin[0] == ',')
            {
                string _plate = "," + value + ",";
                if (origin.Contains(_plate) == true)
                    return;

                origin = origin + value + ",";

                return;
            }

            if (origin == value)
                return;

            origin = "," + origin + "," + value + ",";
        }

        /// <summary>
        /// Same as SetValue, but "Unknown" also counts as absent.
        /// </summary>
        private static bool SetAdr(ref string origin, string value)
        {
            if (value == null || value == string.Empty || value == InvalidValue || value == InvalidAdr)
                return false;

            origin = value;

            return true;
        }

        /// <summary>
        /// Same set-building as MergeValue, but "Unknown" counts as absent on both sides.
        /// </summary>
        private static void MergeAdr(ref string origin, string value)
        {
            if (value == null || value == string.Empty || value == InvalidValue || value == InvalidAdr)
                return;

            if (origin == null || origin == string.Empty || origin == InvalidValue || origin == InvalidAdr)
            {
                origin = value;

                return;
            }

            if (string.IsNullOrEmpty(origin) == false && origin[0] == ',')
            {
                string _plate = "," + value + ",";
                if (origin.Contains(_plate) == true)
                    return;

                origin = origin + value + ",";

                return;
            }

            if (origin == value)
                return;

            origin = "," + origin + "," + value + ",";
        }

        /// <summary>
        /// Changes pre in place and returns that same instance, so the left operand gets the merged
        /// values. Text attributes are merged without regard to likelihood. URL and image fields go
        /// through setValue, so the more likely detection's picture is kept. pre must have had init
        /// called, since setValue indexes its attrLikelihood.
        /// </summary>
        public static ObjectData operator +(ObjectData pre, ObjectData next)
        {
            ObjectData result = pre;

            // The type always comes from the newer detection, even if it differs from pre's, and
            // only the sub-record of that type is merged.
            result.objType = next.objType;

            switch (next.objType)
            {
                case ObjType.ObjType_Vehicle:
                    {
                        if (next.vehicle.plateNumber != null)
                            MergePlate(ref result.vehicle.plateNumber, next.vehicle.plateNumber);

                        if (next.vehicle.plateAdr != null)
                            MergeAdr(ref result.vehicle.plateAdr, next.vehicle.plateAdr);

                        if (next.vehicle.plateType != null)
                            MergeValue(ref result.vehicle.plateType, next.vehicle.plateType);

                        if (next.vehicle.countryCode != null)
                            MergeValue(ref result.vehicle.countryCode, next.vehicle.countryCode);

                        if (next.vehicle.plateColor != null)
                            MergeValue(ref result.vehicle.plateColor, next.vehicle.plateColor);

                        if (next.vehicle.region != null)
                            MergeValue(ref result.vehicle.region, next.vehicle.region);

                        if (next.vehicle.brand != null)
                            MergeValue(ref result.vehicle.brand, next.vehicle.brand);

                        if (next.vehicle.vehicleType != null)
                            MergeValue(ref result.vehicle.vehicleType, next.vehicle.vehicleType);

                        if (next.vehicle.direction != null)
                            MergeValue(ref result.vehicle.direction, next.vehicle.direction);

                        if (next.vehicle.speed != null)
                            MergeValue(ref result.vehicle.speed, next.vehicle.speed);

                        if (next.vehicle.vehicleColor != null)
                            MergeValue(ref result.vehicle.vehicleColor, next.vehicle.vehicleColor);

                        if (next.vehicle.plateImageUrl != null)
                            result.setValue(ref result.vehicle.plateImageUrl, next.vehicle.plateImageUrl, ObjAttr.PlateImageUrl, next, SetValue, null);

                        // Image fields default to string.Empty rather than null, so absence is
                        // tested against the empty string here and for the other image fields.
                        if (next.vehicle.plateImage != string.Empty)
                            result.setValue(ref result.vehicle.plateImage, next.vehicle.plateImage, ObjAttr.PlateImage, next, SetValue, null);

                        if (next.vehicle.vehicleImageUrl != null)
                            result.setValue(ref result.vehicle.vehicleImageUrl, next.vehicle.vehicleImageUrl, ObjAttr.VehicleImageUrl, next, SetValue, null);

                        if (next.vehicle.vehicleImage != string.Empty)
                            result.setValue(ref result.vehicle.vehicleImage, next.vehicle.vehicleImage, ObjAttr.VehicleImage, next, SetValue, null);
                    }

                    break;
                case ObjType.ObjType_Human:
                    {
                        if (next.human.age != null)
                            MergeValue(ref result.human.age, next.human.age);

                        if (next.human.gender != null)
                            MergeValue(ref result.human.gender, next.human.gender);

                        if (next.human.mask != null)
                            MergeValue(ref result.human.mask, next.human.mask);

                        if (next.human.hat != null)
                            MergeValue(ref result.human.hat, next.human.hat);

                        if (next.human.glasses != null)
                            MergeValue(ref result.human.glasses, next.human.glasses);

                        if (next.human.helmet != null)
                            MergeValue(ref result.human.helmet, next.human.helmet);

                        if (next.human.vest != null)
                            MergeValue(ref result.human.vest, next.human.vest);

                        if (next.human.topColorName != null)
                            MergeValue(ref result.human.topColorName, next.human.topColorName);

                        if (next.human.bottomColorName != null)
                            MergeValue(ref result.human.bottomColorName, next.human.bottomColorName);

                        if (next.human.faceImageUrl != null)
                            result.setValue(ref result.human.faceImageUrl, next.human.faceImageUrl, ObjAttr.FaceImageUrl, next, SetValue, null);

                        if (next.human.faceImage != string.Empty)
                            result.setValue(ref result.human.faceImage, next.human.faceImage, ObjAttr.FaceImage, next, SetValue, null);

                        if (next.human.humanImageUrl != null)
                            result.setValue(ref result.human.humanImageUrl, next.human.humanImageUrl, ObjAttr.HumanImageUrl, next, SetValue, null);

                        if (next.human.humanImage != string.Empty)
                            result.setValue(ref result.human.humanImage, next.human.humanImage, ObjAttr.HumanImage, next, SetValue, null);
                    }

                    break;
            }

            // The top-level image fields are merged for every object type, including types the
            // switch above does not handle.
            if (next.imageUrl != null)
                result.setValue(ref result.imageUrl, next.imageUrl, ObjAttr.ImageUrl, next, SetValue, null);

            if (next.image != string.Empty)
                result.setValue(ref result.image, next.image, ObjAttr.Image, next, SetValue, null);

            return result;
        }

        /// <summary>
        /// Prefers the whole-object box over the plate or face box. The fallback is returned even
        /// if it is also Rect.Empty. Other types get default(Rect), a zero-sized rect at the
        /// origin, which is not equal to Rect.Empty.
        /// </summary>
        public static Rect GetBoundingBox(ObjectData data)
        {
            switch (data.objType)
            {
                case ObjType.ObjType_Vehicle:
                    {
                        if (data.vehicle.vehicleBox != Rect.Empty)
                            return data.vehicle.vehicleBox;
                        return data.vehicle.plateBox;
                    }
                case ObjType.ObjType_Human:
                    {
                        if (data.human.humanBox != Rect.Empty)
                            return data.human.humanBox;
                        return data.human.faceBox;
                    }
            }
            return default(Rect);
        }

        /// <summary>
        /// Vehicles prefer the plate image over the vehicle image, while humans prefer the body
        /// image over the face image. An unknown type gives string.Empty.
        /// </summary>
        public static string GetObjectImage(ObjectData data)
        {
            switch (data.objType)
            {
                case ObjType.ObjType_Vehicle:
                    {
                        if (data.vehicle.plateImage != string.Empty)
                            return data.vehicle.plateImage;
                        return data.vehicle.vehicleImage;
                    }
                case ObjType.ObjType_Human:
                    {
                        if (data.human.humanImage != string.Empty)
                            return data.human.humanImage;
                        return data.human.faceImage;
                    }
            }
            return string.Empty;
        }

        /// <summary>
        /// Greedy two-pointer scan: each character of str advances through filter on a match. For
        /// str "toyota" and filter "tyt", t matches at index 0, y at 2 and t at 3, so the result is
        /// true. The comparison is case-sensitive, and an empty filter gives false.
        /// </summary>
        public static bool IsSubsequence(string str, string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return false;

            if (string.IsNullOrEmpty(str) || filter.Length > str.Length)
                return false;

            int i = 0, j = 0;

            while (i < str.Length && j < filter.Length)
            {
                if (str[i] == filter[j])
                    j++;

                i++;
            }

            return j == filter.Length;
        }

        /// <summary>
        /// A blank or whitespace-only filter matches everything, which is why it is checked before
        /// IsSubsequence, where an empty filter would fail. Both sides are lowercased and each item
        /// of a merged list is tried. For example, ",Red,Blue," with "bl" splits to "", "red",
        /// "blue", "", and "blue" matches.
        /// </summary>
        public static bool ContainSubsequence(string val, string selectFilter)
        {
            var filter = selectFilter?.Trim().ToLower();

            if (string.IsNullOrEmpty(filter))
                return true;

            if (val == null)
                return false;

            var lowerCaseVal = val.ToLower();
            var splitValues = lowerCaseVal.Split(',');

            foreach (var singleVal in splitValues)
            {
                // The empty pieces produced by leading and trailing commas are skipped.
                if (!string.IsNullOrEmpty(singleVal) && IsSubsequence(singleVal, filter))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Maps each comma-separated item through GuidPool.GuidMap and returns true on the first
        /// Guid found in selectedIds. Items missing from the map are ignored, and a null value or
        /// an empty selection gives false.
        /// </summary>
        public static bool ContainValue(IReadOnlyCollection<Guid> selectedIds, string val)
        {
            if (val == null)
                return false;

            string[] items = val.Split(',');
            foreach (var _item in items)
            {
                Guid id;
                if (!string.IsNullOrEmpty(_item) && ObjectSearch.SearchUserControl.GuidPool.GuidMap.TryGetValue(_item, out id))
                {
                    if (selectedIds.Contains(id))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// filterSpeed is parsed with int.Parse, so a non-numeric filter throws; the exception is
        /// caught and logged, and the method returns false. Each item's first digit run is
        /// compared: "&gt;=" needs speed at or above the filter, "&lt;=" needs it at or below, and
        /// any other condition matches nothing. For ",30 km/h,55 km/h," with "&gt;=" and "50", 30
        /// is passed over and 55 returns true.
        /// </summary>
        public static bool ContainSpeed(string filterCond, string filterSpeed, string val)
        {
            try
            {
                if (filterSpeed == null)
                    return false;

                int _filterSpeed = int.Parse(filterSpeed);

                if (val == null)
                    return false;

                string[] items = val.Split(',');
                foreach (var _item in items)
                {
                    if (!string.IsNullOrEmpty(_item))
                    {
                        Match match = SpeedPattern.Match(_item);
                        int _speed;
                        // Items with no digits, or digit runs too large for int, are skipped
                        // rather than thrown on.
                        if (match.Success && int.TryParse(match.Value, out _speed))
                        {
                            if (filterCond == ">=")
                            {
                                if (_speed < _filterSpeed)
                                    continue;
                                else
                                    return true;
                            }
                            if (filterCond == "<=")
                            {
                                if (_speed <= _filterSpeed)
                                    return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.Log(string.Empty, false, "ContainSpeed", "Exception: " + e.Message, null);
            }

            return false;
        }

        /// <summary>
        /// Maps detection labels to the object kind. Face and helmet labels count as human, and the
        /// VehicleType constants count as vehicle. Lookups use the default case-sensitive comparer,
        /// so "helmet" must be lowercase while "Human" is capitalized.
        /// </summary>
        public static Dictionary<string, ObjType> DicObjType = new Dictionary<string, ObjType>
            {
                {"Human",ObjType.ObjType_Human},
                {"Face",ObjType.ObjType_Human},
                {"helmet",ObjType.ObjType_Human},
                {"Vehicle",ObjType.ObjType_Vehicle},
                {VehicleType.Bicycle,ObjType.ObjType_Vehicle},
                {VehicleType.Motorcycle,ObjType.ObjType_Vehicle},
                {VehicleType.Scooter,ObjType.ObjType_Vehicle},
                {VehicleType.Ambulance,ObjType.ObjType_Vehicle},
                {VehicleType.FireEngine,ObjType.ObjType_Vehicle},
                {VehicleType.Suv,ObjType.ObjType_Vehicle},
                {VehicleType.Van,ObjType.ObjType_Vehicle},
                {VehicleType.Bus,ObjType.ObjType_Vehicle},
                {VehicleType.Truck,ObjType.ObjType_Vehicle},
                {VehicleType.Car,ObjType.ObjType_Vehicle} 
            };
    }

    /// <summary>
    /// Boxes start as Rect.Empty and images as string.Empty, so GetBoundingBox, GetObjectImage and
    /// + can tell them apart from real data. The text fields start null, and + skips them when
    /// null.
    /// </summary>
    public class VehicleData
    {
        public string plateColor;
        public string plateImageUrl;
        public string plateNumber;
        public Rect plateBox = Rect.Empty;
        public string plateImage = string.Empty;
        public string plateAdr;
        public string countryCode;
        public string plateType;
        public string region;
        public string brand;
        public string speed;

        public string vehicleColor;
        public double vehicleColorLikelihood;
        public string vehicleImageUrl;
        public Rect vehicleBox = Rect.Empty;
        public string vehicleImage = string.Empty;
        public string vehicleType;
        public string direction;

        public VehicleData()
        {
        }
    }

    /// <summary>
    /// Uses the same defaults as VehicleData: Rect.Empty boxes, string.Empty images and null text
    /// attributes.
    /// </summary>
    public class HumanData
    {
        public string age;
        public string gender;
        public string mask;
        public string hat;
        public string glasses;
        public string helmet;
        public string vest;

        public string faceImageUrl;
        public Rect faceBox = Rect.Empty;
        public string faceImage = string.Empty;

        public double topColorLikelihood;
        public string topColorName;
        public double bottomColorLikelihood;
        public string bottomColorName;

        public string humanImageUrl;
        public Rect humanBox = Rect.Empty;
        public string humanImage = string.Empty;

        public HumanData()
        {
        }
    }
}
namespace ObjectSearch.SearchCommon.Metadata
{
    /// <summary>
    /// One search result: a merged ObjectData plus the camera and metadata items it came from, its
    /// time range and its movement track.
    /// </summary>
    public class SearchMetadata
    {
        public Guid sessionId;
        public Item cameraItem;
        public Item metadataItem;
        public ObjectData objData;
        public long updateTime;
        public DateTime triggerTime;

        public List<Point> pathPoints = new List<Point>();
        /// <summary>
        /// Keeps track boxes in time order. Add throws ArgumentException for a second box at the
        /// same DateTime, while the indexer replaces the existing one.
        /// </summary>
        public SortedList<DateTime, Rect> trackBoxs = new SortedList<DateTime, Rect>();
        public Rect box = Rect.Empty;

        public DateTime beginTime;
        public DateTime endTime;
    }
}
