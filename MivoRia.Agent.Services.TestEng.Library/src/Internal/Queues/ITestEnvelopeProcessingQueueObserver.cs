/*
 * Callback that a queue calls with itself and the envelope it took out. The observer answers with
 * a bool.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Queues
{
    internal interface ITestEnvelopeProcessingQueueObserver
    {
        bool ItemDequeued(ITestEnvelopeProcessingQueue queue, ITestEnvelope testEnvelope);
    }
}
