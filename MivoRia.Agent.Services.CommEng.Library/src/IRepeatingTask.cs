/*
 * Contract for repeating an async callback with a millisecond pause between runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.CommEng.Library
{
    public interface IRepeatingTask
    {
        int IntervalTimeMsec { get; }
        /// <summary>
        /// True only while a started loop has not finished.
        /// </summary>
        bool IsRunning { get; }
        Task StartAsync(Func<CancellationToken, Task> repeatingAsyncFn, int intervalTimeMsec, CancellationToken cancellationToken);
    }
}
