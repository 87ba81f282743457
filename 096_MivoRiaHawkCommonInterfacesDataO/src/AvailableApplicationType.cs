/*
 * Identifies the kinds of application or service that make up the system. The enum is byte-backed,
 * with explicit values from None (0) to MivoriaChrome (21). Explicit numbers keep stored values
 * stable when members are reordered, and the byte base caps values at 255.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableApplicationType : byte
    {
        /// <summary>
        /// Default Value
        /// </summary>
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

        /// <summary>
        /// 21 is the highest value; giving a new member 22 leaves every existing number unchanged.
        /// </summary>
        MivoriaChrome = 21
    }
}
