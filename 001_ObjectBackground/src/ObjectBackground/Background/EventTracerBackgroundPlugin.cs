using System;
using System.Collections.Generic;
using RalvaRio;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Messaging;
using ObjectBackground.Background.Agent;

namespace ObjectBackground.Background
{
    /// <summary>
    /// Background plugin of the event server: starts the server side of the message bus with its
    /// service handlers, the master key, the configuration and the LPR listener.
    /// </summary>
    public class EventTracerBackgroundPlugin : BackgroundPlugin
    {
        private MessageCommunication _messageCommunication;
        private object _msgConfig;

        public override Guid Id => ObjectBackgroundPluginDef.backgroundId;
        public override string Name => "Event Server BackgroundPlugin";
        /// <summary>
        /// Only the event server's service environment loads this plugin.
        /// </summary>
        public override List<EnvironmentType> TargetEnvironments => new List<EnvironmentType> { EnvironmentType.Service };

        public override void Init()
        {
            EnvironmentManager.Instance.Log(nameof(EventTracerBackgroundPlugin), false, nameof(Init), "");

            // The key is ready before any request or camera password needs it.
            KeyExchangeHandler.Instance.EnsureLocalMasterKey();
            // The provider is registered only after EnsureLocalMasterKey, so GetMasterKey is never
            // handed out before a local key exists.
            Common.RegisterMasterKeyProvider(KeyExchangeHandler.Instance.GetMasterKey);

            // Start must come before Get for the same server id; Get returns the communication
            // that Close disposes.
            MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
            _messageCommunication = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);

            ServerTransport.Init();
            // The message handler runs on the communication before the service handlers are
            // registered on it.
            EventServerAgent.Instance.StartMessageHandler(_messageCommunication);
            EventServerAgent.Instance.RegisterHandlers(ActionProxyHandler.Instance, KeyExchangeHandler.Instance,
                GetAddressesHandler.Instance, SetLprHandler.Instance);

            // The configuration is loaded and checked before the change receiver is registered and
            // before the LPR listener starts, so the listener starts with a checked configuration.
            ConfigAssistant.Instance.LoadConfig(nameof(Init));
            ConfigAssistant.Instance.CheckConfig();

            // The registration object is kept so Close can remove exactly this receiver.
            _msgConfig = EnvironmentManager.Instance.RegisterReceiver(
                ConfigChange,
                new MessageIdFilter(VideoOS.Platform.Messaging.MessageId.System.SystemConfigurationChangedIndication));

            CameraLPR.Instance.Start();
        }

        public override void Close()
        {
            EnvironmentManager.Instance.Log(nameof(EventTracerBackgroundPlugin), false, nameof(Close), "");

            // Close runs in roughly the reverse order of Init: listener, receiver, handlers,
            // communication, manager.
            CameraLPR.Instance.Close();

            // Each field is nulled after release, so a second Close skips it.
            if (_msgConfig != null)
            {
                EnvironmentManager.Instance.UnRegisterReceiver(_msgConfig);
                _msgConfig = null;
            }

            EventServerAgent.Instance.CloseHandlers();
            EventServerAgent.Instance.Close();

            if (_messageCommunication != null)
            {
                _messageCommunication.Dispose();
                _messageCommunication = null;
            }

            // A failing Stop is swallowed so Close always returns.
            try
            {
                MessageCommunicationManager.Stop(EnvironmentManager.Instance.MasterSite.ServerId);
            }
            catch { }
        }

        /// <summary>
        /// Runs on every system configuration change and reloads the configuration in the same way
        /// as Init; it sends no reply, so it returns null.
        /// </summary>
        private object ConfigChange(Message message, FQID dest, FQID sender)
        {
            EnvironmentManager.Instance.Log(nameof(EventTracerBackgroundPlugin), false, nameof(ConfigChange),
                $"message:{message.MessageId} reason:{message.Reason}");

            ConfigAssistant.Instance.LoadConfig(nameof(ConfigChange));
            ConfigAssistant.Instance.CheckConfig();
            return null;
        }
    }
}
