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
    internal class DomContentLoadedTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {

        protected ITimingProvider _timingProvider { get; private set; }

        public DomContentLoadedTimeResolver(ITimingProvider timingProvider)
        {
            _timingProvider = timingProvider;
        }

        /// <summary>
        /// Resolver for the DomContentLoadedTime object
        /// (Used to convert session dictionary to millisecond and the destination member value)
        /// </summary>
        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember,
            ResolutionContext context)
        {
            // Null means no DOMContentLoaded time could be derived.
            int? value = null;

            if (source == null || sourceMember == null)
                return value;

            // Timestamps from navigation start come first; the ".ms" key is read only when either
            // timestamp key is missing.
            if (sourceMember.TryGetValue("common.results.page.metrics.timestamp.dom-content-loaded",
                    out Timestamp domConLoadedTime) &&  sourceMember.TryGetValue("common.results.page.metrics.timestamp.navigation-start",
                    out Timestamp navStartTime))
            {
                // Both keys present but either invalid leaves null, with no fallback to the
                // millisecond value.
                if (navStartTime != Timestamp.Invalid && domConLoadedTime != Timestamp.Invalid)
                {
                    TimeFrame frame = new TimeFrame(navStartTime, domConLoadedTime);
                    value = BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(frame).ToSeconds().Value);
                }
            }
            else if (sourceMember.TryGetValue("web-browser.results.page.metrics.dom-content-loaded.ms",
                    out Milliseconds msec))
            {
                if (msec != Milliseconds.Invalid)
                    value = (int)msec;
            }

            return value;
        }
    }
}
