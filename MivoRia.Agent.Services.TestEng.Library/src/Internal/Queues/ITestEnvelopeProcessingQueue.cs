/*
 * A queue of test envelopes for one monitor set. Callers enqueue envelopes, resume draining and
 * shut the queue down, and an observer is called for each envelope taken out.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Queues {

    /// <summary>
    /// The two kinds of queue that the factory can create.
    /// </summary>
    internal enum TestProcessingQueueType {
        Internal,
        Ipc
    }
    
    internal interface ITestEnvelopeProcessingQueue {

        MonitorSetId MonitorSet { get; }

        ITestEnvelopeProcessingQueueObserver Observer { get; set; }

        void ContinueDraining();

        void Enqueue(ITestEnvelope testEnvelope);

        void Shutdown();
    }
}
