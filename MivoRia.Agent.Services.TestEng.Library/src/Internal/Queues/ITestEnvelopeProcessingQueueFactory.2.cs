/*
 * Creates an Internal or Ipc processing queue for one monitor set, given a maxDrains count.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Queues
{
    internal interface ITestEnvelopeProcessingQueueFactory
    {
        ITestEnvelopeProcessingQueue Create(TestProcessingQueueType type, Domain.ValueTypes.Tests.MonitorSetId monitorSet, int maxDrains);
    }
}
