/*
 * Builds the list of failed ping probes for one step. Each metric whose round-trip time is the
 * text "null" becomes a failure entry with its position in the metric list and an error status.
 * The status comes from the metric's own error code when it has one, and otherwise from the
 * step-level error code in OtherData. Codes that are absent or not found in
 * PingMapperConstants.PingErrorsTable fall back to fixed defaults. Successful probes are only
 * counted, never added, so failure indices line up with the indices the group converter gives
 * successful probes.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using AutoMapper;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.PingMapper.TypeConverters;

internal class MetricItemsToPingProbeFailuresConverter : ITypeConverter<
    IStepResults,
    List<PingProbeFailureData>>
{
    public List<PingProbeFailureData> Convert(
        IStepResults source,
        List<PingProbeFailureData> destination,
        ResolutionContext context)
    {
        // Counts every metric, failed or not; for RTTs 10, null, 7 the single failure gets index
        // 1.
        short probeNumber = 0;

        destination ??= new List<PingProbeFailureData>();

        // Stays null when the step has no error code or its code is not in the table, so metrics
        // without their own code keep the Other default.
        AvailablePingErrorCode? pingErrorCode = null;
        if (source.OtherData.TryGetValue("common.results.error-code", out string? pingError))
        {
            if (PingMapperConstants.PingErrorsTable.TryGetValue(pingError, out AvailablePingErrorCode errorCode))
            {
                pingErrorCode = errorCode;
            }
        }

        foreach (IMetricItem metric in source.Metrics)
        {
            bool hasRtt = metric.MetricData.TryGetValue("cp-ping.results.rtt", out string? rttStr);
            if (!hasRtt)
            {
                throw new ArgumentException(
                    "Test result JSON does not have the key 'cp-ping.results.rtt' in MetricData which is mandatory field.");
            }

            if (rttStr.Equals("null", StringComparison.InvariantCultureIgnoreCase))
            {
                var pingProbeFailure = new PingProbeFailureData()
                {
                    Index = probeNumber,
                    Status = AvailablePingErrorCode.Other
                };

                // A metric-level code wins over the step code, and a metric code missing from the
                // table gives Unknown rather than Other.
                if (metric.MetricData.TryGetValue("common.results.error-code", out string? metricPingError))
                {
                    pingProbeFailure.Status = AvailablePingErrorCode.Unknown;
                    if (PingMapperConstants.PingErrorsTable.TryGetValue(metricPingError, out AvailablePingErrorCode metricErrorCode))
                        pingProbeFailure.Status = metricErrorCode;
                }
                else
                {
                    if(pingErrorCode.HasValue) pingProbeFailure.Status = pingErrorCode.Value;
                }
                
                destination.Add(pingProbeFailure);
            }

            ++probeNumber;
        }

        return destination;
    }
}
