/*
 * Converts one monitor test run into a DnsTraceData tree. It first checks the top-level error code
 * for a direct name-server failure; in that case only the protocol and the first step's start time
 * are filled. Otherwise the step results are grouped by recursion level, with the first step as
 * level 0. Each group is mapped through context.Mapper, and the CNAME traces are chained through
 * each trace's last level. Host, duration and client subnet are then read from the run, DNSSEC
 * data is taken from the last step, and top-level error codes are translated.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.DnsMapper.TypeConverters
{
    internal class MonitorTestResultsToDnsDataConverter : ITypeConverter<IMonitorTestResults, DnsTraceData>
    {
        #region ITypeConverter implementation

        public DnsTraceData Convert(IMonitorTestResults monitorTestResults, DnsTraceData destination, ResolutionContext context)
        {
            // A null run or one with no steps gives null, so the later First and Last calls always
            // have a step to read.
            if (monitorTestResults == null || monitorTestResults.StepResults == null || !monitorTestResults.StepResults.Any())
            {
                return null;
            }

            if (destination == null)
            {
                destination = new DnsTraceData();
            }

            // ---------------------------------------------------------------------------------------------
            // Populate main DNS data using the first StepResult
            //
            if (!TryPopulateDnsNameServerMetrics(monitorTestResults, destination))
            {
                // Reaching here means a name-server failure was recorded and ErrorCode is already
                // set; only the protocol and the timestamp are filled and no levels are built.
                var firstStepResultsOtherData = monitorTestResults.StepResults.First().OtherData;

                TimeFrameResolver timeFrameResolver = new TimeFrameResolver();

                if (firstStepResultsOtherData.TryGetValue<string>("cp-dns.results.protocol", out string dnsProtocol))
                {
                    destination.IsTcp = dnsProtocol.Equals("TCP", StringComparison.InvariantCultureIgnoreCase);
                }

                // An Invalid time frame is skipped, leaving TimestampUtc as it was.
                if (firstStepResultsOtherData.TryGetValue<MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame>("common.results.metrics.timeframe.step", out MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame timeFrame) &&
                    timeFrame != MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame.Invalid)
                {
                    destination.TimestampUtc = timeFrameResolver.ToDateTime(timeFrame.Begin);
                }

                return destination;
            }

            // ---------------------------------------------------------------------------------------------
            // Populate the rest of DNS data and group each step info into lists based on recursion levels
            //
            Dictionary<int, List<IStepResults>> recursionLevelNumberToStepResultsDictionary = new Dictionary<int, List<IStepResults>>()
            {
                [0] = new List<IStepResults>() { monitorTestResults.StepResults.First() }
            };

            // The first step is already level 0, so it is skipped. The recursion level is
            // formatted to text and parsed with the invariant culture, so both numbers and numeric
            // strings work; steps without a parseable level are dropped.
            foreach (IStepResults stepResults in monitorTestResults.StepResults.Skip(1))
            {
                if (stepResults.OtherData.TryGetValue("cp-dns.results.recursion-level.number", out object recursionLevelIdObj) &&
                    int.TryParse(string.Format("{0}", recursionLevelIdObj), NumberStyles.Integer, CultureInfo.InvariantCulture, out int recursionLevelId))
                {
                    if (!recursionLevelNumberToStepResultsDictionary.ContainsKey(recursionLevelId))
                    {
                        recursionLevelNumberToStepResultsDictionary[recursionLevelId] = new List<IStepResults>();
                    }
                    recursionLevelNumberToStepResultsDictionary[recursionLevelId].Add(stepResults);
                }
            }

            //Populating the main DNS data
            context.Mapper.Map(recursionLevelNumberToStepResultsDictionary[0], destination);

            // Populating nested DNS data's CName DNS data"s
            List<DnsTraceData> cNameDnsTraceList = new List<DnsTraceData>();
            // The bound is the number of levels found, so levels must run 1..N without gaps: keys
            // {0,1,2} map two CNAME traces, while keys {0,1,3} give Count 3, find no level 2 and
            // throw.
            for (int i = 1; i < recursionLevelNumberToStepResultsDictionary.Count; ++i)
            {
                if (recursionLevelNumberToStepResultsDictionary.ContainsKey(i))
                {
                    DnsTraceData dnsData = new DnsTraceData();
                    context.Mapper.Map(recursionLevelNumberToStepResultsDictionary[i], dnsData);
                    cNameDnsTraceList.Add(dnsData);
                }
                else
                {
                    throw new InvalidDataException(string.Format("ERROR in {0}: Levels with recursion ID '{1}' is missing.", nameof(MonitorTestResultsToDnsDataConverter), i));
                }
            }

            // Links each CNAME trace's last level to the next one: for traces A, B and C, A's last
            // level points to B and B's last level points to C. A trace with no levels gets no
            // link.
            for (int i = 0; i < cNameDnsTraceList.Count - 1; ++i)
            {
                DnsTraceData dnsData = cNameDnsTraceList[i];
                DnsTraceData cNameDnsData = cNameDnsTraceList[i + 1];
                if (dnsData.CountLevels > 0)
                { 
                    DnsTraceDataLevel cNameDnsLevel = dnsData.LastLevel;
                    cNameDnsLevel.CNameDnsTrace = cNameDnsData;
                }
            }
            if (cNameDnsTraceList.Count > 0)
            {
                // The main trace's last level points to the first CNAME trace, which heads the
                // chain built above.
                destination.LastLevel.CNameDnsTrace = cNameDnsTraceList.First();
            }
            //----------------------------------------------------------------------------
            // Populate the host variable
            //
            if (monitorTestResults.OtherData.TryGetValue<Uri>("cp-dns.results.url", out Uri queryUrl))
            {
                destination.Host = queryUrl.DnsSafeHost;
            }

            if (monitorTestResults.OtherData.TryGetValue<MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds>
                ("cp-dns.results.duration.ms", out MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds durationMS))
            {
                destination.SpanMSec = (int)durationMS;
            }

            if (monitorTestResults.OtherData.TryGetValue<string>("cp-dns.results.edns-client-subnet", out string ednsSubnet))
            {
                // An unparseable subnet yields a null address and a mask of 0, and both are stored
                // as they are.
                var parsedEdns = ParseEdnsSubnet(ednsSubnet);
                IPAddress address = parsedEdns.Item1;
                byte prefixLength = parsedEdns.Item2;
                destination.ClientSubnetAddress = address;
                destination.ClientSubnetMask = prefixLength;
            }
            //----------------------------------------------------------------------------
            // Populate DNSSEC data
            //
            int lastListIndex = recursionLevelNumberToStepResultsDictionary.Count - 1;
            // Count-1 is the highest recursion level because the levels are contiguous; DNSSEC
            // metrics are searched only in that level's last step.
            IStepResults lastStepResult = recursionLevelNumberToStepResultsDictionary[lastListIndex].LastOrDefault();

            IMetricItem dnsSecMatchingMetric = GetDnsSecMatchingMetricItem(lastStepResult);
            if (dnsSecMatchingMetric != null)
            {
                if (lastStepResult.OtherData.TryGetValue<MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds>("cp-dns.results.dnssec-duration.ms", out MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds dnssecDurationMS))
                {
                    // The DNSSEC time is subtracted from the overall span so that SpanMSec covers
                    // only the lookup: a span of 120 with 30 of DNSSEC leaves 90, and a DNSSEC
                    // time above the span throws.
                    if ((int)dnssecDurationMS > destination.SpanMSec)
                    {
                        throw new InvalidDataException(string.Format("ERROR in {0}: DNSSEC time greater than total test time.", nameof(MonitorTestResultsToDnsDataConverter)));
                    }
                    destination.SpanMSec -= (int)dnssecDurationMS;
                }

                string dnssecJson = null;
                // The DNSSEC level comes after all recursion levels: with levels 0 to 2,
                // lastListIndex is 2 and the level passed is 3.
                dnssecJson = context.Mapper.Map<Tuple<IMetricItem, int>, string>(
                            new Tuple<IMetricItem, int>(dnsSecMatchingMetric, (lastListIndex + 1)), dnssecJson);

                if (!string.IsNullOrEmpty(dnssecJson))
                {
                    destination.DnssecData = dnssecJson;
                    destination.IsDnssecDataAvailable = true;
                }
            }
            
            // ------------------------------------------------------
            // Handle errors that might occur outside the result lists
            //
            if (monitorTestResults.OtherData.TryGetValue<string>("common.results.error-code", out string errCode))
            {
                // Any top-level error code forces a non-None ErrorCode: FailedInternetConnection
                // by default, replaced by the DnsErrorsTable entry when the code is known. An
                // existing error code stays unless the table has a match.
                if (destination.ErrorCode == AvailableDnsTraceErrorCode.None)
                {
                    destination.ErrorCode = AvailableDnsTraceErrorCode.FailedInternetConnection;
                }
                if (DnsMapperConstants.DnsErrorsTable.TryGetValue(errCode, out AvailableDnsTraceErrorCode errorCode))
                {
                    destination.ErrorCode = errorCode;
                }
            }
            return destination;
        }

        /// <summary>
        /// Returns the first metric whose data carries a DNSSEC trace, or null when the step is
        /// null or no metric has one.
        /// </summary>
        private static IMetricItem GetDnsSecMatchingMetricItem(IStepResults stepResults)
        {
            if (stepResults == null)
            {
                return null;
            }
            return stepResults.Metrics.Where((metric) => metric.MetricData.ContainsKey("cp-dns.results.dnssec-trace")).FirstOrDefault();
        }

        /// <summary>
        /// Parses the client subnet field given by the API
        /// </summary>
        /// <param name="ednsSubnet">Client subnet as expressed by the API, either of the form of 
        /// "203.0.113.0/24" (ip address followed by netmask) or just an IP address, should there be no netmask.
        /// </param>
        /// <returns></returns>
        private (IPAddress, byte) ParseEdnsSubnet(string ednsSubnet)
        {
            IPAddress address;
            byte netmaskValue = 0;
            int netmaskIndex = ednsSubnet.IndexOf('/');
            if (netmaskIndex > 0)
            {
                //EDNS subnet with a netmask
                IPAddress.TryParse(ednsSubnet.Substring(0, netmaskIndex).Trim(), out address);
            }
            else
            {
                //EDNS subnet with an IP address alone
                IPAddress.TryParse(ednsSubnet, out address);
            }
            if (address != null)
            {
                // Max netmask value 32 (if IP v4) or 128 (IP v6)
                int prefixLength = address.GetAddressBytes().Length;
                // prefixLength holds the address length in bytes (4 or 16), so 8 times it is the
                // largest valid prefix in bits. A missing, unparseable, zero or too large prefix
                // is replaced by that maximum.
                if (-1 == netmaskIndex
                    || netmaskIndex >= ednsSubnet.Length - 1
                    || !byte.TryParse(ednsSubnet.Substring(netmaskIndex + 1), out netmaskValue)
                    || netmaskValue == 0 || netmaskValue > (8 * prefixLength))
                {
                    // Invalid subnet prefix length value. Set it to its maximum possible value
                    netmaskValue = (byte)(8 * prefixLength);
                }
            }
            return (address, netmaskValue);
        }

        /// <summary>
        /// Always copies the last step's server duration into DirectInnerResolveTimeMSec. Returns
        /// false when an error code is present and DirectInnerResolveErrorCode is not None after
        /// the check, which the two name-server failure codes ensure; that code is then copied to
        /// ErrorCode. Any other case returns true.
        /// </summary>
        private bool TryPopulateDnsNameServerMetrics(IMonitorTestResults monitorTestResults, DnsTraceData destination)
        {
            // Populate Direct servers information
            IReadOnlyDictionary<string, object> lastStepResultsOtherData = monitorTestResults.StepResults.Last().OtherData;

            if (lastStepResultsOtherData.TryGetValue<MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds>(
                "cp-dns.results.server.duration.ms", out MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds dnsDurationMS))
            {
                destination.DirectInnerResolveTimeMSec = (ushort)dnsDurationMS;
            }
            if (monitorTestResults.OtherData.TryGetValue<string>("common.results.error-code", out string errCode))
            {
                if (errCode.Equals("cp-dns.results.error.nameserver-resolution-failure"))
                {
                    destination.DirectInnerResolveErrorCode = AvailableDnsTraceErrorCode.NamServerResolutionFailed;
                }
                else if (errCode.Equals("cp-dns.results.error.nameserver-unreachable"))
                {
                    destination.DirectInnerResolveErrorCode = AvailableDnsTraceErrorCode.NameServerUnreachable;
                }

                if (destination.DirectInnerResolveErrorCode != AvailableDnsTraceErrorCode.None)
                {
                    destination.ErrorCode = destination.DirectInnerResolveErrorCode;
                    return false;
                }

            }
            return true;
        } 

        #endregion ITypeConverter implementation
    }
}
