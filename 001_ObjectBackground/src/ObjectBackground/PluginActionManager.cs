/*
 * Turns configured actions and presets into rule actions that the host's rule engine can offer,
 * and runs them when a rule fires. GetActionDefinitions reloads the configuration and publishes
 * one preset action plus one camera action for each action entry flagged as a rule. ExecuteAction
 * sends a preset id to executePreset and any other id to executeAction. Both look items up in the
 * dictionaries of ConfigAssistant.Instance and start ExecAction for each camera on the thread pool
 * without awaiting it, so failures only reach the log. ParseDeviceId turns a preset's
 * comma-separated camera list into camera entries.
 */
using System;
using System.Collections.ObjectModel;
using VideoOS.Platform;
using VideoOS.Platform.RuleAction;

using RalvaRio;

namespace ObjectBackground
{
    class PluginActionManager: ActionManager
    {
        public override Collection<ActionDefinition> GetActionDefinitions()
        {
            EnvironmentManager.Instance.Log("PluginActionManager", false, "GetActionDefinitions", "Refresh");

            // Reloads before building the list so the definitions match the current DicActions;
            // the argument names the caller.
            ObjectBackground.Background.ConfigAssistant.Instance.LoadConfig("GetActionDefinitions");

            Collection<ActionDefinition> definitions = new Collection<ActionDefinition>();

            // The preset definition uses Common.ItemPresetKindId both as its action id and as the
            // item kind the user picks, which is how ExecuteAction later recognises a preset call.
            definitions.Add(new ActionDefinition
            {
                Id = Common.ItemPresetKindId,
                Name = Common.ManufacturerName + " Run action preset",
                SelectionText = Common.ManufacturerName + ": Run action preset: <preset>",
                DescriptionText = Common.ManufacturerName + ": Run action preset: {0}",
                ActionItemKind = new ActionElement
                {
                    DefaultText = "preset",
                    ItemKinds = new Collection<Guid> { Common.ItemPresetKindId }
                }
            });

            foreach (var keyValue in ObjectBackground.Background.ConfigAssistant.Instance.DicActions)
            {
                var item = keyValue.Value;
                // Entries whose IsRule differs from Common.ActionTrue are left out of the rule
                // list but stay in DicActions, so a preset can still reference them.
                if (item.IsRule != Common.ActionTrue)
                    continue;

                // The action's ObjectId becomes the definition id, so ExecuteAction receives it
                // back as actionId and executeAction finds the entry by that key.
                definitions.Add(new ActionDefinition
                {
                    Id = item.FQID.ObjectId,
                    Name = Common.ManufacturerName + " " + item.Name,
                    SelectionText = Common.ManufacturerName + ": " + item.Name + " on <camera>",
                    DescriptionText = Common.ManufacturerName + ": " + item.Name + " on camera {0}",
                    ActionItemKind = new ActionElement
                    {
                        DefaultText = "camera",
                        ItemKinds = new Collection<Guid> { Kind.Camera }
                    }
                });
            }
            return definitions;
        }

        /// <summary>
        /// Any exception thrown while dispatching is logged and swallowed; errors inside the
        /// started tasks are not seen here because those tasks are not awaited.
        /// </summary>
        public override void ExecuteAction(Guid actionId, Collection<FQID> actionItems, VideoOS.Platform.Data.BaseEvent sourceEvent)
        {
            try
            {
                if (actionId == Common.ItemPresetKindId)
                {
                    // For a preset call each selected item is a preset, so every preset runs with
                    // its own camera list and the rule's cameras play no part.
                    foreach (FQID presetFQID in actionItems)
                    {
                        executePreset(presetFQID.ObjectId);
                    }
                    return;
                }
                executeAction(actionId, actionItems);
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log("PluginActionManager", false, "ExecuteAction", ex.Message);
            }
        }

        public override void ExecuteAction2(Guid actionId, Collection<FQID> actionItems, Collection<FQID> actionItems2, VideoOS.Platform.Data.BaseEvent sourceEvent)
        {
        }

