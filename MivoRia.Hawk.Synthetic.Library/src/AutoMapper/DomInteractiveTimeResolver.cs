/*
 * Computes a page's DOM-interactive time as a nullable integer for an AutoMapper member mapping,
 * reading from a string-keyed metrics dictionary. The span between the navigation-start and
 * dom-interactive timestamps, converted by the injected ITimingProvider, takes priority. A stored
 * Milliseconds value is used only when a timestamp key is absent.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    internal class DomInteractiveTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int?>
    {
        protected ITimingProvider _timingProvider { get; private set; }

        public DomInteractiveTimeResolver(ITimingProvider timingProvider)
        {
            this._timingProvider = timingProvider;
        }

        public int? Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int? destinationMember, ResolutionContext context)
        {
            // Null marks an unavailable time here, unlike the doc-complete resolver, which returns
            // 0. A null source or dictionary, Invalid values or absent keys all leave it null.
            int? domInteractiveTime = default;

            if (source == null || sourceMember == null)
            {
                return domInteractiveTime;
            }

            Timestamp domInteractive = new Timestamp(0);
            Timestamp navStart = new Timestamp(0);

            Milliseconds domInteractiveMs;
            string agent30key="web-browser.results.page.metrics.dom-interactive.ms";
            // Both timestamp keys must be present to take this branch. If they are present but one
            // is Timestamp.Invalid, the result stays null and the millisecond key is not
            // consulted.
            if (sourceMember.TryGetValue<Timestamp>("common.results.page.metrics.timestamp.dom-interactive", out domInteractive)
                && sourceMember.TryGetValue<Timestamp>("common.results.page.metrics.timestamp.navigation-start", out navStart))
            {
                if (navStart != Timestamp.Invalid && domInteractive != Timestamp.Invalid)
                {
                    TimeFrame tf = new TimeFrame(navStart, domInteractive);
                    // The provider converts the span to seconds, and GetTimingMSec turns that
                    // seconds value into the integer result.
                    domInteractiveTime = BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(tf).ToSeconds().Value);
                }
            }
            else if (sourceMember.TryGetValue(agent30key, out domInteractiveMs)
                && domInteractiveMs != Milliseconds.Invalid)
            {
                // Reached only when a timestamp key is missing and the stored value is not
                // Milliseconds.Invalid.
                domInteractiveTime = (int)domInteractiveMs;
            }

            return domInteractiveTime;
        }
    }
}
