/*
 * Turns one step's results into a PingData. Step-level fields are read from OtherData, and then
 * successful probes and failures are filled in by mapping through context.Mapper. The order of
 * steps matters: a fallback probe group for the step's target address is added before the metric
 * list is mapped, because the group converter places address-less metrics in the first existing
 * group. Steps with no metrics return early with only the address, timing, MTU and failure status
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.PingMapper.TypeConverters;

internal class StepResultsToPingDataConverter : ITypeConverter<IStepResults, PingData>
{
    public PingData? Convert(IStepResults source, PingData destination, ResolutionContext context)
    {
        // Returns null instead of an empty PingData when there is no source or no OtherData.
        if (source == null || source.OtherData == null) return null;

        destination ??= new PingData();

        source.OtherData.TryGetValue("cp-traceroute.results.is-destination-ping", out bool isDestinationPing);
        context.Items.TryGetValue("IsPingMonitor", out bool isPingMonitor);
        bool sourceMetricsWasNullOrEmpty = source.Metrics == null || !(source.Metrics.Count > 0);

        // The target address and host name are copied to the top level only when the context marks
        // a ping monitor, OtherData marks a destination ping, or the step has no metrics.
        if (isPingMonitor || isDestinationPing || sourceMetricsWasNullOrEmpty)
        {
            // Set the IP address, which comes from the common metadata
            if (source.OtherData.TryGetValue("common.results.host.address", out IPAddress ipAddress))
                destination.Address = ipAddress;

            if (source.OtherData.TryGetValue("common.results.host.name", out string hostName))
                destination.HostName = hostName;
        }

        if (source.OtherData.TryGetValue("cp-ping.results.duration.ms", out Milliseconds duration))
            destination.SpanMSec = (int)duration;

        if (source.OtherData.TryGetValue("cp-ping.results.mtu-bottleneck", out object bottleneckMtu))
            destination.BottleneckMtu = System.Convert.ToUInt16(bottleneckMtu);
        
        AvailablePingErrorCode? pingErrorCode = null;
        if (source.OtherData.TryGetValue("common.results.error-code", out string? pingError))
        {
            // Unlike the failure converter, a code missing from the table still yields Unknown
            // here.
            pingErrorCode = AvailablePingErrorCode.Unknown;
            if (PingMapperConstants.PingErrorsTable.TryGetValue(pingError, out AvailablePingErrorCode errorCode))
            {
                pingErrorCode = errorCode;
            }
        }
        
        if (sourceMetricsWasNullOrEmpty)
        {
            if (pingErrorCode.HasValue) destination.FailureStatus = pingErrorCode.Value;
            return destination;
        }
        
        if(source.OtherData.TryGetValue("cp-ping.results.is-packet-loss-threshold-violated.boolean", out bool isPacketLossThresholdViolated)) destination.IsContinuousPingThresholdViolated = isPacketLossThresholdViolated;

        PingProbeGroupData? pingProbeGroupData = null;
        IPAddress? destinationIpAddress;
        bool isOtherDataProvidesIp = source.OtherData.TryGetValue("common.results.host.address", out destinationIpAddress);
        bool isAnyMetricWithRttValueSetAndNoIpSet = isOtherDataProvidesIp && source.Metrics.Any(metric => HasNonNullRtt(metric) && HasNoIPAddress(metric));
        // Seeded only when at least one metric has a real RTT but no address of its own, so that
        // such metrics have a group to land in.
        if (isOtherDataProvidesIp && isAnyMetricWithRttValueSetAndNoIpSet)
        {
            pingProbeGroupData = new PingProbeGroupData
            {
                Address = new IPAddressStruct(destinationIpAddress),
            };
            if (source.OtherData.TryGetValue("common.results.host.name", out string? destinationHostName)) pingProbeGroupData.HostName = destinationHostName;
            destination.AddProbeGroupSuccess(pingProbeGroupData);
        }

        // Maps into the existing destination instance, so the seeded group and the fields set
        // above are kept.
        context.Mapper.Map(source.Metrics, destination);

        // Failures are mapped from the whole step, because their status can fall back to the
        // step-level error code.
        List<PingProbeFailureData> pingProbeFailures = context.Mapper.Map<List<PingProbeFailureData>>(source);
        pingProbeFailures.ForEach(failure => destination.AddProbeFailure(failure));

        PingProbeContainer? pingProbeContainer = destination.ProbeContainer;
        destination.ProbeContainer = pingProbeContainer;

        return destination;
    }

    private bool HasNoIPAddress(IMetricItem metric)
    {
        return !metric.MetricData.TryGetValue("common.results.host.address", out IPAddress? ipAddress);
    }

    private bool HasNonNullRtt(IMetricItem metric)
    {
        return metric.MetricData.TryGetValue("cp-ping.results.rtt", out string?rtt) && !rtt.Equals("null", StringComparison.InvariantCultureIgnoreCase);
    }
}
