using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using ObjectSearch.Background;
using RalvaRio;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.JsonHandling;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.UI.Controls;

namespace ObjectSearch.Toolbar
{
    /// <summary>
    /// The button on one camera view item: it shows the camera's supported actions as a menu and
    /// runs the chosen one through the event server's ActionProxy, which holds the camera's
    /// credentials.
    /// </summary>
    internal class ViewItemMenuToolbarPluginInstance : ViewItemToolbarPluginInstance
    {
        private Guid _cameraId;

        public ViewItemMenuToolbarPluginInstance(System.Windows.Media.Imaging.BitmapImage ico)
        {
            IconSource = new VideoOSIconBitmapSource { BitmapSource = ico };
        }

        public override void Init(Item viewItemInstance, Item window)
        {
            Tooltip = Title = "Show view item menu";
            // A camera view item names its camera in its properties.
            if (viewItemInstance.Properties.TryGetValue("CameraId", out var cameraId))
            {
                Guid.TryParse(cameraId, out _cameraId);
            }
        }

        /// <summary>
        /// Actions of a "root" menu dir stand at the top under their menu name; the others are grouped
        /// under their menu dir.
        /// </summary>
        public override void Activate()
        {
            Guid cameraId = _cameraId;
            var menu = new ContextMenu();
            foreach (var dir in GetMenuActions(cameraId))
            {
                ItemsControl parent = menu;
                if (dir.Key != Common.MenuRoot)
                {
                    var dirItem = new MenuItem { Header = dir.Key };
                    menu.Items.Add(dirItem);
                    parent = dirItem;
                }
                foreach (var action in dir.Value)
                {
                    var actionItem = new MenuItem { Header = action.Value.MenuName };
                    Guid actionId = action.Key;
                    actionItem.Click += (s, e) => Task.Run(() => SendAction(cameraId, actionId));
                    parent.Items.Add(actionItem);
                }
            }
            menu.IsOpen = menu.Items.Count > 0;
        }

        public override void Close()
        {
        }

        /// <summary>
        /// The configured actions the camera supports, by menu dir. The admin side stores a camera's
        /// supported dirs in MenuDirs ("a;b;"), naming a "root" action by its menu name.
        /// </summary>
        internal static SortedDictionary<string, List<KeyValuePair<Guid, MsActionMIPItem>>> GetMenuActions(Guid cameraId)
        {
            var menu = new SortedDictionary<string, List<KeyValuePair<Guid, MsActionMIPItem>>>();
            if (!ItemConfig.Instance.DicCams.TryGetValue(cameraId, out MsCamMIPItem cam))
            {
                return menu;
            }

            var dirs = (cam.MenuDirs ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var pair in ItemConfig.Instance.DicActions)
            {
                string dir = pair.Value.MenuDir == Common.MenuRoot ? pair.Value.MenuName : pair.Value.MenuDir;
                if (!dirs.Contains(dir))
                {
                    continue;
                }
                if (!menu.TryGetValue(pair.Value.MenuDir, out var list))
                {
                    menu[pair.Value.MenuDir] = list = new List<KeyValuePair<Guid, MsActionMIPItem>>();
                }
                list.Add(pair);
            }
            return menu;
        }

        /// <summary>
        /// Asks the event server to run the action on the camera; a failure is shown with the
        /// server's reason in the smart client's message bar.
        /// </summary>
        internal static void SendAction(Guid cameraId, Guid actionId)
        {
            var json = new JsonBuilder(false);
            json.AppendKeyString("cameraId", cameraId.ToString());
            json.AppendKeyString("actionId", actionId.ToString());
            var response = ServerTransport.Send(new ServerTransport.ServerRequest
            {
                Service = ServerTransport.ActionProxyService,
                Body = json.ToJson()
            });

            if (response.StatusCode != 200)
            {
                EnvironmentManager.Instance.Log(nameof(ViewItemMenuToolbarPluginInstance), true, "SendAction", response.Body, null);
                SmartClientMessageData data = new SmartClientMessageData
                {
                    MessageId = Guid.NewGuid(),
                    Message = response.Body,
                    MessageType = SmartClientMessageDataType.Error,
                    IsClosable = true
                };
                EnvironmentManager.Instance.SendMessage(new Message("SmartClient.SmartClientMessageCommand", data));
            }
        }
    }
}
