/*
 * Serves HTTP or HTTPS on one dual-mode port, handling one request per connection, and passes POST
 * bodies to a callback. HttpServer.StartListener loads the certificate when HTTPS is wanted and
 * binds the listener; RunLoop then accepts clients and queues an HttpProcessor for each one on the
 * thread pool. The processor applies a per-IP fixed-window rate limit, reads the request line and
 * headers, checks optional Basic credentials, and dispatches GET, POST or HEAD. It then writes a
 * status line with Connection: close and closes the socket. The limits, credentials and
 * certificate settings are static and shared by every server and connection in the process; the
 * certificate settings are read in StartListener, the others on each request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Authentication;
using VideoOS.Platform;
using System.Collections.Concurrent;
using System.Threading;

namespace SimpleHttp
{
    /// <summary>
    /// Holds what was parsed from one request; the body is not kept here but is passed separately
    /// to handlePOSTRequest.
    /// </summary>
    public class HttpReq
    {
        public bool IsHttps;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();       // the Http Header
        /// <summary>
        /// Text form of the client endpoint; CheckRateLimit strips the port from it to key its
        /// buckets.
        /// </summary>
        public string RemoteEndPoint;
        public string Method;                                                               // request method e.g. GET/POST/HEAD
        public string Url;
        public string ProtocolVersion;
    }

    public class HttpProcessor
    {
        // Security tunables (configurable at startup via SetMaxPostSize/SetRateLimit/SetAuthCredentials)
        private static int _maxPostSize = DEFAULT_MAX_POST_SIZE; // 16 MB default
        private static int _rateLimitMax = DEFAULT_RATE_LIMIT_MAX; // 600 requests per minute default
        private static bool _authEnabled = false;                // disabled by default; Basic auth opt-in
        private static string _authUsername = string.Empty;
        private const int DEFAULT_MAX_POST_SIZE = 16 * 1024 * 1024; // 16MB
        private const int RATE_LIMIT_WINDOW_SEC = 60;
        private const int DEFAULT_RATE_LIMIT_MAX = 600;
        private static string _authPassword = string.Empty;

        /// <summary>
        /// Zero or negative values are ignored and the previous value stays; _maxPostSize also caps
        /// the length of the request line and header lines in streamReadLine.
        /// </summary>
        public static void SetMaxPostSize(int bytes) { if (bytes > 0) _maxPostSize = bytes; }
        public static void SetRateLimit(int perMinute) { if (perMinute > 0) _rateLimitMax = perMinute; }
        /// <summary>
        /// Authentication is on only when both username and password are non-empty, so passing an
        /// empty value for either turns it off again.
        /// </summary>
        public static void SetAuthCredentials(string username, string password)
        {
            _authEnabled = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
            _authUsername = username ?? string.Empty;
            _authPassword = password ?? string.Empty;
        }

        // Per-IP rate limiting (fixed window)
        private static readonly ConcurrentDictionary<string, RateBucket> _ipBuckets = new ConcurrentDictionary<string, RateBucket>();
        /// <summary>
        /// One counter per client IP. It is changed only under a lock on the bucket itself, because
        /// connections from the same IP run on different pool threads.
        /// </summary>
        private sealed class RateBucket
        {
            public long WindowStartTicks;
            public int Count;
        }

        private static string ExtractIp(string remoteEndPoint)
        {
            if (string.IsNullOrEmpty(remoteEndPoint)) return string.Empty;
            int idx = remoteEndPoint.LastIndexOf(':');
            if (idx <= 0) return remoteEndPoint;
            return remoteEndPoint.Substring(0, idx);
        }

        /// <summary>
        /// Returns true if request is allowed; false if rate-limited. Thread-safe.
        /// </summary>
        private static bool CheckRateLimit(string remoteEndPoint)
        {
            string ip = ExtractIp(remoteEndPoint);
            // An endpoint that yields no IP is never limited.
            if (string.IsNullOrEmpty(ip)) return true;

            long nowTicks = DateTime.UtcNow.Ticks;
            long windowTicks = TimeSpan.FromSeconds(RATE_LIMIT_WINDOW_SEC).Ticks;

            // A new bucket starts at Count 0 so that the increment below counts this request as
            // the first.
            RateBucket bucket = _ipBuckets.GetOrAdd(ip, _ => new RateBucket { WindowStartTicks = nowTicks, Count = 0 });

            lock (bucket)
            {
                // The window is measured from its first request. With the default 600, requests 1
                // to 600 within 60 seconds pass and the 601st and later are refused. The first
                // request more than 60 seconds after the window start opens a new window with
                // Count 1.
                if (nowTicks - bucket.WindowStartTicks > windowTicks)
                {
                    bucket.WindowStartTicks = nowTicks;
                    bucket.Count = 1;
                    return true;
                }
                // Refused requests do not raise Count, so a blocked client is let through again as
                // soon as the window expires.
                if (bucket.Count >= _rateLimitMax) return false;
                bucket.Count++;
                return true;
            }
        }

        // Periodic cleanup: drop buckets whose window started >30 min ago so memory doesn't grow unbounded
        private static readonly System.Threading.Timer _bucketCleanupTimer = new System.Threading.Timer(_ => CleanupIpBuckets(), null,
            TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));

        /// <summary>
        /// ConcurrentDictionary allows removal during enumeration. A bucket goes when its window
        /// started more than 30 minutes ago, and the check runs every 5 minutes, so an idle IP
        /// lingers for 30 to 35 minutes.
        /// </summary>
        private static void CleanupIpBuckets()
        {
            long cutoff = DateTime.UtcNow.Ticks - TimeSpan.FromMinutes(30).Ticks;
            foreach (var kv in _ipBuckets)
            {
                long startTicks;
                lock (kv.Value) { startTicks = kv.Value.WindowStartTicks; }
                if (startTicks < cutoff)
                    _ipBuckets.TryRemove(kv.Key, out _);
            }
        }

        public HttpReq Req { get { return _req; } }
        /// <summary>
        /// Each processor handles one request; RunLoop builds a new HttpProcessor for every
        /// accepted connection.
        /// </summary>
        private HttpReq _req = new HttpReq();
        private TcpClient _socket;
        private HttpServer _server;
        /// <summary>
        /// Set only while processHttp or processHttps runs and cleared in their finally blocks; the
        /// write methods check for null, so they write nothing once the field is cleared.
        /// </summary>
        private Stream InputStream;
        private StreamWriter OutputStream;
        private SslStream SslOutputStream;

        private bool _isHttps;
        private X509Certificate2 _cert;
        private const int BUF_SIZE = 4096;

        public HttpProcessor(TcpClient socket, HttpServer server, X509Certificate2 cert)
        {
            _socket = socket;
            _server = server;
            _isHttps = cert != null;
            _req.IsHttps = _isHttps;
            // Read here, while the socket is connected, because rate limiting needs the endpoint
            // before anything is read.
            _req.RemoteEndPoint = _socket.Client.RemoteEndPoint.ToString();
            _cert = cert;
        }

        /// <summary>
        /// Order matters. The rate check comes before any read, so a refused client costs no
        /// parsing and gets no reply. Credentials are checked only after the headers are read,
        /// because they come from the Authorization header. Any exception, including malformed
        /// lines or an oversized POST, is answered with the 404 from writeFailure. Methods other
        /// than GET, POST and HEAD get no response.
        /// </summary>
        private void processContent()
        {
            try
            {
                if (!CheckRateLimit(_req.RemoteEndPoint))
                {
                    EnvironmentManager.Instance.Log("HttpProcessor", false, "RateLimit", "Rejected: " + _req.RemoteEndPoint, null);
                    return;
                }

                parseRequest();
                readHeaders();

                if (_authEnabled && !CheckAuth())
                {
                    EnvironmentManager.Instance.Log("HttpProcessor", false, "Auth", "Rejected: " + _req.RemoteEndPoint + " url=" + _req.Url, null);
                    writeUnauthorized();
                    return;
                }

                if (_req.Method.Equals("GET"))
                {
                    handleGetRequest();
                }
                else if (_req.Method.Equals("POST"))
                {
                    handlePostRequest();
                }
                else if (_req.Method.Equals("HEAD"))
                {
                    handleHeadRequest();
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log("HttpProcessor", false, "processContent", "Error: " + ex.Message);
                writeFailure();
            }
        }

        /// <summary>
        /// Entry point run on a pool thread. It picks TLS or plain handling by whether a
        /// certificate was given, and logs anything that escapes as an error so the pool thread
        /// survives.
        /// </summary>
        public void process()
        {
            try
            {
                if (_isHttps)
                {
                    processHttps();
                }
                else
                {
                    processHttp();
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log("HttpProcessor", true, "process", "Fatal: " + ex.Message);
            }
        }

        private void processHttps()
        {
            try
            {
                // The second argument, false, means that disposing the SslStream also disposes the
                // socket's network stream.
                using (SslStream sslStream = new SslStream(_socket.GetStream(), false))
                {
                    InputStream = sslStream;
                    SslOutputStream = sslStream;
                    bool authSuccessful = true;

                    try
                    {
                        // These timeouts are set before the handshake, so they apply to the
                        // handshake as well as to the request read and the response write.
                        sslStream.ReadTimeout = 5000;
                        sslStream.WriteTimeout = 5000;

                        // Limited to TLS 1.2 and 1.3; a client offering only older versions fails
                        // the handshake below, which is logged and gets no response.
                        SslProtocols protocols = SslProtocols.Tls12 | SslProtocols.Tls13;
                        sslStream.AuthenticateAsServer(
                            _cert,
                            clientCertificateRequired: false,
                            enabledSslProtocols: protocols,
                            checkCertificateRevocation: true);
                    }
                    catch (Exception ex)
                    {
                        EnvironmentManager.Instance.Log("HttpProcessor", false, "processHttps", "Auth exception: " + ex.ToString());
                        authSuccessful = false;
                    }

                    if (authSuccessful)
                    {
                        // The SslStream serves as both input and output with no buffering layer in
                        // between, unlike the plain path.
                        processContent();
                    }
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log("HttpProcessor", false, "processHttps", "Error: " + ex.Message);
            }
            finally
            {
                // Clearing the stream fields and closing the socket here happens on success, on
                // handshake failure and on exceptions alike, so every connection is closed once
                // its single request is done.
                InputStream = null;
                SslOutputStream = null;
                _socket?.Close();
                _socket = null;
            }
        }

        private void processHttp()
        {
            try
            {
                NetworkStream networkStream = _socket.GetStream();
                networkStream.ReadTimeout = 5000;
                networkStream.WriteTimeout = 5000;
                // Reading and writing use separate buffered wrappers over the same network stream.
                // The writer is disposed first, which flushes any remaining response bytes before
                // the streams close.
                using (Stream bufferedStream = InputStream = new BufferedStream(networkStream))
                using (StreamWriter sw = OutputStream = new StreamWriter(new BufferedStream(networkStream)))
                {
                    processContent();
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log("HttpProcessor", false, "processHttp", "Error: " + ex.Message);
            }
            finally
            {
                InputStream = null;
                OutputStream = null;
                _socket?.Close();
                _socket = null;
            }
        }

        /// <summary>
        /// Reads byte by byte up to a line feed and discards every carriage return wherever it
        /// appears. Each byte becomes one char, so non-ASCII bytes are not decoded as UTF-8.
        /// Returns null at end of stream even if part of a line was read, and throws once a line
        /// reaches _maxPostSize characters.
        /// </summary>
        public static string streamReadLine(Stream inputStream)
        {
            int data = 0;

            StringBuilder sb = new StringBuilder();
            while (true)
            {
                data = inputStream.ReadByte();
                if (data == '\n')
                    break;
                if (data == '\r')
                    continue;
                if (data == -1)
                {
                    return null;
                }
                if (sb.Length >= _maxPostSize)
                {
                    throw new Exception("http line too long");
                }
                sb.Append(Convert.ToChar(data));
            }
            return sb.ToString();
        }

        public void parseRequest()
        {
            // Null means the client closed the connection before sending anything; throwing sends
            // control to the handler in processContent.
            String request = streamReadLine(InputStream);
            if (request == null)
            {
                throw new Exception("client disconnected before request line");
            }

            // Exactly three space-separated parts are required, so a URL containing a raw space,
            // or a double space between parts, is rejected.
            string[] tokens = request.Split(' ');
            if (tokens.Length != 3)
            {
                throw new Exception("invalid http request line");
            }

            _req.Method = tokens[0];
            _req.Url = tokens[1];
            _req.ProtocolVersion = tokens[2];
        }

        public void readHeaders()
        {
            String line;
            // Reads until the blank line that ends the headers; reaching end of stream before that
            // line throws.
            while ((line = HttpProcessor.streamReadLine(InputStream)) != null)
            {
                if (line.Equals(""))
                {
                    return;
                }

                int separator = line.IndexOf(':');
                if (separator == -1)
                {
                    throw new Exception("invalid http header line:" + line);
                }

                // The name is kept as sent, neither trimmed nor case-folded, and the dictionary
                // compares names case-sensitively. So handlePostRequest and CheckAuth find only
                // the exact spellings Content-Length and Authorization. A repeated header keeps
                // its last value.
                String name = line.Substring(0, separator);
                String value = line.Substring(separator + 1).Trim();

                _req.Headers[name] = value;
            }
            throw new Exception("client disconnected during headers");
        }

        private void handleGetRequest()
        {
            _server.handleGETRequest(this);
        }

        /// <summary>
        /// HEAD gets the same bare 200 header block that SimpleHttpServer gives GET, without
        /// calling the server.
        /// </summary>
        private void handleHeadRequest()
        {
            writeSuccess();
        }

        private void handlePostRequest()
        {
            if (!_req.Headers.ContainsKey("Content-Length"))
            {
                // This simple HTTP server does not support chunked or keep-alive requests. There is no need to support them,
                // because the server is not intended to be used by web browsers, just by automations.
                throw new Exception("POST without Content-Length is not supported");
            }

            // A non-numeric value throws here and ends as a 404 through processContent.
            int contentLen = Convert.ToInt32(_req.Headers["Content-Length"]);
            if (contentLen < 0 || contentLen > _maxPostSize)
            {
                throw new Exception(string.Format("POST Content-Length {0} out of range (max {1})", contentLen, _maxPostSize));
            }

            // Reads exactly contentLen bytes in chunks of at most BUF_SIZE: for 10000 bytes, reads
            // of up to 4096, 4096 and 1808. A read returning 0 means the client closed early, and
            // bytes beyond Content-Length are not read.
            using (var ms = new System.IO.MemoryStream())
            {
                byte[] buf = new byte[BUF_SIZE];
                int toRead = contentLen;
                while (toRead > 0)
                {
                    int n = InputStream.Read(buf, 0, Math.Min(BUF_SIZE, toRead));
                    if (n == 0)
                    {
                        throw new Exception("client disconnected during post");
                    }

                    toRead -= n;
                    ms.Write(buf, 0, n);
                }

                ms.Seek(0, System.IO.SeekOrigin.Begin);
                // The body is read as UTF-8 unless a byte order mark says otherwise. leaveOpen is
                // true, so the MemoryStream is disposed by its own using block rather than by the
                // reader.
                using (StreamReader reader = new StreamReader(ms, Encoding.UTF8, true, BUF_SIZE, true))
                {
                    _server.handlePOSTRequest(this, reader);
                }
            }
        }

        /// <summary>
        /// Accepts only the Basic scheme, with the prefix matched case-insensitively. The decoded
        /// text is split at the first colon, so a password may itself contain colons. Invalid
        /// Base64 or a missing colon yields false.
        /// </summary>
        private bool CheckAuth()
        {
            string authHeader;
            if (!_req.Headers.TryGetValue("Authorization", out authHeader) || string.IsNullOrEmpty(authHeader))
                return false;
            if (authHeader.Length <= "Basic ".Length || !authHeader.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            try
            {
                string encoded = authHeader.Substring("Basic ".Length).Trim();
                string decoded = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
                int colon = decoded.IndexOf(':');
                if (colon < 0) return false;
                string username = decoded.Substring(0, colon);
                string password = decoded.Substring(colon + 1);
                return username == _authUsername && password == _authPassword;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a 401 with a Basic challenge and an empty body. On the plain path the text goes
        /// through the StreamWriter; on HTTPS it goes as UTF-8 bytes straight to the SslStream.
        /// </summary>
        public void writeUnauthorized()
        {
            StringWriter sw = new StringWriter();
            sw.WriteLine("HTTP/1.1 401 Unauthorized");
            sw.WriteLine("WWW-Authenticate: Basic realm=\"LPR\"");
            sw.WriteLine("Content-Length: 0");
            sw.WriteLine("Connection: close");
            sw.WriteLine("");
            byte[] data = Encoding.UTF8.GetBytes(sw.ToString());
            if (_isHttps)
            {
                if (SslOutputStream != null && SslOutputStream.CanWrite)
                {
                    SslOutputStream.Write(data);
                    SslOutputStream.Flush();
                }
            }
            else if (OutputStream != null)
            {
                OutputStream.Write(sw.ToString());
                OutputStream.Flush();
            }
        }

        /// <summary>
        /// Writes only the status line and headers, with no body and no Content-Length; the client
        /// finds the end of the response when the connection closes.
        /// </summary>
        public void writeSuccess()
        {
            if (_isHttps)
            {
                if (SslOutputStream != null && SslOutputStream.CanWrite)
                {
                    StringWriter sw = new StringWriter();
                    sw.WriteLine("HTTP/1.1 200 OK");
                    sw.WriteLine("Content-Type: text/html");
                    sw.WriteLine("Connection: close");
                    sw.WriteLine("");
                    byte[] data = Encoding.UTF8.GetBytes(sw.ToString());
                    SslOutputStream.Write(data);
                    SslOutputStream.Flush();
                }
            }
            else
            {
                if (OutputStream != null)
                {
                    OutputStream.WriteLine("HTTP/1.1 200 OK");
                    OutputStream.WriteLine("Content-Type: text/html");
                    OutputStream.WriteLine("Connection: close");
                    OutputStream.WriteLine("");
                    OutputStream.Flush();
                }
            }
        }

        /// <summary>
        /// Used for every failure in processContent, so malformed requests, oversized bodies and
        /// handler exceptions all appear to the client as a 404.
        /// </summary>
        public void writeFailure()
        {
            if (_isHttps)
            {
                if (SslOutputStream != null && SslOutputStream.CanWrite)
                {
                    StringWriter sw = new StringWriter();
                    sw.WriteLine("HTTP/1.1 404 File not found");
                    sw.WriteLine("Connection: close");
                    sw.WriteLine("");
                    byte[] data = Encoding.UTF8.GetBytes(sw.ToString());
                    SslOutputStream.Write(data);
                    SslOutputStream.Flush();
                }
            }
            else
            {
                if (OutputStream != null)
                {
                    OutputStream.WriteLine("HTTP/1.1 404 File not found");
                    OutputStream.WriteLine("Connection: close");
                    OutputStream.WriteLine("");
                    OutputStream.Flush();
                }
            }
        }
    }
    /// <summary>
    /// Base class owning the listener and the accept loop; subclasses supply what GET and POST do.
    /// </summary>
    public abstract class HttpServer
    {
        protected int _port;
        protected TcpListener _listener;
        protected X509Certificate2 _cert;
        /// <summary>
        /// Cleared by Stop to end RunLoop.
        /// </summary>
        protected bool _isActive = true;

        private const string DEFAULT_CERT_FILE = "CameraLPRCa.pfx";
        private const string DEFAULT_CERT_PASSWORD = "<CERT_PASSWORD>";

        private static string _certFile = DEFAULT_CERT_FILE;
        private static string _certPassword = DEFAULT_CERT_PASSWORD;

        /// <summary>
        /// Blank names are ignored. The file is resolved next to the executing assembly when
        /// LoadCert runs, so this must be called before StartListener to take effect.
        /// </summary>
        public static void SetCertFile(string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
                _certFile = name;
        }

        /// <summary>
        /// Empty values are ignored and the current password stays.
        /// </summary>
        public static void SetCertPassword(string password)
        {
            if (!string.IsNullOrEmpty(password))
                _certPassword = password;
        }

        public HttpServer(int port)
        {
            _port = port;
        }

        public abstract void handleGETRequest(HttpProcessor p);

        public abstract void handlePOSTRequest(HttpProcessor p, StreamReader inputData);

        /// <summary>
        /// Loads the certificate first, so a missing or unreadable certificate throws
        /// InvalidOperationException before any port is bound. Binding to the IPv6 any address with
        /// DualMode also accepts IPv4 clients, as mapped addresses, on the same port. RunLoop must
        /// be called afterwards to serve requests.
        /// </summary>
        public void StartListener(bool isHttps)
        {
            _cert = null;

            if (isHttps)
            {
                _cert = LoadCert();
            }

            _listener = new TcpListener(IPAddress.IPv6Any, _port);
            _listener.Server.DualMode = true;
            _listener.Start();
            EnvironmentManager.Instance.Log("HttpServer", false, "StartListener",
                string.Format("listening [::]:{0} (DualMode)", _port));
        }

        /// <summary>
        /// Check if a TCP port is free by trying to bind a dual-mode IPv6 socket on [::]:port.
        /// If any existing listener (IPv4 or IPv6) owns the port, Bind will throw SocketException.
        /// </summary>
        public static bool IsPortAvailable(int port)
        {
            try
            {
                // The probe socket is released when the using block ends, so true only means the
                // port was free at that moment.
                using (var probe = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp))
                {
                    // Windows: SO_EXCLUSIVEADDRUSE prevents another socket from binding to same port (even with SO_REUSEADDR).
                    probe.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, true);
                    // Turning IPv6Only off makes the bind cover IPv4 as well, matching how
                    // StartListener binds, so an IPv4-only listener on the port also makes this
                    // return false.
                    probe.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
                    probe.Bind(new IPEndPoint(IPAddress.IPv6Any, port));
                }
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Blocks the calling thread until Stop. Each accepted client is handed to a pool thread,
        /// so a slow client does not hold up accepting the next one. The minimum worker count is
        /// raised to at least 200 so that, when many connections arrive, the pool starts threads up
        /// to that number without its usual ramp-up delay.
        /// </summary>
        public void RunLoop()
        {
            // Bump ThreadPool min threads for higher concurrency
            int minW, minIO;
            System.Threading.ThreadPool.GetMinThreads(out minW, out minIO);
            int targetMinW = Math.Max(200, minW);
            System.Threading.ThreadPool.SetMinThreads(targetMinW, minIO);
            EnvironmentManager.Instance.Log("HttpServer", false, "RunLoop",
                string.Format("ThreadPool configured: MinWorkerThreads={0}, IOThreads={1}", targetMinW, minIO));

            // Use warning level instead of exception level so that Accept failures don't trigger alarms
            while (_isActive)
            {
                TcpClient s = null;
                try
                {
                    s = _listener.AcceptTcpClient();
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log("HttpServer", false, "RunLoop", "Accept error: " + ex.Message);
                }

                if (s != null)
                {
                    HttpProcessor processor = new HttpProcessor(s, this, _cert);
                    System.Threading.ThreadPool.QueueUserWorkItem(_ => processor.process());
                }
                else
                {
                    // After an accept failure the loop pauses 1 ms and checks _isActive again.
                    // After Stop, closing the listener makes AcceptTcpClient throw, and the
                    // cleared flag ends the loop.
                    System.Threading.Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Clears the flag before closing the listener, so the accept failure this causes ends
        /// RunLoop instead of being retried; connections already queued still finish.
        /// </summary>
        public void Stop()
        {
            _isActive = false;
            try
            {
                EnvironmentManager.Instance.Log("HttpServer", false, "Stop", string.Format("port:{0}", _port));
                _listener?.Server.Close();
                _listener?.Stop();
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log("HttpServer", false, "Stop", "Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks that the file exists and that a password is set before loading, so the log names
        /// the exact cause. Every failure is rethrown as InvalidOperationException, and a load
        /// failure keeps the original exception as its inner one.
        /// </summary>
        private X509Certificate2 LoadCert()
        {
            string certPath = System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                _certFile);

            if (!System.IO.File.Exists(certPath))
            {
                string msg = "Certificate file not found: " + certPath;
                EnvironmentManager.Instance.Log("HttpServer", false, "LoadCert", msg);
                throw new InvalidOperationException(msg);
            }
            if (string.IsNullOrEmpty(_certPassword))
            {
                string msg = "Certificate password is not configured (cert file: " + _certFile + ")";
                EnvironmentManager.Instance.Log("HttpServer", false, "LoadCert", msg);
                throw new InvalidOperationException(msg);
            }
            try
            {
                var certificate = new X509Certificate2(certPath, _certPassword);
                EnvironmentManager.Instance.Log("HttpServer", false, "LoadCert", "Certificate loaded: " + _certFile);
                return certificate;
            }
            catch (Exception ex)
            {
                string msg = "Failed to load certificate '" + _certFile + "': " + ex.Message;
                EnvironmentManager.Instance.Log("HttpServer", false, "LoadCert", msg);
                throw new InvalidOperationException(msg, ex);
            }
        }
    }

    /// <summary>
    /// Concrete server that answers GET with 200 and passes each POST body, together with its
    /// parsed request, to the handler given at construction.
    /// </summary>
    internal class SimpleHttpServer : HttpServer
    {
        private PostDataHandler _postDataHandler;

        public SimpleHttpServer(int port, PostDataHandler handler)
            : base(port)
        {
            _postDataHandler = handler;
        }

        public override void handleGETRequest(HttpProcessor p)
        {
            p.writeSuccess();
        }

        /// <summary>
        /// The whole body is read into one string before the handler runs. A null handler still
        /// gets a 200, while an exception from the handler propagates and is answered with a 404.
        /// </summary>
        public override void handlePOSTRequest(HttpProcessor p, StreamReader inputData)
        {
            string data = inputData.ReadToEnd();
            if (_postDataHandler != null)
            {
                _postDataHandler(p.Req, data);
            }
            p.writeSuccess();
        }
    }
}
