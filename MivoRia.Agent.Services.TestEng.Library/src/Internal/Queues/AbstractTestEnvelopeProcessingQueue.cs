using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Queues;

/// <summary>
/// Abstract base class for implementing <see cref="ITestEnvelopeProcessingQueue"/> functionality.
/// </summary>
internal abstract class AbstractTestEnvelopeProcessingQueue : ITestEnvelopeProcessingQueue
{
    /// <summary> Backing storage for the current drain count. </summary>
    private int _currentDrains = 0;
    /// <summary>
    /// Read as 0 or 1 and set only through Interlocked.CompareExchange in Shutdown, so only one
    /// caller runs the shutdown steps.
    /// </summary>
    private int _isShutdown    = 0; // to implement the thread safe version of IDisposable pattern.

#region Properties

    /// <summary>
    /// The <see cref="ConcurrentQueue{T}"/> that implements the underlying storage for the queue.
    /// </summary>
    protected ConcurrentQueue<ITestEnvelope> Queue { get; } = new ConcurrentQueue<ITestEnvelope>();

    /// <summary>
    /// The maximum number of <see cref="DrainQueue"/> instances that can be running simultaneously.
    /// </summary>
    protected int MaxDrains { get; }

    /// <summary>
    /// The <see cref="ICapacityManager"/> implementation that handles controlling the number of
    /// tests executing at any given time.
    /// </summary>
    protected ICapacityManager CapacityManager { get; }

    /// <summary>
    /// The <see cref="CancellationTokenSource"/> used to manage shutdown of the queue.
    /// </summary>
    protected CancellationTokenSource ShutdownTokenSource { get; }

#endregion // Properties

#region Constructors

    /// <summary>
    /// Initializes a new instance of <see cref="AbstractTestEnvelopeProcessingQueue"/>.
    /// </summary>
    /// <param name="topLevelCancellationToken">Top-level <see cref="ICancellationToken"/> instance.</param>
    /// <param name="monitorSet">The <see cref="MonitorSetId"/> handled by the queue.</param>
    /// <param name="maxDrains">The maximum number of <see cref="DrainQueue"/> instances that can be running simultaneously.</param>
    /// <param name="capacityManager">
    /// The <see cref="ICapacityManager"/> implementation that handles controlling the number of tests
    /// executing at any given time.
    /// </param>
    protected AbstractTestEnvelopeProcessingQueue(ICancellationToken topLevelCancellationToken,
                                       MonitorSetId       monitorSet,
                                       int                maxDrains,
                                       ICapacityManager   capacityManager)
    {
        ArgumentNullException.ThrowIfNull(topLevelCancellationToken, nameof(topLevelCancellationToken));
        // A queue created after top-level cancellation throws straight away instead of starting up
        // already cancelled.
        topLevelCancellationToken.Token.ThrowIfCancellationRequested();
        if (monitorSet == MonitorSetId.Invalid)
        {
            throw new ArgumentOutOfRangeException(nameof(monitorSet), "Must be a valid MonitorSetId.");
        }

        if (maxDrains <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxDrains), "Must be greater than zero.");
        }

        ArgumentNullException.ThrowIfNull(capacityManager, nameof(capacityManager));

        MonitorSet      = monitorSet;
        CapacityManager = capacityManager;
        MaxDrains       = maxDrains;

        // Linked to the top-level token, so cancelling the top level also stops this queue;
        // Shutdown cancels only this queue.
        ShutdownTokenSource = CancellationTokenSource.CreateLinkedTokenSource(topLevelCancellationToken.Token);
    }

#endregion // Constructors

