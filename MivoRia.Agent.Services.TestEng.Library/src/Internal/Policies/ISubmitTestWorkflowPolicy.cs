/*
 * Settings for test submission workflows: which test monitors are deactivated, a limit on
 * concurrent executions for each monitor set, and a cap on how many CPU cores count when
 * capacities are calculated.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Policy.Attributes;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies {

    internal interface ISubmitTestWorkflowPolicy {

        /// <summary>
        /// Entries are custom scheme id strings, and a list can hold the same id more than once.
        /// </summary>
        [PolicyDescription("This is a list of test monitor custom scheme ids of test monitors to deactivate and NOT allow tests targeting them to be executed.")]
        IReadOnlyList<string> DeactivatedTestMonitorIdsList { get; }

        [PolicyDescription("This is a dictionary of key-value pairs, where key is the monitor set id, and value is the maximum concurrent test-execution capacity for the specified monitor set id. In the current implementation, these settings are applied to all node network types except for the" +
        "AvailableSyntheticNetworkType.Enterprise" +
        "and" +
        "AvailableSyntheticNetworkType.EnterpriseLight node network types. " +
        "This is done to maintain parity with the capacity settings of the legacy Agent.")]
        IReadOnlyDictionary<MonitorSetId, uint> MonitorSetsCapacityTable { get; }

        /// <summary>
        /// The type is unsigned, so the core cap can never be negative.
        /// </summary>
        [PolicyDescription("This policy setting is for defining the maximum number of CPU cores to be taken into account when calculating monitor set workflow capacities.")]
        uint MaxAllowedCpuCount { get; }

    }
}
