/*
 * Holds the fixed label strings for plate lists, wear state, vehicle kind and vehicle direction,
 * each with a lookup table keyed by the Guid that GuidPool.guid returns for that label. WearType
 * also has rules for taking a new value or merging one into an existing value.
 */
using System;
using System.Collections.Generic;
using ObjectSearch.SearchUserControl;

namespace ObjectSearch.SearchCommon.Metadata
{
  public class PlateType
  {
    /// <summary>
    /// A null None stands for no value, and it has no entry in the table below.
    /// </summary>
    public static readonly string None = null;
    public static readonly string White = "White List";
    public static readonly string Black = "Black List";
    public static readonly string Visitor = "Visitor";

    /// <summary>
    /// The dictionary initializer calls Add for each pair, so if GuidPool.guid gave two labels the
    /// same Guid, building the type would throw.
    /// </summary>
    public static Dictionary<Guid, string> items = new Dictionary<Guid, string> { { GuidPool.guid(Black), Black },
      {GuidPool.guid(White),White},
      {GuidPool.guid(Visitor),Visitor}
    };
  }

  public class WearType
  {
    public static readonly string None = null;
    public static readonly string Present = "Present";
    public static readonly string Absent = "Absent";
    public static Dictionary<Guid, string> items = new Dictionary<Guid, string> { 
      { GuidPool.guid(Present), Present },
      { GuidPool.guid(Absent),Absent}
    };

    /// <summary>
    /// Returns false and leaves origin unchanged for null, empty or "-". For any other value, it
    /// stores the value and returns true.
    /// </summary>
    public static bool Set(ref string origin, string value)
    {
      if (value == null || value == string.Empty || value == "-")
      {
        return false;
      }

      origin = value;
      return true;
    }

    /// <summary>
    /// Present wins once it is set. If origin is Absent and the value is Present, origin becomes
    /// Present; a later Absent then leaves it Present. Null, empty and "-" never change origin.
    /// </summary>
    public static void Merge(ref string origin, string value)
    {
      if (value == null || value == string.Empty || value == "-")
      {
        return;
      }

      if (origin == Present)
      {
        return;
      }

      origin = value;
    }
  }

  public class VehicleType
  {
    public static readonly string None = null;
    public static readonly string Bicycle = "Bicycle";
    public static readonly string Motorcycle = "Motorcycle";
    public static readonly string Scooter = "Scooter";
    public static readonly string Ambulance = "Ambulance";
    public static readonly string FireEngine = "Fire engine";
    public static readonly string Suv = "SUV";
    public static readonly string Van = "Van";
    public static readonly string Bus = "Bus";
    public static readonly string Truck = "Truck";
    public static readonly string Car = "Car";

    public static Dictionary<Guid, string> items = new Dictionary<Guid, string> { { GuidPool.guid(Ambulance), Ambulance },
      {GuidPool.guid(Bicycle),Bicycle},
      {GuidPool.guid(Bus),Bus},
      {GuidPool.guid(Car), Car },
      {GuidPool.guid(FireEngine),FireEngine},
      {GuidPool.guid(Motorcycle),Motorcycle},
      {GuidPool.guid(Scooter),Scooter},
      {GuidPool.guid(Suv),Suv},
      {GuidPool.guid(Truck),Truck},
      {GuidPool.guid(Van),Van}
    };
  }

  public class VehicleDirection
  {
    public static readonly string None = null;
    public static readonly string Approach = "Approach";
    public static readonly string Away = "Away";

    public static Dictionary<Guid, string> items = new Dictionary<Guid, string> { { GuidPool.guid(Approach), Approach }, { GuidPool.guid(Away), Away } };
  }
}
