// 001's LPR receiver: cameras' plate posts over HTTPS with Basic auth raise the watch lists' analytics events.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using RalvaRio;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using Xunit;

namespace Plugins.Tests.Part001
{
    /// <summary>
    /// The plate posts go to the listener that SetLpr opened, over HTTPS with Basic auth, and the
    /// effect is read from EnvironmentManager.Instance.RaisedEvents.
    /// </summary>
    public class LprReceiverTests
    {
        /// <summary>Cameras, two enabled watch lists and LPR credentials, as the admin side sets them; returns the listener's port (a free one: another run may hold the default).</summary>
        static int SetUp(EventServer es)
        {
            es.SaveCameras();
            // Each list is enabled (as the string "True") and holds one plate, so a plate maps to
            // exactly one list's event.
            foreach (var (list, plate) in new[] { ("Watch A", "ABC123"), ("Watch B", "XYZ789") })
            {
                var w = Common.MsLprWatchItem.NewItem(list);
                w.Enable = "True";
                w.LprList.Add(new Common.MsLprItem { Plate = plate, Note = "note " + plate });
                w.Save();
            }
            EventServer.Delivered();
            int port = EventServerServicesTests.FreePort();
            // SetLpr gives the listener the credentials lpr and secret, which Send's default
            // password matches.
            var r = EventServer.Send("SetLpr", "{\"port\":\"" + port + "\",\"useHttps\":\"True\",\"enable\":\"True\",\"user\":\"lpr\",\"pass\":\"secret\"}");
            Assert.Equal(200, r.StatusCode);
            return port;
        }

        /// <summary>
        /// The body carries the event type, the camera MAC, the plate and an optional base64 image,
        /// with every value as a JSON string. The uuid, time and confidence are fixed because no
        /// test checks them.
        /// </summary>
        internal static string Post(string eventType, string mac, string plate, string image = "") =>
            "{\"event_type\":\"" + eventType + "\",\"mac_address\":\"" + mac + "\",\"uuid\":\"u1\",\"utctime\":\"2026-01-02T03:04:05Z\"," +
            "\"license_plate\":\"" + plate + "\",\"plate_confidence\":\"97\",\"plate_image\":\"" + image + "\"}";

        /// <summary>
        /// The certificate callback accepts any certificate for this request only. The Basic header
        /// encodes "lpr:" plus the password. An HTTP error status arrives as a WebException with a
        /// response and is returned as its code; a failure with no HTTP response propagates.
        /// </summary>
        internal static int Send(int port, string body, string password = "secret")
        {
            var req = (HttpWebRequest)WebRequest.Create("https://127.0.0.1:" + port + "/lpr");
            req.Method = "POST";
            req.ServerCertificateValidationCallback = (s, c, ch, e) => true;
            req.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("lpr:" + password));
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            req.ContentLength = bytes.Length;
            using (var s = req.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            try { using (var resp = (HttpWebResponse)req.GetResponse()) return (int)resp.StatusCode; }
            catch (WebException ex) when (ex.Response is HttpWebResponse r) { return (int)r.StatusCode; }
        }

        [Fact]
        public void ListedPlatesRaiseTheirWatchListsEventOnTheCamera()
        {
            using (var es = new EventServer())
            {
                int port = SetUp(es);
                // RaisedEvents keeps growing across tests, so only the events after this count
                // belong to these posts.
                int before = EnvironmentManager.Instance.RaisedEvents.Count;
                // The lowercased MAC and the lowercase plate "abc123" must still match camera 0
                // and "ABC123", so both comparisons ignore case. The base64 bytes 1, 2, 3 become
                // the event's single snapshot, and the post with no image raises an event with no
                // snapshots.
                Assert.Equal(200, Send(port, Post("LPR", es.Cams[0].Mac.ToLower(), "abc123", Convert.ToBase64String(new byte[] { 1, 2, 3 }))));
                Assert.Equal(200, Send(port, Post("LPR", es.Cams[1].Mac, "XYZ789")));

                // Cast throws if any other kind of event was raised, which also fails the test.
                var events = EnvironmentManager.Instance.RaisedEvents.Skip(before).Cast<AnalyticsEvent>().ToList();
                Assert.Equal(new[] { ("Watch A", es.CameraIds[0]), ("Watch B", es.CameraIds[1]) },
                    events.Select(e => (e.EventHeader.Name, e.EventHeader.Source.FQID.ObjectId)));
                Assert.Equal(new byte[] { 1, 2, 3 }, Assert.Single(events[0].SnapshotList).Image);
                Assert.Empty(events[1].SnapshotList);
            }
        }

        [Fact]
        public void InvalidPostsRaiseNothing()
        {
            using (var es = new EventServer())
            {
                int port = SetUp(es);
                int before = EnvironmentManager.Instance.RaisedEvents.Count;
                // An unlisted plate, an unknown MAC, an event type other than "LPR" and an empty
                // body are all still answered 200; only the wrong password gets 401. None of them
                // raises an event.
                Assert.Equal(200, Send(port, Post("LPR", es.Cams[0].Mac, "NOTLISTED")));
                Assert.Equal(200, Send(port, Post("LPR", "00:00:00:00:00:99", "ABC123")));
                Assert.Equal(200, Send(port, Post("VCA", es.Cams[0].Mac, "ABC123")));
                Assert.Equal(200, Send(port, ""));
                Assert.Equal(401, Send(port, Post("LPR", es.Cams[0].Mac, "ABC123"), "wrong"));
                Assert.Equal(before, EnvironmentManager.Instance.RaisedEvents.Count);
            }
        }

        [Fact]
        public void AConnectionThatSendsNothingIsClosedWhilePostsGetThrough()
        {
            using (var es = new EventServer())
            {
                int port = SetUp(es);
                // The idle client connects and sends nothing. A post must succeed meanwhile, and
                // Read returning 0 means the server closed the idle connection; if it never
                // closes, the 15 s ReadTimeout makes Read throw and the test fails.
                using (var idle = new TcpClient())
                {
                    idle.Connect(IPAddress.Loopback, port);
                    var stream = idle.GetStream();
                    stream.ReadTimeout = 15000;
                    Assert.Equal(200, Send(port, Post("LPR", es.Cams[0].Mac, "ABC123")));
                    Assert.Equal(0, stream.Read(new byte[1], 0, 1));
                }
            }
        }

        /// <summary>The plug-in's calls accept the listener's self-signed certificate as they do a camera's; the host's other calls keep their own check.</summary>
        [Fact]
        public async System.Threading.Tasks.Task OnlyThePluginsOwnCallsAcceptASelfSignedCertificate()
        {
            // The host's global callback is cleared so plain requests get the default certificate
            // check, and the finally block restores it for later tests.
            var hostCheck = ServicePointManager.ServerCertificateValidationCallback;
            ServicePointManager.ServerCertificateValidationCallback = null;
            try
            {
                using (var es = new EventServer())
                {
                    int port = SetUp(es);
                    var call = new Common.WebCall { Address = "https://127.0.0.1:" + port, Url = "/lpr", Username = "lpr", Password = "secret", Timeout = 10000 };
                    // ExecWebCall must accept the listener's self-signed certificate. A plain
                    // WebRequest to the same address fails the TLS handshake, so its WebException
                    // carries no HTTP response.
                    Assert.NotNull(await Common.ExecWebCall(call));
                    var ex = Assert.Throws<WebException>(() => WebRequest.Create("https://127.0.0.1:" + port + "/lpr").GetResponse().Dispose());
                    Assert.Null(ex.Response);
                }
            }
            finally { ServicePointManager.ServerCertificateValidationCallback = hostCheck; }
        }
    }
}
