/*
 * Adds TryAcquireCapacity and TryReleaseCapacity overloads that take an IAgentLogger, so that
 * capacity reservation and release can log to a caller-supplied logger.
 */
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
    /// <summary>
    /// Extends ICapacityManager with support for contextual logging.
    /// </summary>
    internal interface IContextLoggableCapacityManager : ICapacityManager
    {
        bool TryAcquireCapacity(MonitorSetId monitorSet, IAgentLogger logger);
        bool TryReleaseCapacity(MonitorSetId monitorSet, IAgentLogger logger);
    }
}
