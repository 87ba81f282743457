namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	/// <summary>
	/// Codes 0 to 27 are all marked legacy, and only 28 to 31 carry other roles. None (0) is itself
	/// a legacy report, so an unset field does not mean no report.
	/// </summary>
	public enum AvailablePartitionTestReportType
	{
		None = 0,				// legacy test report

		Test = 1,				// legacy test report
		HostCollection = 2,		// legacy test report
		ContentZone = 3,		// legacy test report

		Glimpse = 4,			// legacy test report
		GlimpseRaw = 5,			// legacy test report

		Request = 6,			// legacy test report

		RecentErrors = 7,		// default "Error List" report - legacy test report

		BenchmarkIndex = 8,		// legacy test report

		GlimpseMobileRequest = 9,		// legacy test report
		GlimpseMobileRequestRaw = 10,	// legacy test report
		GlimpseMobileScreen = 11,		// legacy test report
		GlimpseMobileScreenRaw = 12,	// legacy test report

		/// <summary>
		/// Sampled variants (13 to 15, 19, 21, 23, 25, 27) are separate codes, not a flag on the
		/// raw report.
		/// </summary>
		GlimpseRawSampled = 13,					// legacy test report
		GlimpseMobileRequestRawSampled = 14,	// legacy test report
		GlimpseMobileScreenRawSampled = 15,		// legacy test report

		GlimpseDataView = 16,					// legacy test report

		GlimpseFlex = 17,						// legacy test report
		GlimpseFlexRaw = 18,					// legacy test report
		GlimpseFlexRawSampled = 19,				// legacy test report

		GlimpseErrors = 20,						// legacy test report
		GlimpseErrorsSampled = 21,				// legacy test report

		GlimpseProviderProductRaw = 22,			// legacy test report
		GlimpseProviderProductRawSampled = 23,	// legacy test report

		GlimpseWebZoneRaw = 24,					// legacy test report
		GlimpseWebZoneRawSampled = 25,			// legacy test report

		GlimpseAjaxRaw = 26,					// legacy test report
		GlimpseAjaxRawSampled = 27,				// legacy test report

		CustomReports = 28,		// custom reports

		Alerts = 29,			// divison-level alerts
		AlertItems = 30,		// alerts for a specific test

		RequestGlimpse = 31,	// request glimpse
	}
}
