/*
 * Receives request messages through the platform's message communication, parses each with
 * ServerTransport, dispatches it to the handler registered for its service name, and sends
 * responses back to the message's source endpoint. StartMessageHandler must run first to register
 * the request filter and store _messageCommunication; until then SendResponse drops replies.
 * RegisterHandler gives each handler this agent so the handler can call ResponseBody or
 * ResponseStatus. CloseHandlers tears the handlers down. Handlers run on pool tasks so the
 * receiver returns at once, and services with no handler get a 404 reply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalvaRio;
using static RalvaRio.ServerTransport;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace ObjectBackground.Background.Agent
{
    public sealed class EventServerAgent
    {
        public static EventServerAgent Instance { get; } = new EventServerAgent();

        private MessageCommunication _messageCommunication;
        private object _requestFilter;
        private readonly ConcurrentDictionary<Guid, string> _fqidToUser
            = new ConcurrentDictionary<Guid, string>();

        /// <summary>
        /// Keys are compared case-insensitively, so "ABC" and "abc" reach the same handler.
        /// Registering the same name again replaces the earlier handler.
        /// </summary>
        private readonly Dictionary<string, IEventServerHandler> _handlers
            = new Dictionary<string, IEventServerHandler>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Pairs the raw message, whose ExternalMessageSourceEndPoint is the reply target, with the
        /// parsed request, whose RequestId is echoed in the response.
        /// </summary>
        public struct ServerRequestContext
        {
            public Message Message;
            public ServerRequest Request;
        }

        public struct ServerResponseContext
        {
            public FQID Target;
            public ServerResponse Response;
        }

        private EventServerAgent() { }

        public void StartMessageHandler(MessageCommunication messageCommunication)
        {
            try
            {
                _messageCommunication = messageCommunication;

                // Only messages carrying RequestMsgId reach HandleServerRequest. The returned
                // filter is kept so Close can unregister it. If messageCommunication is null,
                // nothing is registered and _requestFilter stays null.
                _requestFilter = _messageCommunication?.RegisterCommunicationFilter(
                    new MessageReceiver(HandleServerRequest),
                    new CommunicationIdFilter(ServerTransport.RequestMsgId));

                EnvironmentManager.Instance.Log(nameof(EventServerAgent), false, "StartMessageHandler",
                    "Registered request filter", null);
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(nameof(EventServerAgent), true, "StartMessageHandler",
                    "Error: " + ex.Message, null);
            }
        }

        public void Close()
        {
            // Unregistering is tried only when both fields were set. The filter is forgotten even
            // if unregistering throws, so a second Close does not try again.
            if (_messageCommunication != null && _requestFilter != null)
            {
                try { _messageCommunication.UnRegisterCommunicationFilter(_requestFilter); }
                catch { /* best-effort */ }
                _requestFilter = null;
            }

            _fqidToUser.Clear();
        }

        public MessageCommunication MessageComm => _messageCommunication;
        /// <summary>
        /// RegisterWith runs before the handler enters the map, so by the time a request can be
        /// dispatched to it the handler already holds this agent.
        /// </summary>
        public void RegisterHandler(IEventServerHandler handler)
        {
            handler.RegisterWith(this);
            _handlers[handler.ServiceName] = handler;
            EnvironmentManager.Instance.Log(nameof(EventServerAgent), false, "RegisterHandler",
                $"Registered {handler.ServiceName} service handler", null);
        }

        public void RegisterHandlers(params IEventServerHandler[] handlers)
        {
            foreach (var h in handlers)
                RegisterHandler(h);
        }

        /// <summary>
        /// Each handler's Close runs before the map is emptied. Afterwards every request gets a 404
        /// until handlers are registered again.
        /// </summary>
        public void CloseHandlers()
        {
            foreach (var h in _handlers.Values)
                h.Close();
            _handlers.Clear();
        }

        /// <summary>
        /// The status is 200 on this path. A null body, as ActionProxyHandler sends on success,
        /// leaves the response Body null.
        /// </summary>
        public void ResponseBody(ServerRequestContext reqCtx, string body)
        {
            SendResponse(new ServerResponseContext {
                Target = reqCtx.Message.ExternalMessageSourceEndPoint,
                Response = new ServerResponse {
                    StatusCode = 200,
                    RequestId = reqCtx.Request.RequestId,
                    Body = body
                }
            });
            
        }

        public void ResponseStatus(ServerRequestContext reqContext, int statusCode, string info)
        {
            SendResponse(new ServerResponseContext {
                Target = reqContext.Message.ExternalMessageSourceEndPoint,
                Response = new ServerResponse {
                    StatusCode = statusCode,
                    RequestId = reqContext.Request.RequestId,
                    Body = info
                }
            });
        }

        /// <summary>
        /// BuildResponse serializes the response, which is sent under ResponseMsgId to the given
        /// endpoint. If StartMessageHandler never ran, the reply is dropped without logging.
        /// </summary>
        private void SendResponse(ServerResponseContext resp)
        {
            if (_messageCommunication == null) return;
            var payload = ServerTransport.BuildResponse(resp.Response);

            var outMsg = new Message(ServerTransport.ResponseMsgId, payload);
            _messageCommunication.TransmitMessage(outMsg, resp.Target, null, null);
        }

        /// <summary>
        /// Compares the source server type string with the Administration environment name. A
        /// missing endpoint or server id gives null, which counts as not Administration. On
        /// rejection this method already sends a 403, so callers only need to return.
        /// </summary>
        public bool IsFromAdministration(ServerRequestContext ctx)
        {
            var srcType = ctx.Message.ExternalMessageSourceEndPoint?.ServerId?.ServerType;
            var fromAdmin = srcType == EnvironmentType.Administration.ToString();

            if (!fromAdmin)
            {
                EnvironmentManager.Instance.Log(nameof(EventServerAgent), true, "HandleServerRequest",
                    "Rejected request from non-Administration endpoint", null);
                ResponseStatus(ctx, 403, "Only Administration endpoints may request the master key");
            }

            return fromAdmin;
        }

        private object HandleServerRequest(Message message, FQID dest, FQID sender)
        {
            try
            {
                var srcServerId = message.ExternalMessageSourceEndPoint?.ServerId;

                // Non-string or empty payloads are logged and dropped with no reply, because there
                // is no parsed request id to answer.
                if (!(message.Data is string json) || string.IsNullOrEmpty(json))
                {
                    EnvironmentManager.Instance.Log(nameof(EventServerAgent), true, "HandleServerRequest",
                        "Empty payload", null);
                    return null;
                }

                var req = ServerTransport.ParseRequest(json);

                // KeyExchangeService requests are left out of this routine log. Every other
                // service logs its name, request id and source server type.
                if (req.Service != ServerTransport.KeyExchangeService) {
                    EnvironmentManager.Instance.Log(nameof(EventServerAgent), false, "HandleServerRequest",
                        $"Service={req.Service} Request-Id={req.RequestId} source:{srcServerId?.ServerType}", null);
                }

                if (_handlers.TryGetValue(req.Service, out var handler))
                {
                    var ctx = new ServerRequestContext
                    {
                        Message = message,
                        Request = req
                    };

                    // The handler runs on a pool task so this receiver callback returns without
                    // waiting. Its exceptions are logged here because nothing else observes the
                    // task.
                    Task.Run(() => {
                        try { handler.HandleRequest(ctx); }
                        catch (Exception ex) {
                            EnvironmentManager.Instance.Log(nameof(EventServerAgent), true, "HandleServerRequest",
                                $"Handler {req.Service} threw: {ex.Message}", null);
                        }
                    });

                    return null;
                }

                else
                {
                    // When no handler exists for the service, a 404 carrying the request id and no
                    // body goes back to the source.
                    SendResponse(new ServerResponseContext{
                        Target = message.ExternalMessageSourceEndPoint,
                        Response = new ServerResponse
                        {
                            StatusCode = 404,
                            RequestId = req.RequestId,
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing or dispatching are only logged, and the sender gets no
                // reply on this path.
                EnvironmentManager.Instance.Log(nameof(EventServerAgent), true, "HandleServerRequest",
                    "Error: " + ex.Message, null);
            }
            return null;
        }
    }
}
