/*
 * Defines the contract for a named handler that registers with an EventServerAgent, answers the
 * requests it forwards and can be closed, plus a plain address-and-gateway pair.
 */
namespace ObjectBackground.Background.Agent
{
    /// <summary>
    /// Handler 接口：按 ServiceName 注册到 EventServerAgent 并处理其转来的请求。
    /// </summary>
    public interface IEventServerHandler
    {
        string ServiceName { get; }
        void RegisterWith(EventServerAgent agent);
        object HandleRequest(EventServerAgent.ServerRequestContext ctx);
        void Close();
    }

    public struct IPAddr
    {
        public string Addr;
        public string Gateway;
    }
}
