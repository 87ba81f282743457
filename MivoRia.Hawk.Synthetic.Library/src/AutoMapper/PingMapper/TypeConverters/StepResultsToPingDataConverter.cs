/*
 * Builds the PingData for one step result and drives the other ping mappings through
 * context.Mapper. Step-wide values come from OtherData: duration, MTU bottleneck and the
 * loss-threshold flag, plus the address and host name in some cases. With no metrics it returns
 * early, carrying only a step failure status. Otherwise it may first create a group for the step's
 * target address. It then maps the metric list onto the same PingData to add successful probes,
 * and finally maps the step to a failure list and appends each entry. The group must exist before
 * the metric mapping so that probes without an address have a group to join.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.PingMapper.TypeConverters
{
    internal class StepResultsToPingDataConverter :
        ITypeConverter<IStepResults, PingData>
    {
        public PingData Convert(IStepResults source, PingData destination, ResolutionContext context)
        {
            // A null source or a null OtherData yields null, not an empty PingData.
            if (source?.OtherData == null)
            {
                return null;
            }

            if (destination == null)
            {
                destination = new PingData();
            }

            source.OtherData.TryGetValue("cp-traceroute.results.is-destination-ping", out bool isLastHopper);
            var isPingMonitor = false;
            
            // Reads the IsPingMonitor flag from the Items passed to the mapping call, through a
            // string-keyed dictionary view. Missing Items or a missing key leave it false.
            if (context.TryGetItems(out var items))
            {
                ((IDictionary<string, object>)items).TryGetValue("IsPingMonitor", out isPingMonitor);
            }

            var metricNotFound = source.Metrics == null || source.Metrics.Count <= 0;

            // The top-level address and host name are set only in these cases. Otherwise the
            // address reaches only a probe group below.
            if (isPingMonitor || isLastHopper || metricNotFound)
            {
                if (source.OtherData.TryGetValue("common.results.host.address", out IPAddress ipAddress))
                {
                    destination.Address = ipAddress;
                }

                if (source.OtherData.TryGetValue("common.results.host.name", out string hostName))
                {
                    destination.HostName = hostName;
                }
            }

            if (source.OtherData.TryGetValue("cp-ping.results.duration.ms", out Milliseconds testDuration))
            {
                destination.SpanMSec = (int) testDuration;
            }

            if (source.OtherData.TryGetValue("cp-ping.results.mtu-bottleneck", out object mtuBottleneck))
            {
                // Convert.ToUInt16 throws for values outside 0–65535; 70000, for example, gives an
                // OverflowException.
                destination.BottleneckMtu = System.Convert.ToUInt16(mtuBottleneck);
            }

            AvailablePingErrorCode? overallStepFailureStatus = null;
            // Here an unknown step code becomes FailedOtherReason rather than being ignored.
            if (source.OtherData.TryGetValue("common.results.error-code", out string stepOverallErrorCode))
            {
                overallStepFailureStatus = AvailablePingErrorCode.FailedOtherReason;

                if (PingMapperConstants.PingErrorsTable.TryGetValue(stepOverallErrorCode, out AvailablePingErrorCode errorCode))
                {
                    overallStepFailureStatus = errorCode;
                }
            }

            // Without metrics the step status is the only failure information, and it is set only
            // when a code was present.
            if (metricNotFound)
            {
                if (overallStepFailureStatus != null)
                {
                    destination.FailureStatus = overallStepFailureStatus.Value;
                }

                return destination;
            }

            if (source.OtherData.TryGetValue("cp-ping.results.is-packet-loss-threshold-violated.boolean", out bool isViolated))
            {
                destination.IsContinuousPingThresholdViolated = isViolated;
            }

            PingProbeGroupData group = null;
            // The group is made only when the step has an address and at least one probe has a
            // numeric RTT but no address of its own. For example, RTTs "10" and "null", both
            // without an address, create the group because of the first probe.
            if (source.OtherData.TryGetValue("common.results.host.address", out IPAddress targetHostAddress) &&
                source.Metrics.Any(metric =>
                    HasNonNullRtt(metric) && HasNoIPAddress(metric)))
            {
                group = new PingProbeGroupData { Address = new IPAddressStruct(targetHostAddress) };

                if (source.OtherData.TryGetValue("common.results.host.name", out string groupHostname))
                {
                    group.HostName = groupHostname;
                }

                destination.AddProbeGroupSuccess(group);
            }

            context.Mapper.Map(source.Metrics, destination);

            // The failure list is mapped from the whole step, not just its metrics, so the
            // step-level code can serve as a fallback for each probe.
            var probeFailures = context.Mapper.Map<List<PingProbeFailureData>>(source);
            probeFailures.ForEach((failure) => destination.AddProbeFailure(failure));

            return destination;
        }

        private bool HasNoIPAddress(IMetricItem metric)
        {
            return !metric.MetricData.TryGetValue("common.results.host.address", out IPAddress _);
        }

        /// <summary>
        /// A missing RTT key counts as "null" here instead of throwing, and the comparison ignores
        /// case.
        /// </summary>
        private bool HasNonNullRtt(IMetricItem metric)
        {
            return metric.MetricData.TryGetValue("cp-ping.results.rtt", out string rtt) && !rtt.Equals("null", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
