/*
 * Collects the numeric caps, floors and defaults that bound counts, sizes and time windows across
 * the system: items per container, chart and report sizes, data retention and query periods,
 * client quotas, and a few negative sentinel identifiers. It holds values only and has no logic,
 * so callers compare their own counts against these fields. Most are const, which C# copies into
 * each calling assembly at compile time, so changing one means rebuilding those callers. The
 * static int and long fields are read at run time, and because they are public and not readonly,
 * any code can reassign them.
 */
using MivoRia.Hawk.Common.Interfaces.ServiceObjects;
using MivoRia.Hawk.Common.Interfaces.ServiceResult;

namespace MivoRia.Hawk.Common.Interfaces.SystemRestrictions
{
    public static class ResourceLimits
    {
        public const int MaxContactsPerContactGroup = 100;
        public const int MaxContactGroupsPerContact = 100;
        public const int MaxDivisionsPerParent = 100;
        public const int MaxContactGroupsPerTest = 100;
        public const int MaxBenchmarkIndexesPerTest = 10;
        /// <summary>
        /// Unlike its per-test neighbour, this is a mutable static field, so callers read its
        /// current value at run time instead of having it fixed in at build time.
        /// </summary>
        public static int MaxBenchmarkIndexesPerDivision = 100;
        public const int MaxTestPerBenchmarkIndex = 1000;
        public const int MaxTestSchedulesPerDivision = 50;
        public const int MaxMaintenanceSchedulesPerDivision = 100;
        public const int MaxSyntheticLocationPerTestConfigurationItem = 300;
        public const int MaxRecipientsPerNotificationGroup = 20;

        /// <summary>
        /// These caps nest: up to 50 items per alert group, each with up to 10 notification groups
        /// and 3 filters. One alert group can therefore reference at most 50 × 10 = 500
        /// notification-group links.
        /// </summary>
        public const int MaxAlertGroupItemsPerAlertGroup = 50;
        public const int MaxNotificationGroupsPerAlertGroupItem = 10;
        public const int MaxFiltersPerAlertGroupItem = 3;

        public const int MaxScheduleItemsPerSchedule = 5;

        public const int MaxFoldersPerProduct = 500;

        public const int MaxParentFolders = 4;

        public const int MaxTestPerParent = 1000;
        public static int MaxTestModuleAccessRestrictionPerContact = 1000;
        public static int MaxVisualizationsPerLevel = 50;

        /// <summary>
        /// Paired with MinApiPushAttempt below, this sets a push-attempt range of 1 to 9. Both are
        /// mutable statics.
        /// </summary>
        public static int MaxApiPushAttempt = 9;
        public static int MinApiPushAttempt = 1;

        public static int MinVisualizationMetric = 1;
        public static int MaxVisualizationMetric = 10;

        //EmailVerification
        public const int InvitationExpirationInDays = 7;
        /// <summary>
        /// Reminder and password-reset links get one day, against the seven-day invitation above.
        /// </summary>
        public const int InvitationReminderExpirationInDays = 1;
        public const int ForgotPasswordExpirationInDays = 1;

        public const int DefaultTestDownloadLimitMb = 12;




        //OutClip

        public const int OutclipInvitationExpirationInDays = 14;
        /// <summary>
        /// Outclip keeps its own expiry periods: 14 days for invitations and 7 for password resets,
        /// both longer than the general 7 and 1 above.
        /// </summary>
        public const int OutclipInvitationReminderExpirationInDays = 1;
        public const int OutclipForgotPasswordExpirationInDays = 7;


        public const int MaxFavoriteItemsToRemember = 20;
        public const int MaxHistoryItemsToRemember = 10;


        //Chart Restrictions
        public const int MaxGlimpseItemsPerPerformanceChart = 20;
        public const int MaxTestsPerPerformanceChart = 50;
        /// <summary>
        /// This is a page size for performance data, separate from the per-chart caps around it.
        /// </summary>
        public const int MaxItemsPerPerformanceDataPage = 1000;
        public const int MaxZonesPerPerformanceChart = 20;
        /// <summary>
        /// Each series dimension has its own constant even though all of them share 200, so
        /// changing one leaves the others as they are.
        /// </summary>
        public const int MaxHostsPerPerformanceChart = 200;
        public const int MaxRequestsPerPerformanceChart = 200;
        public const int MaxIPsPerPerformanceChart = 200;
        public const int MaxErrorCodesPerPerformanceChart = 200;
        public const int MaxTracepointValuesPerPerformanceChart = 200;
        public const int MaxStepNamesPerPerformanceChart = 200;
        public const int MaxASNsPerPerformanceChart = 200;
        public const int MaxMonitorTypesPerPerformanceChart = 200;


