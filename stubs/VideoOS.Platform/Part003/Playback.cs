// Stands in for the host SDK's playback data sources (VideoOS.Platform.Data): MetadataPlaybackSource
// reads the recorded packets of a metadata device from the site file (SiteDevice.Recording: time and
// ONVIF metadata XML) and keeps how far back it read each device; JPEGVideoSource serves recorded
// video frames, of which the site file holds none, so it finds no frame. Configuration.GetItem gives
// the host's Item of a site device, with a camera's related metadata devices.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform
{
    public partial class Configuration
    {
        /// <summary>The Item of a site camera or metadata device; null when the site has none of that kind.</summary>
        public Item GetItem(Guid id, Guid kind)
        {
            foreach (var kv in SiteLookup.AllHardware())
            {
                var devices = kind == Kind.Camera ? kv.Value.Cameras : kind == Kind.Metadata ? kv.Value.Metadata : null;
                var device = devices?.FirstOrDefault(d => d.Id == id);
                if (device == null)
                    continue;
                var item = new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, kv.Value.Id, id, FolderType.No, kind), device.Name);
                foreach (var relatedId in device.Related)
                {
                    var related = GetItem(relatedId, Kind.Metadata) ?? GetItem(relatedId, Kind.Camera);
                    if (related != null)
                        item.Related.Add(related);
                }
                item.HasRelated = item.Related.Count > 0 ? HasRelated.Yes : HasRelated.No;
                return item;
            }
            return null;
        }
    }
}

namespace VideoOS.Platform.Data
{
    public class MetadataContent
    {
        private readonly string _xml;

        public MetadataContent(string xml)
        {
            _xml = xml;
        }

        public string GetMetadataString() => _xml;
    }

    public class MetadataPlaybackData
    {
        public DateTime DateTime { get; set; }
        public MetadataContent Content { get; set; }
    }

    /// <summary>Walks a metadata device's recording; GoToWithResult places the cursor, GetPrevious steps back.</summary>
    public class MetadataPlaybackSource
    {
        /// <summary>Per metadata device, the time of the packet GetPrevious handed out last, where a test can read it.</summary>
        public static readonly ConcurrentDictionary<Guid, DateTime> LastRead = new ConcurrentDictionary<Guid, DateTime>();

        private readonly Item _item;
        private List<SitePacket> _packets;
        private int _cursor;

        public MetadataPlaybackSource(Item item)
        {
            _item = item;
        }

        public void Init()
        {
            var device = SiteLookup.AllHardware().SelectMany(kv => kv.Value.Metadata).FirstOrDefault(d => d.Id == _item.FQID.ObjectId)
                ?? throw new ArgumentException("No metadata device " + _item.FQID.ObjectId);
            _packets = device.Recording.OrderBy(p => p.Time).ToList();
            _cursor = 0;
        }

        /// <summary>"Reverse": the cursor goes to the last packet at or before time; false when there is none.</summary>
        public bool GoToWithResult(DateTime time, string mode)
        {
            if (mode != "Reverse")
                throw new ArgumentException("Unsupported mode " + mode);
            _cursor = _packets.FindLastIndex(p => p.Time <= time) + 1;
            return _cursor > 0;
        }

        /// <summary>The packet before the cursor, moving the cursor back; null at the recording's start.</summary>
        public MetadataPlaybackData GetPrevious()
        {
            if (_cursor <= 0)
                return null;
            var packet = _packets[--_cursor];
            LastRead[_item.FQID.ObjectId] = packet.Time;
            return new MetadataPlaybackData { DateTime = packet.Time, Content = new MetadataContent(packet.Xml) };
        }

        public void Close()
        {
            _packets = null;
        }
    }

    public class JPEGData
    {
        public byte[] Bytes { get; set; }
        public DateTime DateTime { get; set; }

        public System.Windows.Media.Imaging.BitmapSource ConvertToBitmapSource()
        {
            using (var ms = new MemoryStream(Bytes))
                return System.Windows.Media.Imaging.BitmapFrame.Create(ms, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
        }
    }

    /// <summary>Recorded video frames of a camera as JPEG; the site file records no video, so no frame is found.</summary>
    public class JPEGVideoSource
    {
        private readonly Item _item;

        public JPEGVideoSource(Item item)
        {
            _item = item;
        }

        public int Width { get; set; }
        public int Height { get; set; }

        public void SetKeepAspectRatio(bool keepAspectRatio, bool fillWithBlack) { }
        public void Init(int width, int height) { Width = width; Height = height; }
        public void SetWidthHeight() { }
        public void SetCropRectangle(double x, double y, double width, double height) { }
        public object GetNearest(DateTime time) => null;
        public object GetNext() => null;
        public void Close() { }
    }
}
