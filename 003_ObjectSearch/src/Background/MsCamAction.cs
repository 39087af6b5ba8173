/*
 * Checks camera actions against settings the camera itself reports, and keeps the actions that
 * pass in DicActions. CheckAction starts CheckActionAsync on the thread pool and raises IsChecking
 * until it finishes; while the flag is raised, IsActionValid answers true. CheckActionAsync splits
 * each action's Check string into a key, an optional expected value and a URL. It fetches that URL
 * from the camera as JSON and lets checkValue search the returned element tree. DicActions is
 * replaced as a whole, and only when a run gets past its credential checks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VideoOS.Platform.JsonHandling;

namespace ObjectSearch.Background
{
    class MsCamAction
    {
        /// <summary>
        /// Maps an action id to the action that passed its check. A failed check keeps the id with
        /// a null value, and an action skipped before its check is absent.
        /// </summary>
        public Dictionary<System.Guid, MsActionMIPItem> DicActions = new Dictionary<System.Guid, MsActionMIPItem>();

        private bool IsChecking = false;

        /// <summary>
        /// Returns false as soon as any id in dicActions is missing from DicActions. Only keys are
        /// compared, and an empty dicActions yields true.
        /// </summary>
        public bool IsActionValid(Dictionary<System.Guid, MsActionMIPItem> dicActions)
        {
            if (IsChecking)
            {
                return true;
            }
            foreach (var pair in dicActions)
            {
                if (!DicActions.ContainsKey(pair.Key))
                {
                    return false;
                }
            }
            return true;
        }

        public void CheckAction(MsCamMIPItem cam, Dictionary<System.Guid, MsActionMIPItem> dicActions)
        {
            IsChecking = true;
            // The task is not awaited, so the caller returns at once; IsChecking is cleared only
            // after CheckActionAsync completes, and the check uses a timeout value of 10000.
            Task.Run(async () =>
            {
                await CheckActionAsync(cam, dicActions, 10000);
                IsChecking = false;
            });
        }

        public async Task CheckActionAsync(MsCamMIPItem cam, Dictionary<System.Guid, MsActionMIPItem> srcDicActions, int timeout)
        {
            var call = new RalvaRio.Common.WebCall();
            call.Address = cam.Address;
            call.Username = cam.Username;
            call.Password = cam.Password;
            call.Timeout = timeout;
            // Without an address, username or password the method returns early, and DicActions
            // keeps its previous contents.
            if (string.IsNullOrEmpty(call.Address))
            {
                return;
            }
            if (string.IsNullOrEmpty(call.Username))
            {
                return;
            }
            if (string.IsNullOrEmpty(call.Password))
            {
                return;
            }

            var dicActions = new Dictionary<System.Guid, MsActionMIPItem>();
            // dicCheck caches a result per full Check string and dicJson caches the parsed
            // response per URL, so actions that share a check or a URL cause one request.
            var dicCheck = new Dictionary<string, bool>();
            var dicJson = new Dictionary<string, ElementList>();

            foreach (var pair in srcDicActions)
            {
                var actionId = pair.Key;
                var action = pair.Value;
                if (action == null)
                {
                    continue;
                }
                string check = action.Check;
                // An action with no Check string is kept unconditionally.
                if (string.IsNullOrEmpty(check))
                {
                    dicActions[actionId] = action;
                    continue;
                }
                if (dicCheck.TryGetValue(check, out var cachedIsValid))
                {
                    dicActions[actionId] = cachedIsValid ? action : null;
                    continue;
                }
                // The Check string has the form key=value:url, and the value and url are optional.
                // For example, enabled=1 gives key enabled, value 1 and the default support-info
                // URL; text after a second colon is dropped.
                var src = check.Split(':');
                if (src == null || src.Length == 0)
                {
                    continue;
                }
                var srcPart = src[0].Split('=');
                if (srcPart == null || srcPart.Length == 0)
                {
                    continue;
                }
                string checkKey = srcPart[0];
                string checkVal = srcPart.Length > 1 ? srcPart[1] : "";
                string checkUrl = src.Length > 1 ? src[1] : "/cgi-bin/operator/operator.cgi?action=get.global.supportInfo&format=json";
                if (!dicJson.TryGetValue(checkUrl, out var elements))
                {
                    call.Url = checkUrl;
                    elements = await RalvaRio.Common.GetWebJson(call);
                    dicJson[checkUrl] = elements;
                }
                // A null response is still cached per URL, so every later action using that URL is
                // left out of the result without another request, and no check result is cached.
                if (elements == null)
                {
                    continue;
                }
                bool isValid = checkValue(elements, checkKey, checkVal);
                dicCheck[check] = isValid;
                dicActions[actionId] = isValid ? action : null;
            }

            DicActions = dicActions;
        }

        /// <summary>
        /// Walks the element tree depth first. An unnamed string element matches when its text
        /// equals checkKey. The first element named checkKey decides the result: an empty checkVal
        /// accepts it, and otherwise its string, integer or boolean value must equal checkVal as
        /// text, so a boolean matches only True or False. Other elements, including lists under
        /// other names, are searched recursively.
        /// </summary>
        private bool checkValue(ElementList elements, string checkKey, string checkVal)
        {
            foreach (var element in elements.Elements)
            {
                if (element.Key == "")
                {
                    var strElement = element as StringElement;
                    if (strElement != null && strElement.Value == checkKey)
                    {
                        return true;
                    }
                }
                else if (element.Key == checkKey)
                {
                    if (string.IsNullOrEmpty(checkVal))
                    {
                        return true;
                    }
                    var strElement = element as StringElement;
                    if (strElement != null)
                    {
                        if (strElement.Value == checkVal)
                        {
                            return true;
                        }
                    }
                    var intElement = element as IntElement;
                    if (intElement != null)
                    {
                        if (intElement.Value.ToString() == checkVal)
                        {
                            return true;
                        }
                    }
                    var boolElement = element as BooleanElement;
                    if (boolElement != null)
                    {
                        if (boolElement.Value.ToString() == checkVal)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                var listElement = element as ElementList;
                if (listElement != null && checkValue(listElement, checkKey, checkVal))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
