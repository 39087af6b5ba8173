/// <summary>
/// Holds four fixed integers, a short label and a date-time string as get-only static properties.
/// </summary>
public class VersionInfo
{
    public static string r_reversion { get;} = "r1";
	
	public static int r_major { get;} = 2;
	public static int r_minor { get;} = 0;
	public static int r_oem { get;} = 0;
	public static int r_build { get;} = 3;
	public static string r_buildtime { get; } = "2026-08-07 14:44:20";
}
