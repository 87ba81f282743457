/*
 * Settings for a capacity manager that budgets test concurrency in CPU ticks rather than fixed
 * counts. The node's tick budget comes from its cores times TicksPerSecondPerCore, with
 * SafetyBuffer held back. Tables keyed by monitor set then give a ceiling, a guaranteed share, a
 * per-test tick cost, and whether the set may burst into a shared pool.
 * SharedPoolReservePercentage keeps part of that pool unused.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Policy.Attributes;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface ITickBasedCapacityManagerPolicy
    {
        [PolicyDescription("Percentage of total node CPU tick capacity reserved as a safety buffer for OS and background work.")]
        double SafetyBuffer { get; }

        [PolicyDescription("Dictionary of key-value pairs where key is the monitor set id and value is the percentage of total usable node CPU ticks that defines the absolute ceiling for that monitor set.")]
        IReadOnlyDictionary<MonitorSetId, double> MonitorSetsMaxPercentageTable { get; }

        [PolicyDescription("Dictionary of key-value pairs where key is the monitor set id and value is the guaranteed share of total usable node CPU ticks reserved for that monitor set. This drives NMin.")]
        IReadOnlyDictionary<MonitorSetId, double> MonitorSetsGuaranteedPercentageTable { get; }

        /// <summary>
        /// By this description, a budget of 200 ticks per second at an estimated 25 ticks per test
        /// covers 8 running tests.
        /// </summary>
        [PolicyDescription("Dictionary of key-value pairs where key is the monitor set id and value is the estimated CPU tick cost per running test instance for that monitor set.")]
        IReadOnlyDictionary<MonitorSetId, double> MonitorSetsAverageIntensityTicksPerSecTable { get; }

        /// <summary>
        /// Example: a node with 4 cores at 100 ticks per second each contributes 400 ticks per
        /// second before the safety buffer is held back.
        /// </summary>
        [PolicyDescription("Number of CPU ticks per second contributed by a single core to the tick-based capacity calculation. On Linux, this is based on CLK_TCK, which is typically 100. This may vary by system, so verify the actual CLK_TCK value on the target machine before changing this setting.")]
        double TicksPerSecondPerCore { get; }

        [PolicyDescription("Percentage of the shared burst-pool tick budget that must remain unconsumed before additional burst capacity may be granted above a monitor set's guaranteed floor.")]
        double SharedPoolReservePercentage { get; }

        /// <summary>
        /// A set marked false may not use shared-pool ticks above its guaranteed floor.
        /// </summary>
        [PolicyDescription("Dictionary of key-value pairs where key is the monitor set id and value indicates whether the monitor set may consume shared burst-pool CPU ticks above its guaranteed floor.")]
        IReadOnlyDictionary<MonitorSetId, bool> MonitorSetsIsBurstableTable { get; }
    }
}
