/*
 * Per-location settings as bits, mixing the Paused state with permissions and overrides.
 * AllowedSchedule | AllowedInstant is 2 | 4 = 6, and None clears all.
 */
using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    [Flags]
    public enum AvailableSyntheticLocationFlags
    {
        None = 0,
        Paused = 1 << 0,
        AllowedSchedule = 1 << 1,
        AllowedInstant = 1 << 2,
        AllowedEmulatedPlusFeeding = 1 << 3,
        AllowedIPv6 = 1 << 4,
        AllowedDnsClientService = 1 << 5,
        AllowedExtraVerbosity = 1 << 6,
        IgnoreFileSizeLimits = 1 << 7,
        ForceSslUsage = 1 << 8,
        IsCustomNodeSize = 1 << 9,
        AllowBulkPlusUrlTests = 1 << 10,
        AllowedFeoFeeding = 1 << 11
    }
}
