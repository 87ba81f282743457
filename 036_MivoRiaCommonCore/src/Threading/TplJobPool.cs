/*
 * Runs each job with Task.Run instead of waiting for it, and gives jobs a cancellation token and a
 * semaphore sized to MaxParallelJobs; Initialize creates both.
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

		public TplJobPool(string name) : base(name)
		{
		}

		public override void Stop(int timeoutMSec)
        {
	        // The token is cancelled before the base stop so running jobs can see cancellation
	        // while the base waits.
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
			_ = Task.Run(() => GetJobByIndex(index).RunAsync());
			// The handle is set as soon as the task is queued, not when the job finishes.
			if (waitHandlesTmpJobs != null) (waitHandlesTmpJobs[index] as EventWaitHandle)?.Set();
		}

		protected override void Initialize()
		{
			base.Initialize();

			_semaphore = new SemaphoreSlim(MaxParallelJobs, MaxParallelJobs);
			_tokenSource = new CancellationTokenSource();
			CancelToken = _tokenSource.Token;
		}

		internal Task WaitForSemaphoreAsync() => _semaphore.WaitAsync(CancelToken);

		internal void ReleaseSemaphore() => _semaphore.Release();
	}
}
