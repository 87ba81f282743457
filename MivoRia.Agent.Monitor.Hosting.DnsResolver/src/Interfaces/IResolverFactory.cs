/*
 * Builds an IResolver bound to the given DNS server endpoint.
 */
using System.Net;

namespace MivoRia.Agent.Monitor.Hosting.DnsResolver.Interfaces
{
    public interface IResolverFactory
    {
        IResolver Create(IPEndPoint dnsServer);
    }
}
