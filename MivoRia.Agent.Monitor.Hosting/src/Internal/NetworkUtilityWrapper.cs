/*
 * Exposes the static foundation IPv6 check through INetworkUtility, so callers receive it as an
 * injectable dependency instead of a static call.
 */
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using FoundationNetworkUtility = MivoRia.Agent.Foundation.Network.NetworkUtility;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
	internal class NetworkUtilityWrapper : INetworkUtility
    {
        public NetworkUtilityWrapper()
        {
        }

        public bool IsIPv6Enabled()
        {
            return FoundationNetworkUtility.IsIPv6Enabled();
        }
    }
}
