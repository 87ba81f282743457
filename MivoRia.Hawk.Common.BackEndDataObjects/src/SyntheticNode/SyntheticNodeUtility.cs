/*
 * Keeps process-wide settings for the synthetic test node as static state: the key name,
 * description and default of each configuration parameter, plus properties that expose the current
 * values. Most properties read and write plain static fields. The server URL properties instead
 * guard their fields with one shared lock, because a base URL, an array of override URLs and an
 * index into that array change together. The log, schedule and configuration URL getters return
 * the override when one is set and the base value otherwise.
 */
using System;
using System.Drawing.Imaging;

using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public static partial class SyntheticNodeUtility
    {
        /// <summary>
        /// These four parallel-job keys are public, while most other keys here are private, so code
        /// outside the class can look up the same parameter names.
        /// </summary>
        public const string ParameterMaxParallelJobsDnsTrace = "MaxParallelJobsDnsTrace";
        public const string ParameterMaxParallelJobsEmulated = "MaxParallelJobsEmulated";
        public const string ParameterMaxParallelJobsSingleObject = "MaxParallelJobsSingleObject";
        public const string ParameterMaxParallelJobsTraceRoute = "MaxParallelJobsTraceRoute";
        /// <summary>
        /// Public upper bound for the count of tests requested from the schedule server in one
        /// request; the MaxTestsToRequest property itself has no setter, so the stored value cannot
        /// be changed from outside the class.
        /// </summary>
        public const int AbsoluteMaxTestsToRequest = 64;
        public const string LogServerPath = "/hawklogserver";
        public const string LogServerUrlSuffix = "/sn.ashx";
        public const string ScheduleServerPath = "/hawkscheduleserver";
        public const string ScheduleServerUrlSuffix = "/sn.ashx";
        /// <summary>
        /// Configuration and feeder endpoints use their own handler names rather than the shared
        /// "/sn.ashx" suffix.
        /// </summary>
        public const string SyntheticNodeConfigurationUrlSuffix = "/sncfg.ashx";
        public const string SyntheticNodeFeederUrlSuffix = "/snfeed.ashx";
        /// <summary>
        /// Has two composite-format placeholders, so string.Format must be given two arguments; for
        /// example, 5 and "abc" produce "?t=5&amp;d=abc", and supplying fewer arguments throws a
        /// FormatException.
        /// </summary>
        public const string SyntheticNodeFeederUrlQueryStringFormat = "?t={0}&d={1}";


        /// <summary>
        /// Marked obsolete, so any use compiles with a warning that points to the replacement named
        /// in the message; the value is still available here.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public const int MaxRecursions = 64;
        /// <summary>
        /// Public range for the browser view-port height in pixels, 300 to 2000; width below uses
        /// the same numbers.
        /// </summary>
        public const int ParameterViewPortHeightMin = 300;
        public const int ParameterViewPortHeightMax = 2000;
        public const int ParameterViewPortWidthMin = 300;
        public const int ParameterViewPortWidthMax = 2000;

        #region Synthetics Constants

        /// <summary>
        /// The four synthetic experience-score constants below are all obsolete, so using them
        /// compiles with a warning; being const, their values are copied into calling assemblies
        /// when those are compiled.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public const double SyntheticExperienceScorePerfectNetworkTime = 20d;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public const double SyntheticExperienceScoreZeroNetworkTime = 100d;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public const double SyntheticExperienceScoreNetworkPacketLossWeight = 2d;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public const double SyntheticExperienceScoreNetworkTimeWeight = 1d;

        #endregion Synthetics Constants

        #region =====  Configuration Parameters  =====

        /// <summary>
        /// Each setting has a private key string, a human-readable description and, for some
        /// booleans, a default constant; the key text is what names the parameter, not the C#
        /// identifier.
        /// </summary>
        private const string ParameterAllowBrowserInstanceToMakeRequests = "AllowBrowserInstanceToMakeRequests";
        private const string ParameterAllowBrowserInstanceToMakeRequestsDescription = "If set, it'll allow the SNB instances to make their own requests to the Schedule-Server.";
        private const string ParameterAllowCaptureOnErrorDataForAllTransactionSteps = "AllowCaptureOnErrorDataForAllTransactionSteps";
        private const string ParameterAllowCaptureOnErrorDataForAllTransactionStepsDescription = "If set, it'll allow the capture-on-error data to be collected for all transaction steps (not just the last two).";
        /// <summary>
        /// Unlike the next two child-error switches, which default to false, capture-on-error data
        /// is collected for all transaction steps unless this setting is turned off.
        /// </summary>
        private const bool ParameterAllowCaptureOnErrorDataForAllTransactionStepsDefault = true;
        private const string ParameterAllowChildTooManyBytesErrorToStopTest = "AllowChildTooManyBytesErrorToStopTest";
        private const string ParameterAllowChildTooManyBytesErrorToStopTestDescription = "If set, it'll allow the child-request 'Too-Many-Bytes' error to stop the given SNE*/SNB* test.";
        private const bool ParameterAllowChildTooManyBytesErrorToStopTestDefault = false;
        private const string ParameterAllowChildTooManyRedirectsErrorToStopTest = "AllowChildTooManyRedirectsErrorToStopTest";
        private const string ParameterAllowChildTooManyRedirectsErrorToStopTestDescription = "If set, it'll allow the child-request 'Too-Many-Redirects' error to stop the given SNE*/SNB* test.";
        private const bool ParameterAllowChildTooManyRedirectsErrorToStopTestDefault = false;
        private const string ParameterAllowSpeedIndexCalculationsOnFilmstrip = "AllowSpeedIndexCalculationsOnFilmstrip";
        private const string ParameterAllowSpeedIndexCalculationsOnFilmstripDescription = "If set, enables SpeedIndex calculations on filmstrip images going through HAR processing. Currently only affects Chrome browser.";
        private const bool ParameterAllowSpeedIndexCalculationsOnFilmstripDefault = false;
        private const string ParameterCleanupOldBrowserTestFilesFreqSec = "CleanupOldBrowserTestFilesFreqSec";
        private const string ParameterCleanupOldBrowserTestFilesFreqSecDescription = "Specifies the frequency (in seconds) for cleaning up old browser test files.";
        private const string ParameterLogServerUrl = "LogServerUrl";
        /// <summary>
        /// Public so other code can compare against or fall back to the local default; the value
        /// points at localhost and is only a default.
        /// </summary>
        public const string ParameterLogServerUrlDefault = "http://localhost/hawklogserver/sn.ashx";
        private const string ParameterLogServerUrlDescription = "Specifies the Log-Server URL, which is used as the destination for sending test results.";
        private const string ParameterMaxAssociatedContentZones = "MaxAssociatedContentZones";
        private const string ParameterMaxAssociatedContentZonesDescription = "Specifies the max-#-of-associated content-zones that are permitted for each SNO/SNE/SNB-* request.";
        /// <summary>
        /// Public ceiling for associated content zones; the MaxAssociatedContentZones setter below
        /// stores any value it is given without checking it against this number.
        /// </summary>
        public const int AbsoluteMaxAssociatedContentZones = 12;
        private const string ParameterMaxPageSpeedResourceIndexesToDisplay = "MaxPageSpeedResourceIndexesToDisplay";
        private const string ParameterMaxPageSpeedResourceIndexesToDisplayDescription = "Specifies the max-#-of-Page-Speed resource-indexes to display when the 'ShowPageSpeedDetails' flag is set.";
        /// <summary>
        /// Per these descriptions, a value of zero for any of the four parallel-job settings means
        /// no jobs of that kind run at all, not that they run without a limit.
        /// </summary>
        private const string ParameterMaxParallelJobsDnsTraceDescription = "Specifies the max-# of DNS-Trace jobs to run in parallel.  If set to zero, then no DNS-Trace jobs will run.";
        private const string ParameterMaxParallelJobsEmulatedDescription = "Specifies the max-# of Emulated WinHttp jobs to run in parallel.  If set to zero, then no Emulated jobs will run.";
        private const string ParameterMaxParallelJobsSingleObjectDescription = "Specifies the max-# of Single-Object WinHttp jobs to run in parallel.  If set to zero, then no Single-Object jobs will run.";
        private const string ParameterMaxParallelJobsTraceRouteDescription = "Specifies the max-# of Trace-Route jobs to run in parallel.  If set to zero, then no Trace-Route jobs will run.";
        private const string ParameterMaxTestTimeSec = "MaxTestTimeSec";
        private const string ParameterMaxTestTimeSecDescription = "Specifies the max-#-of-seconds before a test will expire.";
        private const string ParameterMaxTestUrlCancelTimeSec = "MaxTestUrlCancelTimeSec";
        private const string ParameterMaxTestUrlCancelTimeSecDescription = "Specifies the max-#-of-seconds before a browser test's url can be considered to have been cancelled.";
        private const string ParameterMaxTestUrlTimeSec = "MaxTestUrlTimeSec";
        private const string ParameterMaxTestUrlTimeSecDescription = "Specifies the max-#-of-seconds before a test's url will expire.";
        private const string ParameterMaxTransactionStepTimeSec = "MaxTransactionStepTimeSec";
        private const string ParameterMaxTransactionStepTimeSecDescription = "Specifies the max-#-of-seconds before a browser transaction-step will expire.";
        private const string ParameterMaxTestsToRequest = "MaxTestsToRequest";
        private const string ParameterMaxTestsToRequestDescription = "Specifies the max-#-of-available tests to ask of the ScheduleServer in one request.";
        private const string ParameterMaxUrlsPerDomain = "MaxUrlsPerDomain";
        private const string ParameterMaxUrlsPerDomainDescription = "Specifies the max-#-of-URLs to be handled per domain for a Synthetic test. This value must be changed in conjunction with the MaxUrlsPerTestsetting.";
        private const string ParameterMaxUrlsPerTest = "MaxUrlsPerTest";
        private const string ParameterMaxUrlsPerTestDescription = "Specifies the max-#-of-URLs to be handled per Synthetic Web test OR the max-#-of-URLs to be handled per step in a Synthetic Transaction test. This applies to SNB-Chrome, SNB-IE, and SNE monitor tests. This value must be changed in conjunction with the MaxUrlsPerDomain setting.";
        private const string ParameterMinOffsetBetweenRootFirstByteAndChildStart = "MinOffsetBetweenRootFirstByteAndChildStart";
        /// <summary>
        /// The description holds a "\n" line break, so it prints on two lines wherever the text is
        /// shown.
        /// </summary>
        private const string ParameterMinOffsetBetweenRootFirstByteAndChildStartDescription = "Specifies the min-#-of-msec between the root-request's TTFB (time-to-first-byte) of a non-primary transaction-step and any child-requests to prevent assigning the child-request to the preceding step.\nThis is needed in particular for the SNB-CHROME monitor.";
        private const string ParameterMinRootLoadTimePctToTriggerDebugOnError = "MinRootLoadTimePctToTriggerDebugOnError";
        private const string ParameterMinRootLoadTimePctToTriggerDebugOnErrorDescription = "Specifies the min-percentage of the root-URL's load-time, out of the tests's total-time (for SNE & SNB only) to allow 'Debug-on-Error' processing to take place, due to the total-time-based alerts.";
        private const string ParameterPageSpeedScoreViaImpact = "PageSpeedScoreViaImpact";
        /// <summary>
        /// Uses "\r\n" inside the text so the description spans two lines; the related property is
        /// DoPageSpeedScoreViaImpact, whose name does not match this key.
        /// </summary>
        private const string ParameterPageSpeedScoreViaImpactDescription = "If set, it'll do the total 'PageSpeed' scoring via the new impact algorithm.\r\nOtherwise, it'll use the old rule score average.";
        private const bool ParameterPageSpeedScoreViaImpactDefault = true;
        private const string ParameterRegexTimeoutMSecInsight = "RegexTimeoutMSecInsight";
        private const string ParameterRegexTimeoutMSecInsightDescription = "Specifies the timeout (in msec) for regex-processing insight.";
        private const string ParameterRegexTimeoutMSecZoneHost = "RegexTimeoutMSecZoneHost";
        private const string ParameterRegexTimeoutMSecZoneHostDescription = "Specifies the timeout (in msec) for regex-processing zones & hosts.";
        private const string ParameterScheduleServerRequestFormatBinary = "ScheduleServerRequestFormatBinary";
        private const string ParameterScheduleServerRequestFormatBinaryDescription = "Specifies whether to send/receive schedule-server request data in a binary format, else JSON.";
        /// <summary>
        /// Defaults to true, so schedule-server data is exchanged in binary format unless the
        /// setting turns it off, in which case JSON is used.
        /// </summary>
        private const bool ParameterScheduleServerRequestFormatBinaryDefault = true;
        private const string ParameterScheduleServerUrl = "ScheduleServerUrl";
        public const string ParameterScheduleServerUrlDefault = "http://localhost/hawkscheduleserver/sn.ashx";
        private const string ParameterScheduleServerUrlDescription = "Specifies the Schedule-Server URL, which is used as the source for obtaining test-run data.";
        /// <summary>
        /// The four Show* keys are public, unlike most keys here; their defaults differ: details
        /// and page-speed details start off, while waterfall and zone-host timing start on.
        /// </summary>
        public const string ParameterShowDetails = "ShowDetails";
        private const bool ParameterShowDetailsDefault = false;
        private const string ParameterShowDetailsDescription = "If true, it'll display the detailed information for each test when the test begins.";
        public const string ParameterShowPageSpeedDetails = "ShowPageSpeedDetails";
        private const bool ParameterShowPageSpeedDetailsDefault = false;
        /// <summary>
        /// Page-speed details depend on ShowWaterfall as well: both must be true for the
        /// resource-index details to be shown, and at most MaxPageSpeedResourceIndexesToDisplay
        /// entries are listed.
        /// </summary>
        private const string ParameterShowPageSpeedDetailsDescription = "If true and 'ShowWaterfall' is true, it'll display the 'Page-Speed' resource-index details after the 'Page-Speed' has run.";
        public const string ParameterShowWaterfall = "ShowWaterfall";
        private const bool ParameterShowWaterfallDefault = true;
        private const string ParameterShowWaterfallDescription = "If true, it'll display the waterfall information for each test.";
        public const string ParameterShowZoneHostProcessingTime = "ShowZoneHostProcessingTime";
        private const bool ParameterShowZoneHostProcessingTimeDefault = true;
        private const string ParameterShowZoneHostProcessingTimeDescription = "If true, it'll display the processing-time information for 'Zones' and 'Hosts'.";
        private const string ParameterSnapshotFilmStripHeight = "SnapshotFilmStripHeight";
        private const string ParameterSnapshotFilmStripHeightDescription = "Specifies the height (in pixels) of film-strip snapshots.";
        private const string ParameterSnapshotFilmStripWidth = "SnapshotFilmStripWidth";
        private const string ParameterSnapshotFilmStripWidthDescription = "Specifies the width (in pixels) of film-strip snapshots.";
        private const string ParameterSnapshotFinalOnErrorHeight = "SnapshotFinalOnErrorHeight";
        private const string ParameterSnapshotFinalOnErrorHeightDescription = "Specifies the height (in pixels) of the final-on-error snapshot  (occurs when the test has finished).";
        private const string ParameterSnapshotFinalOnErrorWidth = "SnapshotFinalOnErrorWidth";
        private const string ParameterSnapshotFinalOnErrorWidthDescription = "Specifies the width (in pixels) of final-on-error snapshot (occurs when the test has finished).";
        /// <summary>
        /// The key text is "SnapshotFinalScaleDownFactor" without "OnError", so configuration
        /// lookups must use that shorter text even though the constant's name includes "OnError".
        /// </summary>
        private const string ParameterSnapshotFinalOnErrorScaleDownFactor = "SnapshotFinalScaleDownFactor";
        private const string ParameterSnapshotFinalOnErrorScaleDownFactorDescription = "Specifies the %-size of the height and width to scale down the final snapshot image.";
        private const string ParameterSnapshotJpegQuality = "SnapshotJpegQuality";
        /// <summary>
        /// Lower values compress JPEG snapshots more and lower image quality; SnapshotJpegQuality
        /// validates the number before storing it.
        /// </summary>
        private const string ParameterSnapshotJpegQualityDescription = "Specifies the quality of the JPEG images when doing snapshots.\r\nThe lower this number, the higher the compression used, and hence, the lower the quality of the image.";
        private const string ParameterSonicFeoSaveOptimizedImagesToFileSystem = "SonicFeoSaveOptimizedImagesToFileSystem";
        private const string ParameterSonicFeoSaveOptimizedImagesToFileSystemDescription = "Specifies if the optimized images should be saved to the file system,\r\ninstead of being sent to the CaptureServer. This flag only applies to scheduled and instant tests, not to the Agent Service Tester.";
        private const string ParameterViewPortHeight = "ViewPortHeight";
        private const string ParameterViewPortHeightDescription = "Specifies the view-port height for the browser.";
        private const string ParameterViewPortWidth = "ViewPortWidth";
        private const string ParameterViewPortWidthDescription = "Specifies the view-port width for the browser.";

        /// <summary>
        /// Backing fields for three of the boolean switches; ShowDetails and ShowPageSpeedDetails
        /// have public setters, while AllowBrowserInstanceToMakeRequests has only a getter.
        /// </summary>
        private static bool _allowBrowserInstanceToMakeRequests;
        private static bool _showDetails;
        private static bool _showPageSpeedDetails;

        #endregion =====  Configuration Parameters  =====

        #region  Private  Member  Variables

        private static ConfigParameterContainer _parameters;
        private static bool _forceSslUsage;
        /// <summary>
        /// Current single override URL; when non-null it replaces the base log-server URL in the
        /// LogServerUrl getter.
        /// </summary>
        private static string _logServerUrlOverride;
        /// <summary>
        /// Array of candidate override URLs built from the value given to LogServerUrlOverride;
        /// element 0 is what LogServerUrlOverridePrimary returns.
        /// </summary>
        private static string[] _logServerUrlOverrides;
        private static string _scheduleServerUrlOverride;
        private static string[] _scheduleServerUrlOverrides;
        /// <summary>
        /// Derived from the base schedule-server URL each time ScheduleServerUrl is set, not from
        /// an override.
        /// </summary>
        private static string _syntheticNodeConfigurationUrl;
        private static string _syntheticNodeConfigurationUrlOverride;
        /// <summary>
        /// Byte-sized indexes into the override arrays, so they hold 0 to 255; each is reset to 0
        /// whenever its override list is replaced.
        /// </summary>
        private static byte _indexLogServerUrlOverride;
        private static byte _indexScheduleServerUrlOverride;
        /// <summary>
        /// System.Drawing.Imaging types that together describe a codec and its encoder settings for
        /// saving images as JPEG.
        /// </summary>
        private static ImageCodecInfo _imageCodecInfoJpeg;
        private static EncoderParameters _encoderParametersJpeg;

        #endregion  Private  Member  Variables

        #region Limits

        /// <summary>
        /// The existing bound is strict, so at most 44 monitor type values fit.
        /// </summary>
        public const int MaxMonitorTypeValues = 45; // current # must be less than this

        #endregion Limits

        /// <summary>
        /// Read-only from outside; the value only changes by assignment to the backing field within
        /// the class.
        /// </summary>
        public static bool AllowBrowserInstanceToMakeRequests
        {
            get { return _allowBrowserInstanceToMakeRequests; }
        }

        public static bool AllowCaptureOnErrorDataForAllTransactionSteps
        {
            get { return _allowCaptureOnErrorDataForAllTransactionSteps; }
        }

        public static bool AllowChildTooManyBytesErrorToStopTest
        {
            get { return _allowChildTooManyBytesErrorToStopTest; }
        }

        public static bool AllowChildTooManyRedirectsErrorToStopTest
        {
            get { return _allowChildTooManyRedirectsErrorToStopTest; }
        }

        public static bool AllowSpeedIndexCalculationsOnFilmstrip
        {
            get { return _allowSpeedIndexCalcsOnFilmstrip; }
        }

        public static int CleanupOldBrowserTestFilesFreqSec
        {
            get { return _cleanupOldBrowserTestFilesFreqSec; }
        }

        /// <summary>
        /// Publicly settable at run time, which changes the PageSpeed scoring method for later
        /// scoring: true selects the impact algorithm, false the old rule-score average.
        /// </summary>
        public static bool DoPageSpeedScoreViaImpact
        {
            get { return _doPageSpeedScoreViaImpact; }
            set { _doPageSpeedScoreViaImpact = value; }
        }

        /// <summary>
        /// Read under the same lock the override setter holds, so a caller never sees the index
        /// before the new override array and the updated override are stored.
        /// </summary>
        public static byte IndexLogServerUrlOverride
        {
            get
            {
                lock (_lockObject)
                {
                    return _indexLogServerUrlOverride;
                }
            }
        }

        public static byte IndexScheduleServerUrlOverride
        {
            get
            {
                lock (_lockObject)
                {
                    return _indexScheduleServerUrlOverride;
                }
            }
        }

        public static string LogServerUrl
        {
            get
            {
                lock (_lockObject)
                {
                    // An override wins whenever it is non-null, so setting LogServerUrl has no
                    // visible effect on this getter until the override is cleared.
                    return _logServerUrlOverride ?? _logServerUrl;
                }
            }
            set
            {
                // Null, empty or blank input is ignored and the previous URL stays in place; for
                // example "   " trims to length 0 and is skipped, and no exception is raised.
                if ((string.IsNullOrEmpty(value) == false) && (0 < value.Trim().Length))    // NOT-IsNullOrWhitespace: no whitespace at yet
                {
                    lock (_lockObject)
                    {
                        // The stored value is whatever ValidateLogServerUrl returns for the input,
                        // not the raw string.
                        _logServerUrl = ValidateLogServerUrl(value, null);
                    }
                }
            }
        }

        public static string LogServerUrlOverride
        {
            get
            {
                lock (_lockObject)
                {
                    return _logServerUrlOverride;
                }
            }
            set
            {
                // Replacing the array, zeroing the index and recomputing the current override all
                // happen inside one lock, so getters that take the same lock see either the old
                // state or the new one, never a new array paired with an old index.
                lock (_lockObject)
                {
                    _logServerUrlOverrides = GetLogServerUrlOverrides(value);

                    // Reset before UpdateLogServerUrlOverride runs, so that call always sees index
                    // 0 for a newly supplied list.
                    _indexLogServerUrlOverride = 0;
                    UpdateLogServerUrlOverride();
                }
            }
        }

        /// <summary>
        /// Always returns the first entry of the override array, whatever the current index is; it
        /// gives null when the array is null or empty.
        /// </summary>
        public static string LogServerUrlOverridePrimary
        {
            get
            {
                string value = null;
                // Only the array read is done under the lock; the copied reference in value is
                // returned after the lock is released.
                lock (_lockObject)
                {
                    if ((_logServerUrlOverrides != null) && (_logServerUrlOverrides.Length > 0))
                    {
                        value = _logServerUrlOverrides[0];
                    }
                }
                return value;
            }

        }

        public static string[] LogServerUrlOverrides
        {
            get
            {
                lock (_lockObject)
                {
                    // Returns the stored array reference itself, so the lock only covers reading
                    // the field, not later use of its elements.
                    return _logServerUrlOverrides;
                }
            }
        }

        /// <summary>
        /// Maximum limit on associated content zone groups in order to cap the size of the response and aid in debugging
        /// </summary>
        /// <remarks>
        /// Added to avoid issues on outlier cases. If we do hit the limit, then something wrong is probably going on
        /// </remarks>
        public static int MaxAssociatedContentZones
        {
            get { return _maxAssociatedContentZones; }
            // Stored as given, with no Limits validation, unlike the snapshot and view-port
            // setters.
            set { _maxAssociatedContentZones = value; }
        }

        public static int MaxPageSpeedResourceIndexesToDisplay
        {
            get { return _maxPageSpeedResourceIndexesToDisplay; }
            set { _maxPageSpeedResourceIndexesToDisplay = value; }
        }

        /// <summary>
        /// The four parallel-job limits have getters only; outside code cannot change them through
        /// these properties.
        /// </summary>
        public static int MaxParallelJobsDnsTrace
        {
            get { return _maxParallelJobsDnsTrace; }
        }

        public static int MaxParallelJobsEmulated
        {
            get { return _maxParallelJobsEmulated; }
        }

        public static int MaxParallelJobsSingleObject
        {
            get { return _maxParallelJobsSingleObject; }
        }

        public static int MaxParallelJobsTraceRoute
        {
            get { return _maxParallelJobsTraceRoute; }
        }

        /// <summary>
        /// These time limits, in seconds, are stored without any range check, so zero or negative
        /// values are kept exactly as given.
        /// </summary>
        public static int MaxTestTimeSec
        {
            get { return _maxTestTimeSec; }
            set { _maxTestTimeSec = value; }
        }

        public static int MaxTestUrlCancelTimeSec
        {
            get { return _maxTestUrlCancelTimeSec; }
            set { _maxTestUrlCancelTimeSec = value; }
        }

        public static int MaxTestUrlTimeSec
        {
            get { return _maxTestUrlTimeSec; }
            set { _maxTestUrlTimeSec = value; }
        }

        public static int MaxTestsToRequest
        {
            get { return _maxTestsToRequest; }
        }

        public static int MaxTransactionStepTimeSec
        {
            get { return _maxTransactionStepTimeSec; }
            set { _maxTransactionStepTimeSec = value; }
        }

        public static int MaxUrlsPerDomain
        {
            get { return _maxUrlsPerDomain; }
            set { _maxUrlsPerDomain = value; }
        }

        public static int MaxUrlsPerTest
        {
            get { return _maxUrlsPerTest; }
            set { _maxUrlsPerTest = value; }
        }

        /// <summary>
        /// Value in milliseconds; a child request that starts closer than this to the root
        /// request's first byte is not assigned to the preceding transaction step.
        /// </summary>
        public static int MinOffsetBetweenRootFirstByteAndChildStart
        {
            get { return _minOffsetBetweenRootFirstByteAndChildStart; }
            set { _minOffsetBetweenRootFirstByteAndChildStart = value; }
        }

        /// <summary>
        /// A byte, so only 0 to 255 can be stored; as a percentage, 40 would require the root URL's
        /// load time to be at least 40% of the test's total time before Debug-on-Error processing
        /// runs.
        /// </summary>
        public static byte MinRootLoadTimePctToTriggerDebugOnError
        {
            get { return _minRootLoadTimePctToTriggerDebugOnError; }
            set { _minRootLoadTimePctToTriggerDebugOnError = value; }
        }

        /// <summary>
        /// Read-only; the binary-versus-JSON choice cannot be switched through this property.
        /// </summary>
        public static bool ScheduleServerRequestFormatBinary
        {
            get { return _scheduleServerRequestFormatBinary; }
        }

        public static string ScheduleServerUrl
        {
            get
            {
                lock (_lockObject)
                {
                    // Reads the override through its property, which takes _lockObject again; this
                    // nesting does not deadlock because .NET monitor locks are re-entrant for the
                    // thread that already holds them.
                    return ScheduleServerUrlOverride ?? _scheduleServerUrl;
                }
            }
            set
            {
                // Same whitespace rule as LogServerUrl: null or blank input leaves both the
                // schedule URL and the derived configuration URL unchanged.
                if ((string.IsNullOrEmpty(value) == false) && (0 < value.Trim().Length))    // NOT-IsNullOrWhitespace: no whitespace at yet
                {
                    lock (_lockObject)
                    {
                        // Validation runs first, and the configuration URL is then derived from
                        // the validated result, so the two stay consistent under the lock.
                        _scheduleServerUrl = ValidateScheduleServerUrl(value, null);
                        _syntheticNodeConfigurationUrl = ConvertScheduleServerUrlToSyntheticNodeConfigurationUrl(_scheduleServerUrl);
                    }
                }
            }
        }

        public static string ScheduleServerUrlOverride
        {
            get
            {
                lock (_lockObject)
                {
                    return _scheduleServerUrlOverride;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    // Unlike GetLogServerUrlOverrides, this call takes a second argument, passed
                    // here as null.
                    _scheduleServerUrlOverrides = GetScheduleServerUrlOverrides(value, null);

                    // Same reset order as the log-server override: a new array starts at index 0
                    // before the current override is recomputed.
                    _indexScheduleServerUrlOverride = 0;
                    UpdateScheduleServerUrlOverride();
                }
            }
        }

        /// <summary>
        /// Gives entry 0 of the schedule override array, or null when no array exists or it is
        /// empty, independent of the current index.
        /// </summary>
        public static string ScheduleServerUrlOverridePrimary
        {
            get
            {
                string value = null;
                lock (_lockObject)
                {
                    if ((_scheduleServerUrlOverrides != null) && (_scheduleServerUrlOverrides.Length > 0))
                    {
                        value = _scheduleServerUrlOverrides[0];
                    }
                }
                return value;
            }

        }

        public static string[] ScheduleServerUrlOverrides
        {
            get
            {
                lock (_lockObject)
                {
                    // Hands out the shared array reference; only reading the field is guarded by
                    // the lock.
                    return _scheduleServerUrlOverrides;
                }
            }
        }

        public static bool ShowDetails
        {
            get { return _showDetails; }
            set { _showDetails = value; }
        }

        public static bool ShowPageSpeedDetails
        {
            get { return _showPageSpeedDetails; }
            set { _showPageSpeedDetails = value; }
        }

        public static bool ShowWaterfall
        {
            get { return _showWaterfall; }
            set { _showWaterfall = value; }
        }

        public static bool ShowZoneHostProcessingTime
        {
            get { return _showZoneHostProcessingTime; }
            set { _showZoneHostProcessingTime = value; }
        }

        /// <summary>
        /// The snapshot setters below pass each value through its Limits object's Validate call, so
        /// the stored value is whatever Validate returns rather than the raw input.
        /// </summary>
        public static int SnapshotFilmStripHeight
        {
            get { return _snapshotFilmStripHeight; }
            set { _snapshotFilmStripHeight = ParameterSnapshotFilmStripHeightLimits.Validate(value); }
        }

        public static int SnapshotFilmStripWidth
        {
            get { return _snapshotFilmStripWidth; }
            set { _snapshotFilmStripWidth = ParameterSnapshotFilmStripWidthLimits.Validate(value); }
        }

        public static int SnapshotFinalOnErrorHeight
        {
            get { return _snapshotFinalOnErrorHeight; }
            set { _snapshotFinalOnErrorHeight = ParameterSnapshotFinalOnErrorHeightLimits.Validate(value); }
        }

        public static int SnapshotFinalOnErrorWidth
        {
            get { return _snapshotFinalOnErrorWidth; }
            set { _snapshotFinalOnErrorWidth = ParameterSnapshotFinalOnErrorWidthLimits.Validate(value); }
        }

        /// <summary>
        /// A byte, so the scale-down percentage is held in 0 to 255 before Validate narrows it
        /// further.
        /// </summary>
        public static byte SnapshotFinalOnErrorScaleDownFactor
        {
            get { return _snapshotFinalOnErrorScaleDownFactor; }
            set { _snapshotFinalOnErrorScaleDownFactor = ParameterSnapshotFinalOnErrorScaleDownFactorLimits.Validate(value); }
        }

        public static int SnapshotJpegQuality
        {
            get { return _snapshotJpegQuality; }
            set { _snapshotJpegQuality = ParameterSnapshotJpegQualityLimits.Validate(value); }
        }

        public static string SyntheticNodeConfigurationUrl
        {
            get
            {
                lock (_lockObject)
                {
                    // A separate configuration-URL override takes precedence over the value
                    // derived from the base schedule-server URL.
                    return _syntheticNodeConfigurationUrlOverride ?? _syntheticNodeConfigurationUrl;
                }
            }
        }

        public static int ViewPortHeight
        {
            get { return _viewPortHeight; }
            // Validated through ParameterViewPortHeightLimits; the public constants 300 and 2000
            // above give the intended height range.
            set { _viewPortHeight = ParameterViewPortHeightLimits.Validate(value); }
        }

        public static int ViewPortWidth
        {
            get { return _viewPortWidth; }
            set { _viewPortWidth = ParameterViewPortWidthLimits.Validate(value); }
        }

        /// <summary>
        /// Regex timeouts are in milliseconds and, like the snapshot sizes, are stored only after
        /// passing through their Limits object's Validate call.
        /// </summary>
        public static int RegexTimeoutMSecInsight
        {
            get { return _regexTimeoutMSecInsight; }
            set { _regexTimeoutMSecInsight = ParameterRegexTimeoutMSecInsightLimits.Validate(value); }
        }

        public static int RegexTimeoutMSecZoneHost
        {
            get { return _regexTimeoutMSecZoneHost; }
            set { _regexTimeoutMSecZoneHost = ParameterRegexTimeoutMSecZoneHostLimits.Validate(value); }
        }
    }
}
