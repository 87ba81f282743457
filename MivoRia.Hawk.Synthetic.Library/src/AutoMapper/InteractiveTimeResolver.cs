/*
 * Computes the DOM-interactive time in milliseconds from two page timestamps in a metric
 * dictionary, as an AutoMapper member resolver. It reads the navigation-start and dom-interactive
 * timestamps and builds a time frame between them. It converts that frame through the shared
 * timing provider to seconds and then to an int of milliseconds. It returns null when the source
 * or dictionary is null, when either timestamp is absent or not a Timestamp, or when either equals
 * Timestamp.Invalid.
 */
using AutoMapper;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{    
    public class InteractiveTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        #region Type Conversion

        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember, ResolutionContext context)
        {
            int? result = null;
            if (source == null || sourceMember == null)
            {
                return result;
            }

            object domInteractiveTimestampObj = null;
            object navigationStartTimestampObj = null;

            domInteractiveTimestampObj = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember, "common.results.page.metrics.timestamp.dom-interactive");
            navigationStartTimestampObj = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember, "common.results.page.metrics.timestamp.navigation-start");
            // The type tests guard the casts below, so a value of another type under either key
            // gives null instead of an exception.
            if ((domInteractiveTimestampObj != null && domInteractiveTimestampObj is Timestamp) && (navigationStartTimestampObj != null && navigationStartTimestampObj is Timestamp))
            {
                Timestamp navigationStartTimestamp = (Timestamp)navigationStartTimestampObj;
                Timestamp domInteractiveTimestamp = (Timestamp)domInteractiveTimestampObj;
                if (navigationStartTimestamp != Timestamp.Invalid && domInteractiveTimestamp != Timestamp.Invalid)
                {
                    // The timing provider comes from the shared container singleton, so that
                    // container has to be populated before mapping runs.
                    var timingProvider = TemporaryManualContainerSingleton.Instance.TimingProvider;
                    var navigationStartedFrameTimestamp = new TimeFrame(navigationStartTimestamp, domInteractiveTimestamp);
                    // The frame starts at navigation start and ends at DOM interactive, so the
                    // result is the length of that interval. GetTimingMSec turns the seconds value
                    // into the int returned here.
                    result = BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(navigationStartedFrameTimestamp).ToSeconds().Value);
                }
            }
            return result;
        }

        #endregion

    }
}
