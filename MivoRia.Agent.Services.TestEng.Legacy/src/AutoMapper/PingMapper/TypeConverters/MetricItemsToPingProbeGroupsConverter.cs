/*
 * Adds each successful ping probe in a metric list to a probe group inside an existing PingData,
 * with one group per target address. Metrics whose RTT is "null" are skipped but still advance the
 * probe index, matching the failure converter. A metric with an address goes to the group for that
 * address, which is created and registered the first time it is seen. A metric without an address
 * goes to the first group already present, so the caller has to seed that group beforehand. Each
 * stored probe gets its parsed RTT and any optional MPLS, DSCP, ECN, TCP flag and QUIC ECN count
 * values.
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

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.PingMapper.TypeConverters;

internal class MetricItemsToPingProbeGroupsConverter : ITypeConverter<IReadOnlyList<IMetricItem>, PingData>
{
    public PingData Convert(
        IReadOnlyList<IMetricItem> source,
        PingData destination,
        ResolutionContext context)
    {
        // Index of the metric within source, shared by skipped and stored probes.
        short probeNumber = 0;

        foreach (IMetricItem metric in source)
        {
            bool hasRtt = metric.MetricData.TryGetValue("cp-ping.results.rtt", out string? rttStr);
            if (!hasRtt)
            {
                // A missing RTT key aborts the whole conversion rather than skipping the metric.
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
                destination.ProbeContainer?.ListProbeGroups?.FirstOrDefault();
            
            // Without an address the probe falls back to the first group found above. With an
            // address, the lookup compares IPAddressStruct values, so a second metric for the same
            // address reuses the group instead of adding a duplicate.
            if (metric.MetricData.TryGetValue("common.results.host.address", out IPAddress? ipAddress))
            {
                pingProbeGroupData =
                    destination.ProbeContainer?.ListProbeGroups?.FirstOrDefault(group =>
                        group.Address.Equals(new IPAddressStruct(ipAddress)));
                if (pingProbeGroupData == null)
                {
                    // The group shall be created
                    pingProbeGroupData = new PingProbeGroupData
                    {
                        Address = new IPAddressStruct(ipAddress),
                    };
                    bool hasHostName = metric.MetricData.TryGetValue("common.results.host.name", out string? hostName);
                    // The host name is taken only from the metric that creates the group; later
                    // metrics for that address do not change it.
                    if (hasHostName) pingProbeGroupData.HostName = hostName;
                    destination.AddProbeGroupSuccess(pingProbeGroupData);
                }
            }
            
            // Reached when the metric has no address and PingData has no group yet, for example
            // when no step-level address seeded one.
            if(pingProbeGroupData == null) throw new ArgumentNullException(nameof(pingProbeGroupData));

            //Populate the group.ProbeContainer
            PingProbeData pingProbeData = new()
            {
                Index = probeNumber
            };
            // Parsed with invariant culture, so "12.5" is read the same on every locale; text that
            // is not a number aborts with InvalidDataException.
            if (double.TryParse(rttStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double rttDouble))
                pingProbeData.RoundTripTimeMSec = (ushort)new Milliseconds(rttDouble);
            else
                throw new InvalidDataException(
                    $"ERROR in {nameof(MetricItemsToPingProbeGroupsConverter)}.{nameof(Convert)}: Could not convert RTT value '{rttStr}' to ushort.");

            if (metric.MetricData.TryGetValue("cp-ping.results.mpls", out string? mpls))
                pingProbeData.Mpls = mpls;

            // DSCP and ECN are formatted to text and parsed as a byte, so 46 becomes 46, while 300
            // or non-numeric text stores null instead of failing.
            if (metric.MetricData.TryGetValue("cp-ping.results.dscp.number", out object dscp))
                pingProbeData.Dscp = byte.TryParse($"{dscp}", NumberStyles.Integer, CultureInfo.InvariantCulture, out byte dscpByte) ? dscpByte : null;
            
            if (metric.MetricData.TryGetValue("cp-ping.results.ecn.number", out object ecn))
                pingProbeData.Ecn = byte.TryParse($"{ecn}", NumberStyles.Integer, CultureInfo.InvariantCulture, out byte ecnByte) ? ecnByte : null;

            // TCP flags take the wider ushort range and are set only when parsing succeeds;
            // otherwise the property is left untouched.
            if (metric.MetricData.TryGetValue("cp-ping.results.tcp-flags.number", out object tcpFlags) && ushort.TryParse(tcpFlags.ToString(), out ushort tcpFlagsUShort)) pingProbeData.TcpFlagValue = tcpFlagsUShort;
            
            if(metric.MetricData.TryGetValue("cp-ping.results.quic-ect0-count.number", out object quicEct0Count)) pingProbeData.QuicEct0Count = byte.TryParse($"{quicEct0Count}", NumberStyles.Integer, CultureInfo.InvariantCulture, out byte ect0Count) ? ect0Count : null;
            
            if(metric.MetricData.TryGetValue("cp-ping.results.quic-ect1-count.number",out object  quicEct1Count)) pingProbeData.QuicEct1Count = byte.TryParse($"{quicEct1Count}", NumberStyles.Integer, CultureInfo.InvariantCulture, out byte ect1Count) ? ect1Count : null;
            
            if(metric.MetricData.TryGetValue("cp-ping.results.quic-ecn-ce-count.number", out object quicEcnCeCount)) pingProbeData.QuicEcnCeCount = byte.TryParse($"{quicEcnCeCount}", NumberStyles.Integer, CultureInfo.InvariantCulture, out byte ceCount) ? ceCount : null;

            pingProbeGroupData.AddProbe(pingProbeData);
            ++probeNumber;
        }

        return destination;
    }
}
