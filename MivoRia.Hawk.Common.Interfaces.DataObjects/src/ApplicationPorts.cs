/*
 * Holds fixed lookups from application names to the ports they listen on. AppPorts maps lowercase
 * names to port text, with null where an application has no port. The named tuples pair the same
 * names with the port as a nullable int, and AppTuples keys those tuples by
 * AvailableApplicationType. Each port is stored twice, as text in AppPorts and as a number in its
 * tuple, so a change must be made in both places.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
   public static class ApplicationPorts
    {
        /// <summary>
        /// Keys are matched exactly and case-sensitively, because the default string comparer is
        /// used. The entries cleanup, syntheticnode and syntheticpage appear only here and have no
        /// tuple.
        /// </summary>
        public static IReadOnlyDictionary<string, string> AppPorts = new Dictionary<string, string>
        {
            { "autoinstallpublishing", null },
            { "capture", null },
            { "cleanup", "50125" },
            { "dbbulk", "50081" },
            { "feeder", "50101" },
            { "filesystem", "50080" },
            { "log", null },
            { "logaccumulator", "50104" },
            { "partitionreport", "50106" },
            { "partitionupdater", "50105" },
            { "schedule", null },
            { "syntheticnode", "50120" },
            { "syntheticpage", null }
        };

        /// <summary>
        /// Item1 equals the AppPorts key and Item2 is its port, or null where AppPorts holds null.
        /// For example, DbBulkService gives 50081, which matches "50081" in AppPorts.
        /// </summary>
        public static readonly Tuple<string, int?> AutoInstallPublishingServer = new Tuple<string, int?>("autoinstallpublishing", null);
        public static readonly Tuple<string, int?> CaptureServer = new Tuple<string, int?>("capture", null);
        public static readonly Tuple<string, int?> DbBulkService = new Tuple<string, int?>("dbbulk", 50081);
        public static readonly Tuple<string, int?> FeederService = new Tuple<string, int?>("feeder", 50101);
        public static readonly Tuple<string, int?> FileSystemService = new Tuple<string, int?>("filesystem", 50080);
        public static readonly Tuple<string, int?> LogAccumulatorService = new Tuple<string, int?>("logaccumulator", 50104);
        public static readonly Tuple<string, int?> LogServer = new Tuple<string, int?>("log", null);
        public static readonly Tuple<string, int?> PartitionReportService = new Tuple<string, int?>("partitionreport", 50106);
        public static readonly Tuple<string, int?> PartitionUpdaterService = new Tuple<string, int?>("partitionupdater", 50105);
        public static readonly Tuple<string, int?> ScheduleServer = new Tuple<string, int?>("schedule", null);

        /// <summary>
        /// Static initializers run in textual order, so this map must stay below the tuple fields
        /// it reads, or its values would be null.
        /// </summary>
        public static IReadOnlyDictionary<AvailableApplicationType, Tuple<string, int?>> AppTuples = new Dictionary<AvailableApplicationType, Tuple<string, int?>>
        {
            { AvailableApplicationType.AutoInstallPublishingServer, AutoInstallPublishingServer },
            { AvailableApplicationType.CaptureServer, CaptureServer },
            { AvailableApplicationType.DbBulkService, DbBulkService },
            { AvailableApplicationType.FeederService, FeederService },
            { AvailableApplicationType.FileSystemService, FileSystemService },
            { AvailableApplicationType.LogServer, LogServer },
            { AvailableApplicationType.LogAccumulatorService, LogAccumulatorService },
            { AvailableApplicationType.PartitionReportService, PartitionReportService },
            { AvailableApplicationType.PartitionUpdaterService, PartitionUpdaterService },
            { AvailableApplicationType.ScheduleServer, ScheduleServer }
        };
    }
}
