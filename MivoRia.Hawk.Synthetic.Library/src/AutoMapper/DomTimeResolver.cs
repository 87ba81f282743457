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
    internal class DomTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int>
    {
        protected ITimingProvider _timingProvider { get; private set; }

        public DomTimeResolver(ITimingProvider timingProvider)
        {
            _timingProvider = timingProvider;
        }

        /// <summary>
        /// Resolver for the Dom load time object
        /// (Used to convert session dictionary to millisecond and the destination member value)
        /// </summary>
        public int Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int destinationMember,
            ResolutionContext context)
        {
            // Unlike the other page timing resolvers, a missing DOM time gives 0 rather than null.
            int value = 0;

            if (source == null || sourceMember == null)
                return value;

            // Timestamps relative to navigation start are preferred; the ready-made millisecond
            // value is used only when either timestamp key is missing.
            if (sourceMember.TryGetValue("common.results.page.metrics.timestamp.dom-time",
                    out Timestamp domLoadedTime) && sourceMember.TryGetValue("common.results.page.metrics.timestamp.navigation-start",
                    out Timestamp navStartTime))
            {
                // If both keys are present but one is invalid, the millisecond fallback is not
                // tried and 0 is returned.
                if (navStartTime != Timestamp.Invalid && domLoadedTime != Timestamp.Invalid)
                {
                    TimeFrame frame = new TimeFrame(navStartTime, domLoadedTime);
                    value = BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(frame).ToSeconds().Value);
                }
            }
            else if (sourceMember.TryGetValue("web-browser.results.page.metrics.dom-time.ms",
                    out Milliseconds msec))
            {
                if (msec != Milliseconds.Invalid)
                    value = (int)msec;
            }

            return value;
        }
    }
}
