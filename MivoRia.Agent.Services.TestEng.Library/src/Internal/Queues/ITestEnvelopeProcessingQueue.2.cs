using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Queues
{
    /// <summary>
    /// Internal queues are filled inside the process; Ipc queues are filled from other processes.
    /// </summary>
    internal enum TestProcessingQueueType
    {
        Internal,
        Ipc
    }

    /// <summary>
    /// A queue for one monitor set. Each dequeued item is handed to Observer, so Observer must be
    /// set before items are drained.
    /// </summary>
    internal interface ITestEnvelopeProcessingQueue
    {
        /// <summary>
        /// Attempts to enqueue a test envelope for processing
        /// </summary>
        /// <param name="testEnvelope"></param>
        void Enqueue(ITestEnvelope testEnvelope);

        /// <summary>
        /// Force the observer to continue draining this queue if items are present.
        /// This is useful if/when the queue arrives when the observer was already completing a drain loop
        /// </summary>
        void ContinueDraining();

        /// <summary>
        /// Shuts down the queue, clearing all enqueued items, this queue is
        /// not expected to remain available after this operation for optimization.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// The monitor set associated with this processing queue.
        /// </summary>
        MonitorSetId MonitorSet { get; }

        /// <summary>
        /// Sets the observer monitoring this queue
        /// </summary>
        ITestEnvelopeProcessingQueueObserver Observer { get; set; }
    }
}
