/*
 * Describes one network adapter: its IPv4 and IPv6 addresses, its DNS addresses, its MAC address,
 * and a read-only tuple of one flag and two strings for wifi.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface INetworkAdapter
    {
        /// <summary>
        /// List of ipv4 and ipv6 addresses
        /// </summary>
        IEnumerable<IIpAddress> addresses { get; set; }

        IEnumerable<IIpAddress> dns_addresses { get; set; }

        string mac_address { get; set; }

        Tuple<bool, string, string> wifi_properties { get; }
    }
}
