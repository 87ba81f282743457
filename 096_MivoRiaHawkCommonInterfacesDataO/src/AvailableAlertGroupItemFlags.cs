/*
 * Alert group item options, each a single bit from 2 up to 128, combined with bitwise OR; None (0)
 * means no option is set.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    using System;

    [Flags]
    public enum AvailableAlertGroupItemFlags
    {
        None = 0,

        TreatAsPageFailure = 1 << 1,

        TreatAsMovingWindow = 1 << 2,

        OmitScatterplotImage = 1 << 3,

        TriggerByUniqueNodes = 1 << 4,

        CheckForConsecutivity = 1 << 5,

        MatchAllRecords = 1 << 6,

        IgnoreSystemErrors = 1 << 7
    }
}
