/*
 * Alert group item options stored as combinable bits; None is zero and the named values start at
 * 0x000002.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    using System;

    [Flags]
    public enum AvailableAlertGroupItemFlags
    {
        None = 0x000000,
        TreatAsPageFailure = 0x000002,
        TreatAsMovingWindow = 0x000004,
        OmitScatterplotImage = 0x000008,
        TriggerByUniqueNodes = 0x000010,
        CheckForConsecutivity = 0x000020,
        MatchAllRecords = 0x000040,
        IgnoreSystemErrors = 0x000080,
    }
}