#region ITestEnvelopeProcessingQueue Members

    /// <summary>
    /// The <see cref="MonitorSetId"/> handled by the queue.
    /// </summary>
    public MonitorSetId MonitorSet { get; }

    /// <summary>
    /// The observer for this instance, or null for no observer.
    /// </summary>
    public ITestEnvelopeProcessingQueueObserver Observer { get; set; }

    /// <summary>
    /// Attempts to create a new drain for this queue.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Queue drain operations may, at times, be interrupted due to short-term implementation details.
    /// This method allows additional drains to be spawned for this queue as needed to ensure that the queue
    /// remains functional.
    /// </para>
    /// <para>
    /// Calling this method is harmless if there are currently sufficient drains active to process the
    /// queue.
    /// </para>
    /// </remarks>
    /// <returns>Nothing.</returns>
    public virtual void ContinueDraining()
    {
        // Throws OperationCanceledException after Shutdown, so callers have to expect it.
        VerifyNotShutdown();

        // Verify that we don't already have the max number of instances running.
        if (this.IncrementCurrentDrains(MonitorSet) > MaxDrains) { this.DecrementCurrentDrains(MonitorSet); return; }

        try
        {
            // The count is incremented before the task starts and decremented in DrainQueue's
            // finally. With MaxDrains 2, a third concurrent call sees 3 and backs off at once.
            Task.Run(this.DrainQueue, ShutdownTokenSource.Token);
        }
        catch (Exception e) when (e is TaskCanceledException || e is ObjectDisposedException)
        {
            // Task.Run throws these when the token is already cancelled or its source is disposed.
            // The drain never started, so its count slot is given back here.
            this.DecrementCurrentDrains(MonitorSet); // Clean up the flag since the task didn't actually run.
        }
    }

    /// <summary>
    /// Enqueues a specified <see cref="ITestEnvelope"/> for processing.
    /// </summary>
    /// <param name="testEnvelope">The <see cref="ITestEnvelope"/>.</param>
    /// <returns>Nothing.</returns>
    public virtual void Enqueue(ITestEnvelope testEnvelope)
    {
        ArgumentNullException.ThrowIfNull(testEnvelope, nameof(testEnvelope));
        VerifyNotShutdown();

        // Enqueued before the timestamp is set, so a drain may already hold the envelope while the
        // stamp is being written.
        Queue.Enqueue(testEnvelope);

        var testEnvelopeMutable = testEnvelope as ITestEnvelopeMutable;
        if (testEnvelopeMutable != null && // will not get a test envelope mutable from IPC proxy, and this check will disable result times for 
                                           // the in-flight and early termination metric collection from users as users do not have an envelope 
                                           // mutable to fiddle with.
            !testEnvelope.ContextSettings.ContainsKey("TestEng:TimeInQueueBegin"))
        {
            // Set only on the first enqueue, so a re-queued envelope keeps its original queue
            // entry time.
            testEnvelopeMutable.ContextSettings["TestEng:TimeInQueueBegin"] = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
        }

        // Every enqueue tries to start a drain; the MaxDrains check makes extra calls harmless.
        ContinueDraining();
    }

    /// <summary>
    /// Shuts down the queue in preparation for discarding it.
    /// </summary>
    /// <returns>Nothing.</returns>
    /// <remarks>
    /// <para>
    /// If the queue is already shut down, the method does nothing.
    /// </para>
    /// </remarks>
    public virtual void Shutdown()
    {
        // Set the shutdown flag to guarantee that Shutdown is invoked exactly once. (This is the thread safe version of the IDisposable pattern)
        if (Interlocked.CompareExchange(ref _isShutdown, 1, 0) != 0)
        {
            return; // indicates the method has been called already.
        }

        // Cancel runs before Dispose so running drains see cancellation; once disposed,
        // VerifyNotShutdown turns ObjectDisposedException into OperationCanceledException.
        ShutdownTokenSource.Cancel();
        ShutdownTokenSource.Dispose();
        Queue.Clear();
    }

#endregion // ITestEnvelopeProcessingQueue Members

