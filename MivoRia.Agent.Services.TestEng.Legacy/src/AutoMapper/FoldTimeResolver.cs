/*
 * Turns the above-the-fold and navigation-start stamps from a flat metrics dictionary into a
 * millisecond span, using the time conversion provider from the shared singleton; only the
 * dictionary is read, and source is checked just for null.
 */
#region using
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
#endregion

using AutoMapperUtility = MivoRia.Hawk.Synthetic.Library.AutoMapper.AutoMapperUtility;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
	/// <summary>
	/// Gives the above-the-fold time in milliseconds, measured from navigation start. There is no
	/// ms fallback, so a missing or Invalid timestamp gives null.
	/// </summary>
	internal class FoldTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
	{
		public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember, ResolutionContext context)
		{
			int? destValue = null;

			// A null source or dictionary gives null, not zero.
			if (source == null || sourceMember == null)
			{
				return destValue;
			}

			object timestampFoldObj = null;
			object timestampNavigationStartObj = null;

			// Any lookup result that is not a Timestamp, null included, fails the check below and
			// leaves the result null.
			timestampFoldObj = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember, "common.results.page.metrics.timestamp.above-the-fold");
			timestampNavigationStartObj = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember, "common.results.page.metrics.timestamp.navigation-start");

			if (timestampFoldObj != null && timestampFoldObj is Timestamp
			 && timestampNavigationStartObj != null && timestampNavigationStartObj is Timestamp)
			{
				var timestampFold = (Timestamp)timestampFoldObj;
				var timestampNavigationStart = (Timestamp)timestampNavigationStartObj;

				// If either stamp equals Invalid, the conversion is skipped.
				if ((timestampNavigationStart != Timestamp.Invalid) && (timestampFold != Timestamp.Invalid))
				{
					// The time conversion provider comes from the singleton, not from the
					// constructor.
					var timingProvider = TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider;

					var timeFrame = new TimeFrame(timestampNavigationStart, timestampFold);
					// The frame runs from navigation start to the fold stamp, and the provider
					// turns it into seconds. That seconds value, say 1.25, is what GetTimingMSec
					// is handed to make the stored count.
					destValue = BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(timeFrame).ToSeconds().Value);
				}
			}

			return destValue;
		}
	}
}
