/*
 * Computes the above-the-fold time in milliseconds from a dictionary of page metrics for
 * AutoMapper. It reads the navigation-start and above-the-fold timestamps and builds a time frame
 * between them. The shared container's time conversion provider gives the frame's length in
 * seconds, and BaseWaterfallMetric.GetTimingMSec turns that into milliseconds. A null source or
 * member, or a missing or invalid timestamp, leaves the result null instead of a number.
 */
using System;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
   public class FoldTimeResolver : IMemberValueResolver<Object, Object, IReadOnlyDictionary<String, Object>, Int32?>
   {
      public Int32? Resolve(Object source, Object destination, IReadOnlyDictionary<String, Object> sourceMember, Int32? destinationMember, ResolutionContext context)
      {
         var retVal = (Int32?)null;
         if (source == null
            || sourceMember == null)
         {
            return retVal;
         }

         Object atfObj = null;
         Object navStartObj = null;

         atfObj = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember,
            "common.results.page.metrics.timestamp.above-the-fold");
         navStartObj = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember,
            "common.results.page.metrics.timestamp.navigation-start");
         if (atfObj != null
            && atfObj is Timestamp
            && (Timestamp)atfObj != Timestamp.Invalid
            && navStartObj != null
            && navStartObj is Timestamp)
         {
            var navStartTimestamp = (Timestamp)navStartObj;
            var atfTimestamp = (Timestamp)atfObj;
            if (navStartTimestamp != Timestamp.Invalid
               && atfTimestamp != Timestamp.Invalid)
            {
               var timingProvider = TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider;
               // The frame runs from navigation start to above the fold, so the time is measured
               // from page navigation.
               var timeFrame = new TimeFrame(navStartTimestamp, atfTimestamp);
               retVal = BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(timeFrame).ToSeconds().Value);
            }
         }

         return retVal;
      }
   }
}
