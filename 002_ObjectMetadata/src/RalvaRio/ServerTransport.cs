using System;
using System.Collections.Concurrent;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.JsonHandling;
using VideoOS.Platform.Messaging;
using RalvaRio;

namespace RalvaRio
{
    /// <summary>
    /// Transport for the server channel ({Common.ManufacturerName}.Server.*): sends enveloped
    /// requests and matches the responses to them by request id.
    /// </summary>
    public class ServerTransport
    {
        /// <summary>
        /// Set only by Init(), which StartMessageHandler calls; null until then, so the filter and
        /// Send depend on that call happening first.
        /// </summary>
        public static string RequestMsgId;
        public static string ResponseMsgId;

        // Service names for the request envelope.
        public const string ActionProxyService  = "ActionProxy";
        public const string KeyExchangeService  = "KeyExchange";
        public const string GetAddressesService = "GetAddresses";
        public const string SetLprService       = "SetLpr";

        /// <summary>
        /// Non-null means the handler is registered; it doubles as the once-guard and is cleared by
        /// Close so a later StartMessageHandler can register again.
        /// </summary>
        private static MessageCommunication _serverTransport;
        private static object _serverResponseFilter;

        // Request-Id correlation.
        private static readonly ConcurrentDictionary<string, ManualResetEventSlim> _pendingServerRequests =
            new ConcurrentDictionary<string, ManualResetEventSlim>();
        /// <summary>
        /// Filled by OnResponse just before it signals the waiter; Send removes the entry once Wait
        /// returns.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ServerResponse> _serverResponseResults =
            new ConcurrentDictionary<string, ServerResponse>();

        // Envelope JSON keys (short names save bytes on the server).
        private const string KeyService   = "s";
        private const string KeyRequestId = "r";
        private const string KeyStatusCode = "c";
        private const string KeyBody      = "b";

        /// <summary>
        /// Builds the channel ids from the manufacturer name, so Common must already be initialised
        /// when this runs.
        /// </summary>
        public static void Init()
        {
            RequestMsgId  = Common.ManufacturerName + ".Server.Request";
            ResponseMsgId = Common.ManufacturerName + ".Server.Response";
        }

        #region Lifecycle

        /// <summary>
        /// Only the first caller registers; later calls with another MessageCommunication return
        /// without using it until Close resets the field.
        /// </summary>
        public static void StartMessageHandler(MessageCommunication mc)
        {
            Init();
            // An interlocked null-set as the once-guard, then RegisterCommunicationFilter.
            if (Interlocked.CompareExchange(ref _serverTransport, mc, null) != null)
            {
                return;
            }
            _serverResponseFilter = mc.RegisterCommunicationFilter(
                new MessageReceiver(OnResponse),
                new CommunicationIdFilter(ResponseMsgId));
        }

        /// <summary>
        /// Wakes every waiting Send before clearing the maps, so each returns at once with "No
        /// response" rather than waiting out its timeout.
        /// </summary>
        public static void Close()
        {
            var mc = Interlocked.Exchange(ref _serverTransport, null);
            if (mc != null && _serverResponseFilter != null)
            {
                try { mc.UnRegisterCommunicationFilter(_serverResponseFilter); }
                catch { }
                _serverResponseFilter = null;
            }
            // The event is Set here but disposed only by Send's own finally block.
            foreach (var kv in _pendingServerRequests) { kv.Value.Set(); }
            _pendingServerRequests.Clear();
            _serverResponseResults.Clear();
        }

        public sealed class ServerRequest
        {
            public string Service;   // e.g. "KeyExchange", "ActionProxy"
            public string RequestId; // set by Send()
            public string Body;      // raw protocol frame
        }

        public sealed class ServerResponse
        {
            public int StatusCode;
            public string RequestId;
            public string Body;
        }

        /// <summary>
        /// Send a request and block until the matching response arrives or the timeout elapses.
        /// Failures come back as a response with status code 500.
        /// </summary>
        public static ServerResponse Send(ServerRequest req, int timeoutMs = 30000)
        {
            // Read once into a local so a concurrent Close cannot null it between the check and
            // TransmitMessage.
            var mc = _serverTransport;
            if (mc == null)
            {
                return new ServerResponse { StatusCode = 500, Body = "ServerTransport not initialized" };
            }

            // A fresh GUID for each call, so responses never match an earlier request even when
            // the body is identical.
            req.RequestId = Guid.NewGuid().ToString();
            var jsonPayload = BuildRequest(req);

            var evt = new ManualResetEventSlim(false);
            // Registered before transmitting so that a fast reply cannot arrive before anyone is
            // waiting for it.
            _pendingServerRequests[req.RequestId] = evt;

            try
            {
                // One broadcast per logical request, no internal retry.
                mc.TransmitMessage(
                    new Message(RequestMsgId, jsonPayload),
                    null,
                    null,
                    null);

                // A timeout returns 500; a reply arriving later finds no pending entry and is only
                // logged.
                if (!evt.Wait(timeoutMs))
                {
                    return new ServerResponse { StatusCode = 500, Body = "Request timeout" };
                }

                _serverResponseResults.TryRemove(req.RequestId, out var result);
                // A wake-up with no stored result means Close ran, or the reply came in after the
                // waiter was gone.
                return result ?? new ServerResponse { StatusCode = 500, Body = "No response" };
            }
            finally
            {
                // Always removed, even on timeout or throw, so the late-reply path in OnResponse
                // is what sees stale ids; under the event's lock, so a reply being stored meanwhile
                // is dropped with it.
                lock (evt)
                {
                    _pendingServerRequests.TryRemove(req.RequestId, out _);
                    _serverResponseResults.TryRemove(req.RequestId, out _);
                }
                evt.Dispose();
            }
        }