        public const int MaxItemsPerPerformanceLookup = 100;

        //Restriction for measurement period
        public const int MaxFloatingDaysFor5MinuteData = 40;
        /// <summary>
        /// The allowed query window grows as resolution coarsens: 40 days of 5-minute data, 60 days
        /// of hourly data and 366 days in general. 366 covers a full year even when it includes
        /// February 29.
        /// </summary>
        public const int MaxFloatingDaysFor1HourData = 60;
        public const int MaxFloatingDaysForDataRetrieval = 366;
        public const int MaxFloatingDaysForSyntheticDataRetrieval = 1095; //3 * 365 
        public const int MaxFloatingDaysForReport = 365;

        /// <summary>
        /// Error data can be queried over at most 5 floating days, though 40 days of it are stored
        /// (next line).
        /// </summary>
        public const int MaxErrorsFloaringDaysForDataRetrieval = 5;
        public const int MaxErrorsTotalDataStorageDays = 40;
        /// <summary>
        /// This matches MaxFloatingDaysForSyntheticDataRetrieval, so that query window reaches back
        /// over the whole storage period.
        /// </summary>
        public const int MaxTotalDataStorageDays = 1095; //3 * 365 
        public const int MaxTotalWaterfallStorageDays = 100; //Waterfall data in days

        public const int MaxGlimpse1HourStorageDays = 30;
        /// <summary>
        /// At 750 days, daily and monthly rollups are kept a little over two years (2 × 365 = 730).
        /// </summary>
        public const int MaxGlimpse1DayStorageDays = 750;
        public const int MaxGlimpse1MonthStorageDays = 750;

        /// <summary>
        /// Finer resolutions get shorter chart windows: 24 hours at one minute gives 24 × 60 = 1440
        /// points, and 30 minutes at one second gives 30 × 60 = 1800 points.
        /// </summary>
        public const int MaxGlimpseDaysForCharting = 5;
        public const int MaxGlimpseHoursFor1MinuteCharting = 24;
        public const int MaxGlimpseMinutesForSecondCharting = 30;

        /// <summary>
        /// A single level may hold 20 chart templates, while 75 is the total across the system.
        /// </summary>
        public const int MaxChartTemplatesPerLevel = 20;
        public const int MaxChartTemplatesSystemWide = 75;

        public const int MaxUIChartGlimpseMetricPerChart = 10;
        public const int MaxUITableGlimpseRecords = 500;
        public const int MaxUIChartMetricPerChart = 10;
        public const int MaxUIMetricPerReport = 10;
        public const int MaxUIMetricPerChartableReport = 5;
        public const int MaxUIChartIndexPerChart = 10;
        public const int MaxScatterplotHourTimeSpan = 24;
        public const int MinChartDisplayHeight = 750;

        //Client Restrictions
        public const int DefaultProductsPerClient = 100;
        public const int DefaultInsightPerClient = 3;
        public const int DefaultTestsPerClient = 10;
        public const int DefaultActiveTestsPerClient = 10;
        public const int DefaultActiveIETestsPerClient = 10;
        public const int DefaultActiveChromeTestsPerClient = 10;
        public const int DefaultActiveEmulatedTestsPerClient = 10;
        public const int DefaultActivePlaybackTestsPerClient = 10;
        public const int DefaultActiveMobilePlaybackTestsPerClient = 10;
        public const int DefaultActiveStreamingTestsPerClient = 10;
        public const int DefaultActiveMobileTestsPerClient = 10;
        public const int DefaultReportsPerClient = 5;
        public const int DefaultReportTemplatesPerClient = 10;
        public const int DefaultDashboardsPerClient = 5;
        public const int DefaultWidgetsPerClient = 10;
        public const int DefaultApdexThreshold = 7000;
        public const int DefaultFavoriteChartsPerLevel = 50;


