/*
 * Computes first paint in milliseconds for AutoMapper, using the same steps as first contentful
 * paint with first-paint keys. The navigation-start to first-paint timestamps are preferred and
 * measured through the injected timing provider. A ready web-browser millisecond metric is the
 * fallback, and null is returned when neither yields a valid value.
 */
#region using
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System.Collections.Generic;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
	internal class FirstPaintTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
	{
		protected ITimingProvider _timingProvider { get; private set; }

		public FirstPaintTimeResolver(ITimingProvider timingProvider)
		{
			_timingProvider = timingProvider;
		}

		public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember, ResolutionContext context)
		{
			int? destValue = null;

			if (source == null || sourceMember == null)
			{
				return destValue;
			}

			Timestamp timestampFirstPaint;
			Timestamp timestampNavigationStart;

			// When both timestamps are present they decide the result alone: an Invalid one gives
			// null without consulting the millisecond key.
			if (sourceMember.TryGetValue("common.results.page.metrics.timestamp.first-paint", out timestampFirstPaint)
				 && sourceMember.TryGetValue("common.results.page.metrics.timestamp.navigation-start", out timestampNavigationStart))
			{
				if ((timestampNavigationStart != Timestamp.Invalid) && (timestampFirstPaint != Timestamp.Invalid))
				{
					var timeFrame = new TimeFrame(timestampNavigationStart, timestampFirstPaint);
					destValue = BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(timeFrame).ToSeconds().Value);
				}
			}
			else
			{
				Milliseconds value;
				// Reached only if at least one timestamp key is missing.
				if (sourceMember.TryGetValue("web-browser.results.page.metrics.first-paint.ms", out value) && value != Milliseconds.Invalid)
				{
					destValue = (int)value;
				}
			}

			return destValue;
		}
	}
}
