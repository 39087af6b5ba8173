/*
 * Declares integer-backed enums naming searchable object kinds, with zero meaning none, and
 * indexed object attributes.
 */
namespace ObjectSearch.SearchCommon.Metadata
{
    public enum ObjType : int
    {
        ObjType_None = 0,
        ObjType_Vehicle = 1,
        ObjType_Human = 2
    }

    public enum ObjAttr : int
    {
        PlateColor = 0,
        PlateImageUrl = 1,
        PlateImage = 2,
        VehicleImageUrl = 3,
        VehicleImage = 4,
        FaceImageUrl = 5,
        FaceImage = 6,
        HumanImageUrl = 7,
        HumanImage = 8,
        ImageUrl = 9,
        Image = 10,
        /// <summary>
        /// Equals the count of attributes above, eleven, since they run 0 through 10.
        /// </summary>
        AttrMax = 11,
    }
}
