// Stand-in for the host SDK's EnvironmentManager: logs to the console, knows which environment this
// process plays, and delivers SendMessage/PostMessage to RegisterReceiver filters in process. Raised
// events are logged and kept in RaisedEvents, where a test can read them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public enum EnvironmentType { SmartClient, Administration, Service, Standalone }

    public partial class EnvironmentManager
    {
        private static readonly ServerId MasterServerId = new ServerId("XPCO", "localhost", 80, new Guid("5e1f0b7a-0000-4000-8000-000000000001"));
        public static EnvironmentManager Instance { get; } = new EnvironmentManager();
        private readonly List<KeyValuePair<MessageReceiver, MessageIdFilter>> _receivers = new List<KeyValuePair<MessageReceiver, MessageIdFilter>>();
        private Task _posted = Task.FromResult(0);

        /// <summary>The environment this process plays; set by the host (example or test).</summary>
        public EnvironmentType EnvironmentType { get; set; } = EnvironmentType.Service;

        public SiteItem MasterSite { get; } = new SiteItem(new FQID(MasterServerId, Guid.Empty, MasterServerId.Id, FolderType.No, Kind.Server), "Site");
        public SiteItem CurrentSite => MasterSite;

        /// <summary>Events raised through the SDK, oldest first.</summary>
        public List<object> RaisedEvents { get; } = new List<object>();
        /// <summary>Every message sent or posted through this manager, oldest first.</summary>
        public List<Message> SentMessages { get; } = new List<Message>();

        public void Log(string source, bool isError, string where, string message, params object[] args)
        {
            Console.WriteLine("{0:HH:mm:ss.fff} {1} [{2}] {3}: {4}", DateTime.Now, isError ? "ERROR" : "info ", source, where, message);
        }

        public object RegisterReceiver(MessageReceiver receiver, MessageIdFilter filter)
        {
            var entry = new KeyValuePair<MessageReceiver, MessageIdFilter>(receiver, filter);
            lock (_receivers) _receivers.Add(entry);
            return entry;
        }

        public void UnRegisterReceiver(object obj)
        {
            lock (_receivers) _receivers.Remove((KeyValuePair<MessageReceiver, MessageIdFilter>)obj);
        }

        public Collection SendMessage(Message message) => SendMessage(message, null, null);

        public Collection SendMessage(Message message, FQID destination) => SendMessage(message, destination, null);

        public Collection SendMessage(Message message, FQID destination, FQID sender)
        {
            var results = new Collection();
            lock (SentMessages) SentMessages.Add(message);
            List<KeyValuePair<MessageReceiver, MessageIdFilter>> receivers;
            lock (_receivers) receivers = new List<KeyValuePair<MessageReceiver, MessageIdFilter>>(_receivers);
            foreach (var r in receivers)
                if (r.Value.MessageId == message.MessageId)
                    results.Add(r.Key(message, destination, sender));
            return results;
        }

        public void PostMessage(Message message) => PostMessage(message, null, null);

        public void PostMessage(Message message, FQID destination) => PostMessage(message, destination, null);

        /// <summary>Delivered later from the host's side, one posted message after another in the order posted; a receiver's exception is logged.</summary>
        public void PostMessage(Message message, FQID destination, FQID sender)
        {
            lock (_receivers)
                _posted = _posted.ContinueWith(_ =>
                {
                    try { SendMessage(message, destination, sender); }
                    catch (Exception e) { Log("Host", true, "PostMessage", message.MessageId + ": " + e); }
                }, TaskScheduler.Default);
        }

        /// <summary>
        /// After a change of its configuration the host tells every receiver in the process with
        /// SystemConfigurationChangedIndication, from its own thread once the change is made.
        /// </summary>
        internal void ConfigurationChanged() => PostMessage(new Message(MessageId.System.SystemConfigurationChangedIndication));

        internal void KeepEvent(object evt, string text)
        {
            lock (RaisedEvents) RaisedEvents.Add(evt);
            Log("Host", false, "RaiseEvent", text);
        }

        public class Collection : List<object> { }
    }

    /// <summary>The site item the environment hands out as MasterSite/CurrentSite.</summary>
    public partial class SiteItem : Item
    {
        public SiteItem(FQID fqid, string name) : base(fqid, name) { }
        public ServerId ServerId => FQID.ServerId;
    }
}
