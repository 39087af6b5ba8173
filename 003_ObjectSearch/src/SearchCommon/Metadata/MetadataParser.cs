/*
 * Turns ONVIF-style analytics metadata XML into a list of ObjectData records. ParseMetadata loads
 * the text into one reused XmlDocument and walks VideoAnalytics/Frame. It builds one record per
 * Object that has an ObjectId, a GUID and an Appearance, and copies the frame time and deviation
 * time into each. Per object, class and likelihood are read first, then plate, vehicle, face,
 * body, image and shape parts in a fixed order, and later steps may overwrite the object type or
 * boxes set by earlier ones. Each finished record goes to the optional callback and then into the
 * returned list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using VideoOS.Platform.Data;

namespace ObjectSearch.SearchCommon.Metadata
{
    /// <summary>
    /// Keeps one XmlDocument and namespace manager for its whole lifetime, so every ParseMetadata
    /// call replaces the document loaded by the previous call.
    /// </summary>
    public class MetadataParser
    {
        /// <summary>
        /// Callback type that receives each accepted object record, once per record, before the
        /// record is added to the list ParseMetadata returns.
        /// </summary>
        public delegate void InvokeMetadata(ObjectData metadata);
        /// <summary>
        /// Stays null until SetInvokeMetadata is called; the null-conditional invoke then skips the
        /// callback.
        /// </summary>
        private InvokeMetadata _invokeMetadata;

        /// <summary>
        /// Reused by every parse; LoadXml replaces its content on each call.
        /// </summary>
        private readonly XmlDocument _xmlDocument;
        /// <summary>
        /// Built on the document's NameTable so the prefixes registered below resolve in every
        /// XPath query run against nodes of that document.
        /// </summary>
        private readonly XmlNamespaceManager _namespaceManager;

        public MetadataParser()
        {
            _xmlDocument = new XmlDocument();
            _namespaceManager = new XmlNamespaceManager(_xmlDocument.NameTable);
            // The tt, fc and bd prefixes are the ones the XPath strings in this class rely on; a
            // query using a prefix not registered here would throw an XPathException.
            _namespaceManager.AddNamespace("tt", "http://www.onvif.org/ver10/schema");
            _namespaceManager.AddNamespace("wsnt", "http://docs.oasis-open.org/wsn/b-2");
            _namespaceManager.AddNamespace("tns1", "http://www.onvif.org/ver10/topics");
            _namespaceManager.AddNamespace("fc", "http://www.onvif.org/ver20/analytics/humanface");
            _namespaceManager.AddNamespace("bd", "http://www.onvif.org/ver20/analytics/humanbody");
        }


        /// <summary>
        /// Replaces any earlier callback; passing null turns callbacks off for later parses.
        /// </summary>
        public void SetInvokeMetadata(InvokeMetadata invokeMetadata)
        {
            _invokeMetadata = invokeMetadata;
        }

        /// <summary>
        /// Malformed XML yields an empty list instead of an exception, and so does well-formed XML
        /// without VideoAnalytics/Frame or without qualifying objects. Example: a frame with three
        /// tt:Object elements, one lacking a GUID, returns two records and fires the callback
        /// twice.
        /// </summary>
        public List<ObjectData> ParseMetadata(string data)
        {
            try
            {
                _xmlDocument.LoadXml(data);
            }
            catch (XmlException)
            {
                return new List<ObjectData>();
            }
            var root = _xmlDocument.DocumentElement;
            // Initial capacity only; the list grows for frames with more objects.
            List<ObjectData> metadatas = new List<ObjectData>(8);
            ParseObjectMetadata(root, _namespaceManager, ref metadatas);
            
            return metadatas;
        }

        private void ParseObjectMetadata(XmlElement root, XmlNamespaceManager namespaceManager, ref List<ObjectData> metadatas)
        {
            // Paths are relative to the document element, so VideoAnalytics must be its direct
            // child and Frame a direct child of that; only the first of each is read.
            var videoAnalytics = root.SelectSingleNode("./tt:VideoAnalytics", namespaceManager);
            if (videoAnalytics == null)
            {
                return;
            }
            var frame = videoAnalytics.SelectSingleNode("./tt:Frame", namespaceManager);
            if (frame == null)
            {
                return;
            }

            // One helper serves the whole frame. It is handed the frame here, and then each
            // appearance, before any bounding box is read from a plate, vehicle or shape node.
            BoundBoxHelper boxHelper = new BoundBoxHelper();
            boxHelper.ExtractBoundingBoxScale(frame, namespaceManager);
            // MinValue marks a frame with a missing or unparsable UtcTime. A parsed value is
            // converted to UTC, and AssumeUniversal treats a time written without an offset as
            // UTC.
            DateTime frameTime = DateTime.MinValue;
            var timestamp = frame.Attributes?.GetNamedItem("UtcTime")?.Value;
            DateTimeOffset dateTimeOffset;
            if (timestamp != null &&
                DateTimeOffset.TryParse(timestamp, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal,
                    out dateTimeOffset))
            {
                frameTime = dateTimeOffset.UtcDateTime;
            }

            // Reads a SimpleItem directly under Frame whose Name contains DeviationTime. A missing
            // item gives an empty string, which fails the parse and leaves 0, and 0 later means
            // the appearance's Data block is checked instead.
            if (!uint.TryParse(GetSimpleItemValue(frame, "DeviationTime", namespaceManager), out uint analyticsTime))
            {
                analyticsTime = 0;
            }

            // Objects are processed in document order. An object missing ObjectId, GUID or
            // Appearance is skipped entirely, with no callback and no list entry.
            foreach (XmlNode child in frame.SelectNodes("./tt:Object", namespaceManager))
            {
                // A fresh record for each object, seeded with the frame-level times so every
                // record from one frame shares them.
                ObjectData metadata = new ObjectData();
                metadata.analyticsTime = analyticsTime;
                metadata.dateTime = frameTime;
                var objId = child.Attributes?.GetNamedItem("ObjectId")?.Value;
                if (string.IsNullOrEmpty(objId))
                {
                    continue;
                }

                metadata.objectId = objId;
                var guid = child.Attributes?.GetNamedItem("GUID")?.Value;
                if (string.IsNullOrEmpty(guid))
                {
                    continue;
                }

                metadata.guid = guid;
                var appearance = child.SelectSingleNode("./tt:Appearance", namespaceManager);
                if (appearance == null)
                {
                    continue;
                }

                // The helper is given this appearance before the plate, vehicle and shape boxes
                // below are read.
                boxHelper.ExtractBoundingBoxScale(appearance, namespaceManager);
                // GetLikelihood also writes the class type into metadata.objType through the ref,
                // so the returned likelihood and the type come from the same Type element.
                metadata.likelihood = GetLikelihood(appearance, namespaceManager, ref metadata);
                // A frame-level deviation time wins; only when it was 0 or missing is the
                // appearance's Data block read.
                if (metadata.analyticsTime == 0)
                {
                    metadata.analyticsTime = GetDeviationTime(appearance, namespaceManager);
                }

                // The four parts below run in this order and each one sets objType, so an
                // appearance carrying both vehicle and human parts ends up as human.
                var plateInfo = appearance.SelectSingleNode("./tt:LicensePlateInfo", namespaceManager);
                if (plateInfo != null)
                {
                    ParseLicensePlateInfo(plateInfo, namespaceManager, boxHelper, ref metadata);
                }
                var vehicleInfo =  appearance.SelectSingleNode("./tt:VehicleInfo", namespaceManager);
                if (vehicleInfo != null)
                {
                    ParseVehicleInfo(vehicleInfo, appearance, child, namespaceManager, boxHelper, ref metadata);
                }
                var faceInfo = appearance.SelectSingleNode("./tt:HumanFace", namespaceManager);
                if (faceInfo != null)
                {
                    ParseHumanFace(faceInfo, namespaceManager, ref metadata);
                }
                var humanBody = appearance.SelectSingleNode("./tt:HumanBody", namespaceManager);
                if (humanBody != null)
                {
                    ParseHumanBody(humanBody, namespaceManager, ref metadata);
                }
                
                // The object-level image comes from ImageRef and Image directly under Appearance,
                // separate from the plate, vehicle, face and body images.
                var objectImageUrl = GetImageReferenceUrl(appearance, namespaceManager);
                metadata.imageUrl = objectImageUrl.imageUrl;
                metadata.image = objectImageUrl.image;
                
                // Shape runs last. It can supply objType only if nothing earlier set one, and its
                // box overwrites the vehicle or human box chosen by that type.
                var shape = appearance.SelectSingleNode("./tt:Shape", namespaceManager);
                if (shape != null)
                {
                    ParseShapeInfo(shape, namespaceManager, boxHelper, ref metadata);
                }
                
                // The callback sees the record before it is added to the list.
                _invokeMetadata?.Invoke(metadata);
                metadatas.Add(metadata);
            }
        }
        
        /// <summary>
        /// Returns the Value of the first SimpleItem child whose Name contains the requested text
        /// anywhere, compared ordinally and case-sensitively, so DeviationTime also matches a Name
        /// such as MaxDeviationTime. A matching item without a Value attribute is passed over and
        /// the search continues. Returns an empty string, not null, when nothing matches.
        /// </summary>
        private string GetSimpleItemValue(XmlNode child, string name, XmlNamespaceManager namespaceManager)
        {
            foreach (XmlNode node in child.SelectNodes("./tt:SimpleItem", namespaceManager))
            {
                var attr = node.Attributes?.GetNamedItem("Name")?.Value;
                if (!string.IsNullOrEmpty(attr) && attr.IndexOf(name, StringComparison.Ordinal) >= 0)
                {
                    // For the name Is, a match that does not begin with Is returns true without
                    // reading Value. For example, Name ObjectIsStill gives true, while Name
                    // IsStill falls through and returns its Value.
                    if (name == "Is" && attr.Length >= name.Length && !attr.StartsWith(name, StringComparison.Ordinal))
                    {
                        return "true";
                    }
                    var val = node.Attributes?.GetNamedItem("Value")?.Value;
                    if (val != null)
                    {
                        return val;
                    }
                }
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Unlike GetSimpleItemValue, this looks under Appearance/Data and needs the Name to equal
        /// DeviationTime exactly. Only the first such item counts: a null, empty or dash value
        /// stops the search, and an unparsable or negative value such as -5 gives 0 because
        /// TryParse writes 0 on failure.
        /// </summary>
        private uint GetDeviationTime(XmlNode child, XmlNamespaceManager namespaceManager)
        {
            var data = child.SelectSingleNode("./tt:Data", namespaceManager);
            if (data == null)
            {
                return 0;
            }

            foreach (XmlNode node in data.SelectNodes("./tt:SimpleItem", namespaceManager))
            {
                string name = node.Attributes?.GetNamedItem("Name")?.Value;
                if (name == "DeviationTime")
                {
                    var val = node.Attributes?.GetNamedItem("Value")?.Value;
                    if (!IsValid(val))
                    {
                        break;
                    }
                    uint.TryParse(val, out uint deviationTime);
                    return deviationTime;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Reads the first ClassCandidate under Class, or Class itself when there is none, and then
        /// its Type child. The lookup of a valid Type text in ObjectData.DicObjType is written to
        /// metadata.objType, and the Likelihood attribute on Type becomes the return value. Returns
        /// 0 when Class, Type or the attribute is missing.
        /// </summary>
        private double GetLikelihood(XmlNode child, XmlNamespaceManager namespaceManager, ref ObjectData metadata)
        {
            double likelihood = 0;
            var classNode = child.SelectSingleNode("./tt:Class", namespaceManager);
            if (classNode == null)
            {
                return likelihood;
            }
            
            var candidate = classNode.SelectSingleNode("./tt:ClassCandidate", namespaceManager);
            if (candidate == null)
            {
                candidate = classNode;
            }
            
            var type = candidate.SelectSingleNode("./tt:Type", namespaceManager);
            if (type == null)
            {
                return likelihood;
            }

            var typeVal = type.InnerText;
            if (IsValid(typeVal))
            {
                ObjectData.DicObjType.TryGetValue(typeVal, out metadata.objType);
            }
            var likelihoodVal = type.Attributes?.GetNamedItem("Likelihood")?.Value;
            if (likelihoodVal == null)
            {
                return likelihood;
            }
            // Values above 1 are taken as percentages and scaled to 0..1, so 85 becomes 0.85;
            // values up to 1 are kept as they are, so 1 stays full confidence.
            if (double.TryParse(likelihoodVal, NumberStyles.Float, CultureInfo.InvariantCulture, out likelihood) && likelihood > 1)
            {
                return likelihood / 100;
            }
            // Reached for values up to 1, negatives included, and for unparsable text, which
            // TryParse has already set to 0; for example, n/a returns 0.
            return likelihood;
        }

        /// <summary>
        /// Marks the object as a vehicle and fills plate fields from PlateNumber, PlateType,
        /// CountryCode and the color attribute. Each text field is kept only when valid, so an
        /// absent or dash value leaves the field as it was.
        /// </summary>
        private void ParseLicensePlateInfo(XmlNode plateInfo, XmlNamespaceManager namespaceManager, BoundBoxHelper boxHelper, ref ObjectData metadata)
        {
            metadata.objType = ObjType.ObjType_Vehicle;
            var plateNumber = plateInfo.SelectSingleNode("./tt:PlateNumber", namespaceManager);
            if (plateNumber != null)
            {
                var strNumber = plateNumber.InnerText;
                if (IsValid(strNumber))
                {
                    metadata.vehicle.plateNumber = strNumber;
                }
            }
            var plateType = plateInfo.SelectSingleNode("./tt:PlateType", namespaceManager);
            if (plateType != null)
            {
                var strType = plateType.InnerText;
                if (IsValid(strType))
                {
                    // Checked by substring in this order, so a type containing both Black and
                    // White becomes Black; a text matching none of the three leaves plateType
                    // unchanged.
                    if (strType.IndexOf("Black", StringComparison.Ordinal) >= 0)
                    {
                        metadata.vehicle.plateType = PlateType.Black;
                    } else if (strType.IndexOf("White", StringComparison.Ordinal) >= 0)
                    {
                        metadata.vehicle.plateType = PlateType.White;
                    } else if (strType.IndexOf("Visitor", StringComparison.Ordinal) >= 0)
                    {
                        metadata.vehicle.plateType = PlateType.Visitor;
                    }
                }
            }
            var countryCode = plateInfo.SelectSingleNode("./tt:CountryCode", namespaceManager);
            if (countryCode != null)
            {
                var strCountry = countryCode.InnerText;
                if (IsValid(strCountry))
                {
                    metadata.vehicle.countryCode = strCountry;
                }
            }
            // Reads the attribute literally named __anyAttribute on the Color child, not a color
            // element.
            var plateColor = plateInfo.SelectSingleNode("./tt:Color/@__anyAttribute", namespaceManager);
            if (plateColor != null)
            {
                var strPlateColor = plateColor.Value;
                if (IsValid(strPlateColor))
                {
                    metadata.vehicle.plateColor = strPlateColor;
                }
            }
            
            metadata.vehicle.plateBox = boxHelper.GetBoundingBox(plateInfo, namespaceManager);
            
            // Plate images come from ImageRef and Image directly under LicensePlateInfo.
            var plateImageUrl = GetImageReferenceUrl(plateInfo, namespaceManager);
            metadata.vehicle.plateImageUrl = plateImageUrl.imageUrl;
            metadata.vehicle.plateImage = plateImageUrl.image;
        }

        /// <summary>
        /// Marks the object as a vehicle and reads type, brand, color and box from VehicleInfo. It
        /// then reads direction, speed, AdrPlate and region from the appearance's Data items. Last
        /// comes an AdrPlate from the object's Extension, which therefore overwrites an AdrPlate
        /// taken from Data.
        /// </summary>
        private void ParseVehicleInfo(XmlNode vehicleInfo, XmlNode appearance, XmlNode obj, XmlNamespaceManager namespaceManager, BoundBoxHelper boxHelper, ref ObjectData metadata)
        {
            metadata.objType = ObjType.ObjType_Vehicle;
            // The type text is mapped case-insensitively by GetVehicleType; an unknown type stores
            // VehicleType.None.
            var type = vehicleInfo.SelectSingleNode("./tt:Type", namespaceManager)?.InnerText;
            if (type != null && IsValid(type))
            {
                metadata.vehicle.vehicleType = GetVehicleType(type);
            }
            var brand = vehicleInfo.SelectSingleNode("./tt:Brand", namespaceManager);
            if (brand != null)
            {
                var brandVal = brand.InnerText;
                if (IsValid(brandVal))
                {
                    metadata.vehicle.brand = brandVal;
                }
            }
            var color = vehicleInfo.SelectSingleNode("./tt:Color", namespaceManager);
            if (color != null)
            {
                // Two color forms are accepted. An __anyAttribute attribute on Color takes
                // priority; otherwise the first ColorCluster/Color entry supplies both name and
                // likelihood.
                var anyColor = color.SelectSingleNode("./@__anyAttribute", namespaceManager);
                if (anyColor != null)
                {
                    var colorVal = anyColor.Value;
                    if (IsValid(colorVal))
                    {
                        metadata.vehicle.vehicleColor = colorVal;
                    }
                }
                else
                {
                    var colorCandidate = color.SelectSingleNode("./tt:ColorCluster/tt:Color", namespaceManager);
                    if (colorCandidate != null)
                    {
                        var colorName = colorCandidate.SelectSingleNode("./@ColorName")?.Value;
                        if (IsValid(colorName))
                        {
                            metadata.vehicle.vehicleColor = colorName;
                        }

                        // Stored as parsed, without the percentage scaling GetLikelihood applies.
                        // Text that fails to parse writes 0, since TryParse assigns its out
                        // argument either way.
                        var colorLikelihood = colorCandidate.SelectSingleNode("./@Likelihood")?.Value;
                        if (colorLikelihood != null)
                        {
                            double.TryParse(colorLikelihood, NumberStyles.Float, CultureInfo.InvariantCulture, out metadata.vehicle.vehicleColorLikelihood);
                        }
                    }
                }
            }
            metadata.vehicle.vehicleBox = boxHelper.GetBoundingBox(vehicleInfo, namespaceManager);
            
            {
                // Items are read in order and matched by exact Name, and a later item with the
                // same Name overwrites an earlier one.
                var data = appearance.SelectSingleNode("./tt:Data", namespaceManager);
                if (data != null)
                {
                    foreach (XmlNode node in data.SelectNodes("./tt:SimpleItem", namespaceManager))
                    {
                        var name = node.Attributes?.GetNamedItem("Name")?.Value;
                        if (name == "VehicleDirection")
                        {
                            var val = node.Attributes?.GetNamedItem("Value")?.Value;
                            if (IsValid(val))
                            {
                                // Only the exact texts Approach and Away are recognised; any other
                                // value leaves direction unchanged.
                                if (val == "Approach")
                                {
                                    metadata.vehicle.direction = VehicleDirection.Approach;
                                }
                                else if (val == "Away")
                                {
                                    metadata.vehicle.direction = VehicleDirection.Away;
                                }
                            }
                        }
                        else if (name == "VehicleSpeed")
                        {
                            var val = node.Attributes?.GetNamedItem("Value")?.Value;
                            if (IsValid(val))
                            {
                                metadata.vehicle.speed = val;
                            }
                        }
                        else if (name == "AdrPlate")
                        {
                            var val = node.Attributes?.GetNamedItem("Value")?.Value;
                            if (IsValid(val))
                            {
                                metadata.vehicle.plateAdr = val;
                            }
                        }
                        else if (name == "DetectionRegion")
                        {
                            var val = node.Attributes?.GetNamedItem("Value")?.Value;
                            // A region of -1 is treated like a missing one.
                            if (IsValid(val) && val != "-1")
                            {
                                metadata.vehicle.region = val;
                            }
                        }
                    }                    
                }
            }
            { 
                // Properties and Property are written without a prefix, so they match only
                // elements in no namespace under tt:Extension.
                var extension = obj.SelectSingleNode("./tt:Extension", namespaceManager);
                if (extension != null)
                {
                    var props = extension.SelectSingleNode("./Properties", namespaceManager);
                    if (props != null)
                    {
                        foreach (XmlNode node in props.SelectNodes("./Property", namespaceManager))
                        {
                            var name = node.Attributes?.GetNamedItem("name")?.Value;
                            if (name == "AdrPlate")
                            {
                                var val = node.InnerText;
                                if (IsValid(val))
                                {
                                    metadata.vehicle.plateAdr = val;
                                }
                            }
                        }
                    }
                }
                
                // Vehicle images come from ImageRef and Image directly under VehicleInfo.
                var vehicleImageUrl = GetImageReferenceUrl(vehicleInfo, namespaceManager);
                metadata.vehicle.vehicleImageUrl = vehicleImageUrl.imageUrl;
                metadata.vehicle.vehicleImage = vehicleImageUrl.image;
            }
        }
        /// <summary>
        /// Marks the object as human, reads face attributes, and takes the face images from the
        /// HumanFace node itself.
        /// </summary>
        private void ParseHumanFace(XmlNode child, XmlNamespaceManager namespaceManager, ref ObjectData metadata)
        {
            metadata.objType = ObjType.ObjType_Human;
            ParseFaceAttributes(child, namespaceManager, ref metadata);
            var url = GetImageReferenceUrl(child, namespaceManager);
            metadata.human.faceImageUrl = url.imageUrl;
            metadata.human.faceImage = url.image;
        }

        /// <summary>
        /// Marks the object as human even when no Clothing element follows; without Clothing the
        /// method returns before the hat and body images are read.
        /// </summary>
        private void ParseHumanBody(XmlNode child, XmlNamespaceManager namespaceManager, ref ObjectData metadata)
        {
            metadata.objType = ObjType.ObjType_Human;
            var clothing = child.SelectSingleNode("./bd:Clothing", namespaceManager);
            if (clothing == null)
            {
                return;
            }

            // Top and bottom colors each come from the first ColorCluster color under their
            // element.
            ParseBodyColor(clothing, namespaceManager, "./bd:Tops", ref metadata.human.topColorLikelihood, ref metadata.human.topColorName);
            ParseBodyColor(clothing, namespaceManager, "./bd:Bottoms", ref metadata.human.bottomColorLikelihood, ref metadata.human.bottomColorName);
            
            // Runs at most once, because every path ends in break. It is skipped when a hat value
            // already exists, so a hat from the face part, which is parsed earlier, takes priority
            // over the body part.
            while (metadata.human.hat == null)
            {
                // The accessory is looked up under the tt prefix first, then under fc.
                var accessory = child.SelectSingleNode("./tt:Accessory", namespaceManager);
                if (accessory == null)
                {
                    accessory = child.SelectSingleNode("./fc:Accessory", namespaceManager);
                }

                if (accessory == null)
                {
                    break;
                }

                // Maps the Wear text of the named accessory to WearType.Present for true and
                // WearType.Absent for false, ignoring case; any other text or a missing node gives
                // null.
                Func<string, string> parseWearAttr = (xpath) =>
                {
                    string value = null;
                    var node = accessory.SelectSingleNode("./tt:" + xpath, namespaceManager);
                    if (node == null)
                    {
                        node = accessory.SelectSingleNode("./fc:" + xpath, namespaceManager);
                    }

                    if (node != null)
                    {
                        var wear = node.SelectSingleNode("./tt:Wear", namespaceManager);
                        if (wear == null)
                        {
                            wear = node.SelectSingleNode("./fc:Wear", namespaceManager);
                        }
                        if (wear != null)
                        {
                            var wearVal = wear.InnerText;
                            if (IsValid(wearVal))
                            {
                                wearVal = wearVal.ToLower();
                                if (wearVal == "true")
                                {
                                    value = WearType.Present;
                                }
                                else if (wearVal == "false")
                                {
                                    value = WearType.Absent;
                                }
                            }
                        }
                    }
                    return value;
                };
                var hat = parseWearAttr("Hat");
                // A null result leaves hat untouched.
                if (hat == null)
                {
                    break;
                }
                metadata.human.hat = hat;
                break;
            }
            
            // Body images come from ImageRef and Image directly under HumanBody.
            var bodyImageUrl = GetImageReferenceUrl(child, namespaceManager);
            metadata.human.humanImageUrl = bodyImageUrl.imageUrl;
            metadata.human.humanImage = bodyImageUrl.image;
        }
        
        /// <summary>
        /// Takes objType from the shape's ObjectType extension only when earlier steps left it at
        /// ObjType_None, then stores the shape box as the vehicle or human box; for any other type
        /// the box is dropped. Example: an object with only a Shape whose ObjectType maps to
        /// ObjType_Human in DicObjType gets humanBox set.
        /// </summary>
        private void ParseShapeInfo(XmlNode shape, XmlNamespaceManager namespaceManager, BoundBoxHelper boxHelper, ref ObjectData metadata)
        {
            if (metadata.objType == ObjType.ObjType_None)
            {
                var shapeExt = shape.SelectSingleNode("./tt:Extension", namespaceManager)?.
                    SelectSingleNode("./tt:ShapeDescriptorExtension", namespaceManager)?.
                    SelectSingleNode("./tt:ObjectType", namespaceManager);
                if (shapeExt != null)
                {
                    var val = shapeExt.InnerText;
                    if (IsValid(val))
                    {
                        ObjectData.DicObjType.TryGetValue(val, out metadata.objType);
                    }
                }
            }
            // This box replaces a vehicleBox already read from VehicleInfo.
            var boundingBox = boxHelper.GetBoundingBox(shape, namespaceManager);
            switch (metadata.objType)
            {
                case ObjType.ObjType_Vehicle:
                    metadata.vehicle.vehicleBox = boundingBox;
                    break;
                case ObjType.ObjType_Human:
                    metadata.human.humanBox = boundingBox;
                    break;
            }
        }
        
        /// <summary>
        /// A single dash counts as an absent value everywhere in this class, the same as null or
        /// empty text; whitespace still counts as valid.
        /// </summary>
        private bool IsValid(string text)
        {
            return !string.IsNullOrEmpty(text) && text != "-";
        }

        /// <summary>
        /// The two defaults differ: a missing or invalid ImageRef leaves imageUrl null, while a
        /// missing or invalid Image leaves image as an empty string. Both are read independently,
        /// so a node may supply either or both.
        /// </summary>
        private (string imageUrl, string image) GetImageReferenceUrl(XmlNode child, XmlNamespaceManager namespaceManager)
        {
            string imageUrl = null;
            string image = string.Empty;
            if (child == null)
            {
                return (imageUrl, image);
            }

            var refImg = child.SelectSingleNode("./tt:ImageRef", namespaceManager);
            if (refImg != null)
            {
                var refVal = refImg.InnerText;
                if (IsValid(refVal))
                {
                    imageUrl = refVal;
                }
            }
            
            var img = child.SelectSingleNode("./tt:Image", namespaceManager);
            if (img != null)
            {
                var imgVal = img.InnerText;
                if (IsValid(imgVal))
                {
                    image = imgVal;
                }
            }

            return (imageUrl, image);
        }

        /// <summary>
        /// Age, Gender and Accessory are looked up under the tt prefix first and then under fc; Min
        /// inside Age is looked up only under tt.
        /// </summary>
        private void ParseFaceAttributes(XmlNode child, XmlNamespaceManager namespaceManager, ref ObjectData metadata)
        {
            var age = child.SelectSingleNode("./tt:Age", namespaceManager);
            if (age == null)
            {
                age = child.SelectSingleNode("./fc:Age", namespaceManager);
            }
            if (age != null)
            {
                // Any Age element yields Other unless a valid non-negative Min is found. Min picks
                // the band: 0 to 12 Child, 13 to 17 Teenager, 18 to 39 Adult, 40 to 59
                // Middle-aged, 60 and up Senior. Example: Min 45 gives Middle-aged, while Min -3
                // or non-numeric text stays Other.
                metadata.human.age = "Other";
                var min = age.SelectSingleNode("./tt:Min", namespaceManager);
                if (min != null)
                {
                    var minVal = min.InnerText;
                    if (IsValid(minVal) && int.TryParse(minVal, out int intVal) && intVal >= 0)
                    {
                        if (intVal <= 12)
                        {
                            metadata.human.age = "Child";
                        } else if (intVal <= 17)
                        {
                            metadata.human.age = "Teenager";
                        } else if (intVal <= 39)
                        {
                            metadata.human.age = "Adult";
                        } else if (intVal <= 59)
                        {
                            metadata.human.age = "Middle-aged";
                        } else if (intVal > 59)
                        {
                            metadata.human.age = "Senior";
                        }
                    }
                }
            }
            var gender = child.SelectSingleNode("./tt:Gender", namespaceManager);
            if (gender == null)
            {
                gender = child.SelectSingleNode("./fc:Gender", namespaceManager);
            }
            if (gender != null)
            {
                var genderVal = gender.InnerText;
                if (IsValid(genderVal))
                {
                    // Gender text is stored as given, without mapping.
                    metadata.human.gender = genderVal;
                }
            }
            
            var accessory = child.SelectSingleNode("./tt:Accessory", namespaceManager);
            if (accessory == null)
            {
                accessory = child.SelectSingleNode("./fc:Accessory", namespaceManager);
            }

            if (accessory != null)
            {
                Func<string, string> parseWearAttr = (xpath) =>
                {
                    string value = null;
                    var node = accessory.SelectSingleNode("./tt:" + xpath, namespaceManager);
                    if (node == null)
                    {
                        node = accessory.SelectSingleNode("./fc:" + xpath, namespaceManager);
                    }

                    if (node != null)
                    {
                        var wear = node.SelectSingleNode("./tt:Wear", namespaceManager);
                        if (wear == null)
                        {
                            wear = node.SelectSingleNode("./fc:Wear", namespaceManager);
                        }

                        if (wear != null)
                        {
                            var wearVal = wear.InnerText;
                            if (IsValid(wearVal))
                            {
                                wearVal = wearVal.ToLower();
                                if (wearVal == "true")
                                {
                                    value = WearType.Present;
                                }
                                else if (wearVal == "false")
                                {
                                    value = WearType.Absent;
                                }
                            }
                        }
                    }
                    return value;
                };
                // All five fields are assigned, so an accessory lacking one of them stores null
                // for it and replaces any earlier value. Opticals feeds glasses.
                metadata.human.mask = parseWearAttr("Mask");
                metadata.human.hat = parseWearAttr("Hat");
                metadata.human.glasses = parseWearAttr("Opticals");
                metadata.human.helmet = parseWearAttr("Helmet");
                metadata.human.vest = parseWearAttr("Vest");
            }
        }

        /// <summary>
        /// Follows xpath, then Color/ColorCluster/Color, taking only the first match at each step;
        /// if any step is missing it returns and leaves both refs untouched.
        /// </summary>
        private void ParseBodyColor(XmlNode child, XmlNamespaceManager namespaceManager, string xpath, ref double likelihood, ref string name)
        {
            var color = child.SelectSingleNode(xpath, namespaceManager)?
                .SelectSingleNode("./tt:Color", namespaceManager)?
                .SelectSingleNode("./tt:ColorCluster", namespaceManager)?
                .SelectSingleNode("./tt:Color", namespaceManager);
            if (color == null)
            {
                return;
            }

            var strLikelihood = color.Attributes?.GetNamedItem("Likelihood")?.Value;
            if (strLikelihood != null)
            {
                // An unparsable Likelihood writes 0 into the ref, since TryParse assigns its out
                // argument even on failure.
                double.TryParse(strLikelihood, NumberStyles.Float, CultureInfo.InvariantCulture, out likelihood);
            }

            var strName = color.Attributes?.GetNamedItem("ColorName")?.Value;
            if (IsValid(strName))
            {
                name = strName;
            }
        }

        /// <summary>
        /// Lower-cases the text so matching ignores case; for example, Fire Engine maps to
        /// FireEngine. Both scooter and e-scooter map to Scooter, and anything not listed returns
        /// VehicleType.None.
        /// </summary>
        private string GetVehicleType(string type)
        {
            switch (type.ToLower())
            {
                case "bicycle":
                    return VehicleType.Bicycle;
                case "motorcycle":
                    return VehicleType.Motorcycle;
                case "scooter":
                    return VehicleType.Scooter;
                case "e-scooter":
                    return VehicleType.Scooter;
                case "ambulance":
                    return VehicleType.Ambulance;
                case "fire engine":
                    return VehicleType.FireEngine;
                case "suv":
                    return VehicleType.Suv;
                case "van":
                    return VehicleType.Van;
                case "bus":
                    return VehicleType.Bus;
                case "truck":
                    return VehicleType.Truck;
                case "car":
                    return VehicleType.Car;
                default:
                    return VehicleType.None;
            }
        }

    }
}
