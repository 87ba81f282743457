/*
 * Turns a monitor test's results into a DnsTraceData tree. A name-server failure is checked first
 * and short-circuits to a result holding only the error, protocol and timestamp. Otherwise step
 * results are grouped by recursion level, and level 0 is mapped into the destination through the
 * mapper. Each higher level becomes a separate trace, chained to the one before it as a CNAME
 * follow-up. Host, duration, EDNS client subnet, DNSSEC capture and error code are then taken from
 * the test-level data and the deepest level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.DnsMapper;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.TypeConverters
{
    /// <summary>
    /// A <see cref="ITypeConverter{TSource,TDestination}"/> that uses the given source <see cref="IMonitorTestResults"/> to construct a destination <see cref="DnsTraceData"/>.
    /// </summary>
    /// <inheritdoc />
    internal class MonitorTestResultsToDnsDataConverter : ITypeConverter<IMonitorTestResults, DnsTraceData>
    {
        #region ITypeConverter
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public DnsTraceData Convert(IMonitorTestResults monitorTestResults, DnsTraceData destination, ResolutionContext context)
        {
            // At least one step is required, because the first step seeds level 0 and the last
            // step is read for name-server metrics.
            if (monitorTestResults == null || monitorTestResults.StepResults == null || !monitorTestResults.StepResults.Any())
            {
                return null;
            }

            destination ??= new DnsTraceData();

            // On false, the name-server error has already been copied into ErrorCode, so only the
            // protocol and start time are added from the first step.
            if (!TryPopulateDnsNameServerMetrics(monitorTestResults, destination))
            {
                IReadOnlyDictionary<string, object> stepResultData = monitorTestResults.StepResults.First().OtherData;

                TimeFrameResolver timeFrameResolver = new ();
                if (stepResultData.TryGetValue("cp-dns.results.protocol", out string destinationProtocol))
                    destination.IsTcp = destinationProtocol.Equals("TCP", StringComparison.InvariantCultureIgnoreCase);
                if (stepResultData.TryGetValue("common.results.metrics.timeframe.step", out TimeFrame timeFrame)
                    && timeFrame != TimeFrame.Invalid)
                    destination.TimestampUtc = timeFrameResolver.ToDateTime(timeFrame.Begin);

                return destination;
            }

            // The first step always belongs to level 0, whatever recursion number it carries.
            Dictionary<int, List<IStepResults>> recursionLevels = new()
            {
                [0] = new List<IStepResults> { monitorTestResults.StepResults.First() },
            };

            // Later steps whose recursion number is missing or not an integer are dropped; a later
            // step that states level 0 joins the first one.
            foreach (IStepResults stepResults in monitorTestResults.StepResults.Skip(1))
            {
                if (stepResults.OtherData.TryGetValue("cp-dns.results.recursion-level.number", out object recursionIdObj) &&
                    int.TryParse($"{recursionIdObj}", NumberStyles.Integer, CultureInfo.InvariantCulture, out int recursionId))
                {
                    if (!recursionLevels.ContainsKey(recursionId))
                    {
                        recursionLevels[recursionId] = new List<IStepResults>();
                    }

                    recursionLevels[recursionId].Add(stepResults);
                }
            }

            context.Mapper.Map<List<IStepResults>, DnsTraceData>(recursionLevels[0], destination);

            List<DnsTraceData> cnameChain = new ();

            // Levels must run 1, 2, 3 without gaps. With keys 0 and 2 the count is 2, so index 1
            // is looked up, found missing, and an exception is thrown.
            for (int index = 1; index < recursionLevels.Count; index++)
            {
                if (recursionLevels.ContainsKey(index))
                {
                    DnsTraceData cnameData = new ();
        
                    context.Mapper.Map<List<IStepResults>, DnsTraceData>(recursionLevels[index], cnameData);

                    cnameChain.Add(cnameData);
                }
                else
                {
                    throw new InvalidDataException($"ERROR in {nameof(MonitorTestResultsToDnsDataConverter)}: Levels with recursion ID '{index}' is missing.");
                }
            }

            // Each CNAME trace is attached to the last level of the trace before it; a trace with
            // no levels leaves the chain unlinked at that point.
            for (int cnameDataIndex = 0; cnameDataIndex < cnameChain.Count - 1; cnameDataIndex++)
            {
                DnsTraceData currentLevelData = cnameChain[cnameDataIndex];
                DnsTraceData nextLevelData = cnameChain[cnameDataIndex + 1];
                if (currentLevelData.CountLevels > 0)
                {
                    DnsTraceDataLevel lastLevel = currentLevelData.LastLevel;
                    lastLevel.CNameDnsTrace = nextLevelData;
                }
            }

            if (cnameChain.Count > 0)
            {
                // The head of the chain hangs from the last level of the level-0 trace.
                destination.LastLevel.CNameDnsTrace = cnameChain.First();
            }

            if (monitorTestResults.OtherData.TryGetValue("cp-dns.results.url", out Uri rawHost))
            {
                // The host is taken from the URI's DnsSafeHost and passed through HostNameUtility
                // before it is stored.
                string host = rawHost.DnsSafeHost;
                host = HostNameUtility.ReverseTokenizeWildcardOrSpecialCharactersInHost(host);
                destination.Host = host;
            }

            if (monitorTestResults.OtherData.TryGetValue("cp-dns.results.duration.ms", out Milliseconds duration))
            {
                destination.SpanMSec = (int)duration;
            }            

            if (monitorTestResults.OtherData.TryGetValue("cp-dns.results.edns-client-subnet", out string clientSubnetStr))
            {
                (IPAddress clientSubnetAddress, byte clientSubnetMask) = ParseEdnsSubnet(clientSubnetStr);

                destination.ClientSubnetAddress = clientSubnetAddress;
                destination.ClientSubnetMask = clientSubnetMask;
            }

            // The gap check above guarantees keys 0 to Count - 1, so Count - 1 is the deepest
            // recursion level, and its last step is searched for DNSSEC metrics.
            int lastRecursionId = recursionLevels.Count - 1;
            IStepResults lastStepResultsForCurrentRecursion = recursionLevels[lastRecursionId].LastOrDefault();
            IMetricItem dnsSecMatchingMetricItem = GetDnsSecMatchingMetricItem(lastStepResultsForCurrentRecursion);
            if (dnsSecMatchingMetricItem != null)
            {
                // DNSSEC time is removed from the total span, so a DNSSEC duration above the total
                // is rejected as inconsistent. For example, a 120 ms total with 30 ms of DNSSEC
                // leaves 90 ms.
                if (lastStepResultsForCurrentRecursion.OtherData.TryGetValue("cp-dns.results.dnssec-duration.ms", out Milliseconds dnssecDurationObj))
                {
                    if ((int)dnssecDurationObj > destination.SpanMSec)
                    {
                        throw new InvalidDataException($"ERROR in {nameof(MonitorTestResultsToDnsDataConverter)}: DNSSEC time greater than total test time.");
                    }

                    destination.SpanMSec -= (int)dnssecDurationObj;
                }

                string destinationDnssecData = null;
                // The level passed to the DNSSEC converter is the number of recursion levels, for
                // example 3 for levels 0, 1 and 2.
                destinationDnssecData = context.Mapper.Map(Tuple.Create(dnsSecMatchingMetricItem, recursionLevels.Count), destinationDnssecData);
                if (!string.IsNullOrEmpty(destinationDnssecData))
                {
                    destination.DnssecData = destinationDnssecData;
                    destination.IsDnssecDataAvailable = true;
                }
            }

            // Any error code marks the trace as failed. UnknownError is filled in only when
            // nothing was set yet, and a code found in the DNS error table overrides whatever is
            // there.
            if (monitorTestResults.OtherData.TryGetValue("common.results.error-code", out string errorCode))
            {
                if (destination.ErrorCode == AvailableDnsTraceErrorCode.None)
                    destination.ErrorCode = AvailableDnsTraceErrorCode.UnknownError;
                if (DnsMapperConstants.DnsErrorsTable.TryGetValue(errorCode, out AvailableDnsTraceErrorCode dnsError))
                    destination.ErrorCode = dnsError;
            }

            return destination;
        }
        #endregion

        /// <summary>
        /// Returns the first metric of the step that carries a DNSSEC trace; it returns null for a
        /// null step or when no metric carries one.
        /// </summary>
        private static IMetricItem GetDnsSecMatchingMetricItem(IStepResults stepResults)
        {
            if (stepResults == null)
                return null;

            return stepResults.Metrics
                .Where(metric => metric.MetricData.ContainsKey("cp-dns.results.dnssec-trace"))
                .FirstOrDefault();
        }

        /// <summary>
        /// Splits "address/prefix" into an address and a prefix length. The prefix becomes the full
        /// address length (32 for IPv4, 128 for IPv6) when there is no slash or when the prefix is
        /// missing, not a byte, zero, or longer than the address. So an IPv4 address with "/24"
        /// keeps 24, and with "/40" gets 32. If the address part does not parse, the address is
        /// null and the mask stays 0.
        /// </summary>
        private (IPAddress clientSubnetAddress, byte clientSubnetMask) ParseEdnsSubnet(string ednsSubnet)
        {
            IPAddress clientSubnetAddress;
            byte clientSubnetMask = 0;

            int slashPosition = ednsSubnet.IndexOf('/');
            // A slash at position 0 is not treated as a separator, so the whole string is parsed
            // as an address and fails.
            if (slashPosition > 0) IPAddress.TryParse(ednsSubnet.Substring(0, slashPosition).Trim(), out clientSubnetAddress);
            else IPAddress.TryParse(ednsSubnet, out clientSubnetAddress);

            if (clientSubnetAddress != null)
            {
                int byteLen = clientSubnetAddress.GetAddressBytes().Length;
                if (-1 == slashPosition || slashPosition >= ednsSubnet.Length - 1
                    || !byte.TryParse(ednsSubnet.Substring(slashPosition + 1), out clientSubnetMask) || clientSubnetMask == 0
                    || clientSubnetMask > (8 * byteLen))
                {
                    clientSubnetMask = (byte)(8 * byteLen);
                }
            }

            return (clientSubnetAddress, clientSubnetMask);
        }

        /// <summary>
        /// Records the name-server resolve time from the last step, then checks the test-level
        /// error code. Two specific codes set the name-server error to InnerResolveFailure or
        /// ParseFailure. The method returns false only when an error code exists and the
        /// name-server error is not None afterwards, and in that case it also copies the error into
        /// ErrorCode.
        /// </summary>
        private bool TryPopulateDnsNameServerMetrics(IMonitorTestResults monitorTestResults, DnsTraceData destination)
        {
            IReadOnlyDictionary<string, object> stepResultData = monitorTestResults.StepResults.Last().OtherData;
            if (stepResultData.TryGetValue("cp-dns.results.server.duration.ms", out Milliseconds stepResultDuration))
                destination.DirectInnerResolveTimeMSec = (ushort)(int)stepResultDuration;

            if (monitorTestResults.OtherData.TryGetValue("common.results.error-code", out string stepResultErrorCode))
            {
                if (stepResultErrorCode.Equals("cp-dns.results.error.nameserver-resolution-failure"))
                {
                    destination.DirectInnerResolveErrorCode = AvailableDnsTraceErrorCode.InnerResolveFailure;
                }
                else if (stepResultErrorCode.Equals("cp-dns.results.error.nameserver-unreachable"))
                {
                    destination.DirectInnerResolveErrorCode = AvailableDnsTraceErrorCode.ParseFailure;
                }

                if (destination.DirectInnerResolveErrorCode != AvailableDnsTraceErrorCode.None)
                {
                    destination.ErrorCode = destination.DirectInnerResolveErrorCode;
                    return false;
                }
            }

            return true;
        }
    }
}
