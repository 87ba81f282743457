/*
 * Reads the time-to-interactive metric from a result dictionary as a nullable int. It gives null
 * when the source or dictionary is null, the key is missing, or the value is Milliseconds.Invalid.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    internal class TimeToInteractiveResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destMember, ResolutionContext context)
        {
            int? value = null;
            if (source == null || sourceMember == null)
                return value;
            // Checking for Invalid first keeps the sentinel from being cast into a real-looking
            // number. The int cast relies on Milliseconds' own explicit conversion.
            if(sourceMember.TryGetValue("web-browser.results.page.metrics.time-to-interactive.ms", out Milliseconds timeToInteractive) && timeToInteractive != Milliseconds.Invalid)
                value = (int)timeToInteractive;

            return value;
        }
    }
}
