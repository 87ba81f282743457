/*
 * Converts between timestamps, time frames and millisecond durations by going through DateTime
 * values from an injected ITimingProvider. Durations for invalid or reversed inputs become zero,
 * and frames built from a duration never end before they begin. Dispose only drops the provider
 * reference, after which any conversion that reaches the provider throws.
 */
using System;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities
{
    internal class TimingConverter : ITimingConverter, IDisposable
    {
        public ITimingProvider TimingProvider { get; private set; }

        public TimingConverter(ITimingProvider timingProvider)
        {
            TimingProvider = timingProvider;
        }

        #region IDisposable
        public void Dispose()
        {
            TimingProvider = null; //Don't dispose, we don't own it, just release reference.
        }
        #endregion

        #region ITimingConverter
        public Milliseconds ToMilliseconds(Timestamp begin, Timestamp end)
        {
            // Equal, reversed or invalid timestamps give zero without calling the provider.
            if (end <= begin || begin == Timestamp.Invalid || end == Timestamp.Invalid)
            {
                return new Milliseconds(0);
            }

            var beginning = TimingProvider.ToDateTime(begin);
            // The int cast drops the fraction, so 1234.9 ms becomes 1234.
            return new Milliseconds((int)TimingProvider.ToDateTime(end).Subtract(beginning).TotalMilliseconds);
        }

        public Milliseconds ToMilliseconds(TimeFrame timeframe)
        {
            if (timeframe == TimeFrame.Invalid)
            {
                return new Milliseconds(0);
            }

            return ToMilliseconds(timeframe.Begin, timeframe.End);
        }

        public TimeFrame ToTimeFrame(Timestamp begin, Milliseconds milliseconds)
        {
            var beginning = TimingProvider.ToDateTime(begin);
            DateTime ending = beginning.AddMilliseconds((int)milliseconds);
            var ts = TimingProvider.ToTimestamp(ending);
            // If a negative duration puts the end before begin, the frame collapses to zero length
            // at begin.
            if(ts < begin)
            {
                ts = begin;
            }
            
            return new TimeFrame(begin, ts);
        }

        public TimeFrame ToTimeFrame(Timestamp begin, TimeFrame timeFrame)
        {
            // Reuses only the frame's length: a frame from 10 ms to 250 ms gives begin to begin
            // plus 240 ms, and an invalid frame gives a zero-length frame at begin.
            return ToTimeFrame(begin, ToMilliseconds(timeFrame));
        }
        #endregion
    }
}
