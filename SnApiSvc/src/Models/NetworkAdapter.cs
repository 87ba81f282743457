/*
 * Holds the assigned addresses, DNS server addresses and MAC address of one network adapter as
 * settable properties; wifi_properties exposes only a getter.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class NetworkAdapter : INetworkAdapter
    {
        public IEnumerable<IIpAddress> addresses
        {
            get; set;
        }

        public IEnumerable<IIpAddress> dns_addresses
        {
            get; set;
        }

        public string mac_address
        {
            get; set;
        }

        public Tuple<bool, string, string> wifi_properties
        {
            get;
        }
    }
}
