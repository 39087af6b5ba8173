/*
 * Static helpers for the admin UI: they manage camera selections and rule/preset list rows, and
 * push LPR and VMS-compatibility settings to cameras over HTTP. ListView rows carry an
 * MsListViewItemData wrapper in their Tag. The New*Item methods create that wrapper, and Get*Item
 * and UpdateItem read or replace the object inside it. Camera selections are kept as MsCam lists,
 * which GetDeviceId turns into comma-joined id strings and ParseDeviceId turns back, with a
 * pseudo-camera keyed by AllCamerasGuid standing for every camera. The async Sync methods build
 * request bodies, send them through ExecWebCall with a 10-second timeout, and judge success from
 * the response text, catching exceptions and logging rather than throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using static RalvaRio.Common;
using ObjectMetadata.Background;
using ObjectMetadata.Common;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.JsonHandling;

namespace ObjectMetadata.Admin
{
    /// <summary>
    /// Holds no instance state; every member is static and shared by the admin forms through
    /// DeviceAssistant.Instance and EnvironmentManager.Instance.
    /// </summary>
    class Base
    {
        /// <summary>
        /// Object id that marks the "all cameras" pseudo-item; SelectDevice, ParseDeviceId and
        /// FilterValidCams compare ids against it to recognize that item rather than a real camera.
        /// </summary>
        public static readonly Guid AllCamerasGuid = Guid.Empty;
        public const string AllCamerasName = "All Cameras";

        /// <summary>
        /// Built fresh on each call from the master site's ServerId, with an empty parent id,
        /// AllCamerasGuid as object id and Kind.Folder as kind.
        /// </summary>
        public static FQID CreateAllCamerasFQID()
        {
            return new FQID(
                EnvironmentManager.Instance.MasterSite.ServerId,
                Guid.Empty,
                AllCamerasGuid,
                FolderType.ItemType,
                Kind.Folder);
        }

        /// <summary>
        /// JSON body uploaded by SyncLprTemplateToCam with its $...$ tokens left as they are. Its
        /// CRLF line breaks and spacing matter, because SyncLprTemplateToCam escapes this exact
        /// text and searches for it in the camera's reply, so any whitespace edit makes every
        /// camera look out of sync.
        /// </summary>
        public const string LprPostTemplate = "{\r\n    \"event_type\": \"$event_type$\",\r\n    \"mac_address\": \"$mac_address$\",\r\n    \"uuid\": \"$uuid$\",\r\n    \"utctime\": \"$utctime$\",\r\n    \"license_plate\": \"$license_plate$\",\r\n    \"plate_confidence\": \"$plate_confidence$\"\r\n}";

        /// <summary>
        /// Runs action on the control's UI thread, blocking through Invoke when called from another
        /// thread. Null arguments and a control without a handle or already disposed make it a
        /// no-op. The two caught exceptions cover a control that gets disposed or loses its handle
        /// between the check and the call.
        /// </summary>
        public static void SafeInvoke(Control control, Action action)
        {
            if (null == control || null == action)
            {
                return;
            }
            if (!control.IsHandleCreated || control.IsDisposed)
            {
                return;
            }
            try
            {
                if (control.InvokeRequired)
                {
                    control.Invoke(action);
                }
                else
                {
                    action();
                }
            }
            catch (ObjectDisposedException)
            {
                // ignore
            }
            catch (InvalidOperationException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Keeps the actions whose IsRule text is exactly "True", so "true" does not count as a
        /// rule. Order follows LoadAll's enumeration; pass the result to SortRuleItem for a defined
        /// order.
        /// </summary>
        public static List<MsActionItem> GetRule()
        {
            List<MsActionItem> rules = new List<MsActionItem>();
            var allActions = MsActionItem.LoadAll();
            foreach (var kvp in allActions)
            {
                MsActionItem action = kvp.Value;
                if (action.IsRule == "True")
                {
                    rules.Add(action);
                }
            }
            return rules;
        }

        public static void SortRuleItem(List<MsActionItem> items)
        {
            // Groups by the Builtin text first. Inside the "Builtin" group items sort by Name, and
            // inside any other group by the Ts string, which compares as text, so it gives time
            // order only if Ts has a fixed-width sortable form.
            items.Sort((a, b) =>
            {
                int value = string.Compare(a.Builtin, b.Builtin);
                if (value == 0)
                {
                    if (a.Builtin == "Builtin")
                    {
                        value = string.Compare(a.Name, b.Name);
                    }
                    else
                    {
                        value = string.Compare(a.Ts, b.Ts);
                    }
                }
                return value;
            });
        }

        /// <summary>
        /// Wraps the action so GetActionItem can recover it from the row; Lock is set only for
        /// actions whose Builtin value is "Builtin".
        /// </summary>
        public static ListViewItem NewActionItem(MsActionItem item)
        {
            ListViewItem listviewitem = new ListViewItem(item.Name);
            MsListViewItemData data = new MsListViewItemData()
            {
                Lock = item.Builtin == "Builtin",
                Tag = item
            };
            listviewitem.Tag = data;
            return listviewitem;
        }

        /// <summary>
        /// Same wrapper as NewActionItem, but the preset row is created unlocked; GetPresetItem
        /// reads it back.
        /// </summary>
        public static ListViewItem NewPresetItem(MsPresetItem item)
        {
            ListViewItem listviewitem = new ListViewItem(item.Name);
            MsListViewItemData data = new MsListViewItemData()
            {
                Lock = false,
                Tag = item
            };
            listviewitem.Tag = data;
            return listviewitem;
        }

        /// <summary>
        /// LPR watch rows are likewise created unlocked and read back with GetLprWatchItem.
        /// </summary>
        public static ListViewItem NewLprWatchItem(MsLprWatchItem item)
        {
            var listviewitem = new ListViewItem(item.Name);
            var data = new MsListViewItemData()
            {
                Lock = false,
                Tag = item
            };
            listviewitem.Tag = data;
            return listviewitem;
        }

        /// <summary>
        /// Returns null for a null row, a Tag without the wrapper, or a wrapped object of another
        /// type, so passing a preset row gives null instead of throwing.
        /// </summary>
        public static MsActionItem GetActionItem(ListViewItem viewItem)
        {
            MsListViewItemData data = viewItem?.Tag as MsListViewItemData;
            if (null != data)
            {
                return data.Tag as MsActionItem;
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetActionItem, typed for preset rows.
        /// </summary>
        public static MsPresetItem GetPresetItem(ListViewItem viewItem)
        {
            MsListViewItemData data = viewItem?.Tag as MsListViewItemData;
            if (null != data)
            {
                return data.Tag as MsPresetItem;
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetActionItem, typed for LPR watch rows.
        /// </summary>
        public static MsLprWatchItem GetLprWatchItem(ListViewItem viewItem)
        {
            MsListViewItemData data = viewItem?.Tag as MsListViewItemData;
            if (null != data)
            {
                return data.Tag as MsLprWatchItem;
            }
            return null;
        }

        /// <summary>
        /// Swaps the wrapped object in place without touching the row's Text or Lock; callers must
        /// refresh the shown name themselves. Does nothing when the Tag has no wrapper.
        /// </summary>
        public static void UpdateItem(ListViewItem viewItem, object item)
        {
            MsListViewItemData data = viewItem?.Tag as MsListViewItemData;
            if (null != data)
            {
                data.Tag = item;
            }
        }

        /// <summary>
        /// Opens the camera picker preselected with cams. It returns the new selection sorted by
        /// name, or cams unchanged when the dialog is not closed with OK. dicCams replaces the
        /// lookup built from all known cameras. A non-empty showAll adds the pseudo-item under that
        /// caption, and if the user picks it, it comes back as the first element.
        /// </summary>
        public static List<MsCam> SelectDevice(Form formCur, List<MsCam> cams, Dictionary<Guid, Item> dicCams = null, string showAll = null)
        {
            SelectItem selectItem = new SelectItem();
            if (null != dicCams)
            {
                selectItem.DicItem = dicCams;
            }
            else
            {
                // Ends up null when DeviceAssistant.Instance is null; the showAll branch below
                // then creates an empty dictionary.
                selectItem.DicItem = DeviceAssistant.Instance?.ToDicItems(DeviceAssistant.Instance?.AllMsCams);
            }

            List<Item> itemDefault = DeviceAssistant.Instance?.ToItems(cams);
            // The list offered always comes from configuration, whatever dicCams holds.
            List<Item> itemFull = Configuration.Instance.GetItemsByKind(Kind.Camera);

            if (!string.IsNullOrEmpty(showAll))
            {
                var allCam = new Item(CreateAllCamerasFQID(), showAll);
                itemFull.Add(allCam);

                if (selectItem.DicItem == null)
                {
                    selectItem.DicItem = new Dictionary<Guid, Item>();
                }

                // Registering the pseudo-item under AllCamerasGuid lets the picker resolve it like
                // any other entry.
                selectItem.DicItem[allCam.FQID.ObjectId] = allCam;

                if (cams != null)
                {
                    // Preselects the pseudo-item only when the incoming selection already holds
                    // it, and only if ToItems returned a list.
                    if (cams.Any(c => c.CameraId == AllCamerasGuid))
                    {
                        itemDefault?.Add(allCam);
                    }
                }
            }

            selectItem.Init("Select Cameras", itemFull, DeviceAssistant.Instance.AllSvrs, itemDefault);
            if (selectItem.ShowDialog(formCur) != DialogResult.OK)
            {
                return cams;
            }
            // Sorting happens before the pseudo-item is removed, so the real cameras come back in
            // alphabetical order. Example: picking "Lobby", the pseudo-item and "Dock" returns
            // [pseudo-item, Dock, Lobby].
            List<Item> items = selectItem.ItemPicker.ItemsSelected.OrderBy(i => i.Name).ToList();
            MsCam allCams = null;
            if (!string.IsNullOrEmpty(showAll))
            {
                Item itemAll = items.FirstOrDefault(i => i.FQID.ObjectId == AllCamerasGuid);
                if (itemAll != null)
                {
                    items.Remove(itemAll);
                    // The returned pseudo-camera carries the showAll caption, not AllCamerasName.
                    allCams = new MsCam(itemAll.FQID, showAll);
                }
            }

            // Falls back to an empty list when DeviceAssistant is unavailable or ToCams gives
            // null.
            List<MsCam> retCams = DeviceAssistant.Instance?.ToCams(items) ?? new List<MsCam>();
            if (null != allCams)
            {
                retCams.Insert(0, allCams);
            }

            return retCams;
        }

        /// <summary>
        /// Display summary with leading and trailing spaces. Example: cameras "A" and "B" give " 2
        /// items selected (A, B) ", and one camera uses the singular "item". Null or empty gives
        /// "".
        /// </summary>
        public static string GetDeviceStr(List<MsCam> cams)
        {
            if (null == cams || cams.Count == 0)
            {
                return "";
            }
            StringBuilder strBuilder = new StringBuilder();
            if (1 == cams.Count)
            {
                strBuilder.AppendFormat(" 1 item selected (");
            }
            else
            {
                strBuilder.AppendFormat(" {0} items selected (", cams.Count);
            }
            int index = 0;
            foreach (var cam in cams)
            {
                index++;
                if (index > 1)
                {
                    strBuilder.Append(", ");
                }
                strBuilder.Append(cam.Name);
            }
            strBuilder.Append(") ");
            return strBuilder.ToString();
        }

        /// <summary>
        /// Inverse of ParseDeviceId: ids joined by commas without spaces, in list order. Example:
        /// two cameras give "id1,id2", and the pseudo-item is written as AllCamerasGuid. Null or
        /// empty gives "".
        /// </summary>
        public static string GetDeviceId(List<MsCam> cams)
        {
            if (null == cams || cams.Count == 0)
            {
                return "";
            }
            StringBuilder strBuilder = new StringBuilder();
            int index = 0;
            foreach (var cam in cams)
            {
                index++;
                if (index > 1)
                {
                    strBuilder.Append(",");
                }
                strBuilder.Append(cam.CameraId.ToString());
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Keeps only pieces that parse as a Guid and either match a known camera or equal
        /// AllCamerasGuid. Malformed and unknown ids are dropped silently, duplicates produce
        /// duplicate entries, and "" yields an empty list.
        /// </summary>
        public static List<MsCam> ParseDeviceId(string ids)
        {
            List<MsCam> cams = new List<MsCam>();
            if (ids == null)
            {
                return cams;
            }
            var allCams = DeviceAssistant.Instance?.AllMsCams;
            var arrCams = ids.Split(',');
            foreach (var id in arrCams)
            {
                if (Guid.TryParse(id, out Guid cameraid))
                {
                    // A known camera wins; otherwise the pseudo-item is rebuilt with the fixed
                    // AllCamerasName caption.
                    if (allCams != null && allCams.TryGetValue(cameraid, out var value))
                    {
                        cams.Add(value);
                    }
                    else if (cameraid == AllCamerasGuid)
                    {
                        FQID fqid = CreateAllCamerasFQID();
                        cams.Add(new MsCam(fqid, AllCamerasName));
                    }
                }
            }
            return cams;
        }

        /// <summary>
        /// Keeps cameras whose ObjectId is still among DeviceAssistant's known cameras, plus the
        /// pseudo-item, in their original order. Null cameras and cameras without an FQID are
        /// skipped without counting; the rest are counted as stale and logged. If DeviceAssistant
        /// is unavailable, every real camera counts as stale.
        /// </summary>
        public static List<MsCam> FilterValidCams(List<MsCam> msCams)
        {
            var validCams = new List<MsCam>();
            if (msCams == null) return validCams;

            var allCams = DeviceAssistant.Instance?.AllMsCams;

            int filteredCount = 0;
            foreach (var cam in msCams)
            {
                if (cam?.FQID == null)
                {
                    continue;
                }
                if (allCams != null && allCams.TryGetValue(cam.FQID.ObjectId, out _))
                {
                    validCams.Add(cam);
                }
                else if (cam.FQID.ObjectId == AllCamerasGuid)
                {
                    validCams.Add(cam);
                }
                else
                {
                    filteredCount++;
                }
            }

            if (filteredCount > 0)
            {
                EnvironmentManager.Instance.Log(
                    nameof(Base),
                    false,
                    nameof(FilterValidCams),
                    $"Filtered {filteredCount} stale camera(s)");
            }

            return validCams;
        }

        /// <summary>
        /// Runs one configured action against one camera. The URL, method, body and expected reply
        /// come from the action, and the address and credentials from the camera. The result is
        /// whatever ExecWebApi reports.
        /// </summary>
        public static async Task<bool> ExecAction(MsActionItem action, MsCam cam)
        {
            WebCall call = new WebCall()
            {
                Url = action.Url,
                Method = action.Method,
                Body = action.Body,
                Expected = action.Expected,
                Address = cam.Address,
                Username = cam.UserName,
                Password = cam.Password,
                Timeout = 10000
            };
            return await ExecWebApi(call);
        }

        /// <summary>
        /// Reports a batch test in which total cameras were tried and dicFail holds those that
        /// failed. It shows success when none failed and failure when all failed; otherwise it
        /// shows a warning with the count and at most two names. Example: with 5 tried and 3
        /// failed, the message reads "Total of 3 devices failed the test!", then two names, then
        /// "...".
        /// </summary>
        public static void ShowFailDevice(int total, ConcurrentDictionary<Guid, MsCam> dicFail)
        {
            if (0 == dicFail.Count)
            {
                Notify.Show(CameraActionControl.Instance, "This action has been successfully tested on all devices!", "Success", MsImage.Png24PromptSuc);
                return;
            }
            if (dicFail.Count == total)
            {
                Notify.Show(CameraActionControl.Instance, "This action failed to test on all devices!", "Failed", MsImage.Png24PromptFail);
                return;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Total of {0} {1} failed the test!\n", dicFail.Count, dicFail.Count > 1 ? "devices" : "device");
            int nIndex = 0;
            // ConcurrentDictionary gives no defined enumeration order, so the two names shown may
            // be any of the failures.
            foreach (var d in dicFail)
            {
                nIndex++;
                if (nIndex > 2)
                {
                    break;
                }
                sb.AppendFormat("{0}\n", d.Value.Name);
            }
            if (dicFail.Count > 2)
            {
                sb.Append("...\n");
            }
            Notify.Show(CameraActionControl.Instance, sb.ToString(), "Warning", MsImage.Png24PromptWarn);
        }

        /// <summary>
        /// Renames the first event matching oldName (ignoring case) and saves it, skipping the save
        /// when the names are exactly equal; a change in case alone still saves. If nothing
        /// matches, newName is added as a new event. Example: with an existing "car", oldName "Car"
        /// and newName "Truck", the event "car" becomes "Truck".
        /// </summary>
        public static void UpdateAnalytic(string oldName, string newName)
        {
            AnalyticsEventFolder folder = new AnalyticsEventFolder();
            foreach (AnalyticsEvent analytic in folder.AnalyticsEvents)
            {
                if (0 == string.Compare(analytic.Name, oldName, StringComparison.OrdinalIgnoreCase))
                {
                    if (oldName != newName)
                    {
                        analytic.Name = newName;
                        analytic.Save();
                    }
                    return;
                }
            }
            folder.AddAnalyticsEvent(newName, "");
        }

        /// <summary>
        /// Runs the removal task once for each selection entry whose key matches name, ignoring
        /// case, setting ItemSelection to that entry first. Nothing happens without a match.
        /// </summary>
        public static void DelAnalytic(string name)
        {
            AnalyticsEventFolder folder = new AnalyticsEventFolder();
            RemoveAnalyticsEventServerTask task = folder.RemoveAnalyticsEvent();
            foreach (var item in task.ItemSelectionValues)
            {
                if (0 == string.Compare(item.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    task.ItemSelection = item.Value;
                    task.Execute();
                }
            }
        }

        // LPR Template
        public static async Task<bool> SyncLprTemplateToCam(MsCam cam)
        {
            // Makes sure the camera stores LprPostTemplate. It queries the "general" template and
            // uploads the file only when the reply is empty or lacks the template. The method
            // returns false for a null camera, a missing address or user, a rejected upload or any
            // exception, and true when the template was already present or was uploaded.
            if (null == cam)
            {
                return false;
            }
            if (string.IsNullOrEmpty(cam.Address) || string.IsNullOrEmpty(cam.UserName))
            {
                return false;
            }
            byte[] templateBytes = Encoding.UTF8.GetBytes(LprPostTemplate);
            try
            {
                string listBody = await ExecWebCall(new WebCall()
                {
                    Address = cam.Address,
                    Username = cam.UserName,
                    Password = cam.Password,
                    Method = "POST",
                    Url = "/cgi-bin/operator/operator.cgi?action=v2.get.lpr.post.template&format=json",
                    Body = "{\"name\":\"general\",\"type\":1,\"format\":0}",
                    ContentType = "application/json",
                    Timeout = 10000
                });
                // The search expects the template as an escaped JSON string value, so CR, LF and
                // quotes are escaped before the substring test; a reply holding the template in
                // another form causes a re-upload.
                string escapedTemplate = LprPostTemplate.Replace("\r", "\\r").Replace("\n", "\\n").Replace("\"", "\\\"");
                if (string.IsNullOrEmpty(listBody) || !listBody.Contains(escapedTemplate))
                {
                    string uploadUrl = "/dataloader.cgi?up=v2posttemplate&name=general&type=1&format=0";
                    // A non-empty reply without the template selects the v2 upload endpoint with
                    // the same name, type and format as the query; an empty reply selects the
                    // other endpoint.
                    if (string.IsNullOrEmpty(listBody))
                    {
                        uploadUrl = "/dataloader.cgi?up=posttemplate&0";
                    }
                    string response = await ExecWebCall(new WebCall()
                    {
                        Address = cam.Address,
                        Username = cam.UserName,
                        Password = cam.Password,
                        Method = "POST",
                        Url = uploadUrl,
                        FileFieldName = "file",
                        FileName = "blob",
                        FileContent = templateBytes,
                        Timeout = 10000
                    });
                    // The upload counts as successful only if the reply starts with "OK"; null
                    // means no reply came back.
                    if (response == null || !response.StartsWith("OK"))
                    {
                        EnvironmentManager.Instance.Log(nameof(Base), false, nameof(SyncLprTemplateToCam), $"Failed to sync LPR template to {cam.Name}({cam.Address})");
                        return false;
                    }
                }
                EnvironmentManager.Instance.Log(nameof(Base), false, nameof(SyncLprTemplateToCam), $"Sync LPR template {cam.Name}({cam.Address}) suc");
                return true;
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(nameof(Base), false, nameof(SyncLprTemplateToCam), $"Failed to sync LPR template to {cam.Name}: {ex.Message}");
                return false;
            }
        }

        // LPR Configuration
        public static string EscapeJsonValue(string value)
        {
            // Backslashes are escaped before quotes so that the backslashes added for quotes are
            // not doubled. Example: a"b\c becomes a\"b\\c. Only these two characters are escaped,
            // and null becomes "".
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        public static string BuildLprListeningUrl(bool useHttps, string address, int port)
        {
            if (string.IsNullOrEmpty(address))
            {
                return "";
            }

            string scheme = useHttps ? "https" : "http";
            if (address.Contains(':'))
            {
                return $"{scheme}://[{address}]:{port}/lpr";
            }
            else
            {
                return $"{scheme}://{address}:{port}/lpr";
            }
        }

        /// <summary>
        /// The body sets template mode 1 and a single enabled HTTP target at index 0 with event
        /// mask 1. Null arguments become empty strings through EscapeJsonValue.
        /// </summary>
        public static string BuildLprConfigBody(string lprUrl, string lprUser, string lprPassword)
        {
            string escapedUrl = EscapeJsonValue(lprUrl);
            string escapedUser = EscapeJsonValue(lprUser);
            string escapedPassword = EscapeJsonValue(lprPassword);
            return "{\"templateMode\":1,\"http\":{\"httpList\":[{\"index\":0,\"enable\":1,\"eventMask\":1,\"url\":\"" + escapedUrl + "\",\"user\":\"" + escapedUser + "\",\"password\":\"" + escapedPassword + "\"}]}}";
        }

        /// <summary>
        /// Posts the BuildLprConfigBody body to set.lpr.post; only a reply containing "succeed"
        /// counts. A null camera or missing address or user returns false before any request, and
        /// failures and exceptions are logged and return false.
        /// </summary>
        public static async Task<bool> SyncLprConfigToCam(MsCam cam, string lprUrl, string lprUser, string lprPassword)
        {
            if (null == cam)
            {
                return false;
            }
            if (string.IsNullOrEmpty(cam.Address) || string.IsNullOrEmpty(cam.UserName))
            {
                return false;
            }
            string body = BuildLprConfigBody(lprUrl, lprUser, lprPassword);
            try
            {
                string response = await ExecWebCall(new WebCall()
                {
                    Address = cam.Address,
                    Username = cam.UserName,
                    Password = cam.Password,
                    Method = "POST",
                    Url = "/cgi-bin/operator/operator.cgi?action=set.lpr.post&format=json",
                    Body = body,
                    ContentType = "application/json",
                    Timeout = 10000
                });
                if (response == null || !response.Contains("succeed"))
                {
                    EnvironmentManager.Instance.Log(nameof(Base), false, nameof(SyncLprConfigToCam), $"Failed to sync  {cam.Name}({cam.Address}) suc");
                    return false;
                }
                EnvironmentManager.Instance.Log(nameof(Base), false, nameof(SyncLprConfigToCam), $"Sync {cam.Name}({cam.Address}) suc");
                return true;
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(nameof(Base), false, nameof(SyncLprConfigToCam), $"Failed to sync LPR config to {cam.Name}: {ex.Message}");
                return false;
            }
        }

        // VMS Compatible
        private static async Task<string> QueryVmsCompatibleType(MsCam cam)
        {
            // Returns null when the query fails, the reply is empty, the parsed root has no
            // elements, or an exception occurs. It returns "" when no entry matches, and otherwise
            // the first string under vmsCompatible that contains "milestone" in any case.
            // SyncVmsCompatibleToCam treats null and "" differently. No Method is set, so
            // ExecWebCall's default applies.
            try
            {
                string response = await ExecWebCall(new WebCall()
                {
                    Address = cam.Address,
                    Username = cam.UserName,
                    Password = cam.Password,
                    Url = "/cgi-bin/capability/capability.cgi?action=get.cap.thrid.part&format=json",
                    Timeout = 10000
                });
                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                var reader = new JsonReader(response);
                var root = reader.Parse();
                if (root?.Elements == null)
                {
                    return null;
                }

                foreach (var element in root.Elements)
                {
                    // Only top-level elements are searched, and only a list whose key is exactly
                    // "vmsCompatible".
                    if (element is ElementList list && list.Key == "vmsCompatible" && list.Elements != null)
                    {
                        foreach (var sub in list.Elements)
                        {
                            if (sub is StringElement strElem && strElem.Value != null && strElem.Value.IndexOf("milestone", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                return strElem.Value;
                            }
                        }
                    }
                }

                return "";
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(nameof(Base), false, nameof(QueryVmsCompatibleType), $"Failed to query capability for {cam.Name}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Writes VMS compatibility, and unified authentication when syncUnifield is true, in one
        /// set.network.more request. With syncUnifield false, a failed capability query returns
        /// false, and a camera with no matching type is skipped with true and nothing is written.
        /// With syncUnifield true the query result only decides whether the vmsCompatible part is
        /// included.
        /// </summary>
        public static async Task<bool> SyncVmsCompatibleToCam(MsCam cam, bool syncUnifield = false)
        {
            if (null == cam)
            {
                return false;
            }
            if (string.IsNullOrEmpty(cam.Address) || string.IsNullOrEmpty(cam.UserName))
            {
                return false;
            }
            try
            {
                string vmsType = await QueryVmsCompatibleType(cam);
                if (!syncUnifield)
                {
                    if (vmsType == null)
                    {
                        EnvironmentManager.Instance.Log(nameof(Base), false, nameof(SyncVmsCompatibleToCam), $"Failed to query VMS compatible type for {cam.Name}({cam.Address})");
                        return false;
                    }
                    if (vmsType.Length == 0)
                    {
                        EnvironmentManager.Instance.Log(nameof(Base), false, nameof(SyncVmsCompatibleToCam), $"Skip {cam.Name}({cam.Address}): no milestone VMS support and syncUnifield is false");
                        return true;
                    }
                }

                // Example bodies: with type T and syncUnifield the body is
                // {"vmsCompatible":{"enable":1,"type":"T"},"unifiedAuthEnable":1}. With type T
                // alone it holds only the vmsCompatible part. With syncUnifield and no type it is
                // {"unifiedAuthEnable":1}. The comma is written only when both parts are present.
                StringBuilder bodyBuilder = new StringBuilder();
                bodyBuilder.Append('{');
                if (!string.IsNullOrEmpty(vmsType))
                {
                    bodyBuilder.Append("\"vmsCompatible\":{\"enable\":1,\"type\":\"");
                    bodyBuilder.Append(EscapeJsonValue(vmsType));
                    bodyBuilder.Append("\"}");
                    if (syncUnifield)
                    {
                        bodyBuilder.Append(',');
                    }
                }
                if (syncUnifield)
                {
                    bodyBuilder.Append("\"unifiedAuthEnable\":1");
                }
                bodyBuilder.Append('}');
                string body = bodyBuilder.ToString();
                string response = await ExecWebCall(new WebCall()
                {
                    Address = cam.Address,
                    Username = cam.UserName,
                    Password = cam.Password,
                    Method = "POST",
                    Url = "/cgi-bin/admin/admin.cgi?action=set.network.more&format=json",
                    Body = body,
                    ContentType = "application/json",
                    Timeout = 10000
                });
                // Only a reply containing "succeed" counts as success; null means no reply came
                // back.
                if (response == null || !response.Contains("succeed"))
                {
                    EnvironmentManager.Instance.Log(nameof(Base), false, nameof(SyncLprConfigToCam), $"Failed to sync {cam.Name}({cam.Address}) vmsType:{vmsType ?? "none"} syncUnifield:{syncUnifield}");
                    return false;
                }
                EnvironmentManager.Instance.Log(nameof(Base), false, nameof(SyncVmsCompatibleToCam), $"Sync {cam.Name}({cam.Address}) vmsType:{vmsType ?? "none"} syncUnifield:{syncUnifield} suc");
                return true;
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(nameof(Base), false, nameof(SyncVmsCompatibleToCam), $"Failed to sync {cam.Name}: {ex.Message}");
                return false;
            }
        }
    }
}
