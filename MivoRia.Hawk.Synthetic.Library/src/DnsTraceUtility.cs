using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using DnsClient;
using DnsClient.Protocol;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Server.Monitor;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// DNS traces through DnsClient. A trace asks one name server (the given one, or the machine's
    /// resolvers from its resolver configuration or the DnsTraceNameServers setting) and records
    /// the answer as one level with one group: the response records, the items made from them and
    /// the stats of the server asked. Ping and trace route of the answer follow on request.
    /// Successful levels are kept in three caches (last trace, per top-level domain, per host)
    /// for the job pool's status page.
    /// </summary>
    public static class DnsTraceUtility
    {
        private const string ParameterTimeoutMSec = "DnsTraceTimeoutMSec";
        private const string ParameterTimeoutMSecDescription = "Specifies the #-of-msec before a DNS query times out.";
        private const string ParameterRetries = "DnsTraceRetries";
        private const string ParameterRetriesDescription = "Specifies the #-of-retries of a DNS query that got no response.";
        private const string ParameterCacheMinutes = "DnsTraceCacheMinutes";
        private const string ParameterCacheMinutesDescription = "Specifies the #-of-minutes a DNS trace level stays in the DNS trace caches.";
        private const string ParameterNameServers = "DnsTraceNameServers";
        private const string ParameterNameServersDescription = "Comma separated name server addresses (address or address#port) used by DNS traces; empty uses the machine's resolvers.";
        /// <summary>
        /// The DefaultInt of each limit holds until the parameter's OnSetValue fires.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterTimeoutMSecLimits = new ConfigParameterIntegerLimits(3000, 500, 15000);
        private static readonly ConfigParameterIntegerLimits ParameterRetriesLimits = new ConfigParameterIntegerLimits(1, 0, 5);
        private static readonly ConfigParameterIntegerLimits ParameterCacheMinutesLimits = new ConfigParameterIntegerLimits(60, 1, 1440);

        private static int _timeoutMSec = ParameterTimeoutMSecLimits.DefaultInt;
        private static int _retries = ParameterRetriesLimits.DefaultInt;
        private static int _cacheMinutes = ParameterCacheMinutesLimits.DefaultInt;
        /// <summary>
        /// Empty: traces use the machine's resolvers.
        /// </summary>
        private static NameServer[] _nameServers = new NameServer[0];

        private static readonly object CacheLock = new object();
        private static DnsTraceDataLevel _firstLevelCache;
        /// <summary>
        /// Host names are compared ignoring case, as DNS does; all caches are read and written
        /// under CacheLock only.
        /// </summary>
        private static readonly Dictionary<string, DnsTraceDataLevel> SecondLevelCache = new Dictionary<string, DnsTraceDataLevel>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, DnsTraceDataLevel> ThirdLevelCache = new Dictionary<string, DnsTraceDataLevel>(StringComparer.OrdinalIgnoreCase);

        /// <summary>When set and it flags a failed trace as a network outage, the trace is not cached.</summary>
        public static ITestResultsFilter DnsTraceResultsFilter { get; set; }

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter param = new ConfigParameter(ParameterTimeoutMSec, ParameterTimeoutMSecDescription, ParameterTimeoutMSecLimits);
            // Each trace reads these fields when it starts, so a new value applies to traces begun
            // afterwards.
            param.OnSetValue += (sender, e) => _timeoutMSec = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            param = new ConfigParameter(ParameterRetries, ParameterRetriesDescription, ParameterRetriesLimits);
            param.OnSetValue += (sender, e) => _retries = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            param = new ConfigParameter(ParameterCacheMinutes, ParameterCacheMinutesDescription, ParameterCacheMinutesLimits);
            param.OnSetValue += (sender, e) => _cacheMinutes = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            param = new ConfigParameter(ParameterNameServers, ParameterNameServersDescription, string.Empty);
            // The array is replaced, never changed, so a trace already holding the old one is
            // unaffected.
            param.OnSetValue += (sender, e) => _nameServers = ParseNameServers(((ConfigParameter)sender).ValueString);
            parameters.Add(param);
        }

        private static NameServer[] ParseNameServers(string value)
        {
            var list = new List<NameServer>();
            // Separated by comma, semicolon or space. A part that is no address is skipped;
            // "address#5353" uses port 5353, and a port that is not a number falls back to the
            // default DNS port.
            foreach (string part in (value ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] addressPort = part.Split('#');
                if (IPAddress.TryParse(addressPort[0], out IPAddress address))
                {
                    int port = addressPort.Length > 1 && int.TryParse(addressPort[1], out int p) ? p : NameServer.DefaultPort;
                    list.Add(new NameServer(address, port));
                }
            }
            return list.ToArray();
        }

        public static DnsTraceData DnsTrace(string host, bool doPing, short maxPingCount, short pingBufferSize, Logger log,
            AvailableMonitorType monitorType = AvailableMonitorType.DnsTrace, bool doForwardLookup = true, bool doHostNameBind = false,
            bool doViaTcp = false, bool doNameServerId = false, bool tryNextNameServerUponFailure = false, string pingOverride = null)
        {
            // An address given as host is looked up in reverse unless a forward lookup is asked for.
            var queryType = !doForwardLookup && IPAddress.TryParse(host, out _) ? AvailableDnsQueryType.PTR : AvailableDnsQueryType.A;
            return DnsTrace(host, null, doPing, AvailableMonitorType.Ping, maxPingCount, pingBufferSize, log, monitorType, doHostNameBind,
                queryType, doViaTcp, doNameServerId, true, tryNextNameServerUponFailure, pingOverride, null, 0);
        }

        public static DnsTraceData DnsTrace(string host, bool doPing, AvailableMonitorType pingMonitorType, short maxPingCount, short pingBufferSize,
            Logger log, AvailableMonitorType monitorType, bool doHostNameBind, AvailableDnsQueryType queryType, bool doViaTcp, bool doNameServerId,
            bool doRecursion, bool tryNextNameServerUponFailure, string pingOverride, IPAddress scopeAddress, byte scopeBitLength,
            bool doBiasTowardsBest, bool doCacheTopLevelDomain)
        {
            // Bias towards the best server and the top-level-domain cache steer a walk from the root
            // servers; traces here ask the configured resolvers, so both have nothing to steer.
            return DnsTrace(host, null, doPing, pingMonitorType, maxPingCount, pingBufferSize, log, monitorType, doHostNameBind, queryType,
                doViaTcp, doNameServerId, doRecursion, tryNextNameServerUponFailure, pingOverride, scopeAddress, scopeBitLength);
        }

        /// <summary>
        /// Sends one query for host to nameServer (null: the configured resolvers). The scope
        /// address and bits are recorded on the trace as the client subnet of the test.
        /// </summary>
        public static DnsTraceData DnsTrace(string host, IPAddress nameServer, bool doPing, AvailableMonitorType pingMonitorType, short maxPingCount,
            short pingBufferSize, Logger log, AvailableMonitorType monitorType, bool doHostNameBind, AvailableDnsQueryType queryType, bool doViaTcp,
            bool doNameServerId, bool doRecursion, bool tryNextNameServerUponFailure, string pingOverride, IPAddress scopeAddress, byte scopeBitLength)
        {
            // Trimmed and the trailing dot removed, so "example.com." and "example.com" share the
            // cache entries.
            host = DnsTraceData.FilterTrailingDot(host?.Trim());
            var dnsTraceData = new DnsTraceData
            {
                Host = host,
                TimestampUtc = DateTime.UtcNow,
                IsTcp = doViaTcp,
                ClientSubnetAddress = scopeAddress,
                ClientSubnetMask = scopeBitLength,
            };
            // Not queried, not cached and not pinged.
            if (string.IsNullOrEmpty(host) || host.Any(char.IsWhiteSpace))
            {
                dnsTraceData.ErrorCode = AvailableDnsTraceErrorCode.InvalidHost;
                return dnsTraceData;
            }

            // An explicit server always gets the default port; with no configured servers the
            // default options use the machine's resolvers.
            var servers = nameServer != null ? new[] { new NameServer(nameServer, NameServer.DefaultPort) } : _nameServers;
            var options = servers.Length > 0 ? new LookupClientOptions(servers) : new LookupClientOptions();
            // No client cache, so every trace reaches the server and its lookup time is real.
            options.UseCache = false;
            options.UseTcpOnly = doViaTcp;
            options.Recursion = doRecursion;
            options.Timeout = TimeSpan.FromMilliseconds(_timeoutMSec);
            options.Retries = _retries;
            // When set, an error code or an empty answer moves on to the next server; otherwise
            // the first response stands.
            options.ContinueOnDnsError = tryNextNameServerUponFailure;
            options.ContinueOnEmptyResponse = tryNextNameServerUponFailure;
            // Error codes come back in the response and are mapped by GetErrorCode; failures to
            // get any response still throw DnsResponseException.
            options.ThrowDnsErrors = false;
            var client = new LookupClient(options);

            var level = new DnsTraceDataLevel { QueryType = queryType };
            var group = new DnsTraceDataLevelGroup();
            var stats = new DnsTraceDataLevelGroupStats();
            group.ResponseData.Query.Name = host;
            group.ResponseData.Query.DnsType = queryType;
            group.ResponseData.Query.DnsClass = AvailableDnsTraceClass.IN;
            // The level, group and stats are always added, so a failed trace still carries its
            // time and server.
            group.Add(stats);
            level.Add(group);
            dnsTraceData.Add(level);

            // A PTR query for an address asks for its reverse name under in-addr.arpa or ip6.arpa.
            string queryName = queryType == AvailableDnsQueryType.PTR && IPAddress.TryParse(host, out IPAddress hostAddress)
                ? hostAddress.GetArpaName() : host;
            var watch = Stopwatch.StartNew();
            try
            {
                // The cast relies on AvailableDnsQueryType holding the DNS type numbers, as
                // QueryType does.
                IDnsQueryResponse response = client.Query(queryName, (QueryType)queryType);
                // Taken before the CHAOS queries below; SpanMSec further down includes them.
                stats.LookupTimeMSec = (int)watch.ElapsedMilliseconds;
                SetServer(stats, response.NameServer);
                stats.CountBytes = response.MessageSize;
                stats.ReturnCode = (AvailableDnsTraceRCode)(int)response.Header.ResponseCode;
                group.ResponseData.ListAnswers = AddRecords(group.ResponseData.ListAnswers, response.Answers);
                group.ResponseData.ListAuthorities = AddRecords(group.ResponseData.ListAuthorities, response.Authorities);
                group.ResponseData.ListAdditionals = AddRecords(group.ResponseData.ListAdditionals, response.Additionals);
                group.CreateItemsFromResponseData(MonitorNetworkData.IsIPv6Enabled);
                stats.HasItems = group.CountItems > 0;
                dnsTraceData.ErrorCode = GetErrorCode(response);
                if (doHostNameBind)
                {
                    // CHAOS class TXT queries, sent through the same client; null when they throw.
                    stats.ServerHostNameBind = QueryChaosText(client, "hostname.bind");
                }
                if (doNameServerId)
                {
                    stats.NameServerId = QueryChaosText(client, "id.server");
                }
            }
            catch (DnsResponseException ex)
            {
                stats.LookupTimeMSec = (int)watch.ElapsedMilliseconds;
                // The exception names no server, so the first explicit or configured server is
                // recorded, else the first one the client found.
                SetServer(stats, servers.FirstOrDefault() ?? client.NameServers.FirstOrDefault());
                bool isTimeout = ex.Code == DnsResponseCode.ConnectionTimeout;
                stats.SocketErrorCode = isTimeout ? SocketError.TimedOut : SocketError.SocketError;
                stats.ErrorMessage = ex.Message;
                // An inner exception that is no SocketException gives NameServerUnreachable.
                dnsTraceData.ErrorCode = isTimeout ? AvailableDnsTraceErrorCode.Timeout : GetErrorCode(ex.InnerException as SocketException);
            }
            catch (SocketException ex)
            {
                stats.LookupTimeMSec = (int)watch.ElapsedMilliseconds;
                stats.SocketErrorCode = ex.SocketErrorCode;
                stats.ErrorMessage = ex.Message;
                dnsTraceData.ErrorCode = GetErrorCode(ex);
            }
            dnsTraceData.SpanMSec = (int)watch.ElapsedMilliseconds;
            log?.Debug("DnsTraceUtility.DnsTrace - {0} {1} via {2}: {3} in {4} msec", host, queryType, stats.ServerAddress, dnsTraceData.ErrorCode, dnsTraceData.SpanMSec);

            // Failed traces are never cached; the filter only decides whether an outage is logged.
            if (dnsTraceData.HasError)
            {
                if (DnsTraceResultsFilter != null && DnsTraceResultsFilter.FilterResults(dnsTraceData))
                {
                    log?.Warn("DnsTraceUtility.DnsTrace - {0}: the name servers did not answer, network outage suspected", host);
                }
            }
            else
            {
                AddToCaches(host, level);
            }

            if (doPing)
            {
                // Ping only, no trace route.
                DnsTraceDiagnostics(monitorType, dnsTraceData, maxPingCount, pingBufferSize, false, pingOverride, true, pingMonitorType, log, false);
            }
            return dnsTraceData;
        }

        public static void DnsTraceDiagnostics(AvailableMonitorType monitorType, DnsTraceData dnsTraceData, short pingAttempts, short pingBufferSize,
            bool doTraceRoute, string pingOverride, bool doPingAlways, Logger log, bool isInTestMode)
        {
            DnsTraceDiagnostics(monitorType, dnsTraceData, pingAttempts, pingBufferSize, doTraceRoute, pingOverride, doPingAlways,
                AvailableMonitorType.Ping, log, isInTestMode);
        }

        /// <summary>
        /// Pings and/or traces the route to the ping override, else to the first address answered
        /// by the final trace of the CNAME chain, else to the name server asked last. The results
        /// go on the final trace. In test mode they are also logged.
        /// </summary>
        public static void DnsTraceDiagnostics(AvailableMonitorType monitorType, DnsTraceData dnsTraceData, short pingAttempts, short pingBufferSize,
            bool doTraceRoute, string pingOverride, bool doPingAlways, AvailableMonitorType pingMonitorType, Logger log, bool isInTestMode)
        {
            if (dnsTraceData == null || (!doTraceRoute && !doPingAlways))
            {
                return;
            }
            DnsTraceData finalTrace = dnsTraceData.GetFinalDnsTrace();
            IPAddress target = GetDiagnosticsTarget(finalTrace, pingOverride);
            if (target == null)
            {
                log?.Info("DnsTraceUtility.DnsTraceDiagnostics - {0}: no address to ping or trace", dnsTraceData.Host);
                return;
            }
            // Zero or negative attempts become PingUtility.AttemptsLight.
            if (pingAttempts <= 0)
            {
                pingAttempts = PingUtility.AttemptsLight;
            }
            if (doPingAlways)
            {
                // Only these two monitor types ping over TCP; all others send ICMP with the buffer
                // size.
                bool isTcp = pingMonitorType == AvailableMonitorType.SyntheticNodePingTcp || pingMonitorType == AvailableMonitorType.NetworkTcpPingAlways;
                finalTrace.Ping = isTcp
                    ? PingUtility.TcpPing(target, 0, PingUtility.DefaultPingTcpPort, log, pingAttempts, false, false, true)
                    : PingUtility.Ping(target, log, pingAttempts, out PingReply _, false, false, pingBufferSize);
            }
            if (doTraceRoute)
            {
                finalTrace.TraceRoute = TraceRouteUtility.Trace(target, log, pingAttempts, pingBufferSize);
            }
            if (isInTestMode)
            {
                log?.Info("DnsTraceUtility.DnsTraceDiagnostics - {0} {1}: ping {2}, trace route {3}", monitorType, target, finalTrace.Ping, finalTrace.TraceRoute);
            }
        }

        public static void GetFirstLevelCacheData(out DnsTraceDataLevel dataLevel, out DateTime creationUtc)
        {
            lock (CacheLock)
            {
                // Expiry is checked on read: an expired level is dropped and the caller gets null
                // and DateTime.MinValue.
                if (_firstLevelCache != null && IsExpired(_firstLevelCache))
                {
                    _firstLevelCache = null;
                }
                dataLevel = _firstLevelCache;
                creationUtc = _firstLevelCache?.CacheDateUtc ?? DateTime.MinValue;
            }
        }

        /// <summary>Count of top-level domains cached, and the level cached for topLevelDomain (null: none).</summary>
        public static void GetSecondLevelCacheData(out int count, string topLevelDomain, out DnsTraceDataLevel dataLevel)
        {
            GetCacheData(SecondLevelCache, topLevelDomain, out count, out dataLevel);
        }

        /// <summary>Count of host names cached, and the level cached for host (null: none).</summary>
        public static void GetThirdLevelCacheData(out int count, string host, out DnsTraceDataLevel dataLevel)
        {
            GetCacheData(ThirdLevelCache, host, out count, out dataLevel);
        }

        private static void GetCacheData(Dictionary<string, DnsTraceDataLevel> cache, string key, out int count, out DnsTraceDataLevel dataLevel)
        {
            lock (CacheLock)
            {
                // Listed first, as a dictionary cannot be changed while enumerated; the count then
                // covers live entries only.
                foreach (string expired in cache.Where(pair => IsExpired(pair.Value)).Select(pair => pair.Key).ToList())
                {
                    cache.Remove(expired);
                }
                count = cache.Count;
                dataLevel = null;
                if (!string.IsNullOrEmpty(key))
                {
                    // Normalized as the stored host names are.
                    cache.TryGetValue(DnsTraceData.FilterTrailingDot(key), out dataLevel);
                }
            }
        }

        private static bool IsExpired(DnsTraceDataLevel level)
        {
            // Uses the current setting, so changing it also re-times the entries already cached: a
            // level cached at t with 60 minutes expires after t + 60 min.
            return level.CacheDateUtc.AddMinutes(_cacheMinutes) < DateTime.UtcNow;
        }

        private static void AddToCaches(string host, DnsTraceDataLevel level)
        {
            // One instance, flagged IsCached and timed now, is shared by all three caches.
            var cached = new DnsTraceDataLevel(level) { IsCached = true, CacheDateUtc = DateTime.UtcNow };
            int lastDot = host.LastIndexOf('.');
            lock (CacheLock)
            {
                _firstLevelCache = cached;
                if (0 <= lastDot && lastDot < host.Length - 1)
                {
                    SecondLevelCache[host.Substring(lastDot + 1)] = cached;
                }
                // A later trace of the same host replaces the earlier one.
                ThirdLevelCache[host] = cached;
            }
        }

        private static IPAddress GetDiagnosticsTarget(DnsTraceData finalTrace, string pingOverride)
        {
            // An override always wins: a literal address is used as given, and a name is resolved
            // by the system resolver to its first usable address; a failed resolution means no
            // diagnostics.
            if (!string.IsNullOrEmpty(pingOverride))
            {
                if (IPAddress.TryParse(pingOverride, out IPAddress overrideAddress))
                {
                    return overrideAddress;
                }
                try
                {
                    return Dns.GetHostAddresses(pingOverride).FirstOrDefault(a => DnsTraceData.IsValidAddress(a, MonitorNetworkData.IsIPv6Enabled));
                }
                catch (SocketException)
                {
                    return null;
                }
            }
            DnsTraceDataLevel lastLevel = finalTrace.LastLevel;
            IPAddress answered = lastLevel?.ListGroups.SelectMany(group => group.ListItems)
                .Select(item => item.Address).FirstOrDefault(a => DnsTraceData.IsValidAddress(a, MonitorNetworkData.IsIPv6Enabled));
            return answered ?? lastLevel?.Address;
        }

        private static void SetServer(DnsTraceDataLevelGroupStats stats, NameServer server)
        {
            if (server != null)
            {
                stats.ServerAddress = server.Address;
                stats.ServerPort = (ushort)server.Port;
            }
        }

        /// <summary>Adds the records to list, made when null; an empty result stays null, as the data objects read it back.</summary>
        private static List<DnsTraceResponseRecordAnswer> AddRecords(List<DnsTraceResponseRecordAnswer> list, IEnumerable<DnsResourceRecord> records)
        {
            // The EDNS OPT pseudo-record is no answer data
            foreach (DnsResourceRecord record in records.Where(r => r.RecordType != ResourceRecordType.OPT))
            {
                (list ??= new List<DnsTraceResponseRecordAnswer>()).Add(new DnsTraceResponseRecordAnswer
                {
                    Name = DnsTraceData.FilterTrailingDot(record.DomainName.Value),
                    DnsType = (AvailableDnsTraceType)(int)record.RecordType,
                    DnsClass = (AvailableDnsTraceClass)(int)record.RecordClass,
                    TTL = (uint)Math.Max(0, record.InitialTimeToLive),
                    Info = GetInfo(record),
                });
            }
            // Null when the records held nothing but OPT.
            return list;
        }

        /// <summary>The record data: address, target name (trailing dot removed) or text.</summary>
        private static string GetInfo(DnsResourceRecord record)
        {
            switch (record)
            {
                case AddressRecord address: return address.Address.ToString();
                case CNameRecord cname: return DnsTraceData.FilterTrailingDot(cname.CanonicalName.Value);
                case NsRecord ns: return DnsTraceData.FilterTrailingDot(ns.NSDName.Value);
                case PtrRecord ptr: return DnsTraceData.FilterTrailingDot(ptr.PtrDomainName.Value);
                case MxRecord mx: return DnsTraceData.FilterTrailingDot(mx.Exchange.Value);
                case SoaRecord soa: return DnsTraceData.FilterTrailingDot(soa.MName.Value);
                // TXT strings are joined without a separator: "a" and "b" give "ab".
                case TxtRecord txt: return string.Concat(txt.Text);
                default: return record.ToString();
            }
        }

        private static string QueryChaosText(LookupClient client, string name)
        {
            try
            {
                // The first string of the first TXT record only.
                return client.Query(name, QueryType.TXT, QueryClass.CH).Answers.TxtRecords().SelectMany(txt => txt.Text).FirstOrDefault();
            }
            catch (DnsResponseException)
            {
                return null;
            }
        }

        private static AvailableDnsTraceErrorCode GetErrorCode(IDnsQueryResponse response)
        {
            var code = (int)response.Header.ResponseCode;
            if (code != 0)
            {
                // Codes 1 to 10 are shifted by 100, so response code 3 gives member 103; higher
                // codes give OtherDnsFailure.
                return code <= 10 ? (AvailableDnsTraceErrorCode)(100 + code) : AvailableDnsTraceErrorCode.OtherDnsFailure;
            }
            // A no-error response with no answers and no authorities is a failure; additional
            // records alone do not count.
            if (response.Answers.Count == 0 && response.Authorities.Count == 0)
            {
                return AvailableDnsTraceErrorCode.NoAnswersOrAuthorities;
            }
            return AvailableDnsTraceErrorCode.None;
        }

        private static AvailableDnsTraceErrorCode GetErrorCode(SocketException ex)
        {
            if (ex == null)
            {
                return AvailableDnsTraceErrorCode.NameServerUnreachable;
            }
            // Built from the member name: TimedOut looks up "SocketErrorTimedOut", and a name with
            // no match gives SocketErrorUnknown.
            return Enum.TryParse("SocketError" + ex.SocketErrorCode, out AvailableDnsTraceErrorCode code) ? code : AvailableDnsTraceErrorCode.SocketErrorUnknown;
        }
    }
}
