/*
 * Declares the human search filters. Each is a multi-check list built by passing a label and an
 * id-to-name dictionary to SearchFilter_MultiCheck_Base.Init, with ids from GuidPool.guid applied
 * to the item name. The upper and lower clothing colour filters and the age filter also turn a
 * selection back into text through Common.getDisplayValue with their own dictionary; the others
 * use the base display text. Hat, glasses, mask, helmet and vest share WearType.items.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform.Search.FilterValues;
using ObjectSearch.SearchCommon;
using ObjectSearch.SearchCommon.Common;
using ObjectSearch.SearchUserControl;

namespace ObjectSearch.Human.SearchAgent
{
    public class SearchFilter_ClothingColorUpper : SearchFilter_MultiCheck_Base
    {
        /// <summary>
        /// Public and static, so it is shared by every instance and by GetDisplayValue; each key is
        /// GuidPool.guid of the same text as its value.
        /// </summary>
        public static Dictionary<Guid, string> Colors = new Dictionary<Guid, string>
        {
            {GuidPool.guid("Black"), "Black"},
            {GuidPool.guid("Blue"), "Blue"},
            {GuidPool.guid("Brown"), "Brown"},
            {GuidPool.guid("Gray"), "Gray"},
            {GuidPool.guid("Green"), "Green"},
            {GuidPool.guid("Orange"), "Orange"},
            {GuidPool.guid("Purple"), "Purple"},
            {GuidPool.guid("Red"), "Red"},
            {GuidPool.guid("White"), "White"},
            {GuidPool.guid("Yellow"), "Yellow"},
        };

        public SearchFilter_ClothingColorUpper()
        {
            Init("Clothing (upper) color", Colors);
        }

        /// <summary>
        /// A SelectionFilterValue is converted through Colors; any other value type falls back to
        /// the base text.
        /// </summary>
        public override string GetDisplayValue(VideoOS.Platform.Search.FilterValues.FilterValueBase value)
        {
            var f = value as VideoOS.Platform.Search.FilterValues.SelectionFilterValue;
            if (f != null)
            {
                return Common.getDisplayValue(f, Colors);
            }

            return base.GetDisplayValue(value);
        }
    }

    public class SearchFilter_ClothingColorLower : SearchFilter_MultiCheck_Base
    {
        /// <summary>
        /// Holds the same ten colours as the upper filter but is a separate dictionary, so either
        /// one can change alone.
        /// </summary>
        public static Dictionary<Guid, string> Colors = new Dictionary<Guid, string>
        {
            {GuidPool.guid("Black"), "Black"},
            {GuidPool.guid("Blue"), "Blue"},
            {GuidPool.guid("Brown"), "Brown"},
            {GuidPool.guid("Gray"), "Gray"},
            {GuidPool.guid("Green"), "Green"},
            {GuidPool.guid("Orange"), "Orange"},
            {GuidPool.guid("Purple"), "Purple"},
            {GuidPool.guid("Red"), "Red"},
            {GuidPool.guid("White"), "White"},
            {GuidPool.guid("Yellow"), "Yellow"},
        };

        public SearchFilter_ClothingColorLower()
        {
            Init("Clothing (lower) color", Colors);
        }

        /// <summary>
        /// Same fallback rule as the upper colour filter, using this filter's own Colors.
        /// </summary>
        public override string GetDisplayValue(VideoOS.Platform.Search.FilterValues.FilterValueBase value)
        {
            var f = value as VideoOS.Platform.Search.FilterValues.SelectionFilterValue;
            if (f != null)
            {
                return Common.getDisplayValue(f, Colors);
            }

            return base.GetDisplayValue(value);
        }
    }

    public class SearchFilter_Gender : SearchFilter_MultiCheck_Base
    {
        public SearchFilter_Gender()
        {
            // The dictionary is local to the constructor, and this filter has no GetDisplayValue
            // override that uses it.
            var types = new Dictionary<Guid, string>
            {
                {GuidPool.guid("Female"), "Female"},
                {GuidPool.guid("Male"), "Male"},
            };
            Init("Gender", types);
        }
    }

    public class SearchFilter_Age : SearchFilter_MultiCheck_Base
    {
        public SearchFilter_Age()
        {
            // items is declared below, but as a static field it is initialised before any
            // constructor runs, so Init receives the filled dictionary.
            Init("Age", items);
        }

        public static Dictionary<Guid, string> items = new Dictionary<Guid, string>
        {
            {GuidPool.guid("Child"), "Child"},
            {GuidPool.guid("Teenager"), "Teenager"},
            {GuidPool.guid("Adult"), "Adult"},
            {GuidPool.guid("Middle-aged"), "Middle-aged"},
            {GuidPool.guid("Senior"), "Senior"},
        };

        /// <summary>
        /// Converts a SelectionFilterValue through items, and otherwise uses the base text.
        /// </summary>
        public override string GetDisplayValue(VideoOS.Platform.Search.FilterValues.FilterValueBase value)
        {
            var f = value as VideoOS.Platform.Search.FilterValues.SelectionFilterValue;
            if (f != null)
            {
                return Common.getDisplayValue(f, items);
            }

            return base.GetDisplayValue(value);
        }
    }

    public class SearchFilter_Hat : SearchFilter_MultiCheck_Base
    {
        public SearchFilter_Hat()
        {
            // All five wear filters pass the same WearType.items dictionary, so their options and
            // ids are identical.
            Init("Hat", SearchCommon.Metadata.WearType.items);
        }
    }

    public class SearchFilter_Glasses : SearchFilter_MultiCheck_Base
    {
        public SearchFilter_Glasses()
        {
            Init("Glasses", SearchCommon.Metadata.WearType.items);
        }
    }

    public class SearchFilter_Mask : SearchFilter_MultiCheck_Base
    {
        public SearchFilter_Mask()
        {
            Init("Face mask", SearchCommon.Metadata.WearType.items);
        }
    }

    public class SearchFilter_Helmet : SearchFilter_MultiCheck_Base
    {
        public SearchFilter_Helmet()
        {
            Init("Helmet", SearchCommon.Metadata.WearType.items);
        }
    }

    public class SearchFilter_Vest : SearchFilter_MultiCheck_Base
    {
        public SearchFilter_Vest()
        {
            Init("Vest", SearchCommon.Metadata.WearType.items);
        }
    }
}
