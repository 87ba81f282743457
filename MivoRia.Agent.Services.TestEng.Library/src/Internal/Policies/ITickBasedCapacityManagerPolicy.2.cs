/*
 * Tick-based capacity settings. Node CPU capacity is measured in ticks per second, and part of it
 * is held back as a safety buffer. Each monitor set gets a guaranteed floor, an absolute ceiling,
 * a per-test tick cost, and a flag that allows it to burst into a shared pool.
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

        /// <summary>
        /// Burst capacity above a monitor set's guaranteed floor is granted only while at least
        /// this percentage of the shared burst pool remains unconsumed.
        /// </summary>
        [PolicyDescription("Percentage of the shared burst-pool tick budget that must remain unconsumed before additional burst capacity may be granted above a monitor set's guaranteed floor.")]
        double SharedPoolReservePercentage { get; }

        /// <summary>
        /// Total node ticks scale with core count: for example, 4 cores at the typical Linux
        /// CLK_TCK of 100 give 400 ticks per second before the safety buffer is taken out.
        /// </summary>
        [PolicyDescription("Number of CPU ticks per second contributed by a single core to the tick-based capacity calculation. On Linux, this is based on CLK_TCK, which is typically 100. This may vary by system, so verify the actual CLK_TCK value on the target machine before changing this setting.")]
        double TicksPerSecondPerCore { get; }

        [PolicyDescription("Dictionary of key-value pairs where key is the monitor set id and value is the percentage of total usable node CPU ticks that defines the absolute ceiling for that monitor set.")]
        IReadOnlyDictionary<MonitorSetId, double> MonitorSetsMaxPercentageTable { get; }

        [PolicyDescription("Dictionary of key-value pairs where key is the monitor set id and value is the guaranteed share of total usable node CPU ticks reserved for that monitor set. This drives NMin.")]
        IReadOnlyDictionary<MonitorSetId, double> MonitorSetsGuaranteedPercentageTable { get; }

        [PolicyDescription("Dictionary of key-value pairs where key is the monitor set id and value is the estimated CPU tick cost per running test instance for that monitor set.")]
        IReadOnlyDictionary<MonitorSetId, double> MonitorSetsAverageIntensityTicksPerSecTable { get; }

        [PolicyDescription("Dictionary of key-value pairs where key is the monitor set id and value indicates whether the monitor set may consume shared burst-pool CPU ticks above its guaranteed floor.")]
        IReadOnlyDictionary<MonitorSetId, bool> MonitorSetsIsBurstableTable { get; }
    }
}
