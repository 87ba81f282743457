/*
 * Computes a page's document-complete time in whole milliseconds for an AutoMapper member mapping,
 * reading from a string-keyed metrics dictionary. It prefers the span between the navigation-start
 * and doc-complete timestamps, converted through the injected ITimingProvider. It falls back to a
 * stored Milliseconds value only when one of those timestamp keys is absent. A null source or
 * dictionary, invalid values or no usable key all yield 0.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    internal class DocCompleteTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, int>
    {
        /// <summary>
        /// Set once by the constructor and used only to turn the timestamp span into a time metric.
        /// </summary>
        protected ITimingProvider _timingProvider { get; private set; }

        public DocCompleteTimeResolver(ITimingProvider timingProvider)
        {
            this._timingProvider = timingProvider;
        }

        public int Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, int destinationMember, ResolutionContext context)
        {
            int docCompleteTime = 0;

            if (source == null || sourceMember == null)
            {
                return docCompleteTime;
            }

            Timestamp DocComplete = new Timestamp(0);
            Timestamp NavStart = new Timestamp(0);

            Milliseconds docCompleteMs;
            string agent30key="web-browser.results.page.metrics.doc-complete.ms";
            // The fallback key is read only when either timestamp key is missing. If both keys
            // exist but one holds Timestamp.Invalid, the result stays 0 and the millisecond value
            // is never tried.
            if (sourceMember.TryGetValue<Timestamp>("common.results.page.metrics.timestamp.doc-complete", out DocComplete)
                && sourceMember.TryGetValue<Timestamp>("common.results.page.metrics.timestamp.navigation-start", out NavStart))
            {
                if (NavStart != Timestamp.Invalid && DocComplete != Timestamp.Invalid)
                {
                    TimeFrame tf = new TimeFrame(NavStart, DocComplete);
                    // The provider converts the NavStart-to-DocComplete span to seconds, and
                    // GetTimingMSec turns that seconds value back into an integer.
                    docCompleteTime = BaseWaterfallMetric.GetTimingMSec(_timingProvider.ToTimeMetric(tf).ToSeconds().Value);
                }
            }
            else if (sourceMember.TryGetValue(agent30key, out docCompleteMs)
                && docCompleteMs != Milliseconds.Invalid)
            {
                docCompleteTime = (int)docCompleteMs;
            }

            return docCompleteTime;
        }
    }
}
