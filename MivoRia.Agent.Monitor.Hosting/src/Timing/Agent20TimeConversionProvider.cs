using System;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Timing
{
    /// <summary>
    /// Converts timestamps for a given clock frequency and UTC base; it cannot produce timestamps
    /// or time code itself.
    /// </summary>
    public class Agent20TimeConversionProvider : ITimingProvider
    {
        /// <summary>
        /// Use for Compatibility. Matches .NET Core
        /// </summary>
        private const decimal DateTimeTicksPerSecond = 10000000;

        /// <summary>
        /// Stopwatch Ticks used with HiResTimer. This is maintained for legacy Agent ONLY for
        /// QueryPerformanceCounter and QueryPerformanceFrequency interop calls.
        /// </summary>
        private long _StopwatchTicksPerSecondLong { get; set; }

        /// <summary>
        /// Stopwatch Ticks used with HiResTimer Decimal signature
        /// </summary>
        private decimal _StopwatchTicksPerSecondDecimal { get; set; }

        /// <summary>
        /// Stopwatch Ticks used with HiResTimer in Double signature
        /// </summary>
        private double _StopwatchTicksPerSecondDouble { get; set; }

        /// <summary>
        /// Time Clock UTC base value
        /// </summary>
        private DateTime _UtcTimeBase { get; }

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
            if (Timestamp.Invalid == timestamp) throw new ArgumentException("timestamp must be valid", "timestamp");

            // Example: with frequency 10,000,000 and timestamp 25,000,000, this adds 2.5 s, i.e.
            // 25,000,000 DateTime ticks, to the UTC base.
            var timestampTicksDecimal = (decimal)(long)timestamp;
            // Decimal avoids double rounding; dividing first keeps the product within range for
            // large tick counts.
            var deltaTimeTicksDecimal = (timestampTicksDecimal / _StopwatchTicksPerSecondDecimal) * DateTimeTicksPerSecond;
            return _UtcTimeBase.AddTicks((long)deltaTimeTicksDecimal);
        }

        public Timestamp ToTimestamp(DateTime absoluteTime)
        {
            if (DateTime.MinValue == absoluteTime) throw new ArgumentException("parameter cannot be MinValue", "absoluteTime");

            // Local times are converted to UTC first so the difference with the UTC base is
            // consistent.
            var deltaTimeTicks = (absoluteTime.ToUniversalTime() - _UtcTimeBase).Ticks;
            var deltaTimeTicksDecimal = (decimal)deltaTimeTicks;
            var timestampTicksDecimal = (deltaTimeTicksDecimal / DateTimeTicksPerSecond) * _StopwatchTicksPerSecondDecimal;
            return new Timestamp((long)timestampTicksDecimal);
        }

        public TimeMetric ToTimeMetric(TimeFrame timing)
        {
            if (timing.IsInvalid) throw new ArgumentException("Parameter is invalid TimeFrame", "timing");
            return new TimeMetric((timing.End - timing.Begin) / _StopwatchTicksPerSecondDouble);
        }

        /// <summary>
        /// The three frequency fields belong to each instance, so every instance keeps its own
        /// frequency.
        /// </summary>
        public Agent20TimeConversionProvider(DateTime utcTime, long frequency)
        {
            _UtcTimeBase = utcTime;

            _StopwatchTicksPerSecondLong = frequency;
            _StopwatchTicksPerSecondDecimal = frequency;      
            _StopwatchTicksPerSecondDouble = frequency;      
        }
    }
}
