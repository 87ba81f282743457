/*
 * Adapts the Heijden.DNS Resolver to IResolver by forwarding every property and method to one
 * Resolver created for the endpoint given at construction. The Async-named methods return the
 * library's tasks unchanged, so awaiting, results and exceptions follow the library's behaviour.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using MivoRia.Agent.Monitor.Hosting.DnsResolver.Interfaces;
using Heijden.DNS;
using Heijden.Dns.Portable;
using TransportType = Heijden.DNS.TransportType;

namespace MivoRia.Agent.Monitor.Hosting.DnsResolver.Internal
{
    internal class ResolverWrapper : IResolver
    {
        /// <summary>
        /// Holds all resolver state, including its cache and server list, for this wrapper's
        /// lifetime.
        /// </summary>
        private readonly Resolver _resolver;

        /// <summary>
        /// When created through ResolverFactory.Create, Autofac fills dnsServer from the
        /// TypedParameter passed there.
        /// </summary>
        public ResolverWrapper(System.Net.IPEndPoint dnsServer)
        {
            _resolver = new Resolver(dnsServer);
        }

        public bool UseCache { get => _resolver.UseCache; set => _resolver.UseCache = value; }
        public List<System.Net.IPEndPoint> DnsServers { get => _resolver.DnsServers; set => _resolver.DnsServers = value; }
        public int Retries { get => _resolver.Retries; set => _resolver.Retries = value; }
        public TransportType TransportType { get => _resolver.TransportType; set => _resolver.TransportType = value; }
        public bool Recursion { get => _resolver.Recursion; set => _resolver.Recursion = value; }
        public System.TimeSpan Timeout { get => _resolver.Timeout; set => _resolver.Timeout = value; }
        public System.Net.IPAddress DnsServer { get => _resolver.DnsServer; }
        public string Version { get => _resolver.Version; }

        public void ClearCache()
        {
            _resolver.ClearCache();
        }

        public Task<IPHostEntry> GetHostEntryAsync(IPAddress ip)
        {
            return _resolver.GetHostEntry(ip);
        }

        public Task<IPHostEntry> GetHostEntryAsync(string hostNameOrAddress)
        {
            return _resolver.GetHostEntry(hostNameOrAddress);
        }

        public Task<Response> QueryAsync(string name, QType qtype, QClass qclass = QClass.IN)
        {
            return _resolver.Query(name, qtype, qclass);
        }

        public Task<bool> SetDnsServerAsync(System.Net.IPEndPoint dnsServer)
        {
            return _resolver.SetDnsServer(dnsServer.ToString());
        }
    }
}
