// Stand-in for the host SDK's message bus: one in-process bus. TransmitMessage reaches every filter
// registered for the message's communication id and stamps ExternalMessageSourceEndPoint with the
// sending environment (ServerId.ServerType = the EnvironmentType name).
using System;
using System.Collections.Generic;
using System.Threading;

namespace VideoOS.Platform.Messaging
{
    public delegate object MessageReceiver(Message message, FQID destination, FQID sender);

    public partial class Message
    {
        public Message(string messageId) { MessageId = messageId; }
        public Message(string messageId, object data) { MessageId = messageId; Data = data; }
        public string MessageId { get; set; }
        public object Data { get; set; }
        public string Reason { get; set; }
        public FQID RelatedFQID { get; set; }
        public FQID ExternalMessageSourceEndPoint { get; set; }
    }

    public partial class MessageIdFilter
    {
        public MessageIdFilter(string messageId) { MessageId = messageId; }
        public string MessageId { get; }
    }

    public partial class CommunicationIdFilter
    {
        public CommunicationIdFilter(string messageId) { MessageId = messageId; }
        public string MessageId { get; }
    }

    public static partial class MessageId
    {
        public static partial class System
        {
            public const string SystemConfigurationChangedIndication = "System.SystemConfigurationChangedIndication";
            public const string ModeChangedIndication = "System.ModeChangedIndication";
        }
        public static partial class SmartClient
        {
            public const string ThemeChangedIndication = "SmartClient.ThemeChangedIndication";
        }
    }

    public static partial class MessageCommunicationManager
    {
        private static readonly HashSet<Guid> Started = new HashSet<Guid>();

        public static void Start(ServerId serverId) { lock (Started) Started.Add(serverId.Id); }

        public static void Stop(ServerId serverId) { lock (Started) Started.Remove(serverId.Id); }

        /// <summary>Each caller gets its own end point, stamped with the environment this process plays now.</summary>
        public static MessageCommunication Get(ServerId serverId)
        {
            lock (Started)
                if (!Started.Contains(serverId.Id))
                    throw new InvalidOperationException("MessageCommunicationManager not started");
            return new MessageCommunication(EnvironmentManager.Instance.EnvironmentType);
        }
    }

    public partial class MessageCommunication : IDisposable
    {
        private class Filter { public MessageReceiver Receiver; public string Id; public MessageCommunication Owner; }
        private static readonly List<Filter> Filters = new List<Filter>();
        private readonly FQID _endPoint;

        internal MessageCommunication(EnvironmentType environment)
        {
            var sid = new ServerId(environment.ToString(), "localhost", 0, Guid.NewGuid());
            _endPoint = new FQID(sid, Guid.Empty, sid.Id, FolderType.No, Kind.Server);
        }

        public object RegisterCommunicationFilter(MessageReceiver receiver, CommunicationIdFilter filter)
        {
            var f = new Filter { Receiver = receiver, Id = filter.MessageId, Owner = this };
            lock (Filters) Filters.Add(f);
            return f;
        }

        public void UnRegisterCommunicationFilter(object obj)
        {
            lock (Filters) Filters.Remove((Filter)obj);
        }

        /// <summary>Delivered on the thread pool, as the host's bus delivers from its own threads.</summary>
        public void TransmitMessage(Message message, FQID destinationEndpoint, FQID destinationObject, FQID sender)
        {
            message.ExternalMessageSourceEndPoint = _endPoint;
            List<Filter> targets;
            // The destinationEndpoint argument is ignored in this stub: every filter registered
            // for the message id gets the message. On the host's bus, a non-null end point limits
            // delivery to that end point.
            lock (Filters) targets = Filters.FindAll(f => f.Id == message.MessageId);
            foreach (var f in targets)
                ThreadPool.QueueUserWorkItem(_ => f.Receiver(message, destinationObject, sender));
        }

        public void Dispose()
        {
            lock (Filters) Filters.RemoveAll(f => f.Owner == this);
        }
    }
}
