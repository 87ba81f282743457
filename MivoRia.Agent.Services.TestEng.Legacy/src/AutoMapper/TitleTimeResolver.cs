/*
 * Computes the time from navigation start to the title timestamp as an integer. It builds a
 * TimeFrame from the two dictionary timestamps and converts it with the container's timing
 * provider, the same path TimeFrameResolver uses. Missing or invalid data gives 0, not null.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System.Collections.Generic;

using AutoMapperUtility = MivoRia.Hawk.Synthetic.Library.AutoMapper.AutoMapperUtility;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    internal class TitleTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int>
    {
        public int Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int destinationMember, ResolutionContext context)
        {
            int value = 0;
            if (source == null || sourceMember == null)
                return value;

            // The helper returns object, so the values are checked by pattern matching below and
            // not cast directly.
            object resultTimestamp = null;
            object startTimestamp = null;

            resultTimestamp = 
                AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>
                    (sourceMember, "common.results.page.metrics.timestamp.title");

            startTimestamp =
                AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>
                    (sourceMember, "common.results.page.metrics.timestamp.navigation-start");

            // The pattern match fails when the helper returns anything other than a boxed
            // Timestamp, such as null for a missing key, and the result stays 0.
            if (resultTimestamp is Timestamp resultTimestampValue && resultTimestampValue != Timestamp.Invalid &&
                startTimestamp is Timestamp startTimestampValue)
            {
                if (startTimestampValue != Timestamp.Invalid && resultTimestampValue != Timestamp.Invalid)
                {
                    // Start comes first and title second, so the frame runs from navigation start
                    // to the title.
                    TimeFrame timeFrame = new TimeFrame(startTimestampValue, resultTimestampValue);

                    ITimingProvider timingProvider = TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider;
                    // The provider is fetched here on each call. The frame goes through the
                    // provider, is taken in seconds, and GetTimingMSec turns that into the
                    // returned int.
                    value = BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(timeFrame).ToSeconds().Value);

                }

            }
            
            return value;
        }
    }
}
