/*
 * Holds the routing policy settings. Each property starts from its nested Default value: Harmony
 * is disabled and no monitor types are supported. Conversion of the monitor-type setting is
 * overridden so that a comma-separated text value becomes a list of enum values. Every other
 * property uses the base conversion.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Policies;

internal class ResultsProcessingRoutingPolicy : Policy, IResultsProcessingRoutingPolicy
{
    private class Default
    {
        public static readonly bool HarmonyEnabled = false;

        public static readonly IReadOnlyList<AvailableMonitorTypeFlags> SupportedMonitorTypes =
            Array.Empty<AvailableMonitorTypeFlags>();
    }

    [PolicyDescription("Enables the Harmony results-processing workflow.")]
    public bool HarmonyEnabled { get; protected set; } = Default.HarmonyEnabled;

    [PolicyDescription("Comma-separated monitor type names supported by the Harmony workflow.")]
    public IReadOnlyList<AvailableMonitorTypeFlags> SupportedMonitorTypes { get; protected set; } =
        Default.SupportedMonitorTypes;

    public ResultsProcessingRoutingPolicy(
        ISystemPolicy systemPolicy,
        IPolicyDictionary policyDictionary)
        : base(systemPolicy, policyDictionary)
    {
    }

    /// <summary>
    /// Only SupportedMonitorTypes gets custom parsing here. All other properties fall through to
    /// the base implementation.
    /// </summary>
    protected override (bool, object, string) TryConvertConfigSettingToPolicyPropertyType(
        string propName,
        Type propType,
        string value)
    {
        if (propName == nameof(SupportedMonitorTypes))
        {
            // Empty pieces are dropped and spaces are trimmed, so " , ," gives an empty list.
            // Enum.Parse is case-sensitive and throws on any name it does not recognise, so one
            // bad entry fails the whole setting.
            List<AvailableMonitorTypeFlags> monitorTypes = value
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(x => Enum.Parse<AvailableMonitorTypeFlags>(x))
                .ToList();

            return (true, monitorTypes, null);
        }

        return base.TryConvertConfigSettingToPolicyPropertyType(propName, propType, value);
    }
}
