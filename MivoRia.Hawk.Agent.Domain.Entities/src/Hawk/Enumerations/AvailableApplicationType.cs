/*
 * Identifies each kind of application in the system by a one-byte code. None at zero is the unset
 * default, and the other kinds are numbered 1 to 21 without gaps.
 */
using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// The Byte backing limits every value to the range 0 to 255.
    /// </summary>
    public enum AvailableApplicationType : Byte
    {
        None = 0,
        FeederService = 1,
        LogServer = 2,
        ScheduleServer = 3,
        LogAccumulatorService = 4,
        PartitionUpdaterService = 5,
        PartitionReportService = 6,
        AlertNotificationService = 7,
        SyntheticNodeManager = 8,
        UI = 9,
        SyntheticNodeApplication = 10,
        SyntheticNodeService = 11,
        CleanupService = 12,
        UIBackgroundService = 13,
        SystemMonitorServer = 14,
        FileSystemService = 15,
        DbBulkService = 16,
        AutoInstallPublishingServer = 17,
        CaptureServer = 18,
        BackEndConfigurationTool = 19,
        SyntheticPageServer = 20,
        MivoriaChrome = 21
    }
}
