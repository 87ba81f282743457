/*
 * Maps the navigation-start timestamp from a page metrics dictionary to an absolute DateTime. The
 * value is fetched as an object and type-checked, then converted by a time conversion provider
 * taken from TemporaryManualContainerSingleton rather than one passed in. A null input, a missing
 * or non-Timestamp value, or Timestamp.Invalid all leave the result as default(DateTime), which is
 * DateTime.MinValue.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    public class PageActualRunTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, DateTime>
    {
        public DateTime Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, DateTime destinationMember, ResolutionContext context)
        {
            DateTime actualDateTime = default;
            object objNavStart = null;
            const string key = "common.results.page.metrics.timestamp.navigation-start";

            if (source == null || sourceMember == null) { return actualDateTime; }

            objNavStart = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember, key);
            if (objNavStart != null && objNavStart is Timestamp)
            {
                Timestamp timestamp = (Timestamp)objNavStart;
                if (timestamp != Timestamp.Invalid)
                {
                    // The provider is looked up on every call, so the singleton must be populated
                    // before any mapping runs.
                    ITimingProvider _timingProvider = TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider;
                    actualDateTime = _timingProvider.ToDateTime(timestamp);
                }
            }
            return actualDateTime;
        }
    }
}
