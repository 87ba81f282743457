/*
 * Extends the base waterfall conversion with per-phase timings read from metric data. The base
 * converter runs first on the same destination. Each timing key then overwrites its matching field
 * only when the key is present and not Milliseconds.Invalid, so anything the base set for a
 * missing or invalid key stays. A null item throws, while an item with no metric data yields null
 * without creating a destination.
 */
using System;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TypeConverter
{
    internal class WaterfallMetricConverter2 : WaterfallMetricConverter
    {
        /// <summary>
        /// All dependencies are passed straight through to the base converter; this class declares
        /// no state of its own.
        /// </summary>
        public WaterfallMetricConverter2(ISyntheticNodeWaterfallMetricFactory waterfallMetricFactory,
            ILogger logger,
            ITimingProvider timeConversionProvider,
            IDataCacheUtility dataCacheUtility,
            EncodedDataBufferResolver encodedDataBufferResolver,
            HeaderValueResolver headerValueResolver,
            SslCaptureDataResolver sslCaptureDataResolver,
            TimeFrameResolver timeFrameResolver) : base(waterfallMetricFactory, logger,
            timeConversionProvider, dataCacheUtility, encodedDataBufferResolver,
            headerValueResolver, sslCaptureDataResolver, timeFrameResolver)
        {

        }

        public override SyntheticNodeWaterfallMetric Convert(IMetricItem source, SyntheticNodeWaterfallMetric destination, ResolutionContext context)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            var metricData = source.MetricData;
            if (metricData == null)
                return null;

            if (destination == null)
                destination = WaterfallMetricFactory.Create();

            // Runs before the timing reads, so the timings written below take precedence over any
            // the base conversion sets.
            base.Convert(source, destination, context);

            // Example: a connect value of 250 ms sets ConnectTimeMSec to 250, while a missing key
            // or Milliseconds.Invalid leaves the field untouched. The other phases follow the same
            // pattern.
            if (metricData.TryGetValue("common.results.metrics.connect.ms", out Milliseconds connectTimeMSec)
                && connectTimeMSec != Milliseconds.Invalid)
            {
                destination.ConnectTimeMSec = (int)connectTimeMSec;
            }

            if (metricData.TryGetValue("common.results.metrics.dns.ms", out Milliseconds dnsTimeMSec) && dnsTimeMSec != Milliseconds.Invalid)
            {
                destination.DnsTimeMSec = (int)dnsTimeMSec;
            }

            if (metricData.TryGetValue("common.results.metrics.receive.ms", out Milliseconds receiveTimeMSec)
                && receiveTimeMSec != Milliseconds.Invalid)
            {
                destination.ReceiveTimeMSec = (int)receiveTimeMSec;
            }

            if (metricData.TryGetValue("common.results.metrics.send.ms", out Milliseconds sendTimeMSec)
                && sendTimeMSec != Milliseconds.Invalid)
            {
                destination.SendTimeMSec = (int)sendTimeMSec;
            }

            if (metricData.TryGetValue("common.results.metrics.ssl.ms", out Milliseconds sslTimeMSec)
                && sslTimeMSec != Milliseconds.Invalid)
            {
                destination.SslTimeMSec = (int)sslTimeMSec;
            }

            if (metricData.TryGetValue("common.results.metrics.wait.ms", out Milliseconds waitTimeMSec)
                && waitTimeMSec != Milliseconds.Invalid)
            {
                destination.WaitTimeMSec = (int)waitTimeMSec;
            }

            // Blocked and start times come from waterfall keys rather than from the common metric
            // keys.
            if (metricData.TryGetValue("web.results.waterfall.blocked.ms", out Milliseconds blockTimeMSec)
                && blockTimeMSec != Milliseconds.Invalid)
            {
                destination.BlockedTimeMSec = (int)blockTimeMSec;
            }

            // Assigned through BaseWaterfallMetric, so the StartTimeMSec declared on that type is
            // the one set.
            if (metricData.TryGetValue("web.results.waterfall.start.ms", out Milliseconds startTimeMSec) && startTimeMSec != Milliseconds.Invalid)
            {
                ((BaseWaterfallMetric)destination).StartTimeMSec = (int)startTimeMSec;
            }

            return destination;
        }
    }
}
