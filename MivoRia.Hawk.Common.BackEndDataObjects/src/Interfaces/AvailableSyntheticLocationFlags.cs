using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Flags of a synthetic location (node); agent copy: 031 Hawk.Enumerations.AvailableSyntheticLocationFlags.
    /// </summary>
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
        EnabledForDnsService = AllowedDnsClientService,
        EnabledForEmulatedPlus = AllowedEmulatedPlusFeeding,
        EnabledForExtraVerbosity = AllowedExtraVerbosity,
        EnabledForForceSslUsage = ForceSslUsage,
        EnabledForIgnoreFileSizeLimits = IgnoreFileSizeLimits,
        EnabledForInstantaneousTests = AllowedInstant,
        EnabledForScheduledTests = AllowedSchedule,
        Private = 2097152,
        SonarDisableFor = ExcludeFromSonarIspOutages,
        AllowBulkPlus = AllowBulkPlusUrlTests,
        AllowEmulatedPlusFeeding = AllowedEmulatedPlusFeeding,
        AllowFeoFeeding = AllowedFeoFeeding,
        AllowHeartbeat = AllowedHeartbeat,
        AllowInstant = AllowedInstant,
        AllowSchedule = AllowedSchedule,
        AllowStreaming = 4194304,
        ExtraVerbosity = AllowedExtraVerbosity,
        UseSslDefault = ForceSslUsage,
        AllowIPv6 = AllowedIPv6,
        ExplicitTarget = IsExplicitTarget,
        EnableDnsClientService = AllowedDnsClientService,
        EnableMonitorEmulatedPlus = AllowedEmulatedPlusFeeding,
        EnableExtraVerbosity = AllowedExtraVerbosity,
        EnableForceSslUsage = ForceSslUsage,
        EnableIgnoreFileSizeLimits = IgnoreFileSizeLimits,
        EnableMonitorInstantaneousTests = AllowedInstant,
        EnableMonitorScheduledTests = AllowedSchedule,
        // names used by the Hawk synthetic library (009)
        DoNotLimitFileSize = IgnoreFileSizeLimits
    }
}
