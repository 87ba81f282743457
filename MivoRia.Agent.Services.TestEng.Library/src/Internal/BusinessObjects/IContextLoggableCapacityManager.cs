/*
 * Extends ICapacityManager with acquire and release overloads that take a caller-supplied
 * IAgentLogger, so capacity calls can log in the caller's context.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
    internal interface IContextLoggableCapacityManager : ICapacityManager
    {
        bool TryAcquireCapacity(MonitorSetId monitorSet, IAgentLogger logger);

        bool TryReleaseCapacity(MonitorSetId monitorSet, IAgentLogger logger);
    }
}
