/*
 * Turns a start timestamp plus a duration into a time frame through the supplied timing provider.
 * Dispose only drops the provider reference, after which ToTimeFrame cannot run.
 */
using System;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal class TimingUtility : IDisposable
    {
        public ITimingProvider TimingProvider { get; private set; }

        public TimingUtility(ITimingProvider timingProvider)
        {
            TimingProvider = timingProvider;
        }

        public void Dispose()
        {
            TimingProvider = null;
        }

        public TimeFrame ToTimeFrame(Timestamp begin, Milliseconds milliseconds)
        {
            var beginDateTime = TimingProvider.ToDateTime(begin);
            var endDateTime = beginDateTime.AddMilliseconds((int)(long)milliseconds);
            var end = TimingProvider.ToTimestamp(endDateTime);

            // Clamps the end so the frame never ends before it begins. For example, a negative
            // duration yields a zero-length frame at begin.
            if ((long)end < (long)begin)
            {
                end = begin;
            }

            return new TimeFrame(begin, end);
        }
    }
}
