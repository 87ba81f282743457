/*
 * Holds the active-monitors table and the monitor-sets table for test monitors, and both start
 * empty. The defaults are static readonly dictionaries in the nested Default class, so every
 * instance starts out sharing the same two empty instances. The constructor only forwards the
 * system policy and policy dictionary to the Policy base.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.ValueTypes;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies
{
    internal class TestMonitorsPolicy : Policy, ITestMonitorsPolicy
    {
        private static class Default
        {
            public static readonly Dictionary<string, bool> ActiveMonitorsTable = [];

            public static readonly Dictionary<MonitorSetId, MonitorSet> MonitorSetsObjectTable = [];
        }

        public IReadOnlyDictionary<string, bool> ActiveMonitorsTable { get; private set; } = Default.ActiveMonitorsTable;

        /// <inheritdoc />
        public IReadOnlyDictionary<MonitorSetId, MonitorSet> MonitorSetsObjectTable { get; private set; } = Default.MonitorSetsObjectTable;

        public TestMonitorsPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary)
        {
        }
    }
}
