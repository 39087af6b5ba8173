/*
 * Runs in the Administration environment and holds back device loading until the shared master key
 * is ready. Init opens message communication with the master site's server, starts the server
 * transport on it, subscribes to configuration-change messages and schedules a first bootstrap on
 * a static task runner. Configuration changes and RequestReload schedule reloads on that runner,
 * and each run loads DeviceAssistant only after the key client's bootstrap succeeds. Close undoes
 * these steps in reverse order.
 */
using System;
using System.Collections.Generic;
using RalvaRio;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Messaging;

namespace ObjectMetadata.Background
{
    /// <summary>
    /// Background plugin for the ObjectMetadata/Torvonix plugin.
    /// Handles configuration change notifications and drives DeviceAssistant lifecycle
    /// from the client process rather than the server process.
    /// </summary>
    public class MsBackgroundPlugin : BackgroundPlugin
    {
        private MessageCommunication _messageCommunication;
        private object _msgConfig;
        /// <summary>
        /// Static so RequestReload can reach it without a plugin instance; it is null before Init
        /// and after Close, which makes RequestReload a no-op then.
        /// </summary>
        private static BackgroundTaskRunner TaskRunner;

        public override Guid Id => ObjectMetadataPluginDef.BackgroundPluginId;
        public override string Name => "Device BackgroundPlugin";
        public override List<EnvironmentType> TargetEnvironments => new List<EnvironmentType> { EnvironmentType.Administration };

        public override void Init()
        {
            EnvironmentManager.Instance.Log("MsBackgroundPlugin", false, nameof(Init), "");

            MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
            _messageCommunication = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);

            // The handler uses the communication object obtained just above, so the Start and Get
            // calls must run first.
            ServerTransport.StartMessageHandler(_messageCommunication);

            _msgConfig = EnvironmentManager.Instance.RegisterReceiver(
                ConfigChange,
                new MessageIdFilter(VideoOS.Platform.Messaging.MessageId.System.SystemConfigurationChangedIndication));

            TaskRunner = new BackgroundTaskRunner(EnsureBootstrap, nameof(MsBackgroundPlugin));
            TaskRunner.ScheduleInit();
        }

        public override void Close()
        {
            EnvironmentManager.Instance.Log("MsBackgroundPlugin", false, nameof(Close), "");

            if (TaskRunner != null)
            {
                TaskRunner.Close();
                TaskRunner = null;
            }

            if (_msgConfig != null)
            {
                EnvironmentManager.Instance.UnRegisterReceiver(_msgConfig);
                _msgConfig = null;
            }

            ServerTransport.Close();

            if (_messageCommunication != null)
            {
                _messageCommunication.Dispose();
                _messageCommunication = null;
            }

            // Failures while stopping are swallowed so Close always finishes.
            try
            {
                MessageCommunicationManager.Stop(EnvironmentManager.Instance.MasterSite.ServerId);
            }
            catch { }
        }

        private object ConfigChange(Message message, FQID dest, FQID sender)
        {
            EnvironmentManager.Instance.Log("MsBackgroundPlugin", false, nameof(ConfigChange),
                $"message:{message.MessageId} reason:{message.Reason} source:{message.ExternalMessageSourceEndPoint}" +
                $" sender:{sender} dest:{dest}");

            TaskRunner.ScheduleReload();
            return null;
        }

        private void EnsureBootstrap(bool init)
        {
            // Without a completed bootstrap the run returns without loading; the key client
            // retries its fetch on its next call, so a later init or reload can finish the load.
            if (!PasswordKeyClient.Instance.EnsureBootstrap())
            {
                EnvironmentManager.Instance.Log(nameof(MsBackgroundPlugin), true,
                    nameof(EnsureBootstrap), "Master key not ready — deferring DeviceAssistant.Load");
                return;
            }

            // The runner's flag passes to Load unchanged; a null instance skips loading.
            DeviceAssistant.Instance?.Load(init);
        }

        public static void RequestReload()
        {
            TaskRunner?.ScheduleReload();
        }
    }
}
