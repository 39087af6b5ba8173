/*
 * Builds the in-memory lookup tables the background plugin works from and keeps stored built-in
 * actions in step with a default file. LoadConfig reloads cameras (by id and by upper-cased MAC),
 * actions, presets and a lower-cased plate index drawn from enabled LPR watch lists, replacing
 * each table with a new dictionary. CheckConfig reads DefaultConfig.json beside the assembly and
 * passes its BuiltinAction list to checkAction, which adds, rewrites or deletes stored built-in
 * actions so they match the file. LoadConfig reads CameraLPR.Instance, so that instance must exist
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using VideoOS.Platform.JsonHandling;

namespace ObjectBackground.Background
{
    /// <summary>
    /// One watch-list hit for a plate: Name is the watch list's name and Note is the note stored
    /// with that plate entry.
    /// </summary>
    public class MsLpr
    {
        public string Name;
        public string Note;
    }

    class ConfigAssistant
    {
        /// <summary>
        /// Shared instance, created in the plugin definition's static constructor.
        /// </summary>
        public static ConfigAssistant Instance;

        /// <summary>
        /// Keyed by upper-cased MAC; only the first camera seen for a MAC is kept, and cameras
        /// without a MAC are left out.
        /// </summary>
        private Dictionary<string, RalvaRio.Common.MsCamItem> _macCams = new Dictionary<string, RalvaRio.Common.MsCamItem>();
        private Dictionary<Guid, RalvaRio.Common.MsCamItem> _dicCams = new Dictionary<Guid, RalvaRio.Common.MsCamItem>();
        private Dictionary<Guid, RalvaRio.Common.MsActionItem> _dicActions = new Dictionary<Guid, RalvaRio.Common.MsActionItem>();
        private Dictionary<Guid, RalvaRio.Common.MsPresetItem> _dicPresets = new Dictionary<Guid, RalvaRio.Common.MsPresetItem>();
        /// <summary>
        /// Keyed by lower-cased plate; each list holds one entry per enabled, event-matched watch
        /// list containing that plate.
        /// </summary>
        private Dictionary<string, List<MsLpr>> _dicLprs = new Dictionary<string, List<MsLpr>>();

        /// <summary>
        /// These return the current dictionaries. LoadConfig replaces them rather than clearing
        /// them, so a caller holding an earlier reference keeps the old contents.
        /// </summary>
        public Dictionary<string, RalvaRio.Common.MsCamItem> MacCamItems => _macCams;
        public Dictionary<Guid, RalvaRio.Common.MsCamItem> DicCamItems => _dicCams;
        public Dictionary<Guid, RalvaRio.Common.MsActionItem> DicActions => _dicActions;
        public Dictionary<Guid, RalvaRio.Common.MsPresetItem> DicPresets => _dicPresets;
        public Dictionary<string, List<MsLpr>> DicLprs => _dicLprs;

        /// <summary>
        /// Rebuilds every table from stored items. Example: enabled watch lists Gate and VIP both
        /// list plate AB123, and analytic events named gate and VIP exist; DicLprs["ab123"] then
        /// holds two entries. A list with no event of the same name, compared ignoring case, adds
        /// nothing.
        /// </summary>
        public void LoadConfig(string from)
        {
            var dicCams = RalvaRio.Common.MsCamItem.LoadAll();
            // The camera-by-id table is swapped in at once, before the MAC table is built.
            _dicCams = dicCams;

            var macCams = new Dictionary<string, RalvaRio.Common.MsCamItem>();
            foreach (var item in dicCams)
            {
                var cam = item.Value;
                string mac = cam.Mac?.ToUpper();
                if (string.IsNullOrEmpty(mac))
                {
                    VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ConfigAssistant), false, "LoadConfig",
                        string.Format("Camera {0} has empty MAC address, skipping", cam.FQID.ObjectId), null);
                    continue;
                }
                // Dictionary keys are compared ordinally, so the upper-casing above is what makes
                // MACs match regardless of case.
                if (macCams.ContainsKey(mac))
                {
                    VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ConfigAssistant), false, "LoadConfig",
                        "Duplicate MAC address " + mac + ", skipping", null);
                    continue;
                }
                macCams[mac] = cam;
            }
            _macCams = macCams;

            _dicActions = RalvaRio.Common.MsActionItem.LoadAll();

            _dicPresets = RalvaRio.Common.MsPresetItem.LoadAll();

            // Used only as a set of lower-cased analytic event names; every value is null.
            var analyticEventName = new Dictionary<string, object>();
            VideoOS.Platform.ConfigurationItems.AnalyticsEventFolder analyticsEventFolder = new VideoOS.Platform.ConfigurationItems.AnalyticsEventFolder();
            foreach (VideoOS.Platform.ConfigurationItems.AnalyticsEvent analyticsEvent in analyticsEventFolder.AnalyticsEvents)
            {
                analyticEventName[analyticsEvent.Name.ToLower()] = null;
            }

            var dicLprs = new Dictionary<string, List<MsLpr>>();
            var lprWatchs = RalvaRio.Common.MsLprWatchItem.LoadAll();
            foreach (var lprWatch in lprWatchs)
            {
                RalvaRio.Common.MsLprWatchItem orgItem = lprWatch.Value;
                // Watch lists whose Enable is not ActionTrue are skipped entirely.
                if (orgItem.Enable != RalvaRio.Common.ActionTrue)
                    continue;
                
                var lowerName = orgItem.Name.ToLower();
                if (!analyticEventName.ContainsKey(lowerName))
                {
                    VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ConfigAssistant), false, "LoadConfig",
                        "LPR Watch List:" + orgItem.Name + " has no corresponding analytic event, skipping", null);
                    continue;
                }

                foreach (var orgLpr in orgItem.LprList)
                {
                    // Plates are stored lower-cased, so lookups must lower-case the plate too.
                    var plate = orgLpr.Plate.ToLower();
                    var lpr = new MsLpr { Name = orgItem.Name, Note = orgLpr.Note };
                    if (dicLprs.TryGetValue(plate, out var eventList))
                    {
                        eventList.Add(lpr);
                    }
                    else
                    {
                        eventList = new List<MsLpr>();
                        eventList.Add(lpr);
                        dicLprs[plate] = eventList;
                    }
                }
            }

            // Uses the flag loaded by CameraLPR.Start into CameraLPR.Instance.
            if (Background.CameraLPR.Instance.LogConfigChange)
            {
                VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ConfigAssistant), false, "LoadConfig", 
                    string.Format("LogConfigChange: LPR Count:{0}", dicLprs.Count), null);
            }

            // The plate table is published last, after its log line.
            _dicLprs = dicLprs;
        }

        /// <summary>
        /// Any failure, including invalid JSON, is logged as non-error and swallowed; a missing
        /// file leaves built-in actions as stored.
        /// </summary>
        public void CheckConfig()
        {
            try
            {
                string assemblyPath = Assembly.GetExecutingAssembly().Location;
                string directoryPath = Path.GetDirectoryName(assemblyPath);
                string configFilePath = Path.Combine(directoryPath, "DefaultConfig.json");

                // Read all content from the JSON file
                if (!File.Exists(configFilePath))
                {
                    VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ConfigAssistant), false, "CheckConfig",
                        "DefaultConfig.json not found at: " + configFilePath, null);
                    return;
                }
                string jsonContent = File.ReadAllText(configFilePath);
                ElementList defaultConfig = new JsonReader(jsonContent).Parse();

                // A missing BuiltinAction entry, or one that is not a list, reaches checkAction as
                // null, which logs and returns without deleting anything.
                checkAction(defaultConfig.Element("BuiltinAction") as ElementList);
            }
            catch (Exception ex)
            {
                VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ConfigAssistant), false, "CheckConfig",
                    "Error loading DefaultConfig.json: " + ex.ToString(), null);
            }
        }

         /// <summary>
         /// Syncs stored built-in actions with the file by name in three steps. It indexes the
         /// existing ones and deletes extra copies of a name, then adds or rewrites one action per
         /// valid file entry, and finally deletes those the file no longer lists. A save happens
         /// only for new items or items where at least one field differs.
         /// </summary>
         void checkAction(ElementList actions)
        {
            if (actions == null)
            {
                VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ConfigAssistant), false, "checkAction", "actions is null", null);
                return;
            }

            var dicBuiltins = new Dictionary<string, RalvaRio.Common.MsActionItem>();
            foreach (var item in _dicActions)
            {
                var orgItem = item.Value;
                if (orgItem.Builtin != RalvaRio.Common.ActionBuiltin)
                {
                    continue;
                }
                // The first built-in action found for a name is kept; every later one with the
                // same name is deleted.
                if (dicBuiltins.ContainsKey(orgItem.Name))
                {
                    orgItem.Delete();
                    continue;
                }
                dicBuiltins[orgItem.Name] = orgItem;
            }

            foreach (IElement item in actions.Elements)
            {
                ElementList action = item as ElementList;
                if (action == null)
                {
                    continue;
                }
                {
                    string name = action.GetStringElementValue("name");
                    // An entry lacking name, method or url is skipped before its name leaves the
                    // index, so a stored built-in action with that name is deleted in the final
                    // step.
                    if (string.IsNullOrEmpty(name))
                    {
                        VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ConfigAssistant), false, "checkAction", "Invalid name", null);
                        continue;
                    }
                    string method = action.GetStringElementValue("method");
                    if (string.IsNullOrEmpty(method))
                    {
                        VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ConfigAssistant), false, "checkAction", "Invalid method", null);
                        continue;
                    }
                    string url = action.GetStringElementValue("url");
                    if (string.IsNullOrEmpty(url))
                    {
                        VideoOS.Platform.EnvironmentManager.Instance.Log(nameof(ConfigAssistant), false, "checkAction", "Invalid url", null);
                        continue;
                    }
                    string body = toJson(action.Element("body"));
                    string expected = toJson(action.Element("expected"));
                    string checkCond = action.GetStringElementValue("checkCond");
                    string menuDir = action.GetStringElementValue("menuDir");
                    string menuName = action.GetStringElementValue("menuName");

                    // isRule accepts a string, used as is, or a boolean where true maps to
                    // ActionTrue; anything else, including no value, gives ActionFalse.
                    string isRule = RalvaRio.Common.ActionFalse;
                    var isRuleElem = action.Element("isRule");
                    if (isRuleElem is StringElement se)
                        isRule = se.Value;
                    else if (isRuleElem is BooleanElement be && be.Value)
                        isRule = RalvaRio.Common.ActionTrue;

                    string checkCond2 = action.GetStringElementValue("checkCond2");
                    string method2 = action.GetStringElementValue("method2");
                    string url2 = action.GetStringElementValue("url2");
                    string body2 = toJson(action.Element("body2"));
                    string expected2 = toJson(action.Element("expected2"));
                    // A second request that has url2 but no method2 reuses the first method.
                    if (!string.IsNullOrEmpty(url2) && string.IsNullOrEmpty(method2))
                    {
                        method2 = method;
                    }

                    // Taking the name off the index marks it as still wanted, so the final loop
                    // does not delete it.
                    if (dicBuiltins.TryGetValue(name, out var orgItem))
                    {
                        // remove the index
                        dicBuiltins.Remove(name);
                        // update item
                        if (checkCond == orgItem.CheckCond &&
                            menuDir == orgItem.MenuDir &&
                            menuName == orgItem.MenuName &&
                            isRule == orgItem.IsRule &&
                            method == orgItem.Method &&
                            url == orgItem.Url &&
                            body == orgItem.Body &&
                            expected == orgItem.Expected &&
                            checkCond2 == orgItem.CheckCond2 &&
                            method2 == orgItem.Method2 &&
                            url2 == orgItem.Url2 &&
                            body2 == orgItem.Body2 &&
                            expected2 == orgItem.Expected2)
                        {
                            continue; // same as old one, no needs to modify
                        }
                    }
                    else
                    {
                        // 2. add item
                        orgItem = RalvaRio.Common.MsActionItem.NewItem(name);
                    }
                    // Every field is written for both new and changed items, and Builtin is set so
                    // the next run indexes this item again.
                    orgItem.Builtin = RalvaRio.Common.ActionBuiltin;
                    orgItem.CheckCond = checkCond;
                    orgItem.MenuDir = menuDir;
                    orgItem.MenuName = menuName;
                    orgItem.IsRule = isRule;
                    orgItem.Method = method;
                    orgItem.Url = url;
                    orgItem.Body = body;
                    orgItem.Expected = expected;

                    orgItem.CheckCond2 = checkCond2;
                    orgItem.Method2 = method2;
                    orgItem.Url2 = url2;
                    orgItem.Body2 = body2;
                    orgItem.Expected2 = expected2;

                    orgItem.Save();
                }
            }

            // 3. remove the remain items, no longer existed
            foreach (var item in dicBuiltins)
            {
                item.Value.Delete();
            }
        }

        /// <summary>
        /// Turns a JSON element into stored text. A list or object becomes its JSON with the key
        /// cleared, and a string is used as is. Anything else, including a missing element, gives
        /// an empty string. Clearing Key changes the parsed element itself.
        /// </summary>
        private static string toJson(IElement element)
        {
            string args = "";
            if (element is ElementList argList)
            {
                JsonBuilder jb = new JsonBuilder();
                argList.Key = ""; // To prevent "Body": { "Get":{
                argList.ToJson(jb);
                args = jb.ToString();
            }
            else if (element is StringElement argItem)
            {
                args = argItem.Value;
            }
            return args;
        }
    }
}
