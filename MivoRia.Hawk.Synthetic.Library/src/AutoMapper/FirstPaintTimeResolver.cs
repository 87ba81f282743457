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
    internal class FirstPaintTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        protected ITimingProvider _timingProvider { get; private set; }

        public FirstPaintTimeResolver(ITimingProvider timingProvider)
        {
            _timingProvider = timingProvider;
        }

        /// <summary>
        /// Resolver for first paint time object
        /// (Used to convert session dictionary to millisecond and the destination member value)
        /// </summary>
        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember,
            ResolutionContext context)
        {
            // Null means no first paint time was available.
            int? value = null;

            if (source == null || sourceMember == null)
                return value;


            // The navigation-start frame wins when both timestamps exist; the ".ms" key is only a
            // fallback for missing keys.
            if (sourceMember.TryGetValue("common.results.page.metrics.timestamp.first-paint",
                    out Timestamp fpTime) && sourceMember.TryGetValue("common.results.page.metrics.timestamp.navigation-start",
                    out Timestamp navStartTime))
            {
                // An invalid timestamp with both keys present yields null; the millisecond key is
                // then not consulted.
                if (navStartTime != Timestamp.Invalid && fpTime != Timestamp.Invalid)
                {
                    TimeFrame frame = new TimeFrame(navStartTime, fpTime);
                    value = BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(frame).ToSeconds().Value);
                }
            }
            else if (sourceMember.TryGetValue("web-browser.results.page.metrics.first-paint.ms",
                    out Milliseconds msec))
            {
                if (msec != Milliseconds.Invalid)
                    value = (int)msec;
            }

            return value;
        }
    }
}
