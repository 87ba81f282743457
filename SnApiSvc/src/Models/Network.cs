/*
 * Groups a network snapshot: IP addresses, adapters, string-keyed proxy settings, DNS settings and
 * Wi-Fi properties, each typed by an interface.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using Mivoria.Hawk.Agent.Common.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class Network : INetwork
    {
        public IEnumerable<IIpAddress> ip_addresses { get; set; }
        public IEnumerable<INetworkAdapter> network_adapters { get; set; }
        public IEnumerable<KeyValuePair<string, IProxyConfig>> proxies { get; set; }
        public IDnsConfiguration dns { get; set; }
        public IWifiProperties wifi_properties { get; set; }
    }
}
