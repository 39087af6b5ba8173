// Stands in for the smart client's side of the host SDK that 003 calls: ClientControl (UI thread)
// and the smart client's message bar (SmartClientMessageData, sent as "SmartClient.SmartClientMessageCommand").
// The short EnvironmentManager.Log(bool, string, string) is in Part004/EnvironmentLog.cs.
using System;

namespace VideoOS.Platform.Client
{
    public partial class ClientControl
    {
        public static ClientControl Instance { get; } = new ClientControl();

        /// <summary>Runs the action on the WPF UI thread, or at once where no WPF application runs.</summary>
        public void CallOnUiThread(Action action)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null)
                dispatcher.Invoke(action);
            else
                action();
        }
    }
}

namespace VideoOS.Platform.Messaging
{
    public enum SmartClientMessageDataType
    {
        Info,
        Warning,
        Error,
    }

    /// <summary>A message the smart client shows in its message bar.</summary>
    public class SmartClientMessageData
    {
        public Guid MessageId { get; set; }
        public string Message { get; set; }
        public SmartClientMessageDataType MessageType { get; set; }
        public bool IsClosable { get; set; }
    }
}
