/*
 * Bit flags for text matching held in a ulong, so options combine, such as
 * CaseInsensitive|Contains = 6.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    [Flags]
    public enum AvailableRegexFlag : ulong
    {
        None = 0,
        ExactMatch = 1,
        CaseInsensitive = 2,
        Contains = 4,
        StartsWith = 8,
        EndsWith = 16
    }
}
