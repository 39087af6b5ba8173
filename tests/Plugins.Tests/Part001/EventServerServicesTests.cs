// 001's event-server services over the bus and its rule actions through the rule engine's entry points.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using RalvaRio;
using VideoOS.Platform;
using Xunit;

namespace Plugins.Tests.Part001
{
    /// <summary>
    /// Each test builds its own EventServer in a using block, calls the services by name through
    /// EventServer.Send and reads back a status code and body; nothing is shared between tests
    /// except the stored items and the ports.
    /// </summary>
    public class EventServerServicesTests
    {
        /// <summary>
        /// The FQID carries the master site's server id, an empty parent, no folder and
        /// Kind.Camera, which is how ExecuteAction receives the cameras a rule chose; the id does
        /// not have to belong to a saved camera, and the rule test passes a random one on purpose.
        /// </summary>
        static FQID CameraFqid(Guid id) => new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, id, FolderType.No, Kind.Camera);

        /// <summary>
        /// The result is true only when a TCP connect to loopback on the port succeeds; a refused
        /// connect raises SocketException and gives false, while any other exception fails the
        /// test.
        /// </summary>
        static bool Listening(int port)
        {
            try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return true; } }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// Binding to port 0 lets the operating system pick an unused port; the listener is stopped
        /// before returning so the server under test can bind it, though another process could take
        /// it in between.
        /// </summary>
        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void StartRegistersTheServicesSavesTheBuiltinActionsAndBindsTheListener()
        {
            using (var es = new EventServer())
            {
                // Only items whose Builtin field is exactly "Builtin" are counted, and they are
                // ordered by name so the check does not depend on load order.
                var builtins = Common.MsActionItem.LoadAll().Values.Where(a => a.Builtin == "Builtin").Select(a => a.Name).OrderBy(n => n);
                Assert.Equal(new[] { "Day Mode", "Night Mode", "Reboot" }, builtins);
                Assert.Equal(41443, Common.MsPluginPropItem.Load().Port);
                Assert.True(Listening(41443));
                foreach (var service in new[] { "ActionProxy", "KeyExchange", "GetAddresses", "SetLpr" })
                    Assert.NotEqual(404, EventServer.Send(service, "").StatusCode);
                Assert.Equal(404, EventServer.Send("NoSuchService", "").StatusCode);
            }
        }

        [Fact]
        public void KeyExchangeWrapsTheSameMasterKeyForAdministrationOnly()
        {
            using (var es = new EventServer())
            using (var client = new RSACng(2048))
            {
                // ToXmlString(false) exports only the public parameters, so only this client can
                // unwrap the reply.
                string body = "{\"publicKeyXml\":\"" + client.ToXmlString(false) + "\"}";
                var first = EventServer.Send("KeyExchange", body);
                Assert.Equal(200, first.StatusCode);
                // The key comes back RSA-OAEP SHA-256 encrypted under the client's public key; 32
                // bytes is a 256-bit key.
                byte[] key = client.Decrypt(Convert.FromBase64String((string)JObject.Parse(first.Body)["wrappedKey"]), RSAEncryptionPadding.OaepSHA256);
                Assert.Equal(32, key.Length);

                // After a stop and restart of the same instance, the unwrapped key must equal the
                // first one, so a restart must not produce a new master key.
                es.Stop();
                es.Start();
                var again = EventServer.Send("KeyExchange", body);
                Assert.Equal(key, client.Decrypt(Convert.FromBase64String((string)JObject.Parse(again.Body)["wrappedKey"]), RSAEncryptionPadding.OaepSHA256));

                // The same valid request from a SmartClient environment gets 403, and a body
                // without publicKeyXml gets 400.
                Assert.Equal(403, EventServer.Send("KeyExchange", body, EnvironmentType.SmartClient).StatusCode);
                Assert.Equal(400, EventServer.Send("KeyExchange", "{}").StatusCode);
            }
        }

        [Fact]
        public void GetAddressesListsThisMachinesAddresses()
        {
            using (var es = new EventServer())
            {
                foreach (bool ipv6 in new[] { false, true })
                {
                    // Each pass sets the IPv6 flag first. Loopback and IPv6 link-local addresses
                    // must never appear, and with the flag off every address must be IPv4.
                    ObjectBackground.Background.CameraLPR.Instance.LprSupportIPv6 = ipv6;
                    var r = EventServer.Send("GetAddresses", "", EnvironmentType.SmartClient);
                    Assert.Equal(200, r.StatusCode);
                    // IPAddress.Parse throws on an entry that is not an address, so an unparsable
                    // "addr" also fails the test.
                    var addrs = ((JArray)JObject.Parse(r.Body)["addresses"]).Select(a => IPAddress.Parse((string)a["addr"])).ToList();
                    Assert.NotEmpty(addrs);
                    Assert.DoesNotContain(addrs, a => IPAddress.IsLoopback(a) || a.IsIPv6LinkLocal || (!ipv6 && a.AddressFamily != AddressFamily.InterNetwork));
                }
            }
        }

        [Fact]
        public void SetLprMovesTheListenerAndKeepsItWhenThePortIsTaken()
        {
            using (var es = new EventServer())
            {
                // Moved twice: away from the default port, which another run may hold, then on.
                int saved = Common.MsPluginPropItem.Load().Port, port = FreePort(), moved = FreePort();
                // Values travel as JSON strings, the port and the booleans included; a 200 here
                // must leave a listener on the new port.
                Assert.Equal(200, EventServer.Send("SetLpr", "{\"port\":\"" + port + "\",\"useHttps\":\"True\",\"enable\":\"True\"}").StatusCode);
                Assert.True(Listening(port));
                var r = EventServer.Send("SetLpr", "{\"port\":\"" + moved + "\",\"useHttps\":\"False\",\"enable\":\"True\",\"user\":\"\",\"pass\":\"\"}");
                Assert.Equal(200, r.StatusCode);
                Assert.True(Listening(moved));
                // Moving the listener must release the old port.
                Assert.False(Listening(port));
                // The port from SetLpr is not written to the stored plug-in properties: the stored
                // port still equals the value read before both moves.
                Assert.Equal(saved, Common.MsPluginPropItem.Load().Port);

                // The blocker binds every interface on an OS-chosen port, so the server's bind to
                // that port must fail.
                var blocker = new TcpListener(IPAddress.Any, 0);
                blocker.Start();
                try
                {
                    int taken = ((IPEndPoint)blocker.LocalEndpoint).Port;
                    r = EventServer.Send("SetLpr", "{\"port\":\"" + taken + "\",\"useHttps\":\"True\",\"enable\":\"True\"}");
                    // The failed move answers 500 with exactly this body, and the listener stays
                    // on the previous port; the finally block frees the blocker's port even when
                    // an assert fails.
                    Assert.Equal(500, r.StatusCode);
                    Assert.Equal("Port is already in use.", r.Body);
                    Assert.True(Listening(moved));
                }
                finally { blocker.Stop(); }
            }
        }

        [Fact]
        public void ActionProxyRunsTheActionOnTheCameraWithItsCredentials()
        {
            using (var es = new EventServer())
            {
                es.SaveCameras();
                // The second argument decides whether the action is offered as a rule action
                // (compare "rule" and "norule" below); action two's extra path adds a second call,
                // a GET, after the POST.
                var one = EventServer.SaveAction("one", "False");
                var two = EventServer.SaveAction("two", "False", "/cgi-bin/second.cgi");
                EventServer.Delivered();
                // The body is built from the camera id and the action id, both in Guid's default
                // hyphenated form.
                string Body(Guid cam, Guid action) => "{\"cameraId\":\"" + cam + "\",\"actionId\":\"" + action + "\"}";

                // The call must be made exactly once, with the URL, body and Basic credentials of
                // camera 0; the credentials come from the camera that was picked, not from the
                // request.
                Assert.Equal(200, EventServer.Send("ActionProxy", Body(es.CameraIds[0], one.FQID.ObjectId), EnvironmentType.SmartClient).StatusCode);
                var call = Assert.Single(EventServer.Answered(es.Cams[0], 1));
                Assert.Equal(("POST", "/cgi-bin/test.cgi?do=one", "{\"run\":\"one\"}", "Basic", "admin", "pw1"),
                    (call.Method, call.Url, call.Body, call.AuthScheme, call.User, call.Password));

                // Camera 1 gets two calls in order, the action's POST and then the GET on the
                // extra path, both with its own Digest credentials.
                Assert.Equal(200, EventServer.Send("ActionProxy", Body(es.CameraIds[1], two.FQID.ObjectId), EnvironmentType.SmartClient).StatusCode);
                var calls = EventServer.Answered(es.Cams[1], 2);
                Assert.Equal(new[] { "POST /cgi-bin/test.cgi?do=two", "GET /cgi-bin/second.cgi" }, calls.Select(c => c.Method + " " + c.Url));
                Assert.All(calls, c => Assert.Equal(("Digest", "root", "pw2"), (c.AuthScheme, c.User, c.Password)));

                // An unknown camera id gives 500 with a body starting "Unknown camera", and an
                // empty body gives 500, not 400.
                var unknown = EventServer.Send("ActionProxy", Body(Guid.NewGuid(), one.FQID.ObjectId));
                Assert.Equal(500, unknown.StatusCode);
                Assert.StartsWith("Unknown camera", unknown.Body);
                var empty = EventServer.Send("ActionProxy", "");
                Assert.Equal((500, "Empty request body"), (empty.StatusCode, empty.Body));
            }
        }

        [Fact]
        public void RuleActionsRunOnTheChosenCamerasAndOnAPresetsCameras()
        {
            using (var es = new EventServer())
            {
                es.SaveCameras();
                var rule = EventServer.SaveAction("rule", "True");
                EventServer.SaveAction("norule", "False");
                var preset = Common.MsPresetItem.NewItem("both");
                preset.Action = rule.FQID.ObjectId.ToString();
                // The device list mixes the two real ids with a non-Guid entry and an unknown
                // Guid; only the two real cameras may be called.
                preset.Devs = es.CameraIds[0] + ",bad," + Guid.NewGuid() + "," + es.CameraIds[1];
                preset.Save();

                // Definition names carry the manufacturer name and one separator character in
                // front, which Substring strips. Ordinal order puts uppercase before lowercase, so
                // "rule" sorts last. "norule" and "Reboot" must not be offered.
                var names = es.Def.ActionManager.GetActionDefinitions().Select(d => d.Name.Substring(Common.ManufacturerName.Length + 1)).ToList();
                Assert.Equal(new[] { "Day Mode", "Night Mode", "Run action preset", "rule" }, names.OrderBy(n => n, StringComparer.Ordinal));

                // The unknown camera in the middle of the list must not stop the call to the
                // camera after it.
                es.Def.ActionManager.ExecuteAction(rule.FQID.ObjectId,
                    new Collection<FQID> { CameraFqid(es.CameraIds[0]), CameraFqid(Guid.NewGuid()), CameraFqid(es.CameraIds[1]) }, null);
                Assert.Single(EventServer.Answered(es.Cams[0], 1));
                Assert.Single(EventServer.Answered(es.Cams[1], 1));

                // A preset runs by the preset kind id with the preset's FQID. Each camera then
                // holds its earlier call plus one from the preset, all to the rule action's URL,
                // and camera 1 holds exactly two.
                es.Def.ActionManager.ExecuteAction(Common.ItemPresetKindId, new Collection<FQID> { preset.FQID }, null);
                foreach (var cam in es.Cams)
                    Assert.All(EventServer.Answered(cam, 2), c => Assert.Equal("/cgi-bin/test.cgi?do=rule", c.Url));
                Assert.Equal(2, EventServer.Answered(es.Cams[1], 2).Count);
            }
        }
    }
}
