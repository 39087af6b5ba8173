/*
 * Answers an event-server request with this host's local IP addresses and their gateways as JSON.
 * HandleRequest gets the list from GetLocalIPAddresses, builds an object holding an addresses
 * array of addr/gw blocks, and writes it through the agent stored by RegisterWith. Any exception
 * is logged and reported as status 500. GetLocalIPAddresses walks active, non-loopback interfaces,
 * keeps IPv4 and, when the CameraLPR setting allows, stable global IPv6 addresses, merges
 * duplicates and sorts the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using VideoOS.Platform;
using VideoOS.Platform.JsonHandling;

namespace ObjectBackground.Background.Agent
{
    public sealed class GetAddressesHandler : IEventServerHandler
    {
        /// <summary>
        /// The single shared instance keeps the agent from RegisterWith until Close clears it.
        /// </summary>
        public static GetAddressesHandler Instance { get; } = new GetAddressesHandler();

        private EventServerAgent _agent;

        public string ServiceName { get { return RalvaRio.ServerTransport.GetAddressesService; } }

        private GetAddressesHandler() { }

        /// <summary>
        /// Must run before HandleRequest, because every response is written through _agent.
        /// </summary>
        public void RegisterWith(EventServerAgent agent) { _agent = agent; }
        public void Close() { _agent = null; }

        public object HandleRequest(EventServerAgent.ServerRequestContext ctx)
        {
            try
            {
                List<IPAddr> addrs = GetLocalIPAddresses();

                ElementList response = new ElementList("", TokenType.JBLOCK);
                ElementList addrArray = new ElementList("addresses", TokenType.JARRAY);
                foreach (IPAddr addr in addrs)
                {
                    ElementList entry = new ElementList("", TokenType.JBLOCK);
                    entry.AddElement(new StringElement("addr", addr.Addr));
                    // A missing gateway is sent as an empty string, so every entry has both keys.
                    entry.AddElement(new StringElement("gw", addr.Gateway ?? ""));
                    addrArray.AddElement(entry);
                }
                response.AddElement(addrArray);

                JsonBuilder builder = new JsonBuilder();
                response.ToJson(builder);
                _agent.ResponseBody(ctx, builder.ToString());
            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.Log("GetAddressesHandler", true, "HandleRequest", "Error: " + e.Message);
                _agent.ResponseStatus(ctx, 500, "Error: " + e.Message);
            }
            // The reply travels through the agent calls above, so the return value carries
            // nothing.
            return null;
        }

        internal static List<IPAddr> GetLocalIPAddresses()
        {
            Dictionary<string, IPAddr> addrMap = new Dictionary<string, IPAddr>();
            // IPv6 is considered only when a CameraLPR instance exists and its flag is set; with
            // no instance only IPv4 addresses are reported.
            bool includeIpv6 = CameraLPR.Instance?.LprSupportIPv6 ?? false;
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces that are not up, and loopback interfaces, add nothing.
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation unicastInfo in nic.GetIPProperties().UnicastAddresses)
                {
                    IPAddress addr = unicastInfo.Address;
                    // IPv4 always passes this check; IPv6 passes only when includeIpv6 is true,
                    // and every other family is skipped.
                    if (addr.AddressFamily != AddressFamily.InterNetwork && !(includeIpv6 && addr.AddressFamily == AddressFamily.InterNetworkV6))
                        continue;
                    string addrStr = addr.ToString();
                    if (addr.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        // Link-local and site-local IPv6 addresses are logged and left out.
                        if (addr.IsIPv6LinkLocal)
                        {
                            EnvironmentManager.Instance.Log("GetAddressesHandler", false, "GetLocalIPAddresses", "Address:" + addrStr + " IsIPv6LinkLocal");
                            continue;
                        }
                        if (addr.IsIPv6SiteLocal)
                        {
                            EnvironmentManager.Instance.Log("GetAddressesHandler", false, "GetLocalIPAddresses", "Address:" + addrStr + " IsIPv6SiteLocal");
                            continue;
                        }
                        // Temporary (random) and MAC-derived IPv6 suffixes are skipped, so only
                        // stable addresses are reported. Mono does not implement SuffixOrigin; there
                        // every address counts as stable.
                        SuffixOrigin suffixOrigin;
                        try { suffixOrigin = unicastInfo.SuffixOrigin; }
                        catch (NotImplementedException) { suffixOrigin = SuffixOrigin.Other; }
                        if (suffixOrigin == SuffixOrigin.Random || suffixOrigin == SuffixOrigin.LinkLayerAddress)
                        {
                            EnvironmentManager.Instance.Log("GetAddressesHandler", false, "GetLocalIPAddresses", string.Format("Address:{0} SuffixOrigin:{1}", addrStr, suffixOrigin));
                            continue;
                        }
                    }
                    List<string> matchGw = nic.GetIPProperties().GatewayAddresses
                        .Select(g => g.Address)
                        .Where(a => a != null && a.AddressFamily == addr.AddressFamily && !IPAddress.IsLoopback(a))
                        .Select(a => a.ToString())
                        .ToList();
                    string gw = matchGw.Count > 0 ? string.Join(",", matchGw) : null;

                    // The same address can show up on several interfaces; the first entry is kept,
                    // unless it has no gateway and a later one has one, which then replaces it.
                    if (!addrMap.TryGetValue(addrStr, out IPAddr existing))
                        addrMap[addrStr] = new IPAddr { Addr = addrStr, Gateway = gw };
                    else if (gw != null && existing.Gateway == null)
                        addrMap[addrStr] = new IPAddr { Addr = addrStr, Gateway = gw };
                }
            }
            return addrMap.Values.OrderBy(a => a.Addr, StringComparer.Ordinal).ToList();
        }
    }
}
