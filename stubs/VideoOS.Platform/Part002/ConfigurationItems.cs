// Stand-in for the host SDK's configuration items used by 002: a hardware's password and driver
// settings, its microphones, inputs and outputs, the device events of each device, camera groups,
// and the items of one kind, all read from (and device events written back to) the site file.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform
{
    public partial class Item
    {
        public virtual void SetChildren(List<Item> children) { Children = new List<Item>(children); }
    }

    public partial class Configuration
    {
        /// <summary>
        /// The site's items of a kind: for cameras the camera groups (folders holding their
        /// sub-groups and cameras) when the site has groups; otherwise every device of the kind.
        /// </summary>
        public List<Item> GetItemsByKind(Guid kind)
        {
            if (kind == Kind.Camera && Site.CameraGroups.Count > 0)
                return Site.CameraGroups.Select(GroupItem).ToList();
            var list = new List<Item>();
            foreach (var rs in Site.RecordingServers)
                foreach (var hw in rs.Hardware)
                    foreach (var d in SiteDevices.Of(hw, kind))
                        list.Add(SiteDevices.Item(rs.Id, d, kind));
            return list;
        }

        private Item GroupItem(SiteCameraGroup group)
        {
            var item = new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, group.Id, FolderType.UserDefined, Kind.Camera), group.Name);
            var children = group.Groups.Select(GroupItem).ToList();
            foreach (var id in group.Cameras)
                foreach (var rs in Site.RecordingServers)
                    foreach (var hw in rs.Hardware)
                        foreach (var cam in hw.Cameras.Where(c => c.Id == id))
                            children.Add(SiteDevices.Item(rs.Id, cam, Kind.Camera));
            item.SetChildren(children);
            item.HasChildren = children.Count > 0 ? HasChildren.Yes : HasChildren.No;
            return item;
        }
    }
}

namespace VideoOS.Platform.ConfigurationItems
{
    internal static class SiteDevices
    {
        public static List<SiteDevice> Of(SiteHardware hw, Guid kind)
        {
            if (kind == Kind.Camera) return hw.Cameras;
            if (kind == Kind.Microphone) return hw.Microphones;
            if (kind == Kind.InputEvent) return hw.Inputs;
            if (kind == Kind.Output) return hw.Outputs;
            if (kind == Kind.Metadata) return hw.Metadata;
            return new List<SiteDevice>();
        }