        /// <summary>
        /// Where a default and a range both exist, the default lies inside it: 100 products sits
        /// between 1 and 500, and 50 favorite charts sits between 1 and 200.
        /// </summary>
        public const int MinProductsPerClient = 1;
        public const int MaxProductsPerClient = 500;
        public const int MinIndexesPerClient = 1;
        public const int MaxIndexesPerClient = 300;
        public const int MinFavoriteChartsPerLevel = 1;
        public const int MaxFavoriteChartsPerLevel = 200;
        public const int MinTestsPerClient = 1;
        public const int MinActiveTestsPerClient = 1;
        /// <summary>
        /// Unlike the other minimums of one, this is zero, so a client may have no active monitor
        /// tests.
        /// </summary>
        public const int MinActiveMonitorTestsPerClient = 0;

        //Limit Templates
        public const int MaxOutclipSnippetsPerWebsite = 10;
        public const int MaxFreeTestUrls = 3;
        public const int MaxTestPerReport = 200;
        public const int MaxZonePerReport = 20;
        public const int MaxHostPerReport = 20;
        public const int MaxHostNameLengthInReport = 64;
        public const int MaxFilterTextLengthInSavedCharts = 1024;
        public const int MaxZonesPerLevel = 10;
        public const int MaxZoneRulesForSystemWide = 512;
        public const int MaxZoneRulesPerLevel = 64;
        /// <summary>
        /// 1.048576E+06 is exactly 1024 × 1024 = 1,048,576. Because the field is a double, any
        /// integer size compared with it is promoted to double.
        /// </summary>
        public const double MaxZoneRuleUploadSize = 1.048576E+06;
        /// <summary>
        /// As a byte, this type limits any value to the range 0 to 255.
        /// </summary>
        public const byte MaxTopErrors = 10;
        public const int MaxEmailAddressesPerField = 5;
        public const int MaxDisplayWaterfallRequests = 2000;
        public const int MaxDisplayWaterfallHosts = 128;
        public const int MaxHttpHeadersPerTest = 30;
        public const int MaxApiRequestHeadersPerEndpoint = 5;
        public const int MaxStorageLengthForContentMatchUploadFileName = 128;
        public const int MaxInstantTestNodes = 5;
        public const int MaxFreeInstantTestsPerDay = 100;
        public const int MaxAlertsPerIncident = 100;

        //Insight Limits
        public const int MaxInsightIndicatorsPerDivision = 30;
        public const int MaxInsightTracepointsPerDivision = 30;
        /// <summary>
        /// The per-test insight caps (20 indicators, 5 tracepoints) sit below the per-division cap
        /// of 30 for each.
        /// </summary>
        public const int MaxInsightIndicatorsPerTest = 20;
        public const int MaxInsightTracepointsPerTest = 5;
        public const int MaxInsightSystemLimitPerDivision = 30;

        //Glimpse Limits
        public const int MaxNodeGroupsPerDivision = 100;
        public const int MaxStepNamesPerChart = 20;
        public const int MaxUniqueKeyValuesPerResponse = 200;
        public const int MaxLifeSpanOfPublicChartInDays = 28;
        /// <summary>
        /// Histogram bucket counts range from MinBucketCountPerHistogram (2) up to this 50.
        /// </summary>
        public const int MaxBucketCountPerHistogram = 50;
        // Mini release #860 charting determines 
        // ***** WARNING: This value should NOT be less then 2 as the .toFixed(1) of 1.25 gives us 1.2 and not 1.3 *****
        public const int MinBucketCountPerHistogram = 2;
        /// <summary>
        /// Daily page views range from 1 to 50,000,000, with a lower 20,000,000 cap per contract
        /// license.
        /// </summary>
        public const int MaxGlimpsePageViewsPerDay = 50000000;
        public const int MaxGlimpsePageViewsPerDayPerContractLicense = 20000000;
        public const int MinGlimpsePageViewsPerDay = 1;
        /// <summary>
        /// Glimpse retention is bounded as ranges: 30 to 1200 days overall and 3 to 31 days for raw
        /// data.
        /// </summary>
        public const int MinGlimpseStorageDays = 30;
        public const int MaxGlimpseStorageDays = 1200;
        public const int MinGlimpseRawStorageDays = 3;
        public const int MaxGlimpseRawStorageDays = 31;

