using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Queues
{
    /// <summary>
    /// Receives each dequeued envelope; the returned bool is the observer's answer for that item.
    /// </summary>
    internal interface ITestEnvelopeProcessingQueueObserver
    {
        /// <summary>
        /// Informs observer that a test envelope was dequeued.
        /// </summary>
        /// <param name="testEnvelope"></param>
        /// <returns></returns>
        bool ItemDequeued(ITestEnvelopeProcessingQueue queue, ITestEnvelope testEnvelope);
    }
}
