/*
 * Text-matching options as combinable bits; for example, CaseInsensitive | Contains is 2 | 4 = 6.
 */
using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    [Flags]
    public enum AvailableRegexFlag
    {
        None = 0,
        ExactMatch = 1,
        CaseInsensitive = 2,
        Contains = 4,
        StartsWith = 8,
        EndsWith = 16
    }
}
