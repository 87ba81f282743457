using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	/// <summary>
	/// Members of the same name in AvailableDivisionFeatures3 share these bits. New features take
	/// the next free bit, which is currently 2^25 = 33554432.
	/// </summary>
	[Flags]
	public enum AvailableFeatures3 : long
	{
		None = 0L,
		InternetWeatherPointPricingEnabled = 1L,
		CDNBenchmarksPublicSubscription = 2L,
		TracingSyntheticTraceEnabled = 4L,
		TracingRealUserTraceEnabled = 8L,
		RumMobileRecords = 16L,
		PortalIPRestriction = 32L,
		UseClickHouseForRumWebQueries = 64L,
		TracingMetricPointPricingEnabled = 128L,
		TracingMetricFixedPricingEnabled = 256L,
		HeartbeatTest = 512L,
		UseClickHouseForSyntheticBgpQueries = 1024L,
		UseClickHouseForN2nQueries = 2048L,
		CDNBenchmarksPublicTests = 4096L,
		CDNBenchmarksPrivateTests = 8192L,
		CDNBenchmarksPrivateTestsOnPublicTraffics = 16384L,
		AllowReportTestAlertNotificationToDbBulk = 32768L,
		WebpageClientAnonymous = 65536L,
		RestAPIMultiDivisionAlertEndpoint = 131072L,
		UseClickHouseForHttpQueries = 262144L,
		CopilotEnabled = 524288L,
		EdwinEnabled = 1048576L,
		InfrastructureEnabled = 2097152L,
		EdwinNavEnabled = 4194304L,
		// AvailableFeatures2 is full: features the schedule server checks for the Hyperfiber network and the UDP monitor
		NetworkSyntheticHyperfiber = 8388608L,
		MonitorTypeUdp = 16777216L
	}
}
