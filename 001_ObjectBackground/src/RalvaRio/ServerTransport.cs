/*
 * Sends requests over a VideoOS message bus and blocks the caller until the matching reply arrives
 * or a timeout passes. StartMessageHandler sets the message ids and binds one MessageCommunication
 * with a filter on the response id. Send tags each request with a fresh GUID, parks a wait event
 * under that id, transmits the JSON and waits. OnResponse parses each incoming reply, stores it
 * under its id and signals the waiting event so Send can collect it. Close removes the filter and
 * wakes every waiter, which then finds no stored result and returns status 500.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.JsonHandling;

namespace RalvaRio
{
    /// <summary>
    /// 基于 VideoOS Message 总线的 Server 端传输层。
    /// 负责消息注册/序列化/反序列化及请求与响应的匹配。
    /// </summary>
    public class ServerTransport
    {
        /// <summary>
        /// Both ids stay null until Init runs; the filter registration and Send depend on them
        /// being set first.
        /// </summary>
        public static string RequestMsgId;
        public static string ResponseMsgId;

        public const string ActionProxyService = "ActionProxy";
        public const string KeyExchangeService = "KeyExchange";
        public const string GetAddressesService = "GetAddresses";
        public const string SetLprService = "SetLpr";

        /// <summary>
        /// Bound once: StartMessageHandler keeps the first instance it sees and ignores later ones
        /// until Close nulls this field.
        /// </summary>
        private static MessageCommunication _serverTransport;
        private static object _serverResponseFilter;

        public static void Init()
        {
            RequestMsgId = Common.ManufacturerName + ".Server.Request";
            ResponseMsgId = Common.ManufacturerName + ".Server.Response";
        }

        public static void StartMessageHandler(MessageCommunication mc)
        {
            // Init runs on every call, so the ids are recomputed even when an earlier transport is
            // kept and no new filter is registered.
            Init();
            if (Interlocked.CompareExchange(ref _serverTransport, mc, null) != null)
                return;
            // 注册响应过滤器
            _serverResponseFilter = mc.RegisterCommunicationFilter(OnResponse,
                new CommunicationIdFilter(ResponseMsgId));
        }

        public static void Close()
        {
            // Exchange hands the instance to only one of several concurrent Close calls, so the
            // filter is unregistered once.
            var mc = Interlocked.Exchange(ref _serverTransport, null);
            if (mc != null && _serverResponseFilter != null)
            {
                // Failures while unregistering are ignored so the pending waiters below are still
                // released.
                try { mc.UnRegisterCommunicationFilter(_serverResponseFilter); } catch { }
                _serverResponseFilter = null;
            }
            // 清理所有等待中的请求
            foreach (var kv in _pendingServerRequests)
                kv.Value.Set();
            _pendingServerRequests.Clear();
            _serverResponseResults.Clear();
        }

        /// <summary>
        /// 发送请求并等待响应（阻塞式）。
        /// </summary>
        public static ServerResponse Send(ServerRequest req, int timeoutMs = 30000)
        {
            // Taken into a local so a concurrent Close cannot null it between the check and
            // TransmitMessage.
            var mc = _serverTransport;
            if (mc == null)
                return new ServerResponse { StatusCode = 500, Body = "ServerTransport not initialized" };

            // Any RequestId the caller set is overwritten, and the caller's object is changed in
            // place.
            req.RequestId = Guid.NewGuid().ToString();

            string json = BuildRequest(req);

            var waitEvent = new ManualResetEventSlim(false);
            // Registered before transmitting, so a reply that arrives very quickly still finds its
            // waiter instead of being logged as a timeout.
            _pendingServerRequests[req.RequestId] = waitEvent;

            try
            {
                mc.TransmitMessage(new Message(RequestMsgId, json), null, null, null);

                // With the default of 30000 ms, a reply that takes longer produces a 500 "Request
                // timeout" response.
                if (!waitEvent.Wait(timeoutMs))
                    return new ServerResponse { StatusCode = 500, Body = "Request timeout" };

                // The event can be set without a stored result, for example by Close, which gives
                // 500 "No response".
                _serverResponseResults.TryRemove(req.RequestId, out var resp);
                return resp ?? new ServerResponse
                {
                    StatusCode = 500,
                    Body = "No response"
                };
            }
            finally
            {
                // Always unregistered, even on a transmit exception, before the event is disposed;
                // under the event's lock, so a reply being stored meanwhile is dropped with it.
                lock (waitEvent)
                {
                    _pendingServerRequests.TryRemove(req.RequestId, out _);
                    _serverResponseResults.TryRemove(req.RequestId, out _);
                }
                waitEvent.Dispose();
            }
        }

        // ================================================================
        // 内部
        // ================================================================

        private static readonly ConcurrentDictionary<string, ManualResetEventSlim> _pendingServerRequests = new ConcurrentDictionary<string, ManualResetEventSlim>();           // requestId → 同步等待
        private static readonly ConcurrentDictionary<string, ServerResponse> _serverResponseResults = new ConcurrentDictionary<string, ServerResponse>();  // requestId → 响应

        /// <summary>
        /// Called by the filter for messages with the response id; it always returns null.
        /// </summary>
        private static object OnResponse(Message message, FQID dest, FQID sender)
        {
            try
            {
                var data = message.Data as string;
                // Payloads that are not strings, or are empty, are dropped silently.
                if (string.IsNullOrEmpty(data)) return null;

                var resp = ParseResponse(data);
                if (resp == null || string.IsNullOrEmpty(resp.RequestId)) return null;

                ManualResetEventSlim ev;
                if (_pendingServerRequests.TryGetValue(resp.RequestId, out ev))
                {
                    // Result is stored before Set so the woken Send always finds it, and only
                    // while the Send still waits, so its event is not yet disposed.
                    lock (ev)
                    {
                        // Checked again under the lock: if Send has already removed its entry in
                        // its finally block, the reply is dropped instead of touching a disposed
                        // event.
                        if (_pendingServerRequests.ContainsKey(resp.RequestId))
                        {
                            _serverResponseResults[resp.RequestId] = resp;
                            ev.Set();
                        }
                    }
                }
                else
                {
                    // A reply whose id has no waiter, because Send timed out or already finished,
                    // is only logged.
                    EnvironmentManager.Instance.Log(
                        "ServerTransport",
                        false, "OnResponse",
                        $"Request-Id={resp.RequestId} Timeout");
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(
                    "ServerTransport",
                    true, "OnResponse", $"Error: {ex.Message}");
            }
            return null;
        }

        // ================================================================
        // 协议格式：单层对象
        // 请求 {"s":"服务名","r":"请求ID","b":"业务参数字符串"}
        // 响应 {"c":"状态码","r":"请求ID","b":"响应内容"}
        // ================================================================

        private const string KeyService = "s";
        private const string KeyRequestId = "r";
        private const string KeyStatusCode = "c";
        private const string KeyBody = "b";

        internal static string BuildRequest(ServerRequest req)
        {
            var b = new JsonBuilder(false);
            // Null fields are written as empty strings, so all three keys are always present.
            b.AppendKeyStringEscaped(KeyService, req.Service ?? "");
            b.AppendKeyStringEscaped(KeyRequestId, req.RequestId ?? "");
            b.AppendKeyStringEscaped(KeyBody, req.Body ?? "");
            return b.ToJson();
        }

        internal static string BuildResponse(ServerResponse resp)
        {
            var b = new JsonBuilder(false);
            // The code is written as a quoted number, such as 200 becoming "200", which
            // ParseResponse reads back with int.TryParse.
            b.AppendKeyString(KeyStatusCode, resp.StatusCode.ToString());
            b.AppendKeyStringEscaped(KeyRequestId, resp.RequestId ?? "");
            b.AppendKeyStringEscaped(KeyBody, resp.Body ?? "");
            return b.ToJson();
        }

        internal static ServerRequest ParseRequest(string raw)
        {
            var result = new ServerRequest();
            // Empty input gives a request whose fields are all null.
            if (string.IsNullOrEmpty(raw)) return result;

            try
            {
                var root = new JsonReader(raw).Parse();
                if (root?.Elements == null) return result;

                foreach (var el in root.Elements)
                {
                    // Only string-valued elements are read; unknown keys are skipped, and a
                    // repeated key keeps its last value.
                    if (!(el is StringElement s)) continue;
                    if (s.Key == KeyService) result.Service = s.Value;
                    else if (s.Key == KeyRequestId) result.RequestId = s.Value;
                    else if (s.Key == KeyBody) result.Body = s.Value;
                }
            }
            catch { }
            return result;
        }

        internal static ServerResponse ParseResponse(string raw)
        {
            // 500 is the default when no code key is present, but a present, non-numeric code
            // makes TryParse set StatusCode to 0.
            var result = new ServerResponse { StatusCode = 500 };
            if (string.IsNullOrEmpty(raw)) return result;

            try
            {
                var root = new JsonReader(raw).Parse();
                if (root?.Elements == null) return result;

                foreach (var el in root.Elements)
                {
                    if (!(el is StringElement s)) continue;
                    if (s.Key == KeyStatusCode) { int.TryParse(s.Value, out result.StatusCode); }
                    if (s.Key == KeyRequestId) result.RequestId = s.Value;
                    else if (s.Key == KeyBody) result.Body = s.Value;
                }
            }
            catch { }
            return result;
        }

        public sealed class ServerRequest
        {
            public string Service;
            /// <summary>
            /// Assigned by Send just before transmitting; callers fill in only Service and Body.
            /// </summary>
            public string RequestId;
            public string Body;
        }

        public sealed class ServerResponse
        {
            /// <summary>
            /// 500 is also used for failures produced locally by Send and ParseResponse, not only
            /// for codes sent by the server.
            /// </summary>
            public int StatusCode;
            public string RequestId;
            public string Body;
        }
    }
}
