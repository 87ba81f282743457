using System;

using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    interface ITimingConverter : IDisposable
    {
        /// <summary>
        /// Gets the time spent between two timestamps (with milliseconds precision).
        /// Start should be always earlier than end (according to UTC).
        /// </summary>
        Milliseconds ToMilliseconds(Timestamp begin, Timestamp end);

        /// <summary>
        /// Gets the milliseconds per given TimeFrame structure.
        /// </summary>
        Milliseconds ToMilliseconds(TimeFrame timeframe);

        /// <summary>
        /// Gets the TimeFrame structure according to given arguments.
        /// </summary>
        TimeFrame ToTimeFrame(Timestamp begin, Milliseconds milliseconds);

        /// <summary>
        /// Gets the <see cref="TimeFrame"/> structure according to given arguments.
        /// </summary>
        TimeFrame ToTimeFrame(Timestamp begin, TimeFrame timeFrame);
    }
}
