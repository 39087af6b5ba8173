/*
 * Holds the shared helpers for a VideoOS.Platform plugin. Init picks the plugin and item-kind
 * GUIDs from the OEM build value, sets the accepted TLS versions and loads the AES key and IV. The
 * four Item subclasses use those GUIDs to load, save and delete camera, action, preset and
 * LPR-watch records as item configurations, mapping their public fields to string properties. On
 * save, passwords are AES-encrypted, request bodies are Base64-encoded and plate lists become
 * quoted CSV lines; loading reverses each step. ExecWebCall sends an HTTP request raced against a
 * timeout, and GetWebJson, ExecWebApi and GetOnvif build on it. Init must run before any load,
 * save or password call, because they all read the values it sets.
 */
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Resources;
using System.Windows;
using System.Net;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.JsonHandling;
using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;

namespace RalvaRio {
    /// <summary>
    /// All static fields here are written by Init and read by the nested item classes and helpers;
    /// each call to Init overwrites them again.
    /// </summary>
    public class Common {

        /// <summary>
        /// Set by Init only for OEM values 0 and 1.
        /// </summary>
        public static Guid SharedNodeId;
        public static string SharedNodeName;
        public static string ManufacturerName;
        public static string ManufacturerNameLower;

        /// <summary>
        /// Plugin id passed to every GetItemConfigurations, SaveItemConfiguration and
        /// DeleteItemConfiguration call in this class.
        /// </summary>
        public static Guid ItemPluginId;
        /// <summary>
        /// Each kind id selects which stored items a LoadAll returns. NewItem stamps the same id
        /// into the FQID, so a saved item comes back under its own kind.
        /// </summary>
        public static Guid ItemCamKindId;
        public static Guid ItemActionKindId;
        public static Guid ItemPresetKindId;
        public static Guid ItemLprWatchKindId;

        public static Guid NodeCamKindId;
        public static Guid NodeActionKindId;

        /// <summary>
        /// The key and IV set in Init are shared by EncryptPassword and DecryptPassword. Aes only
        /// accepts 16, 24 or 32-byte keys and a 16-byte IV; other lengths make those calls throw,
        /// which they turn into an empty string.
        /// </summary>
        private static byte[] key;
        private static byte[] iv;

        /// <summary>
        /// A camera record stored as a plugin item configuration, with its properties copied into
        /// public fields. _source keeps the Item it was loaded from, so Delete removes that stored
        /// instance.
        /// </summary>
        public class MsCamItem : Item {
            private Item _source;

            /// <summary>
            /// The dictionary key in LoadAll. Stored items whose id is missing or unparsable are
            /// left out of the result.
            /// </summary>
            public Guid CameraId { get; set; }

            public string Model;
            public string Address;
            public string Username;
            public string Password;
            public string MenuDirs;

            public string Mac;
            public string MsType;

            /// <summary>
            /// Builds an FQID with a fresh server GUID, a fresh object id, no parent and the camera
            /// kind. Nothing is stored until Save is called.
            /// </summary>
            public static MsCamItem NewItem(string name) {
                return new MsCamItem(new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()), Guid.Empty, Guid.NewGuid(), FolderType.No, ItemCamKindId), name);
            }

            /// <summary>
            /// Fields whose property is missing end up null, because TryGetValue writes the default
            /// into its out argument. The result is keyed by CameraId rather than by object id, so
            /// when two stored items share a camera id the later one in enumeration order replaces
            /// the earlier.
            /// </summary>
            public static Dictionary<Guid, MsCamItem> LoadAll() {
                Dictionary<Guid, MsCamItem> items = new Dictionary<Guid, MsCamItem>();
                foreach (Item item in Configuration.Instance.GetItemConfigurations(ItemPluginId, null, ItemCamKindId)) {
                    var cam = new MsCamItem(item.FQID, item.Name);
                    cam._source = item;

                    string sId;
                    Guid gId;
                    // CameraId stays Guid.Empty when the property is absent or not a GUID string;
                    // the check further down then drops the item.
                    if ((item.Properties.TryGetValue(Common.CamPropId, out sId)) && (System.Guid.TryParse(sId, out gId))) {
                        cam.CameraId = gId;
                    }

                    item.Properties.TryGetValue(Common.CamPropModel, out cam.Model);
                    item.Properties.TryGetValue(Common.CamPropAddr, out cam.Address);
                    item.Properties.TryGetValue(Common.CamPropUser, out cam.Username);
                    string sPass;
                    // The stored value is Base64 AES cipher text. If decryption fails,
                    // DecryptPassword gives an empty string instead of throwing, so the camera
                    // loads with an empty password.
                    if (item.Properties.TryGetValue(Common.CamPropPass, out sPass)) {
                        cam.Password = Common.DecryptPassword(sPass);
                    }
                    item.Properties.TryGetValue(Common.CamPropMenuDirs, out cam.MenuDirs);

                    item.Properties.TryGetValue(Common.CamPropMac, out cam.Mac);
                    item.Properties.TryGetValue(Common.CamPropType, out cam.MsType);

                    // An item without a usable camera id never reaches the dictionary, so callers
                    // of LoadAll cannot reach it to save or delete it.
                    if (cam.CameraId != Guid.Empty) {
                        items[cam.CameraId] = cam;
                    }
                }
                return items;
            }

