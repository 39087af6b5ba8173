using System;
using System.Collections.Generic;
using CameraLPR.SearchUserControl;
using ObjectSearch.SearchCommon;
using ObjectSearch.SearchUserControl;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterConfigurations;
using VideoOS.Platform.Search.FilterValues;

namespace ObjectSearch.Vehicle.SearchAgent
{
    /// <summary>
    /// Free-text filter; the text is matched as a subsequence through ObjectData.ContainSubsequence,
    /// so "AB1" finds "AB-1234".
    /// </summary>
    public class SearchFilter_Text_Base : SearchFilter
    {
        protected void Init(string name)
        {
            Name = name;
        }

        public override FilterConfigurationBase GetFilterConfiguration()
        {
            // An unrestricted free-text entry.
            return new StringFilterConfiguration();
        }

        public override FilterValueBase CreateValue()
        {
            return new StringFilterValue();
        }

        public override string GetDisplayValue(FilterValueBase value)
        {
            var f = value as StringFilterValue;
            if (f != null)
            {
                // The display value is the text as typed.
                return f.Text;
            }

            return base.GetDisplayValue(value);
        }
    }

    /// <summary>
    /// The text filters below only set a name; matching happens in
    /// VehicleSearchDefinition.SearchFilter against the field for that filter.
    /// </summary>
    public class SearchFilter_DetectionRegion : SearchFilter_Text_Base
    {
        public SearchFilter_DetectionRegion()
        {
            Init("Detection region");
        }
    }

    public class SearchFilter_LicensePlate : SearchFilter_Text_Base
    {
        public SearchFilter_LicensePlate()
        {
            Init("License plate");
        }
    }

    public class SearchFilter_AdrPlate : SearchFilter_Text_Base
    {
        public SearchFilter_AdrPlate()
        {
            Init("ADR plate");
        }
    }

    public class SearchFilter_VehicleBrand : SearchFilter_Text_Base
    {
        public SearchFilter_VehicleBrand()
        {
            Init("Vehicle brand");
        }
    }

    public class SearchFilter_Direction : SearchFilter_MultiCheck_Base
    {
        public SearchFilter_Direction()
        {
            // The check list ids are the values compared with vehicle.direction.
            Init("Direction", SearchCommon.Metadata.VehicleDirection.items);
        }
    }

    public class SearchFilter_PlateType : SearchFilter_MultiCheck_Base
    {
        public SearchFilter_PlateType()
        {
            Init("Plate type", SearchCommon.Metadata.PlateType.items);
        }
    }

    public class SearchFilter_VehicleType : SearchFilter_MultiCheck_Base
    {
        public SearchFilter_VehicleType()
        {
            Init("Vehicle type", SearchCommon.Metadata.VehicleType.items);
        }
    }

    public class SearchFilter_VehicleColor : SearchFilter_MultiCheck_Base
    {
        public SearchFilter_VehicleColor()
        {
            // Vehicle color, plate color and upper clothing color share one dictionary, so
            // changing that list changes all three filters.
            Init("Vehicle color", Human.SearchAgent.SearchFilter_ClothingColorUpper.Colors);
        }
    }

    public class SearchFilter_PlateColor : SearchFilter_MultiCheck_Base
    {
        public SearchFilter_PlateColor()
        {
            Init("Plate color", Human.SearchAgent.SearchFilter_ClothingColorUpper.Colors);
        }
    }

    /// <summary>
    /// Speed filter: a condition (">=" or "&lt;=") and a speed in kph, edited by the range control of
    /// VehicleSearchUserControl and matched through ObjectData.ContainSpeed.
    /// </summary>
    public class SearchFilter_Speed : SearchFilter
    {
        public SearchFilter_Speed()
        {
            // The unit is part of the name; the value is matched in kph.
            Name = "Speed(kph)";
        }

        public override FilterConfigurationBase GetFilterConfiguration()
        {
            // The configuration and the value type belong together: VehicleSearchDefinition casts
            // the value to CameraLPRFilterValueRange, and any other type drops the speed
            // criterion.
            return new CameraLPRFilterConfigurationRangeControl();
        }

        public override FilterValueBase CreateValue()
        {
            return new CameraLPRFilterValueRange();
        }

        public override string GetDisplayValue(FilterValueBase value)
        {
            var f = value as CameraLPRFilterValueRange;
            if (f != null)
            {
                // Shows, for example, ">= 60".
                return f.Condition + " " + f.Speed;
            }

            return base.GetDisplayValue(value);
        }
    }
}
