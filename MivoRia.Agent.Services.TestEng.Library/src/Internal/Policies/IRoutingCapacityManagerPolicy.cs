/*
 * Policy choosing the capacity-manager strategy: TickBased sends execution monitor sets to the
 * tick-based strategy, and Default sends every monitor set to the default one.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface IRoutingCapacityManagerPolicy
    {
        [PolicyDescription("Defines which capacity manager strategy should be used for test execution monitor sets. " +
                           "CapacityManagerExecutionMode.TickBased routes execution monitor sets to the tick-based strategy. " +
                           "CapacityManagerExecutionMode.Default routes all monitor sets to the default strategy.")]
        CapacityManagerExecutionMode ExecutionCapacityManagerMode { get; }
    }
}