        public static Item Item(Guid serverId, SiteDevice device, Guid kind)
        {
            return new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, serverId, device.Id, FolderType.No, kind), device.Name);
        }
    }

    /// <summary>The answer of a task the host runs on the server, read by property name.</summary>
    public partial class ServerTask
    {
        private readonly Dictionary<string, string> _properties;
        internal ServerTask(Dictionary<string, string> properties) { _properties = properties; }
        public string GetProperty(string key) => _properties.TryGetValue(key, out var v) ? v : null;
    }

    public partial class Hardware
    {
        /// <summary>Reads the hardware's password from the server.</summary>
        public ServerTask ReadPasswordHardware() =>
            new ServerTask(new Dictionary<string, string> { ["Password"] = Data.Password ?? "" });

        public HardwareDriverSettingsFolder HardwareDriverSettingsFolder => new HardwareDriverSettingsFolder(Data);
        public MicrophoneFolder MicrophoneFolder => new MicrophoneFolder(Data);
        public InputEventFolder InputEventFolder => new InputEventFolder(Data);
        public OutputFolder OutputFolder => new OutputFolder(Data);
    }

    public partial class HardwareDriverSettingsFolder
    {
        private readonly SiteHardware _hardware;
        internal HardwareDriverSettingsFolder(SiteHardware hardware) { _hardware = hardware; }
        public List<HardwareDriverSettings> HardwareDriverSettings => new List<HardwareDriverSettings> { new HardwareDriverSettings(_hardware) };
    }

    public partial class HardwareDriverSettings
    {
        private readonly SiteHardware _hardware;
        internal HardwareDriverSettings(SiteHardware hardware) { _hardware = hardware; }

        /// <summary>The driver's general settings: MAC address and the HTTPS settings.</summary>
        public List<HardwareDriverSettingsChildItem> HardwareDriverSettingsChildItems => new List<HardwareDriverSettingsChildItem>
        {
            new HardwareDriverSettingsChildItem(new Dictionary<string, string>
            {
                ["MacAddress"] = _hardware.Mac ?? "",
                ["HttpSEnabled"] = _hardware.HttpsEnabled ? "Yes" : "No",
                ["HttpSPort"] = _hardware.HttpsPort.ToString(),
            }),
        };
    }

    public partial class HardwareDriverSettingsChildItem
    {
        private readonly Dictionary<string, string> _properties;
        internal HardwareDriverSettingsChildItem(Dictionary<string, string> properties) { _properties = properties; }
        /// <summary>
        /// In this stub the only keys are MacAddress, HttpSEnabled and HttpSPort, all taken from
        /// the site file, and any other key gives null. The host instead fills the general settings
        /// from the hardware's driver.
        /// </summary>
        public string GetProperty(string key) => _properties.TryGetValue(key, out var v) ? v : null;
    }

    public partial class Camera
    {
        public HardwareDeviceEventFolder HardwareDeviceEventFolder => new HardwareDeviceEventFolder(Data);
    }

    /// <summary>A microphone, input or output of a hardware.</summary>
    public abstract partial class SiteDeviceItem : IConfigurationItem
    {
        internal readonly SiteDevice Data;
        internal SiteDeviceItem(SiteDevice data) { Data = data; }
        public Guid Guid => Data.Id;
        public string Id => Data.Id.ToString();
        public string Name => Data.Name;
        public HardwareDeviceEventFolder HardwareDeviceEventFolder => new HardwareDeviceEventFolder(Data);
    }

    public partial class Microphone : SiteDeviceItem { internal Microphone(SiteDevice d) : base(d) { } }
    public partial class InputEvent : SiteDeviceItem { internal InputEvent(SiteDevice d) : base(d) { } }
    public partial class Output : SiteDeviceItem { internal Output(SiteDevice d) : base(d) { } }

    public partial class MicrophoneFolder
    {
        private readonly SiteHardware _hardware;
        internal MicrophoneFolder(SiteHardware hardware) { _hardware = hardware; }
        public List<Microphone> Microphones => _hardware.Microphones.Select(d => new Microphone(d)).ToList();
    }

    public partial class InputEventFolder
    {
        private readonly SiteHardware _hardware;
        internal InputEventFolder(SiteHardware hardware) { _hardware = hardware; }
        public List<InputEvent> InputEvents => _hardware.Inputs.Select(d => new InputEvent(d)).ToList();
    }

    public partial class OutputFolder
    {
        private readonly SiteHardware _hardware;
        internal OutputFolder(SiteHardware hardware) { _hardware = hardware; }
        public List<Output> Outputs => _hardware.Outputs.Select(d => new Output(d)).ToList();
    }

    public partial class HardwareDeviceEventFolder
    {
        private readonly SiteDevice _device;
        internal HardwareDeviceEventFolder(SiteDevice device) { _device = device; }
        /// <summary>One entry holding the device's events.</summary>
        public List<HardwareDeviceEvent> HardwareDeviceEvents => new List<HardwareDeviceEvent> { new HardwareDeviceEvent(_device) };
    }

    /// <summary>The device's events; changes to the child items reach the site on Save.</summary>
    public partial class HardwareDeviceEvent
    {
        private readonly SiteDevice _device;
        internal HardwareDeviceEvent(SiteDevice device)
        {
            _device = device;
            lock (device)
                HardwareDeviceEventChildItems = device.Events.Select(e => new HardwareDeviceEventChildItem(e)).ToList();
        }

        public List<HardwareDeviceEventChildItem> HardwareDeviceEventChildItems { get; }

        public void Save()
        {
            lock (_device)
                foreach (var ci in HardwareDeviceEventChildItems)
                {
                    ci.Data.Enabled = ci.Enabled;
                    ci.Data.EventUsed = ci.EventUsed;
                }
            EnvironmentManager.Instance.Log("Host", false, "HardwareDeviceEvent.Save", _device.Name);
            EnvironmentManager.Instance.ConfigurationChanged();
        }
    }

    public partial class HardwareDeviceEventChildItem
    {
        internal readonly SiteDeviceEvent Data;
        internal HardwareDeviceEventChildItem(SiteDeviceEvent data)
        {
            Data = data;
            Enabled = data.Enabled;
            EventUsed = data.EventUsed;
        }
        public string Name => Data.Name;
        public string DisplayName => Data.DisplayName ?? Data.Name;
        public bool Enabled { get; set; }
        public bool EventUsed { get; set; }
    }

    /// <summary>The site's top camera groups.</summary>
    public partial class CameraGroupFolder
    {
        private readonly List<SiteCameraGroup> _groups;
        public CameraGroupFolder() { _groups = SiteLookup.Site.CameraGroups; }
        internal CameraGroupFolder(List<SiteCameraGroup> groups) { _groups = groups; }
        public List<CameraGroup> CameraGroups => _groups.Select(g => new CameraGroup(g)).ToList();
    }

    public partial class CameraGroup : IConfigurationItem
    {
        internal readonly SiteCameraGroup Data;
        internal CameraGroup(SiteCameraGroup data) { Data = data; }
        public Guid Guid => Data.Id;
        public string Name => Data.Name;
        public CameraGroupFolder CameraGroupFolder => new CameraGroupFolder(Data.Groups);

        /// <summary>
        /// The group's cameras. CameraFolder lists one hardware's cameras, so the group's cameras
        /// are handed to it as the cameras of a hardware named after the group.
        /// </summary>
        public CameraFolder CameraFolder => new CameraFolder(new SiteHardware
        {
            Id = Data.Id,
            Name = Data.Name,
            Cameras = SiteLookup.AllHardware().SelectMany(kv => kv.Value.Cameras).Where(c => Data.Cameras.Contains(c.Id)).ToList(),
        });
    }
}

