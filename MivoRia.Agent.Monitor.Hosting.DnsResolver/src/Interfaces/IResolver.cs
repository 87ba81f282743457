/*
 * Asynchronous DNS resolver contract that mirrors the Heijden.DNS Resolver's settings and
 * operations, so callers can query records, resolve host entries and switch servers through an
 * injectable abstraction. QueryAsync defaults to the Internet class when no class is given.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Heijden.DNS;
using TransportType = Heijden.DNS.TransportType;

namespace MivoRia.Agent.Monitor.Hosting.DnsResolver.Interfaces
{
    public interface IResolver
    {
        #region Resolver(..) and Resolver properties
        bool UseCache { get; set; }
        List<System.Net.IPEndPoint> DnsServers { get; set; }
        int Retries { get; set; }
        TransportType TransportType { get; set; }
        bool Recursion { get; set; }
        System.TimeSpan Timeout { get; set; }
        /// <summary>
        /// Read-only here; the server is changed through SetDnsServerAsync or the DnsServers list.
        /// </summary>
        System.Net.IPAddress DnsServer { get; }
        string Version { get; }
        #endregion

        #region Class Resolver methods
        void ClearCache();
        Task<IPHostEntry> GetHostEntryAsync(IPAddress ip);
        Task<IPHostEntry> GetHostEntryAsync(string hostNameOrAddress);
        Task<Response> QueryAsync(string name, QType qtype, QClass qclass = QClass.IN);
        Task<bool> SetDnsServerAsync(IPEndPoint dnsServer);
        #endregion
    }
}
