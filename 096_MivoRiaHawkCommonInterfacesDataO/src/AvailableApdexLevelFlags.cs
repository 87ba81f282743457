/*
 * Apdex levels as bits 1, 2 and 4; all three combined give 7.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    using System;

    [Flags]
    public enum AvailableApdexLevelFlags
    {
        None = 0,

        Satisfied = 1 << 0,

        Tolerating = 1 << 1,

        Frustrated = 1 << 2
    }
}
