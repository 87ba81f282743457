using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using MivoRia.Hawk.Synthetic.Library.Policies;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    /// <summary>
    /// Converts a particular value and adds it towards the target with the same member name. Each map value converter
    /// can only have one destination value mapping
    /// </summary>
    internal class VisuallyCompleteTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        /// <summary>
        /// Kept for parity with the other resolvers; this resolver never reads it.
        /// </summary>
        protected ITimingProvider _timingProvider { get; private set; }

        public VisuallyCompleteTimeResolver(ITimingProvider timingProvider)
        {
            _timingProvider = timingProvider;
        }

        /// <summary>
        /// Resolver for the visually complete time object
        /// (Used to convert session dictionary to millisecond and the destination member value)
        /// </summary>
        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember,
            ResolutionContext context)
        {
            // Null means the metric was absent or invalid.
            int? value = null;

            if (source == null || sourceMember == null)
                return value;

            // Only the ready-made millisecond value is used; there is no timestamp-based path for
            // this metric.
            if (sourceMember.TryGetValue("web-browser.results.page.metrics.visually-complete.ms",
                    out Milliseconds msec))
            {
                if (msec != Milliseconds.Invalid)
                    value = (int)msec;
            }

            return value;
        }
    }
}