        /// <summary>
        /// These dimension limits use 0 as the floor, so a setting may have none of the item at
        /// all.
        /// </summary>
        public const int MinGlimpsePageGroups = 0;
        public const int MaxGlimpsePageGroups = 100;
        public const int MinGlimpseVariations = 0;
        public const int MaxGlimpseVariations = 30;
        public const int MaxGlimpseTracepoints = 30;
        public const int MaxGlimpseIndicators = 30;
        public const int MaxGlimpseDataviews = 30;
        public const int MinGlimpseDimensions = 0;
        public const int MaxGlimpseDimensions = 10;
        public const int MinGlimpseMetrics = 0;
        public const int MaxGlimpseMetrics = 10;
        /// <summary>
        /// Both are bytes, and the default of 5 consumers sits below the maximum of 30.
        /// </summary>
        public const byte DefaultMaxPullAPIConsumersPerDivision = 5;
        public const byte MaxPullAPIConsumersPerDivision = 30;

        //SystemLevel Limits
        public const int MaxAlertsAPIConsumersForSystem = 3;
        
        //Api Templates v4
        public const int MaxApiTemplatesPerLevel = 10;
        public const int MaxApiTemplatesSystemWide = 10;

        //Google Analytics Dashboard v1
        public const int MaxDashboardPerDivisionParent = 200;
        public const int MaxWidgetsPerDivisionParent = 400;
        public const int MaxWidgetsPerDashboard = 10;
        public const int MaxPublicLinksPerDashboard = 3;

        //Raw http request data v1
        public const int MaxFloatingMinutesForRawHttpRequestData = 15;
        public const int MaxObjectTypeFilterItems = 50;
        /// <summary>
        /// These are negative sentinel identifiers. The value -2 is shared by the self provider,
        /// its type and SelfZoneId below, and ThirdPartyZoneId uses -3.
        /// </summary>
        public const int SelfProviderId = -2;
        public const int SelfProviderTypeId = -2;

        //DataView
        public const int DataViewMaxDistributedMetrics = 3;
        public const int DataViewMaxDistributedDefaultMetrics = 1;
        public const int DataViewMaxDefaultMetrics = 3;

        // Real User Monitoring
        public const int MaxZonesPerRealUserApp = 64;
        public const int MaxAllowedAPMApplicationsForSystem = 50;
        public const int MaxAllowedAPMEndpointsForSystem = 5;

        // Database column allows nvarchar 2048. Front-end needs to enforce this limit when submitting.
        public const int MaxAllowedIPsLength = 2048;

        public static int MaxAlertInstructionTemplatePerDivision = 100;
        public static int SelfZoneId = -2;
        public static int ThirdPartyZoneId = -3;
        /// <summary>
        /// 65535 is 2^16 − 1, the largest value an unsigned 16-bit count can hold.
        /// </summary>
        public static int MaxTemplateLength = 65535; //#896
        public static int MaxTestsForRestAPIQueryStringSupport = 300;
        public static int MaxTestTemplateValueLength = 512; // #1255
        public static int MaxContentZoneRegexLength = 1024;  // #3399
        /// <summary>
        /// When histograms are not trimmed, their value range is 0 to 20,000.
        /// </summary>
        public static int MinHistogramWhenNotTrimming = 0;
        public static int MaxHistogramWhenNotTrimming = 20000;
        public static long MinPageViewsPerMonth = 1000000L;
        public static long MaxPageViewsPerMonth = 999000000L;
        public static long MinPageViewsPerYear = 1000000L;
        /// <summary>
        /// These are declared long because 50,000,000,000 exceeds int.MaxValue (2,147,483,647), so
        /// arithmetic against them should stay in long.
        /// </summary>
        public static long MaxPageViewsPerYear = 50000000000L;
        public static long MaxStandardPricingRate = 1000L;
        public static int MaxTestDataWebhookRequestHeaders = 10;
        public static int MaxLabelsPerDivision = 256;
        public static int MaxFutureContractsPerProduct = 3;
    }
}
