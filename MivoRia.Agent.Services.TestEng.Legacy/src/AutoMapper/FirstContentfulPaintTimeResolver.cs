/*
 * Computes first contentful paint in milliseconds from a metrics dictionary for AutoMapper. It
 * prefers the pair of first-contentful-paint and navigation-start timestamps: they are turned into
 * a TimeFrame, passed through the injected timing provider and converted from seconds with
 * GetTimingMSec. Otherwise it uses a ready millisecond value under the web-browser key. Returns
 * null when neither source is usable.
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
	internal class FirstContentfulPaintTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
	{
		protected ITimingProvider _timingProvider { get; private set; }

		public FirstContentfulPaintTimeResolver(ITimingProvider timingProvider)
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

			Timestamp timestampFCP;
			Timestamp timestampNavigationStart;

			// This branch needs both timestamps to be found; if either found timestamp is Invalid,
			// the result stays null and the millisecond fallback is not tried.
			if (sourceMember.TryGetValue("common.results.page.metrics.timestamp.first-contentful-paint", out timestampFCP)
			 && sourceMember.TryGetValue("common.results.page.metrics.timestamp.navigation-start", out timestampNavigationStart))
			{
				if ((timestampNavigationStart != Timestamp.Invalid) && (timestampFCP != Timestamp.Invalid))
				{
					var timeFrame = new TimeFrame(timestampNavigationStart, timestampFCP);
					destValue = BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(timeFrame).ToSeconds().Value);
				}
			}
			else
			{
				Milliseconds value;
				// This key is read only when a timestamp is missing, and an Invalid value is
				// ignored.
				if (sourceMember.TryGetValue("web-browser.results.page.metrics.first-contentful-paint.ms", out value) && value != Milliseconds.Invalid)
				{
					destValue = (int)value;
				}
			}


			return destValue;
		}
	}
}
