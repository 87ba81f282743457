using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using MivoRia.Hawk.Synthetic.Library.Policies;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    /// <summary>
    /// Converts a particular value and adds it towards the target with the same member name. Each map value converter
    /// can only have one destination value mapping
    /// </summary>
    internal class FirstContentfulPaintTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        protected ITimingProvider _timingProvider { get; private set; }

        public FirstContentfulPaintTimeResolver(ITimingProvider timingProvider)
        {
            _timingProvider = timingProvider;
        }

        /// <summary>
        /// Resolver for the ContenfulPaintTime object
        /// (Used to convert session dictionary to millisecond and the destination member value)
        /// </summary>
        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember,
            ResolutionContext context)
        {
            // Null means no first contentful paint time was available.
            int? value = null;

            if (source == null || sourceMember == null)
                return value;


            // Timestamps are preferred; the ".ms" value is read only when either timestamp key is
            // absent.
            if (sourceMember.TryGetValue("common.results.page.metrics.timestamp.first-contentful-paint",
                    out Timestamp fcpTime) && sourceMember.TryGetValue("common.results.page.metrics.timestamp.navigation-start",
                    out Timestamp navStartTime))
            {
                // Present but invalid timestamps leave the result null without trying the
                // millisecond key.
                if (navStartTime != Timestamp.Invalid && fcpTime != Timestamp.Invalid)
                {
                    TimeFrame frame = new TimeFrame(navStartTime, fcpTime);
                    value = BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(frame).ToSeconds().Value);
                }
            }
            else if (sourceMember.TryGetValue("web-browser.results.page.metrics.first-contentful-paint.ms",
                    out Milliseconds msec))
            {
                if (msec != Milliseconds.Invalid)
                    value = (int)msec;
            }

            return value;
        }
    }
}
