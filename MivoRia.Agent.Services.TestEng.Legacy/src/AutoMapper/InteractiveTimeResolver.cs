/*
 * Turns the dom-interactive and navigation-start stamps from a flat metrics dictionary into a
 * millisecond span, in the same steps as FoldTimeResolver; only the dictionary is read, and source
 * is checked just for null.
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
	/// Gives the DOM interactive time in milliseconds, measured from navigation start. A missing or
	/// Invalid timestamp gives null.
	/// </summary>
	internal class InteractiveTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
	{
		public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember, ResolutionContext context)
		{
			int? destValue = null;

			// Returns null, not zero, when the source or the dictionary is null.
			if (source == null || sourceMember == null)
			{
				return destValue;
			}

			object timestampInteractiveObj = null;
			object timestampNavigationStartObj = null;

			timestampInteractiveObj = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember, "common.results.page.metrics.timestamp.dom-interactive");
			timestampNavigationStartObj = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember, "common.results.page.metrics.timestamp.navigation-start");

			// Both lookups must yield Timestamp instances; any other result, null included, ends
			// with null.
			if (timestampInteractiveObj != null && timestampInteractiveObj is Timestamp
			 && timestampNavigationStartObj != null && timestampNavigationStartObj is Timestamp)
			{
				var timestampInteractive = (Timestamp)timestampInteractiveObj;
				var timestampNavigationStart = (Timestamp)timestampNavigationStartObj;

				if ((timestampNavigationStart != Timestamp.Invalid) && (timestampInteractive != Timestamp.Invalid))
				{
					// The provider is read from the singleton on each call, so the singleton must
					// hold it before mapping runs.
					var timingProvider = TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider;

					var timeFrame = new TimeFrame(timestampNavigationStart, timestampInteractive);
					// The provider gives seconds for the span from navigation start to the
					// interactive stamp, say 0.8. That value is handed to GetTimingMSec, whose
					// result becomes the int value.
					destValue = BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(timeFrame).ToSeconds().Value);
				}
			}

			return destValue;
		}
	}
}
