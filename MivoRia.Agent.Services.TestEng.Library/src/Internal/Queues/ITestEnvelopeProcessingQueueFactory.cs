/*
 * Creates a processing queue of a given type for one monitor set and passes it a maxDrains count.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Queues
{
    internal interface ITestEnvelopeProcessingQueueFactory
    {
        ITestEnvelopeProcessingQueue Create(TestProcessingQueueType type, MonitorSetId monitorSet, int maxDrains);
    }
}