            /// <summary>
            /// Marks the item as having children and related items for the platform's item tree.
            /// </summary>
            public MsCamItem(FQID fqid, string name)
                : base(fqid, name)
            {
                HasChildren = HasChildren.Yes;
                HasRelated  = HasRelated.Yes;
            }

            /// <summary>
            /// Deletes the Item it was loaded from when there is one; otherwise it passes this
            /// object, as for a NewItem.
            /// </summary>
            public void Delete() {
                EnvironmentManager.Instance.Log("MsCamItem", false, "Delete", this.Name);
                Configuration.Instance.DeleteItemConfiguration(ItemPluginId, _source != null ? _source : this);
            }

            /// <summary>
            /// Every field is written back, with null turned into an empty string, so after one
            /// save and load the null fields read as "". CameraId is written in the default "D"
            /// format, which Guid.TryParse in LoadAll accepts.
            /// </summary>
            public void Save() {
                EnvironmentManager.Instance.Log("MsCamItem", false, "Save", this.Name);

                this.Properties[CamPropId] = this.CameraId.ToString();
                this.Properties[CamPropModel] = this.Model ?? string.Empty;
                this.Properties[CamPropAddr] = this.Address ?? string.Empty;
                this.Properties[CamPropUser] = this.Username ?? string.Empty;
                // The password is encrypted again on every save. An empty password is stored as an
                // empty string, and DecryptPassword maps that back to empty.
                this.Properties[CamPropPass] = Common.EncryptPassword(this.Password ?? string.Empty);
                this.Properties[CamPropMenuDirs] = this.MenuDirs ?? string.Empty;

                this.Properties[CamPropMac] = this.Mac ?? string.Empty;
                this.Properties[CamPropType] = this.MsType ?? string.Empty;

                Configuration.Instance.SaveItemConfiguration(ItemPluginId, this);
            }
        }

        /// <summary>
        /// An action record with two request sets (condition, method, URL, body and expected text,
        /// then the same fields with suffix 2), plus menu placement and device fields. It loads,
        /// saves and deletes the same way as the camera item.
        /// </summary>
        public class MsActionItem : Item {
            private Item _source;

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

            public static MsActionItem NewItem(string name) {
                return new MsActionItem(new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()), Guid.Empty, Guid.NewGuid(), FolderType.No, ItemActionKindId), name);
            }

            public static Dictionary<Guid, MsActionItem> LoadAll() {
                Dictionary<Guid, MsActionItem> readList = new Dictionary<Guid, MsActionItem>();
                foreach (Item item in Configuration.Instance.GetItemConfigurations(ItemPluginId, null, ItemActionKindId)) {
                    var action = new MsActionItem(item.FQID, item.Name);
                    action._source = item;

                    item.Properties.TryGetValue(Common.ActionPropBuiltin, out action.Builtin);
                    item.Properties.TryGetValue(Common.ActionPropCheck, out action.CheckCond);
                    item.Properties.TryGetValue(Common.ActionPropMenuDir, out action.MenuDir);
                    item.Properties.TryGetValue(Common.ActionPropMenuName, out action.MenuName);

                    item.Properties.TryGetValue(Common.ActionPropRule, out action.IsRule);
                    item.Properties.TryGetValue(Common.ActionPropTs, out action.Ts);
                    item.Properties.TryGetValue(Common.ActionPropDesc, out action.Desc);
                    item.Properties.TryGetValue(Common.ActionPropMethod, out action.Method);
                    item.Properties.TryGetValue(Common.ActionPropUrl, out action.Url);
                    string sBody;
                    // The body is kept Base64-encoded; a value that is not valid Base64 loads as
                    // an empty body.
                    if (item.Properties.TryGetValue(Common.ActionPropBody, out sBody)) {
                        action.Body = Common.DecodeBody(sBody);
                    }
                    item.Properties.TryGetValue(Common.ActionPropExpected, out action.Expected);

                    item.Properties.TryGetValue(Common.ActionPropCheck2, out action.CheckCond2);
                    item.Properties.TryGetValue(Common.ActionPropMethod2, out action.Method2);
                    item.Properties.TryGetValue(Common.ActionPropUrl2, out action.Url2);
                    string sBody2;
                    if (item.Properties.TryGetValue(Common.ActionPropBody2, out sBody2)) {
                        action.Body2 = Common.DecodeBody(sBody2);
                    }
                    item.Properties.TryGetValue(Common.ActionPropExpected2, out action.Expected2);

                    item.Properties.TryGetValue(Common.ActionPropDev, out action.Devs);

                    // Keyed by the stored item's object id, so every stored action gets its own
                    // entry.
                    readList[item.FQID.ObjectId] = action;
                }
                return readList;
            }

            public MsActionItem(FQID fqid, string name)
                : base(fqid, name)
            {
                HasChildren = HasChildren.Yes;
                HasRelated  = HasRelated.Yes;
            }

            public void Delete() {
                EnvironmentManager.Instance.Log("MsActionItem", false, "Delete", this.Name);
                Configuration.Instance.DeleteItemConfiguration(ItemPluginId, _source != null ? _source : this);
            }

            public void Save() {
                EnvironmentManager.Instance.Log("MsActionItem", false, "Save", this.Name);

                this.Properties[Common.ActionPropBuiltin] = this.Builtin ?? string.Empty;
                this.Properties[Common.ActionPropCheck] = this.CheckCond ?? string.Empty;
                this.Properties[Common.ActionPropMenuDir] = this.MenuDir ?? string.Empty;
                this.Properties[Common.ActionPropMenuName] = this.MenuName ?? string.Empty;

                this.Properties[Common.ActionPropRule] = this.IsRule ?? string.Empty;
                this.Properties[Common.ActionPropTs] = this.Ts ?? string.Empty;
                this.Properties[Common.ActionPropDesc] = this.Desc ?? string.Empty;
                this.Properties[Common.ActionPropMethod] = this.Method ?? string.Empty;
                this.Properties[Common.ActionPropUrl] = this.Url ?? string.Empty;
                // The body is Base64 of its UTF-8 bytes; for example "{}" (bytes 0x7B 0x7D) is
                // stored as "e30=".
                this.Properties[Common.ActionPropBody] = Common.EncodeBody(this.Body ?? string.Empty);
                this.Properties[Common.ActionPropExpected] = this.Expected ?? string.Empty;

                this.Properties[Common.ActionPropCheck2] = this.CheckCond2 ?? string.Empty;
                this.Properties[Common.ActionPropMethod2] = this.Method2 ?? string.Empty;
                this.Properties[Common.ActionPropUrl2] = this.Url2 ?? string.Empty;
                this.Properties[Common.ActionPropBody2] = Common.EncodeBody(this.Body2 ?? string.Empty);
                this.Properties[Common.ActionPropExpected2] = this.Expected2 ?? string.Empty;

                this.Properties[Common.ActionPropDev] = this.Devs ?? string.Empty;

                Configuration.Instance.SaveItemConfiguration(ItemPluginId, this);
            }
        }
    
        /// <summary>
        /// A preset record with a timestamp, an action and devices. It shares the ActionPropTs and
        /// ActionPropDev keys with the action items and is kept apart only by ItemPresetKindId.
        /// </summary>
        public class MsPresetItem : Item {
            public Item _source;

            public string Ts;
            public string Action;
            public string Devs;

            public static MsPresetItem NewItem(string name) {
                return new MsPresetItem(new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()), Guid.Empty, Guid.NewGuid(), FolderType.No, ItemPresetKindId), name);
            }

            public static Dictionary<Guid, MsPresetItem> LoadAll() {
                Dictionary<Guid, MsPresetItem> readList = new Dictionary<Guid, MsPresetItem>();
                foreach (Item item in Configuration.Instance.GetItemConfigurations(ItemPluginId, null, ItemPresetKindId)) {
                    // The variable named action holds the preset being built.
                    var action = new MsPresetItem(item.FQID, item.Name);
                    action._source   = item;

                    item.Properties.TryGetValue(Common.ActionPropTs, out action.Ts);
                    item.Properties.TryGetValue(Common.ActionPropAction, out action.Action);
                    item.Properties.TryGetValue(Common.ActionPropDev, out action.Devs);

                    readList[item.FQID.ObjectId] = action;
                }
                return readList;
            }

            public MsPresetItem(FQID fqid, string name)
                : base(fqid, name)
            {
                HasChildren = HasChildren.Yes;
                HasRelated  = HasRelated.Yes;
            }

            public void Delete() {
                EnvironmentManager.Instance.Log("MsPresetItem", false, "Delete", this.Name);
                Configuration.Instance.DeleteItemConfiguration(ItemPluginId, _source != null ? _source : this);
            }

            public void Save() {
                EnvironmentManager.Instance.Log("MsPresetItem", false, "Save", this.Name);

                this.Properties[ActionPropTs] = this.Ts ?? String.Empty;
                this.Properties[ActionPropAction] = this.Action ?? String.Empty;
                this.Properties[ActionPropDev] = this.Devs ?? String.Empty;

                Configuration.Instance.SaveItemConfiguration(ItemPluginId, this);
            }
        }
    
        /// <summary>
        /// An LPR watch record: a timestamp, an enable flag and a list of plates, stored together
        /// in one property.
        /// </summary>
        public class MsLprWatchItem : Item {
            private Item _source;

            public string Ts;
            public string Enable;
            /// <summary>
            /// Starts out empty so that a new watch saves an empty list; LoadAll replaces it with
            /// the parsed list.
            /// </summary>
            public List<MsLprItem> LprList = new List<MsLprItem>();

            public static Dictionary<Guid, MsLprWatchItem> LoadAll() {
                Dictionary<Guid, MsLprWatchItem> items = new Dictionary<Guid, MsLprWatchItem>();
                foreach (Item item in Configuration.Instance.GetItemConfigurations(ItemPluginId, null, ItemLprWatchKindId)) {
                    var watch = new MsLprWatchItem(item.FQID, item.Name);
                    watch._source = item;

                    item.Properties.TryGetValue(Common.ActionPropTs, out watch.Ts);
                    item.Properties.TryGetValue(Common.ActionPropEnable, out watch.Enable);

                    string sLprs;
                    item.Properties.TryGetValue(Common.LprPropPlateList, out sLprs);
                    // When the property is missing, ParsePlateList gets null and returns an empty
                    // list, so LprList is never null after a load.
                    watch.LprList = Common.ParsePlateList(sLprs);

                    items[item.FQID.ObjectId] = watch;
                }
                return items;
            }

            public static MsLprWatchItem NewItem(string name) {
                return new MsLprWatchItem(new FQID(new ServerId("XPCO", "localhost", 80, Guid.NewGuid()), Guid.Empty, Guid.NewGuid(), FolderType.No, ItemLprWatchKindId), name);
            }

            public MsLprWatchItem(FQID fqid, string name)
                : base(fqid, name)
            {
                HasChildren = HasChildren.Yes;
                HasRelated  = HasRelated.Yes;
            }

            public void Delete() {
                EnvironmentManager.Instance.Log("MsLprWatchItem", false, "Delete", this.Name);
                Configuration.Instance.DeleteItemConfiguration(ItemPluginId, _source != null ? _source : this);
            }

            public void Save() {
                EnvironmentManager.Instance.Log("MsLprWatchItem", false, "Save", this.Name);

                this.Properties[ActionPropTs] = this.Ts ?? string.Empty;
                this.Properties[ActionPropEnable] = this.Enable ?? string.Empty;
                // Each plate becomes one quoted CSV line, which ParsePlateList splits again on
                // load.
                this.Properties[LprPropPlateList] = Common.GetPlateList(this.LprList);

                Configuration.Instance.SaveItemConfiguration(ItemPluginId, this);
            }
        }
    
        /// <summary>
        /// One plate entry. Id is not persisted: ParsePlateList gives each entry a new Guid on
        /// every load, so Ids differ from one load to the next.
        /// </summary>
        public class MsLprItem {
            public Guid Id;
            public string Plate;
            public string Note;
        }

        #region Camera Configuration Property Keys
        /// <summary>
        /// LoadAll looks properties up by these exact strings, so renaming one hides values saved
        /// under the old name.
        /// </summary>
        public const string CamPropId = "MsCameraId";
        public const string CamPropModel = "Model";
        public const string CamPropAddr = "Address";
        public const string CamPropUser = "UserName";
        public const string CamPropPass = "Password";
        public const string CamPropMenuDirs = "MsMenuDirs";
        private const string CamPropMac = "MacAddress";
        private const string CamPropType = "MsType";

        public const string StatusOnline = "online";
        public const string StatusOffline = "offline";
        public const string StatusUnauth = "unauthorized";
        public const string StatusConnect = "connecting";

        public const string TypeCCTV = "CCTV";
        public const string TypeLPR = "LPR";
        #endregion

        #region Action Configuration Property Keys
        /// <summary>
        /// ActionPropTs and ActionPropDev are also used by the preset and watch items, and
        /// ActionPropEnable by the watch item.
        /// </summary>
        public const string ActionPropEnable = "MsEnable";
        private const string ActionPropBuiltin = "MsBuiltin";
        public const string ActionPropCheck = "MsCheck";
        public const string ActionPropMenuDir = "MsMenuDir";
        public const string ActionPropMenuName = "MsMenuName";
        private const string ActionPropRule = "MsRule";
        private const string ActionPropTs = "MsTs";
        private const string ActionPropDesc = "MsDesc";
        public const string ActionPropMethod = "MsMethod";
        public const string ActionPropUrl = "MsUrl";
        public const string ActionPropBody = "MsBody";
        public const string ActionPropExpected = "MsExpected";

        public const string ActionPropCheck2 = "MsCheck2";
        public const string ActionPropMethod2 = "MsMethod2";
        public const string ActionPropUrl2 = "MsUrl2";
        public const string ActionPropBody2 = "MsBody2";
        public const string ActionPropExpected2 = "MsExpected2";

        private const string ActionPropAction = "MsAction";
        private const string ActionPropDev = "MsDev";
        #endregion

        #region Watch LPR Configuration Property Keys
        public const string LprPropPlateList = "MsPlateList";
        #endregion

        public const string MenuRoot = "root";
        public const string ActionTrue = "True";
        public const string ActionFalse = "False";
        public const string ActionBuiltin = "Builtin";
        public const string ActionUser = "UserDefine";

        /// <summary>
        /// Must run before anything that reads the GUIDs, the manufacturer name or the cipher key.
        /// </summary>
        public static void Init() {

            // For any OEM value other than 0 or 1 the GUIDs stay Guid.Empty and ManufacturerName
            // stays null, so the ToLower call below throws a NullReferenceException.
            switch (VersionInfo.r_oem) {
                case 0 :
                    SharedNodeId        = new Guid("D470B78C-264C-C829-2F6D-61AC89CE21C9");
                    ManufacturerName    = "Torvonix";

                    ItemPluginId        = new Guid("2dd992c6-0ed1-4deb-82e7-bfc86acc0e3a");
                    ItemCamKindId       = new Guid("BD3BCB7E-F358-4979-A60E-29762355B8E8");
                    ItemActionKindId    = new Guid("3C311188-73F8-4D5B-ABED-4A2C33666EE2");
                    ItemPresetKindId    = new Guid("1BDC803F-CCAF-45AB-B3E3-2964B57391DD");
                    ItemLprWatchKindId  = new Guid("AB349525-FB48-45E5-A2B8-7781B29E1DF3");

                    NodeCamKindId       = new Guid("57327a3e-e4d8-45ba-9a0c-25e5396a539e");
                    NodeActionKindId    = new Guid("64B4513C-BFBA-482A-9500-90A5DB3B1727");
                    break;

                case 1 :
                    SharedNodeId        = new Guid("A1B2C3D4-E5F6-4711-2233-445566778899");
                    ManufacturerName    = "IPCAM";

                    ItemPluginId        = new Guid("BB0D27FA-6A1A-41B6-97F1-8C24C1936BAA");
                    ItemCamKindId       = new Guid("DBCD1E39-ADA6-43F0-989D-263777ABB3BE");
                    ItemActionKindId    = new Guid("4C47D7CC-C82B-4C73-8018-7CB8E9BE9695");
                    ItemPresetKindId    = new Guid("D03A23D9-A7B7-4772-9896-668CAA77AA3E");
                    ItemLprWatchKindId  = new Guid("C6A9AD2C-76C2-4A40-BD20-37FA1FA2F64E");

                    NodeCamKindId       = new Guid("92127801-0CDB-421E-8A83-D037ADC4406C");
                    NodeActionKindId    = new Guid("0DD70BE6-853F-4E30-9467-BA49D9891C3A");
                    break;
            }

            // The node name is the manufacturer name followed by " Plugin".
            SharedNodeName = ManufacturerName + " Plugin";
            ManufacturerNameLower = ManufacturerName.ToLower();

            // also accept TLS 1.1/ 1.2
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Password encryption key and vector
            key  = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_KEY_0000000");
            // The UTF-8 bytes of these two strings become the AES key and IV, so any replacement
            // must encode to exactly 32 and 16 bytes.
            iv = Encoding.UTF8.GetBytes("REPLACE_16B_IV00");
        }

        public static string GetVersionString() {
            var version = new StringBuilder();

            version.Append(VersionInfo.r_major).Append(".").Append(VersionInfo.r_minor);
            version.Append(".").Append(VersionInfo.r_oem).Append(".").Append(VersionInfo.r_build);
            if (!string.IsNullOrWhiteSpace(VersionInfo.r_reversion))
                version.Append("-").Append(VersionInfo.r_reversion);

            return version.ToString();
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method, including the evaluation of
        /// their arguments, are removed from builds without DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DevLog(string nameOfClass, bool error, string where, [Localizable(false)] string text, object[] args = null) {
            VideoOS.Platform.EnvironmentManager.Instance.Log(nameOfClass, error, where, text, args);
        }

        /// <summary>
        /// Uses AES in CBC mode with PKCS7 padding and the shared key and IV, writes the text as
        /// UTF-8 through StreamWriter, and returns Base64. A 5-character password pads to one
        /// 16-byte block, which is 24 Base64 characters. Empty input or any failure returns an
        /// empty string.
        /// </summary>
        public static string EncryptPassword(string plainText) {
            if (string.IsNullOrEmpty(plainText)) {
                return string.Empty;
            }

            try {
                using (var aes = Aes.Create()) {
                    aes.Key     = key;
                    aes.IV      = iv;
                    aes.Mode    = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;

                    var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (var msEnc = new MemoryStream()) {
                        // The inner usings must close first: disposing the writer flushes into the
                        // CryptoStream, and disposing the CryptoStream writes the final padded
                        // block. ToArray still works after the MemoryStream has been closed.
                        using (var csEnc = new CryptoStream(msEnc, encryptor, CryptoStreamMode.Write)) {
                            using (var swEnc = new StreamWriter(csEnc)) {
                                swEnc.Write(plainText);
                            }
                        }
                        return Convert.ToBase64String(msEnc.ToArray());
                    }
                }
            }
            catch (Exception ex) {
                EnvironmentManager.Instance.Log("Common", true, "EncryptPassword", $"Error: {ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Reverses EncryptPassword. A bad Base64 string, a different key or bad padding returns an
        /// empty string without logging, and the next Save then stores that empty password.
        /// </summary>
        public static string DecryptPassword(string cipherText) {
            if (string.IsNullOrEmpty(cipherText)) {
                return string.Empty;
            }

            try {
                var cipherBytes = Convert.FromBase64String(cipherText);

                using (var aes = Aes.Create()) {
                    aes.Key     = key;
                    aes.IV      = iv;
                    aes.Mode    = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;

                    var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (var msDec = new MemoryStream(cipherBytes)) {
                        using (var csDec = new CryptoStream(msDec, decryptor, CryptoStreamMode.Read)) {
                            using (var srDec = new StreamReader(csDec)) {
                                return srDec.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception) {
                return string.Empty;
            }
        }

        /// <summary>
        /// A UTF-8 to Base64 round trip with DecodeBody; empty input maps to empty output.
        /// </summary>
        public static string EncodeBody(string plainText) {
            if (string.IsNullOrEmpty(plainText)) {
                return string.Empty;
            }

            try {
                byte[] bytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(bytes);
            }
            catch (Exception ex) {
                EnvironmentManager.Instance.Log("Common", true, "EncodeBody", $"Error: {ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Input that is not valid Base64, such as a body stored as raw text, decodes to an empty
        /// string.
        /// </summary>
        public static string DecodeBody(string encodedText) {
            if (string.IsNullOrEmpty(encodedText)) {
                return string.Empty;
            }

            try {
                byte[] bytes = Convert.FromBase64String(encodedText);
                return Encoding.UTF8.GetString(bytes);
            }
            catch (Exception) {
                return string.Empty;
            }
        }

        /// <summary>
        /// The path must be an absolute URI, such as a WPF pack URI. The image is copied into a new
        /// Bitmap because Image.FromStream needs its stream open for the image's lifetime, and the
        /// copy can outlive both usings. The caller owns the returned bitmap.
        /// </summary>
        public static System.Drawing.Image GetImageFromResource(string resourcePath) {
            StreamResourceInfo resourceInfo = Application.GetResourceStream(
                new Uri(resourcePath, UriKind.Absolute));

            if (resourceInfo == null) {
                throw new FileNotFoundException($"Resource '{resourcePath}' not found.");
            }

            using (Stream stream = resourceInfo.Stream) {
                using (var image = System.Drawing.Image.FromStream(stream)) {
                    return new System.Drawing.Bitmap(image);
                }
            }
        }

        /// <summary>
        /// AppendLine ends every entry, including the last, with Environment.NewLine, which
        /// StringReader.ReadLine in ParsePlateList splits on.
        /// </summary>
        private static string GetPlateList(List<MsLprItem> list) {
            StringBuilder sb = new StringBuilder();

            foreach (var item in list) {
                sb.AppendLine(GetCsvSafeString(item));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lines with fewer than two fields are skipped, and fields after the second are ignored.
        /// For example the line "AB12","gate" gives Plate AB12 and Note gate.
        /// </summary>
        public static List<MsLprItem> ParsePlateList(string lprs) {
            var list = new List<MsLprItem>();
            if (String.IsNullOrWhiteSpace(lprs))
                return list;

            var reader = new StringReader(lprs);
            string line;
            while ((line = reader.ReadLine()) != null) {
                var parts = ParseCsvLine(line);
                if (parts.Length >= 2) {
                    MsLprItem item =  new MsLprItem();

                    item.Id     = Guid.NewGuid();
                    item.Plate  = parts[0];

                    if (parts.Length >= 2) {
                        item.Note = parts[1];
                    }

                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Doubles each quote and wraps both fields in quotes, so commas and quotes survive
        /// ParseCsvLine. For example the plate ab"c is written as "ab""c". Plate and Note must be
        /// non-null.
        /// </summary>
        public static string GetCsvSafeString(MsLprItem lpr) {
            var sPlate  = lpr.Plate.Replace("\"", "\"\"");
            var sNote   = lpr.Note.Replace("\"", "\"\"");
            return $"\"{sPlate}\",\"{sNote}\"";
        }

        /// <summary>
        /// Walks the line once. A quote toggles quoted mode, two quotes inside quoted mode add one
        /// literal quote, and a comma outside quotes ends a field. For example "a,b","c""d" gives
        /// the fields a,b and c"d. Each field is trimmed, so spaces at the edges of quoted text are
        /// lost.
        /// </summary>
        public static string[] ParseCsvLine(string line) {
            var result = new List<string>();
            var sb = new StringBuilder();
            bool inQuotes = false;

            for (int i = 0; i < line.Length; i++) {
                var c = line[i];

                if (c == '"') {
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"') {
                        // escaped quote
                        sb.Append('"');
                        i++;
                    } else {
                        inQuotes = !inQuotes;
                    }
                }
                else if (c == ',' && !inQuotes) {
                    result.Add(sb.ToString().Trim());
                    sb.Clear();
                }
                else {
                    sb.Append(c);
                }
            }

            // The last field is always added, so an empty line yields one empty field, which
            // ParsePlateList rejects.
            result.Add(sb.ToString().Trim());
            return result.ToArray();
        }

        /// <summary>
        /// Compares the name with each analytics event name, ignoring case, and returns on the
        /// first match. It builds a new AnalyticsEventFolder on every call.
        /// </summary>
        public static bool IsAnalyticExist(string name) {
            var analyticsEventFolder = new AnalyticsEventFolder();
            foreach (var analyticsEvent in analyticsEventFolder.AnalyticsEvents) {
                if (String.Compare(analyticsEvent.Name, name, StringComparison.OrdinalIgnoreCase) == 0) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the request fails or when the response is not JSON that JsonReader can
        /// parse.
        /// </summary>
        public static async Task<ElementList> GetWebJson(WebCall call) {
            var sJson = await Common.ExecWebCall(call);
            if (sJson == null) {
                return null;
            }

            try {
                return new JsonReader(sJson).Parse();
            }
            catch (System.Exception) {
                return null;
            }
        }

        /// <summary>
        /// Returns true for a non-empty response when Expected is blank or appears in it as a
        /// case-sensitive substring; for example Expected "OK" matches "StatusOK".
        /// </summary>
        public static async Task<bool> ExecWebApi(WebCall call) {
            var sResp = await Common.ExecWebCall(call);
            if (string.IsNullOrEmpty(sResp)) {
                return false;
            }

            if ((string.IsNullOrWhiteSpace(call.Expected)) || (sResp.Contains(call.Expected))) {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Describes one request. Url is appended to Address; the file fields switch ExecWebCall to
        /// a multipart upload.
        /// </summary>
        public class WebCall {
            public string Address;
            public string Username;
            public string Password;
            public string Method;
            public string Url;
            public string Body;
            public string Expected;
            public string ContentType;
            /// <summary>
            /// In milliseconds; zero or less means the 2000 ms default. Each phase of a request
            /// gets this limit on its own.
            /// </summary>
            public int Timeout;

            /// <summary>
            /// Only controls logging in the outer catch of ExecWebCall.
            /// </summary>
            public bool LogErr = true;
            //file
            public string FileFieldName;
            public string FileName;
            public byte[] FileContent;
        }

        /// <summary>
        /// Trims trailing slashes from Address and appends Url, so Url should start with "/"; for
        /// example base "h/" and "/p" give "h/p". A null Address throws to the caller before the
        /// try. The method returns the response text, or null on a bad URI, a timeout, a write
        /// error or a response error.
        /// </summary>
        public static async Task<string> ExecWebCall(WebCall call) {
            string sUrl = call.Address.TrimEnd('/') + call.Url;

            try {
                Uri validatedUri;
                if (!Uri.TryCreate(sUrl, UriKind.Absolute, out validatedUri)) {
                    EnvironmentManager.Instance.Log("Common", false, "ExecWebCall", $"Invalid URI format: {sUrl}");
                    return null;
                }

                var webReq = (HttpWebRequest)WebRequest.Create(validatedUri);
                // These credentials are used to answer authentication challenges from the server.
                webReq.Credentials = new NetworkCredential(call.Username, call.Password);
                // no certificate check on the camera's own request: cameras answer with self-signed certificates
                webReq.ServerCertificateValidationCallback = (sndr, cert, chain, sslPolicyErrors) => true;

                // HttpWebRequest.Timeout does not apply to the async calls used below, which is
                // why each phase races against a Task.Delay of the same length.
                if (call.Timeout <= 0) {
                    webReq.Timeout = 2000;
                }
                else {
                    webReq.Timeout = call.Timeout;
                }

                // Only POST and PUT set Method and send a body. Any other value, such as DELETE,
                // is not applied, so the request goes out as the default GET.
                if ((call.Method != null) && ((call.Method == "POST") || (call.Method == "PUT"))) {
                    webReq.Method = call.Method;

                    // When both a file and a Body are set, the file upload is sent and Body is
                    // ignored.
                    if ((call.FileContent != null) && (!string.IsNullOrEmpty(call.FileFieldName))) {
                        // FILE UPLOAD
                        var writeTask = System.Threading.Tasks.Task.Run(async () => {
                            try {
                                // The boundary is made from the current tick count in hex, so it
                                // changes with every call.
                                string boundary = "----WebKitFormBoundary" + DateTime.Now.Ticks.ToString("x");
                                webReq.ContentType = $"multipart/form-data; boundary={boundary}";

                                using (var requestStream = await webReq.GetRequestStreamAsync()) 
                                using (var writer = new StreamWriter(requestStream, new UTF8Encoding(false))) {
                                    writer.Write($"--{boundary}\r\n");
                                    writer.Write($"Content-Disposition: form-data; name=\"{call.FileFieldName}\"; filename=\"{call.FileName ?? "file.txt"}\"\r\n");
                                    writer.Write("Content-Type: application/octet-stream\r\n\r\n");
                                    // Flushing here puts the part headers on the stream before the
                                    // file bytes, which are written to requestStream directly.
                                    writer.Flush();

                                    await requestStream.WriteAsync(call.FileContent, 0, call.FileContent.Length);

                                    // The closing boundary goes through the writer after the raw
                                    // bytes, so the final Flush is needed before disposal.
                                    writer.Write($"\r\n--{boundary}--\r\n");
                                    writer.Flush();
                                }

                                return true;
                            }
                            catch (Exception ex) {
                                EnvironmentManager.Instance.Log("Common", false, "ExecWebCall", $"File upload error: {ex.Message}");
                                return false;
                            }
                        });

                        // The upload and the response each get their own full Timeout, so a call
                        // can take about twice Timeout in total.
                        var timeoutTask = Task.Delay(webReq.Timeout);
                        var completedTask = await Task.WhenAny(writeTask, timeoutTask);

                        if (completedTask == timeoutTask) {
                            EnvironmentManager.Instance.Log("Common", false, "ExecWebCall", $"Timeout for file upload {validatedUri}");
                            // Aborting the request makes the pending stream work fail, and the
                            // call returns null.
                            webReq.Abort();
                            return null;
                        }

                        // The write task has already finished here; false means it logged an
                        // error.
                        if (!await writeTask) {
                            return null;
                        }
                    }
                    else if (!string.IsNullOrEmpty(call.Body)) {
                        // NORMAL POST
                        var writeTask = System.Threading.Tasks.Task.Run(async () => {
                            try {
                                // When no ContentType is given, the body is sent as UTF-8 JSON.
                                if (string.IsNullOrEmpty(call.ContentType)) {
                                    webReq.ContentType = "application/json; charset=utf-8";
                                }
                                else {
                                    webReq.ContentType = call.ContentType;
                                }

                                byte[] bodyBytes = System.Text.Encoding.UTF8.GetBytes(call.Body);
                                // ContentLength must be set before GetRequestStreamAsync is
                                // called, and it counts UTF-8 bytes, not characters.
                                webReq.ContentLength = bodyBytes.Length;

                                using (var requestStream = await webReq.GetRequestStreamAsync()) {
                                    await requestStream.WriteAsync(bodyBytes, 0, bodyBytes.Length);
                                }

                                return true;
                            }
                            catch (Exception ex) {
                                EnvironmentManager.Instance.Log("Common", false, "ExecWebCall", $"Request {call.Address} error: {ex.Message}");
                                return false;
                            }
                        });

                        var timeoutTask = Task.Delay(webReq.Timeout);
                        var completedTask = await Task.WhenAny(writeTask, timeoutTask);

                        if (completedTask == timeoutTask) {
                            EnvironmentManager.Instance.Log("Common", false, "ExecWebCall", $"Timeout for post {validatedUri}");
                            webReq.Abort();
                            return null;
                        }

                        if (!await writeTask) {
                            return null;
                        }
                    }
                }

                // For a non-success status code, GetResponseAsync throws a WebException, which is
                // caught and turned into null, so error bodies are never returned.
                var respTask = System.Threading.Tasks.Task.Run(async () => {
                    try {
                        using (WebResponse response = await webReq.GetResponseAsync()) {
                            using (Stream stream = response.GetResponseStream()) {
                                using (StreamReader reader = new StreamReader(stream)) {
                                    return reader.ReadToEnd();
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        EnvironmentManager.Instance.Log("Common", false, "ExecWebCall", $"Request {call.Address} error: {ex.Message}");
                        return null;
                    }
                });

                // A new timer starts for the response phase, separate from any write timer.
                var timeoutResp = Task.Delay(webReq.Timeout);
                var completedResp = await Task.WhenAny(respTask, timeoutResp);

                if (completedResp == timeoutResp) {
                    EnvironmentManager.Instance.Log("Common", false, "ExecWebCall", $"Timeout for resp {validatedUri}");
                    webReq.Abort();
                    return null;
                }

                // respTask has already finished, so this only unwraps its string or null.
                return await respTask;
            }
            catch (Exception ex) {
                // Exceptions thrown outside the inner tasks, such as from WebRequest.Create, land
                // here and the method returns null.
                if (call.LogErr) {
                    EnvironmentManager.Instance.Log("Common", false, "ExecWebCall", $"Request {call.Address} error: {ex.Message}");
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a WS-Security UsernameToken with a PasswordDigest of Base64(SHA1(nonce + created
        /// + password)) and sends it through ExecWebCall. call.Password and call.Body must be
        /// non-null, and Body must contain the literal {Security}. Body and ContentType are
        /// overwritten on the object passed in, so sending the same object again resends the first
        /// header.
        /// </summary>
        public static async Task<string> GetOnvif(WebCall call) {
            byte[] nonceBytes   = Guid.NewGuid().ToByteArray();
            string sNonce       = Convert.ToBase64String(nonceBytes);

            // UTC timestamp + format ISO-8601
            string sCreated     = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            // The nonce is the 16 bytes of a new GUID; the same bytes are hashed and sent as
            // Base64.
            string sPwDigest;
            using (var sha1 = System.Security.Cryptography.SHA1.Create()) {
                byte[] createdBytes     = Encoding.UTF8.GetBytes(sCreated);
                byte[] passwordBytes    = Encoding.UTF8.GetBytes(call.Password);

                // The bytes are laid out as 16 nonce bytes, 20 bytes of the created time
                // (yyyy-MM-ddTHH:mm:ssZ is 20 characters) and the password bytes. An 8-byte
                // password gives 44 bytes, hashed to 20 bytes, which is 28 Base64 characters.
                byte[] combined = new byte[nonceBytes.Length + createdBytes.Length + passwordBytes.Length];
                Buffer.BlockCopy(nonceBytes, 0, combined, 0, nonceBytes.Length);
                Buffer.BlockCopy(createdBytes, 0, combined, nonceBytes.Length, createdBytes.Length);
                Buffer.BlockCopy(passwordBytes, 0, combined, nonceBytes.Length + createdBytes.Length, passwordBytes.Length);

                byte[] hash = sha1.ComputeHash(combined);
                sPwDigest   = Convert.ToBase64String(hash);
            }

            // Carries the same nonce and created values that went into the digest, so the server
            // can recompute it.
            string sSecHeader =
    $@"
    <Security s:mustUnderstand=""1"" xmlns=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"">
      <UsernameToken>
        <Username>{call.Username}</Username>
        <Password Type=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest"">{sPwDigest}</Password>
        <Nonce EncodingType=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary"">{sNonce}</Nonce>
        <Created xmlns=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"">{sCreated}</Created>
      </UsernameToken>
    </Security>";

            // Replaces every occurrence of {Security} in the body with the header and marks the
            // request as SOAP 1.2 before sending.
            call.Body = call.Body.Replace("{Security}", sSecHeader);
            call.ContentType = "application/soap+xml";
            return await Common.ExecWebCall(call);
        }

    }
}
