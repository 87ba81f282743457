/*
 * Older value-resolver form of the group mapping. It walks the metric list and adds each
 * successful probe to the per-address group in the PingData it is handed, returning the incoming
 * bool unchanged. Grouping, skipping of "null" RTTs and index counting follow the same steps as
 * MetricItemsToPingProbeGroupsConverter. The optional TCP flag and QUIC ECN count values are read
 * through typed lookups rather than parsed from text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using Milliseconds = MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.PingMapper.ValueResolvers;

[Obsolete]
internal class MetricItemsToPingProbeGroupsResolver : IValueResolver<IReadOnlyList<IMetricItem>, PingData, bool>
{
    /// <summary>
    /// Its only effect is on pingData; the destination flag passes through as the result.
    /// </summary>
    public bool Resolve(
        IReadOnlyList<IMetricItem> source,
        PingData pingData,
        bool destination,
        ResolutionContext context)
    {
        // Counts every metric so indices match those given to failures; RTTs 10, null, 7 give
        // stored probes the indices 0 and 2.
        short probeNumber = 0;

        foreach (IMetricItem metric in source)
        {
            bool hasRtt = metric.MetricData.TryGetValue("cp-ping.results.rtt", out string rttStr);
            if (!hasRtt)
            {
                // A metric without an RTT key stops the whole resolution.
                throw new ArgumentException(
                    "Test result JSON does not have the key 'cp-ping.results.rtt' in MetricData which is mandatory field.");
            }

            if (rttStr == "null")
            {
                ++probeNumber;
                continue;
            }

            // Create or load a corresponding "group",
            // based on metric.MetricData["common.results.host.address"]
            PingProbeGroupData? pingProbeGroupData =
                pingData.ProbeContainer?.ListProbeGroups?.FirstOrDefault();
            
            // Metrics lacking an address use the first existing group. A metric with an address
            // creates a new group only when no group with an equal IPAddressStruct exists.
            if (metric.MetricData.TryGetValue("common.results.host.address", out IPAddress? ipAddress))
            {
                pingProbeGroupData =
                    pingData.ProbeContainer?.ListProbeGroups?.FirstOrDefault(group =>
                        group.Address.Equals(new IPAddressStruct(ipAddress)));
                if (pingProbeGroupData == null)
                {
                    // The group shall be created
                    pingProbeGroupData = new PingProbeGroupData
                    {
                        Address = new IPAddressStruct(ipAddress),
                    };
                    bool hasHostName = metric.MetricData.TryGetValue("common.results.host.name", out string? hostName);
                    if (hasHostName) pingProbeGroupData.HostName = hostName;
                    pingData.AddProbeGroupSuccess(pingProbeGroupData);
                }
            }
            
            // Thrown when a metric has no address and pingData holds no group to fall back to.
            if(pingProbeGroupData == null) throw new ArgumentNullException(nameof(pingProbeGroupData));

            //Populate the group.ProbeContainer
            PingProbeData pingProbeData = new()
            {
                Index = probeNumber
            };
            // Invariant-culture parsing reads "8.25" the same on every locale; anything that
            // cannot be parsed throws InvalidDataException.
            if (double.TryParse(rttStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double rttDouble))
                pingProbeData.RoundTripTimeMSec = (ushort)new Milliseconds(rttDouble);
            else
                throw new InvalidDataException(
                    $"ERROR in {nameof(MetricItemsToPingProbeGroupsResolver)}.{nameof(Resolve)}: Could not convert RTT value '{rttStr}' to ushort.");
            
            if (metric.MetricData.TryGetValue("cp-ping.results.mpls", out string? mpls))
                pingProbeData.Mpls = mpls;

            // DSCP and ECN text that is not a byte value, such as "256", leaves null rather than
            // throwing.
            if (metric.MetricData.TryGetValue("cp-ping.results.dscp.number", out object dscp))
                pingProbeData.Dscp = byte.TryParse($"{dscp}", NumberStyles.Integer, CultureInfo.InvariantCulture, out byte dscpByte) ? dscpByte : null;
            
            if (metric.MetricData.TryGetValue("cp-ping.results.ecn.number", out object ecn))
                pingProbeData.Ecn = byte.TryParse($"{ecn}", NumberStyles.Integer, CultureInfo.InvariantCulture, out byte ecnByte) ? ecnByte : null;

            if(metric.MetricData.TryGetValue("cp-ping.results.tcp-flags.number", out ushort tcpFlags)) pingProbeData.TcpFlagValue = tcpFlags;
            
            // Each QUIC count is assigned only when the lookup succeeds and yields a value, so an
            // absent or empty entry leaves the property unset.
            if(metric.MetricData.TryGetValue("cp-ping.results.quic-ect0-count.number", out byte? ect0Count) && ect0Count.HasValue) pingProbeData.QuicEct0Count = ect0Count;
            
            if(metric.MetricData.TryGetValue("cp-ping.results.quic-ect1-count.number", out byte? ect1Count) && ect1Count.HasValue) pingProbeData.QuicEct1Count = ect1Count;
            
            if(metric.MetricData.TryGetValue("cp-ping.results.quic-ecn-ce-count.number", out byte? ceCount) && ceCount.HasValue) pingProbeData.QuicEcnCeCount = ceCount;

            pingProbeGroupData.AddProbe(pingProbeData);
            ++probeNumber;
        }

        return destination;
    }
}
