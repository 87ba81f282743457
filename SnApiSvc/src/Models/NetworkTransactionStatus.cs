/*
 * Reports the IP address, proxy, DNS and Wi-Fi settings of a network transaction.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using Mivoria.Hawk.Agent.Common.Interfaces;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class NetworkTransactionStatus : INetworkTransactionStatus
    {
        public IpAddress ip_address { get; set; }
        public IProxyConfig proxy { get; set; }
        public IDnsConfiguration dns { get; set; }
        public IWifiConfiguration wifi { get; set; }
    }
}
