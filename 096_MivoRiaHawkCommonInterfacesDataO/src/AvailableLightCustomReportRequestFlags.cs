/*
 * Ordinal request flags 1 to 3 map to bits 1, 2 and 4 in the [Flags] twin through 1 << (n - 1).
 * ApplyToAllDivisions is set directly to 8, the next free bit, and has no ordinal counterpart.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableLightCustomReportRequestFlags {
        None = 0,
        ExcludeDayOfWeek = 1,
        ExcludeHourOfDay = 2,
        TreatAsDataView = 3
    }

    [Flags()]
    public enum AvailableLightCustomReportRequestFlagsBitWise {
        None = 0,
        ExcludeDayOfWeek = 1 << ((int)AvailableLightCustomReportRequestFlags.ExcludeDayOfWeek - 1),
        ExcludeHourOfDay = 1 << ((int)AvailableLightCustomReportRequestFlags.ExcludeHourOfDay - 1),
        TreatAsDataView = 1 << ((int)AvailableLightCustomReportRequestFlags.TreatAsDataView - 1),
        ApplyToAllDivisions = 8,
    }
}
