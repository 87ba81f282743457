/*
 * Maps service names to port numbers in two forms: name and port pairs for a set of services, and
 * a lookup table keyed by name. A null port marks a service that has no fixed port in these
 * tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public class ApplicationPorts
	{
		/// <summary>
		/// Item1 is the same name used as a key in AppPorts and Item2 the port, so both forms give
		/// the same pair for each of these services.
		/// </summary>
		public static readonly Tuple<string, int?> FeederService = new Tuple<string, int?>("feeder", 50101);
		public static readonly Tuple<string, int?> FileSystemService = new Tuple<string, int?>("filesystem", 50080);
		public static readonly Tuple<string, int?> LogServer = new Tuple<string, int?>("log", null);
		public static readonly Tuple<string, int?> LogAccumulatorService = new Tuple<string, int?>("logaccumulator", 50104);
		public static readonly Tuple<string, int?> PartitionReportService = new Tuple<string, int?>("partitionreport", 50106);
		public static readonly Tuple<string, int?> PartitionUpdaterService = new Tuple<string, int?>("partitionupdater", 50105);
		public static readonly Tuple<string, int?> DbBulkService = new Tuple<string, int?>("dbbulk", 50081);
		public static readonly Tuple<string, int?> CaptureServer = new Tuple<string, int?>("capture", null);
		public static readonly Tuple<string, int?> ScheduleServer = new Tuple<string, int?>("schedule", null);
		public static readonly Tuple<string, int?> AlertNotificationService = new Tuple<string, int?>("alertnotification", 50107);
		public static readonly Tuple<string, int?> AutoInstallPublishingServer = new Tuple<string, int?>("autoinstallpublishing", null);

		/// <summary>
		/// Also lists syntheticnode, syntheticpage and cleanup, which have no tuple. The indexer
		/// throws for an unknown name, so TryGetValue is needed to tell a missing name from a null
		/// port.
		/// </summary>
		public static Dictionary<string, string> AppPorts = new Dictionary<string, string>()
		{
			{"feeder", "50101"},
			{ "filesystem", "50080"},
			{"log", null },
			{ "logaccumulator", "50104"},
			{ "partitionreport", "50106"},
			{ "partitionupdater", "50105"},
			{ "dbbulk", "50081"},
			{ "capture", null},
			{ "schedule", null},
			{ "alertnotification", "50107" },
			{ "syntheticnode", "50120" },
			{ "syntheticpage", null },
			{ "autoinstallpublishing", null },
			{ "cleanup", "50125" }
		};
	}
}
