/*
 * Maps the navigation-start stamp from a flat metrics dictionary to a wall-clock DateTime through
 * the conversion provider in the shared singleton; unlike the span resolvers, it needs only one
 * stamp and returns a non-nullable value.
 */
#region using
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Collections.Generic;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
#endregion

using AutoMapperUtility = MivoRia.Hawk.Synthetic.Library.AutoMapper.AutoMapperUtility;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
	/// <summary>
	/// Gives the wall-clock time of navigation start. It returns default(DateTime) when the input
	/// is missing or Invalid.
	/// </summary>
	internal class PageActualRunTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, System.DateTime>
	{
		public System.DateTime Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, System.DateTime destinationMember, ResolutionContext context)
		{
			object timestampNavigationStartObj = null;
			// default(DateTime) equals DateTime.MinValue, and every failed check returns it
			// because the result cannot be null here.
			System.DateTime destValue = default(System.DateTime);

			if (source == null || sourceMember == null)
			{
				return destValue;
			}

			timestampNavigationStartObj = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember, "common.results.page.metrics.timestamp.navigation-start");

			if (timestampNavigationStartObj != null && timestampNavigationStartObj is Timestamp)
			{
				var timestampNavigationStart = (Timestamp)timestampNavigationStartObj;

				// An Invalid stamp is not converted and keeps the default.
				if (timestampNavigationStart != Timestamp.Invalid)
				{
					var timingProvider = TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider;

					// The provider alone decides how the agent stamp maps to a DateTime; nothing
					// here adjusts its result.
					destValue = timingProvider.ToDateTime(timestampNavigationStart);
				}
			}

			return destValue;
		}
	}
}
