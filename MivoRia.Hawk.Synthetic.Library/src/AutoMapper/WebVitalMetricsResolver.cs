/*
 * Five AutoMapper member resolvers each pull one page performance metric from a string-keyed
 * metrics dictionary and return it as a nullable number. They share one pattern: a null source or
 * dictionary gives null, a missing key gives null, and otherwise the stored value is passed
 * through. The frame-rate and layout-shift resolvers read floating values. The paint,
 * interactivity and blocking-time resolvers read a Milliseconds value, reject Milliseconds.Invalid
 * and cast it to int. None of them look at the destination, the context or the incoming
 * destination member.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    internal class AverageFramesPerSecondResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, float?>
    {
        public float? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, float? destinationMember, ResolutionContext context)
        {
            float? fps = default;

            if (source == null || sourceMember == null)
            {
                return fps;
            }

            float? afps;
            string agent20key="web-browser.results.page.metrics.average-frames-per-second.float";
            // The value is read as float? and returned as is. Unlike the Milliseconds-based
            // resolvers, no Invalid sentinel is checked.
            if (sourceMember.TryGetValue<float?>(agent20key, out afps))
            {
                fps = afps;
            }

            return fps;
        }
    }

    internal class CumulativeLayoutShiftResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, float?>
    {
        public float? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, float? destinationMember, ResolutionContext context)
        {
            float? cls = default;

            if (source == null || sourceMember == null)
            {
                return cls;
            }

            double? clsValue;
            string agent20key="web-browser.results.page.metrics.cumulative-layout-shift.float";
            // The value is stored as double?, so narrowing it to float can drop precision beyond
            // what float holds.
            if (sourceMember.TryGetValue<double?>(agent20key, out clsValue))
            {
                // The key can be present with a null value, in which case the result stays null.
                cls = (float?)clsValue;
            }

            return cls;
        }
    }

    internal class LargestContentfulPaintResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember, ResolutionContext context)
        {
            int? lcp = default;

            if (source == null || sourceMember == null)
            {
                return lcp;
            }

            Milliseconds lcpMs;
            string agent30key = "web-browser.results.page.metrics.largest-contentful-paint.ms";
            // A present key that holds Milliseconds.Invalid fails the second condition and still
            // yields null.
            if (sourceMember.TryGetValue<Milliseconds>(agent30key, out lcpMs) && lcpMs != Milliseconds.Invalid)
            {
                lcp = (int)lcpMs;
            }

            return lcp;
        }
    }

    internal class TimeToInteractiveResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destMember, ResolutionContext context)
        {
            int? tti = default;

            if (source == null || sourceMember == null)
            {
                return tti;
            }

            Milliseconds ttiMs;
            string agent30key = "web-browser.results.page.metrics.time-to-interactive.ms";
            // Follows the same rule as the paint resolver: only a present, non-Invalid
            // Milliseconds value is converted.
            if (sourceMember.TryGetValue<Milliseconds>(agent30key, out ttiMs) && ttiMs != Milliseconds.Invalid)
            {
                tti = (int)ttiMs;
            }

            return tti;
        }
    }

    internal class TotalBlockingTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember, ResolutionContext context)
        {
            int? tbt = default;

            if (source == null || sourceMember == null)
            {
                return tbt;
            }

            Milliseconds tbtMs;
            string agent30key = "web-browser.results.page.metrics.total-blocking-time.ms";
            // If the key is absent or the value is Invalid, tbt keeps its default of null rather
            // than becoming 0.
            if (sourceMember.TryGetValue<Milliseconds>(agent30key, out tbtMs) && tbtMs != Milliseconds.Invalid)
            {
                tbt = (int)tbtMs;
            }

            return tbt;
        }
    }
}
