extern alias objsearch;
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using objsearch::ObjectSearch;
using objsearch::ObjectSearch.Toolbar;
using Plugins.Tests.Part001;
using RalvaRio;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Xunit;

namespace Plugins.Tests.Part003
{
    public class ViewItemMenuToolbarTests
    {
        private static Common.MsActionItem SaveAction(string menuDir, string menuName)
        {
            var a = Common.MsActionItem.NewItem(menuDir + " " + menuName);
            a.MenuDir = menuDir;
            a.MenuName = menuName;
            a.Method = "GET";
            a.Url = "/cgi-bin/action.cgi?do=" + menuName;
            a.Expected = "OK";
            a.Save();
            return a;
        }

        /// <summary>
        /// The plug-in's start (Common.Init, run by its definition's static constructor) leaves the
        /// certificate check of the process's other connections as the host set it.
        /// </summary>
        [Fact]
        public void PluginStartLeavesTheProcessCertificateCheckAlone()
        {
            var before = ServicePointManager.ServerCertificateValidationCallback;
            RemoteCertificateValidationCallback host = (s, c, ch, e) => e == SslPolicyErrors.None;
            ServicePointManager.ServerCertificateValidationCallback = host;
            try
            {
                objsearch::RalvaRio.Common.Init();
                Assert.Same(host, ServicePointManager.ServerCertificateValidationCallback);
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = before;
            }
        }

        /// <summary>
        /// The admin side's camera and action items, the event server running over the bus, and the
        /// smart client's plug-in started from its definition: the button's menu for a camera lists
        /// its supported actions, and a chosen one runs on the camera through ActionProxy.
        /// </summary>
        [Fact]
        public void MenuListsTheCamerasActionsAndRunsTheChosenOneThroughTheEventServer()
        {
            using (var es = new EventServer())
            {
                var on = SaveAction("Light", "On");
                var off = SaveAction("Light", "Off");
                SaveAction(Common.MenuRoot, "Restart");
                SaveAction("Wiper", "Start");
                var cam = Common.MsCamItem.NewItem(es.Cams[0].Name);
                cam.CameraId = es.CameraIds[0];
                cam.Address = es.Cams[0].Address;
                cam.Username = es.Cams[0].UserName;
                cam.Password = es.Cams[0].Password;
                // The built-in actions (Day/Night, Reboot) are configured too; this camera supports neither.
                cam.MenuDirs = "Light;Restart;";
                cam.Save();
                EventServer.Delivered();

                EnvironmentManager.Instance.EnvironmentType = EnvironmentType.SmartClient;
                var definition = new ObjectSearchPluginDef();
                definition.Init();
                try
                {
                    var menu = ViewItemMenuToolbarPluginInstance.GetMenuActions(es.CameraIds[0]);
                    Assert.Equal(new[] { "Light", Common.MenuRoot }, menu.Keys.ToArray());
                    Assert.Equal(new[] { off.FQID.ObjectId, on.FQID.ObjectId }, menu["Light"].Select(a => a.Key).OrderBy(k => k == on.FQID.ObjectId));
                    Assert.Equal("Restart", menu[Common.MenuRoot].Single().Value.MenuName);
                    Assert.Empty(ViewItemMenuToolbarPluginInstance.GetMenuActions(es.CameraIds[1]));

                    ViewItemMenuToolbarPluginInstance.SendAction(es.CameraIds[0], on.FQID.ObjectId);
                    // ActionProxy answers once the camera has answered.
                    var call = es.Cams[0].Calls.ToList().Single(c => c.Url.StartsWith("/cgi-bin/action.cgi") && c.Status == 200);
                    Assert.Equal("/cgi-bin/action.cgi?do=On", call.Url);
                    Assert.Equal(new[] { "admin", "pw1" }, new[] { call.User, call.Password });

                    var unknown = Guid.NewGuid();
                    ViewItemMenuToolbarPluginInstance.SendAction(unknown, on.FQID.ObjectId);
                    var shown = EnvironmentManager.Instance.SentMessages.Where(m => m.MessageId == "SmartClient.SmartClientMessageCommand")
                        .Select(m => m.Data).OfType<SmartClientMessageData>().Last();
                    Assert.Equal("Unknown camera " + unknown, shown.Message);
                    Assert.Equal(SmartClientMessageDataType.Error, shown.MessageType);
                }
                finally
                {
                    definition.Close();
                }
            }
        }
    }
}
