using System.Collections.Generic;
using Mivoria.Hawk.Agent.Common.Interfaces;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
	/// <summary>
	/// Snapshot of the host's network state: addresses, adapters, proxies and DNS.
	/// </summary>
	public interface INetwork
	{

        /// <summary>
        /// List of ip addresses
        /// </summary>
        IEnumerable<IIpAddress> ip_addresses { get; set; }

        /// <summary>
        /// List of network adapters
        /// </summary>
        IEnumerable<INetworkAdapter> network_adapters { get; set; }

        /// <summary>
        /// List of proxies identified by ip address
        /// </summary>
        IEnumerable<KeyValuePair<string, IProxyConfig>> proxies { get; set; }

        IDnsConfiguration dns { get; set; }
	}
}
