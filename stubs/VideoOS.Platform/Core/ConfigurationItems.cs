// Stand-in for the host SDK's ConfigurationItems: the site's recording servers, hardware, cameras,
// roles and analytics events, read from the site file (Configuration.Instance.Site).
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.ConfigurationItems
{
    public partial interface IConfigurationItem
    {
        Guid Guid { get; }
    }

    internal static class SiteLookup
    {
        public static SiteFile Site => Configuration.Instance.Site;

        public static IEnumerable<KeyValuePair<SiteRecordingServer, SiteHardware>> AllHardware()
        {
            foreach (var rs in Site.RecordingServers)
                foreach (var hw in rs.Hardware)
                    yield return new KeyValuePair<SiteRecordingServer, SiteHardware>(rs, hw);
        }

        /// <summary>Item paths are written as Kind[guid], e.g. "Hardware[...]".</summary>
        public static Guid PathId(string path)
        {
            int a = path.IndexOf('['), b = path.IndexOf(']');
            return Guid.Parse(path.Substring(a + 1, b - a - 1));
        }
    }

    public partial class RecordingServerFolder
    {
        public List<RecordingServer> RecordingServers =>
            SiteLookup.Site.RecordingServers.Select(r => new RecordingServer(r)).ToList();
    }

    public partial class RecordingServer : IConfigurationItem
    {
        internal readonly SiteRecordingServer Data;
        internal RecordingServer(SiteRecordingServer data) { Data = data; }
        public Guid Guid => Data.Id;
        public string Id => Data.Id.ToString();
        public string Name => Data.Name;
        public string Path => "RecordingServer[" + Data.Id + "]";
        public HardwareFolder HardwareFolder => new HardwareFolder(Data);
    }

    public partial class HardwareFolder
    {
        private readonly SiteRecordingServer _server;
        internal HardwareFolder(SiteRecordingServer server) { _server = server; }
        public List<Hardware> Hardwares => _server.Hardware.Select(h => new Hardware(h)).ToList();
    }

    public partial class Hardware : IConfigurationItem
    {
        internal readonly SiteHardware Data;
        internal Hardware(SiteHardware data) { Data = data; }

        /// <summary>Looks the hardware up by its path, "Hardware[guid]"; throws when the site has none.</summary>
        public Hardware(ServerId serverId, string path)
        {
            var id = SiteLookup.PathId(path);
            // In this stub the hardware is looked up in the site file that Configuration.LoadSite
            // read, across every recording server, rather than read from the management server as
            // in the host SDK; a path whose bracketed text is not a GUID makes Guid.Parse throw
            // before the lookup.
            Data = SiteLookup.AllHardware().Select(kv => kv.Value).FirstOrDefault(h => h.Id == id)
                ?? throw new ArgumentException("No hardware at " + path);
        }

        public Guid Guid => Data.Id;
        public string Id => Data.Id.ToString();
        public string Name => Data.Name;
        public string Path => "Hardware[" + Data.Id + "]";
        public string Address => Data.Address;
        public string UserName => Data.UserName;
        public string Model => Data.Model ?? "";
        public CameraFolder CameraFolder => new CameraFolder(Data);
    }

    public partial class CameraFolder
    {
        private readonly SiteHardware _hardware;
        internal CameraFolder(SiteHardware hardware) { _hardware = hardware; }
        public List<Camera> Cameras => _hardware.Cameras.Select(c => new Camera(_hardware, c)).ToList();
    }

    public partial class Camera : IConfigurationItem
    {
        internal readonly SiteDevice Data;
        internal readonly SiteHardware HardwareData;
        internal Camera(SiteHardware hardware, SiteDevice data) { HardwareData = hardware; Data = data; }

        /// <summary>Looks the camera up by its object id; throws when the site has none.</summary>
        public Camera(FQID fqid)
        {
            foreach (var kv in SiteLookup.AllHardware())
                foreach (var c in kv.Value.Cameras)
                    if (c.Id == fqid.ObjectId) { HardwareData = kv.Value; Data = c; }
            if (Data == null) throw new ArgumentException("No camera " + fqid.ObjectId);
        }

        public Guid Guid => Data.Id;
        public string Id => Data.Id.ToString();
        public string Name => Data.Name;
        public string Path => "Camera[" + Data.Id + "]";
        public string ParentItemPath => "Hardware[" + HardwareData.Id + "]";
    }

    public partial class RoleFolder
    {
        public List<Role> Roles => SiteLookup.Site.Roles.Select(r => new Role(r)).ToList();
    }

    public partial class Role : IConfigurationItem
    {
        internal readonly SiteRole Data;
        internal Role(SiteRole data) { Data = data; }
        Guid IConfigurationItem.Guid => Data.Id;
        public string Id => Data.Id.ToString();
        public string Name => Data.Name;
        public string RoleType => Data.RoleType;
    }

    public partial class AnalyticsEventFolder
    {
        public List<AnalyticsEvent> AnalyticsEvents
        {
            get { lock (SiteLookup.Site) return SiteLookup.Site.AnalyticsEvents.Select(e => new AnalyticsEvent(e)).ToList(); }
        }

        public void AddAnalyticsEvent(string name, string description)
        {
            // In this stub the event is only added to the in-memory site, not to the file or a
            // server as in the host SDK, and the configuration-changed message is posted after it.
            lock (SiteLookup.Site)
                SiteLookup.Site.AnalyticsEvents.Add(new SiteAnalyticsEvent { Name = name, Description = description });
            EnvironmentManager.Instance.ConfigurationChanged();
        }
    }

    public partial class AnalyticsEvent : IConfigurationItem
    {
        internal readonly SiteAnalyticsEvent Data;
        internal AnalyticsEvent(SiteAnalyticsEvent data) { Data = data; }
        public Guid Guid => Data.Id;
        public string Id => Data.Id.ToString();
        public string Name { get => Data.Name; set => Data.Name = value; }
        public string Description { get => Data.Description; set => Data.Description = value; }
        public string Path => "AnalyticsEvent[" + Data.Id + "]";
    }
}

namespace VideoOS.Platform.Login
{
    public partial class LoginSettings
    {
        public string UserName { get; internal set; }
        public List<string> GroupMemberShip { get; internal set; } = new List<string>();
    }

    public static partial class LoginSettingsCache
    {
        public static LoginSettings GetLoginSettings(Item site)
        {
            var login = Configuration.Instance.Site.Login;
            return new LoginSettings { UserName = login.UserName, GroupMemberShip = new List<string>(login.Groups) };
        }
    }
}
