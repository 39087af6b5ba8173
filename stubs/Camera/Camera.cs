// Stand-in for the manufacturer's IP camera (a device): an HTTP server on 127.0.0.1, one port per
// camera, answering from its own state the URLs the plug-ins call on a camera (system information,
// capabilities, LPR post settings and template, LPR list upload, online firmware upgrade, VMS
// compatibility) and recording every call with its method, URL, body and credentials. Any other URL
// (a user-defined action) is recorded and answered 200 with the text set in Answers, or "OK".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CameraStandIn
{
    /// <summary>One HTTP request the camera received.</summary>
    public class CameraCall
    {
        public string Method;
        /// <summary>Path and query as sent, e.g. "/vb.htm?&amp;updateprogress".</summary>
        public string Url;
        /// <summary>The body as sent, a byte-order mark included.</summary>
        public string Body;
        /// <summary>The file part of a multipart upload, else null.</summary>
        public string File;
        /// <summary>"Basic", "Digest" or null when the request carried no credentials.</summary>
        public string AuthScheme;
        public string User;
        /// <summary>Basic: the password sent; Digest: the camera's password when the digest matched.</summary>
        public string Password;
        public int Status;
        public override string ToString() => $"{Status} {Method} {Url} user={User ?? "-"}" + (Body == null ? "" : " body=" + Body);
    }

    public class Camera : IDisposable
    {
        public string Name = "Camera";
        public string UserName = "admin";
        public string Password = "";
        /// <summary>"Basic" or "Digest": the challenge sent to a request without credentials.</summary>
        public string AuthScheme = "Basic";
        public string Model = "";
        public string Firmware = "";
        public string Mac = "";
        public int OemIndex;
        public int VcaSupport;
        public int LprSupport;
        /// <summary>Firmware the update server offers; null or the current one: no update.</summary>
        public string NewFirmware;
        /// <summary>Progress added by each updateprogress poll.</summary>
        public int UpgradeStep = 25;
        /// <summary>How long the camera does not answer after a download reached 100.</summary>
        public double RebootSeconds = 3;
        /// <summary>Entries of capability vmsCompatible.</summary>
        public List<string> VmsCompatible = new List<string>();
        /// <summary>JSON answered to operator.cgi get.global.supportInfo.</summary>
        public string SupportInfo = "{}";
        /// <summary>False: the camera knows no v2 post template (404), the code falls back to the old upload.</summary>
        public bool PostTemplateV2 = true;
        /// <summary>Answers for other URLs (path and query as sent, leading slashes folded to one).</summary>
        public Dictionary<string, string> Answers = new Dictionary<string, string>();

        // State the plug-ins change on the camera.
        public string LprPost;            // last set.lpr.post body
        public string PostTemplate;       // uploaded LPR post template
        public string NetworkMore;        // last set.network.more body
        public List<string> LprList = new List<string>(); // uploaded LPR list rows (header left out)
        public int LprListImported, LprListFailed;
        public int UpgradeProgress = -1;  // -1: no upgrade running
        public string UpgradeUrl;

        public int Port { get; private set; }
        public string Address => $"http://127.0.0.1:{Port}/";
        public event Action<Camera, CameraCall> CallReceived;

        private readonly List<CameraCall> _calls = new List<CameraCall>();
        private readonly object _lock = new object();
        private HttpListener _listener;
        private DateTime _rebootEnd = DateTime.MinValue;
        private int _lprStatusPolls;
        private readonly string _nonce = Guid.NewGuid().ToString("N");

        public Camera(int port = 0) { Port = port; }

        /// <summary>Every request received so far (challenged ones too, Status 401), oldest first.</summary>
        public List<CameraCall> Calls { get { lock (_lock) return _calls.ToList(); } }
        public void ClearCalls() { lock (_lock) _calls.Clear(); }

        public Camera Start()
        {
            if (Port == 0)
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                Port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
            }
            _listener = new HttpListener();
            _listener.Prefixes.Add(Address);
            _listener.Start();
            Task.Run(Loop);
            return this;
        }

        public void Dispose()
        {
            var l = _listener;
            _listener = null;
            try { l?.Close(); } catch (Exception) { }
        }

        private async Task Loop()
        {
            while (_listener != null)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { if (_listener == null) return; continue; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var call = new CameraCall { Method = req.HttpMethod, Url = req.RawUrl };
            string body;
            using (var r = new StreamReader(req.InputStream, new UTF8Encoding(false), false))
                body = r.ReadToEnd();
            call.Body = body.Length == 0 ? null : body;
            call.File = MultipartFile(req.ContentType, body);

            int status;
            string answer;
            lock (_lock)
            {
                if (DateTime.Now < _rebootEnd)
                {
                    status = 503; answer = "";
                }
                else
                {
                    if (_rebootEnd != DateTime.MinValue)
                        FinishUpgrade();
                    status = Authorize(req, call) ? 200 : 401;
                    answer = status == 200 ? Answer(call) : "401 Unauthorized";
                    if (answer == null) { status = 404; answer = "404 Not Found"; }
                }
                call.Status = status;
                _calls.Add(call);
            }
            CallReceived?.Invoke(this, call);

            try
            {
                var resp = ctx.Response;
                resp.StatusCode = status;
                resp.KeepAlive = false;
                if (status == 401)
                    resp.AddHeader("WWW-Authenticate", AuthScheme == "Digest"
                        ? $"Digest realm=\"{Name}\", qop=\"auth\", nonce=\"{_nonce}\", algorithm=MD5"
                        : $"Basic realm=\"{Name}\"");
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                resp.ContentType = answer.StartsWith("{") ? "application/json" : "text/plain";
                resp.ContentLength64 = bytes.Length;
                resp.OutputStream.Write(bytes, 0, bytes.Length);
                resp.Close();
            }
            catch (Exception) { }
        }

        private bool Authorize(HttpListenerRequest req, CameraCall call)
        {
            string h = req.Headers["Authorization"];
            if (string.IsNullOrEmpty(h))
                return false;
            int sp = h.IndexOf(' ');
            call.AuthScheme = sp > 0 ? h.Substring(0, sp) : h;
            string rest = sp > 0 ? h.Substring(sp + 1) : "";
            if (call.AuthScheme.Equals("Basic", StringComparison.OrdinalIgnoreCase))
            {
                string up;
                try { up = Encoding.UTF8.GetString(Convert.FromBase64String(rest.Trim())); }
                catch (FormatException) { return false; }
                int c = up.IndexOf(':');
                call.User = c < 0 ? up : up.Substring(0, c);
                call.Password = c < 0 ? "" : up.Substring(c + 1);
                return AuthScheme == "Basic" && call.User == UserName && call.Password == Password;
            }
            if (call.AuthScheme.Equals("Digest", StringComparison.OrdinalIgnoreCase))
            {
                var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(rest, "(\\w+)=(\"([^\"]*)\"|([^,\\s]*))"))
                    p[m.Groups[1].Value] = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value;
                p.TryGetValue("username", out call.User);
                string Get(string k) => p.TryGetValue(k, out var v) ? v : "";
                string ha1 = Md5($"{UserName}:{Get("realm")}:{Password}");
                string ha2 = Md5($"{req.HttpMethod}:{Get("uri")}");
                string expect = Get("qop") == ""
                    ? Md5($"{ha1}:{Get("nonce")}:{ha2}")
                    : Md5($"{ha1}:{Get("nonce")}:{Get("nc")}:{Get("cnonce")}:{Get("qop")}:{ha2}");
                bool ok = call.User == UserName && Get("nonce") == _nonce && string.Equals(Get("response"), expect, StringComparison.OrdinalIgnoreCase);
                if (ok)
                    call.Password = Password;
                return ok;
            }
            return false;
        }

        private static string Md5(string s)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
        }

        private static string MultipartFile(string contentType, string body)
        {
            if (contentType == null || !contentType.StartsWith("multipart/form-data"))
                return null;
            int b = contentType.IndexOf("boundary=");
            if (b < 0)
                return null;
            string boundary = "--" + contentType.Substring(b + 9).Trim('"');
            int start = body.IndexOf("\r\n\r\n", body.IndexOf(boundary) + 1);
            if (start < 0)
                return null;
            start += 4;
            int end = body.IndexOf("\r\n" + boundary, start);
            return end < 0 ? body.Substring(start) : body.Substring(start, end - start);
        }

        private static string Ok(string what) => "OK " + what + "\r\n";
        private static string Succeed() => "{\"code\":0,\"message\":\"succeed\"}";

        /// <summary>The camera's answer to an authorized call; null for 404.</summary>
        private string Answer(CameraCall call)
        {
            string url = "/" + call.Url.TrimStart('/');
            int q = url.IndexOf('?');
            string path = q < 0 ? url : url.Substring(0, q);
            string query = q < 0 ? "" : url.Substring(q + 1);
            string action = query.Split('&').Where(s => s.StartsWith("action=")).Select(s => s.Substring(7)).FirstOrDefault();

            if (path == "/cgi-bin/admin/admin.cgi" && action == "get.system.information")
                return JsonConvert.SerializeObject(new Dictionary<string, object> {
                    { "model", Model }, { "firmwareVersion", Firmware }, { "macAddress", Mac },
                    { "oemIndex", OemIndex }, { "vcaSupport", VcaSupport }, { "lprSupport", LprSupport } });
            if (path == "/cgi-bin/admin/admin.cgi" && action == "set.network.more")
            {
                NetworkMore = call.Body;
                return Succeed();
            }
            if (path == "/cgi-bin/capability/capability.cgi" && action == "get.cap.thrid.part")
                return JsonConvert.SerializeObject(new Dictionary<string, object> { { "vmsCompatible", VmsCompatible } });
            if (path == "/cgi-bin/operator/operator.cgi" && action == "get.global.supportInfo")
                return SupportInfo;
            if (path == "/cgi-bin/operator/operator.cgi" && action == "v2.get.lpr.post.template")
            {
                if (!PostTemplateV2)
                    return null;
                return JsonConvert.SerializeObject(new Dictionary<string, object> {
                    { "name", "general" }, { "type", 1 }, { "format", 0 }, { "template", PostTemplate ?? "" } });
            }
            if (path == "/cgi-bin/operator/operator.cgi" && action == "set.lpr.post")
            {
                LprPost = call.Body;
                return Succeed();
            }
            if (path == "/dataloader.cgi" && (query.StartsWith("up=v2posttemplate") || query.StartsWith("up=posttemplate")))
            {
                if (call.File == null)
                    return "NG\r\n";
                PostTemplate = call.File;
                return "OK\r\n";
            }
            if (path == "/dataloader.cgi" && query.StartsWith("up=lprlist"))
            {
                if (call.File == null)
                    return "NG\r\n";
                var rows = call.File.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToList();
                LprList = rows;
                LprListImported = rows.Count(r => { var f = r.Split(','); return f.Length >= 2 && (f[0] == "White" || f[0] == "Black") && f[1].Length > 0; });
                LprListFailed = rows.Count - LprListImported;
                _lprStatusPolls = 0;
                return "OK\r\n";
            }
            if (path == "/vb.htm")
                return VbHtm(query);

            string key = url;
            return Answers.TryGetValue(key, out string a) ? a : "OK";
        }

        private string VbHtm(string query)
        {
            string q = query.TrimStart('&');
            if (q.StartsWith("checkupdate="))
            {
                bool newer = !string.IsNullOrEmpty(NewFirmware) && NewFirmware != Firmware;
                return "OK checkupdate=" + JsonConvert.SerializeObject(new Dictionary<string, object> {
                    { "updateState", newer ? 1 : 0 }, { "softversion", newer ? NewFirmware : Firmware },
                    { "url", newer ? "https://update.vendor.example/firmware/" + NewFirmware : "" } }) + "\r\n";
            }
            if (q.StartsWith("updateonline="))
            {
                string url = q.Substring("updateonline=".Length);
                if (string.IsNullOrEmpty(NewFirmware) || !url.EndsWith("/" + NewFirmware))
                    return "NG updateonline\r\n";
                UpgradeUrl = url;
                UpgradeProgress = 0;
                return Ok("updateonline");
            }
            if (q.StartsWith("updateprogress"))
            {
                if (UpgradeProgress < 0)
                    return Ok("updateprogress=0");
                UpgradeProgress = Math.Min(100, UpgradeProgress + UpgradeStep);
                if (UpgradeProgress == 100)
                    _rebootEnd = DateTime.Now.AddMilliseconds(300).AddSeconds(RebootSeconds);
                return Ok("updateprogress=" + UpgradeProgress);
            }
            if (q.StartsWith("reloadflag"))
                return Ok("reloadflag=0");
            if (q.StartsWith("lprdellist="))
            {
                LprList = new List<string>();
                LprListImported = LprListFailed = 0;
                return Ok("lprdellist");
            }
            if (q.StartsWith("uploadlprliststatus"))
            {
                // The first poll after an upload reports the import still running (state 2).
                int state = _lprStatusPolls++ == 0 ? 2 : 0;
                return Ok($"uploadlprliststatus={state};{LprList.Count};{LprListImported};{LprListFailed}");
            }
            return Answers.TryGetValue("/vb.htm?" + query, out string a) ? a : "OK";
        }

        // The reboot after a download ends: the camera answers again with the new firmware.
        private void FinishUpgrade()
        {
            _rebootEnd = DateTime.MinValue;
            if (UpgradeProgress == 100)
            {
                Firmware = NewFirmware;
                UpgradeProgress = -1;
            }
        }

        /// <summary>
        /// What the camera does on a plate read: fills the uploaded post template (LPR post settings
        /// from set.lpr.post: httpList[0] url, user, password) and posts it, with Basic credentials when a
        /// user is set; extra fields (e.g. full_image) are added to the JSON. Returns the HTTP status,
        /// 0 when nothing answered, -1 when the camera holds no LPR post settings.
        /// </summary>
        public int PostPlate(string plate, string eventType = "LPR", string confidence = "90", Dictionary<string, string> extra = null)
        {
            JToken http = LprPost == null ? null : JObject.Parse(LprPost).SelectToken("http.httpList[0]");
            string url = (string)http?["url"];
            if (string.IsNullOrEmpty(url))
                return -1;
            string body = (PostTemplate ?? "")
                .Replace("$event_type$", eventType).Replace("$mac_address$", Mac).Replace("$uuid$", Guid.NewGuid().ToString())
                .Replace("$utctime$", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"))
                .Replace("$license_plate$", plate).Replace("$plate_confidence$", confidence);
            if (extra != null)
            {
                var o = JObject.Parse(body);
                foreach (var kv in extra)
                    o[kv.Key] = kv.Value;
                body = o.ToString(Formatting.None);
            }
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "application/json";
            req.KeepAlive = false;
            req.ServicePoint.Expect100Continue = false;
            req.ServerCertificateValidationCallback = (s, c, ch, e) => true;
            string user = (string)http["user"];
            if (!string.IsNullOrEmpty(user))
                req.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + (string)http["password"]));
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            try
            {
                using (var s = req.GetRequestStream())
                    s.Write(bytes, 0, bytes.Length);
                using (var resp = (HttpWebResponse)req.GetResponse())
                    return (int)resp.StatusCode;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse r)
            {
                return (int)r.StatusCode;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Starts one camera for each hardware of the site file whose address is http://127.0.0.1:PORT/,
        /// on that port, with the hardware's UserName, Password (or DevicePassword, the camera's own when
        /// it differs from the one the host stores), Model, Mac, Firmware, and the optional fields
        /// OemIndex, VcaSupport, LprSupport, NewFirmware, AuthScheme, VmsCompatible (array), SupportInfo (object).
        /// </summary>
        public static List<Camera> StartSite(string siteFile)
        {
            var cams = new List<Camera>();
            var site = JObject.Parse(File.ReadAllText(siteFile));
            foreach (var hw in site.SelectTokens("RecordingServers[*].Hardware[*]"))
            {
                if (!Uri.TryCreate((string)hw["Address"] ?? "", UriKind.Absolute, out Uri uri) || uri.Host != "127.0.0.1" || uri.Scheme != "http")
                    continue;
                var cam = new Camera(uri.Port)
                {
                    Name = (string)hw["Name"] ?? "Camera",
                    UserName = (string)hw["UserName"] ?? "",
                    Password = (string)hw["DevicePassword"] ?? (string)hw["Password"] ?? "",
                    Model = (string)hw["Model"] ?? "",
                    Mac = (string)hw["Mac"] ?? "",
                    Firmware = (string)hw["Firmware"] ?? "",
                    OemIndex = (int?)hw["OemIndex"] ?? 0,
                    VcaSupport = (int?)hw["VcaSupport"] ?? 0,
                    LprSupport = (int?)hw["LprSupport"] ?? 0,
                    NewFirmware = (string)hw["NewFirmware"],
                    AuthScheme = (string)hw["AuthScheme"] ?? "Basic",
                    VmsCompatible = hw["VmsCompatible"]?.ToObject<List<string>>() ?? new List<string>(),
                    SupportInfo = hw["SupportInfo"]?.ToString(Formatting.None) ?? "{}",
                };
                cams.Add(cam.Start());
            }
            return cams;
        }

        /// <summary>Standalone: CameraStandIn.exe site.json — serves the site's cameras and logs each call.</summary>
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: CameraStandIn.exe site.json");
                Environment.Exit(2);
            }
            foreach (var cam in StartSite(args[0]))
            {
                cam.CallReceived += (c, call) => Console.WriteLine($"[{c.Name} :{c.Port}] {call}");
                Console.WriteLine($"Camera {cam.Name} ({cam.Model}, {cam.Mac}) at {cam.Address}");
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
