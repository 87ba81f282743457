/*
 * Runs a caller-supplied async callback in a loop, waiting a fixed interval after each run, until
 * the cancellation token is signalled. StartAsync stores the callback, interval and token in
 * properties that the loop reads, then starts the loop under the injected creation options.
 * Awaiting StartAsync therefore waits for the whole loop to end, not for it to start.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.CommEng.Library
{
    internal class RepeatingTask : IRepeatingTask
    {
        private CancellationToken _CancellationToken { get; set; }
        private TaskCreationOptions _CreationOptions { get; set; }
        private Func<CancellationToken, Task> _RepeatingFunctionAsync { get; set; }
        private Task _Task { get; set; }

        public int IntervalTimeMsec { get; private set; }
        public bool IsRunning { get { return _Task != null && !_Task.IsCompleted; } }

        public RepeatingTask(TaskCreationOptions creationOptions)
        {
            _CreationOptions = creationOptions;
        }

        public async Task StartAsync(Func<CancellationToken, Task> repeatingAsyncFn, int intervalTimeMsec, CancellationToken cancellationToken)
        {
            _RepeatingFunctionAsync = repeatingAsyncFn;
            IntervalTimeMsec = intervalTimeMsec;
            _CancellationToken = cancellationToken;

            // StartNew on an async method yields a Task<Task>; Unwrap makes _Task finish with the
            // loop itself rather than at the loop's first await. An already-cancelled token
            // cancels the task before the loop starts.
            _Task = Task.Factory.StartNew(TaskProcAsync, cancellationToken, _CreationOptions, TaskScheduler.Default).Unwrap();
            await _Task;
        }

        protected virtual async Task TaskProcAsync()
        {
            bool bCanceled = false;

            do
            {
                try
                {
                    await _RepeatingFunctionAsync(_CancellationToken);

                    // The pause follows each run, so the interval is measured from one run's end
                    // to the next run's start.
                    await Task.Delay(IntervalTimeMsec, _CancellationToken);

                    bCanceled = _CancellationToken.IsCancellationRequested;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation from the delay or the callback ends the loop quietly; any other
                    // exception escapes, faulting _Task and StartAsync.
                    bCanceled = true;
                }

            } while (!bCanceled);
        }
    }
}