#region Methods

    /// <summary>
    /// Drains the queue by dequeueing items until there are none left.
    /// </summary>
    protected virtual void DrainQueue()
    {
        // DrainQueue runs on a pool thread and loops while items remain and the capacity manager
        // reports free capacity. When capacity is 0 it exits, leaving items queued until a later
        // ContinueDraining.
        var wasCancelled = false;

        try
        {
            while (!Queue.IsEmpty && CapacityManager.GetAvailableCapacity(MonitorSet) > 0)
            {
                VerifyNotShutdown();

                var testEnvelope = this.Dequeue();
                if (testEnvelope != null)
                {
                    try
                    {
                        // The observer is the hand-off point for each dequeued test; this method
                        // does not run the test itself.
                        Observer?.ItemDequeued(this, testEnvelope);
                    }
                    catch (Exception e)
                    {
                        // This is non-recoverable because it represents an internal integrity
                        // issue in the observer.
                        throw new InvalidOperationException(
                            $"INTERNAL INTEGRITY FAILURE: the {GetType().Name}'s observer " +
                            "threw an exception while processing a dequeued item. This should " +
                            "never happen and usually indicates a bug in the observer's " +
                            "implementation or a serious unexpected runtime condition occurred.",
                            e);
                    }
                }
                else
                {
                    break; // Queue is empty, don't waste time looping.
                }
            }
        }
        catch (OperationCanceledException)
        {
            wasCancelled = true;
        }
        finally
        {
            // Clear the queue in the event we were shut down while the queue was draining and
            // it's the 'last' drain being performed. Implementations should call Clear as part
            // of their Shutdown methods to remove the garbage as soon as possible, but since that
            // process is ansynchronous there may actually by one (or more) item(s) lingering in
            // the queue here when Shutdown finally calls Clear. Calling clear again when the
            // queue is empty does no harm and guarantees no lost tests.
            if (wasCancelled) Queue.Clear();
            // Always released, even when the observer throws, so a failing drain never holds a
            // slot forever.
            this.DecrementCurrentDrains(MonitorSet);
        }
    }

    /// <summary>
    /// Verifies that this instance has not been shut down.
    /// </summary>
    /// <returns>Nothing.</returns>
    /// <exception cref="OperationCanceledException">
    /// <see cref="Shutdown"/> has been called and the queue is shutting down or already shut down.
    /// </exception>
    protected void VerifyNotShutdown()
    {
        // The flag is checked first because the token source may already be disposed, and reading
        // Token would then throw.
        if (_isShutdown != 0)
        {
            throw new OperationCanceledException("Queue has been shut down in preparation for being discarded.");
        }

        try
        {
            var cancellationToken = this.ShutdownTokenSource.Token;

            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException("Queue has been shut down in preparation for being discarded.", cancellationToken);
            }
        }
        catch (ObjectDisposedException e)
        {
            throw new OperationCanceledException("Queue has been shut down in preparation for being discarded.", e);
        }
    }

    /// <summary>
    /// Decrements the currently executing drain count.
    /// </summary>
    /// <param name="monitorSet">The monitor set associated with the test.</param>
    /// <returns>The new current drains count.</returns>
    protected int DecrementCurrentDrains(MonitorSetId monitorSet)
    {
        return Interlocked.Decrement(ref _currentDrains);
    }

    /// <summary>
    /// Increments the currently executing drain count.
    /// </summary>
    /// <param name="monitorSet">The monitor set associated with the test.</param>
    /// <returns>The new current drains count.</returns>
    protected int IncrementCurrentDrains(MonitorSetId monitorSet)
    {
        return Interlocked.Increment(ref _currentDrains);
    }

    /// <summary>
    /// Dequeues the next <see cref="ITestEnvelope"/> from the queue.
    /// </summary>
    /// <returns>The dequeued <see cref="ITestEnvelope"/> instance or <b>null</b> if the
    /// queue was empty</returns>
    protected virtual ITestEnvelope Dequeue()
    {
        // Returns null on empty because several drains race for the same items.
        if (Queue.TryDequeue(out var testEnvelope))
        {
            return testEnvelope;
        }

        return null;
    }

#endregion // Methods
}
