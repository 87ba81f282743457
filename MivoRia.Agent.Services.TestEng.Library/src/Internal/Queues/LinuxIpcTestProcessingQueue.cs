/*
 * Extends the in-process test queue so that each enqueue and each successful dequeue also
 * republishes a shared variable. That variable holds how many more tests the queue wants:
 * MaxDrains minus the current queue length, clamped to 0..MaxDrains. Each queue change runs inside
 * CapacityState.Update, which reads the count there and builds a new CapacitySharedVariableState
 * from it. ObjectDisposedException from the shared variable is rethrown as
 * OperationCanceledException, which the base DrainQueue already treats as cancellation. The
 * Finished methods are empty virtual hooks; they receive the queue count and the capacity read
 * before the update.
 */
using System;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Interprocess;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Queues;
/// <summary>
/// Interprocess communication based <see cref="ITestEnvelopeProcessingQueue"/> implementation.
/// </summary>
internal class LinuxIpcTestProcessingQueue : AbstractTestEnvelopeProcessingQueue
{
#region Properties

    protected ISharedVariableFactory                                                  SharedVariableFactory { get; }
    /// <summary>
    /// This starts at MaxDrains for the empty queue, is rewritten after queue changes and is
    /// disposed in Shutdown.
    /// </summary>
    protected ISharedVariable<CapacitySharedVariableState> CapacityState { get; }

#endregion // Properties

#region Constructors

    /// <summary>
    /// Initializes a new instance of <see cref="LinuxIpcTestProcessingQueue"/>.
    /// </summary>
    /// <param name="topLevelCancellationToken">Top-level <see cref="ICancellationToken"/> instance.</param>
    /// <param name="sharedVariableFactory">The <see cref="ISharedVariableFactory"/> implementation to use.</param>
    /// <param name="monitorSet">The <see cref="MonitorSetId"/> handled by the queue.</param>
    /// <param name="maxDrains">The maximum number of <see cref="AbstractTestEnvelopeProcessingQueue.DrainQueue"/> instances that can be running simultaneously.</param>
    /// <param name="capacityManager">
    /// The <see cref="ICapacityManager"/> implementation that handles controlling the number of tests
    /// executing at any given time.
    /// </param>
    public LinuxIpcTestProcessingQueue(ICancellationToken topLevelCancellationToken,
                                       ISharedVariableFactory  sharedVariableFactory,
                                       MonitorSetId            monitorSet,
                                       int                     maxDrains,
                                       ICapacityManager        capacityManager)
        : base(topLevelCancellationToken, monitorSet, maxDrains, capacityManager)
    {
        ArgumentNullException.ThrowIfNull(sharedVariableFactory, nameof(sharedVariableFactory));

        SharedVariableFactory = sharedVariableFactory;

        var newState = BuildCapacityState(0);

        // The variable's name embeds the monitor set, and the state built above is stored in it
        // right away.
        CapacityState = sharedVariableFactory.Create<CapacitySharedVariableState>($"TestEng-Queue-Capacity-Set{monitorSet}");
        CapacityState.Value = newState;
    }

#endregion // Constructors

#region External Members
    public override void Enqueue(ITestEnvelope testEnvelope)
    {
        try
        {
            // This is read before the update, so the hooks see the capacity as it was when the
            // call began.
            var availableCapacity = CapacityManager.GetAvailableCapacity(MonitorSet);
            var currentQueueCount = 0;
            CapacityState.Update(currentState =>
            {
                // base.Enqueue also calls ContinueDraining, which dispatches to the override here.
                // A drain task may therefore already be taking items before Queue.Count is read on
                // the next line.
                base.Enqueue(testEnvelope);
                currentQueueCount = Queue.Count;

                var newState = BuildCapacityState(currentQueueCount);

                return newState;
            });

            this.EnqueueFinished(MonitorSet, currentQueueCount, availableCapacity);
        }
        catch (ObjectDisposedException e)
        {
            throw new OperationCanceledException("The processing queue is shutting down.", e);
        }
    }

    public override void ContinueDraining()
    {
        base.ContinueDraining();

        try
        {
            // The state is republished only when the queue is empty. For example, with MaxDrains 4
            // it becomes 4, so a full batch is requested again.
            if (Queue.Count <= 0)
            {
                var availableCapacity = CapacityManager.GetAvailableCapacity(MonitorSet);
                CapacityState.Update(currentState =>
                {
                    var availableCapacity = CapacityManager.GetAvailableCapacity(MonitorSet);

                    var newState = BuildCapacityState(Queue.Count);

                    return newState;
                });
            }
        }
        catch (ObjectDisposedException e)
        {
            throw new OperationCanceledException("The processing queue is shutting down.", e);
        }
    }

    public override void Shutdown()
    {
        // The base shutdown cancels and clears the queue first. The shared variable is disposed
        // afterwards, and the catch blocks here turn a later ObjectDisposedException into
        // cancellation.
        base.Shutdown();
        
        CapacityState.Dispose();
    }
#endregion // External Members

#region Methods

    protected override ITestEnvelope Dequeue()
    {
        try
        {
            ITestEnvelope testEnvelope = null;
            var availableCapacity = CapacityManager.GetAvailableCapacity(MonitorSet);
            var currentQueueCount = 0;
            var isSuccess = false;
            CapacityState.Update(currentState =>
            {
                // On an empty queue the current state is returned untouched and the failed hook
                // runs instead. The null result ends the base DrainQueue loop.
                testEnvelope = base.Dequeue();
                currentQueueCount = Queue.Count;
                if (testEnvelope != null)
                {
                    isSuccess  = true;
                    var newState = BuildCapacityState(currentQueueCount);

                    return newState;
                }

                return currentState;
            });

            if (isSuccess) this.DequeueFinished(MonitorSet, currentQueueCount, availableCapacity);
            else this.DequeueFailedFinished(MonitorSet, currentQueueCount, availableCapacity);

            return testEnvelope;
        }
        catch (ObjectDisposedException e)
        {
            throw new OperationCanceledException("The processing queue is shutting down.", e);
        }
    }

    protected CapacitySharedVariableState BuildCapacityState(int currentQueueCount)
    {
        var testsToRequest = CalculateTestsToRequest(currentQueueCount);

        return new CapacitySharedVariableState(testsToRequest);
    }

    protected int CalculateTestsToRequest(int currentQueueCount)
    {
        // For example, with MaxDrains 4, one queued test gives 3, six queued give -2 clamped to 0,
        // and an empty queue gives 4.
        return Math.Clamp(MaxDrains - currentQueueCount, 0, MaxDrains);
    }

    protected virtual void EnqueueFinished(MonitorSetId monitorSet, int queueCount, int availableExecutionCapacity)
    {

    }
    protected virtual void DequeueFinished(MonitorSetId monitorSet, int queueCount, int availableExecutionCapacity)
    {

    }

    protected virtual void DequeueFailedFinished(MonitorSetId monitorSet, int queueCount, int availableExecutionCapacity)
    {
    }

    protected virtual void HandleSharedVariableException(string reason, Exception ex)
    {
    }
#endregion // Methods
}
