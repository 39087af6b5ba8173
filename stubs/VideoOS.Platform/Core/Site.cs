// Stand-in for the host's site: the recording servers, hardware, devices, roles, login and
// analytics events the host would hold, read from a JSON site file named by the example or a test.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform.StandIn
{
    public partial class SiteFile
    {
        public SiteLogin Login = new SiteLogin();
        public List<SiteRole> Roles = new List<SiteRole>();
        public List<SiteRecordingServer> RecordingServers = new List<SiteRecordingServer>();
        public List<SiteCameraGroup> CameraGroups = new List<SiteCameraGroup>();
        public List<SiteAnalyticsEvent> AnalyticsEvents = new List<SiteAnalyticsEvent>();
    }

    public partial class SiteLogin
    {
        public string UserName = "admin";
        /// <summary>Role ids the login is a member of.</summary>
        public List<string> Groups = new List<string>();
    }

    public partial class SiteRole
    {
        public Guid Id = Guid.NewGuid();
        public string Name;
        public string RoleType;
    }

    public partial class SiteRecordingServer
    {
        public Guid Id = Guid.NewGuid();
        public string Name = "Recording Server";
        public List<SiteHardware> Hardware = new List<SiteHardware>();
    }

    public partial class SiteHardware
    {
        public Guid Id = Guid.NewGuid();
        public string Name;
        /// <summary>http://127.0.0.1:PORT/ of the camera stand-in.</summary>
        public string Address;
        public string UserName;
        public string Password;
        public string Model;
        public string Mac;
        public string Firmware;
        public bool HttpsEnabled;
        public int HttpsPort;
        public List<SiteDevice> Cameras = new List<SiteDevice>();
        public List<SiteDevice> Microphones = new List<SiteDevice>();
        public List<SiteDevice> Inputs = new List<SiteDevice>();
        public List<SiteDevice> Outputs = new List<SiteDevice>();
        public List<SiteDevice> Metadata = new List<SiteDevice>();
        public List<SiteDeviceEvent> Events = new List<SiteDeviceEvent>();
    }

    public partial class SiteDevice
    {
        public Guid Id = Guid.NewGuid();
        public string Name;
        /// <summary>Ids of related devices (a camera's metadata device).</summary>
        public List<Guid> Related = new List<Guid>();
        /// <summary>Recorded packets of a metadata device.</summary>
        public List<SitePacket> Recording = new List<SitePacket>();
        public List<SiteDeviceEvent> Events = new List<SiteDeviceEvent>();
    }

    public partial class SitePacket
    {
        public DateTime Time;
        public string Xml;
    }

    public partial class SiteDeviceEvent
    {
        public Guid Id = Guid.NewGuid();
        public string Name;
        public string DisplayName;
        public bool Enabled;
        public bool EventUsed;
    }

    public partial class SiteCameraGroup
    {
        public Guid Id = Guid.NewGuid();
        public string Name;
        public List<Guid> Cameras = new List<Guid>();
        public List<SiteCameraGroup> Groups = new List<SiteCameraGroup>();
    }

    public partial class SiteAnalyticsEvent
    {
        public Guid Id = Guid.NewGuid();
        public string Name;
        public string Description;
    }
}
