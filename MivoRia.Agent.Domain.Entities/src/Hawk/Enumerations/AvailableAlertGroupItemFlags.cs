/*
 * Bit flags meant to be combined with bitwise OR and tested with a mask or HasFlag, with None as
 * zero.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

[Flags]
public enum AvailableAlertGroupItemFlags
{
    None = 0,
    /// <summary>
    /// 1 &lt;&lt; 1 is 2, so no member here has the value 1, and every flag below doubles the one
    /// before it.
    /// </summary>
    TreatAsPageFailure = (1 << 0x1),
    TreatAsMovingWindow = (1 << 0x2),
    OmitScatterplotImage = (1 << 0x3),
    TriggerByUniqueNodes = (1 << 0x4),
    CheckForConsecutivity = (1 << 0x5),
    MatchAllRecords = (1 << 0x6),
    IgnoreSystemErrors = (1 << 0x7),
    MatchByAsn = (1 << 0x8),
    IsAlertForEnterpriseLightNode = (1 << 0x9),
    AllInstancesTriggered = (1 << 0xA),
    UseOneMinuteIntervals = (1 << 0xB)
}
