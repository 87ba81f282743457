/*
 * Contract for resolving a host's IP addresses through one chosen DNS server, with address family
 * preference and cancellation.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MivoRia.Agent.Monitor.Hosting.DnsResolver.Interfaces
{
    public interface ILookupClient
    {
        IPAddress[] GetHostAddresses(IPEndPoint dnsServer, string hostNameOrAddress, AddressFamily hostAddressFamily, CancellationToken cancellationToken);

    }
}
