/*
 * Pairs an IP address with a proxy configuration, and both can be read and set.
 */
using Mivoria.Hawk.Agent.Common.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
	public interface INetworkTransactionStatus
	{
        IpAddress ip_address { get; set; }
        IProxyConfig proxy { get; set; }
	}
}
