/*
 * Chooses between the Legacy and Harmony routes. It reduces an envelope's monitor type bit flags
 * to the single highest-priority type, then checks that type against the routing policy. Legacy is
 * the default, and Harmony is chosen only when every policy condition holds.
 */
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Enums;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal;

/// <summary>
/// Routes test envelopes to the legacy or Harmony-compatible pipeline according to the routing policy.
/// </summary>
internal sealed class ResultsProcessingRouteSelector : IResultsProcessingRouteSelector
{
    private readonly IResultsProcessingRoutingPolicy _policy;
    private readonly ITestMonitorTypePrioritizerBo _monitorTypePrioritizer;

    public ResultsProcessingRouteSelector(IResultsProcessingRoutingPolicy policy,
        ITestMonitorTypePrioritizerBo monitorTypePrioritizer)
    {
        _policy = policy ?? throw new System.ArgumentNullException(nameof(policy));
        _monitorTypePrioritizer = monitorTypePrioritizer ?? throw new System.ArgumentNullException(nameof(monitorTypePrioritizer));
    }

    public ResultsProcessingRoute SelectRoute(ITestEnvelope envelope)
    {
        System.ArgumentNullException.ThrowIfNull(envelope);

        ResultsProcessingRoute route = ResultsProcessingRoute.Legacy;
        IEnumerable<AvailableMonitorTypeFlags> prioritized = _monitorTypePrioritizer.GetPrioritizedMonitorTypes(
            TestEnvelopeUtility.GetMonitorTypeBitFlags(envelope));
        // Only the first prioritized type counts. If the top-ranked type is not in
        // SupportedMonitorTypes, the route is Legacy even when a lower-ranked type is supported.
        // An empty sequence gives the enum's default value.
        AvailableMonitorTypeFlags monitorType = prioritized.FirstOrDefault();

        // Turning off HarmonyEnabled sends every envelope to Legacy, whatever its type.
        if (monitorType != AvailableMonitorTypeFlags.None &&
            _policy.SupportedMonitorTypes.Contains(monitorType) &&
            _policy.HarmonyEnabled)
        {
            route = ResultsProcessingRoute.Harmony;
        }

        return route;
    }
}
