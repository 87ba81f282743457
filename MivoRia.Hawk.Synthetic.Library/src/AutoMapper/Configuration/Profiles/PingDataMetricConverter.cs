/*
 * Converts one ping test step result into a PingData object. Host fields, timing and bottleneck
 * MTU come from the step's OtherData, and each item in Metrics becomes either a probe failure or a
 * probe placed in a group keyed by IP address. Convert drives the work, and when Metrics is null
 * or empty it returns early with only host data, duration, bottleneck and a mapped failure status.
 * Otherwise a top-level group is created up front for probes that carry a round-trip time but no
 * address of their own, while probes with an address get a group looked up or created per address.
 * Error strings are mapped to AvailablePingErrorCode through PingErrorsTable, and unlisted strings
 * fall back to OtherEndTransactionError.
 */
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    [Obsolete]
    internal class PingDataMetricConverter
    {
        /// <summary>
        /// Compared case-insensitively against the rtt value; a match marks the probe as failed
        /// rather than measured.
        /// </summary>
        private const string NullString = "null";

        /// <summary>
        /// Several error strings share one code here; both lookups that use this table treat any
        /// string not listed as OtherEndTransactionError.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailablePingErrorCode> PingErrorsTable
            = new Dictionary<string, AvailablePingErrorCode>
            {
                { "cp-ping.results.error.address-failure", AvailablePingErrorCode.DestinationHostUnreachableTemporary },
                { "cp-ping.results.error.destination-unreachable", AvailablePingErrorCode.DestinationHostUnreachableTemporary },
                { "cp-ping.results.error.network-unreachable", AvailablePingErrorCode.DestinationHostUnreachableTemporary },
                { "cp-ping.results.error.destination-unrecognized", AvailablePingErrorCode.DestinationHostUnreachableTemporary },
                { "cp-ping.results.error.missing-host", AvailablePingErrorCode.MissingHost },
                { "cp-ping.results.error.hostname-too-long", AvailablePingErrorCode.HostNameInvalid },
                { "cp-ping.results.error.invalid-host-address", AvailablePingErrorCode.HostNameInvalid },
                { "common.results.error.other.invalid-url", AvailablePingErrorCode.HostNameInvalid },
                { "cp-ping.results.error.resolution-failed", AvailablePingErrorCode.HostNameInvalid },
                { "cp-ping.results.error.timeout", AvailablePingErrorCode.Timeout },
                { "cp-ping.results.error.unknown", AvailablePingErrorCode.OtherEndTransactionError }
            };

        /// <summary>
        /// Returns null when stepResults or its OtherData is null. doAssignAddress matters only
        /// when metrics exist: with metrics present and the flag false, the top-level address and
        /// host name are skipped. Throws InvalidOperationException if any metric lacks the rtt key.
        /// </summary>
        public static PingData Convert(IStepResults stepResults, bool doAssignAddress = true)
        {
            if (null == stepResults || null == stepResults.OtherData)
            {
                return null;
            }

            var pingData = new PingData();

            // True for null Metrics or a count of zero, in which case the early exit below is
            // taken and address and host name are always filled.
            bool doAssignCommonErrorCode = null == stepResults.Metrics || !(stepResults.Metrics.Count > 0);
            if (doAssignAddress || doAssignCommonErrorCode)
            {
                if (stepResults.OtherData.TryGetValue("common.results.host.address", out IPAddress address))
                {
                    pingData.Address = address;
                }

                if (stepResults.OtherData.TryGetValue("common.results.host.name", out string name))
                {
                    pingData.HostName = name;
                }
            }
            if (stepResults.OtherData.TryGetValue("cp-ping.results.duration.ms", out MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds spanMSec))
            {
                pingData.SpanMSec = (int)spanMSec;
            }

            if (stepResults.OtherData.TryGetValue("cp-ping.results.mtu-bottleneck", out var mtuBottleneckValue))
            {
                // System.Convert is fully qualified because inside this class the bare name
                // Convert resolves to this class's own method; values outside 0 to 65535 make
                // ToUInt16 throw.
                pingData.BottleneckMtu = System.Convert.ToUInt16(mtuBottleneckValue);
            }

            // Stays null when OtherData has no error-code string, so neither FailureStatus nor
            // failed probes get a fallback status from it.
            AvailablePingErrorCode? commonErrorCode = null;
            if (stepResults.OtherData.TryGetValue("common.results.error-code", out string commonErrorCodeStr))
            {
                // Default for strings missing from PingErrorsTable, e.g.
                // "cp-ping.results.error.timeout" becomes Timeout while any unlisted string stays
                // OtherEndTransactionError.
                commonErrorCode = AvailablePingErrorCode.OtherEndTransactionError;
                if (PingErrorsTable.TryGetValue(commonErrorCodeStr, out AvailablePingErrorCode availablePingErrorCode))
                {
                    commonErrorCode = availablePingErrorCode;
                }
            }

            // Without metrics there are no probes to build, so the result carries only host data,
            // timing, bottleneck and this status.
            if (doAssignCommonErrorCode)
            {
                if (commonErrorCode.HasValue)
                {
                    pingData.FailureStatus = commonErrorCode.Value;
                }
                return pingData;
            }

            if (stepResults.OtherData.TryGetValue("cp-ping.results.is-packet-loss-threshold-violated.boolean", out bool packetLossThreshold))
            {
                pingData.IsContinuousPingThresholdViolated = packetLossThreshold;
            }
            // Built before the loop so probes lacking their own address can fall into it; null
            // when OtherData has no address or no such probe exists.
            PingProbeGroupData probeGroupData = CreateAndPopulateProbeGroupData(pingData, stepResults);

            // One counter is shared by failures and successes, so indexes follow metric order
            // across both lists; e.g. rtt values "12", "null", "15" get index 0 as a success, 1 as
            // a failure and 2 as a success.
            short probeIndex = 0;
            foreach (IMetricItem metric in stepResults.Metrics)
            {
                // Reset on each pass so a probe without its own address goes to the top-level
                // group, not to the group picked for the previous probe.
                PingProbeGroupData groupData = probeGroupData;
                if (metric.MetricData.TryGetValue("cp-ping.results.rtt", out string roundTripTime))
                {
                    if (roundTripTime.Equals(NullString, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Failed probes are added directly to pingData and never to a group.
                        CreateAndPopulatePingProbeFailureData(pingData, metric, commonErrorCode, probeIndex++);
                    }
                    else
                    {
                        if (metric.MetricData.TryGetValue("common.results.host.address", out IPAddress perPing))
                        {
                            groupData = CreateOrGetPingProbeGroupMetricData(pingData, metric, perPing);
                        }
                        // If groupData is still null here (no per-probe address and no top-level
                        // group), the call throws ArgumentNullException.
                        CreateAndPopulatePingProbeData(groupData, metric, roundTripTime, probeIndex++);
                    }
                }
                else
                {
                    throw new InvalidOperationException("Test result JSON does not have the key 'cp-ping.results.rtt' in MetricData which is mandatory field.");
                }
            }

            return pingData;
        }
        
        /// <summary>
        /// Adds the shared group only when OtherData has an address and at least one metric has a
        /// usable rtt and no address of its own, so no empty group is created; its host name comes
        /// from OtherData.
        /// </summary>
        private static PingProbeGroupData CreateAndPopulateProbeGroupData(PingData pingData, IStepResults stepResults)
        {
            PingProbeGroupData groupData = null;
            if (stepResults.OtherData.TryGetValue("common.results.host.address", out IPAddress topLevelproperIPAddressv4))
            {
                if (stepResults.Metrics.Any(metric => HasNonNullRtt(metric) && HasNoIPAddress(metric)))
                {
                    groupData = CreatePingProbeGroupData(topLevelproperIPAddressv4);
                    if (stepResults.OtherData.TryGetValue("common.results.host.name", out string name))
                    {
                        groupData.HostName = name;
                    }
                    pingData.AddProbeGroupSuccess(groupData);
                }
            }
            return groupData;
        }

        private static PingProbeGroupData CreateOrGetPingProbeGroupMetricData(PingData pingData, IMetricItem metric, IPAddress ipAddress)
        {
            // Matches on the address wrapped in IPAddressStruct, so probes with the same address
            // collect in one group; the null-conditional chain treats a missing container or list
            // as no match. A new group takes its host name from the metric that creates it.
            PingProbeGroupData groupData = pingData?.ProbeContainer?.ListProbeGroups?.FirstOrDefault(group => group.Address.Equals(new IPAddressStruct(ipAddress)));
            if (groupData == null)
            {
                groupData = CreatePingProbeGroupData(ipAddress);
                if (metric.MetricData.TryGetValue("common.results.host.name", out string name))
                {
                    groupData.HostName = name;
                }
                pingData.AddProbeGroupSuccess(groupData);
            }
            return groupData;
        }

        private static void CreateAndPopulatePingProbeFailureData(PingData pingData, IMetricItem metric, AvailablePingErrorCode? commonErrorCode, short index)
        {
            pingData.AddProbeFailure(CreatePingProbeFailureData(index, metric, commonErrorCode));
        }

        /// <summary>
        /// Throws ArgumentNullException for a null group and InvalidDataException when rtt does not
        /// parse as an invariant-culture float. Optional fields stay unset when their key is
        /// absent.
        /// </summary>
        private static void CreateAndPopulatePingProbeData(PingProbeGroupData probeGroupData, IMetricItem metric, string rtt, short index)
        {
            if (null == probeGroupData)
            {
                throw new ArgumentNullException(nameof(probeGroupData));
            }
            PingProbeData probeData = CreatePingProbeData(index);
            if (double.TryParse(rtt, NumberStyles.Float, CultureInfo.InvariantCulture, out var roundTripTimeMsec))
            {
                probeData.RoundTripTimeMSec = (ushort)(int)(new MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds(roundTripTimeMsec));
            }
            else
            {
                throw new InvalidDataException("ERROR in PingDataProfile.Convert: Could not convert RTT value '" + rtt + "' to ushort.");
            }

            if (metric.MetricData.TryGetValue("cp-ping.results.mpls", out string mpls))
            {
                probeData.Mpls = mpls;
            }

            if (metric.MetricData.TryGetValue("cp-ping.results.dscp.number", out var dscp))
            {
                // The value is formatted to a string first so it parses whatever object type it
                // was stored as; a value outside 0 to 255 or not numeric gives null rather than an
                // error.
                probeData.Dscp = byte.TryParse(string.Format("{0}", dscp), NumberStyles.Integer, CultureInfo.InvariantCulture, out byte dscpTmp)
                    ? (byte?)dscpTmp
                    : null;
            }

            if (metric.MetricData.TryGetValue("cp-ping.results.ecn.number", out var ecn))
            {
                probeData.Ecn = byte.TryParse(string.Format("{0}", ecn), NumberStyles.Integer, CultureInfo.InvariantCulture, out byte ecnTmp)
                    ? (byte?)ecnTmp
                    : null;
            }

            // Unlike the byte fields, an unparseable tcp-flags value leaves TcpFlagValue untouched
            // instead of setting null, and this parse uses the current culture.
            if (metric.MetricData.TryGetValue("cp-ping.results.tcp-flags.number", out object value) && ushort.TryParse(value.ToString(), out ushort tcpFlags))
            {
                probeData.TcpFlagValue = tcpFlags;
            }

            // Same rule as DSCP: present but out of byte range or non-numeric yields null.
            if (metric.MetricData.TryGetValue("cp-ping.results.quic-ect0-count.number", out var quicEct0Count))
            {
                probeData.QuicEct0Count = byte.TryParse(string.Format("{0}", quicEct0Count), NumberStyles.Integer, CultureInfo.InvariantCulture, out byte quicEct0CountTmp)
                    ? (byte?)quicEct0CountTmp
                    : null;
            }

            if (metric.MetricData.TryGetValue("cp-ping.results.quic-ect1-count.number", out var quicEct1Count))
            {
                probeData.QuicEct1Count = byte.TryParse(string.Format("{0}", quicEct1Count), NumberStyles.Integer, CultureInfo.InvariantCulture, out byte quicEct1CountTmp)
                    ? (byte?)quicEct1CountTmp
                    : null;
            }

            if (metric.MetricData.TryGetValue("cp-ping.results.quic-ecn-ce-count.number", out var quicEcnCeCount))
            {
                probeData.QuicEcnCeCount = byte.TryParse(string.Format("{0}", quicEcnCeCount), NumberStyles.Integer, CultureInfo.InvariantCulture, out byte quicEcnCeCountTmp)
                    ? (byte?)quicEcnCeCountTmp
                    : null;
            }

            probeGroupData.AddProbe(probeData);
        }

        private static bool HasNoIPAddress(IMetricItem metric)
        {
            return !metric.MetricData.TryGetValue("common.results.host.address", out IPAddress _);
        }

        private static bool HasNonNullRtt(IMetricItem metric)
        {
            // A metric counts as measured only if the rtt key exists and is not the null marker;
            // paired with HasNoIPAddress to decide whether the top-level group is needed.
            return metric.MetricData.TryGetValue("cp-ping.results.rtt", out string rtt) && !rtt.Equals(NullString, StringComparison.InvariantCultureIgnoreCase);
        }

        private static PingProbeData CreatePingProbeData(short index)
        {
            return new PingProbeData() { Index = index };
        }

        /// <summary>
        /// A per-probe error code wins over the step-level one, and with neither the Status keeps
        /// its default value.
        /// </summary>
        private static PingProbeFailureData CreatePingProbeFailureData(short index, IMetricItem metric, AvailablePingErrorCode? commonErrorCode)
        {
            PingProbeFailureData probeFailureData = new PingProbeFailureData() { Index = index };
            if (metric.MetricData.TryGetValue("common.results.error-code", out string errorCode))
            {
                probeFailureData.Status = AvailablePingErrorCode.OtherEndTransactionError;
                if (PingErrorsTable.TryGetValue(errorCode, out AvailablePingErrorCode availablePingErrorCode))
                {
                    probeFailureData.Status = availablePingErrorCode;
                }
            }
            else if (commonErrorCode.HasValue)
            {
                probeFailureData.Status = commonErrorCode.Value;
            }

            return probeFailureData;
        }

        private static PingProbeGroupData CreatePingProbeGroupData(IPAddress address)
        {
            var probeGroupData = new PingProbeGroupData() { Address = new IPAddressStruct(address) };
            return probeGroupData;
        }
    }
}