        #endregion

        #region Message handler

        /// <summary>
        /// Runs on the messaging thread; it always returns null and never throws, because
        /// exceptions are logged.
        /// </summary>
        private static object OnResponse(Message message, FQID dest, FQID sender)
        {
            try
            {
                if (!(message.Data is string rawData))
                {
                    return null;
                }

                var resp = ParseResponse(rawData);
                if (resp == null || string.IsNullOrEmpty(resp.RequestId))
                {
                    return null;
                }

                if (_pendingServerRequests.TryGetValue(resp.RequestId, out var evt))
                {
                    // The result is stored before Set so the woken Send always finds it, and only
                    // while the Send still waits, so its event is not yet disposed.
                    lock (evt)
                    {
                        if (_pendingServerRequests.ContainsKey(resp.RequestId))
                        {
                            _serverResponseResults[resp.RequestId] = resp;
                            evt.Set();
                        }
                    }
                }
                else
                {
                    // No one is waiting for this response any more: the request has already timed out.
                    EnvironmentManager.Instance.Log("ServerTransport", false, "OnResponse",
                        "Request-Id=" + resp.RequestId + " Timeout");
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(
                    "ServerTransport", true, "OnResponse",
                    "Error: " + ex.Message);
            }
            return null;
        }

        #endregion

        #region JSON

        // Envelope: {"s":"<service>","r":"<request-id>","b":"<raw protocol frame>"}.
        internal static string BuildRequest(ServerRequest req)
        {
            var json = new JsonBuilder(false);
            json.AppendKeyStringEscaped(KeyService, req.Service ?? "");
            json.AppendKeyStringEscaped(KeyRequestId, req.RequestId ?? "");
            // Escape the body too: its payload carries commas, quotes etc.
            json.AppendKeyStringEscaped(KeyBody, req.Body ?? "");
            return json.ToJson();
        }

        // Envelope: {"c":"<status>","r":"<request-id>","b":"<body>"}.
        internal static string BuildResponse(ServerResponse resp)
        {
            var json = new JsonBuilder(false);
            // Echo the real status so that failures stay visible.
            json.AppendKeyString(KeyStatusCode, resp.StatusCode.ToString());
            json.AppendKeyStringEscaped(KeyRequestId, resp.RequestId ?? "");
            // Escape body: the embedded JSON carries commas like "r":"1" that naive field splitting
            // would otherwise misread as two more top-level keys.
            json.AppendKeyStringEscaped(KeyBody, resp.Body ?? "");
            return json.ToJson();
        }

        /// <summary>
        /// Never returns null; bad or empty JSON gives a request whose fields are all null.
        /// </summary>
        internal static ServerRequest ParseRequest(string raw)
        {
            var req = new ServerRequest();
            if (string.IsNullOrEmpty(raw))
            {
                return req;
            }
            try
            {
                var root = new JsonReader(raw).Parse();
                if (root?.Elements == null)
                {
                    return req;
                }
                foreach (var el in root.Elements)
                {
                    if (!(el is StringElement se))
                    {
                        continue;
                    }
                    if (se.Key == KeyService)
                    {
                        req.Service = se.Value;
                    }
                    else if (se.Key == KeyRequestId)
                    {
                        req.RequestId = se.Value;
                    }
                    else if (se.Key == KeyBody)
                    {
                        req.Body = se.Value;
                    }
                }
            }
            catch { }
            return req;
        }

        internal static ServerResponse ParseResponse(string raw)
        {
            // Defaults to 500, so a missing, empty or unparseable status reads as a failure.
            var resp = new ServerResponse { StatusCode = 500 };
            if (string.IsNullOrEmpty(raw))
            {
                return resp;
            }
            try
            {
                var root = new JsonReader(raw).Parse();
                if (root?.Elements == null)
                {
                    return resp;
                }
                foreach (var el in root.Elements)
                {
                    if (!(el is StringElement se))
                    {
                        continue;
                    }
                    if (se.Key == KeyStatusCode)
                    {
                        // A non-numeric status makes TryParse leave the code at 0, not 500.
                        int.TryParse(se.Value, out resp.StatusCode);
                    }
                    if (se.Key == KeyRequestId)
                    {
                        resp.RequestId = se.Value;
                    }
                    else if (se.Key == KeyBody)
                    {
                        resp.Body = se.Value;
                    }
                }
            }
            catch { }
            return resp;
        }

        #endregion
    }
}
