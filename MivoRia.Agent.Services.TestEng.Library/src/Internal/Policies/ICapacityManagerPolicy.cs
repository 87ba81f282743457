/*
 * Capacity-management settings that choose which strategy execution monitor sets are routed to and
 * how long to wait before capacity-related policy changes take effect.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    /// <summary>
    /// Values for ExecutionCapacityManagerMode. The description on that setting explains the
    /// routing for each value.
    /// </summary>
    internal enum CapacityManagerExecutionMode
    {
        /// <summary>
        /// TickBased is declared first, so it, not Default, is the zero value that
        /// default(CapacityManagerExecutionMode) gives.
        /// </summary>
        TickBased,
        Default,
    }

    internal interface IRoutingCapacityManagerPolicy
    {
        [PolicyDescription("Defines which capacity manager strategy should be used for test execution monitor sets. " +
            "CapacityManagerExecutionMode.TickBased routes execution monitor sets to the tick-based strategy. " +
            "CapacityManagerExecutionMode.Default routes all monitor sets to the default strategy.")]
        CapacityManagerExecutionMode ExecutionCapacityManagerMode { get; }
    }

    internal interface ICapacityManagerPolicy {

        [PolicyDescription("The number of seconds to wait after receiving policy update notifications from the 'INodePolicy.CoresAllowed' and 'ITestMonitorsPolicy.MonitorSetsObjectTable' policy settings before applying their changes. If set to 0, updates will be immediately applied after each policy update.")]
        Seconds MaxCapacityUpdatesWaitInterval { get; }
    }
}
