/*
 * Flat record of one licence plate event, with every field held as text. Descriptive fields start
 * as "-", while image size, plate coordinates and base64 images start empty.
 */
namespace ObjectBackground.Background
{
    public class HttpMessage
    {
        /// <summary>
        /// These defaults stay for any field nothing assigns.
        /// </summary>
        public string device_name = "-";
        public string mac_address = "-";
        public string sn = "-";
        public string uuid = "-";
        public string event_type = "-";
        public string time = "-";
        public string utctime = "-";
        public string detection_region = "-";
        public string detection_region_name = "-";
        public string license_plate = "-";
        public string plate_confidence = "-";
        public string country_region = "-";
        public string plate_type = "-";
        public string plate_color = "-";
        public string adr_plate = "-";
        public string vehicle_type = "-";
        public string vehicle_color = "-";
        public string vehicle_brand = "-";
        public string direction = "-";
        public string speed = "-";

        // Camera Image: size/Coordinate
        public string resolution_width = "";
        /// <summary>
        /// Width, height and two corner points are kept as strings, not numbers.
        /// </summary>
        public string resolution_height = "";
        public string coordinate_x1 = "";
        public string coordinate_y1 = "";
        public string coordinate_x2 = "";
        public string coordinate_y2 = "";

        // Camera Image: base64
        public string full_image = "";
        /// <summary>
        /// Base64 image text; an empty string means no image was set.
        /// </summary>
        public string vehicle_image = "";
        public string plate_image = "";
        public string adr_image = "";
    }
}
