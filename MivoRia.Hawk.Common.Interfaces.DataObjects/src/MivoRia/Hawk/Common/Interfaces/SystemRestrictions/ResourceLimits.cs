using System.Collections.Generic;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.Interfaces.SystemRestrictions
{
    /// <summary>
    /// Holds both const and static fields. A const value is copied into each calling assembly when
    /// that assembly is compiled, so changing one needs those callers rebuilt. A static field is
    /// read at run time, and any code can assign a new value to a non-readonly one.
    /// </summary>
    public static class ResourceLimits
    {
        /// <summary>
        /// Maximum number of Contacts allowed for each ContactGroup
        /// </summary>
        public const int MaxContactsPerContactGroup = 100;

        /// <summary>
        /// Maximum number of Contactgroups allowed to be contained by Contact
        /// </summary>
        public const int MaxContactGroupsPerContact = 100;
        /// <summary>
        /// Number of Corporates/Businesses/Any other parent divisions allowed under each structure (self versus third party)
        /// </summary>
        public const int MaxDivisionsPerParent = 100;

        /// <summary>
        /// Maximum number of Contactgroups allowed to be contained by Test
        /// </summary>
        public const int MaxContactGroupsPerTest = 100;

        /// <summary>
        /// Maximum number of Benchmark Indexes allowed, to be associated with tests
        /// (This Benchmark Index NOT the Glimpse Index)
        /// </summary>
        public const int MaxBenchmarkIndexesPerTest = 10;

        /// <summary>
        /// Maximum number of tests per Benchmark Index.
        /// </summary>
        public const int MaxTestPerBenchmarkIndex = 3000;

        /// <summary>
        /// Maximum number of test schedule per division.
        /// </summary>
        public const int MaxTestSchedulesPerDivision = 999;

        /// <summary>
        /// Maximum number of maintenance schedule per division.
        /// </summary>
        public const int MaxMaintenanceSchedulesPerDivision = 999;

        /// <summary>
        /// Maximum number of Synthetic locations allowed to be contained by each TestConfigurationItem
        /// </summary>
        public const int MaxSyntheticLocationPerTestConfigurationItem = 300;

        /// <summary>
        /// Maximum number of recipients allowed for each notification group
        /// </summary>
        public const int MaxRecipientsPerNotificationGroup = 20;

        /// <summary>
        /// Maximum number of AlertGroupItems allowed for each AlertGroup
        /// </summary>
        public const int MaxAlertGroupItemsPerAlertGroup = 50;

        /// <summary>
        /// Maximum number of NotificationGroups allowed for each AlertGroupItem
        /// </summary>
        public const int MaxNotificationGroupsPerAlertGroupItem = 10;

        /// <summary>
        /// Maximum number of Filters allowed for each AlertGroupItem
        /// </summary>
        public const int MaxFiltersPerAlertGroupItem = 3;

        /// <summary>
        /// Maximum number of ScheduleItems allowed for each schedule
        /// </summary>
        public const int MaxScheduleItemsPerSchedule = 25;

        /// <summary>
        /// Number of folders allowed under each product
        /// </summary>
        public const int MaxFoldersPerProduct = 500;

        /// <summary>
        /// Number of parent folders allowed, parent folder means root level folder. eg. Products, Instances. 
        /// </summary>
        public const int MaxParentFolders = 4;

        /// <summary>
        /// Number of tests allowed under each product or node.
        /// </summary>
        public const int MaxTestPerParent = 1000;

        /// <summary>
        /// Number of days for invitation to be expired.
        /// </summary>
        public const int InvitationExpirationInDays = 7;

        /// <summary>
        /// Number of days for reminder invitation to be expired.
        /// </summary>
        public const int InvitationReminderExpirationInDays = 1;

        /// <summary>
        /// Number of days for forgot password to be expired.
        /// </summary>
        public const int ForgotPasswordExpirationInDays = 1;

        /// <summary>
        /// Maximum number of Mb's allowed for the default download quota
        /// </summary>
        public const int DefaultTestDownloadLimitMb = 12;

        /// <summary>
        /// Maximum items allowed, to be remembered for Test Configuration History for Favorite action
        /// </summary>
        public const int MaxFavoriteItemsToRemember = 20;

        /// <summary>
        /// Maximum items allowed, to be remembered for Test Configuration History for Standard action
        /// </summary>
        public const int MaxHistoryItemsToRemember = 10;

        /// <summary>
        /// Max number of Glimpse (Environment) allowed to appear on a chart
        /// </summary>
        public const int MaxGlimpseItemsPerPerformanceChart = 20;

        /// <summary>
        /// Max number of Tests allowed on the Performance Charts
        /// </summary>
        public const int MaxTestsPerPerformanceChart = 50;

        /// <summary>
        /// Maximum result set size per performance data page.
        /// </summary>
        public const int MaxItemsPerPerformanceDataPage = 1000;

        /// <summary>
        /// Max number of Zones allowed to appear on a chart
        /// </summary>
        public const int MaxZonesPerPerformanceChart = 20;

        /// <summary>
        /// Max number of Hosts allowed to appear on a chart
        /// </summary>
        public const int MaxHostsPerPerformanceChart = 200;

        /// <summary>
        /// Max number of Requests allowed to appear on a chart
        /// </summary>
        public const int MaxRequestsPerPerformanceChart = 200;

        /// <summary>
        /// Max number of Request IPs allowed to appear on a chart
        /// </summary>
        public const int MaxIPsPerPerformanceChart = 200;

        /// <summary>
        /// Max number of Error Codes allowed to appear on a chart
        /// </summary>
        public const int MaxErrorCodesPerPerformanceChart = 200;

        /// <summary>
        /// Max number of Tracepoint Metric Values allowed to appear on a chart.
        /// </summary>
        public const int MaxTracepointValuesPerPerformanceChart = 200;

        /// <summary>
        /// Max number of Step Names allowed to appear on a chart.
        /// </summary>
        public const int MaxStepNamesPerPerformanceChart = 200;

        /// <summary>
        /// Max number of ASNs allowed to appear on a chart
        /// </summary>
        public const int MaxASNsPerPerformanceChart = 200;

        /// <summary>
        /// Max number of Monitor Types allowed to appear on a chart
        /// </summary>
        public const int MaxMonitorTypesPerPerformanceChart = 200;

        /// <summary>
        /// Max number of items allowed within a Performance Lookup.
        /// </summary>
        public const int MaxItemsPerPerformanceLookup = 100;

        /// <summary>
        /// Max number of days for which 5-minute data could be retrieved via a floating time window
        /// </summary>
        public const int MaxFloatingDaysFor5MinuteData = 40;

        /// <summary>
        /// Max number of days for which hourly data could be retrieved via a floating time window
        /// </summary>
        public const int MaxFloatingDaysFor1HourData = 60;

        /// <summary>
        /// Max number of days allowed to be represented by a floating time window
        /// </summary>
        public const int MaxFloatingDaysForDataRetrieval = 366;
       
        /// <summary>
        /// Max number of days allowed to be represented by a floating time window for Synthetic Data Retrieval data
        /// </summary>
        public const int MaxFloatingDaysForSyntheticDataRetrieval = 1095;

        /// <summary>
        /// Max number of days for which report could be retrieved via a floating time window
        /// </summary>
        public const int MaxFloatingDaysForReport = 365;

        /// <summary>
        /// Max number of days for which test error data could be retrieved via a floating time window
        /// </summary>
        public const int MaxErrorsFloaringDaysForDataRetrieval = 5;

        /// <summary>
        /// The maximum number of days of test error data that is stored/retrievable for a product*, test, or instance-test
        /// </summary>
        public const int MaxErrorsTotalDataStorageDays = 40;

        /// <summary>
        /// The maximum number of days of test data that is stored/retrievable for a product*, test, or instance-test
        /// </summary>
        public const int MaxTotalDataStorageDays = 1095;

        /// <summary>
        /// The maximum number of days of waterfall data that is stored/retrievable for a product*, test, or instance-test
        /// </summary>
        public const int MaxTotalWaterfallStorageDays = 100;

        /// <summary>
        /// The maximum number of days of Glimpse 1-Hour data that is stored/retrievable for the account.
        /// </summary>
        public const int MaxGlimpse1HourStorageDays = 30;

        /// <summary>
        /// The maximum number of days of Glimpse 1-Day data that is stored/retrievable for the account.
        /// </summary>
        public const int MaxGlimpse1DayStorageDays = 750;

        /// <summary>
        /// The maximum number of days of Glimpse 1-Month data that is stored/retrievable for the account.
        /// </summary>
        public const int MaxGlimpse1MonthStorageDays = 750;

        /// <summary>
        /// The maximum number of days of Glimpse 1-Second (LIVE) data that is allowed to be returned with regard to charting
        /// </summary>
        public const int MaxGlimpseDaysForCharting = 7;

        /// <summary>
        /// The maximum number of hours of Glimpse 1-Minute data that is allowed to be returned with regard to charting
        /// </summary>
        public const int MaxGlimpseHoursFor1MinuteCharting = 24;

        /// <summary>
        /// The maximum number of minute of Glimpse 1-Second (LIVE) data that is allowed to be returned with regard to charting
        /// </summary>
        public const int MaxGlimpseMinutesForSecondCharting = 30;

        /// <summary>
        /// The maximum number of new Chart Templates allowed per level (per account/product/instance)
        /// </summary>
        public const int MaxChartTemplatesPerLevel = 20;

        /// <summary>
        /// The maximum number of new Chart Templates allowed system-wide
        /// </summary>
        public const int MaxChartTemplatesSystemWide = 75;

        /// <summary>
        /// The metric chart API version 2.5 uses to request for waterfall data per request
        /// </summary>
        public const int MaxDisplayWaterfallRequests = 2500;

        /// <summary>
        /// The metric chart API version 2.5 uses to request for waterfall data per host
        /// </summary>
        public const int MaxDisplayWaterfallHosts = 128;


        /// <summary>
        /// The 17 Headers came from APIRequestCore
        /// Adding 13 extra for new customize headers, X-CP-API-Consumer-Email, X-CP-API-Consumer-Name etc.
        /// </summary>
        public const int MaxHttpHeadersPerTest = 30;

        /// <summary>
        /// The maximum number of HTTP Headers to be sent to SMI and attributed to a 
        /// Transaction request (an Endpoint Instance test). This does not apply to 
        /// website tests since they do not store information based on individual requests.
        /// </summary>
        public const int MaxApiRequestHeadersPerEndpoint = 7;

        /// <summary>
        /// The maximum number of nodes an instant test can be executed from 
        /// </summary>
        public const int MaxInstantTestNodes = 5;

        /// <summary>
        /// The maximum number of Free instant tests per day.
        /// </summary>
        public const int MaxFreeInstantTestsPerDay = 100;
      

        /// <summary>
        /// The maximum number of Max alerts per Incident
        /// </summary>
        public const int MaxAlertsPerIncident = 100;

        /// <summary>
        /// Maximum indicators allow to associate with above 
        /// </summary>
        public const int MaxInsightIndicatorsPerDivision = 30;
        /// <summary>
        /// These per-division limits match MaxInsightIndicatorsPerDivision (30) and
        /// MaxInsightSystemLimitPerDivision (30). The per-test limits below are 25, which is lower
        /// than the division limits.
        /// </summary>
        public const int MaxInsightTracepointsPerDivision = 30;
        /// <summary>
        /// Per-test limit of 25, which stays below the per-division limit of 30.
        /// </summary>
        public const int MaxInsightIndicatorsPerTest = 25;
        /// <summary>
        /// Tracepoints share the 25 per-test cap that indicators have.
        /// </summary>
        public const int MaxInsightTracepointsPerTest = 25;

        // Insight indicators and insight tracepoints share the same limit
        public const int MaxInsightSystemLimitPerDivision = 30;

        /// <summary>
        /// Regardless of the Varchar Storage Width. This is the limit.
        /// </summary>
        public const int MaxStorageLengthForContentMatchUploadFileName = 128;

        /// <summary>
        /// These are UI display caps for charts and reports. MaxUIMetricPerChartableReport (5) is
        /// half of MaxUIMetricPerReport (10).
        /// </summary>
        public const int MaxUIChartGlimpseMetricPerChart = 10;
        public const int MaxUITableGlimpseRecords = 500;
        public const int MaxUIChartMetricPerChart = 10;
        public const int MaxUIMetricPerReport = 10;
        public const int MaxUIMetricPerChartableReport = 5;
        public const int MaxUIChartIndexPerChart = 10;
        /// <summary>
        /// Counted in hours, so a scatterplot covers at most one day.
        /// </summary>
        public const int MaxScatterplotHourTimeSpan = 24;
        /// <summary>
        /// A minimum height, not a maximum, unlike the other values in this group.
        /// </summary>
        public const int MinChartDisplayHeight = 750;

        /// <summary>
        /// DefaultProductsPerClient (100) falls inside the
        /// MinProductsPerClient..MaxProductsPerClient range of 1..2500.
        /// </summary>
        public const int DefaultProductsPerClient = 100;
        /// <summary>
        /// Default number of insights per account/client.
        /// </summary>
        public const int DefaultInsightPerClient = 3;

        /// <summary>
        /// Maximum default number of tests per account/client
        /// </summary>
        public const int DefaultTestsPerClient = 10;

        /// <summary>
        /// Maximum default number of active tests per account/client (not paused)
        /// </summary>
        public const int DefaultActiveTestsPerClient = 10;

        /// <summary>
        /// Maximum default number of active (not paused) Internet Explorer tests per account/client
        /// </summary>
        public const int DefaultActiveIETestsPerClient = 10;

        /// <summary>
        /// Maximum default number of active (not paused) Google Chrome tests per account/client
        /// </summary>
        public const int DefaultActiveChromeTestsPerClient = 10;

        /// <summary>
        /// Maximum default number of active (not paused) Browser Emulated tests per account/client
        /// </summary>
        public const int DefaultActiveEmulatedTestsPerClient = 10;

        /// <summary>
        /// Maximum default number of active (not paused) Playback tests per account/client
        /// </summary>
        public const int DefaultActivePlaybackTestsPerClient = 10;

        /// <summary>
        /// Maximum default number of active (not paused) Mobile Playback tests per account/client
        /// </summary>
        public const int DefaultActiveMobilePlaybackTestsPerClient = 10;

        /// <summary>
        /// Maximum default number of active (not paused) Streaming tests per account/client
        /// </summary>
        public const int DefaultActiveStreamingTestsPerClient = 10;

        /// <summary>
        /// Maximum default number of active (not paused) Mobile tests per account/client
        /// </summary>
        public const int DefaultActiveMobileTestsPerClient = 10;

        /// <summary>
        /// Maximum default number of active (not paused) BGP tests per account/client
        /// </summary>
        public const int DefaultActiveBgpTestsPerClient = 10;

        /// <summary>
        /// Maximum default number of reports per account/client
        /// </summary>
        public const int DefaultReportsPerClient = 5;

        /// <summary>
        /// Maximum default number of report templates per account/client
        /// </summary>
        public const int DefaultReportTemplatesPerClient = 10;

        /// <summary>
        /// Maximum default number of dashboards per account/client
        /// </summary>
        public const int DefaultDashboardsPerClient = 5;

        /// <summary>
        /// Maximum default number of Symphony dashboards per account/client
        /// </summary>
        public const int DefaultSymphonyDashboardsPerClient = 100;

        /// <summary>
        /// Maximum default number of widgets per account/client
        /// </summary>
        public const int DefaultWidgetsPerClient = 10;

        /// <summary>
        /// Max number of minutes for which raw HTTP request data could be retrieved via a floating time window
        /// </summary>
        public const int MaxFloatingMinutesForRawHttpRequestData = 15;

        /// <summary>
        /// Clients can set their own Apdex threshold, this one is applied to the whole account
        /// </summary>
        public const int DefaultApdexThreshold = 7000;

        /// <summary>
        /// Minimum number of products per account/client
        /// </summary>
        public const int MinProductsPerClient = 1;

        /// <summary>
        /// Maximum number of products per account/client
        /// </summary>
        public const int MaxProductsPerClient = 2500;

        /// <summary>
        /// Minimum number of indexes per account/client
        /// </summary>
        public const int MinIndexesPerClient = 1;

        /// <summary>
        /// Maximum number of indexes per account/client
        /// </summary>
        public const int MaxIndexesPerClient = 300;

        /// <summary>
        /// Minimum number of favorite charts per level
        /// </summary>
        public const int MinFavoriteChartsPerLevel = 1;

        /// <summary>
        /// Maximum number of favorite charts per level
        /// </summary>
        public const int MaxFavoriteChartsPerLevel = 200;

        /// <summary>
        /// Default number of favorite charts per level
        /// </summary>
        public const int DefaultFavoriteChartsPerLevel = 50;

        /// <summary>
        /// Minimum number of tests per account/client
        /// </summary>
        public const int MinTestsPerClient = 1;

        /// <summary>
        /// Minimum number of active (not paused) tests per account/client
        /// </summary>
        public const int MinActiveTestsPerClient = 1;

        /// <summary>
        /// Minimum number of active (not paused) Monitor tests per account/client
        /// </summary>
        public const int MinActiveMonitorTestsPerClient = 0;


        
        /// <summary>
        /// Report caps. MaxTestPerReport (200) is ten times the zone and host caps of 20.
        /// </summary>
        public const int MaxTestPerReport = 200;
        public const int MaxZonePerReport = 20;
        public const int MaxHostPerReport = 20;
        /// <summary>
        /// Host names are limited to 64 characters within a report.
        /// </summary>
        public const int MaxHostNameLengthInReport = 64;

        /// <summary>
        /// MaxContentZoneRegexLength takes its value from this field, so changing it changes that
        /// limit too.
        /// </summary>
        public const int MaxFilterTextLengthInSavedCharts = 1024;

        /// <summary>
        /// Maximum number of zones allowed per level
        /// </summary>
        public const int MaxZonesPerLevel = 10;

        /// <summary>
        /// The maximum number of Zone Rules (aka: Remote Endpoints) SystemWide
        /// </summary>
        public const int MaxZoneRulesForSystemWide = 512;

        /// <summary>
        /// The maximum number of Zone Rules (aka: Remote Endpoints) per level (ie: account/product/instance)
        /// </summary>
        public const int MaxZoneRulesPerLevel = 64;

        /// <summary>
        /// The maximum upload size allowed in bytes. Default value is 1024 * 1024 * 1 = 1048576
        /// </summary>
        public const double MaxZoneRuleUploadSize = 1048576;

        /// <summary>
        /// Declared as byte, so it can never go above 255.
        /// </summary>
        public const byte MaxTopErrors = 10;

        /// <summary>
        /// The maximum number of email addresses allowed in a 'To' field
        /// </summary>
        public const int MaxEmailAddressesPerField = 5;

        /// <summary>
        /// Maximum number of node groups per division
        /// </summary>
        public const int MaxNodeGroupsPerDivision = 100;

        /// <summary>
        /// The maximum number of Step Names allowed per chart.
        /// </summary>
        public const int MaxStepNamesPerChart = 200;

        /// <summary>
        /// The maximum number of values allowed per unique key
        /// </summary>
        public const int MaxUniqueKeyValuesPerResponse = 200;

        /// <summary>
        /// Public chart default expire date needs to be within the next 28 days
        /// </summary>
        public const int MaxLifeSpanOfPublicChartInDays = 28;

        /// <summary>
        /// The maximum bucket count that could be used when generating a histogram.
        /// </summary>
        public const int MaxBucketCountPerHistogram = 50;

        /// <summary>
        /// The minimum bucket count that could be used when generating a histogram.
        /// </summary>
        public const int MinBucketCountPerHistogram = 2;

        /// <summary>
        /// The maximum number of pageviews per day.
        /// </summary>
        public const int MaxGlimpsePageViewsPerDay = 50000000;

        /// <summary>
        /// The maximum number of pageviews that can be added to a daily license
        /// </summary>
        public const int MaxGlimpsePageViewsPerDayPerContractLicense = 20000000;

        /// <summary>
        /// The minimum number of pageviews for a Glimpse license
        /// </summary>
        public const int MinGlimpsePageViewsPerDay = 1;

        /// <summary>
        /// The minimum number of days for which Glimpse data could be stored (rounded/raw/daily)
        /// </summary>
        public const int MinGlimpseStorageDays = 30;

        /// <summary>
        /// The maximum number of days for which Glimpse data could be stored (rounded/raw/daily)
        /// </summary>
        public const int MaxGlimpseStorageDays = 1200;

        /// <summary>
        /// The minimum number of days for which Glimpse/Endpoint data could be stored (raw - 5 seconds data)
        /// </summary>
        public const int MinGlimpseRawStorageDays = 3;

        /// <summary>
        /// The maximum number of days for which Glimpse data could be stored (raw/5 seconds data)
        /// </summary>
        public const int MaxGlimpseRawStorageDays = 31;


        /// <summary>
        /// Aliased to MinGlimpseRawStorageDays, so Endpoint and Glimpse share the same raw-storage
        /// minimum of 3 days. The Endpoint maximum (90) is separate from Glimpse's 31.
        /// </summary>
        public const int MinEndpointRawStorageDays = MinGlimpseRawStorageDays;
        /// <summary>
        /// MinRestV2TokenExpiryDays takes its value from this field, so changing it also moves the
        /// token expiry floor.
        /// </summary>
        public const int MaxEndpointRawStorageDays = 90;

        /// <summary>
        /// The minimum number of Glimpse Page Groups for a Glimpse license
        /// </summary>
        public const int MinGlimpsePageGroups = 0;

        /// <summary>
        /// The maximum number of Glimpse Page Groups for a Glimpse license
        /// </summary>
        public const int MaxGlimpsePageGroups = 100;

        /// <summary>
        /// The minimum number of Glimpse Variations for a Glimpse license
        /// </summary>
        public const int MinGlimpseVariations = 0;

        /// <summary>
        /// The maximum number of Glimpse Variations for a Glimpse license
        /// </summary>
        public const int MaxGlimpseVariations = 30;

        /// <summary>
        /// The maximum number of Glimpse custom Tracepoints for a Glimpse license
        /// </summary>
        public const int MaxGlimpseTracepoints = 30;

        /// <summary>
        /// The maximum number of Glimpse custom Indicators for a Glimpse license
        /// </summary>
        public const int MaxGlimpseIndicators = 30;

        /// <summary>
        /// The maximum number of DataViews for a Glimpse license
        /// </summary>
        public const int MaxGlimpseDataviews = 30;

        /// <summary>
        /// The minimum number of allowed Dimensions per Indicator/Tracepoint
        /// </summary>
        public const int MinGlimpseDimensions = 0;

        /// <summary>
        /// The maximum number of allowed Dimensions per Indicator/Tracepoint
        /// </summary>
        public const int MaxGlimpseDimensions = 10;

        /// <summary>
        /// The minimum number of allowed Metrics per Tracepoint
        /// </summary>
        public const int MinGlimpseMetrics = 0;

        /// <summary>
        /// The maximum number of allowed Metrics per Tracepoint
        /// </summary>
        public const int MaxGlimpseMetrics = 10;

        /// <summary>
        /// The maximum number of endpoints data could be pulled per Division as a default
        /// </summary>
        public const byte DefaultMaxPullAPIConsumersPerDivision = 5;

        /// <summary>
        /// The maximum number of endpoints data could be pulled per Division
        /// </summary>
        public const byte MaxPullAPIConsumersPerDivision = 100;

        /// <summary>
        /// The maximum number of endpoints alerts can be send to for system
        /// </summary>
        public const int MaxAlertsAPIConsumersForSystem = 3;

        /// <summary>
        /// The maximum number of api templates allowed per level
        /// </summary>
        public const int MaxApiTemplatesPerLevel = 100;

        /// <summary>
        /// The maximum number of api templates allowed system-wide
        /// </summary>
        public const int MaxApiTemplatesSystemWide = 100;


        /// <summary>
        /// The static fields from here on are not const. Their values can be reassigned at run
        /// time, and callers read whatever value is current.
        /// </summary>
        public static int MaxBenchmarkIndexesPerDivision = 100;

        /// <summary>
        /// MaxSymphonyDashboardsPerDivisionParent (10000) is reused as the value of
        /// MaxLocationsPerSonarContract and MaxNumOfCustomApps.
        /// </summary>
        public const int MaxDashboardPerDivisionParent = 200;
        public const int MaxSymphonyDashboardsPerDivisionParent = 10000;
        public const int MaxWidgetsPerDivisionParent = 400;
        /// <summary>
        /// MaxWidgetsPerDivisionParent (400) is forty times the per-dashboard cap of 10.
        /// </summary>
        public const int MaxWidgetsPerDashboard = 10;
        public const int MaxPublicLinksPerDashboard = 3;
        public static int MaxTestModuleAccessRestrictionPerContact = 1000;
        public static int MaxVisualizationsPerLevel = 50;
        /// <summary>
        /// The push attempt count ranges over 1..9 inclusive.
        /// </summary>
        public static int MaxApiPushAttempt = 9;
        public static int MinApiPushAttempt = 1;

        /// <summary>
        /// The visualization metric count ranges over 1..10 inclusive.
        /// </summary>
        public static int MinVisualizationMetric = 1;
        public static int MaxVisualizationMetric = 10;
        public static int MaxAlertInstructionTemplatePerDivision = 100;

        /// <summary>
        /// Negative ids are used here, which cannot collide with the usual positive identity
        /// values. Self uses -2 and third party uses -3, so each of these ids must stay distinct
        /// from the other.
        /// </summary>
        public const int SelfProviderId = -2;
        public const int SelfProviderTypeId = -2;
        public static int SelfZoneId = -2;
        /// <summary>
        /// Must differ from SelfZoneId (-2) so the two zone kinds can be told apart.
        /// </summary>
        public static int ThirdPartyZoneId = -3;
        /// <summary>
        /// DataView metric caps. The distributed default (1) lies within the distributed maximum
        /// (3).
        /// </summary>
        public const int DataViewMaxDistributedMetrics = 3;
        public const int DataViewMaxDistributedDefaultMetrics = 1;
        public const int DataViewMaxDefaultMetrics = 3;

        public const int MaxZonesPerRealUserApp = 64;

        /// <summary>
        /// System-wide caps on APM applications and endpoints.
        /// </summary>
        public const int MaxAllowedAPMApplicationsForSystem   = 50;
        public const int MaxAllowedAPMEndpointsForSystem      = 5;
        /// <summary>
        /// Maximum length of the allowed-IPs value.
        /// </summary>
        public const int MaxAllowedIPsLength = 2048;

        public const int MaxAllowedTestWebhookEndpoints = 25;

        /// <summary>
        /// int.MaxValue puts no practical cap on the count. The defaults below (10 SLOs, 20 tests
        /// per SLO) are what apply before any override.
        /// </summary>
        public const int MaxAllowedSLOsForSystem = int.MaxValue;
        public const int MaxAllowedTestsPerSLOForSystem = int.MaxValue;
        public const int DefaultSLOsForSystem = 10;
        public const int DefaultTestsPerSLOForSystem = 20;
        /// <summary>
        /// 65535 is the largest value an unsigned 16-bit number can hold.
        /// </summary>
        public static int MaxTemplateLength = 65535;
        public static int MaxTestsForRestAPIQueryStringSupport = 300;
        /// <summary>
        /// Takes its value from MaxZoneRulesForSystemWide, so it equals 512 until either field
        /// changes. Because the field is static, it is copied when the class initializes and does
        /// not track later assignments.
        /// </summary>
        public static int MaxTestTemplateValueLength = MaxZoneRulesForSystemWide;
        /// <summary>
        /// Copied from the const MaxFilterTextLengthInSavedCharts, so it is 1024.
        /// </summary>
        public static int MaxContentZoneRegexLength = MaxFilterTextLengthInSavedCharts;
        /// <summary>
        /// The histogram range when not trimming is 0..20000.
        /// </summary>
        public static int MinHistogramWhenNotTrimming = 0;
        public static int MaxHistogramWhenNotTrimming = 20000;
        /// <summary>
        /// Declared as long because MaxPageViewsPerYear (50000000000) is larger than int.MaxValue
        /// (2147483647). The monthly maximum of 2000000000 still fits in an int.
        /// </summary>
        public static long MinPageViewsPerMonth = 1000000;
        public static long MaxPageViewsPerMonth = 2000000000;
        public static long MinPageViewsPerYear = 1000000;
        /// <summary>
        /// 50000000000 only fits because the field is a long.
        /// </summary>
        public static long MaxPageViewsPerYear = 50000000000;
        /// <summary>
        /// Upper bound of the standard pricing rate.
        /// </summary>
        public static long MaxStandardPricingRate = 1000;
        /// <summary>
        /// Webhook request headers are capped at 10.
        /// </summary>
        public static int MaxTestDataWebhookRequestHeaders = 10;
        public static int MaxLabelsPerDivision = 256;
        /// <summary>
        /// Reuses MaxSymphonyDashboardsPerDivisionParent, giving 10000.
        /// </summary>
        public static int MaxLocationsPerSonarContract = MaxSymphonyDashboardsPerDivisionParent;

        /// <summary>
        /// Timeout range is 5..480 inclusive.
        /// </summary>
        public static int MaxAllowedTimeout = 480;
        public static int MinAllowedTimeout = 5;

        /// <summary>
        /// Session length range is 5..1440. 1440 equals 24 * 60, the number of minutes in a day.
        /// </summary>
        public static int MaxAllowedSessionLength = 1440;
        public static int MinAllowedSessionLength = 5;


        /// <summary>
        /// Maximum number of endpoint tests.
        /// </summary>
        public static int MaxNumEndpointTests = 1000;
        /// <summary>
        /// Maximum number of devices.
        /// </summary>
        public static int MaxNumDevices = 100000;
        /// <summary>
        /// Reuses MaxSymphonyDashboardsPerDivisionParent, giving 10000.
        /// </summary>
        public static int MaxNumOfCustomApps = MaxSymphonyDashboardsPerDivisionParent;

        /// <summary>
        /// Default tracing prices. The synthetic and metric defaults are both 0.
        /// </summary>
        public static int TracingDefaultListPrice      = 145;
        public static int TracingDefaultSyntheticPrice = 0;
        public static int TracingDefaultMetricPrice    = 0;

        /// <summary>
        /// Tracing span bounds mirror the page-view bounds: 1000000..2000000000 per month and
        /// 1000000..50000000000 per year. They are long so that the yearly maximum fits.
        /// </summary>
        public static long MinTracingSpansPerMonth = 1000000;
        public static long MaxTracingSpansPerMonth = 2000000000;
        public static long MinTracingSpansPerYear  = 1000000;
        public static long MaxTracingSpansPerYear  = 50000000000;

        /// <summary>
        /// Private BGP peers default to 0, with at most 50 allowed.
        /// </summary>
        public static long DefaultBGPPrivatePeers = 0;
        public static long MaxAllowedBGPPrivatePeers = 50;

        /// <summary>
        /// Both defaults (8 and 80) fall inside InternetWeatherPointPriceMin..Max, which is 1..100.
        /// </summary>
        public static int InternetWeatherPointPricingServicePriceDefault = 8;
        public static int InternetWeatherPointPricingIspPriceDefault = 80;


        /// <summary>
        /// Point prices are bounded to 1..100 inclusive.
        /// </summary>
        public static int InternetWeatherPointPriceMax = 100;
        public static int InternetWeatherPointPriceMin = 1;

        /// <summary>
        /// Heartbeat multiplier range is 0.05..10.0. This is a float, so values near a bound can
        /// carry rounding error.
        /// </summary>
        public static float MinHeartbeatPointMultiplier = 0.05f;
        public static float MaxHeartbeatPointMultiplier = 10.0f;

        /// <summary>
        /// Declared as short, so values are limited to 32767.
        /// </summary>
        public static short MaxRestV2TokenExpiryDays = 730;
        /// <summary>
        /// Set from MaxEndpointRawStorageDays, so the token expiry floor is 90 days and the ceiling
        /// is 730.
        /// </summary>
        public static short MinRestV2TokenExpiryDays = MaxEndpointRawStorageDays;

        /// <summary>
        /// Maximum number of object type filter items.
        /// </summary>
        public const int MaxObjectTypeFilterItems = 50;

        /// <summary>
        /// A public static list that is not readonly. Both the reference and its contents can be
        /// changed by any caller, and a change affects every reader of the enterprise feature set.
        /// </summary>
        public static List<AvailableFeatures2> EnterpriseClientFeatures2 = new List<AvailableFeatures2>
        {
            // Menu
            AvailableFeatures2.BGPDashboard,
            AvailableFeatures2.Contacts,
            AvailableFeatures2.ControlCenter,
            AvailableFeatures2.ContactGroups,
            AvailableFeatures2.Nodes,
            AvailableFeatures2.Alerts,
            AvailableFeatures2.AccountActivity,
            AvailableFeatures2.AccountInfo,
            AvailableFeatures2.Explorer,
            AvailableFeatures2.UserRoles,
            AvailableFeatures2.Schedules,
            AvailableFeatures2.CustomVisualization,
            AvailableFeatures2.UsageReport,

            // Tabs
            AvailableFeatures2.TestSmartboard,
            AvailableFeatures2.SyntheticSmartboard,
            AvailableFeatures2.TracingSmartboard,
            AvailableFeatures2.TraceRouteSmartboard,
            AvailableFeatures2.BGPSmartboard,
            AvailableFeatures2.NodeToNodeSmartboard,
            AvailableFeatures2.SyntheticDashboard,
            AvailableFeatures2.TestDashboard,
            AvailableFeatures2.TracingDashboard,
            AvailableFeatures2.SystemDashboard,
            AvailableFeatures2.NodeSmartboard,
            AvailableFeatures2.Incidents,
            AvailableFeatures2.BgpPeers,
            AvailableFeatures2.TestRecords,
            AvailableFeatures2.RumRecords,
            AvailableFeatures2.SyntheticRecords,
            AvailableFeatures2.WptRecords,
            AvailableFeatures2.WptSmartboard,
            AvailableFeatures2.InternetWeatherDashboard,
            AvailableFeatures2.Instances,

            // Instant test
            AvailableFeatures2.EndpointInstantTest,
            AvailableFeatures2.SyntheticInstantTest
        };

        /// <summary>
        /// Enterprise flags that belong to the AvailableFeatures3 enum are kept here, separate from
        /// the AvailableFeatures2 list.
        /// </summary>
        public static List<AvailableFeatures3> EnterpriseClientFeatures3 = new List<AvailableFeatures3>
        {
            AvailableFeatures3.RumMobileRecords,
        };

        #region Web page test Server specific ResourceLimits.
        /// <summary>
        /// Webpage Client Free Feature Flags
        /// </summary>
        public static readonly List<AvailableFeatures> WptFreeClientFeatureFlags = new List<AvailableFeatures>
        {
            AvailableFeatures.PublicLinksEnabled
        };

        /// <summary>
        /// readonly fixes which list this field refers to, but entries can still be added or
        /// removed at run time.
        /// </summary>
        public static readonly List<AvailableFeatures2> WptFreeClientFeatureFlags2 = new List<AvailableFeatures2>
        {
            // Menu
            AvailableFeatures2.ForceToNewUIEnabled,
            AvailableFeatures2.ManageWebpageInstantTests,
            AvailableFeatures2.WebpageClientFree,

            AvailableFeatures2.WptDashboard
        };
        #endregion

        #region Web page test Server specific ResourceLimits.
        /// <summary>
        /// Webpage Client Pro Feature Flags
        /// </summary>
        public static readonly List<AvailableFeatures> WptProClientFeatureFlags = new List<AvailableFeatures>
        {
            AvailableFeatures.PublicLinksEnabled,
            AvailableFeatures.APIPull,
            AvailableFeatures.APIAlert,
            AvailableFeatures.ZoneDataEnabled,
            AvailableFeatures.SelfVersusThirdPartyZonesEnabled
        };

        /// <summary>
        /// The Pro tier includes everything in the Free AvailableFeatures2 list except
        /// WebpageClientFree, which it replaces with WebpageClientPro. It also adds the alerting,
        /// contact and WPT record/smartboard entries.
        /// </summary>
        public static readonly List<AvailableFeatures2> WptProClientFeatureFlags2 = new List<AvailableFeatures2>
        {
            // Menu
            AvailableFeatures2.ForceToNewUIEnabled,
            AvailableFeatures2.ManageWebpageInstantTests,
            AvailableFeatures2.WebpageClientPro,
            AvailableFeatures2.Contacts,         
            AvailableFeatures2.ControlCenter,                  
            AvailableFeatures2.Alerts,         
            AvailableFeatures2.AccountActivity,                  
            AvailableFeatures2.WptRecords,
            AvailableFeatures2.WptSmartboard,
            AvailableFeatures2.WptDashboard            
        };
        #endregion
    }
}