namespace VideoOS.Platform.ConfigurationItems
{
    public partial class AnalyticsEvent
    {
        /// <summary>The stand-in's properties write to the site at once; Save reports it and tells the plug-ins.</summary>
        public void Save()
        {
            EnvironmentManager.Instance.Log("Host", false, "AnalyticsEvent.Save", Name);
            EnvironmentManager.Instance.ConfigurationChanged();
        }
    }

    public partial class AnalyticsEventFolder
    {
        public RemoveAnalyticsEventServerTask RemoveAnalyticsEvent() => new RemoveAnalyticsEventServerTask();
    }

    /// <summary>Removes the analytics event chosen in ItemSelection (one of ItemSelectionValues, name to path).</summary>
    public partial class RemoveAnalyticsEventServerTask
    {
        internal RemoveAnalyticsEventServerTask()
        {
            lock (SiteLookup.Site)
                foreach (var e in SiteLookup.Site.AnalyticsEvents)
                    ItemSelectionValues[e.Name] = "AnalyticsEvent[" + e.Id + "]";
        }

        public Dictionary<string, string> ItemSelectionValues { get; } = new Dictionary<string, string>();
        public string ItemSelection { get; set; }

        public void Execute()
        {
            lock (SiteLookup.Site)
                SiteLookup.Site.AnalyticsEvents.RemoveAll(e => "AnalyticsEvent[" + e.Id + "]" == ItemSelection);
            EnvironmentManager.Instance.Log("Host", false, "RemoveAnalyticsEvent", ItemSelection);
            EnvironmentManager.Instance.ConfigurationChanged();
        }
    }
}
