/*
 * Collects the settings of a tick-based capacity manager. Three global numbers start at a 0.2
 * safety buffer, a 0.0 shared pool reserve and 100 ticks per second per core. Four tables keyed by
 * MonitorSetId hold the maximum and guaranteed percentages, the average intensity in ticks per
 * second and a burstable flag. Every table starts empty, so until one is assigned, a lookup for
 * any monitor set finds no entry and callers must handle the missing key.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using MivoRia.Agent.Domain.ValueTypes.Tests;
    using MivoRia.Agent.Foundation.Policy;


    internal class TickBasedCapacityManagerPolicy
        : Policy, ITickBasedCapacityManagerPolicy
    {
        #region [ Interfaces ]

        /// <summary>
        /// Starts at 0.2 and is stored as a double, not a whole-number percent.
        /// </summary>
        public double SafetyBuffer { get; protected set; } = Default.SafetyBuffer;

        public double SharedPoolReservePercentage { get; protected set; } =
            Default.SharedPoolReservePercentage;

        /// <summary>
        /// Starts at 100.0 ticks per second for each core.
        /// </summary>
        public double TicksPerSecondPerCore { get; protected set; } = Default.TicksPerSecondPerCore;

        /// <summary>
        /// Exposed as IReadOnlyDictionary but backed by ImmutableDictionary, so callers cannot add
        /// entries through it. Changing a table means assigning a new dictionary through the
        /// protected setter.
        /// </summary>
        public IReadOnlyDictionary<MonitorSetId, double> MonitorSetsMaxPercentageTable
        {
            get;
            protected set;
        } = Default.MonitorSetsMaxPercentageTable;

        public IReadOnlyDictionary<MonitorSetId, double> MonitorSetsGuaranteedPercentageTable
        {
            get;
            protected set;
        } = Default.MonitorSetsGuaranteedPercentageTable;

        public IReadOnlyDictionary<MonitorSetId, double> MonitorSetsAverageIntensityTicksPerSecTable
        {
            get;
            protected set;
        } = Default.MonitorSetsAverageIntensityTicksPerSecTable;

        /// <summary>
        /// Starts empty like the other tables, so no monitor set carries a burstable flag by
        /// default.
        /// </summary>
        public IReadOnlyDictionary<MonitorSetId, bool> MonitorSetsIsBurstableTable { get; protected set; } =
            Default.MonitorSetsIsBurstableTable;

        #endregion [ Interfaces ]

        #region [ Init ]

        public TickBasedCapacityManagerPolicy(
            ISystemPolicy systemPolicy,
            IPolicyDictionary policyDictionary)
            : base(
                systemPolicy,
                policyDictionary)
        {
        }

        #endregion [ Init ]

        #region [ Defaults ]

        private static class Default
        {
            public const double SafetyBuffer = 0.2d;
            public const double SharedPoolReservePercentage = 0.0d;
            public const double TicksPerSecondPerCore = 100.0d;

            /// <summary>
            /// ImmutableDictionary.Empty is one shared static instance, so all empty tables point
            /// to the same object, and this is harmless because it cannot change.
            /// </summary>
            public static readonly ImmutableDictionary<MonitorSetId, double> MonitorSetsMaxPercentageTable =
                ImmutableDictionary<MonitorSetId, double>.Empty;

            public static readonly ImmutableDictionary<MonitorSetId, double> MonitorSetsGuaranteedPercentageTable =
                ImmutableDictionary<MonitorSetId, double>.Empty;

            public static readonly ImmutableDictionary<MonitorSetId, double>
                MonitorSetsAverageIntensityTicksPerSecTable =
                    ImmutableDictionary<MonitorSetId, double>.Empty;

            public static readonly ImmutableDictionary<MonitorSetId, bool> MonitorSetsIsBurstableTable =
                ImmutableDictionary<MonitorSetId, bool>.Empty;
        }

        #endregion [ Defaults ]
    }
}
