/*
 * Converts time frames to whole milliseconds and timestamps to DateTime values through a time
 * conversion provider taken from the shared container.
 */
using System;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
   public class TimeFrameResolver : IMemberValueResolver<Object, Object, TimeFrame, Int32>
   {
      /// <summary>
      /// Virtual, so a derived class can supply another provider to both conversions.
      /// </summary>
      protected virtual ITimingProvider _TimeConversionProvider =>
         TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider;

      public Int32 Resolve(Object source, Object destination, TimeFrame sourceMember, Int32 destinationMember, ResolutionContext context)
      {
         return Resolve(sourceMember);
      }

      public Int32 Resolve(TimeFrame sourceMember)
      {
         // An invalid frame maps to 0 without consulting the provider.
         if (sourceMember.IsInvalid)
         {
            return 0;
         }

         var seconds = _TimeConversionProvider.ToTimeMetric(sourceMember).ToSeconds().Value;

         return BaseWaterfallMetric.GetTimingMSec(seconds);
      }

      public DateTime ToDateTime(Timestamp timestamp)
      {
         // An invalid timestamp maps to DateTime.MinValue instead of being converted.
         if (timestamp == Timestamp.Invalid)
         {
            return DateTime.MinValue;
         }
         return _TimeConversionProvider.ToDateTime(timestamp);
      }
   }
}
