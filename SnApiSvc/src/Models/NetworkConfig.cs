/*
 * Holds a requested network configuration (proxy, IP address, DNS, Wi-Fi and an older-style
 * proxy), and ToString writes each part on its own labelled line.
 */
using System;
using Mivoria.Hawk.Agent.Common.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class NetworkConfig
    {
        public IProxyConfig Proxy { get; set; }
        public IpAddress IpAddress { get; set; }
        public IDnsConfiguration Dns { get; set; }
        public IWifiConfiguration Wifi { get; set; }
        public IProxyConfig OldStyleProxyConfig { get; set; }

        /// <summary>
        /// Each part uses its own ToString, and a null part prints as its label with nothing after
        /// it.
        /// </summary>
        public override string ToString()
        {
            return $"Proxy:{Proxy}{Environment.NewLine}Dns:{Dns}{Environment.NewLine}Wifi:{Wifi}{Environment.NewLine}" + 
                   $"OldProxyStyle:{OldStyleProxyConfig}{Environment.NewLine}IP:{IpAddress?.ToString()}";
        }
    }
}
