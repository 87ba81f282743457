/*
 * Read-only view of a series: its Count and its timestamps, one by index or all at once.
 */
using System;

namespace MivoRia.Common.Core.TimeSeries
{
    public interface ITimeSeries
    {
        int Count { get; }

        DateTime GetTimestamp(int index);
        DateTime[] GetTimestamps();
    }
}
