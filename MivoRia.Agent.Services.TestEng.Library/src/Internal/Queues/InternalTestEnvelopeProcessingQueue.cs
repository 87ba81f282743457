using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Queues;

/// <summary>
/// Internal process <see cref="ITestEnvelopeProcessingQueue"/> implementation.
/// </summary>
internal class InternalTestEnvelopeProcessingQueue : AbstractTestEnvelopeProcessingQueue
{
#region Constructors

    /// <summary>
    /// Initializes a new instance of <see cref="InternalTestEnvelopeProcessingQueue"/>.
    /// </summary>
    /// <param name="topLevelCancellationToken">Top-level <see cref="ICancellationToken"/> instance.</param>
    /// <param name="monitorSet">The <see cref="MonitorSetId"/> handled by the queue.</param>
    /// <param name="maxDrains">The maximum number of <see cref="AbstractTestEnvelopeProcessingQueue.DrainQueue"/> instances that can be running simultaneously.</param>
    /// <param name="capacityManager">
    /// The <see cref="ICapacityManager"/> implementation that handles controlling the number of tests
    /// executing at any given time.
    /// </param>
    public InternalTestEnvelopeProcessingQueue(ICancellationToken topLevelCancellationToken,
                                               MonitorSetId       monitorSet,
                                               int                maxDrains,
                                               ICapacityManager   capacityManager)
        : base(topLevelCancellationToken, monitorSet, maxDrains, capacityManager)
    {
    }

#endregion // Constructors
}
