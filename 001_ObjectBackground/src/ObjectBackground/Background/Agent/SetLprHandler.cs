/*
 * Applies LPR connection settings sent from the administration side. HandleRequest ignores any
 * request that does not come from administration, then parses the JSON body into port, user, pass,
 * useHttps and enable and passes them to CameraLPR.Instance.SetConfig. A null result means success
 * and an empty body is returned; an error text, or an exception, is logged and sent back with
 * status 500.
 */
using VideoOS.Platform;
using VideoOS.Platform.JsonHandling;

namespace ObjectBackground.Background.Agent
{
    public sealed class SetLprHandler : IEventServerHandler
    {
        public static SetLprHandler Instance { get; } = new SetLprHandler();

        private EventServerAgent _agent;

        public string ServiceName { get { return RalvaRio.ServerTransport.SetLprService; } }

        private SetLprHandler() { }

        public void RegisterWith(EventServerAgent agent) { _agent = agent; }
        public void Close() { _agent = null; }

        public object HandleRequest(EventServerAgent.ServerRequestContext ctx)
        {
            // Such requests get no response call at all from this handler.
            if (!_agent.IsFromAdministration(ctx))
                return null;
            try
            {
                ElementList request = new JsonReader(ctx.Request.Body).Parse();
                // A body that parses to nothing or has no elements gets status 400.
                if (request?.Elements == null)
                {
                    _agent.ResponseStatus(ctx, 400, "Empty request body");
                    return null;
                }

                // Keys that are missing keep these defaults: port 0, both flags false, and user
                // and pass as null, which are later sent as empty strings.
                int port = 0;
                bool useHttps = false;
                bool enable = false;
                string user = null;
                string pass = null;
                foreach (IElement elementObj in request.Elements)
                {
                    if (elementObj is StringElement se)
                    {
                        // An unparseable port leaves port at 0. If a key appears twice, the later
                        // value wins.
                        if (se.Key == "port") int.TryParse(se.Value, out port);
                        else if (se.Key == "user") user = se.Value;
                        else if (se.Key == "pass") pass = se.Value;
                        else if (se.Key == "useHttps") useHttps = IsTrue(se.Value);
                        else if (se.Key == "enable") enable = IsTrue(se.Value);
                    }
                    else if (elementObj is BooleanElement be)
                    {
                        if (be.Key == "useHttps") useHttps = be.Value;
                        else if (be.Key == "enable") enable = be.Value;
                    }
                }

                // SetConfig returns null on success and an error message otherwise.
                string errorMsg = CameraLPR.Instance.SetConfig(port, useHttps, enable, user ?? "", pass ?? "");
                if (errorMsg != null)
                {
                    EnvironmentManager.Instance.Log("SetLprHandler", true, "HandleRequest", "SetConfig failed: " + errorMsg);
                    _agent.ResponseStatus(ctx, 500, errorMsg);
                }
                else
                {
                    _agent.ResponseBody(ctx, "");
                }
            }
            catch (System.Exception e)
            {
                EnvironmentManager.Instance.Log("SetLprHandler", true, "HandleRequest", "Error: " + e.Message);
                _agent.ResponseStatus(ctx, 500, "Error: " + e.Message);
            }
            return null;
        }

        private static bool IsTrue(string val)
        {
            // The match ignores case, so "true" and "TRUE" count as true, while null, "1" or "yes"
            // give false.
            return string.Equals(val, "True", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
