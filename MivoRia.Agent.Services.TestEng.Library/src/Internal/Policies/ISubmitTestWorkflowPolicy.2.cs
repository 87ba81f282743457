/*
 * Test submission settings: a list of deactivated test monitor scheme ids whose tests must not
 * run, a per-monitor-set table of maximum concurrent executions, and a cap on the CPU core count
 * used when computing workflow capacities.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    /// <summary>
    /// Contains capacity, and deactivation settings for specific test monitors
    /// Generally, these are access via the ISubmitTestWorkflowPolicy Monitor extensions
    /// </summary>
    internal interface ISubmitTestWorkflowPolicy
    {
        [PolicyDescription("This is a list of test monitor custom scheme ids of test monitors to deactivate and NOT allow tests targeting them to be executed.")]
        IReadOnlyList<string> DeactivatedTestMonitorIdsList { get; }

        /// <summary>
        /// According to its description, this table is not applied to Enterprise or EnterpriseLight
        /// node network types, which keeps parity with the legacy Agent capacity settings.
        /// </summary>
        [PolicyDescription("This is a dictionary of key-value pairs, where key is the monitor set id, and value is the maximum concurrent test-execution capacity for the specified monitor set id. " +
                           "In the current implementation, these settings are applied to all node network types except for the" +
                           "AvailableSyntheticNetworkType.Enterprise" +
                           "and" +
                           "AvailableSyntheticNetworkType.EnterpriseLight node network types. " +
                           "This is done to maintain parity with the capacity settings of the legacy Agent.")]
        IReadOnlyDictionary<MonitorSetId, uint> MonitorSetsCapacityTable { get; }

        /// <summary>
        /// Example: on a 16-core machine with this set to 8, capacity calculations count only 8
        /// cores.
        /// </summary>
        [PolicyDescription("This policy setting is for defining the maximum number of CPU cores to be taken into account when calculating monitor set workflow capacities.")]
        uint MaxAllowedCpuCount { get; }
    }
}
