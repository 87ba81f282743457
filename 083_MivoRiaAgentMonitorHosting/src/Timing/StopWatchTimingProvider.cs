/*
 * Measures time with a Stopwatch started at construction and pairs it with the UTC time read at
 * that moment, so tick counts can be turned into absolute times. Timestamps are ticks elapsed
 * since construction. ToDateTime and ToTimestamp convert through that base at Stopwatch.Frequency,
 * and ToTimeMetric turns a tick span into seconds. SafeTimeExecution brackets a delegate with two
 * timestamps and returns any exception along with the frame, and TimeExecution rethrows that
 * exception.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Diagnostics;

namespace MivoRia.Agent.Monitor.Hosting.Timing
{
   public class StopWatchTimingProvider : ITimingProvider2, ITimingProviderInternal
	{
      private Stopwatch _StopWatch
      {
         get { return _timeBase.Item1; }
      }

      private DateTime _UtcTimeBase
      {
         get { return _timeBase.Item2; }
      }


      public Timestamp GetTimestamp()
      {
         return new Timestamp(_StopWatch.ElapsedTicks);
      }


      public TimeFrame TimeExecution(Action fn)
      {
         var (timing, exception) = SafeTimeExecution(fn);

         if (exception != null)
            throw exception;

         return timing;
      }


      public DateTime ToDateTime(Timestamp timestamp)
      {
         if (timestamp == Timestamp.Invalid)
            throw new ArgumentException("timestamp must be valid", "timestamp");

         // For example, at frequency 10,000,000, timestamp 25,000,000 is 2.5 s, which adds
         // 25,000,000 DateTime ticks to the UTC base.
         decimal ticks = ((decimal)timestamp / StopwatchTicksPerSecondDecimal) * DateTimeTicksPerSecond;

         return _UtcTimeBase.AddTicks((long)ticks);
      }


      public Timestamp ToTimestamp(DateTime absoluteTime)
      {
         if (absoluteTime == DateTime.MinValue)
            throw new ArgumentException("parameter cannot be MinValue", "absoluteTime");

         return new Timestamp((long)((((absoluteTime.ToUniversalTime() - _UtcTimeBase).Ticks) / DateTimeTicksPerSecond) * StopwatchTicksPerSecondDecimal));
      }


      public TimeMetric ToTimeMetric(TimeFrame timing)
      {
         if (timing.IsInvalid)
            throw new ArgumentException("Parameter is invalid TimeFrame", "timing");

         return new TimeMetric((timing.End - timing.Begin) / StopwatchTicksPerSecondDouble);
      }


      /// <summary>
      /// A null delegate throws before timing starts. The end timestamp is taken after the catch,
      /// so a delegate that throws still yields a frame covering its run up to the throw.
      /// </summary>
      public (TimeFrame, Exception) SafeTimeExecution(Action fn)
      {
         if (fn == null)
            throw new ArgumentNullException("fn");

         Exception exception = null;
         var timeBegin = GetTimestamp();

         try
         {
            fn();
         }
         catch (Exception ex)
         {
            exception = ex;
         }

         var result = new TimeFrame(timeBegin, GetTimestamp());

         return (result, exception);
      }

      /// <summary>
      /// These expose the clock frequency and UTC base, the same pair that
      /// Agent20TimeConversionProvider takes in its constructor.
      /// </summary>
      long ITimingProviderInternal.ClockFrequency
      {
         get
         {
            return StopwatchTicksPerSecondLong;
         }
      }

      DateTime ITimingProviderInternal.UtcTimeBase
      {
         get
         {
            return _UtcTimeBase;
         }
      }

      public StopWatchTimingProvider()
      {
         // Starting the stopwatch and reading UtcNow in one expression keeps the two bases close
         // together; timestamp 0 maps to this UTC time.
         _timeBase = Tuple.Create(Stopwatch.StartNew(), DateTime.UtcNow);
      }


      private readonly Tuple <Stopwatch, DateTime> _timeBase;

      private static readonly decimal DateTimeTicksPerSecond = 10000000;
      private static readonly long StopwatchTicksPerSecondLong = Stopwatch.Frequency;
      private static readonly decimal StopwatchTicksPerSecondDecimal = (decimal)StopwatchTicksPerSecondLong;
      private static readonly double StopwatchTicksPerSecondDouble = StopwatchTicksPerSecondLong;
      private static readonly Timestamp ZeroTimeStamp = new Timestamp(0);
   }

}
