/*
 * Lists application kinds as explicit byte values, from None at 0 to CaptureServerLoadBalancer at
 * 24. The blank lines group members but don't change any value. Because the base type is byte,
 * every value must stay within 0 to 255.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableApplicationType : byte {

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
		MivoriaChrome = 21,
		AgentEmulatorService = 22,
		EndpointAgent = 23,
		CaptureServerLoadBalancer = 24
	}
}
