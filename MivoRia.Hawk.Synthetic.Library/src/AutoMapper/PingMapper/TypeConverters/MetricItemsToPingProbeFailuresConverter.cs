/*
 * Turns the probe metrics of one step result into failure records, one for each probe whose
 * round-trip time is the text "null". Each record gets the probe's position in the metric list and
 * a status. The status is chosen in priority order: the probe's own error code, then the
 * step-level code, then a timeout default. The step-level code is looked up once before the loop
 * and reused for every failed probe. Successful probes add no record but still advance the
 * position counter.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.PingMapper.TypeConverters
{
    internal class MetricItemsToPingProbeFailuresConverter : ITypeConverter<IStepResults, List<PingProbeFailureData>>
    {
        public List<PingProbeFailureData> Convert(IStepResults source, List<PingProbeFailureData> destination, ResolutionContext context)
        {
            // Zero-based position of the item within source.Metrics. It counts every item, failed
            // or not, so a failure at the third item gets Index 2.
            short sequenceId = 0;

            // A supplied list is appended to rather than replaced, so any entries the caller
            // already has are kept.
            if (destination == null)
            {
                destination = new List<PingProbeFailureData>();
            }

            // Stays null when OtherData lacks the key or the code is not in PingErrorsTable. An
            // unknown step code does not turn into FailedOtherReason here.
            AvailablePingErrorCode? stepErrorCode = null;
            if (source.OtherData.TryGetValue("common.results.error-code", out string stepOverallErrorCode) &&
                PingMapperConstants.PingErrorsTable.TryGetValue(stepOverallErrorCode, out AvailablePingErrorCode errorCode))
            {
                stepErrorCode = errorCode;
            }

            foreach (var iMetricItem in source.Metrics)
            {
                // A missing RTT key aborts the whole conversion, so no partial list is returned.
                if (!iMetricItem.MetricData.TryGetValue("cp-ping.results.rtt", out string roundTripTime))
                    throw new ArgumentException("Test result JSON does not have the key 'cp-ping.results.rtt' in MetricData which is mandatory field.");

                if (roundTripTime.Equals("null", StringComparison.InvariantCultureIgnoreCase))
                {
                    var failureData = new PingProbeFailureData
                    {
                        Index = sequenceId,
                        Status = AvailablePingErrorCode.WaitingForProbeAttemptsTimedOut
                    };

                    // The probe's own code wins, and the step code is then ignored. A probe code
                    // missing from the table gives FailedOtherReason even if the step code is
                    // known.
                    if (iMetricItem.MetricData.TryGetValue("common.results.error-code", out string machineReadableKeyErrorCode))
                    {
                        failureData.Status = AvailablePingErrorCode.FailedOtherReason;

                        if (PingMapperConstants.PingErrorsTable.TryGetValue(machineReadableKeyErrorCode, out errorCode))
                        {
                            failureData.Status = errorCode;
                        }
                    }
                    else if (stepErrorCode != null) //other wise use the overall step's error code, use only in case the probe doesn't have one
                    {
                        failureData.Status = stepErrorCode.Value;
                    }

                    destination.Add(failureData);
                }

                sequenceId++;
            }

            return destination;
        }
    }
}
