/*
 * Field sort options come in two forms: ordinals 1 and 2, and a [Flags] twin that maps each
 * ordinal n to bit 1 << (n - 1), giving 1 and 2.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableLightCustomTemplateFieldFlags {
        None = 0,
        SortByAscending = 1,
        SortByDescending = 2
    }

    [Flags()]
    public enum AvailableLightCustomTemplateFieldFlagsBitWise {
        None = 0,
        SortByAscending = 1 << ((int)AvailableLightCustomTemplateFieldFlags.SortByAscending - 1),
        SortByDescending = 1 << ((int)AvailableLightCustomTemplateFieldFlags.SortByDescending - 1)
    }
}
