/*
 * Bit flags for a location's capabilities and settings, one power of two per flag from 1 to
 * 1048576, so any mix fits in an int, such as AllowedSchedule|AllowedInstant = 6.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    [Flags]
    public enum AvailableSyntheticLocationFlags : int
    {
        None = 0,
        Paused = 1,
        AllowedSchedule = 2,
        AllowedInstant = 4,
        AllowedEmulatedPlusFeeding = 8,
        AllowedIPv6 = 16,
        AllowedDnsClientService = 32,
        AllowedExtraVerbosity = 64,
        IgnoreFileSizeLimits = 128,
        ForceSslUsage = 256,
        IsCustomNodeSize = 512,
        AllowBulkPlusUrlTests = 1024,
        AllowedFeoFeeding = 2048,
        ValidateIPAddress = 4096,
        AllowRecencyBalancing = 8192,
        ForceDataCenterCaptureUrl = 16384,
        IsExplicitTarget = 32768,
        PreventAutoRetry = 65536,
        ExcludeFromSonarIspOutages = 131072,
        WptProLocation = 262144,
        AllowedHeartbeat = 524288,
        IsEmulator = 1048576,
        // Names 074's node-policy mapper uses for the flags above.
        NodePaused = Paused,
        ScheduledTestsCapable = AllowedSchedule,
        InstantTestsCapable = AllowedInstant,
        IgnoreTestDataSizeLimits = IgnoreFileSizeLimits,
        SecureCoreCommunications = ForceSslUsage
    }
}
