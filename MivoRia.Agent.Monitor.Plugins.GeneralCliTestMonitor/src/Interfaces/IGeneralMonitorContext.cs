using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    /// <summary>
    /// Encapsulates the current context for the General CLI Test Monitor.
    /// Provides access to the monitor policy and other
    /// related execution-time information during the monitor's lifecycle.
    /// </summary>
    /// <remarks>
    /// This interface allows the monitor to interact with the broader monitoring
    /// or test framework context, typically managed externally.
    /// </remarks>
    internal interface IGeneralMonitorContext : IMonitorContext
    {
        /// <summary>
        /// Gets the timestamp representing the start time of the test session associated
        /// with the current monitor lifecycle.
        /// </summary>
        /// <remarks>
        /// This timestamp is used as the reference time for calculating elapsed time
        /// during execution and for constructing keepalive identifiers.
        /// </remarks>
        Timestamp CurrentTimestamp { get; }
    }
}
