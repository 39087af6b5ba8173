/*
 * Loads camera and action configuration from the MIP items of the master site and keeps a
 * per-camera cache of MsCamAction objects. LoadConfig finds the two MIP kinds whose Guids match
 * Common.ItemCamKindId and Common.ItemActionKindId, and replaces the camera and action
 * dictionaries with their items. startCheckCamAction walks those cameras and creates or rechecks
 * each camera's MsCamAction against the current actions. GetCamActions then reads from that cache.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform.ConfigurationItems;
using RalvaRio;
using System.Collections.Concurrent;
using static RalvaRio.Common;

namespace ObjectSearch.Background
{
    internal class ItemConfig
    {
        public static ItemConfig Instance;

        private Dictionary<Guid, MsCamMIPItem> _dicCams = new Dictionary<Guid, MsCamMIPItem>();
        private Dictionary<Guid, MsActionMIPItem> _dicActions = new Dictionary<Guid, MsActionMIPItem>();
        /// <summary>
        /// Written only by startCheckCamAction, and nothing in this class removes entries, so a
        /// camera dropped by a later LoadConfig keeps its cached entry.
        /// </summary>
        private ConcurrentDictionary<Guid, MsCamAction> _dicCamActions = new ConcurrentDictionary<Guid, MsCamAction>();

        public Dictionary<Guid, MsCamMIPItem> DicCams
        {
            get
            {
                return _dicCams;
            }
        }

        public Dictionary<Guid, MsActionMIPItem> DicActions
        {
            get
            {
                return _dicActions;
            }
        }


        public void LoadConfig()
        {
            MIPKindFolder kinds = new MIPKindFolder(VideoOS.Platform.EnvironmentManager.Instance.MasterSite.ServerId);
            foreach (MIPKind kind in kinds.MIPKinds)
            {
                if (kind.Guid == Common.ItemCamKindId)
                {
                    // The dictionary is swapped for a new one, not merged; if the matching kind is
                    // absent, the previous dictionary stays.
                    _dicCams = MsCamMIPItem.LoadAll(kind.MIPItemFolder);
                }
                else if (kind.Guid == Common.ItemActionKindId)
                {
                    _dicActions = MsActionMIPItem.LoadAll(kind.MIPItemFolder);
                }
            }
        }

        // 获取camera support的所有action
        public Dictionary<Guid, MsActionMIPItem> GetCamActions(Guid camId)
        {

            MsCamAction result;
            // Returns null, not an empty dictionary, for a camera that startCheckCamAction has not
            // yet processed, so callers must check for null.
            if (!_dicCamActions.TryGetValue(camId, out result))
            {
                return null;
            }

            return result.DicActions;

        }

        private void startCheckCamAction()
        {
            // The current references are copied to locals so that the whole loop works on one
            // pair, even if LoadConfig replaces the fields meanwhile.
            Dictionary<Guid, MsCamMIPItem> dicCam = _dicCams;
            Dictionary<Guid, MsActionMIPItem> dicActions = _dicActions;

            foreach (var pair in dicCam)
            {
                Guid camId = pair.Key;
                MsCamAction camAction;
                if (!_dicCamActions.TryGetValue(camId, out camAction))
                {
                    camAction = new MsCamAction();
                    _dicCamActions.TryAdd(camId, camAction);
                }
                else
                {
                    // A cached entry is rebuilt only when IsActionValid rejects it for the current
                    // actions; a new entry always goes through CheckAction.
                    if (camAction.IsActionValid(dicActions))
                    {
                        continue;
                    }
                }

                MsCamMIPItem camItem = pair.Value;
                camAction.CheckAction(camItem, dicActions);
            }
        }


    }
}
