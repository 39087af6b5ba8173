/*
 * Runs a proxied action. It reads a camera id and an action id from the JSON body, looks both up
 * in the configuration dictionaries, and makes the action's one or two HTTP calls against the
 * camera's address with the camera's credentials. The singleton must receive its agent through
 * RegisterWith before requests arrive, because every reply goes through that agent. Requests that
 * fail validation are answered at once with status 500. The HTTP work runs on a background task,
 * which sends the final 200 or 500 reply itself.
 */
using System;
using System.Threading.Tasks;
using static RalvaRio.Common;
using VideoOS.Platform;

namespace ObjectBackground.Background.Agent
{
    public sealed class ActionProxyHandler : IEventServerHandler
    {
        public static ActionProxyHandler Instance { get; } = new ActionProxyHandler();

        private ActionProxyHandler() { }

        /// <summary>
        /// EventServerAgent.RegisterHandler calls this before adding the handler to its map, and
        /// HandleRequest relies on _agent being set.
        /// </summary>
        public void RegisterWith(EventServerAgent agent) => _agent = agent;
        public void Close()
        {
            _agent = null;
        }
        /// <summary>
        /// EventServerAgent routes requests to this handler under this key, and its lookup ignores
        /// case.
        /// </summary>
        public string ServiceName => RalvaRio.ServerTransport.ActionProxyService;

        private EventServerAgent _agent;

        // DATA IN: {"cameraId":"<guid>","actionId":"<guid>"}
        public object HandleRequest(EventServerAgent.ServerRequestContext ctx)
        {
            try
            {
                // Each rejection sends status 500 with a text body and then returns, so the
                // requester is answered before the handler exits.
                if (string.IsNullOrEmpty(ctx.Request.Body))
                {
                    _agent.ResponseStatus(ctx, 500, "Empty request body");
                    return null;
                }

                // A body such as {"cameraId":"<guid>","actionId":"<guid>"} yields both Guids. A
                // missing key, a non-string value or an unparsable Guid all get this same reply.
                if (!TryParseRequest(ctx.Request.Body, out var cameraId, out var actionId))
                {
                    _agent.ResponseStatus(ctx, 500, "Malformed request body — expected {cameraId, actionId}");
                    return null;
                }

                // An id that maps to a null entry is treated the same as an id that is absent.
                if (!ConfigAssistant.Instance.DicCamItems.TryGetValue(cameraId, out var cam) || cam == null)
                {
                    _agent.ResponseStatus(ctx, 500, $"Unknown camera {cameraId}");
                    return null;
                }

                if (!ConfigAssistant.Instance.DicActions.TryGetValue(actionId, out var action) || action == null)
                {
                    _agent.ResponseStatus(ctx, 500, $"Unknown action {actionId}");
                    return null;
                }

                // HTTP runs off-thread so this handler returns fast and is not blocked by an HTTP hiccup.
                var msgAgent = _agent;
                // The agent is copied into msgAgent before the task starts, so the background
                // reply still has a target if Close later clears _agent.
                Task.Run(async () =>
                {
                    try
                    {
                        // One WebCall carries the camera's address and credentials together with
                        // the action's first request. The second request reuses it and overwrites
                        // only the URL, method, body and expected fields.
                        var wc = new WebCall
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

                        var ok = await ExecWebApi(wc);

                        // The second call runs only when both Method2 and Url2 are non-empty, and
                        // it runs even if the first call returned false.
                        if (!string.IsNullOrEmpty(action.Method2) && !string.IsNullOrEmpty(action.Url2))
                        {
                            wc.Method = action.Method2;
                            wc.Url = action.Url2;
                            wc.Body = action.Body2;
                            wc.Expected = action.Expected2;

                            var ok2 = await ExecWebApi(wc);
                            // Either call succeeding counts as success. If the first returns false
                            // and the second true, ok becomes true and the requester gets 200 with
                            // no body.
                            ok = ok || ok2;
                        }

                        if (!ok)   { msgAgent.ResponseStatus(ctx, 500, "action returned false"); return; }
                        msgAgent.ResponseBody(ctx, null);
                    }
                    catch (Exception exIn)
                    {
                        // Exceptions from the HTTP calls are logged with both ids, and the
                        // requester gets only a generic text rather than the exception message.
                        EnvironmentManager.Instance.Log(nameof(ActionProxyHandler), true, "HandleRequest",
                            $"ExecAction threw for cam={cameraId} action={actionId}: {exIn.Message}", null);
                        msgAgent.ResponseStatus(ctx, 500, "Internal error");
                    }
                });
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(nameof(ActionProxyHandler), true, "HandleRequest",
                    "Error: " + ex.Message, null);
                _agent.ResponseStatus(ctx, 500, "Error: " + ex.Message);
            }
                
            // Replies travel through the agent's response methods, not through this return value.
            return null;
        }

        /// <summary>
        /// Only top-level string elements are read, and a repeated key keeps its last value. Both
        /// outputs start as Guid.Empty so that they are assigned on every false path. A parser
        /// exception also yields false.
        /// </summary>
        private static bool TryParseRequest(string body, out Guid cameraId, out Guid actionId)
        {
            cameraId = Guid.Empty;
            actionId = Guid.Empty;
            try
            {
                var root = new VideoOS.Platform.JsonHandling.JsonReader(body).Parse();
                if (root == null || root.Elements == null) return false;

                string camStr = null, actStr = null;
                foreach (var el in root.Elements)
                {
                    if (el is VideoOS.Platform.JsonHandling.StringElement se)
                    {
                        if (se.Key == "cameraId") camStr = se.Value;
                        else if (se.Key == "actionId") actStr = se.Value;
                    }
                }

                if (string.IsNullOrEmpty(camStr) || string.IsNullOrEmpty(actStr)) return false;
                if (!Guid.TryParse(camStr, out cameraId)) return false;
                if (!Guid.TryParse(actStr, out actionId)) return false;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
