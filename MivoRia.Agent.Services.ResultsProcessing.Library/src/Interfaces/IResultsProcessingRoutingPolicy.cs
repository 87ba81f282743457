/*
 * Exposes the policy settings for route selection. One setting switches the Harmony route on. The
 * other lists the monitor types that the Harmony workflow supports.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;

internal interface IResultsProcessingRoutingPolicy
{
    [PolicyDescription("Enables the Harmony results-processing route.")]
    bool HarmonyEnabled { get; }

    [PolicyDescription("Comma-separated monitor type names supported by the Harmony workflow.")]
    IReadOnlyList<AvailableMonitorTypeFlags> SupportedMonitorTypes { get; }
}
