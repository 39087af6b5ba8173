/*
 * Holds the plug-in's shared settings and helpers. Init picks one set of plug-in, kind and node
 * GUIDs and a manufacturer name from VersionInfo.r_oem, and it has to run before any item class
 * below is loaded or saved, because they all store their data under ItemPluginId and their own
 * kind id. Each item class maps its public fields to string properties of a stored configuration
 * item: LoadAll or Load reads them and Save writes them back. Camera and plug-in passwords pass
 * through EncryptPassword and DecryptPassword, which need a 32-byte master key from a provider
 * registered with RegisterMasterKeyProvider. Camera HTTP and ONVIF requests go through
 * ExecWebCall, which bounds each stage with the WebCall timeout and reports failures as null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Resources;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.JsonHandling;
using ConfigItem = VideoOS.Platform.Item;

namespace RalvaRio
{
    /// <summary>
    /// Every member shown is static or a nested type, so the nested item classes use the
    /// property-name constants, kind ids and crypto helpers without qualifying them.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Init sets these from the r_oem case. SharedNodeName is ManufacturerName plus " Plugin"
        /// and ManufacturerNameLower is its lower-case form, so all four hold default values until
        /// Init has run.
        /// </summary>
        public static Guid SharedNodeId;
        public static string SharedNodeName;
        public static string ManufacturerName;
        public static string ManufacturerNameLower;

        /// <summary>
        /// ItemPluginId is the plug-in id that every load, save and delete passes to Configuration.
        /// The Item*KindId values are the kinds NewItem puts into each FQID and LoadAll filters on,
        /// so changing one hides items already stored under the old value.
        /// </summary>
        public static Guid ItemPluginId;
        public static Guid ItemCamKindId;
        public static Guid ItemActionKindId;
        public static Guid ItemPresetKindId;
        public static Guid ItemLprWatchKindId;
        public static Guid ItemPluginPropKindId;

        //--------------------------------------
        public static Guid NodeCamKindId;
        public static Guid NodeActionKindId;

        /// <summary>
        /// Null until Init assigns it. ExecWebCall attaches it to every HttpWebRequest it builds.
        /// </summary>
        public static RemoteCertificateValidationCallback CameraCertificateValidation;

        //--------------------------------------
        public static void Init()
        {
            // Only r_oem values 0 and 1 have a case. With any other value the ids stay Guid.Empty
            // and ManufacturerName stays null, so the ToLower call below throws a
            // NullReferenceException out of Init.
            switch (VersionInfo.r_oem)
            {
                case 0:
                    SharedNodeId = new Guid("D470B78C-264C-C829-2F6D-61AC89CE21C9");
                    ManufacturerName = "Torvonix";

                    ItemPluginId = new Guid("2dd992c6-0ed1-4deb-82e7-bfc86acc0e3a");
                    ItemCamKindId = new Guid("BD3BCB7E-F358-4979-A60E-29762355B8E8");
                    ItemActionKindId = new Guid("3C311188-73F8-4D5B-ABED-4A2C33666EE2");
                    ItemPresetKindId = new Guid("1BDC803F-CCAF-45AB-B3E3-2964B57391DD");
                    ItemLprWatchKindId = new Guid("AB349525-FB48-45E5-A2B8-7781B29E1DF3");
                    ItemPluginPropKindId = new Guid("2FE54FC2-1EAE-4B81-AA5E-6792742A2BF3");

                    NodeCamKindId = new Guid("57327a3e-e4d8-45ba-9a0c-25e5396a539e");
                    NodeActionKindId = new Guid("64B4513C-BFBA-482A-9500-90A5DB3B1727");
                    break;
                case 1:
                    SharedNodeId = new Guid("A1B2C3D4-E5F6-4711-2233-445566778899");
                    ManufacturerName = "IPCAM";

                    ItemPluginId = new Guid("BB0D27FA-6A1A-41B6-97F1-8C24C1936BAA");
                    ItemCamKindId = new Guid("DBCD1E39-ADA6-43F0-989D-263777ABB3BE");
                    ItemActionKindId = new Guid("4C47D7CC-C82B-4C73-8018-7CB8E9BE9695");
                    ItemPresetKindId = new Guid("D03A23D9-A7B7-4772-9896-668CAA77AA3E");
                    ItemLprWatchKindId = new Guid("C6A9AD2C-76C2-4A40-BD20-37FA1FA2F64E");
                    ItemPluginPropKindId = new Guid("CB67349E-7D38-4A81-8D7A-428369CF06BD");

                    NodeCamKindId = new Guid("92127801-0CDB-421E-8A83-D037ADC4406C");
                    NodeActionKindId = new Guid("0DD70BE6-853F-4E30-9467-BA49D9891C3A");
                    break;
            }
            SharedNodeName = ManufacturerName + " Plugin";
            ManufacturerNameLower = ManufacturerName.ToLower();

            // Certificate check for the plug-in's own calls to cameras, set on each request so the
            // other connections of the host's process keep their own check
            CameraCertificateValidation = (s, cert, chain, sslPolicyErrors) =>
            {
                // A certificate with no policy errors is accepted at once, and nothing is logged.
                if (sslPolicyErrors == SslPolicyErrors.None) return true;

                // Log error details
                bool allowed = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0;

                // Every case with at least one error flag is logged with its target, subject and
                // flags. The result is true whenever the chain-error flag is set, even when a name
                // mismatch comes with it, for example RemoteCertificateNameMismatch plus
                // RemoteCertificateChainErrors gives true. A name mismatch alone, or a missing
                // certificate, gives false.
                EnvironmentManager.Instance.Log(nameof(Common), false, "SSL",
                    $"Cert validation: target={s}, subject={cert?.Subject}, errors={sslPolicyErrors}, allowed={allowed}");

                // If SslPolicyErrors.RemoteCertificateChainErrors then self-signed certificate
                return allowed;
            };
            // Unlike the per-request callback above, this setting applies to the whole process and
            // replaces the protocol set the host had chosen for later connections.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 |
                                                   SecurityProtocolType.Tls13;

        }

        public static string GetVersionString()
        {
            var sb = new StringBuilder();
            sb.Append(VersionInfo.r_major).Append(".").Append(VersionInfo.r_minor);
            sb.Append(".").Append(VersionInfo.r_oem).Append(".").Append(VersionInfo.r_build);
            if (!string.IsNullOrWhiteSpace(VersionInfo.r_reversion))
            {
                sb.Append("-").Append(VersionInfo.r_reversion);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), the calls and the evaluation of their arguments are
        /// removed from any build compiled without the DEBUG symbol. In debug builds the text is
        /// logged with "[D] " placed before the where part.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DevLog(string nameOfClass, bool error, string where, [Localizable(false)] string text, object[] args = null)
        {
            EnvironmentManager.Instance.Log(nameOfClass, error, "[D] " + where, text, args);
        }

        /// <summary>
        /// Parameters for ExecWebCall, GetWebJson, ExecWebApi and GetOnvif. The request URL is
        /// Address with its trailing slashes removed, followed by Url, so Url must supply its own
        /// leading slash.
        /// </summary>
        public class WebCall
        {
            public string Address;
            public string Username;
            public string Password;
            public string Method;
            public string Url;
            public string Body;
            /// <summary>
            /// Substring that ExecWebApi looks for in the response. A blank value means any
            /// non-empty response counts as success.
            /// </summary>
            public string Expected;
            public string ContentType;
            /// <summary>
            /// In milliseconds. Zero or a negative value becomes 2000. The value applies separately
            /// to the upload stage and to the response stage.
            /// </summary>
            public int Timeout;
            /// <summary>
            /// Controls only the log line in the outermost catch of ExecWebCall. Timeouts and stage
            /// errors are logged regardless.
            /// </summary>
            public bool LogErr = true;
            /// <summary>
            /// A multipart upload is sent only when FileContent is non-null and FileFieldName is
            /// non-empty, and it then takes precedence over Body. FileName defaults to "file.txt".
            /// </summary>
            public string FileFieldName;
            public string FileName;
            public byte[] FileContent;
        }

        /// <summary>
        /// Camera record stored with kind ItemCamKindId. CameraId is both the key in LoadAll and
        /// the salt of the password key, so it must be set before Save and never changed
        /// afterwards; otherwise the stored password no longer decrypts.
        /// </summary>
        public class MsCamItem : ConfigItem
        {
            /// <summary>
            /// Holds the configuration item this object was loaded from, so Delete removes that
            /// stored item. It stays null for objects made by NewItem.
            /// </summary>
            private ConfigItem _source;

            public Guid CameraId { get; set; }
            public string Model;
            public string Address;
            public string Username;
            public string Password;
            public string MenuDirs;
            public string Mac;
            public string MsType;
            /// <summary>
            /// Creates an unsaved item with a fresh random ObjectId and a ServerId built around a
            /// new random GUID. Nothing is stored until Save runs.
            /// </summary>
            public static MsCamItem NewItem(string name)
            {
                return new MsCamItem(new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()), Guid.Empty, Guid.NewGuid(), FolderType.No, ItemCamKindId), name);
            }
            /// <summary>
            /// Keyed by CameraId, not by the configuration ObjectId. Items whose MsCameraId
            /// property is missing or not a GUID are skipped, and when two items share a CameraId
            /// the one enumerated later replaces the earlier one.
            /// </summary>
            public static Dictionary<Guid, MsCamItem> LoadAll()
            {
                var list = new Dictionary<Guid, MsCamItem>();
                foreach (ConfigItem it in Configuration.Instance.GetItemConfigurations(ItemPluginId, null, ItemCamKindId))
                {
                    var cam = new MsCamItem(it.FQID, it.Name);
                    cam._source = it;

                    // CameraId is parsed before the password because DecryptPassword derives its
                    // key from it. Without a valid id the decrypt uses Guid.Empty, and the item is
                    // dropped at the end anyway.
                    if (it.Properties.TryGetValue(CamPropId, out var sGuid) && Guid.TryParse(sGuid, out var guid))
                        cam.CameraId = guid;
                    it.Properties.TryGetValue(CamPropModel, out cam.Model);
                    it.Properties.TryGetValue(CamPropAddr, out cam.Address);
                    it.Properties.TryGetValue(CamPropUser, out cam.Username);
                    // A cipher that cannot be decrypted leaves Password as an empty string instead
                    // of throwing.
                    if (it.Properties.TryGetValue(CamPropPass, out var cipher))
                        cam.Password = DecryptPassword(cipher, cam.CameraId);
                    it.Properties.TryGetValue(CamPropMenuDirs, out cam.MenuDirs);
                    it.Properties.TryGetValue(CamPropMac, out cam.Mac);
                    it.Properties.TryGetValue(CamPropType, out cam.MsType);
                    if (cam.CameraId != Guid.Empty)
                        list[cam.CameraId] = cam;
                }
                return list;
            }
            /// <summary>
            /// Marks the item as a leaf with no children and no related items. The kind
            /// constructors of the other item classes below do the same.
            /// </summary>
            public MsCamItem(FQID fqid, string name) : base(fqid, name)
            {
                HasChildren = HasChildren.No;
                HasRelated = HasRelated.No;
            }
            /// <summary>
            /// Deletes the loaded source item if there is one. Otherwise it deletes this object,
            /// which only matches stored data if it was saved before.
            /// </summary>
            public void Delete()
            {
                EnvironmentManager.Instance.Log(nameof(MsCamItem), false, nameof(Delete), Name);
                Configuration.Instance.DeleteItemConfiguration(ItemPluginId, _source ?? this);
            }
            public void Save()
            {
                EnvironmentManager.Instance.Log(nameof(MsCamItem), false, nameof(Save), Name);
                // Null fields are written as empty strings. The id is written as the GUID's
                // default string form, which LoadAll parses back.
                Properties[CamPropId] = CameraId.ToString();
                Properties[CamPropModel] = Model ?? string.Empty;
                Properties[CamPropAddr] = Address ?? string.Empty;
                Properties[CamPropUser] = Username ?? string.Empty;
                // An empty result means encryption was refused or failed. The Password property is
                // then left unchanged: an earlier stored cipher stays in place, and a new item
                // gets no password property at all.
                var enc = EncryptPassword(Password ?? string.Empty, CameraId);
                if (!string.IsNullOrEmpty(enc)) Properties[CamPropPass] = enc;
                Properties[CamPropMenuDirs] = MenuDirs ?? string.Empty;
                Properties[CamPropMac] = Mac ?? string.Empty;
                Properties[CamPropType] = MsType ?? string.Empty;
                // The wrapper carries the loaded FQID, so saving it overwrites the same stored
                // item that LoadAll read.
                Configuration.Instance.SaveItemConfiguration(ItemPluginId, this);
            }
        }

        /// <summary>
        /// Action record stored with kind ItemActionKindId. Unlike cameras, LoadAll keys actions by
        /// FQID.ObjectId. The two request bodies are stored Base64-encoded, and every other field
        /// is stored as plain text.
        /// </summary>
        public class MsActionItem : ConfigItem
        {
            private ConfigItem _source;
            public string Builtin;
            public string CheckCond;
            public string MenuDir;
            public string MenuName;
            public string IsRule;
            public string Ts;
            public string Desc;
            public string Method;
            public string Url;
            public string Body;
            public string Expected;
            public string CheckCond2;
            public string Method2;
            public string Url2;
            public string Body2;
            public string Expected2;
            public string Devs;
            public static MsActionItem NewItem(string name)
            {
                return new MsActionItem(new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()), Guid.Empty, Guid.NewGuid(), FolderType.No, ItemActionKindId), name);
            }
            public static Dictionary<Guid, MsActionItem> LoadAll()
            {
                var list = new Dictionary<Guid, MsActionItem>();
                foreach (ConfigItem it in Configuration.Instance.GetItemConfigurations(ItemPluginId, null, ItemActionKindId))
                {
                    var action = new MsActionItem(it.FQID, it.Name);
                    action._source = it;
                    it.Properties.TryGetValue(ActionPropBuiltin, out action.Builtin);
                    it.Properties.TryGetValue(ActionPropCheck, out action.CheckCond);
                    it.Properties.TryGetValue(ActionPropMenuDir, out action.MenuDir);
                    it.Properties.TryGetValue(ActionPropMenuName, out action.MenuName);
                    it.Properties.TryGetValue(ActionPropRule, out action.IsRule);
                    it.Properties.TryGetValue(ActionPropTs, out action.Ts);
                    it.Properties.TryGetValue(ActionPropDesc, out action.Desc);
                    it.Properties.TryGetValue(ActionPropMethod, out action.Method);
                    it.Properties.TryGetValue(ActionPropUrl, out action.Url);
                    it.Properties.TryGetValue(ActionPropExpected, out action.Expected);
                    it.Properties.TryGetValue(ActionPropCheck2, out action.CheckCond2);
                    it.Properties.TryGetValue(ActionPropMethod2, out action.Method2);
                    it.Properties.TryGetValue(ActionPropUrl2, out action.Url2);
                    it.Properties.TryGetValue(ActionPropExpected2, out action.Expected2);
                    // Bodies go through DecodeBody, so a stored value that is not valid Base64
                    // loads as an empty string.
                    if (it.Properties.TryGetValue(ActionPropBody, out var bodyEnc))
                        action.Body = DecodeBody(bodyEnc);
                    if (it.Properties.TryGetValue(ActionPropBody2, out var body2Enc))
                        action.Body2 = DecodeBody(body2Enc);
                    it.Properties.TryGetValue(ActionPropDev, out action.Devs);

                    // Because the key is the ObjectId, every stored action is returned, including
                    // ones whose fields are all empty.
                    list[it.FQID.ObjectId] = action;
                }
                return list;
            }
            public MsActionItem(FQID fqid, string name) : base(fqid, name)
            {
                HasChildren = HasChildren.No;
                HasRelated = HasRelated.No;
            }

            public void Delete()
            {
                EnvironmentManager.Instance.Log(nameof(MsActionItem), false, nameof(Delete), Name);
                Configuration.Instance.DeleteItemConfiguration(ItemPluginId, _source ?? this);
            }


            public void Save()
            {
                EnvironmentManager.Instance.Log(nameof(MsActionItem), false, nameof(Save), Name);
                Properties[ActionPropBuiltin] = Builtin ?? string.Empty;
                Properties[ActionPropCheck] = CheckCond ?? string.Empty;
                Properties[ActionPropMenuDir] = MenuDir ?? string.Empty;
                Properties[ActionPropMenuName] = MenuName ?? string.Empty;
                Properties[ActionPropRule] = IsRule ?? string.Empty;
                Properties[ActionPropTs] = Ts ?? string.Empty;
                Properties[ActionPropDesc] = Desc ?? string.Empty;
                Properties[ActionPropMethod] = Method ?? string.Empty;
                Properties[ActionPropUrl] = Url ?? string.Empty;
                Properties[ActionPropExpected] = Expected ?? string.Empty;
                Properties[ActionPropCheck2] = CheckCond2 ?? string.Empty;
                Properties[ActionPropMethod2] = Method2 ?? string.Empty;
                Properties[ActionPropUrl2] = Url2 ?? string.Empty;
                Properties[ActionPropExpected2] = Expected2 ?? string.Empty;
                // An empty body is stored as an empty string, and DecodeBody turns that back into
                // an empty string on load.
                Properties[ActionPropBody] = EncodeBody(Body ?? string.Empty);
                Properties[ActionPropBody2] = EncodeBody(Body2 ?? string.Empty);
                Properties[ActionPropDev] = Devs ?? string.Empty;
                Configuration.Instance.SaveItemConfiguration(ItemPluginId, this);
            }
        }

        /// <summary>
        /// These strings are the property names the values are stored under. Renaming one makes
        /// existing stored items load without that value.
        /// </summary>
        public const string CamPropId = "MsCameraId";
        public const string CamPropModel = @"Model";
        public const string CamPropAddr = @"Address";
        public const string CamPropUser = @"UserName";
        public const string CamPropPass = @"Password";
        public const string CamPropMenuDirs = @"MsMenuDirs";
        private const string CamPropMac = @"MacAddress";
        private const string CamPropType = @"MsType";

        public const string StatusOnline = "online";
        public const string StatusOffline = "offline";
        public const string StatusUnauth = "unauthorized";
        public const string StatusConnect = "connecting";

        public const string TypeCCTV = @"CCTV";
        public const string TypeLPR = @"LPR";

        /// <summary>
        /// ActionPropTs is reused by the LPR watch and preset items, ActionPropDev by the preset
        /// items, and ActionPropEnable by the LPR watch items, so those kinds share these keys with
        /// actions.
        /// </summary>
        public const string ActionPropEnable = @"MsEnable";
        private const string ActionPropBuiltin = @"MsBuiltin";
        public const string ActionPropCheck = @"MsCheck";
        public const string ActionPropMenuDir = @"MsMenuDir";
        public const string ActionPropMenuName = @"MsMenuName";
        private const string ActionPropRule = @"MsRule";
        private const string ActionPropTs = @"MsTs";
        private const string ActionPropDesc = @"MsDesc";
        public const string ActionPropMethod = @"MsMethod";
        public const string ActionPropUrl = @"MsUrl";
        public const string ActionPropBody = @"MsBody";
        public const string ActionPropExpected = @"MsExpected";
        public const string ActionPropCheck2 = @"MsCheck2";
        public const string ActionPropMethod2 = @"MsMethod2";
        public const string ActionPropUrl2 = @"MsUrl2";
        public const string ActionPropBody2 = @"MsBody2";
        public const string ActionPropExpected2 = @"MsExpected2";
        private const string ActionPropAction = @"MsAction";
        private const string ActionPropDev = @"MsDev";

        /// <summary>
        /// Holds the whole plate list as one text of CSV lines built by GetPlateList.
        /// </summary>
        public const string LprPropPlateList = @"MsPlateList";

        /// <summary>
        /// Keys of the plug-in properties item. The two flags are stored as ActionTrue or
        /// ActionFalse text.
        /// </summary>
        public const string PluginPropPort = @"MsPluginPort";
        public const string PluginPropUseHttps = @"MsPluginUseHttps";
        public const string PluginPropLprEnable = @"MsPluginEnable";
        public const string PluginPropLprServerAddr = @"MsPluginServerAddr";
        public const string PluginPropLprUser = @"MsPluginPropUser";
        public const string PluginPropLprPass = @"MsPluginPropPass";
        public const string PluginPropLprDev = @"MsPluginPropLprDev";

        public const string MenuRoot = @"root";

        //---
        public const string ActionTrue = @"True";
        /// <summary>
        /// Load compares flag text against ActionTrue ignoring case, so any other stored text,
        /// ActionFalse included, reads as false.
        /// </summary>
        public const string ActionFalse = @"False";
        public const string ActionBuiltin = @"Builtin";
        public const string ActionUser = @"UserDefine";

        //--------------------------------------
        public static async Task<ElementList> GetWebJson(WebCall call)
        {
            // Returns null when the call fails or times out, or when the response text cannot be
            // parsed as JSON. Parse exceptions are swallowed without a log entry.
            var strJson = await ExecWebCall(call);
            if (strJson == null)
            {
                return null;
            }
            try
            {
                return new JsonReader(strJson).Parse();
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Success means a non-empty response that contains Expected as an ordinal, case-sensitive
        /// substring, or any non-empty response when Expected is blank. For example, Expected "OK"
        /// matches {"status":"OK"} but not {"status":"ok"}.
        /// </summary>
        public static async Task<bool> ExecWebApi(WebCall call)
        {
            var strJson = await ExecWebCall(call);
            if (string.IsNullOrEmpty(strJson))
                return false;
            return string.IsNullOrWhiteSpace(call.Expected) || strJson.Contains(call.Expected);
        }
        /// <summary>
        /// Runs up to two stages, each raced against its own Task.Delay of the request timeout:
        /// first sending the body for POST or PUT, then reading the whole response as text. A stage
        /// that loses the race aborts the request and returns null, so a POST can take close to
        /// twice the timeout in total.
        /// </summary>
        public static async Task<string> ExecWebCall(WebCall call)
        {
            // This line is outside the try, so a null Address throws to the caller. Trailing
            // slashes are trimmed, so an Address ending in "/" with a Url of "/status" gives one
            // slash between them.
            var requestUrl = call.Address.TrimEnd('/') + call.Url;
            try
            {
                // 使用更安全的URI构建方式
                if (!Uri.TryCreate(requestUrl, UriKind.Absolute, out Uri validatedUri))
                {
                    // A relative or malformed URL is logged and returns null before any network
                    // activity.
                    EnvironmentManager.Instance.Log(nameof(Common), false, nameof(ExecWebCall), "Invalid URI format: " + requestUrl);
                    return null;
                }

                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(validatedUri);
                // Credentials are given as a NetworkCredential, so HttpWebRequest uses them to
                // answer the server's authentication challenge.
                webReq.Credentials = new NetworkCredential(call.Username, call.Password);
                webReq.ServerCertificateValidationCallback = CameraCertificateValidation;
                // With KeepAlive off the request asks for the connection to be closed after the
                // response, so no pooled connection is reused between calls.
                webReq.KeepAlive = false;
                // Zero or a negative timeout falls back to 2000 ms. The same value also sets the
                // length of the Task.Delay races below.
                if (call.Timeout <= 0)
                    webReq.Timeout = 2000;
                else
                    webReq.Timeout = call.Timeout;

                // Method is compared case-sensitively, and only "POST" and "PUT" send a body. Any
                // other value, including null or "post", leaves the request at the HttpWebRequest
                // default of GET and ignores Body and the file fields.
                if (call.Method != null && (call.Method == "POST" || call.Method == "PUT"))
                {
                    webReq.Method = call.Method; // Either POST or PUT
                    if (call.FileContent != null && !string.IsNullOrEmpty(call.FileFieldName))
                    {
                        // The write runs inside Task.Run so the race with the delay can abandon
                        // it. The task returns true on success and logs and returns false on any
                        // exception.
                        var reqTask = Task.Run(async () =>
                        {
                            try
                            {
                                // Multipart form data
                                var boundary = "----WebKitFormBoundary" + DateTime.Now.Ticks.ToString("x");
                                // The boundary ends with the current tick count in hexadecimal, so
                                // each upload gets a different separator.
                                webReq.ContentType = "multipart/form-data; boundary=" + boundary;

                                // The writer is created without a byte-order mark, so the body
                                // starts directly with the boundary dashes.
                                using (var requestStream = await webReq.GetRequestStreamAsync())
                                using (var writer = new StreamWriter(requestStream, new UTF8Encoding(false)))
                                {
                                    // Write form data start
                                    await writer.WriteAsync("--" + boundary + "\r\n");
                                    await writer.WriteAsync("Content-Disposition: form-data; name=\"" + call.FileFieldName + "\"; filename=\"" + (call.FileName ?? "file.txt") + "\"\r\n");
                                    await writer.WriteAsync("Content-Type: application/octet-stream\r\n\r\n");
                                    // This flush has to happen before the raw file bytes are
                                    // written straight to requestStream. Otherwise header text
                                    // still buffered in the writer would land after the file
                                    // content.
                                    await writer.FlushAsync();

                                    // Write file content
                                    await requestStream.WriteAsync(call.FileContent, 0, call.FileContent.Length);

                                    // Write form data end
                                    await writer.WriteAsync("\r\n--" + boundary + "--\r\n");
                                    // The closing boundary is flushed before the streams close, so
                                    // it is the last part of the body.
                                    await writer.FlushAsync();
                                }
                                return true;
                            }
                            catch (Exception ex)
                            {
                                EnvironmentManager.Instance.Log(nameof(Common), false, nameof(ExecWebCall), $"{validatedUri} file upload error: " + ex.Message);
                                return false;
                            }
                        });
                        // The delay starts right after the upload task, so both are timed from
                        // about the same moment.
                        var timeoutReq = Task.Delay(webReq.Timeout);
                        if (await Task.WhenAny(reqTask, timeoutReq) == timeoutReq)
                        {
                            EnvironmentManager.Instance.Log(nameof(Common), false, nameof(ExecWebCall), $"Timeout for file upload {validatedUri}");
                            // Abort cancels the request, and the caller gets null without waiting
                            // for the upload task to finish.
                            webReq.Abort();
                            return null;
                        }
                        // A false result was already logged inside the task. It ends the call with
                        // null before any response is requested.
                        if (!await reqTask) return null;
                    }
                    else if (!string.IsNullOrEmpty(call.Body))
                    {
                        var reqTask = Task.Run(async () =>
                        {
                            try
                            {
                                // Without a ContentType the body is labelled as UTF-8 JSON. The
                                // bytes are UTF-8 whatever ContentType says.
                                if (string.IsNullOrEmpty(call.ContentType))
                                    webReq.ContentType = "application/json; charset=utf-8";
                                else
                                    webReq.ContentType = call.ContentType;

                                byte[] bodyBytes = Encoding.UTF8.GetBytes(call.Body);
                                // ContentLength is the UTF-8 byte count, not the character count.
                                // For example, "é" is one character but two bytes.
                                webReq.ContentLength = bodyBytes.Length;

                                using (var requestStream = await webReq.GetRequestStreamAsync())
                                {
                                    await requestStream.WriteAsync(bodyBytes, 0, bodyBytes.Length);
                                }
                                return true;
                            }
                            catch (Exception ex)
                            {
                                EnvironmentManager.Instance.Log(nameof(Common), false, nameof(ExecWebCall), $"{validatedUri} post error: " + ex.Message);
                                return false;
                            }
                        });
                        var timeoutReq = Task.Delay(webReq.Timeout);
                        if (await Task.WhenAny(reqTask, timeoutReq) == timeoutReq)
                        {
                            EnvironmentManager.Instance.Log(nameof(Common), false, nameof(ExecWebCall), $"{validatedUri} timeout for post");
                            webReq.Abort();
                            return null;
                        }
                        if (!await reqTask) return null;
                    }
                }

                // The response is read in full with StreamReader defaults, which means UTF-8
                // unless a byte-order mark says otherwise. An empty body comes back as an empty
                // string, which ExecWebApi treats as failure and GetWebJson passes on to the
                // parser.
                var respTask = Task.Run(async () =>
                {
                    try
                    {
                        using (var response = await webReq.GetResponseAsync())
                        using (var stream = response.GetResponseStream())
                        using (var reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                    catch (WebException ex) when (ex.Response is HttpWebResponse errResp &&
                                                  errResp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // A 401 is recognized through the HttpWebResponse carried by the
                        // WebException and is logged as such. The result is still plain null, the
                        // same as for other failures.
                        EnvironmentManager.Instance.Log(nameof(Common), false, nameof(ExecWebCall), $"{validatedUri} 401 Unauthorized");
                        return null;
                    }
                    catch (WebException ex) when (ex.Status == WebExceptionStatus.ConnectionClosed)
                    {
                        // 连接被关闭但可能已收到部分响应
                        return null;
                    }
                    catch (Exception ex)
                    {
                        // All other errors, including HTTP error statuses other than 401, are
                        // logged with their message and return null.
                        EnvironmentManager.Instance.Log(nameof(Common), false, nameof(ExecWebCall), $"{validatedUri} response error: " + ex.Message);
                        return null;
                    }
                });
                // This delay is created after the upload stage has finished, so the response
                // timeout is counted from that point.
                var timeoutResp = Task.Delay(webReq.Timeout);
                if (await Task.WhenAny(respTask, timeoutResp) == timeoutResp)
                {
                    EnvironmentManager.Instance.Log(nameof(Common), false, nameof(ExecWebCall), $"{validatedUri} timeout for response");
                    webReq.Abort();
                    return null;
                }
                // respTask has already completed here, so awaiting it only unwraps the text or
                // null.
                return await respTask;
            }
            catch (Exception ex)
            {
                // Only exceptions raised outside the stage tasks reach this catch, for example
                // WebRequest.Create or the HttpWebRequest cast failing for a non-HTTP scheme.
                if (call.LogErr)
                    EnvironmentManager.Instance.Log(nameof(Common), false, nameof(ExecWebCall), requestUrl + " request error: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Fills the {Security} placeholder in call.Body with a WS-Security UsernameToken that
        /// carries a password digest, sets the SOAP content type and sends the request through
        /// ExecWebCall. It changes the WebCall it is given, so a reused WebCall no longer has the
        /// placeholder and resends the old token. A null Body or Password throws before any request
        /// is made, and Method must be POST or PUT for the envelope to be sent.
        /// </summary>
        public static async Task<string> GetOnvif(WebCall call)
        {
            // 生成 ONVIF 标准安全参数
            var NonceBytes = Guid.NewGuid().ToByteArray();
            // The nonce is the 16 bytes of a new GUID. The raw bytes go into the digest, and their
            // Base64 form goes into the Nonce element.
            var Nonce = Convert.ToBase64String(NonceBytes);
            // Created is the current UTC time to the second. The same string is both hashed and
            // sent, so the two always agree.
            var Created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

            string PasswordDigest;
            using (SHA1 sha1 = SHA1.Create())
            {
                var createdBytes = Encoding.UTF8.GetBytes(Created);
                var passwordBytes = Encoding.UTF8.GetBytes(call.Password);
                var combined = new byte[NonceBytes.Length + createdBytes.Length + passwordBytes.Length];

                Buffer.BlockCopy(NonceBytes, 0, combined, 0, NonceBytes.Length);
                Buffer.BlockCopy(createdBytes, 0, combined, NonceBytes.Length, createdBytes.Length);
                Buffer.BlockCopy(passwordBytes, 0, combined, NonceBytes.Length + createdBytes.Length, passwordBytes.Length);

                // The digest is Base64(SHA-1(nonce bytes, then Created as UTF-8, then the password
                // as UTF-8)), concatenated in that order as the UsernameToken digest form
                // requires. Any other order or encoding gives a value the server computes
                // differently.
                PasswordDigest = Convert.ToBase64String(sha1.ComputeHash(combined));
            }

            var security = $@"
    <Security s:mustUnderstand=""1"" xmlns=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"">
      <UsernameToken>
        <Username>{call.Username}</Username>
        <Password Type=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest"">{PasswordDigest}</Password>
        <Nonce EncodingType=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary"">{Nonce}</Nonce>
        <Created xmlns=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"">{Created}</Created>
      </UsernameToken>
    </Security>";
            // Every occurrence of the placeholder is replaced. A Body without "{Security}" is sent
            // unchanged, with no credentials in the envelope.
            call.Body = call.Body.Replace(@"{Security}", security);
            // This overrides any ContentType the caller set.
            call.ContentType = "application/soap+xml";
            return await ExecWebCall(call);
        }

        // ======================================================================
        //  密码加密：HKDF-SHA256 派生 + AES-256-CBC 加密
        // ======================================================================
        //  格式："v2:" + Base64( IV(16) || Ciphertext )
        //  IKM：32 字节 MasterKey（由 RegisterMasterKeyProvider 注入）
        //  salt：16 字节 cameraGuid
        //  info："MipCamPass/v2"
        // ======================================================================

        /// <summary>32 字节 master key 提供者</summary>
        public delegate byte[] MasterKeyProvider();

        /// <summary>
        /// Each encrypt and decrypt call reads this field once into a local, so a provider
        /// registered during the call cannot be swapped in halfway. Null means no provider is
        /// registered.
        /// </summary>
        private static volatile MasterKeyProvider _masterKeyProvider;

        // HKDF / ASCII 常量可公开：不含机密
        private static readonly byte[] HkdfInfo = Encoding.ASCII.GetBytes("MipCamPass/v2");
        /// <summary>
        /// 32 is the SHA-256 output length, the required master-key length and the AES-256 key
        /// length, so DeriveKey called with HashLen returns one HMAC block that is used directly as
        /// the AES key. HkdfInfo above and the camera GUID salt also feed the derivation, so
        /// changing either makes every stored v2 cipher undecryptable.
        /// </summary>
        private const int HashLen = 32;

        /// <summary>
        /// Can be called at any time, and passing null turns encryption off again. The array the
        /// provider returns is wiped with Array.Clear after each use, so the provider must return a
        /// fresh copy of the key on every call, not a shared array.
        /// </summary>
        public static void RegisterMasterKeyProvider(MasterKeyProvider provider)
        {
            _masterKeyProvider = provider;
        }

        /// <summary>HKDF-SHA256（RFC 5869）：从 IKM/salt/info 派生 length 字节密钥材料</summary>
        public static byte[] DeriveKey(byte[] ikm, byte[] salt, byte[] info, int length)
        {
            // Preconditions: ikm must be non-null, and length must be from 1 to 255 × 32 = 8160
            // bytes, the HKDF limit for SHA-256. A violation throws instead of returning.
            if (ikm == null) throw new ArgumentNullException(nameof(ikm));
            if (length <= 0 || length > 255 * HashLen)
                throw new ArgumentOutOfRangeException(nameof(length));

            // Extract: PRK = HMAC-SHA256(salt, IKM)
            byte[] saltBytes = (salt == null || salt.Length == 0) ? new byte[HashLen] : salt;
            // A null or empty salt is replaced by HashLen zero bytes, and a null info by an empty
            // array, as the HKDF extract step specifies.
            byte[] infoBytes = info ?? new byte[0];

            byte[] prk;
            // t starts as the empty T(0), so the first block hashes only info followed by the
            // counter byte 1.
            byte[] t = new byte[0]; // T(0) = empty
            using (var hmac = new HMACSHA256(saltBytes))
            {
                // The PRK is HMAC-SHA256 keyed by the salt over the input key material. The
                // finally clause wipes it whether or not the expansion succeeds.
                prk = hmac.ComputeHash(ikm);
            }

            try
            {
                // Expand
                int n = (length + HashLen - 1) / HashLen;
                // n is the number of blocks, rounded up. Length 32 gives n = 1. Length 40 gives n
                // = 2, taking all 32 bytes of T(1) and the first 8 bytes of T(2).
                var okm = new byte[length];
                int offset = 0;
                using (var hmac = new HMACSHA256(prk))
                {
                    for (int i = 1; i <= n; i++)
                    {
                        // Each input is T(i-1), then info, then i as a single byte. The 8160-byte
                        // limit keeps i at 255 or less, so the byte cast never wraps.
                        var input = new byte[t.Length + infoBytes.Length + 1];
                        Buffer.BlockCopy(t, 0, input, 0, t.Length);
                        Buffer.BlockCopy(infoBytes, 0, input, t.Length, infoBytes.Length);
                        input[input.Length - 1] = (byte)i;
                        t = hmac.ComputeHash(input);
                        // Each input buffer is wiped after hashing. t is overwritten by the next
                        // block, and the finally clause wipes the last one.
                        Array.Clear(input, 0, input.Length);

                        // take is 32 for every block except the last, where it is whatever remains
                        // of length.
                        int take = Math.Min(t.Length, length - offset);
                        Buffer.BlockCopy(t, 0, okm, offset, take);
                        offset += take;
                    }
                }
                return okm;
            }
            finally
            {
                Array.Clear(t, 0, t.Length);
                Array.Clear(prk, 0, prk.Length);
            }
        }

        /// <summary>v2 加密：HKDF(IKM=MasterKey, salt=cameraGuid) + AES-256-CBC + Base64，前缀 "v2:"</summary>
        public static string EncryptPassword(string plainText, Guid cameraGuid)
        {
            // Returns "v2:" followed by Base64 of a fresh 16-byte random IV and the AES-256-CBC
            // ciphertext. It returns an empty string when no provider is registered, when the key
            // is not 32 bytes, or when anything throws. Because the IV is random, encrypting the
            // same password twice gives different text.
            var provider = _masterKeyProvider;
            if (provider == null)
            {
                EnvironmentManager.Instance.Log(nameof(Common), true, nameof(EncryptPassword),
                    "MasterKeyProvider not registered — refusing to encrypt (persist path unavailable in this environment)");
                return string.Empty;
            }
            byte[] derived = null;
            byte[] masterKey = null;
            try
            {
                masterKey = provider();
                // A key of any length other than 32 bytes is refused here instead of being passed
                // to HKDF as input.
                if (masterKey == null || masterKey.Length != HashLen)
                {
                    EnvironmentManager.Instance.Log(nameof(Common), true, nameof(EncryptPassword),
                        "MasterKeyProvider returned invalid key material");
                    return string.Empty;
                }

                // The 16 bytes of the camera GUID are the HKDF salt, so each camera gets its own
                // AES key from the same master key.
                derived = DeriveKey(masterKey, cameraGuid.ToByteArray(), HkdfInfo, HashLen);

                var iv = new byte[16];
                using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(iv);

                using (var aes = Aes.Create())
                {
                    aes.Key = derived;
                    aes.IV = iv;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    using (var ms = new MemoryStream())
                    {
                        // The writer and then the CryptoStream are disposed before ms.ToArray
                        // runs, which writes out the final PKCS7 block. Reading ms while these
                        // using blocks are still open would miss that block.
                        using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        using (var sw = new StreamWriter(cs, Encoding.UTF8))
                        {
                            sw.Write(plainText);
                        }
                        // With PKCS7 the ciphertext is a whole number of 16-byte blocks, at least
                        // one. An empty password therefore gives 16 bytes of ciphertext and a
                        // 32-byte payload, which is 44 Base64 characters after "v2:".
                        var ciphertext = ms.ToArray();
                        var payload = new byte[iv.Length + ciphertext.Length];
                        Buffer.BlockCopy(iv, 0, payload, 0, iv.Length);
                        Buffer.BlockCopy(ciphertext, 0, payload, iv.Length, ciphertext.Length);

                        return "v2:" + Convert.ToBase64String(payload);
                    }
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(nameof(Common), true, nameof(EncryptPassword), "Error: " + ex.Message);
                return string.Empty;
            }
            finally
            {
                // The derived key and the master-key array are wiped on every exit path, including
                // the early returns.
                if (derived != null) Array.Clear(derived, 0, derived.Length);
                if (masterKey != null) Array.Clear(masterKey, 0, masterKey.Length);
            }
        }

        /// <summary>
        /// 解密密码：
        ///  - 以 "v2:" 开头：走 HKDF+AES-CBC 新路径
        ///  - 否则：作为旧 v1 固定 AES-CBC 密文解密（兼容历史数据）
        /// </summary>
        public static string DecryptPassword(string cipherText, Guid cameraGuid)
        {
            // Null or empty input gives an empty string. Text starting with the exact,
            // case-sensitive "v2:" goes to DecryptV2 with the three-character prefix removed. Any
            // other string is treated as a v1 cipher.
            if (string.IsNullOrEmpty(cipherText)) return string.Empty;

            if (cipherText.StartsWith("v2:", StringComparison.Ordinal))
            {
                return DecryptV2(cipherText.Substring(3), cameraGuid);
            }

            // fallback：历史 v1 密文（固定密钥 + AES-CBC + PKCS7）
            return DecryptV1Legacy(cipherText);
        }

        /// <summary>
        /// Reverses EncryptPassword: the first 16 payload bytes are the IV and the rest is the
        /// ciphertext. Every failure returns an empty string, including bad Base64, a wrong key or
        /// a padding error, and only exceptions are logged.
        /// </summary>
        private static string DecryptV2(string base64Payload, Guid cameraGuid)
        {
            var provider = _masterKeyProvider;
            // A missing provider returns an empty string without a log entry, whereas
            // EncryptPassword logs in that case.
            if (provider == null) return string.Empty;
            byte[] derived = null;
            byte[] masterKey = null;
            try
            {
                var payload = Convert.FromBase64String(base64Payload);
                // 32 bytes is the smallest valid payload: 16 bytes of IV plus one cipher block.
                // Shorter input is rejected before the key is requested.
                if (payload.Length < HashLen) return string.Empty;
                masterKey = provider();
                if (masterKey == null || masterKey.Length != HashLen) return string.Empty;

                var iv = new byte[16];
                Buffer.BlockCopy(payload, 0, iv, 0, 16);
                var ciphertext = new byte[payload.Length - 16];
                Buffer.BlockCopy(payload, 16, ciphertext, 0, ciphertext.Length);

                // This must match the derivation in EncryptPassword exactly, with the same camera
                // GUID. A different GUID gives a different key, and the decrypt then typically
                // fails on padding and returns an empty string.
                derived = DeriveKey(masterKey, cameraGuid.ToByteArray(), HkdfInfo, HashLen);

                using (var aes = Aes.Create())
                {
                    aes.Key = derived;
                    aes.IV = iv;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    using (var ms = new MemoryStream(ciphertext))
                    using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var sr = new StreamReader(cs, Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(nameof(Common), true, nameof(DecryptPassword),
                    "v2 decrypt failed: " + ex.Message);
                return string.Empty;
            }
            finally
            {
                if (derived != null) Array.Clear(derived, 0, derived.Length);
                if (masterKey != null) Array.Clear(masterKey, 0, masterKey.Length);
            }
        }

        /// <summary>
        /// Decrypts with the fixed _v1Key and _v1Iv. Any failure, bad Base64 included, returns an
        /// empty string without a log entry.
        /// </summary>
        private static string DecryptV1Legacy(string cipherText)
        {
            try
            {
                var cipherBytes = Convert.FromBase64String(cipherText);
                using (var aes = Aes.Create())
                {
                    aes.Key = _v1Key;
                    aes.IV = _v1Iv;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    using (var ms = new MemoryStream(cipherBytes))
                    using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var sr = new StreamReader(cs, Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 迁移：把 v1（或任何非 "v2:" 前缀）的 MsCamItem.Password 重新加密为 v2。
        /// </summary>
        public static void MigrateLegacyPasswords()
        {
            // Counts for the summary logged at the end. The empty count also includes items whose
            // old cipher decrypts to an empty string, which is how DecryptPassword reports
            // failure, and those items are left untouched.
            int migrated = 0, alreadyV2 = 0, empty = 0, failed = 0;
            try
            {
                foreach (ConfigItem it in Configuration.Instance.GetItemConfigurations(ItemPluginId, null, ItemCamKindId))
                {
                    try
                    {
                        if (!it.Properties.TryGetValue(CamPropPass, out var cipher) || string.IsNullOrEmpty(cipher))
                        { empty++; continue; }

                        if (cipher.StartsWith("v2:", StringComparison.Ordinal))
                        { alreadyV2++; continue; }

                        // The camera id is needed as the salt of the new key. Without a valid id
                        // the item is counted as failed and left as it is.
                        if (!it.Properties.TryGetValue(CamPropId, out var sGuid) || !Guid.TryParse(sGuid, out var cameraGuid))
                        { failed++; continue; }

                        var plain = DecryptPassword(cipher, cameraGuid);
                        if (string.IsNullOrEmpty(plain)) { empty++; continue; }

                        // The new cipher must begin with "v2:". An empty result means there is no
                        // provider or the key is bad, and the item keeps its old cipher so a later
                        // run can retry it.
                        var newCipher = EncryptPassword(plain, cameraGuid);
                        if (string.IsNullOrEmpty(newCipher) || !newCipher.StartsWith("v2:", StringComparison.Ordinal))
                        {
                            // EncryptPassword 依赖 MasterKeyProvider，未注册时返回空串
                            EnvironmentManager.Instance.Log(nameof(Common), true, nameof(MigrateLegacyPasswords),
                                "Skip " + it.Name + ": v2 encrypt failed (MasterKeyProvider not ready?)");
                            failed++;
                            continue;
                        }
                        // Only the password property is replaced on the stored item itself. Its
                        // other properties are saved as they were, and Encrypt is set before the
                        // save.
                        it.Properties[CamPropPass] = newCipher;
                        it.Encrypt = true;
                        Configuration.Instance.SaveItemConfiguration(ItemPluginId, it);
                        migrated++;
                    }
                    catch (Exception ex)
                    {
                        // A failure on one item is counted, and the loop goes on with the next
                        // item.
                        EnvironmentManager.Instance.Log(nameof(Common), true, nameof(MigrateLegacyPasswords),
                            "Failed on item " + it.Name + ": " + ex.Message);
                        failed++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only if fetching or enumerating the items throws. The summary below is
                // still logged with the counts reached so far.
                EnvironmentManager.Instance.Log(nameof(Common), true, nameof(MigrateLegacyPasswords), "Aborted: " + ex.Message);
            }

            EnvironmentManager.Instance.Log(nameof(Common), false, nameof(MigrateLegacyPasswords),
                $"Done: migrated={migrated} alreadyV2={alreadyV2} empty={empty} failed={failed}");
        }

        // WARNING: Never reassign these static arrays — copy contents instead.
        private static readonly byte[] _v1Key = Encoding.UTF8.GetBytes("LEGACY_V1_KEY_PLACEHOLDER_32CHRS");
        private static readonly byte[] _v1Iv = Encoding.UTF8.GetBytes("V1_IV_PLACEHOLDR");

        //--------------------------------------
        public static string EncodeBody(string plainText)
        {
            // Base64 of the UTF-8 bytes. For example, "{}" becomes "e30=". Null or empty input
            // gives an empty string.
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;
            try
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(nameof(Common), true, nameof(EncodeBody), "Error: " + ex.Message);
                return string.Empty;
            }
        }

        public static string DecodeBody(string encodedText)
        {
            // The inverse of EncodeBody. Text that is not valid Base64 returns an empty string
            // instead of throwing, so a body stored as plain text loads as empty.
            if (string.IsNullOrEmpty(encodedText))
                return string.Empty;
            try
            {
                byte[] data = Convert.FromBase64String(encodedText);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        //--------------------------------------
        public static System.Drawing.Image GetImageFromResource(string resourcePath)
        {
            // resourcePath must be an absolute URI that the WPF resource lookup accepts. A
            // relative path throws from the Uri constructor, and a resource that is not found
            // gives the FileNotFoundException below.
            System.Windows.Resources.StreamResourceInfo streamResourceInfo = System.Windows.Application.GetResourceStream(
                new System.Uri(resourcePath, UriKind.Absolute));
            if (streamResourceInfo == null)
                throw new FileNotFoundException("Resource '" + resourcePath + "' not found.");

            using (Stream stream = streamResourceInfo.Stream)
            {
                // The image reads its stream for as long as it lives, so it gets a copy kept open.
                var imageStream = new MemoryStream();
                stream.CopyTo(imageStream);
                return System.Drawing.Image.FromStream(imageStream);
            }
        }

        //--------------------------------------
        public static bool IsAnalyticExist(string name)
        {
            // Builds a new AnalyticsEventFolder on every call and scans its events in order for a
            // name equal to name, ignoring case. It returns at the first match.
            AnalyticsEventFolder folder = new AnalyticsEventFolder();
            foreach (var item in folder.AnalyticsEvents)
            {
                if (string.Compare(item.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        //--------------------------------------
        public class MsLprItem
        {
            /// <summary>
            /// ParsePlateList assigns a new Id on every load, and GetPlateList does not write it,
            /// so an Id identifies an entry only within one loaded list.
            /// </summary>
            public Guid Id;
            public string Plate;
            public string Note;
        }

        /// <summary>
        /// Watch-list record stored with kind ItemLprWatchKindId and keyed by ObjectId in LoadAll.
        /// Its plates live in LprList and are stored together as a single CSV text property.
        /// </summary>
        public class MsLprWatchItem : ConfigItem
        {
            private ConfigItem _source;

            public string Ts;
            public string Enable;

            public static Dictionary<Guid, MsLprWatchItem> LoadAll()
            {
                var list = new Dictionary<Guid, MsLprWatchItem>();
                foreach (ConfigItem it in Configuration.Instance.GetItemConfigurations(ItemPluginId, null, ItemLprWatchKindId))
                {
                    var watch = new MsLprWatchItem(it.FQID, it.Name);
                    watch._source = it;
                    it.Properties.TryGetValue(ActionPropTs, out watch.Ts);
                    it.Properties.TryGetValue(ActionPropEnable, out watch.Enable);
                    it.Properties.TryGetValue(LprPropPlateList, out var lprs);
                    // A missing or blank plate property gives an empty list, not null.
                    watch.LprList = ParsePlateList(lprs);
                    list[it.FQID.ObjectId] = watch;
                }
                return list;
            }

            public static MsLprWatchItem NewItem(string name)
            {
                return new MsLprWatchItem(new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()), Guid.Empty, Guid.NewGuid(), FolderType.No, ItemLprWatchKindId), name);
            }

            /// <summary>
            /// Initialized here so an item made by NewItem has an empty list that Save can write
            /// out.
            /// </summary>
            public List<MsLprItem> LprList = new List<MsLprItem>();

            public MsLprWatchItem(FQID fqid, string name) : base(fqid, name)
            {
                HasChildren = HasChildren.No;
                HasRelated = HasRelated.No;
            }

            public void Delete()
            {
                EnvironmentManager.Instance.Log(nameof(MsLprWatchItem), false, nameof(Delete), Name);
                Configuration.Instance.DeleteItemConfiguration(ItemPluginId, _source ?? this);
            }

            public void Save()
            {
                EnvironmentManager.Instance.Log(nameof(MsLprWatchItem), false, nameof(Save), Name);
                Properties[ActionPropTs] = Ts ?? string.Empty;
                Properties[ActionPropEnable] = Enable ?? string.Empty;
                // The whole list is rewritten on each save. An empty LprList is stored as an empty
                // string.
                Properties[LprPropPlateList] = GetPlateList(LprList);

                Configuration.Instance.SaveItemConfiguration(ItemPluginId, this);
            }
        }

        /// <summary>
        /// Writes one quoted CSV line per entry, each ending with the environment newline added by
        /// AppendLine. ParsePlateList reads the text back line by line.
        /// </summary>
        private static string GetPlateList(List<MsLprItem> list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in list)
            {
                sb.AppendLine(GetCsvSafeString(item));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lines that give fewer than two fields, such as blank lines or text without a comma, are
        /// skipped. Fields after the second are ignored.
        /// </summary>
        public static List<MsLprItem> ParsePlateList(string lprs)
        {
            var list = new List<MsLprItem>();
            if (string.IsNullOrWhiteSpace(lprs)) return list;
            using (StringReader reader = new StringReader(lprs))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = ParseCsvLine(line);
                    if (parts.Length >= 2)
                    {
                        var lpr = new MsLprItem();
                        // A new Guid is made for each entry on every parse.
                        lpr.Id = Guid.NewGuid();
                        lpr.Plate = parts[0];
                        if (parts.Length >= 2) lpr.Note = parts[1];
                        list.Add(lpr);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Each field is wrapped in double quotes, with inner quotes doubled. For example, plate
        /// AB"1 and note x give "AB""1","x", which ParseCsvLine turns back into AB"1 and x.
        /// </summary>
        public static string GetCsvSafeString(MsLprItem lpr)
        {
            // 处理可能的特殊字符
            string plate = (lpr.Plate ?? "").Replace("\"", "\"\"");
            string note = (lpr.Note ?? "").Replace("\"", "\"\"");

            // 格式化输出：用双引号包裹所有字段
            return $@"""{plate}"",""{note}""";
        }

        /// <summary>
        /// A quote switches quoted mode on or off, two quotes inside quoted mode give one literal
        /// quote, and a comma splits fields only outside quotes; the quote characters themselves
        /// are dropped. Each field is trimmed after it is built, so spaces at either end are lost
        /// even inside quotes. The result always has at least one field: an empty line gives one
        /// empty field.
        /// </summary>
        public static string[] ParseCsvLine(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder currentField = new StringBuilder();
            bool inQuotes = false;

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                if (c == '"')
                {
                    // In "a""b" the pair after a is seen while in quoted mode, so one quote is
                    // appended and i skips the second one, giving a"b.
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        currentField.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                }
                else if (c == ',' && !inQuotes)
                {
                    fields.Add(currentField.ToString().Trim());
                    currentField.Clear();
                }
                else
                {
                    currentField.Append(c);
                }
            }

            // 添加最后一个字段
            fields.Add(currentField.ToString().Trim());

            return fields.ToArray();
        }

        /// <summary>
        /// Preset record stored with kind ItemPresetKindId and keyed by ObjectId in LoadAll. Unlike
        /// the other item classes, its _source field is public.
        /// </summary>
        public class MsPresetItem : ConfigItem
        {
            public ConfigItem _source;

            public string Ts;
            public string Action;
            public string Devs;

            public static MsPresetItem NewItem(string name)
            {
                return new MsPresetItem(new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()), Guid.Empty, Guid.NewGuid(), FolderType.No, ItemPresetKindId), name);
            }

            public static Dictionary<Guid, MsPresetItem> LoadAll()
            {
                var list = new Dictionary<Guid, MsPresetItem>();
                foreach (ConfigItem it in Configuration.Instance.GetItemConfigurations(ItemPluginId, null, ItemPresetKindId))
                {
                    MsPresetItem preset = new MsPresetItem(it.FQID, it.Name);
                    preset._source = it;
                    it.Properties.TryGetValue(ActionPropTs, out preset.Ts);
                    // The Action value is stored under MsAction, a key that only this class uses.
                    it.Properties.TryGetValue(ActionPropAction, out preset.Action);
                    it.Properties.TryGetValue(ActionPropDev, out preset.Devs);
                    list[it.FQID.ObjectId] = preset;
                }
                return list;
            }

            public MsPresetItem(FQID fqid, string name) : base(fqid, name)
            {
                HasChildren = HasChildren.No;
                HasRelated = HasRelated.No;
            }

            public void Delete()
            {
                EnvironmentManager.Instance.Log(nameof(MsPresetItem), false, nameof(Delete), Name);
                Configuration.Instance.DeleteItemConfiguration(ItemPluginId, _source ?? this);
            }

            public void Save()
            {
                EnvironmentManager.Instance.Log(nameof(MsPresetItem), false, nameof(Save), Name);
                Properties[ActionPropTs] = Ts ?? string.Empty;
                Properties[ActionPropAction] = Action ?? string.Empty;
                Properties[ActionPropDev] = Devs ?? string.Empty;

                Configuration.Instance.SaveItemConfiguration(ItemPluginId, this);
            }
        }

        //--------------------------------------
        public class MsPluginPropItem : ConfigItem
        {
            private ConfigItem _source;

            /// <summary>
            /// Load leaves Port at 0 and both flags false when it finds no valid stored value. New
            /// sets its own defaults instead.
            /// </summary>
            public int Port;
            public bool UseHttps;
            public bool LprEnable;
            public string LprServerAddress;
            public string LprUserName;
            public string LprPassword;
            public string LprDevs;
            /// <summary>
            /// Wraps the first stored item of kind ItemPluginPropKindId and returns it, or returns
            /// null when there is none. Further items of that kind are ignored.
            /// </summary>
            public static MsPluginPropItem Load()
            {
                foreach (ConfigItem it in Configuration.Instance.GetItemConfigurations(ItemPluginId, null, ItemPluginPropKindId))
                {
                    var prop = new MsPluginPropItem(it.FQID, it.Name);
                    prop._source = it;
                    // A missing or non-numeric port leaves Port at 0.
                    if (it.Properties.TryGetValue(PluginPropPort, out var sPort) && int.TryParse(sPort, out var port))
                        prop.Port = port;

                    if (it.Properties.TryGetValue(PluginPropUseHttps, out var sHttps))
                        prop.UseHttps = string.Compare(sHttps, ActionTrue, StringComparison.OrdinalIgnoreCase) == 0;

                    if (it.Properties.TryGetValue(PluginPropLprEnable, out var sLprEnable))
                        prop.LprEnable = string.Compare(sLprEnable, ActionTrue, StringComparison.OrdinalIgnoreCase) == 0;

                    it.Properties.TryGetValue(PluginPropLprServerAddr, out prop.LprServerAddress);
                    it.Properties.TryGetValue(PluginPropLprUser, out prop.LprUserName);
                    // The LPR password is salted with this item's ObjectId, not a camera id, so it
                    // decrypts only for the same stored item.
                    if (it.Properties.TryGetValue(PluginPropLprPass, out var sPass))
                        prop.LprPassword = DecryptPassword(sPass, it.FQID.ObjectId);
                    it.Properties.TryGetValue(PluginPropLprDev, out prop.LprDevs);
                    return prop;
                }
                return null;
            }

            /// <summary>
            /// Creates a properties item and saves it straight away. A httpsPort of 0 picks a
            /// default from r_oem: 0 gives 41443, 1 gives 42443 and any other value 49443. HTTPS
            /// and LPR are switched on and the text fields start empty. Nothing checks for an
            /// existing item, so calling New again stores another one, and Load returns only the
            /// first it finds.
            /// </summary>
            public static MsPluginPropItem New(int httpsPort = 0)
            {
                var prop = NewItem("PluginProperties");
                if (httpsPort == 0)
                {
                    switch (VersionInfo.r_oem)
                    {
                        case 0: httpsPort = 41443; break;
                        case 1: httpsPort = 42443; break;
                        default: httpsPort = 49443; break;
                    }
                }
                prop.Port = httpsPort;
                prop.UseHttps = true;
                prop.LprEnable = true;
                prop.LprServerAddress = string.Empty;
                prop.LprUserName = string.Empty;
                prop.LprPassword = string.Empty;
                prop.LprDevs = string.Empty;
                prop.Save();
                return prop;
            }
            public static MsPluginPropItem NewItem(string name)
            {
                return new MsPluginPropItem(new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()), Guid.Empty, Guid.NewGuid(), FolderType.No, ItemPluginPropKindId), name);
            }
            public MsPluginPropItem(FQID fqid, string name) : base(fqid, name)
            {
                HasChildren = HasChildren.No;
                HasRelated = HasRelated.No;
            }
            public void Save()
            {
                EnvironmentManager.Instance.Log(nameof(MsPluginPropItem), false, nameof(Save), Name);
                // Port is stored as decimal text, which Load parses back with int.TryParse.
                Properties[PluginPropPort] = Port.ToString();
                Properties[PluginPropUseHttps] = UseHttps ? ActionTrue : ActionFalse;
                Properties[PluginPropLprEnable] = LprEnable ? ActionTrue : ActionFalse;
                Properties[PluginPropLprServerAddr] = LprServerAddress ?? string.Empty;
                Properties[PluginPropLprUser] = LprUserName ?? string.Empty;
                // The password is encrypted with FQID.ObjectId as the salt, matching Load. When
                // encryption is refused, the stored password property is left unchanged.
                var enc = EncryptPassword(LprPassword ?? string.Empty, FQID.ObjectId);
                if (!string.IsNullOrEmpty(enc)) Properties[PluginPropLprPass] = enc;
                Properties[PluginPropLprDev] = LprDevs ?? string.Empty;
                Configuration.Instance.SaveItemConfiguration(ItemPluginId, this);
            }
        }
    }
}
