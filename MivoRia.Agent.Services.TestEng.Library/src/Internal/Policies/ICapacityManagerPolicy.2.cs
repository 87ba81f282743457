/*
 * Capacity-manager mode enum, plus a policy setting that delays applying updates to the core count
 * and the monitor-set table.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal enum CapacityManagerExecutionMode
    {
        /// <summary>
        /// TickBased is zero, so an unset or default CapacityManagerExecutionMode value means
        /// TickBased, not Default.
        /// </summary>
        TickBased = 0,
        Default = 1
    }

    internal interface ICapacityManagerPolicy
    {
        [PolicyDescription("The number of seconds to wait after receiving policy update notifications " +
                           "from the 'INodePolicy.CoresAllowed' and 'ITestMonitorsPolicy.MonitorSetsObjectTable' " +
                           "policy settings before applying their changes. If set to 0, updates will be " +
                           "immediately applied after each policy update.")]
        Seconds MaxCapacityUpdatesWaitInterval { get; }
    }
}
