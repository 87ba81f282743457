/*
 * Converts a TimeFrame stored under the key into a millisecond timing. It uses a timing provider
 * that the caller can pass in the mapping context's Items, or a fallback singleton instance.
 * Missing or invalid frames give 0.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.ValueResolvers
{
    public class TimeFrameResolver : IMemberValueResolver<IMetricItem, FtpData, string, int>
    {
        /// <summary>
        /// Held as a field but reassigned on every Resolve call, so its value only matters within
        /// one call.
        /// </summary>
        private ITimingProvider _timingProvider;

        public int Resolve(IMetricItem source, FtpData destination, string key, int destMember, ResolutionContext context)
        {
            var result = 0;
            // Callers supply their own provider by adding it to the map options' Items under
            // "TimingProviderContextKey"; otherwise the singleton's Agent20TimeConversionProvider
            // is used.
            if (!context.Items.TryGetValue<ITimingProvider>("TimingProviderContextKey", out _timingProvider!))
                _timingProvider = TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider;

            // Unlike the other resolvers, a missing key or an invalid frame returns 0 instead of
            // the incoming destination value.
            if (source?.MetricData != null && source.MetricData.TryGetValue<TimeFrame>(key, out TimeFrame timeFrame) && !timeFrame.IsInvalid)
            {
                // The frame is turned into a time metric, expressed in seconds, and that seconds
                // value is handed to GetTimingMSec for the integer result.
                result = BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(timeFrame).ToSeconds().Value);
            }

            return result;
        }
    }
}
