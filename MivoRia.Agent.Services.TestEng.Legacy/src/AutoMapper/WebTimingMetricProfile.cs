/*
 * AutoMapper member value resolvers that turn a dictionary of page metrics, keyed by dotted metric
 * names, into waterfall timing and rendering fields. The four timing resolvers share one shape.
 * When both an event timestamp and the navigation-start timestamp are found, they build a
 * TimeFrame between them, convert it through the injected ITimingProvider to seconds, and hand
 * that to GetTimingMSec. They fall back to a precomputed millisecond value only when either
 * timestamp key is missing. The two float resolvers read one optional number each, and every
 * resolver returns its default when the source or the dictionary is null.
 */
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    /// <summary>
    /// Produces the document-complete time relative to navigation start as an int. The return type
    /// is non-nullable, so 0 stands alike for a null source, a missing or invalid value and a real
    /// zero.
    /// </summary>
    internal class DocCompleteTimeResolver : global::AutoMapper.IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int>
    {
        /// <summary>
        /// Set once in the constructor and used only on the timestamp path, to turn a TimeFrame
        /// into a time metric.
        /// </summary>
        protected ITimingProvider _timingProvider { get; private set; }

        public DocCompleteTimeResolver(ITimingProvider timingProvider)
        {
            _timingProvider = timingProvider;
        }

        public int Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int destinationMember, ResolutionContext context)
        {
            // Stays 0 whenever no branch below assigns a value.
            var result = 0;
            if (source is null ||
                sourceMember is null)
            {
                return result;
            }
            // Per NWS-33837, prefer to calculate all of the response page timings based on the timestamps relative to the navigation-start.
            if (sourceMember.TryGetValue("common.results.page.metrics.timestamp.doc-complete", out Agent.Domain.ValueTypes.Time.Timestamp docCompleteTimestamp) &&
                sourceMember.TryGetValue("common.results.page.metrics.timestamp.navigation-start", out Agent.Domain.ValueTypes.Time.Timestamp navigationStartTimestamp))
            {
                // If both timestamp keys are found but either is Invalid, the result stays 0,
                // because the doc-complete.ms fallback sits in the else branch. For example, an
                // Invalid navigation-start with a valid doc-complete gives 0 even when a
                // doc-complete.ms value exists.
                if (navigationStartTimestamp != Agent.Domain.ValueTypes.Time.Timestamp.Invalid &&
                    docCompleteTimestamp != Agent.Domain.ValueTypes.Time.Timestamp.Invalid)
                {
                    // The frame runs from navigation-start to doc-complete, so the result is the
                    // elapsed time since navigation began, not an absolute time.
                    Agent.Domain.ValueTypes.Time.TimeFrame tf = new Agent.Domain.ValueTypes.Time.TimeFrame(navigationStartTimestamp, docCompleteTimestamp);
                    // The provider turns the frame into a time metric, which is read in seconds;
                    // GetTimingMSec turns that seconds value into the int result.
                    result = Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(tf).ToSeconds().Value);
                }
            }
            else
            {
                // Reached only when either timestamp key is absent. For example, a doc-complete.ms
                // entry of 1234 yields 1234, while a missing key or an Invalid value leaves 0.
                if (sourceMember.TryGetValue("web-browser.results.page.metrics.doc-complete.ms", out Agent.Domain.ValueTypes.Time.Milliseconds scanDuration)
                    && scanDuration != Agent.Domain.ValueTypes.Time.Milliseconds.Invalid)
                {
                    result = (int)scanDuration;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Same two-step lookup for DOMContentLoaded, but with a nullable result, so missing or invalid
    /// data yields null instead of 0 and the destination can tell absence from zero.
    /// </summary>
    internal class DomContentLoadedTimeResolver : global::AutoMapper.IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        protected ITimingProvider _timingProvider { get; private set; }

        public DomContentLoadedTimeResolver(ITimingProvider timingProvider)
        {
            _timingProvider = timingProvider;
        }

        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember, ResolutionContext context)
        {
            // Here null, not 0, is the no-value result.
            int? result = null;
            if (source is null ||
                sourceMember is null)
            {
                return result;
            }
            if (sourceMember.TryGetValue("common.results.page.metrics.timestamp.dom-content-loaded", out Agent.Domain.ValueTypes.Time.Timestamp domContentLoadedTimestamp) &&
                sourceMember.TryGetValue("common.results.page.metrics.timestamp.navigation-start", out Agent.Domain.ValueTypes.Time.Timestamp navigationStartTimestamp))
            {
                // As with doc-complete, both timestamps present but either one Invalid returns
                // null without trying the dom-content-loaded.ms key.
                if (navigationStartTimestamp != Agent.Domain.ValueTypes.Time.Timestamp.Invalid &&
                    domContentLoadedTimestamp != Agent.Domain.ValueTypes.Time.Timestamp.Invalid)
                {
                    Agent.Domain.ValueTypes.Time.TimeFrame tf = new Agent.Domain.ValueTypes.Time.TimeFrame(navigationStartTimestamp, domContentLoadedTimestamp);
                    result = Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(tf).ToSeconds().Value);
                }
            }
            else
            {
                if (sourceMember.TryGetValue("web-browser.results.page.metrics.dom-content-loaded.ms", out Agent.Domain.ValueTypes.Time.Milliseconds scanDuration)
                    && scanDuration != Agent.Domain.ValueTypes.Time.Milliseconds.Invalid)
                {
                    result = (int)scanDuration;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Same lookup for dom-interactive, and nullable like the DOMContentLoaded resolver.
    /// </summary>
    internal class DomInteractiveTimeResolver : global::AutoMapper.IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        protected ITimingProvider _timingProvider { get; private set; }

        public DomInteractiveTimeResolver(ITimingProvider timingProvider)
        {
            _timingProvider = timingProvider;
        }

        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember, ResolutionContext context)
        {
            int? result = null;
            if (source is null ||
                sourceMember is null)
            {
                return result;
            }
            if (sourceMember.TryGetValue("common.results.page.metrics.timestamp.dom-interactive", out Agent.Domain.ValueTypes.Time.Timestamp domTimestamp) &&
                sourceMember.TryGetValue("common.results.page.metrics.timestamp.navigation-start", out Agent.Domain.ValueTypes.Time.Timestamp navigationStartTimestamp))
            {
                if (navigationStartTimestamp != Agent.Domain.ValueTypes.Time.Timestamp.Invalid &&
                    domTimestamp != Agent.Domain.ValueTypes.Time.Timestamp.Invalid)
                {
                    Agent.Domain.ValueTypes.Time.TimeFrame tf = new Agent.Domain.ValueTypes.Time.TimeFrame(navigationStartTimestamp, domTimestamp);
                    result = Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(tf).ToSeconds().Value);
                }
            }
            else
            {
                // Used only when a timestamp key is missing; a dom-interactive.ms entry of 850
                // gives 850, otherwise the result is null.
                if (sourceMember.TryGetValue("web-browser.results.page.metrics.dom-interactive.ms", out Agent.Domain.ValueTypes.Time.Milliseconds scanDuration)
                    && scanDuration != Agent.Domain.ValueTypes.Time.Milliseconds.Invalid)
                {
                    result = (int)scanDuration;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Same lookup for dom-time with a non-nullable result, so, as with doc-complete, unusable
    /// input gives 0.
    /// </summary>
    internal class DomTimeResolver : global::AutoMapper.IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int>
    {
        protected ITimingProvider _timingProvider { get; private set; }

        public DomTimeResolver(ITimingProvider timingProvider)
        {
            _timingProvider = timingProvider;
        }

        public int Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int destinationMember, ResolutionContext context)
        {
            var result = 0;
            if (source is null ||
                sourceMember is null)
            {
                return result;
            }
            if (sourceMember.TryGetValue("common.results.page.metrics.timestamp.dom-time", out Agent.Domain.ValueTypes.Time.Timestamp docTimestamp) &&
                sourceMember.TryGetValue("common.results.page.metrics.timestamp.navigation-start", out Agent.Domain.ValueTypes.Time.Timestamp navigationStartTimestamp))
            {
                if (navigationStartTimestamp != Agent.Domain.ValueTypes.Time.Timestamp.Invalid &&
                    docTimestamp != Agent.Domain.ValueTypes.Time.Timestamp.Invalid)
                {
                    Agent.Domain.ValueTypes.Time.TimeFrame tf = new Agent.Domain.ValueTypes.Time.TimeFrame(navigationStartTimestamp, docTimestamp);
                    result = Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(tf).ToSeconds().Value);
                }
            }
            else
            {
                if (sourceMember.TryGetValue("web-browser.results.page.metrics.dom-time.ms", out Agent.Domain.ValueTypes.Time.Milliseconds scanDuration)
                    && scanDuration != Agent.Domain.ValueTypes.Time.Milliseconds.Invalid)
                {
                    result = (int)scanDuration;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Reads the average frame rate directly, with no timestamp arithmetic. A missing key and a key
    /// holding null both give null.
    /// </summary>
    internal class AverageFramesPerSecondResolver : global::AutoMapper.IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, float?>
    {
        public float? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, float? destinationMember, ResolutionContext context)
        {
            float? value = null;

            if (source is null || sourceMember is null)
            {
                return value;
            }

            // The lookup is asked for float?, and the value is passed on with no Invalid check or
            // conversion.
            if (sourceMember.TryGetValue("web-browser.results.page.metrics.average-frames-per-second.float", out float? frameRateOptional))
            {
                value = frameRateOptional;
            }

            return value;
        }
    }

    /// <summary>
    /// Reads cumulative layout shift, stored as double?, and returns it as the float? the
    /// destination member takes.
    /// </summary>
    internal class CumulativeLayoutShiftResolver : global::AutoMapper.IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, float?>
    {
        public float? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, float? destinationMember, ResolutionContext context)
        {
            float? value = null;

            if (source is null || sourceMember is null)
            {
                return value;
            }

            if (sourceMember.TryGetValue("web-browser.results.page.metrics.cumulative-layout-shift.float", out double? clsOptional))
            {
                // A key that holds a null double? leaves the value null. Narrowing to float may
                // lose precision.
                value = (float?)clsOptional;    // float to mapper
            }

            return value;
        }
    }
}
