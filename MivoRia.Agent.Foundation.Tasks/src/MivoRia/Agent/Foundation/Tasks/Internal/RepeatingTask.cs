/*
 * Runs a supplied async function in a loop on the thread pool, waiting a fixed delay after each
 * call finishes, until cancellation. StartAsync stores the function, interval and token, then
 * starts TaskProcAsync, which reads them on every pass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Agent.Foundation.Tasks.Interfaces;

namespace MivoRia.Agent.Foundation.Tasks.Internal
{
    internal class RepeatingTask : IRepeatingTask
    {
        #region public IRepeatingTask Members

        public Task StartAsync(Func<CancellationToken, Task> repeatingAsyncFn, int intervalTimeMsec, CancellationToken cancellationToken)
        {
            // Zero or negative intervals are rejected before any state is stored.
            if (intervalTimeMsec <= 0)
                throw new ArgumentOutOfRangeException(nameof(intervalTimeMsec), "Must be > 0 milliseconds");
            _RepeatingFunctionAsync = repeatingAsyncFn ?? throw new ArgumentNullException(nameof(repeatingAsyncFn));
            IntervalTimeMsec = intervalTimeMsec;
            _CancellationToken = cancellationToken;
            _Task = Task.Run(TaskProcAsync, cancellationToken);
            return _Task;
        }

        public int IntervalTimeMsec { get; private set; }
        public bool IsRunning => _Task != null && !_Task.IsCompleted;
        #endregion
        #region Private members



        private CancellationToken _CancellationToken { get; set; }

        private Func<CancellationToken, Task> _RepeatingFunctionAsync { get; set; }
        private Task _Task { get; set; }

        protected virtual async Task TaskProcAsync()
        {
            var done = false;
            do
            {
                // Only cancellation ends the loop quietly; any other exception from the function
                // leaves the loop and faults the returned task.
                try
                {
                    await _RepeatingFunctionAsync(_CancellationToken);
                    // The delay starts after the call completes, so a 200 ms call with a 1000 ms
                    // interval gives about 1200 ms between starts.
                    await Task.Delay(IntervalTimeMsec, _CancellationToken);
                    done = _CancellationToken.IsCancellationRequested;
                }
                catch (OperationCanceledException)
                {
                    done = true; //graceful exit
                }
            }
            while (!done);
        }
        #endregion
    }
}
