using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	// Available Type Codes

	/// <summary>
	/// flags representing keys which may or may not exist in dictionaries from various sources
	/// </summary>
	[Flags]
	public enum AvailableNonDateKeyFlags : long
	{
		/// <summary>
		/// Each key owns one bit of a 64-bit mask, so bit positions are fixed; renumbering one
		/// changes what every stored mask means.
		/// </summary>
		None = 0,
		Location = 1,
		City = 1 << 1,
		ISP = 1 << 2,
		HostCollection = 1 << 3,
		ContentZone = 1 << 4,
		TransactionStep = 1 << 5,
		/// <summary>
		/// ErrorCode is declared below with bit 17, so this composite already carries bit 17; bits
		/// 15 and 16 are never assigned in this enum.
		/// </summary>
		AllSyntheticTestLevelOnly = Location | City | ISP | TransactionStep | ErrorCode,
		AllSyntheticHostCollectionLevelOnly = Location | City | ISP | HostCollection | TransactionStep,
		AllSyntheticContentZoneLevelOnly = Location | City | ISP | ContentZone | TransactionStep,
		/// <summary>
		/// Covers every synthetic key: bits 0 through 5 plus ErrorCode at bit 17.
		/// </summary>
		AllSyntheticOnly = Location | City | ISP | HostCollection | ContentZone | TransactionStep | ErrorCode,
		Country = 1 << 6,
		Region = 1 << 7,
		CityExternal = 1 << 8,
		PostalCode = 1 << 9,
		AreaCode = 1 << 10,
		DmaCode = 1 << 11,
		ISPExternal = 1 << 12,
		NetworkSpeed = 1 << 13,
		ASN = 1 << 14,
		/// <summary>
		/// Real-user raw keys occupy bits 6 through 14, so they never overlap the synthetic
		/// composites above.
		/// </summary>
		AllRealUserRawOnly = Country | Region | CityExternal | PostalCode | AreaCode | DmaCode | ISPExternal | NetworkSpeed | ASN,
		ErrorCode = 1 << 17,
		Address = 1 << 18,
		Tracepoint = 1 << 19,
		Continent = 1 << 20,
		TransactionStepName = 1 << 21,
		Product = 1 << 22,
		NodeGroup = 1 << 23,
		Browser = 1 << 24,
		BrowserVersion = 1 << 25,
		OS = 1 << 26,
		OSVersion = 1 << 27,
		MobileDevice = 1 << 28,
		MobileDeviceVersion = 1 << 29,
		MobileBrand = 1 << 30,
		/// <summary>
		/// From bit 31 upward the shift is done on a long, because 1 &lt;&lt; 31 on an int is
		/// negative and 1 &lt;&lt; 32 on an int wraps back to 1, which would collide with Location.
		/// </summary>
		ScreenDimensions = ((long)1) << 31,
		PageGroup = ((long)1) << 32,
		Variation = ((long)1) << 33,
		PageUrl = ((long)1) << 34,
		Domain = ((long)1) << 35,
		Organization = ((long)1) << 36,
		UserAgent = ((long)1) << 37,
		ContinentExternal = ((long)1) << 38,
		CountryExternal = ((long)1) << 39,
		RegionExternal = ((long)1) << 40,
		LocationMachineName = ((long)1) << 41,
		ErrorType = ((long)1) << 42,
		MonitorType = ((long)1) << 43,
		IsChildRequest = ((long)1) << 44,
		DateRangeIndex = ((long)1) << 45,
		HistogramIntervalMax = ((long)1) << 46,
		ResponseCode = ((long)1) << 47,
		MimeType = ((long)1) << 48,
		ApdexLevel = ((long)1) << 49,
		ReportType = ((long)1) << 50,
		MobileCarrierNetwork = ((long)1) << 51,
		MobileRadioAccessTechnology = ((long)1) << 52,
		IsAdditionalMonitorType = ((long)1) << 53,
		DayOfWeek = ((long)1) << 54,
		HourOfDay = ((long)1) << 55,
		MinuteOfHour = ((long)1) << 56,
		Minute5OfHour = ((long)1) << 57,
		Facility = ((long)1) << 58,
		DataView = ((long)1) << 59,
		/// <summary>
		/// Bit 60 is the highest used; bits 61 to 63 are free, and bit 63 would make the long
		/// negative.
		/// </summary>
		LatitudeLongitude = ((long)1) << 60
	}

	/// <summary>
	/// flags representing which notification methods are enabled
	/// </summary>
	[Flags]
	public enum AvailableNotificationBitFlag
	{
		/// <summary>
		/// Each channel is a separate bit, so several channels can be combined, for example
		/// EmailHtml | Sms = 17.
		/// </summary>
		None = 0,
		EmailHtml = 1,
		EmailText = 2,
		EmailSms = 4,
		Rss = 8,
		Sms = 16,
		Apns = 32,
		Gcm = 64,
		VoiceCall = 128
	}

	/// <summary>
	/// these severities are deprecated and replaced with the new <see cref="AvailableOutageSeverity"/>. Please do not use this.
	/// </summary>
	public enum AvailableNotificationLevel
	{
		/// <summary>
		/// No explicit values, so Warning is 0 and Improved is 3; any stored data depends on this
		/// order.
		/// </summary>
		Warning,
		Critical,
		Information,
		Improved
	}

	public enum AvailableNotificationType
	{
		/// <summary>
		/// The trailing notes give the value_1, value_2 and value_3 pairs for each choice; the
		/// numbers of this enum are not those values.
		/// </summary>
		DefaultContacts = 0, // (value_1 = 1, value_2 = none)
		DefaultAndAdditional = 1,  // (value_1 = 3, value_2 = AvailableObjectType.Contact/AvailableObjectType.ContactGroup)
		DoNotNotify = 2,
		AdditionalContacts = 3  // (value_1 = value_2 = 2, value_3 =  AvailableObjectType.Contact/AvailableObjectType.ContactGroup)
	}

	/// <summary>
	/// defines a list of error codes for synthetic NTP and remaining consistent with Linux's ntpdate C-library
	/// </summary>
	public enum AvailableNtpErrorCode : byte
	{
		None = 0,
		/// <summary>
		/// Auto-increments from None, giving Timeout = 1 up to KissOfDeathCodeReceived = 5.
		/// </summary>
		Timeout,
		DnsFailure,
		ConnectionFailure,
		InvalidOperatingMode,
		KissOfDeathCodeReceived,
		/// <summary>
		/// 58 is set explicitly, so the values 6 to 57 are unused; Unknown is 0xFF, the byte
		/// maximum, and sits outside the sequential range.
		/// </summary>
		OtherAddressFailure = 58,
		Unknown = 0xFF
	}

	/// <summary>
	/// defines the types of cores for a machine
	/// </summary>
	public enum AvailableNumberOfCoresType
	{
		/// <summary>
		/// Any = 0 means no requirement; after that each member is two cores more than the last,
		/// ending with ThirtyTwoPlus = 16, so the stored number is not the core count.
		/// </summary>
		Any = 0,
		Two,
		Four,
		Six,
		Eight,
		Ten,
		Twelve,
		Fourteen,
		Sixteen,
		Eighteen,
		Twenty,
		TwentyTwo,
		TwentyFour,
		TwentySix,
		TwentyEight,
		Thirty,
		ThirtyTwoPlus
	}

	/// <summary>
	/// table names or type descriptors for the configuration and monitoring panel to allow for potential multiple or different caching rules per each object type
	/// </summary>
	public enum AvailableObjectType
	{
		/// <summary>
		/// Members without an explicit value take the previous value plus one, so new members
		/// belong only at the end or at a pinned value; inserting in the middle renumbers all later
		/// members.
		/// </summary>
		None = 0,
		LanguageString,
		UserAccess,
		Machine,
		Partition,
		System,
		ApplicationParameter,
		ApplicationMachine,
		ApplicationMachineParameter,
		UserRole,
		UserRolePermission,
		Contact,
		ContactGroup,
		ContactGroupItem,
		UserFilter,
		RestrictedIPAccess,
		Reseller,
		Client,
		Division,
		Schedule,
		ScheduleItem,
		SyntheticLocation,
		SyntheticLocationGroup,
		SyntheticLocationGroupItem,
		AlertTemplate,
		AlertTemplateMessage,
		AlertGroup,
		AlertGroupItem,
		Product,
		ProductSubDomain,
		TestFolder,
		Category,
		Test,
		TestTransactionStep,
		TestCategory,
		NotificationGroup,
		AssociatedRequestHeader,
		AlertType,
		AlertSubtype,
		NotificationGroupEmail,
		Country,
		CountryState,
		Permission,
		ChartTemplate,
		SyntheticPopulation,
		InstantTest,
		InstantTestItem,
		Incident,
		IncidentAlertNotification,
		DivisionInsight,
		InsightIndicator,
		InsightTracepoint,
		CustomReportRequest,
		InvalidTestReportDataInterval,
		ApdexThreshold,
		DivisionHost,
		// 56, 57, 58 removed
		WaterfallTemplate = 59,
		FreeTest,
		LightCustomReportTemplate,
		LightCustomReportTemplateField,
		LightCustomReportRequest,
		LightCustomReportRequestFilter,
		DivisionApi,
		BusinessContract,
		ContentZone,
		HostCollectionBlacklist,
		ContentZoneRule,
		TestMiniHar,
		SavedChart,
		SavedChartFilter,
		ApdexFrustrationRatio,
		GlimpseSitePackage,
		GlimpseSite,
		GlimpseSitePageGroup,
		GlimpseSiteVariation,
		BusinessLicenseContract,
		AssociatedGlimpseLicense,
		DivisionLicenses,
		PullApiConsumer,
		RouterHostPattern,
		RouterHost,
		ApiPushTemplate,
		Dashboard,
		Widget,
		DashboardWidget,
		DashboardPublicLink,
		BenchmarkIndex,
		Browser,
		DomainGlobal,
		OrganizationGlobal,
		InternetServiceProviderGlobal,
		Continent,
		CountryStateCity,
		NetworkSpeed,
		Os,
		MobileDevice,
		CertificateData,
		PushApiEndpoint,
		SyntheticMonitorSet,
		SyntheticMonitorPackage,
		SavedChartField,
		GlobalVariable,
		PullApiUsage,
		FileReference,
		MachineHardwareType,
		MachineOperatingSystemFlavor,
		MachineVirtualizationType,
		InternetServiceProvider,
		GeographyCity,
		ContactTestAccessRestriction,
		PricingModel,
		Visualization,
		Facility,
		Storage,
		DataView,
		IdentityProvider,
		IdentityProviderAssertion,
		AlertGroupItemFilter,
		DataViewDimension,
		DataViewMetric,
		AssociatedApplicationVersion,
		CaptureServerSyntheticPopulation,
		BandwidthThrottleSettings,
		AlertInstruction,
		AssociatedModel,
		Model,
		GlimpseProvider,
		Integration,
		IntegrationType,
		SLAPurgeItem,
		IntegrationGroup,
		AssociatedAdvancedSettings,
		EnterpriseInstanceLicense,
		/// <summary>
		/// From here the values are pinned explicitly so the following members keep their numbers
		/// after the gaps; 136 follows EnterpriseInstanceLicense, which auto-increments to 135.
		/// </summary>
		InstanceDnsRecord = 136,
		VisualizationScript,
		GlimpseEvent,
		SyntheticInstanceRejected,
		/// <summary>
		/// Pinned at 140 so the members after SyntheticInstanceRejected (139) keep their stored
		/// numbers.
		/// </summary>
		PointsAllocation = 140,
		GlimpseProviderType,
		ApplicationVersion,
		ApplicationType,
		ApplicationCheck,
		PerformanceReport,
		RegexAssociation,
		GlimpseSonarEntity,
		GlimpseSonarGroup,
		TestTemplateStatusType = 149,
		TestTypeSchema,
		TestTemplate,
		TestTemplateParameter,
		AssociatedTestTemplateParameter,
		TestTemplateApplicationGroup,
		AssociatedRestrictedTestTemplate,
		LabelKey = 156,
		LabelValue,
		AssociatedLabelValue,
		GlimpseSonarLocation,
		GlimpseSonarDevice,
		SonarBusinessContract,
		TestModuleDisplayPreferences = 162,
		Smartboard,
		Component,
		SmartboardComponent,
		AssociatedBenchmarkIndex,
		BgpPeer,
		SmartboardFolder,
		EndpointInstantTest,
		EndpointScheduledTest,
		GlimpseSonarNetworkDevice,
		GeographyIpAddressOverride,
		FavoriteChart,
		WptApiKey,
		QuickChart = 175,
		UserVisualization,
		EndpointInstantTestItem,
		WptBusinessContract,
		WptFolder,
		WptScheduleInterval,
		WptDeviceType,
		WptBrowserType,
		WptConnectionType,
		WptDevice,
		Authentication,
		AuthenticationContact,
		Spotlight,
		EndpointEmployeeApp,
		ServiceLevelObjective,
		ASN,
		AssociatedSlo,
		InternetService,
		InternetWeatherConfig,
		InternetServiceOverride,
		InternetWeatherContract,
		InternetWeatherAlert,
		WptInstantTest,
		CustomInternetService,
		StackMapMappedInternetService,
		TestSuite,
		LocationFromRtt,
		IsDownIncident,
		TracingContract,
		InternetServiceRegion,
		TracingSystem,
		TracingService,
		// 207, 208 and 209 removed
		AssociatedInternetWeatherServicePoint = 210,
		BenchmarkApp,
		InternetSonarPointPricing,
		BenchmarkTest,
		ClickHouseCluster,
		AssociatedBenchmarkTest,
		StackMap,
		EarthView,
		HeartbeatProduct,
		HeartbeatTest,
		EndpointAlertGroupItem,
		ProxyConfig,
		CompositeAlertGroup,
		AccessScope,
		WptInstantTestLegacy,
		WptDeviceResolutionType,
		NodeThresholdRule,
		AssociatedLmService,
		NodeThresholdRuleMetric
	}

	/// <summary>
	/// defines the different OS-es supported
	/// </summary>
	public enum AvailableOperatingSystemType
	{
		/// <summary>
		/// None is 0, so an unset field reads as no operating system; the others auto-increment
		/// from Windows = 1 to Android = 5.
		/// </summary>
		None = 0,
		Windows,
		Linux,
		Mac,
		iPhone,
		Android
	}

	public enum AvailableOperatorType
	{
		/// <summary>
		/// The numbers are explicit and not in logical pairs: NotEquals is 0 and Equals is 1, so a
		/// default zero value reads as NotEquals.
		/// </summary>
		NotEquals = 0,
		Equals = 1,
		GreaterThan = 2,
		GreaterThanOrEquals = 3,
		LessThan = 4,
		LessThanOrEquals = 5,
		NotBetween = 6,
		Between = 7,
		In = 8,
		NotIn = 9
	}

	[Flags]
	public enum AvailableOrchestraResponseStopReason
	{
		/// <summary>
		/// A response can carry several stop reasons at once, for example SystemLimitBytes |
		/// TopRecordsExceeded = 6.
		/// </summary>
		None = 0,
		SystemLimitRecords = 1,
		SystemLimitBytes = 2,
		TopRecordsExceeded = 4,
		TopDimensionsExceeded = 8
	}

	/// <summary>
	/// defines the severity of outages and the offset scale to calculate a score from
	/// </summary>
	public enum AvailableOutageSeverity : byte
	{
		/// <summary>
		/// Declared as byte, so values are limited to 0 to 255.
		/// </summary>
		Unknown = 0,
		Low = 1,
		Medium = 2,
		High = 3,
		/// <summary>
		/// The numbers form an ordered scale where a higher value means more severe, so new levels
		/// must not go above Critical.
		/// </summary>
		Critical = 4 // this must always be the highest severity number, SQL [ClhStagingData+OutageScore+FilterScore] uses this
	}

	/// <summary>
	/// defines additional page content data flags
	/// </summary>
	[Flags]
	public enum AvailablePageFailureDataFlags
	{
		/// <summary>
		/// ScreenshotCapture is the only bit defined; 0 means no extra page data.
		/// </summary>
		None = 0,
		ScreenshotCapture = 1
	}

	/// <summary>
	/// defines an error explanation type for page failures
	/// </summary>
	public enum AvailablePageFailureErrorExplanationType
	{
		/// <summary>
		/// Unknown is 0, so an unset field reads as Unknown, not Node.
		/// </summary>
		Unknown = 0,
		Node,
		Target
	}

	/// <summary>
	/// defines a list of pagespeed optimizations to potentially take advantage of
	/// <para>full list of mapped recommendations found here: HAM/Application/Pagespeed.xml</para>
	/// </summary>
	public enum AvailablePageSpeedRule
	{
		/// <summary>
		/// The rule numbers are explicit from 0 to 34, so a rule's number does not depend on its
		/// place in this list.
		/// </summary>
		None = 0,
		AvoidBadRequest = 1,
		AvoidCSSImport = 2,
		AvoidDocumentWrite = 3,
		CombineExternalCSS = 4,
		CombineExternalJavaScript = 5,
		EnableGzipCompression = 6,
		LeverageBrowserCaching = 7,
		MinifyCSS = 8,
		MinifyHTML = 9,
		MinifyJavaScript = 10,
		MinimizeDnsLookups = 11,
		MinimizeRedirects = 12,
		MinimizeRequestSize = 13,
		OptimizeImages = 14,
		OptimizeTheOrderOfStylesAndScripts = 15,
		ParallelizeDownloadsAcrossHostnames = 16,
		PreferAsyncResources = 17,
		PutCssInTheDocumentHead = 18,
		RemoveQueryStringsFromStaticResources = 19,
		ServeResourcesFromAConsistentUrl = 20,
		ServeScaledImages = 21,
		ServeStaticContentFromACookielessDomain = 22,
		SpecifyACacheValidator = 23,
		SpecifyAVaryAcceptEncodingHeader = 24,
		SpecifyCharsetEarly = 25,
		SpecifyImageDimensions = 26,
		SpriteImages = 27,
		DeferParsingJavaScript = 28,
		EnableKeepAlive = 29,
		InlineSmallCSS = 30,
		InlineSmallJavaScript = 31,
		MakeLandingPageRedirectsCacheable = 32,
		ServerResponseTime = 33,
		AvoidLandingPageRedirects = 34
	}

	/// <summary>
	/// defines additional partition level flags
	/// <para><see cref="AvailablePartitionReplicaSetFlags"/> is for replica set or replica level for more granular details</para>
	/// </summary>
	[Flags]
	public enum AvailablePartitionFlags
	{
		/// <summary>
		/// Selection_Locked and Dedicated are independent bits that can both be set, giving 3.
		/// </summary>
		Default = 0,
		Selection_Locked = 1,
		Dedicated = 2
	}

	/// <summary>
	/// defines additional replica flags
	/// </summary>
	[Flags]
	public enum AvailablePartitionReplicaSetFlags
	{
		/// <summary>
		/// Independent bits; a replica set can be, for example, InTransition | Paused = 6.
		/// </summary>
		Default = 0,
		PullApiUsage = 1,
		InTransition = 2,
		Paused = 4,
		Unused = 8,
		InMaintenance = 16,
		AllowReplicaRealTimeData = 32
	}

	/// <summary>
	/// defines the standard roll-up type for test report averages
	/// </summary>
	public enum AvailablePartitionTestReportMeasurementType
	{
		/// <summary>
		/// Counter is 0, so this also serves as the default value of a field of this type.
		/// </summary>
		Counter = 0,
		Average,
		Median
	}

	/// <summary>
	/// defines data elements available in the extended hydrant partition "big data" pertaining to real-user or synthetic data collection
	/// </summary>
	public enum AvailablePartitionTestReportMetricDataElementType
	{
		/// <summary>
		/// Auto-numbered, so Double is 0 and HyperLogLog is 13; new element kinds go at the end.
		/// </summary>
		Double = 0,
		Histogram,
		BoxPlot,
		RateHistogram,
		Apdex,
		Prediction,
		Average,
		Ratio,
		Sampled,
		HistogramSampled,
		RateHistogramSampled,
		TraceRouteGraph,
		String,
		HyperLogLog
	}

	/// <summary>
	/// defines data series names from partition "big data"
	/// </summary>
	public enum AvailablePartitionTestReportMetricDataType
	{
		/// <summary>
		/// Values are explicit and several were added out of statistical order, for example
		/// Percentile25 = 19 comes after Percentile99 = 16; go by the number, not the position.
		/// </summary>
		Counter = 0,
		Average = 1,
		Median = 2,
		StandardDeviation = 3,
		Min = 4,
		Max = 5,
		GeometricMean = 6,
		Percentile95 = 7,
		Percentile85 = 8,
		Histogram = 9,
		BoxPlot = 10,
		Apdex = 11,
		WeightedCounter = 12,
		WeightedAverage = 13,
		InterQuartileRange = 14,
		Percentile75 = 15,
		Percentile99 = 16,
		GeometricStandardDeviation = 17,
		PercentileCustom = 18,
		Percentile25 = 19,
		RateHistogram = 20,
		Total = 21,
		CumulativeDistributionFunction = 22,
		ApdexPercentileSatisfied = 23,
		ApdexPercentileTolerating = 24,
		ApdexPercentileFrustrated = 25,
		ApdexPercentileNotFrustrated = 26,
		TraceRouteGraph = 27,
		UniqueCounter = 28,
		ChangeDetection = 29,
		MostRecentValue = 30,
		LeastRecentValue = 31,
		ApdexAll = 32,
		Apdex1Second = 33,
		Apdex2Second = 34,
		Apdex3Second = 35,
		Apdex4Second = 36,
		PingPacketLossPct = 37
	}

	/// <summary>
	/// defines optional derivative types for <see cref="AvailablePartitionTestReportMetricDataType.ChangeDetection"/> data
	/// </summary>
	public enum AvailablePartitionTestReportMetricDerivativeType
	{
		// METADONE: Derivative

		None = 0,
		/// <summary>
		/// Auto-numbered from None = 0, so MovingStandardDeviation is 7.
		/// </summary>
		MovingAverage,
		MovingMedian,
		ExponentialSmoothing,
		RateOfChange,
		TrendShift,
		TrendShiftMedian,
		MovingStandardDeviation
	}

	/// <summary>
	/// defines optional modifier flags on metric types
	/// </summary>
	[Flags]
	public enum AvailablePartitionTestReportMetricFlags
	{
		/// <summary>
		/// Modifier bits are combined with the metric type; for example Trim | AcceptNullValues =
		/// 9.
		/// </summary>
		None = 0,
		Trim = 1,
		Sampled = 1 << 1,
		ApplyAfterAggregations = 1 << 2,
		AcceptNullValues = 1 << 3
	}

	/// <summary>
	/// defines histogram behavior for interpreting data points
	/// </summary>
	public enum AvailablePartitionTestReportMetricHistogramDataType
	{
		// METADONE: Histogram
		Counter = 0,
		/// <summary>
		/// Counter is 0, so Rate is 1, Visits is 2 and Value is 3.
		/// </summary>
		Rate,
		Visits,
		Value // N/A
	}

	/// <summary>
	/// defines all of the useable metric types in the partition "big data"
	/// </summary>
	public enum AvailablePartitionTestReportMetricType
	{
		None = 0,
		/// <summary>
		/// TotalPageLoadTime is set to 1 and everything below auto-increments; the "= n" notes mark
		/// checkpoints, such as PingPacketLossPct = 36 and PacketDropPct = 299, for checking that
		/// nothing was inserted.
		/// </summary>
		TotalPageLoadTime = 1,
		PageLoadTime,
		DnsTime,
		ConnectTime,
		SendTime,
		WaitTime,
		/// <summary>
		/// Counting from TotalPageLoadTime = 1 gives ReceiveTime = 7, as the note says.
		/// </summary>
		ReceiveTime, //=7
		TimeToFirstByteTimePage,
		TimeToFirstByteTime,
		TotalLoadTimePage,
		TotalLoadTime,
		DomTime,
		PerceivedLoadTime,
		TotalPageFileSize,
		FileSize,
		TotalPageThroughput,
		Throughput,
		PageViews,
		PageViewsIncomplete,
		PageViewsWithPageLoadErrors,
		PageViewsWithObjectLoadErrors,
		PageViewsWithScriptErrors,
		ItemErrors,
		ScriptErrors,
		ExternalHosts,
		Exits,
		Items,
		ItemsCached,
		PageViewsWithPageDnsErrors,
		PageViewsWithPageConnectionErrors,
		PageViewsWithPageSslErrors,
		PageViewsWithPageResponseErrors,
		PageViewsWithPageContentErrors,
		PageViewsWithObjectContentSystemErrors,
		SslTime,
		PingPacketLossPct, // = 36
		PingRoundTripTime,
		AvailabilityPagePct,
		AvailabilityContentPct,
		ItemsCachedPct,
		PageViewsWithVerifyOnError,
		PageViewsWithCookieCollections,
		PageViewsWithScreenCapture,
		CustomMetrics,
		CustomDimensions,
		FilmStripFrames,
		ServerResponseTime,
		FtpDeleteTime,
		ResponseContentSize,
		ExitPct,
		AvailabilityTransactionStepPct,
		StartRenderingTime,
		WaitReceiveTime,
		DocumentCompleteTime,
		PageSpeedScore,
		TitleTime,
		Connections,
		PageViewsWithPageTimeoutErrors,
		TransactionSteps,
		StartToEndTime,
		ImpactTime,
		PageViewsWithHostCollections,
		PageViewsWithContentZones,
		HostCollections,
		ContentZones,
		ImpactTimePct,
		PageViewsWithFilmStrip,
		AuthenticationTime,
		MailHeloTime,
		Redirections,
		ContentTypesImage,
		ContentTypesScript,
		ContentTypesHtml,
		ContentTypesCss,
		ContentTypesXml,
		ContentTypesFlash,
		ContentTypesMedia,
		ContentTypesOther,
		ItemsNonCached,
		StreamingBufferingCounter,
		StreamingBufferingInitialTime,
		StreamingBufferingTotalTime,
		StreamingWaitTime,
		StreamingPlayTime,
		StreamingBandwidth,
		StreamingDroppedFrames,
		ContentLoadTime,
		DomInteractiveTime,
		ExitToEntryTime,
		ExitToLoadTime,
		RedirectTime,
		UniqueUsers,
		Visits,
		EntryToLoadTime,
		PagesPerVisit,
		FullConnectTime,
		WireTime,
		ClientTime,
		Conversions,
		SalesItems,
		SalesRevenue,
		BounceRatePerAvgDocumentCompleteTime,
		ConversionRatePerAvgDocumentCompleteTime,
		RevenueRatePerAvgDocumentCompleteTime,
		PageViewRatePerAvgDocumentCompleteTime,
		ConversionRate, // METADONE
		ContentTypesFont,
		ContentTypeBytesImage,
		ContentTypeBytesScript,
		ContentTypeBytesHtml,
		ContentTypeBytesCss,
		ContentTypeBytesXml,
		ContentTypeBytesFlash,
		ContentTypeBytesMedia,
		ContentTypeBytesOther,
		ContentTypeBytesFont,
		BlockedTime,
		Crashes,
		CrashPct,
		MemoryWarnings,
		MemoryWarningPct,
		AboveTheFoldTime,
		DomContentLoadedEventTime,
		LoadEventTime,
		SpeedIndex,
		ItemsSend,
		ItemsReceive,
		BytesSend,
		BytesReceive,
		TestTime,
		UniqueTestRuns,
		LocalClockOffsetPositiveTime,
		LocalClockOffsetNegativeTime,
		RoundTripDelayTime,
		RootDelayTime,
		RootDispersion,
		DownTimePct,
		ImpactTimeSelf,
		ImpactTimePctSelf,
		ImpactTimeThirdParty,
		ImpactTimePctThirdParty,
		DownloadedBytesSelf,
		LogOutTime,
		SearchTime,
		ListTime,
		ProductRequestCount,
		PublishTime,
		PublishSize,
		SubscribeTime,
		SubscribeSize,
		/// <summary>
		/// UniqueNodes is 151 only as long as no member above it was added or removed.
		/// </summary>
		UniqueNodes, // = 151
		UniqueASNs,
		UniqueCities,
		UniqueCountries,
		Hops,
		TotalPageFileSizeActual,
		TotalAjaxTime,
		VisuallyCompleteTime,
		AdjustedAvailabilityPagePct,
		PageViewsPurged,
		ContentTypeTimeImage,
		ContentTypeTimeScript,
		ContentTypeTimeHtml,
		ContentTypeTimeCss,
		ContentTypeTimeXml,
		ContentTypeTimeFlash,
		ContentTypeTimeMedia,
		ContentTypeTimeOther,
		ContentTypeTimeFont,
		BytesReceiveAvg,
		BytesSendAvg,
		ConnectTimeAvg,
		DnsTimeAvg,
		FullConnectTimeAvg,
		ReceiveTimeAvg,
		SslTimeAvg,
		TotalLoadTimePageAvg,
		WaitTimeAvg,
		EngagementTime, // = 179
		FirstEngagementTime,
		TimeOnPage,
		PageAborts,
		Waterfalls,
		AlertsCritical,
		AlertsWarning,
		AlertsImproved,
		BounceRatePerAvgContentLoadTime,
		ConversionRatePerAvgContentLoadTime,
		PageViewRatePerAvgContentLoadTime,
		RevenueRatePerAvgContentLoadTime,
		BounceRatePerAvgDomLoadTime,
		ConversionRatePerAvgDomLoadTime,
		PageViewRatePerAvgDomLoadTime,
		RevenueRatePerAvgDomLoadTime,
		BounceRatePerAvgVisuallyCompleteTime,
		ConversionRatePerAvgVisuallyCompleteTime,
		PageViewRatePerAvgVisuallyCompleteTime,
		RevenueRatePerAvgVisuallyCompleteTime,
		HandshakeTime,
		ConnectionDuration,
		MaxReceiveRate,
		MaxTransmitRate,
		SignalQuality,
		SignalStrength,
		FirstContentfulPaintTime,
		FirstPaintTime,
		FullyLoadedTime,
		FullyVisibleTime,
		TimeToUserAction,
		Formula,
		ExpirationTime,
		FirstInputDelayTime,
		LinkQuality,
		Rssi,
		RssiMax,
		SessionTerminations,
		SessionTerminationsPct,
		TimeToInteractive,
		AverageFramesPerSecond,
		DnsA,
		DnsNs,
		DnsCname,
		DnsAaaa,
		DnsOther,
		AlertTriggerTotal,
		AlertTriggerPct,
		AlertTriggerUniqueUsers,
		AlertAcrossValue,
		AlertAcrossTrailingValue,
		BgpAnnouncements,
		BgpWithdrawals,
		BgpEvents,
		ActualRuntimeDifferentialSec,
		NoSqlProcessingTimeDifferentialSec,
		Jitter,
		DownloadBandwidth,
		UploadBandwidth,
		EndpointAppScore,
		EndpointDeviceScore,
		NetworkScore,
		PageViewsWithPageUnavailable, // = 241
		CumulativeLayoutShift,
		LargestContentfulPaintTime,
		CpuCores,
		CpuUsage,
		DiskBytesRead,
		DiskBytesWritten,
		MemoryCapacity,
		MemoryUsage,
		NetworkBytesRead,
		NetworkBytesWritten,
		LighthousePerformanceScore,
		LighthouseAccessiblityScore,
		LighthouseBestPracticesScore,
		LighthousePwaScore,
		LighthouseSeoScore,
		CpuEvaluateScript,
		Cpuv8Compile,
		CpuParseHTML,
		CpuParseAuthorStyleSheet,
		CpuUpdateLayoutTree,
		CpuLayout,
		CpuPaint,
		CpuFunctionCall,
		CpuFireAnimationFrame,
		CpuXhrLoad,
		CpuIdle,
		FullyLoadedCpuTime,
		FullyLoadedCpuPct,
		DomElements,
		EffectiveBpsDoc,
		LongJsTaskTime,
		LongJsTaskCount,
		LongestJsTaskTime,
		RenderBlockingCss,
		RenderBlockingJs,
		TotalBlockingTime,
		NamedField,
		BgpReachabilityPct,
		SyntheticExperienceScore,
		BgpRpkiMatches,
		BgpRpkiUnmatchedLength,
		BgpRpkiUnmatchedOriginAsn,
		DnssecTime,
		MainThreadExecution,
		TransferTime,
		TransferSize,
		LongJsTasks,
		Mss,
		PathMtu,
		NprobePacketsIn,
		NprobePacketsOut,
		CallQualityScore,
		CallThroughput,
		TotalRuns,
		PageViewsWithTraceRouteLoops,
		NodeProcessingTime,
		InteractionToNextPaint,
		PacketDropPct, // = 299
		NProbeRFactor25Percentile,
		PingPacketLossPctPerRun,
		OutageScorePageViews,
		OutageScorePageViewsIncomplete,
		OutageScorePageViewsBenchmarks,
		OutageScorePageViewsIncompleteBenchmarks,
		OutageScoreClientCount,
		OutageScoreClientsWithOutageCount,
		OutageScoreIsEndOfOutage,
		OutageScore,
		OutageScoreClientsWithDowntimeCount,
		OutageScoreDivisionsWithDowntimeCount,
		PingPacketsSent,
		PingPacketsSuccess,
		HistoricalDowntimePct,
		PingPacketLossPctPredecessor,
		PingRoundTripTimePredecessor,
		PingPacketsSentPredecessor,
		PingPacketsSuccessPredecessor,
		OutageDuration,
		ScreenCaptures,
		DeadClicks,
		ErrorClicks,
		RageClicks,
		ThrashedCursor,
		NumberOfRequests,
		ThrashedCursorPct,
		AddressesPerHop,
		PageViewsSsl,
		PageViewsWithPageNoResponseErrors,
		PageViewsByOutageIspAsn,
		PageViewsByOutageIspAsnDestinationPair,
		OutageIspAsnIsEndOfOutage,
		OutageDurationAsn, // = 333
		PageViewsWithPageTransactionErrors,
		PageViewsWithPageOtherErrors,
		HttpErrorCount,
		NetworkErrorCount,
		AppErrorCount,
		CrashCount,
		FreezeCount,
		FreezeTime,
		BatteryPct,
		TimeToFullyDisplay,
		DecodedResponseSize,
		BgpPathChanges,
		AlertDetectedTestRuns,
		BgpPeerPrefixesV4,
		BgpPeerPrefixesV6,
		SessionsWithHttpErrors,
		SessionsWithNetworkErrors,
		RequestsPerSession,
		BannerExchangeTime,
		ServiceRequestExchangeTime,
		SessionsWithCrashes,
		ScreenLoadTime,
		CrashRatePerSession,
		ErrorRatePerSession,
		SessionsWithErrors,
		NonCrashErrorCount,
		SessionErrorPct,
		SessionCrashPct,
		SessionLength,
		/// <summary>
		/// Checkpoint 363; the chart members after it continue from 364.
		/// </summary>
		UniqueHopAddresses, // = 363
		CumulativeLayoutShiftScore,
		FirstContentfulPaintScore,
		LargestContentfulPaintScore,
		LegacyExperienceScore,
		TotalBlockingTimeScore,
		ContentZonesForCharting,
		HostCollectionsForCharting,
		PageViewsWithContentZonesForCharting,
		/// <summary>
		/// New metric types go after this last member, so existing numbers stay fixed.
		/// </summary>
		PageViewsWithHostCollectionsForCharting,

		// PRUNEDTYPES
		// PRUNEDDONE
	}
}