        private void executePreset(Guid presetId)
        {
            var assistant = ObjectBackground.Background.ConfigAssistant.Instance;
            if (!assistant.DicPresets.TryGetValue(presetId, out var preset))
            {
                EnvironmentManager.Instance.Log("PluginActionManager", false, "executePreset", string.Format("preset:{0} not exist", presetId));
                return;
            }

            // The preset stores its action as Guid text; text that does not parse stops the preset
            // with a log line.
            if (!Guid.TryParse(preset.Action, out var actionId))
            {
                EnvironmentManager.Instance.Log("PluginActionManager", false, "executePreset",
                    "preset:" + preset.Name + " action invalid");
                return;
            }

            assistant.DicActions.TryGetValue(actionId, out var action);
            if (action == null)
            {
                EnvironmentManager.Instance.Log("PluginActionManager", false, "executePreset",
                    string.Format("action:{0} not exist", actionId));
                return;
            }

            // A camera listed twice in Devs runs the action twice, because ParseDeviceId does not
            // remove duplicates; an empty or null list starts nothing.
            var cams = ParseDeviceId(preset.Devs);
            foreach (var cam in cams)
            {
                // Each camera gets its own task, so the calls run in parallel and executePreset
                // returns before any of them finishes; the completion order is not defined.
                System.Threading.Tasks.Task.Run(async delegate ()
                {
                    bool ret = await ExecAction(action, cam);
                    if (!ret)
                    {
                        EnvironmentManager.Instance.Log("PluginActionManager", false, "executePreset",
                            "action:" + action.Name + " fail on " + cam.Name);
                    }
                });
            }
        }

        private void executeAction(Guid actionId, Collection<FQID> camItems)
        {
            var assistant = ObjectBackground.Background.ConfigAssistant.Instance;
            if (!assistant.DicActions.TryGetValue(actionId, out var action))
            {
                EnvironmentManager.Instance.Log("PluginActionManager", false, "executeAction", string.Format("action:{0} not exist", actionId));
                return;
            }

            var dicCams = assistant.DicCamItems;
            foreach (var camFQID in camItems)
            {
                // Cameras missing from DicCamItems are logged and skipped, and the remaining
                // cameras still run.
                if (!dicCams.TryGetValue(camFQID.ObjectId, out var camItem))
                {
                    EnvironmentManager.Instance.Log("PluginActionManager", false, "executeAction", string.Format("camera:{0} not exist", camFQID.ObjectId));
                    continue;
                }

                System.Threading.Tasks.Task.Run(async delegate ()
                {
                    bool ret = await ExecAction(action, camItem);
                    if (!ret)
                    {
                        EnvironmentManager.Instance.Log("PluginActionManager", false, "executeAction", "action:" + action.Name + " fail on " + camItem.Name);
                    }
                });
            }
        }

        /// <summary>
        /// Combines the action's request template (url, method, body, expected result) with the
        /// camera's address and credentials into one Common.WebCall with a Timeout of 10000, and
        /// returns what Common.ExecWebApi reports.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> ExecAction(Common.MsActionItem action, Common.MsCamItem cam)
        {
            var call = new Common.WebCall
            {
                Url = action.Url,
                Method = action.Method,
                Body = action.Body,
                Expected = action.Expected,
                Address = cam.Address,
                Username = cam.Username,
                Password = cam.Password,
                Timeout = 10000
            };

            return await Common.ExecWebApi(call);
        }

        /// <summary>
        /// Splits on commas and keeps, in list order, only entries that parse as a Guid and exist
        /// in DicCamItems. For "A,xyz,B" where B is unknown, the result holds camera A alone. Null
        /// gives an empty list.
        /// </summary>
        public static System.Collections.Generic.List<Common.MsCamItem> ParseDeviceId(string ids)
        {
            System.Collections.Generic.List<Common.MsCamItem> camItems = new System.Collections.Generic.List<Common.MsCamItem>();
            if (ids == null) return camItems;

            var dicCams = ObjectBackground.Background.ConfigAssistant.Instance.DicCamItems;
            var lDevIds = ids.Split(',');

            foreach (var idText in lDevIds)
            {
                if (!Guid.TryParse(idText, out var devId))
                    continue;

                if (!dicCams.TryGetValue(devId, out var itemCam))
                    continue;

                camItems.Add(itemCam);
            }
            return camItems;
        }
    }
}
