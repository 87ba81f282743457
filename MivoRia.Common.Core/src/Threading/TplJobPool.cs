/*
 * Runs pool jobs as thread-pool tasks and adds a cancellation source and a semaphore sized to
 * MaxParallelJobs, both created in Initialize. Stop and Terminate cancel the token before base
 * shutdown, and jobs throttle through the semaphore wait and release pair.
 */
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Common.Core.Threading
{
    public class TplJobPool : JobPool
    {
        private CancellationTokenSource _tokenSource;
        private SemaphoreSlim _semaphore;

        public CancellationToken CancelToken { get; private set; }


        public TplJobPool(string name)
            : base(name)
        {
        }

        public override void Stop(int timeoutMSec)
        {
            _tokenSource?.Cancel();
            base.Stop(timeoutMSec);
        }

        protected override void Terminate()
        {
            _tokenSource?.Cancel();
            base.Terminate();
        }

        protected override void DoStartJob(int index, WaitHandle[] waitHandlesTmpJobs = null)
        {
            // The task is not awaited, so the wait handle signals that the job was queued, not
            // that it finished.
            Task.Run(() => GetJobByIndex(index).RunAsync());
            if (waitHandlesTmpJobs != null)
                (waitHandlesTmpJobs[index] as EventWaitHandle)?.Set();
        }

        protected override void Initialize()
        {
            base.Initialize();

            _semaphore = new SemaphoreSlim(MaxParallelJobs, MaxParallelJobs);
            _tokenSource = new CancellationTokenSource();
            CancelToken = _tokenSource.Token;
        }

        internal Task WaitForSemaphoreAsync()
        {
            // Faults with cancellation once Stop or Terminate cancels the token; each successful
            // wait needs a matching ReleaseSemaphore.
            return _semaphore.WaitAsync(CancelToken);
        }

        internal void ReleaseSemaphore()
        {
            _semaphore.Release();
        }
    }
}
