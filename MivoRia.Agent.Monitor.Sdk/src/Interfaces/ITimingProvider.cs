using System;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    /// <summary>
    /// The host's clock: timestamps in clock ticks, timed execution, and conversions to wall time
    /// and to seconds.
    /// </summary>
    public interface ITimingProvider
    {
        Timestamp GetTimestamp();

        TimeFrame TimeExecution(Action fn);

        DateTime ToDateTime(Timestamp timestamp);

        Timestamp ToTimestamp(DateTime absoluteTime);

        TimeMetric ToTimeMetric(TimeFrame timing);
    }

    /// <summary>
    /// Times an action without throwing: its exception, if any, comes back with the time frame.
    /// </summary>
    public interface ITimingProvider2 : ITimingProvider
    {
        (TimeFrame, Exception) SafeTimeExecution(Action fn);
    }

    /// <summary>
    /// The clock base, for code that converts timestamps itself.
    /// </summary>
    public interface ITimingProviderInternal
    {
        long ClockFrequency { get; }

        DateTime UtcTimeBase { get; }
    }
}
