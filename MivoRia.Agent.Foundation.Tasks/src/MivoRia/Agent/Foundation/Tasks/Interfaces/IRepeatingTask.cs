using System;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Foundation.Tasks.Interfaces
{
    /// <summary>
    /// Runs an asynchronous function over and over at a fixed pause until the token is cancelled.
    /// </summary>
    public interface IRepeatingTask
    {
        /// <summary>
        /// start periodical call to repeatingAsyncFn
        /// </summary>
        /// <param name="repeatingAsyncFn">result task of asynchronous function to call periodically</param>
        /// <param name="intervalTimeMsec">interval between successful calls of repeatingAsyncFn</param>
        /// <param name="cancellationToken">token to cancel procedure</param>
        /// <returns>started task instance</returns>
        Task StartAsync(Func<CancellationToken, Task> repeatingAsyncFn, int intervalTimeMsec, CancellationToken cancellationToken);

        /// <summary>
        /// return time between calls of repeatingAsyncFn
        /// </summary>
        int IntervalTimeMsec { get; }

        /// <summary>
        /// true if task still running
        /// </summary>
        bool IsRunning { get; }
    }
}
