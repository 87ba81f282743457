/*
 * Runs a pool of background consumer tasks that pull items from one shared unbounded channel and
 * hand each to an abstract per-item handler, with an optional per-consumer context. Producers call
 * Add, which checks a soft capacity and counts the item before writing it; consumers lower that
 * count when they read. DegreeOfParallelism starts or cancels consumers under a semaphore that
 * guards the task stack. MarkAsCompleted closes the writer so consumers drain and exit, and the
 * last one to stop completes WhenProcessingCompletesAsync. ClearAsync and Dispose build on these
 * steps to restart or shut down the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Threading
{
    /// <summary>
    /// Variant for handlers that need no context: the context is always null and the call is
    /// forwarded to the simpler overload.
    /// </summary>
    public abstract class ConcurrentProcessor<T> : ConcurrentProcessor<T, object>
    {
        protected ConcurrentProcessor(int degreeOfParallelism, int capacity = UnboundedCapacity, Action<Exception> errorAction = null) : base(degreeOfParallelism, capacity, errorAction)
        {
        }

        protected sealed override object CreateProcessingContext() => null;
        protected sealed override Task ProcessItemAsync(object context, T item, CancellationToken cancellationToken) => ProcessItemAsync(item, cancellationToken);
        protected abstract Task ProcessItemAsync(T item, CancellationToken cancellationToken);
    }

    public abstract class ConcurrentProcessor<TItem, TContext> : IDisposable
    {
        /// <summary>
        /// Capacity value meaning no limit: IsFull is then false whatever the count.
        /// </summary>
        public const int UnboundedCapacity = -1;

        private long _isDisposed = 0;
        /// <summary>
        /// Incremented in AddUnchecked before the write and decremented when a consumer reads, so
        /// it counts queued items that are not yet taken, not items still being processed.
        /// </summary>
        private long _approximateCount = 0;
        private long _approximateCapacity = 0;
        private long _isClosed = 0;
        /// <summary>
        /// 0 or 1, set once through CompareExchange in MarkAsCompleted; ClearAsync sets it back to
        /// 0.
        /// </summary>
        private long _wasMarkedCompleted = 0;

        private Channel<TItem> _channel = null;
        private ChannelWriter<TItem> _channelWriter = null;
        private ChannelReader<TItem> _channelReader = null;

        /// <summary>
        /// Guards _processingTasks; SetCountProcessingTasks expects its caller to hold it.
        /// </summary>
        private SemaphoreSlim _processingTasksSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Each running consumer with its own token source, so lowering the count can cancel the
        /// most recently started consumers one by one.
        /// </summary>
        private Stack<(Task Task, CancellationTokenSource CancellationTokenSource)> _processingTasks = new Stack<(Task Task, CancellationTokenSource CancellationTokenSource)>();

        /// <summary>
        /// Completed by whichever consumer brings _countTasksRunning down to zero; ClearAsync swaps
        /// in a fresh one.
        /// </summary>
        private TaskCompletionSource<object> _processingCompletedTcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TaskCompletionSource<object> _whenDisposedTcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

        private long _countTasksRunning;

        private Action<Exception> _errorAction = null;

        public int ApproximateCapacity
        {
            get => (int) Interlocked.Read(ref _approximateCapacity);
            set => Interlocked.Exchange(ref _approximateCapacity, value);
        }

        public int DegreeOfParallelism
        {
            get
            {
                try
                {
                    _processingTasksSemaphore.Wait();
                    // The number of consumer tasks currently held, which is the parallelism in
                    // effect.
                    return _processingTasks.Count;
                }
                finally
                {
                    _processingTasksSemaphore.Release();
                }
            }
            set
            {
                DisposedGuard();

                // Changing the pool after the writer has closed is refused; ClearAsync clears the
                // flag first so it can restart consumers.
                if (WasMarkedCompleted)
                    throw new InvalidOperationException();

                try
                {
                    _processingTasksSemaphore.Wait();
                    SetCountProcessingTasks(value);
                }
                finally
                {
                    _processingTasksSemaphore.Release();
                }
            }
        }

        public int CountApproximate => (int) Interlocked.Read(ref _approximateCount);

        public bool IsFull
        {
            get
            {
                var cap = ApproximateCapacity;
                // With capacity 3 and three queued items this is true and Add returns false; with
                // UnboundedCapacity it is always false.
                return cap != UnboundedCapacity
                    ? CountApproximate >= cap
                    : false;
            }
        }

        public double ApproximatePercentUtilized => MathUtility.GetPercentage(CountApproximate, ApproximateCapacity);

        public bool IsClosed
        {
            get => Interlocked.Read(ref _isClosed) == 1;
            protected set => Interlocked.Exchange(ref _isClosed, value ? 1 : 0);
        }

        public bool IsDisposed => Interlocked.Read(ref _isDisposed) == 1;
        /// <summary>
        /// The capacity check and the later increment are separate steps, so concurrent Adds can
        /// pass the check together and slightly exceed the capacity.
        /// </summary>
        protected bool CanAcceptMoreItems => !IsClosed && !IsFull;
        protected bool WasMarkedCompleted => Interlocked.Read(ref _wasMarkedCompleted) == 1;

        /// <summary>
        /// Multi-reader, multi-writer unbounded channel; optional items are written in before it is
        /// returned. Continuations do not run synchronously, so a writer never runs a consumer's
        /// continuation inline.
        /// </summary>
        private static Channel<TItem> CreateChannel(IEnumerable<TItem> items = null)
        {
            var options = new UnboundedChannelOptions()
            {
                SingleWriter = false,
                SingleReader = false,
                AllowSynchronousContinuations = false,
            };

            var channel = Channel.CreateUnbounded<TItem>(options);
            if (items?.Any() == true)
            {
                var channelWriter = channel.Writer;
                foreach (var item in items)
                    channelWriter.TryWrite(item);
            }

            return channel;
        }

        protected ConcurrentProcessor(int degreeOfParallelism, int capacity = UnboundedCapacity, Action<Exception> errorAction = null)
            : this(CreateChannel(), degreeOfParallelism, capacity, errorAction)
        {
        }

        /// <summary>
        /// The channel and its reader and writer are set before DegreeOfParallelism, because
        /// setting it starts consumers that read _channelReader at once.
        /// </summary>
        private ConcurrentProcessor(Channel<TItem> channel, int degreeOfParallelism, int approximateCapacity, Action<Exception> errorAction = null)
        {
            _channel = channel;
            _channelReader = _channel.Reader;
            _channelWriter = _channel.Writer;

            ApproximateCapacity = approximateCapacity;
            DegreeOfParallelism = degreeOfParallelism;

            _errorAction = errorAction;
        }

        public void Dispose() => DisposeAsync(disposing: true).ConfigureAwait(false).GetAwaiter().GetResult();
        public Task DisposeAsync() => DisposeAsync(disposing: true);

        /// <summary>
        /// Returns false without queuing when the processor is closed or full; AddUnchecked skips
        /// these checks but still throws once disposed.
        /// </summary>
        public bool Add(TItem item)
        {
            if (CanAcceptMoreItems)
                return AddUnchecked(item);
            else
                return false;
        }

        public void MarkAsCompleted()
        {
            // Only the first call completes the writer; later writes fail, and consumers exit once
            // the remaining items are drained.
            if (Interlocked.CompareExchange(ref _wasMarkedCompleted, 1, 0) == 0)
                _channelWriter.TryComplete(); // Won't fail in cases where writer can be closed more than once
        }

        public Task WhenProcessingCompletesAsync() => _processingCompletedTcs.Task;
        public Task WhenDisposedAsync() => _whenDisposedTcs.Task;

        public void Clear() => ClearAsync().Wait();
        public async Task ClearAsync()
        {
            // Once the writer is completed, consumers finish the queued items and exit, so
            // awaiting WhenProcessingCompletesAsync waits until the old channel is drained. A new
            // channel, completion source and consumer set of the same size are then built. The
            // completed flag is reset before DegreeOfParallelism is set, because that setter
            // throws while the flag is 1.
            await Task.Run(() => MarkAsCompleted());
            await _channelReader.WaitToReadAsync();
            await WhenProcessingCompletesAsync();

            _channel = CreateChannel();
            _channelWriter = _channel.Writer;
            _channelReader = _channel.Reader;
            _wasMarkedCompleted = 0;
            _processingCompletedTcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

            var degree = DegreeOfParallelism;
            _processingTasks.Clear();
            DegreeOfParallelism = degree;
        }

        protected virtual void UpdateProcessingContext(ref TContext prevContext) { }

        private async Task DisposeAsync(bool disposing)
        {
            // CompareExchange lets only the first Dispose or DisposeAsync call reach
            // DisposeVirtualAsync.
            if (disposing)
                if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 0)
                    await DisposeVirtualAsync();
        }

        protected virtual async Task DisposeVirtualAsync()
        {
            await _processingTasksSemaphore.WaitAsync();
            try
            {
                // Cancels every consumer and waits for all of them; WhenDisposedAsync completes
                // even if this throws.
                await CancelProcessingAsync();
            }
            finally
            {
                _whenDisposedTcs.SetResult(null);
                _processingTasksSemaphore.Release();
            }
        }

        /// <summary>
        /// Raises the approximate count before writing; if the writer is already completed,
        /// TryWrite returns false.
        /// </summary>
        protected bool AddUnchecked(TItem item)
        {
            DisposedGuard();

            IncrementApproximateCount();
            return _channelWriter.TryWrite(item);
        }

        /// <summary>
        /// One consumer loop, with its context created once and refreshed through
        /// UpdateProcessingContext before each item. WaitToReadAsync returns false once the channel
        /// is completed and empty, which ends the loop normally. A cancellation exception also ends
        /// it. Any other exception from a handler goes to the error action and the outer loop
        /// resumes reading. OnProcessingStop runs on exit, and the running count is always
        /// decremented so the last consumer completes the processing task.
        /// </summary>
        private async Task ConsumeChannelAsync(CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref _countTasksRunning);
            try
            {
                TItem item = default;

                try
                {
                    var context = CreateProcessingContext();

                    while (!cancellationToken.IsCancellationRequested)
                    {
                        try
                        {
                            while (await _channelReader.WaitToReadAsync(cancellationToken))
                            {
                                while (!cancellationToken.IsCancellationRequested && _channelReader.TryRead(out item))
                                {
                                    UpdateProcessingContext(ref context);
                                    // The count drops before the handler runs, so an item being
                                    // processed no longer counts toward IsFull.
                                    DecrementApproximateCount();
                                    await ProcessItemAsync(context, item, cancellationToken);
                                }

                                if (cancellationToken.IsCancellationRequested)
                                    break;
                            }
                            break;
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch (Exception ex)
                        {
                            InvokeErrorActionSafe(ex);
                        }
                    }
                    OnProcessingStop(context);
                }
                catch (Exception ex)
                {
                    InvokeErrorActionSafe(ex);
                }
            }
            finally
            {
                if (Interlocked.Decrement(ref _countTasksRunning) == 0)
                    _processingCompletedTcs.TrySetResult(null);
            }
        }

        protected virtual void OnProcessingStop(TContext context) { }

        protected Task CancelProcessingAsync()
        {
            var tasksToCancel = SetCountProcessingTasks(0);
            if (tasksToCancel.SafeCount() > 0)
                return Task.WhenAll(tasksToCancel);
            else
                return Task.CompletedTask;
        }

        /// <summary>
        /// Grows or shrinks the stack to the requested size. For example, going from 4 to 2 pops
        /// the two newest entries, cancels their tokens and returns those two tasks for awaiting.
        /// Growing or staying the same returns null.
        /// </summary>
        private Task[] SetCountProcessingTasks(int newTaskCount)
        {
            var currentTaskCount = _processingTasks.Count;
            var increaseTaskCount = newTaskCount - currentTaskCount;
            if (increaseTaskCount > 0)
            {
                for (int i = 0; i < increaseTaskCount; ++i)
                {
                    var cts = new CancellationTokenSource();
                    var task = Task.Run(async () => await ConsumeChannelAsync(cts.Token));
                    _processingTasks.Push((task, cts));
                }
            }
            if (increaseTaskCount < 0)
            {
                increaseTaskCount = -1 * increaseTaskCount;
                var tasksToCancel = new Task[increaseTaskCount];
                for (int i = 0; i < increaseTaskCount; ++i)
                {
                    var pop = _processingTasks.Pop();
                    var task = pop.Task;
                    var cts = pop.CancellationTokenSource;
                    cts.Cancel();
                    tasksToCancel[i] = task;
                }

                return tasksToCancel;
            }

            return null;
        }

        private void IncrementApproximateCount() => Interlocked.Increment(ref _approximateCount);
        private void DecrementApproximateCount() => Interlocked.Decrement(ref _approximateCount);

        protected abstract TContext CreateProcessingContext();
        protected abstract Task ProcessItemAsync(TContext context, TItem item, CancellationToken cancellationToken);

        /// <summary>
        /// Exceptions thrown by the error action itself are swallowed so a consumer loop keeps
        /// running.
        /// </summary>
        private void InvokeErrorActionSafe(Exception ex)
        {
            try { _errorAction?.Invoke(ex); }
            catch { }
        }

        private void DisposedGuard()
        {
            if (Interlocked.Read(ref _isDisposed) == 1)
                throw new ObjectDisposedException(nameof(ConcurrentProcessor<TItem>));
        }
    }
}
