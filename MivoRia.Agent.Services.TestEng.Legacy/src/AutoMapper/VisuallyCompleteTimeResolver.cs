/*
 * Reads the visually-complete metric from a result dictionary as a nullable int. The timing
 * provider is passed in through the constructor rather than fetched from the singleton.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    internal class VisuallyCompleteTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        protected ITimingProvider _timingProvider { get; private set; }

        public VisuallyCompleteTimeResolver(ITimingProvider timingProvider)
        {
            _timingProvider = timingProvider;
        }

        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember, ResolutionContext context)
        {
            int? value = null;
            // A null source or dictionary gives null, so the metric is reported as absent rather
            // than zero.
            if (source == null || sourceMember == null)
                return value;

            // The value is read as Milliseconds. An absent key or the Invalid sentinel leaves the
            // result null, and only a real measurement is cast to int.
            if (sourceMember.TryGetValue("web-browser.results.page.metrics.visually-complete.ms", out Milliseconds visuallyComplete) && visuallyComplete != Milliseconds.Invalid)
            {
                value = (int)visuallyComplete;
            }

            return value;
        }
    }
}
