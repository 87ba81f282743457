/*
 * Converts between stopwatch-tick timestamps, UTC DateTime values and elapsed seconds, using a UTC
 * base and tick frequency given to the constructor rather than a running clock. It cannot take
 * time readings itself: GetTimestamp and TimeExecution throw NotSupportedException.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;

namespace MivoRia.Agent.Monitor.Hosting.Timing
{
	public class Agent20TimeConversionProvider : ITimingProvider
   {
      private DateTime _UtcTimeBase { get; }
      /// <summary>
      /// These are set by the constructor, so each instance keeps the frequency
      /// it was created with.
      /// </summary>
      private long _StopwatchTicksPerSecondLong { get; set; }
      private decimal _StopwatchTicksPerSecondDecimal { get; set; }
      private double _StopwatchTicksPerSecondDouble { get; set; }

      public Timestamp GetTimestamp()
      {
         throw new NotSupportedException();
      }

      public TimeFrame TimeExecution(Action fn)
      {
         throw new NotSupportedException();
      }


      public DateTime ToDateTime(Timestamp timestamp)
      {
         if (timestamp == Timestamp.Invalid)
            throw new ArgumentException("timestamp must be valid", "timestamp");

         decimal ticks = ((decimal)timestamp / _StopwatchTicksPerSecondDecimal) * DateTimeTicksPerSecond;

         return _UtcTimeBase.AddTicks((long)ticks);
      }


      public Timestamp ToTimestamp(DateTime absoluteTime)
      {
         if (absoluteTime == DateTime.MinValue)
            throw new ArgumentException("parameter cannot be MinValue", "absoluteTime");

         // For example, at frequency 3,000,000 a time 1.5 s after the base is 15,000,000 DateTime
         // ticks; divided by 10,000,000 that is 1.5, and 1.5 × 3,000,000 gives timestamp
         // 4,500,000. ToDateTime reverses this. Decimal arithmetic keeps the fraction until the
         // final cast truncates it.
         return new Timestamp((long)((((absoluteTime.ToUniversalTime() - _UtcTimeBase).Ticks) / DateTimeTicksPerSecond) * _StopwatchTicksPerSecondDecimal));
      }


      public TimeMetric ToTimeMetric(TimeFrame timing)
      {
         if (timing.IsInvalid)
            throw new ArgumentException("Parameter is invalid TimeFrame", "timing");

         // The tick span divided by ticks per second gives seconds: 4,500,000 ticks at 3,000,000
         // per second is 1.5.
         return new TimeMetric((timing.End - timing.Begin) / _StopwatchTicksPerSecondDouble);
      }

      //Needed Utc offset here to convert UTC DateTime values into Stopwatch.ElapsedTicks values.
      public Agent20TimeConversionProvider(DateTime utcTime,long frequency)
      {
         _UtcTimeBase = utcTime;
         _StopwatchTicksPerSecondLong = frequency;
         _StopwatchTicksPerSecondDecimal = frequency;
         _StopwatchTicksPerSecondDouble = frequency;
      }

      private static readonly decimal DateTimeTicksPerSecond = 10000000;
   }
}
