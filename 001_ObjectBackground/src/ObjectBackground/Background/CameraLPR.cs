/*
 * Runs the HTTP or HTTPS listener that receives licence plate posts from cameras and hands them on
 * for processing. Start reads the saved plugin settings, or falls back to a default port chosen by
 * VersionInfo.r_oem, and then applies the optional CameraLPRConfig.json options. It then starts a
 * SimpleHttpServer whose blocking RunLoop runs on its own background thread. Later, SetConfig
 * swaps the running listener under a lock and rolls back to the previous port, protocol and enable
 * state if the new one fails to start. Incoming requests reach handlePostData, which passes on
 * only bodies posted to /lpr to MessageHandler.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using VideoOS.Platform.JsonHandling;

namespace ObjectBackground.Background
{
    public class CameraLPR
    {
        /// <summary>
        /// Single shared instance, created in the plugin definition's static constructor;
        /// handlePostData and ConfigAssistant read its flags through it.
        /// </summary>
        public static CameraLPR Instance;

        /// <summary>
        /// Logging switches loaded from CameraLPRConfig.json; each becomes true only when its JSON
        /// value is exactly 1, and keeps its previous value (false at first) when the file is
        /// missing.
        /// </summary>
        public bool LogConfigChange = false;
        public bool LogInvalidUrl = false;
        public bool LogInvalidEvent = false;
        public bool LogInvalidMac = false;
        public bool LogInvalidPlate = false;
        public bool LogPostEvent = false;

        /// <summary>
        /// Snapshot switches, read from the same file with the same exactly-1 rule.
        /// </summary>
        public bool PostFullSnap = false;
        public bool PostVehicleSnap = false;
        public bool PostPlateSnap = false;

        public bool LprSupportIPv6 = false;

        /// <summary>
        /// Thread running the current server's RunLoop; RunHttp sets it to null when the loop
        /// returns.
        /// </summary>
        System.Threading.Thread _threadHttp = null;

        /// <summary>
        /// Null whenever no listener is running, which is what makes StartListeners build a fresh
        /// server bound to the current port.
        /// </summary>
        SimpleHttp.SimpleHttpServer _simpleServerHttp = null;

        /// <summary>
        /// Serialises SetConfig calls so two reconfigurations cannot stop and start listeners at
        /// the same time.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Settings of the listener that is meant to be running; SetConfig compares its arguments
        /// with these three to choose between a credentials-only update and a restart, and the
        /// failure paths reset them to 0/false.
        /// </summary>
        private int _currentPort = 0;
        private bool _currentUseHttps = false;
        private bool _currentEnable = false;

        public void Start()
        {
            try
            {
                VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "Start", "", null);

                // A null result means no saved settings exist yet, so defaults are used and
                // LoadOperationalConfig may replace the port and save it.
                var config = RalvaRio.Common.MsPluginPropItem.Load();
                try
                {
                    if (config == null)
                    {
                        // Example: r_oem 0 gives port 41443, 1 gives 42443 and any other value
                        // 49443; HTTPS and the listener are switched on and no credentials are set
                        // on this path.
                        switch (VersionInfo.r_oem)
                        {
                            case 0:
                                _currentPort = 41443;
                                break;
                            case 1:
                                _currentPort = 42443;
                                break;
                            default:
                                _currentPort = 49443;
                                break;
                        }
                        _currentUseHttps = true;
                        _currentEnable = true;
                    }
                    else
                    {
                        if (!config.LprEnable) // only LPR user enable camera setting options
                        {
                            VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "Start", "LPR not enabled", null);
                            // Returning here still runs the finally block, so operational options
                            // are loaded even though no listener starts.
                            return;
                        }
                        _currentPort = config.Port;
                        _currentUseHttps = config.UseHttps;
                        _currentEnable = config.LprEnable;
                        SimpleHttp.HttpProcessor.SetAuthCredentials(config.LprUserName, config.LprPassword);
                    }
                }
                finally
                {
                    // Runs on every path, including the early return above; it may overwrite
                    // _currentPort when config is null, which is why the port range is checked
                    // only afterwards.
                    LoadOperationalConfig(config);
                }

                // Example: a saved Port of 0 or 70000 is logged and no listener starts, while the
                // fields keep that value.
                if (_currentPort < 1 || _currentPort > 65535)
                {
                    VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "Start", string.Format("Invalid port {0}, not starting", _currentPort), null);
                    return;
                }
                StartListeners();
            }
            catch (Exception ex)
            {
                VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), true, "Start", "Error: " + ex.Message, null);
                // After any failure the state reads as nothing running, so a later SetConfig with
                // real settings counts as a change and starts a listener.
                _currentPort = 0;
                _currentUseHttps = false;
                _currentEnable = false;
            }
        }

        /// <summary>
        /// Returns null on success or a message saying why the settings were refused or failed.
        /// Example: with 41443/HTTPS/enabled running, passing the same three values only swaps
        /// credentials; passing port 42000 checks that port is free, stops the old server and
        /// starts a new one, and on failure restores 41443 and restarts it.
        /// </summary>
        public string SetConfig(int port, bool useHttps, bool enable, string username, string password)
        {
            lock (_lock)
            {
                if (enable == _currentEnable && useHttps == _currentUseHttps && port == _currentPort)
                {
                    SimpleHttp.HttpProcessor.SetAuthCredentials(username, password);
                    VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "SetConfig",
                        "Auth-only update (no restart needed)", null);
                    return null;
                }

                // save config versions
                int oldPort = _currentPort;
                bool oldHttps = _currentUseHttps;
                bool oldEnable = _currentEnable;

                // A missing or unparsable port arrives as 0, which StartListeners would skip, so it
                // is refused before the running listener is stopped.
                if (enable && port <= 0)
                    return "Invalid port.";

                // Availability is checked only when the port changes, since an unchanged port is
                // still held by the running listener.
                if (enable && oldPort != port && !SimpleHttp.HttpServer.IsPortAvailable(port))
                    return "Port is already in use.";

                // From here the old listener is gone, so every later exit either starts the new
                // one or restores and restarts the old one.
                StopListeners();

                _currentPort = port;
                _currentUseHttps = useHttps;
                _currentEnable = enable;

                // Disabling stops the listener and returns without touching the credentials.
                if (!enable)
                {
                    return null;
                }

                try
                {
                    StartListeners();
                    // Credentials change only after StartListeners succeeds; if it throws they
                    // stay as they were.
                    SimpleHttp.HttpProcessor.SetAuthCredentials(username, password);
                    VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "SetConfig",
                        string.Format("Restarted: port={0} https={1}", port, useHttps), null);
                    return null;
                }
                catch (Exception ex)
                {
                    VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), true, "SetConfig",
                        "Restart failed: " + ex.Message, null);
                    // Drops any server the failed start left behind before the old settings are
                    // put back.
                    StopListeners();
                    _currentPort = oldPort;
                    _currentUseHttps = oldHttps;
                    _currentEnable = oldEnable;
                    if (oldEnable)
                    {
                        try
                        {
                            StartListeners();
                        }
                        catch (Exception ex2)
                        {
                            VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), true, "SetConfig",
                                "Recall StartListeners failed: " + ex2.Message, null);
                            // If the old listener cannot be restarted either, the state becomes
                            // nothing running, and the returned message still names the new port's
                            // error.
                            _currentPort = 0;
                            _currentUseHttps = false;
                            _currentEnable = false;
                        }
                    }
                    return string.Format("Failed to start LPR listener on port {0}: {1}", port, ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads CameraLPRConfig.json from the folder holding this assembly and applies its
        /// logging, snapshot, rate-limit, post-size, IPv6 and certificate options. A missing file
        /// leaves every option unchanged. Any exception is logged as non-error and swallowed, so
        /// options set before the failure stay applied and Start carries on.
        /// </summary>
        private void LoadOperationalConfig(RalvaRio.Common.MsPluginPropItem config)
        {
            try
            {
                string assemblyPath = Assembly.GetExecutingAssembly().Location;
                string directoryPath = Path.GetDirectoryName(assemblyPath);
                string configFilePath = Path.Combine(directoryPath, "CameraLPRConfig.json");

                // Read all content from the JSON file
                if (!File.Exists(configFilePath))
                {
                    VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "Start",
                        configFilePath + " not found, using defaults", null);
                    return;
                }
                string jsonContent = File.ReadAllText(configFilePath);
                ElementList lprConfig = new JsonReader(jsonContent).Parse();

                if (config == null)
                {
                    int port = lprConfig.GetIntElementValue("httpsPort");
                    // Only a port in 1..65535 is used; otherwise the r_oem default chosen in Start
                    // remains and nothing is saved.
                    if (1 <= port && port <= 65535)
                    {
                        VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "Start",
                            string.Format("use httpsPort:{0}", port), null);
                        _currentPort = port;
                        RalvaRio.Common.MsPluginPropItem.New(port);
                    }
                }

                LogConfigChange = lprConfig.GetIntElementValue("logConfigChange") == 1;
                LogInvalidUrl = lprConfig.GetIntElementValue("logInvalidUrl") == 1;
                LogInvalidEvent = lprConfig.GetIntElementValue("logInvalidEvent") == 1;
                LogInvalidMac = lprConfig.GetIntElementValue("logInvalidMac") == 1;
                LogInvalidPlate = lprConfig.GetIntElementValue("logInvalidPlate") == 1;
                LogPostEvent = lprConfig.GetIntElementValue("logPostEvent") == 1;

                PostFullSnap = lprConfig.GetIntElementValue("postFullSnap") == 1;
                PostVehicleSnap = lprConfig.GetIntElementValue("postVehicleSnap") == 1;
                PostPlateSnap = lprConfig.GetIntElementValue("postPlateSnap") == 1;

                LprSupportIPv6 = lprConfig.GetIntElementValue("lprSupportIPv6") == 1;

                int rateLimit = lprConfig.GetIntElementValue("rateLimitPerMin");
                int maxPostSize = lprConfig.GetIntElementValue("maxPostSizeKB");
                SimpleHttp.HttpProcessor.SetRateLimit(rateLimit);
                // The file gives kilobytes; for example maxPostSizeKB 512 becomes 524288 bytes.
                SimpleHttp.HttpProcessor.SetMaxPostSize(maxPostSize * 1024);

                // Load cert if configured
                string certFile = lprConfig.GetStringElementValue("certFileName");
                string certPassword = lprConfig.GetStringElementValue("certPassword");
                // Both setters are called only when the file name is non-blank and the password
                // non-empty; otherwise neither is called.
                if (!string.IsNullOrWhiteSpace(certFile) && !string.IsNullOrEmpty(certPassword))
                {
                    SimpleHttp.HttpServer.SetCertFile(certFile);
                    SimpleHttp.HttpServer.SetCertPassword(certPassword);
                }
            }
            catch (Exception ex)
            {
                VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "Start",
                    "Error loading CameraLPRConfig.json: " + ex.ToString(), null);
            }
        }

        /// <summary>
        /// Does nothing for a port of 0 or less. Builds a server only when none exists and starts
        /// it on the calling thread, so an exception from StartListener reaches the caller before
        /// any thread is made. The blocking loop then goes to a background thread, which does not
        /// keep the process alive.
        /// </summary>
        private void StartListeners()
        {
            if (_currentPort <= 0)
                return;

            if (_simpleServerHttp == null)
                _simpleServerHttp = new SimpleHttp.SimpleHttpServer(_currentPort, handlePostData);
            _simpleServerHttp.StartListener(_currentUseHttps);

            // The thread runs the server it was started for: a stop right after this start nulls
            // the field before the thread may have read it.
            var server = _simpleServerHttp;
            _threadHttp = new System.Threading.Thread(new System.Threading.ThreadStart(() => RunHttp(server)));
            _threadHttp.Name = "CameraLPR Background Thread";
            _threadHttp.IsBackground = true;
            _threadHttp.Start();
        }

        /// <summary>
        /// Stops and drops the current server, then sleeps 100 ms on the calling thread even when
        /// nothing was running.
        /// </summary>
        private void StopListeners()
        {
            _simpleServerHttp?.Stop();
            _simpleServerHttp = null;
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Stops the listener but leaves the settings fields unchanged.
        /// </summary>
        public void Close()
        {
            VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "Close", "", null);
            StopListeners();
        }

        /// <summary>
        /// Blocks in the given server's RunLoop on the background thread and sets _threadHttp to
        /// null once the loop returns.
        /// </summary>
        void RunHttp(SimpleHttp.SimpleHttpServer server)
        {
            VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "RunHttp", "Now starting...", null);

            server.RunLoop();

            VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "RunHttp", "Now stopping...", null);
            _threadHttp = null;
        }

        /// <summary>
        /// Callback the server invokes for each request with its body. The URL must equal /lpr
        /// ignoring case; other URLs are dropped and are logged only when LogInvalidUrl is on.
        /// </summary>
        void handlePostData(SimpleHttp.HttpReq req, string data)
        {
            if (req.Url.ToLower() == "/lpr")
            {
                HandlePostLpr(req, data);
                return;
            }
            if (Instance.LogInvalidUrl)
            {
                VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "handlePostData", 
                    string.Format("LogInvalidUrl:{0} HTTPS:{1} REMOTE:{2} Method:{3}", req.Url, req.IsHttps, req.RemoteEndPoint, req.Method), null);
            }
        }

        /// <summary>
        /// A null or empty body is logged and ignored; any other body goes whole to
        /// MessageHandler.HandleMessage.
        /// </summary>
        void HandlePostLpr(SimpleHttp.HttpReq req, string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(CameraLPR), false, "HandlePostLpr", "empty data", null);
                return;
            }

            MessageHandler.HandleMessage(data);
        }
    }
}
