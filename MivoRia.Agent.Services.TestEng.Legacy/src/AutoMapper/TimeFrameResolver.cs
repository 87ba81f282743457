/*
 * Turns time frames into integer timings and timestamps into DateTime values. Both conversions use
 * the timing provider from the shared container singleton. Invalid inputs map to 0 or
 * DateTime.MinValue.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    public class TimeFrameResolver : IMemberValueResolver<object, object, TimeFrame, int>
    {
        /// <summary>
        /// Virtual so a subclass can supply another provider. Each read goes to the singleton
        /// again, so nothing is cached here.
        /// </summary>
        protected virtual ITimingProvider _TimeConversionProvider
        {
            get
            {
                return TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider;
            }
        }

        public int Resolve(object source, object destination, TimeFrame sourceMember, int destinationMember, ResolutionContext context)
        {
            return Resolve(sourceMember);
        }

        /// <summary>
        /// Lets callers outside AutoMapper reuse the same conversion. The frame goes through the
        /// provider, is taken in seconds, and the seconds go to GetTimingMSec.
        /// </summary>
        public int Resolve(TimeFrame sourceMember)
        {
            if (sourceMember.IsInvalid)
                return 0;

            return BaseWaterfallMetric.GetTimingMSec(_TimeConversionProvider.ToTimeMetric(sourceMember).ToSeconds().Value);
        }

        public DateTime ToDateTime(Timestamp timestamp)
        {
            // An invalid timestamp never reaches the provider. It becomes DateTime.MinValue
            // instead.
            if (timestamp == Timestamp.Invalid)
                return DateTime.MinValue;

            return _TimeConversionProvider.ToDateTime(timestamp);
        }
    }
}
