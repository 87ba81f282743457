/*
 * Measures elapsed time with one Stopwatch started at construction and converts between its tick
 * counts, UTC DateTime values and seconds. A Timestamp is the raw Stopwatch tick count since
 * construction. Conversions anchor that count to the UTC time captured when the Stopwatch was
 * started, so timestamps from different instances are not comparable. SafeTimeExecution wraps an
 * action between two timestamps and returns its error instead of throwing. TimeExecution builds on
 * it and rethrows.
 */
using System;
using System.Diagnostics;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Timing
{
    public class StopWatchTimingProvider : ITimingProvider2, ITimingProviderInternal
    {
        /// <summary>
        /// Use for Compatibility. Matches .NET Core
        /// </summary>
        private const decimal DateTimeTicksPerSecond = 10000000;

        /// <summary>
        /// Stopwatch Ticks used with HiResTimer. This is maintained for legacy Agent ONLY for
        /// QueryPerformance* interop calls.
        /// </summary>
        private static readonly long StopwatchTicksPerSecondLong = Stopwatch.Frequency;

        /// <summary>
        /// Stopwatch Ticks used with HiResTimer Decimal signature
        /// </summary>
        private static readonly decimal StopwatchTicksPerSecondDecimal = StopwatchTicksPerSecondLong;

        /// <summary>
        /// Stopwatch Ticks used with HiResTimer in Double signature
        /// </summary>
        private static readonly double StopwatchTicksPerSecondDouble = StopwatchTicksPerSecondLong;
        
        private static readonly Timestamp ZeroTimeStamp = new Timestamp(0);

        /// <summary>
        /// Keeps the Stopwatch and its UTC start time together, so every conversion measures from
        /// the same origin. It is readonly and is created only in the constructor.
        /// </summary>
        private readonly Tuple<Stopwatch, DateTime> _timeBase;
        private Stopwatch _StopWatch { get => _timeBase.Item1; }
        private DateTime _UtcTimeBase { get => _timeBase.Item2; }
        public StopWatchTimingProvider()
        {
            _timeBase = Tuple.Create(Stopwatch.StartNew(), DateTime.UtcNow);
        }
        
        public Timestamp GetTimestamp()
        {
            // The count starts at zero when the instance is built and only grows, so later calls
            // never return smaller values.
            return new Timestamp(_StopWatch.ElapsedTicks);
        }

        /// <inheritdoc cref="SafeTimeExecution"/>
        public TimeFrame TimeExecution(Action fn)
        {
            var result = SafeTimeExecution(fn);
            if (null != result.Item2) throw result.Item2;
            return result.Item1;
        }

        public DateTime ToDateTime(Timestamp timestamp)
        {
            if (Timestamp.Invalid == timestamp) throw new ArgumentException("timestamp must be valid", nameof(timestamp));

            var timestampTicksDecimal = (decimal)(long)timestamp;
            // The ticks are divided by the frequency to give seconds, then scaled to DateTime
            // ticks. For example, at a frequency of 3,000,000, a timestamp of 6,000,000 is 2
            // seconds, or 20,000,000 ticks after the base. The result is truncated by the long
            // cast.
            var deltaTimeTicksDecimal = (timestampTicksDecimal / StopwatchTicksPerSecondDecimal) * DateTimeTicksPerSecond;
            return _UtcTimeBase.AddTicks((long)deltaTimeTicksDecimal);
        }

        public Timestamp ToTimestamp(DateTime absoluteTime)
        {
            if (DateTime.MinValue == absoluteTime) throw new ArgumentException("parameter cannot be MinValue", nameof(absoluteTime));

            // Local times are first converted to UTC. A time before construction gives a negative
            // delta and therefore a negative timestamp.
            var deltaTimeTicks = (absoluteTime.ToUniversalTime() - _UtcTimeBase).Ticks;
            var deltaTimeTicksDecimal = (decimal)deltaTimeTicks;
            var timestampTicksDecimal = (deltaTimeTicksDecimal / DateTimeTicksPerSecond) * StopwatchTicksPerSecondDecimal;
            return new Timestamp((long)timestampTicksDecimal);
        }

        public TimeMetric ToTimeMetric(TimeFrame timing)
        {
            if (timing.IsInvalid) throw new ArgumentException("Parameter is invalid TimeFrame", nameof(timing));
            // The tick difference over the frequency gives seconds. For example, 1,500,000 ticks
            // at 3,000,000 per second gives 0.5.
            return new TimeMetric((timing.End - timing.Begin) / StopwatchTicksPerSecondDouble);
        }

        /// <inheritdoc cref="ITimingProvider2.SafeTimeExecution"/>
        public (TimeFrame, Exception) SafeTimeExecution(Action fn)
        {
            // A null action throws at once rather than being returned in the tuple.
            if (null == fn) throw new ArgumentNullException(nameof(fn));

            Exception exception = null;

            var begin = GetTimestamp();
            try
            {
                fn.Invoke();
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            // The end timestamp is taken even when the action failed, so the returned frame also
            // covers failed runs.
            var timeframe = new TimeFrame(begin, GetTimestamp());
            return (timeframe, exception);
        }

        // Internal property
        long ITimingProviderInternal.ClockFrequency => StopwatchTicksPerSecondLong;

        // Internal property
        DateTime ITimingProviderInternal.UtcTimeBase => _UtcTimeBase;
    }
}
