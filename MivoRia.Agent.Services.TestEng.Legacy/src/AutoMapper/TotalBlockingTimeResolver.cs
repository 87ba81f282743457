/*
 * Reads the total-blocking-time metric from a result dictionary as a nullable int. A null source,
 * null dictionary, missing key or invalid value all give null.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    internal class TotalBlockingTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember, ResolutionContext context)
        {
            int? value = null;

            if (source == null || sourceMember == null)
                return value;

            // A missing key or Milliseconds.Invalid leaves value null, so blocking time that was
            // never measured is not reported as zero.
            if (sourceMember.TryGetValue("web-browser.results.page.metrics.total-blocking-time.ms", out Milliseconds totalBlockingTime) && totalBlockingTime != Milliseconds.Invalid)
                value = (int)totalBlockingTime;

            return value;
        }
    }
}
