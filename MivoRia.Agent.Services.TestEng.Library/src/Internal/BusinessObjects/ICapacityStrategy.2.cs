using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
    /// <summary>
    /// Defines the capacity strategy contract used by ITestWorkFlowChainCoordinator to
    /// acquire, release, and inspect monitor-set capacity. Concrete implementations may use
    /// legacy fixed-slot semaphores or tick-based runtime accounting behind this interface.
    /// </summary>
    internal interface ICapacityStrategy : IContextLoggableCapacityManager
    {
        /// <summary>
        /// Gets the strategy name, used to identify the active capacity strategy in logs and
        /// diagnostics (for example: DefaultCapacityStrategy or TickBasedCapacityStrategy).
        /// </summary>
        string StrategyName { get; }

        /// <summary>
        /// Recalculates and refreshes the capacity table based on current monitor set configuration and system state.
        /// </summary>
        void RefreshCapacity();
    }
}
