using System.Reflection;

namespace ObjectBackground
{
    abstract class AssemblyInfo
    {
	    internal const string Major = "2";
        internal const string Minor = "0";
	    internal const string Build = "0";
	    internal const string Revision = "3";
        internal const string BuildDate = "2026-08-07 14:44:20";

        internal const string Version = Major + "." + Minor + "." + Build + "." + Revision;
        internal const string FileVersion = Version;
        internal const string AssemblyVersion = "1.0.0.0";

        internal const string CompanyName = "Torvonix";
        internal const string Copyright = "(c) Torvonix. All rights reserved";
        internal const string Trademark = "";
        
        internal const string ProductName = "Torvonix ObjectBackground Plugin for MIP";
        internal const string ProductNameShort = "ObjectBackground";
        internal const string Description = "ObjectBackground integration to XProtect";

        internal const string Configuration = "Release";

	    internal const string FullDescription = Description;
    }
}
