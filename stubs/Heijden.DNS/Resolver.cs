// Replaces Heijden.Dns.Portable.Resolver (package not served): queries a chosen DNS server through
// DnsClient's LookupClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DnsClient;
using Heijden.DNS;

namespace Heijden.Dns.Portable
{
    public class Resolver
    {
        public const int DefaultPort = 53;

        public Resolver(IPEndPoint dnsServer)
        {
            DnsServers = new List<IPEndPoint> { dnsServer ?? throw new ArgumentNullException(nameof(dnsServer)) };
        }

        public bool UseCache { get; set; } = true;
        public List<IPEndPoint> DnsServers { get; set; }
        public int Retries { get; set; } = 3;
        public TransportType TransportType { get; set; } = TransportType.Udp;
        public bool Recursion { get; set; } = true;
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(1);
        public IPAddress DnsServer => DnsServers.FirstOrDefault()?.Address;
        public string Version => typeof(DnsClient.LookupClient).Assembly.GetName().Version?.ToString();

        private DnsClient.LookupClient _client;

        public void ClearCache() => _client = null;

        public async Task<Response> Query(string name, QType qtype, QClass qclass = QClass.IN)
        {
            var response = new Response { Server = DnsServers.FirstOrDefault() };
            try
            {
                var result = await Client().QueryAsync(name, (QueryType)qtype, (QueryClass)qclass).ConfigureAwait(false);
                response.ResponseCode = result.Header.ResponseCode.ToString();
                // Only A and AAAA answers are copied into the Response here. The Heijden.Dns
                // resolver also fills the other record types it parses.
                response.RecordsA = result.Answers.ARecords().Select(r => new RecordA(r.Address)).ToArray();
                response.RecordsAAAA = result.Answers.AaaaRecords().Select(r => new RecordAAAA(r.Address)).ToArray();
            }
            catch (DnsResponseException e)
            {
                response.Error = e.Message;
            }
            return response;
        }

        public async Task<IPHostEntry> GetHostEntry(string hostNameOrAddress)
        {
            if (IPAddress.TryParse(hostNameOrAddress, out var ip))
                return await GetHostEntry(ip).ConfigureAwait(false);
            var a = await Query(hostNameOrAddress, QType.A).ConfigureAwait(false);
            var aaaa = await Query(hostNameOrAddress, QType.AAAA).ConfigureAwait(false);
            return new IPHostEntry
            {
                HostName = hostNameOrAddress,
                Aliases = new string[0],
                AddressList = a.RecordsA.Select(r => r.Address).Concat(aaaa.RecordsAAAA.Select(r => r.Address)).ToArray()
            };
        }

        public async Task<IPHostEntry> GetHostEntry(IPAddress ip)
        {
            var entry = new IPHostEntry { HostName = ip.ToString(), Aliases = new string[0], AddressList = new[] { ip } };
            try
            {
                var result = await Client().QueryReverseAsync(ip).ConfigureAwait(false);
                var name = result.Answers.PtrRecords().FirstOrDefault()?.PtrDomainName.Value;
                if (name != null)
                    entry.HostName = name.TrimEnd('.');
            }
            catch (DnsResponseException)
            {
            }
            return entry;
        }

        /// <summary>
        /// Accepts "address", "address:port" or a host name resolved by the system; false when none
        /// of these gives an address.
        /// </summary>
        public async Task<bool> SetDnsServer(string dnsServer)
        {
            if (IPEndPoint.TryParse(dnsServer, out var endPoint))
            {
                if (endPoint.Port == 0) endPoint.Port = DefaultPort;
            }
            else
            {
                try
                {
                    var addresses = await System.Net.Dns.GetHostAddressesAsync(dnsServer).ConfigureAwait(false);
                    if (addresses.Length == 0) return false;
                    endPoint = new IPEndPoint(addresses[0], DefaultPort);
                }
                catch (System.Net.Sockets.SocketException)
                {
                    return false;
                }
            }
            DnsServers = new List<IPEndPoint> { endPoint };
            _client = null;
            return true;
        }

        private DnsClient.LookupClient Client()
        {
            return _client ??= new DnsClient.LookupClient(new LookupClientOptions(DnsServers.ToArray())
            {
                UseCache = UseCache,
                Retries = Retries,
                Recursion = Recursion,
                Timeout = Timeout,
                UseTcpOnly = TransportType == TransportType.Tcp,
                ThrowDnsErrors = false,
                ContinueOnDnsError = false
            });
        }
    }
}
