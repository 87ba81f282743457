/*
 * Computes the title time in milliseconds from a dictionary of page metrics for AutoMapper. The
 * value is the span from the navigation-start timestamp to the title timestamp. The shared
 * container's time conversion provider converts that span to seconds, and
 * BaseWaterfallMetric.GetTimingMSec turns the seconds into milliseconds. Unlike the fold-time
 * resolver, a null input or a missing or invalid timestamp gives 0 rather than null, as the
 * destination is a non-nullable Int32.
 */
using System;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
   public class TitleTimeResolver : IMemberValueResolver<Object, Object, IReadOnlyDictionary<String, Object>, Int32>
   {
      public Int32 Resolve(Object source, Object destination, IReadOnlyDictionary<String, Object> sourceMember, Int32 destinationMember, ResolutionContext context)
      {
         // Zero doubles as the no-measurement value, so it cannot be told apart from a real zero
         // time.
         var retVal = 0;
         if (source == null
            || sourceMember == null)
         {
            return retVal;
         }

         Object titleTsObj = null;
         Object navStartObj = null;

         titleTsObj = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember,
            "common.results.page.metrics.timestamp.title");
         navStartObj = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember,
            "common.results.page.metrics.timestamp.navigation-start");
         if (titleTsObj != null
            && titleTsObj is Timestamp
            && (Timestamp)titleTsObj != Timestamp.Invalid
            && navStartObj != null
            && navStartObj is Timestamp)
         {
            var navStartTimestamp = (Timestamp)navStartObj;
            // Despite its name, this holds the title timestamp, which ends the frame below.
            var atfTimestamp = (Timestamp)titleTsObj;
            if (navStartTimestamp != Timestamp.Invalid && atfTimestamp != Timestamp.Invalid)
            {
               var timeFrame = new TimeFrame(navStartTimestamp, atfTimestamp);
               var timingProvider = TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider;
               retVal = BaseWaterfallMetric.GetTimingMSec(timingProvider.ToTimeMetric(timeFrame).ToSeconds().Value);
            }
         }

         return retVal;
      }
   }
}
