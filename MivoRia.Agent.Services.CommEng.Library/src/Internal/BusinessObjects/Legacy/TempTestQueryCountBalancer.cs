/*
 * Keeps, per monitor set, the latest and the highest reported harmony query count and the highest
 * legacy query count. It lowers a legacy query count by how far the current harmony count has
 * fallen below its highest. SetCurrentHarmonyCount records harmony counts and
 * GetLegacyBalancedCount reads them, so balancing applies only to sets that have already had a
 * harmony count.
 */
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.BusinessObjects.Legacy;
using System.Collections.Concurrent;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects.Legacy
{
    internal class TempTestQueryCountBalancer : ITemporaryTestQueryCountBalancer
    {
        protected INodePolicy NodePolicy { get; }

        private ConcurrentDictionary<MonitorSetId, Int32> _CurrentHarmonyCounts { get; } = new();
        private ConcurrentDictionary<MonitorSetId, Int32> _MaxHarmonyCounts { get; } = new();
        /// <summary>
        /// Highest legacy count seen per monitor set, raised on each GetLegacyBalancedCount call.
        /// </summary>
        private ConcurrentDictionary<MonitorSetId, Int32> _MaxLegacyCounts { get; } = new();
        private static readonly MonitorSetId BackboneDnsMonitorSet = new MonitorSetId(10);
        private static readonly MonitorSetId BackboneTraceRouteMonitorSet = new MonitorSetId(09);

        public TempTestQueryCountBalancer(INodePolicy nodePolicy)
        {
            NodePolicy = nodePolicy;
        }

        public virtual Int32 GetLegacyBalancedCount(MonitorSetId monitorSet, Int32 legacyQueryCount)
        {
            if (monitorSet == MonitorSetId.Invalid)
                throw new ArgumentOutOfRangeException(nameof(monitorSet));

            if (legacyQueryCount < 0)
                throw new ArgumentOutOfRangeException(nameof(legacyQueryCount));

            // On nodes of neither traceroute type, BackboneDnsMonitorSet is looked up as
            // BackboneTraceRouteMonitorSet, so the two share one set of counts.
            if (NodePolicy.NodeType != AvailableSyntheticNetworkType.BackboneTraceRoute && NodePolicy.NodeType != AvailableSyntheticNetworkType.CloudBackboneTraceRoute && monitorSet == BackboneDnsMonitorSet)
                monitorSet = BackboneTraceRouteMonitorSet;

            var maxLegacyCount = legacyQueryCount;
            // Keeps the larger of the stored and the incoming legacy count.
            _MaxLegacyCounts.AddOrUpdate(monitorSet, legacyQueryCount, (key_, currCount_) => maxLegacyCount = Math.Max(currCount_, legacyQueryCount));

            Int32 maxHarmonyCount = _MaxHarmonyCounts.GetValueOrDefault(monitorSet, 0);

            var balancedCount = legacyQueryCount;
            // With no harmony count recorded, the legacy count is returned unchanged.
            if (maxHarmonyCount > 0)
            {
                Int32 currHarmonyCount = _CurrentHarmonyCounts.GetValueOrDefault(monitorSet, maxHarmonyCount);
                Int32 missingHarmonyCount = maxHarmonyCount - currHarmonyCount;
                // Example: highest harmony count 10 and current 6 give a shortfall of 4. A legacy
                // count of 7 becomes 3, and a legacy count of 3 is clamped to 0.
                balancedCount = Math.Max((legacyQueryCount - missingHarmonyCount), 0);
            }

            return balancedCount;
        }

        public virtual void SetCurrentHarmonyCount(MonitorSetId monitorSet, Int32 harmonyQueryCount)
        {
            if (monitorSet == MonitorSetId.Invalid)
                throw new ArgumentOutOfRangeException(nameof(monitorSet));

            if (harmonyQueryCount < 0)
                throw new ArgumentOutOfRangeException(nameof(harmonyQueryCount));

            // The current count is simply overwritten, while the maximum below only grows, so a
            // drop in the current count widens the shortfall.
            _CurrentHarmonyCounts.AddOrUpdate(monitorSet, harmonyQueryCount, (key_, prevCount_) => harmonyQueryCount);
            _MaxHarmonyCounts.AddOrUpdate(monitorSet, harmonyQueryCount, (key_, currCount_) => Math.Max(currCount_, harmonyQueryCount));
        }
    }
}
