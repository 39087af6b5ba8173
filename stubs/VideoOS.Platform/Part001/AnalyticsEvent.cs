// Stand-in for the host SDK's analytics event (VideoOS.Platform.Data.AnalyticsEvent with its header,
// source and snapshots) and the event server's NewEventCommand: a new-event command sent through
// EnvironmentManager.SendMessage is logged and kept in RaisedEvents, as the host would raise it.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform.Data
{
    public partial class BaseEvent
    {
        public EventHeader EventHeader { get; set; }
    }

    public partial class EventHeader
    {
        public Guid ID { get; set; }
        public DateTime Timestamp { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public string CustomTag { get; set; }
        public EventSource Source { get; set; }
    }

    public partial class EventSource
    {
        public FQID FQID { get; set; }
        public string Name { get; set; }
    }

    public partial class AnalyticsEvent : BaseEvent
    {
        public string Description { get; set; }
        public SnapshotList SnapshotList { get; set; }
    }

    public partial class SnapshotList : List<Snapshot> { }

    public partial class Snapshot
    {
        public byte[] Image { get; set; }
        public int SizeInBytes { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Sequence { get; set; }
    }
}

namespace VideoOS.Platform.Messaging
{
    public static partial class MessageId
    {
        public static partial class Server
        {
            public const string NewEventCommand = "Server.NewEventCommand";
        }
    }
}

namespace VideoOS.Platform
{
    public partial class EnvironmentManager
    {
        /// <summary>The host raises what a NewEventCommand carries.</summary>
        private EnvironmentManager()
        {
            RegisterReceiver((message, destination, sender) =>
            {
                var header = (message.Data as Data.BaseEvent)?.EventHeader;
                KeepEvent(message.Data, string.Format("{0} '{1}' on {2}: {3}", header?.Type, header?.Name, header?.Source?.Name, header?.Message));
                return null;
            }, new Messaging.MessageIdFilter(Messaging.MessageId.Server.NewEventCommand));
        }
    }
}
