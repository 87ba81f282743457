/*
 * Extends the base waterfall converter: after the base conversion fills a waterfall metric, this
 * one overlays connect, DNS, receive, send, SSL, wait, blocked and start times read from fixed
 * metric keys. Each time is written only when its key holds a Milliseconds value other than
 * Milliseconds.Invalid, so a missing, mistyped or invalid entry leaves whatever the base or a
 * reused destination held. Because the overlay runs last, these values take precedence over
 * anything the base set for the same members.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Interfaces;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Collections.Generic;
using System.Text;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.TypeConverter
{
	internal class WaterfallMetricConverter2 : WaterfallMetricConverter
	{
		
		/// <summary>
		/// Passes every dependency straight to the base constructor and keeps none itself.
		/// </summary>
		public WaterfallMetricConverter2(
			ISyntheticNodeWaterfallMetricFactory waterfallMetricFactory,
			ILoggerServices loggingProvider,
			ITimingProvider timeConversionProvider,
			IDataCacheUtility dataCacheUtility,
			EncodedDataBufferResolver encodedDataBufferResolver,
			HeaderValueResolver headerValueResolver,
			SslCaptureDataResolver sslCaptureDataResolver,
			TimeFrameResolver timeFrameResolver) : base(waterfallMetricFactory, loggingProvider, timeConversionProvider, dataCacheUtility, encodedDataBufferResolver, headerValueResolver, sslCaptureDataResolver, timeFrameResolver)
			
		{
		}

		public override SyntheticNodeWaterfallMetric Convert(IMetricItem source, SyntheticNodeWaterfallMetric destination, ResolutionContext context)
		{
			// A null item throws, while an item with no metric dictionary maps to null without
			// touching the destination.
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}
			IReadOnlyDictionary<string, object> dictionaryMetricData = source.MetricData;
			if (dictionaryMetricData == null) { return null; }
			if (destination == null)
			{
				// New destinations come from the factory, so the base and the overlay work on the
				// same instance.
				destination = WaterfallMetricFactory.Create();
			}
			// The base result is discarded; only changes it makes to this destination object
			// survive.
			base.Convert(source, destination, context);

			if (dictionaryMetricData.TryGetValue<Milliseconds>("common.results.metrics.connect.ms", out var tempBlocked) && tempBlocked != Milliseconds.Invalid)
			{
				destination.ConnectTimeMSec = (int)tempBlocked;
			}
			if (dictionaryMetricData.TryGetValue<Milliseconds>("common.results.metrics.dns.ms", out var tempDns) && tempDns != Milliseconds.Invalid)
			{
				destination.DnsTimeMSec = (int)tempDns;
			}
			if (dictionaryMetricData.TryGetValue<Milliseconds>("common.results.metrics.receive.ms", out var tempReceive) && tempReceive != Milliseconds.Invalid)
			{
				destination.ReceiveTimeMSec = (int)tempReceive;
			}
			if (dictionaryMetricData.TryGetValue<Milliseconds>("common.results.metrics.send.ms", out var tempSend) && tempSend != Milliseconds.Invalid)
			{
				destination.SendTimeMSec = (int)tempSend;
			}
			if (dictionaryMetricData.TryGetValue<Milliseconds>("common.results.metrics.ssl.ms", out var tempSsl) && tempSsl != Milliseconds.Invalid)
			{
				destination.SslTimeMSec = (int)tempSsl;
			}
			if (dictionaryMetricData.TryGetValue<Milliseconds>("common.results.metrics.wait.ms", out var tempWait) && tempWait != Milliseconds.Invalid)
			{
				destination.WaitTimeMSec = (int)tempWait;
			}
			if (dictionaryMetricData.TryGetValue<Milliseconds>("web.results.waterfall.blocked.ms", out var tempWaterfallBlocked) && tempWaterfallBlocked != Milliseconds.Invalid)
			{
				destination.BlockedTimeMSec = (int)tempWaterfallBlocked;
			}
			// The start time is assigned through the BaseWaterfallMetric view of the destination.
			if (dictionaryMetricData.TryGetValue<Milliseconds>("web.results.waterfall.start.ms", out var tempWaterfallStart) && tempWaterfallStart != Milliseconds.Invalid)
			{
				((BaseWaterfallMetric)destination).StartTimeMSec = (int)tempWaterfallStart;
			}

			return destination;
		}

    }
}
