/*
 * Keeps a lock-guarded view of the recording servers' cameras and keeps one stored config item per
 * camera whose hardware model contains ManufacturerName in step with the VMS configuration. Load
 * reads the stored items, walks every recording server's hardware into server Items with MsCam
 * children (reusing cached MsCam objects), and creates, updates or deletes stored items to match.
 * With init it marks cameras "connecting"; otherwise it starts Check, which probes matching
 * cameras over HTTP in parallel, rebuilds the camera dictionary, prunes items for admins and can
 * probe menu support. _allMsCams and _allMsCamItems are replaced whole under _allMsCamsLock, so
 * readers take the reference under the lock and iterate it afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using static RalvaRio.Common;
using ObjectMetadata.Admin;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.JsonHandling;

namespace ObjectMetadata.Background
{
    internal class DeviceAssistant
    {
        /// <summary>
        /// Never assigned in this class; code that sets it shares one set of caches through it.
        /// </summary>
        public static DeviceAssistant Instance;
        private bool _isAdmin = false;
        private List<Item> _allSvrs = null;
        /// <summary>
        /// Keyed by camera Guid and kept across loads, so a camera keeps the same MsCam object,
        /// with its Status, MsType and firmware fields, when servers are reloaded; only LoadAllSvrs
        /// touches it, outside the lock.
        /// </summary>
        private Dictionary<Guid, MsCam> _cachedMsCams = new Dictionary<Guid, MsCam>();
        private Task _task = null;
        /// <summary>
        /// Stored config items, looked up everywhere by the camera's FQID.ObjectId; each change
        /// reloads the whole dictionary with MsCamItem.LoadAll rather than editing it.
        /// </summary>
        private Dictionary<Guid, MsCamItem> _allMsCamItems = null;
        /// <summary>
        /// Null until Load(true) or a Check run finishes; ToItems and ToCams read it without a null
        /// test, so they need it set first.
        /// </summary>
        private Dictionary<Guid, MsCam> _allMsCams = null;
        private readonly object _allMsCamsLock = new object();

        public bool IsAdmin { get { return _isAdmin; } set { _isAdmin = value; } }
        public List<Item> AllSvrs { get { return _allSvrs; } }
        /// <summary>
        /// The caller receives the shared dictionary itself, not a copy; the lock only orders the
        /// read of the reference.
        /// </summary>
        public Dictionary<Guid, MsCam> AllMsCams { get { lock (_allMsCamsLock) return _allMsCams; } }
        public Dictionary<Guid, MsCamItem> AllMsCamItems { get { lock (_allMsCamsLock) return _allMsCamItems; } }

        /// <summary>
        /// Upcasts each MsCam to Item in a new dictionary; null input gives an empty one, and keys
        /// stay unique because they come from a dictionary.
        /// </summary>
        public Dictionary<Guid, Item> ToDicItems(Dictionary<Guid, MsCam> dicMsCam)
        {
            Dictionary<Guid, Item> ret = new Dictionary<Guid, Item>();

            if (dicMsCam == null)
                return ret;

            foreach (KeyValuePair<Guid, MsCam> entry in dicMsCam)
            {
                ret.Add(entry.Key, entry.Value);
            }

            return ret;
        }

        /// <summary>
        /// Maps each given camera by FQID.ObjectId to the instance held in _allMsCams, dropping any
        /// not there, so callers get the current objects with the latest Status; three cameras of
        /// which one failed the last Check give two Items.
        /// </summary>
        public List<Item> ToItems(List<MsCam> msCams)
        {
            Dictionary<Guid, MsCam> dicMsCams;
            lock (_allMsCamsLock)
                dicMsCams = _allMsCams;
            List<Item> itemCams = new List<Item>();

            if (msCams == null)
                return itemCams;

            foreach (MsCam cam in msCams)
            {
                MsCam realCam;
                if (dicMsCams.TryGetValue(cam.FQID.ObjectId, out realCam))
                    itemCams.Add(realCam);
            }

            return itemCams;
        }

        /// <summary>
        /// Same lookup as ToItems in the other direction: Items in, the matching current MsCam
        /// objects out, unknown ids dropped.
        /// </summary>
        public List<MsCam> ToCams(List<Item> cams)
        {
            List<MsCam> msCams = new List<MsCam>();

            if (cams == null)
                return msCams;

            Dictionary<Guid, MsCam> dicMsCams;
            lock (_allMsCamsLock)
                dicMsCams = _allMsCams;
            foreach (Item cam in cams)
            {
                MsCam realCam;
                if (dicMsCams.TryGetValue(cam.FQID.ObjectId, out realCam))
                {
                    msCams.Add(realCam);
                }
            }

            return msCams;
        }

        /// <summary>
        /// _allSvrs stays null until a Load has finished, so a null value asks the plugin for a
        /// reload.
        /// </summary>
        public void CheckInit()
        {
            if (_allSvrs == null)
                MsBackgroundPlugin.RequestReload();
        }

        /// <summary>
        /// Stored items are loaded first because LoadAllSvrs compares cameras against them and
        /// SyncCam in the init branch keeps only cameras that have one.
        /// </summary>
        public void Load(bool init)
        {
            Dictionary<Guid, MsCamItem> allMsCamItems = MsCamItem.LoadAll();
            lock (_allMsCamsLock)
                _allMsCamItems = allMsCamItems;
            // load servers
            List<Item> allSvrs = LoadAllSvrs();
            // Assigned without the lock; Check takes its own copy of this reference before
            // iterating.
            _allSvrs = allSvrs;

            if (init)
            {
                Dictionary<Guid, MsCam> dicCams = new Dictionary<Guid, MsCam>();

                foreach (Item svr in allSvrs)
                {
                    foreach (Item itemCam in svr.GetChildren())
                    {
                        if (itemCam is MsCam cam)
                        {
                            // Guards against one camera id reached twice, since Add would throw on
                            // a duplicate key.
                            if (dicCams.ContainsKey(cam.FQID.ObjectId))
                                continue;
                            // No HTTP probe on init: SyncCam sets "connecting" and keeps the
                            // camera only when it has a stored item, whatever its model.
                            if (SyncCam(cam, "connecting"))
                                dicCams.Add(cam.FQID.ObjectId, cam);
                        }
                    }
                }
        
                lock (_allMsCamsLock)
                    _allMsCams = dicCams;
            }
            else
                Check(true);            
        }

        public void Check(bool checkAction = false)
        {
            // Nothing to probe before a Load has built the server list.
            if (_allSvrs == null)
                return;

            if (_task != null && !_task.IsCompleted)
                return;

            // Only one check runs at a time: later calls return at once while _task runs (a run
            // that ends before _task is assigned, or throws, leaves it set but completed), so a call
            // made during a run is dropped rather than queued.
            _task = Task.Run(async () =>
            {
                // A local copy, so a Load that replaces _allSvrs during the run does not change
                // the list being walked.
                List<Item> allSvrs = _allSvrs;
                ConcurrentDictionary<Guid, MsCam> dicCam = new ConcurrentDictionary<Guid, MsCam>();
                List<Task> tasks = new List<Task>();
                foreach (Item svr in allSvrs)
                {
                    foreach (Item itemCam in svr.GetChildren())
                    {
                        if (itemCam is MsCam cam)
                        {
                            // Unlike Load(true), only cameras whose hardware model contains
                            // ManufacturerName are probed, so others drop out of _allMsCams after
                            // a Check.
                            if (cam.Model.Contains(ManufacturerName))
                            {
                                tasks.Add(Task.Run(async () =>
                                {
                                    // CheckCamValid is also true for offline, timed-out or
                                    // unauthorized cameras that have a stored item, so dicCam
                                    // holds cameras with items that were not rejected, not only
                                    // reachable ones.
                                    if (await CheckCamValid(cam))
                                        dicCam.TryAdd(cam.FQID.ObjectId, cam);
                                }));
                            }
                        }
                    }
                }

                await Task.WhenAll(tasks);

                lock (_allMsCamsLock)
                {
                    // A fresh plain dictionary replaces the old one whole, so readers holding the
                    // old reference are not disturbed.
                    _allMsCams = new Dictionary<Guid, MsCam>(dicCam);

                    if (_isAdmin)
                    {
                        Dictionary<Guid, MsCamItem> curItems = _allMsCamItems;
                        bool reload = false;
                        // Delete removes the stored config item, not the dictionary entry, so
                        // enumerating curItems stays valid; the dictionary is reloaded afterwards.
                        foreach (KeyValuePair<Guid, MsCamItem> entry in curItems)
                        {
                            // An item whose camera was not kept (removed, model changed, rejected
                            // by the probe) is deleted; only admins do this.
                            if (!dicCam.ContainsKey(entry.Value.CameraId))
                            {
                                entry.Value.Delete();
                                reload = true;
                            }
                        }

                        if (reload)
                            _allMsCamItems = MsCamItem.LoadAll();
                    }
                }

                // Menu probing uses the _allMsCams just built, so it sees only cameras kept by
                // this run.
                if (checkAction)
                    await startCheckCamAction();

                _task = null;
            });
        }

        /// <summary>
        /// Builds one server Item per recording server with FQID kind Server, holding an MsCam
        /// child for every camera of its hardware, and reconciles each matching camera with its
        /// stored item on the way; the items are reloaded once at the end if anything was saved or
        /// deleted.
        /// </summary>
        private List<Item> LoadAllSvrs()
        {
            bool hasChg = false;
            Dictionary<Guid, MsCamItem> oldCamItems;
            lock (_allMsCamsLock)
                oldCamItems = _allMsCamItems;
            List<Item> findSvrs = new List<Item>();

            foreach (RecordingServer svr in new RecordingServerFolder().RecordingServers)
            {
                // The server FQID has Guid.Empty as parent; each camera FQID below uses this
                // server's ObjectId as its parent.
                FQID fqidSvr = new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, svr.Guid, FolderType.SystemDefined, Kind.Server);
                List<MsCam> findCams = new List<MsCam>();
                foreach (Hardware hardware in svr.HardwareFolder.Hardwares)
                {
                    string address = hardware.Address;
                    string mac = "";
                    string pwd = "";
                    // Reading the password can throw; it then stays empty and a stored password
                    // can take its place further down.
                    try
                    {
                        pwd = hardware.ReadPasswordHardware().GetProperty("Password");
                    }
                    catch (Exception)
                    {

                    }

                    // Each child item overwrites mac, so the last one wins; an HTTPS-enabled child
                    // rebuilds the address as https with the same host and HttpSPort as port,
                    // dropping any path.
                    foreach (var driverSettings in hardware.HardwareDriverSettingsFolder.HardwareDriverSettings)
                    {
                        foreach (var childItem in driverSettings.HardwareDriverSettingsChildItems)
                        {
                            mac = childItem.GetProperty("MacAddress");

                            if (childItem.GetProperty("HttpSEnabled") == "Yes")
                            {
                                Uri uri = new Uri(address);

                                string httpsPort = childItem.GetProperty("HttpSPort");
                                address = "https://" + uri.Host + ":" + httpsPort + "/";
                            }
                        }
                    }

                    foreach (Camera camera in hardware.CameraFolder.Cameras)
                    {
                        Guid guidCam = camera.Guid;
                        // Reused objects keep their probe results; only the name and the VMS
                        // fields below are refreshed.
                        if (!_cachedMsCams.TryGetValue(guidCam, out MsCam msCam))
                        {
                            msCam = new MsCam(
                                new FQID(EnvironmentManager.Instance.MasterSite.ServerId, fqidSvr.ObjectId, guidCam, FolderType.No, Kind.Camera),
                                camera.Name);
                            // Defaults for a newly seen camera; the probes fill Status, CurModel
                            // and CurFirmware later.
                            msCam.Status = string.Empty;
                            msCam.RawIdx = -1;
                            msCam.CurModel = string.Empty;
                            msCam.CurFirmware = string.Empty;
                            msCam.UpgradeUrl = string.Empty;
                            msCam.HasChildren = HasChildren.No;
                            msCam.HasRelated = HasRelated.No;
                            _cachedMsCams[guidCam] = msCam;
                        }
                        else
                            msCam.Name = camera.Name;

                        msCam.HwId = hardware.Id;
                        msCam.Address = address;
                        msCam.Model = hardware.Model;
                        msCam.UserName = hardware.UserName;
                        msCam.Password = pwd;
                        msCam.MacAddress = mac;
                        // With a stored item and a matching model the item is refreshed; with an
                        // item but another model it is deleted; with no item and a matching model
                        // one is created; other cameras get no item but are still listed.
                        if (oldCamItems.TryGetValue(msCam.FQID.ObjectId, out MsCamItem cfgItem))
                        {
                            if (msCam.Model.Contains(ManufacturerName))
                            {
                                // An unreadable VMS password falls back to the stored one, so the
                                // camera can still be probed.
                                if (string.IsNullOrEmpty(pwd))
                                    msCam.Password = cfgItem.Password;
                                
                                msCam.MenuDirs = cfgItem.MenuDirs ?? string.Empty;
                                // Written under the lock because SyncCamValid sets MsType there
                                // too.
                                lock (_allMsCamsLock)
                                    msCam.MsType = cfgItem.MsType ?? string.Empty;
                                // IsItemSame does not compare MenuDirs or MsType, so those alone
                                // never trigger a save here.
                                if (!IsItemSame(msCam, cfgItem))
                                {
                                    hasChg = true;
                                    SaveToCamItem(msCam, cfgItem);
                                }
                            }
                            else
                            {
                                hasChg = true;
                                cfgItem.Delete();
                            }
                        }
                        else if (msCam.Model.Contains(ManufacturerName))
                        {
                            hasChg = true;
                            cfgItem = MsCamItem.NewItem(camera.Name);
                            SaveToCamItem(msCam, cfgItem);
                        }

                        findCams.Add(msCam);
                    }
                }

                Item item = new Item(fqidSvr, svr.Name);
                item.SetChildren(findCams.ConvertAll<Item>(c => { return c; }));
                findSvrs.Add(item);
            }

            if (hasChg)
            {
                lock (_allMsCamsLock)
                    _allMsCamItems = MsCamItem.LoadAll();
            }

            return findSvrs;
        }

        /// <summary>
        /// Opens the hardware through its configuration path, for example "Hardware[id]", on the
        /// current site.
        /// </summary>
        public static Hardware GetHardware(MsCam cam)
        {
            string hardwarePath = "Hardware[" + cam.HwId + "]";
            return new Hardware(EnvironmentManager.Instance.CurrentSite.ServerId, hardwarePath);
        }

        /// <summary>
        /// Returns false for null input, a missing address or user name, a bad URI, a foreign
        /// oemIndex or no CCTV or LPR support; otherwise the result of SyncCam or SyncCamValid,
        /// which also sets Status. ts of zero or less becomes 10000 ms.
        /// </summary>
        public async Task<bool> CheckCamValid(MsCam cam, int ts = 0)
        {
            if (cam == null)
                return false;

            if (string.IsNullOrEmpty(cam.Address) || string.IsNullOrEmpty(cam.UserName))
                return false;

            string address = string.Format("{0}/cgi-bin/admin/admin.cgi?action=get.system.information&format=json", cam.Address);

            try
            {
                // Validate URI format
                if (!Uri.TryCreate(address, UriKind.Absolute, out Uri uri))
                {
                    EnvironmentManager.Instance.Log("DeviceAssistant", false, "CheckCamValid", "Invalid URI format: " + address);
                    return false;
                }

                // HttpWebRequest.Timeout does not govern GetResponseAsync, so the same value also
                // drives the Task.Delay race below.
                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(uri);
                webReq.Credentials = new NetworkCredential(cam.UserName, cam.Password ?? "");
                webReq.ServerCertificateValidationCallback = CameraCertificateValidation;
                if (ts <= 0)
                    ts = 10000;
                webReq.Timeout = ts;

                // Failures come back as values: the array holds the body and null on success, or
                // null and the exception message on error.
                var requestTask = Task.Run(async () =>
                {
                    try
                    {
                        var response = await webReq.GetResponseAsync();
                        using (response)
                        using (var stream = response.GetResponseStream())
                        using (var reader = new StreamReader(stream))
                            return new string[] { reader.ReadToEnd(), null };
                    }
                    catch (Exception ex)
                    {
                        // Force cancel pending request
                        try { webReq.Abort(); } catch { }

                        return new string[] { null, $"{ex.Message}" };
                    }
                });

                var timeoutTask = Task.Delay(webReq.Timeout);
                if (await Task.WhenAny(requestTask, timeoutTask) == timeoutTask)
                {
                    EnvironmentManager.Instance.Log("DeviceAssistant", false, "CheckCamValid", "Timeout for " + cam.Address);
                    // The request still waits for the camera: it is aborted, so its connection closes.
                    webReq.Abort();
                    return SyncCam(cam, "offline");
                }

                var result = await requestTask;
                string error = result[1];
                if (error != null)
                {
                    EnvironmentManager.Instance.Log("DeviceAssistant", false, "CheckCamValid", "Request " + cam.Address + " error: " + error);
                    // A 401 response puts "(401)" in the WebException message, which is how an
                    // authentication failure is told apart.
                    if (error.Contains("401"))
                        return SyncCam(cam, "unauthorized");
                    else
                        return SyncCam(cam, "offline");
                }

                try
                {
                    JsonReader jReader = new JsonReader(result[0]);
                    ElementList jRoot = jReader.Parse();

                    // A camera reporting another oemIndex loses its stored item, whether or not
                    // the user is admin, and is dropped.
                    if (jRoot.GetIntElementValue("oemIndex") != VersionInfo.r_oem)
                    {
                        // unsupport camera
                        DelCamItem(cam);
                        return false;
                    }

                    cam.CurModel = jRoot.GetStringElementValue("model");
                    cam.CurFirmware = jRoot.GetStringElementValue("firmwareVersion");

                    // vcaSupport is tested first, so a camera supporting both is recorded as
                    // "CCTV"; with neither the method falls through to false and Status keeps its
                    // old value.
                    if (jRoot.GetIntElementValue("vcaSupport") > 0)
                        return SyncCamValid(cam, "CCTV");
                    else if (jRoot.GetIntElementValue("lprSupport") > 0)
                        return SyncCamValid(cam, "LPR");
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log("DeviceAssistant", false, "CheckCamValid",
                        string.Format("JSON parse error: {0}, JSON content: {1}", ex.Message, result[0]));
                    return SyncCam(cam, "offline");
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                EnvironmentManager.Instance.Log("DeviceAssistant", false, "CheckCamValid", "Request " + cam.Address + " error: " + err);
                if (err.Contains("401"))
                    return SyncCam(cam, "unauthorized");
                else
                    return SyncCam(cam, "offline");
            }

            return false;
        }

        /// <summary>
        /// Does nothing without a stored item; otherwise deletes it and reloads all items under the
        /// lock.
        /// </summary>
        private void DelCamItem(MsCam cam)
        {
            lock (_allMsCamsLock)
            {
                if (_allMsCamItems.TryGetValue(cam.FQID.ObjectId, out MsCamItem camItem))
                {
                    camItem.Delete();

                    _allMsCamItems = MsCamItem.LoadAll();
                }
            }
        }

        /// <summary>
        /// Marks the camera online and, unlike SyncCam, creates a stored item when none exists, so
        /// it always returns true. When the stored MsType already equals ipcType it returns early
        /// without saving.
        /// </summary>
        private bool SyncCamValid(MsCam cam, string ipcType)
        {
            cam.Status = "online";

            bool hasChg = false;
            lock (_allMsCamsLock)
            {
                // Set under the lock, where a reload sets it from the stored item, so the type saved
                // below is the one the camera reported.
                cam.MsType = ipcType;
                if (_allMsCamItems.TryGetValue(cam.FQID.ObjectId, out MsCamItem cfgItem))
                {
                    if (cfgItem.MsType != ipcType)
                        hasChg = true;
                    else
                        return true;
                }
                else 
                {
                    cfgItem = MsCamItem.NewItem(cam.Name);
                    hasChg = true;
                }

                SaveToCamItem(cam, cfgItem);
                _allMsCamItems = MsCamItem.LoadAll();
            }
            if (hasChg)
            {
                // Not awaited: the probe returns at once, and SyncCamSettingsAsync logs its own
                // failures.
                _ = SyncCamSettingsAsync(cam);
            }

            return true;
        }

        /// <summary>
        /// Pushes VMS-compatible settings whenever plugin settings load, then LPR config and
        /// template only when LPR is enabled, this camera is selected and a listening URL can be
        /// built.
        /// </summary>
        private async Task SyncCamSettingsAsync(MsCam cam)
        {
            try
            {
                MsPluginPropItem cfg = MsPluginPropItem.Load();
                if (cfg == null)
                    return;

                await Base.SyncVmsCompatibleToCam(cam, false);

                if (!cfg.LprEnable || !ShouldSyncLprToCam(cam, cfg))
                    return;

                string url = Base.BuildLprListeningUrl(cfg.UseHttps, cfg.LprServerAddress ?? "", cfg.Port);
                if (string.IsNullOrEmpty(url))
                    return;

                await Base.SyncLprConfigToCam(cam, url, cfg.LprUserName ?? "", cfg.LprPassword ?? "");
                await Base.SyncLprTemplateToCam(cam);
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log("DeviceAssistant", false, "SyncCamSettings",
                    $"Failed to sync settings to {cam.Name}({cam.Address}): {ex.Message}");
            }
        }

        /// <summary>
        /// LprDevs is a comma-separated Guid list; unparsable parts are skipped, and
        /// Base.AllCamerasGuid selects every camera, so "x,&lt;that Guid&gt;" gives true. Matching
        /// uses cam.CameraId, not FQID.ObjectId.
        /// </summary>
        private static bool ShouldSyncLprToCam(MsCam cam, MsPluginPropItem cfg)
        {
            if (cfg == null || string.IsNullOrEmpty(cfg.LprDevs))
                return false;

            foreach (var part in cfg.LprDevs.Split(','))
            {
                if (Guid.TryParse(part, out Guid deviceGuid))
                {
                    if (deviceGuid == Base.AllCamerasGuid || deviceGuid == cam.CameraId)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Status is set only for cameras with a stored item; the return value tells callers
        /// whether to keep the camera.
        /// </summary>
        private bool SyncCam(MsCam cam, string status)
        {
            lock (_allMsCamsLock)
            {
                if (!_allMsCamItems.ContainsKey(cam.FQID.ObjectId))
                    return false;
            }

            cam.Status = status;

            return true;
        }

        /// <summary>
        /// An empty camera password is not compared, so an unreadable VMS password alone does not
        /// count as a change.
        /// </summary>
        private bool IsItemSame(MsCam cam, MsCamItem cfgItem)
        {
            if (cfgItem.Name != cam.Name)
                return false;
            if (cfgItem.Model != cam.Model)
                return false;
            if (cfgItem.Address != cam.Address)
            {
                return false;
            }
            if (cfgItem.Username != cam.UserName)
                return false;
            if (!string.IsNullOrEmpty(cam.Password) && cfgItem.Password != cam.Password)
                return false;
            if (cfgItem.Mac != cam.MacAddress)
                return false;

            return true;
        }

        /// <summary>
        /// Copies the camera fields into the item, then persists it.
        /// </summary>
        private void SaveToCamItem(MsCam cam, MsCamItem cfgItem)
        {
            cam.SaveTo(cfgItem);
            cfgItem.Save();
        }

        /// <summary>
        /// state stays -1 when no update reply could be read.
        /// </summary>
        public struct UpdateInfo
        {
            public int state;
            public string firmware;
            public string url;
        }

        /// <summary>
        /// Returns -1, "Unknown" and null when the camera is null or the reply is empty; on a parse
        /// error, fields assigned before the exception keep their values.
        /// </summary>
        public static async Task<UpdateInfo> GetCamNewFirmware(MsCam cam, int ts)
        {
            UpdateInfo update = new UpdateInfo()
            {
                state = -1,
                firmware = "Unknown",
                url = null,
            };

            if (cam == null)
                return update;

            // The prefix strips the reply up to and including "checkupdate=", leaving the JSON to
            // parse.
            string reply = await CallVB(cam, "/vb.htm?checkupdate=https://update.vendor.example/version",
                "checkupdate=", true, ts);
            if (reply == "")
                return update;

            try
            {
                JsonReader jReader = new JsonReader(reply);
                ElementList jRoot = jReader.Parse();
                update.state = jRoot.GetIntElementValue("updateState");
                update.firmware = jRoot.GetStringElementValue("softversion");
                update.url = jRoot.GetStringElementValue("url");
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log("DeviceAssistant", false, "GetCamNewFirmware",
                    "JSON parse error: " + ex.Message + ", JSON content: " + reply);
            }

            return update;
        }

        /// <summary>
        /// Returns "" for a null camera, an empty address or a null reply. When prefix occurs, only
        /// the text after its first occurrence is returned: "x checkupdate={...}" with prefix
        /// "checkupdate=" gives "{...}"; otherwise the whole reply.
        /// </summary>
        public static async Task<string> CallVB(MsCam cam, string uri, string prefix, bool logErr = true, int ts = 0)
        {
            string reply = "";
            if (cam == null)
                return reply;

            if (string.IsNullOrEmpty(cam.Address))
                return reply;

            WebCall call = new WebCall
            {
                Url = uri,
                Address = cam.Address,
                Username = cam.UserName,
                Password = cam.Password,
                Timeout = ts,
                LogErr = logErr
            };

            reply = await RalvaRio.Common.ExecWebCall(call);
            if (reply == null)
            {
                reply = "";
                return reply;
            }

            if (!string.IsNullOrEmpty(prefix))
            {
                int idx = reply.IndexOf(prefix);
                if (idx >= 0)
                {
                    reply = reply.Substring(idx + prefix.Length);
                }
            }

            return reply;
        }

        /// <summary>
        /// Loads actions once and shares that dictionary with one task per camera, each with a
        /// 10000 ms timeout; items are reloaded once if any camera's menu list changed.
        /// </summary>
        private async Task startCheckCamAction()
        {
            Dictionary<Guid, MsCam> allCams;
            lock (_allMsCamsLock)
                allCams = _allMsCams;

            Dictionary<Guid, MsActionItem> dicActions = MsActionItem.LoadAll();

            List<Task> tasks = new List<Task>();
            bool cfgChanged = false;
            foreach (KeyValuePair<Guid, MsCam> entry in allCams)
            {
                MsCam cam = entry.Value;
                tasks.Add(Task.Run(async () =>
                {
                    if (await CheckActionAsync(cam, dicActions, 10000))
                        cfgChanged = true;
                }));
            }

            await Task.WhenAll(tasks);

            lock (_allMsCamsLock)
            {
                if (cfgChanged)
                    _allMsCamItems = MsCamItem.LoadAll();
            }
        }

        /// <summary>
        /// Needs address, user name and password; the JSON and check dictionaries are per camera,
        /// so each URL is fetched and each condition string evaluated once per camera. Returns true
        /// only when the menu list changed.
        /// </summary>
        private async Task<bool> CheckActionAsync(MsCam cam, Dictionary<Guid, MsActionItem> dicActions, int timeout)
        {
            WebCall call = new WebCall();
            call.Address = cam.Address;
            call.Username = cam.UserName;
            call.Password = cam.Password;
            call.Timeout = timeout;

            if (string.IsNullOrEmpty(call.Address))
                return false;

            if (string.IsNullOrEmpty(call.Username))
                return false;

            if (string.IsNullOrEmpty(call.Password))
                return false;

            Dictionary<string, ElementList> dicJson = new Dictionary<string, ElementList>();
            Dictionary<string, bool> dicCheck = new Dictionary<string, bool>();
            Dictionary<string, bool> dicMenuDir = new Dictionary<string, bool>();
            foreach (KeyValuePair<Guid, MsActionItem> entry in dicActions)
            {
                MsActionItem action = entry.Value;
                if (action == null)
                    continue;

                // A "root" MenuDir uses the menu name instead, and an empty result uses the action
                // name.
                string checkMenuDir = action.MenuDir == "root" ? action.MenuName : action.MenuDir;
                if (string.IsNullOrEmpty(checkMenuDir))
                    checkMenuDir = action.Name;

                // Either condition holding marks the directory, since each call adds it on
                // success.
                await checkCondValue(action.CheckCond, checkMenuDir, call, dicJson, dicCheck, dicMenuDir);
                await checkCondValue(action.CheckCond2, checkMenuDir, call, dicJson, dicCheck, dicMenuDir);
            }

            StringBuilder sb = new StringBuilder();
            // Sorting gives a stable string, for example {"B","A"} becomes "A;B;", so action order
            // cannot look like a change.
            foreach (var menuDir in dicMenuDir.Keys.OrderBy(i => i))
            {
                sb.Append(menuDir).Append(';');
            }

            string menuDirs = sb.ToString();
            if (cam.MenuDirs == menuDirs)
                return false;

            cam.MenuDirs = menuDirs;
            lock (_allMsCamsLock)
            {
                if (_allMsCamItems.TryGetValue(cam.FQID.ObjectId, out MsCamItem cfgItem))
                {
                    SaveToCamItem(cam, cfgItem);
                }
            }

            return true;
        }

        /// <summary>
        /// A condition reads "key=value:url", with value and url optional; "foo=1" checks key foo
        /// for "1" at the default support-info URL, and "foo" alone matches foo with any value.
        /// </summary>
        private async Task checkCondValue(string check,
            string checkMenuDir,
            WebCall call,
            Dictionary<string, ElementList> dicJson,
            Dictionary<string, bool> dicCheck,
            Dictionary<string, bool> dicMenuDir)
        {
            if (string.IsNullOrEmpty(check))
                return;

            // A cached true still marks this action's directory, because several actions can share
            // one condition string.
            if (dicCheck.TryGetValue(check, out bool exists))
            {
                if (exists)
                    dicMenuDir[checkMenuDir] = exists;
                return;
            }

            string[] vals = check.Split(':');
            if (vals == null || vals.Length == 0)
                return;

            string[] checkVals = vals[0].Split('=');
            if (checkVals == null || checkVals.Length == 0)
                return;

            string checkKey = checkVals[0];
            string checkVal = checkVals.Length > 1 ? checkVals[1] : "";
            string checkUrl = vals.Length > 1 ? vals[1] : "/cgi-bin/operator/operator.cgi?action=get.global.supportInfo&format=json";

            if (!dicJson.TryGetValue(checkUrl, out ElementList jRoot))
            {
                call.Url = checkUrl;
                // A null result is cached too, so a failed URL is not fetched again for this
                // camera; its conditions are skipped without being recorded in dicCheck.
                jRoot = await RalvaRio.Common.GetWebJson(call);
                dicJson[checkUrl] = jRoot;
            }

            if (jRoot == null)
                return;

            exists = checkValue(jRoot, checkKey, checkVal);
            dicCheck[check] = exists;
            if (exists)
                dicMenuDir[checkMenuDir] = exists;
        }

        /// <summary>
        /// Depth-first search: unkeyed string elements, such as array items, match when equal to
        /// checkKey; the first element keyed checkKey decides alone, matching any value when
        /// checkVal is empty, otherwise by string form, so booleans need "True" or "False". A keyed
        /// list matches only with an empty checkVal.
        /// </summary>
        private bool checkValue(ElementList elements, string checkKey, string checkVal)
        {
            foreach (IElement subE in elements.Elements)
            {
                if (subE.Key == "")
                {
                    if (subE is StringElement strElem)
                    {
                        if (strElem.Value == checkKey)
                            return true;
                    }
                }
                else if (subE.Key == checkKey)
                {
                    if (string.IsNullOrEmpty(checkVal))
                        return true;

                    if (subE is StringElement strElem)
                    {
                        if (strElem.Value == checkVal)
                            return true;
                    }
                    else if (subE is IntElement intElem)
                    {
                        if (intElem.Value.ToString() == checkVal)
                            return true;
                    }
                    else if (subE is BooleanElement boolElem)
                    {
                        if (boolElem.Value.ToString() == checkVal)
                            return true;
                    }

                    return false;
                }

                // Nested lists whose key differs from checkKey are searched recursively, and the
                // first match ends the search.
                if (subE is ElementList subEL)
                {
                    if (checkValue(subEL, checkKey, checkVal))
                        return true;
                }
            }

            return false;
        }
    }
}
