/*
 * Holds the shared settings and per-monitor-type tables that the rest of SyntheticNodeUtility
 * reads. Each integer setting pairs a ConfigParameterIntegerLimits of default, minimum and maximum
 * with a volatile field seeded from that default, and flags, two local server URLs and a version
 * regex sit alongside them. Five tables are indexed by the numeric monitor type and each hold 45
 * rows, 0 to 44, so a new type needs a row at the same position in each. The Obsolete public
 * fields copy SyntheticUtility values when the class initialises. Initializers run in their
 * written order, and an exception in any of them leaves the class unusable through
 * TypeInitializationException.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	public static partial class SyntheticNodeUtility
    {
		/// <summary>
		/// A settable static property, so one value is shared by every caller in the process and a
		/// change made anywhere is seen everywhere. It starts false and has no integer limits
		/// object, because it is a plain on/off switch.
		/// </summary>
		public static bool SonicFeoSaveOptimizedImagesToFileSystem { get; set; } = ParameterSonicFeoSaveOptimizedImagesToFileSystemDefault;

		/// <summary>
		/// Each limit holds a default with an inclusive minimum and maximum; for example the
		/// cleanup frequency defaults to 60 seconds and accepts 30 to 3600.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterCleanupOldBrowserTestFilesFreqSecLimits = new ConfigParameterIntegerLimits(defaultValue: 60, minValue: 30, maxValue: 3600);
		/// <summary>
		/// Seeds _maxAssociatedContentZones through DefaultInt, so editing defaultValue here
		/// changes that field's start value. The floor of 1 puts a zone count of zero outside this
		/// range, unlike the parallel-job limits below.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxAssociatedContentZonesLimits = new ConfigParameterIntegerLimits(defaultValue: 7, minValue: 1, maxValue: 12);
		/// <summary>
		/// Default 10 within 3 to 100, so a configured count below 3 falls outside the range.
		/// DefaultInt seeds _maxPageSpeedResourceIndexesToDisplay.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxPageSpeedResourceIndexesToDisplayLimits = new ConfigParameterIntegerLimits(defaultValue: 10, minValue: 3, maxValue: 100);
		/// <summary>
		/// A minimum of 0 is allowed for every parallel-job limit, so code that reads these values
		/// must accept zero jobs for that queue.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsDnsTraceLimits = new ConfigParameterIntegerLimits(defaultValue: 1, minValue: 0, maxValue: 64);
		/// <summary>
		/// Uses the same numbers as the DNS-trace limit above, default 1 within 0 to 64, but it is
		/// a separate instance. The emulated range can therefore change without touching the other
		/// three. Its DefaultInt seeds _maxParallelJobsEmulated.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsEmulatedLimits = new ConfigParameterIntegerLimits(defaultValue: 1, minValue: 0, maxValue: 64);
		/// <summary>
		/// Seeds _maxParallelJobsSingleObject, which therefore starts at 1. PING, NTP, PORT-TCP and
		/// other rows map to the SingleObject queue in MonitorTypeToMonitorTypeQueue, so a change
		/// to this range bears on all of them.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsSingleObjectLimits = new ConfigParameterIntegerLimits(defaultValue: 1, minValue: 0, maxValue: 64);
		/// <summary>
		/// Every row mapped to the TraceRoute queue in MonitorTypeToMonitorTypeQueue falls under
		/// this one range, including FTP at 16, SSH at 28, WIFI at 32 and SHELL at 33 as well as
		/// the trace-route variants.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsTraceRouteLimits = new ConfigParameterIntegerLimits(defaultValue: 1, minValue: 0, maxValue: 64);
		/// <summary>
		/// Default 30 within 10 to 120. The transaction-step limit below defaults to 60, twice this
		/// figure, and its maximum of 120 matches this one's.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxTestTimeSecLimits = new ConfigParameterIntegerLimits(defaultValue: 30, minValue: 10, maxValue: 120);
		/// <summary>
		/// The cancel time defaults below the URL time, 19 against 30 seconds, and its maximum of
		/// 29 stays under the URL-time default, so a cancel can be issued before the URL time limit
		/// is reached when both keep their defaults.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxTestUrlCancelTimeSecLimits = new ConfigParameterIntegerLimits(defaultValue: 19, minValue: 9, maxValue: 29);
		/// <summary>
		/// The URL time shares the 30-second default of the test-time limit but tops out at 60
		/// instead of 120. The cancel range of 9 to 29 overlaps this 10 to 60 range, so the cancel
		/// time stays below the URL time only while the URL time exceeds the cancel value. For
		/// example, a URL time of 10 with a cancel time of 19 reverses the order, while the
		/// defaults of 30 and 19 keep it.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxTestUrlTimeSecLimits = new ConfigParameterIntegerLimits(defaultValue: 30, minValue: 10, maxValue: 60);
		/// <summary>
		/// A step may be given as little as 30, the default test time, or as much as 120, the
		/// test-time maximum. Its default of 60 seeds _maxTransactionStepTimeSec.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxTransactionStepTimeSecLimits = new ConfigParameterIntegerLimits(defaultValue: 60, minValue: 30, maxValue: 120);
		/// <summary>
		/// The floor is 1, not 0, so unlike the parallel-job limits a request count of zero is
		/// outside this range. The default of 2 seeds _maxTestsToRequest.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxTestsToRequestLimits = new ConfigParameterIntegerLimits(defaultValue: 2, minValue: 1, maxValue: 64);
		/// <summary>
		/// Domain and test URL caps share the 2500 default and 3000 maximum, but a test may not be
		/// set below 250 URLs while a domain may go down to 100.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxUrlsPerDomainLimits = new ConfigParameterIntegerLimits(defaultValue: 2500, minValue: 100, maxValue: 3000);
        /// <summary>
        /// Each limit is built from its own three numbers only, so no range here depends on
        /// another. A domain cap of 100 and a test cap of 3000 are both accepted together.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxUrlsPerTestLimits = new ConfigParameterIntegerLimits(defaultValue: 2500, minValue: 250, maxValue: 3000);
        /// <summary>
        /// One of the few limits whose minimum is 0, alongside the four parallel-job limits and
        /// JPEG quality, so an offset of zero is in range. The default is 50 and the maximum 200.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinOffsetBetweenRootFirstByteAndChildStartLimits = new ConfigParameterIntegerLimits(defaultValue: 50, minValue: 0, maxValue: 200);
		/// <summary>
		/// Default 20 within 10 to 50. Its default is cast to byte for
		/// _minRootLoadTimePctToTriggerDebugOnError, and that unchecked cast would wrap if the
		/// default were ever raised above 255.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMinRootLoadTimePctToTriggerDebugOnErrorLimits = new ConfigParameterIntegerLimits(defaultValue: 20, minValue: 10, maxValue: 50);
		/// <summary>
		/// Default 3000 within 1000 to 5000, a span of five to one. It seeds the non-volatile
		/// _regexTimeoutMSecInsight.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterRegexTimeoutMSecInsightLimits = new ConfigParameterIntegerLimits(defaultValue: 3000, minValue: 1000, maxValue: 5000);
		/// <summary>
		/// The widest range here relative to its floor: 250 to 15000 is a factor of 60, and the
		/// default of 1500 is six times the minimum. It seeds the non-volatile
		/// _regexTimeoutMSecZoneHost.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterRegexTimeoutMSecZoneHostLimits = new ConfigParameterIntegerLimits(defaultValue: 1500, minValue: 250, maxValue: 15000);
		/// <summary>
		/// Film-strip defaults of 200 by 150 keep a 4:3 shape, and the maxima of 800 by 600 keep
		/// the same ratio.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterSnapshotFilmStripHeightLimits = new ConfigParameterIntegerLimits(defaultValue: 150, minValue: 75, maxValue: 600);
		/// <summary>
		/// Pairs with the height limit above. At the minima, 100 by 75, the 4:3 shape also holds,
		/// but each dimension is checked on its own, so a pair such as 800 by 75 is also within
		/// range.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterSnapshotFilmStripWidthLimits = new ConfigParameterIntegerLimits(defaultValue: 200, minValue: 100, maxValue: 800);
		/// <summary>
		/// The final-on-error height defaults to 3000 against a width default of 1300, so the
		/// default capture is taller than it is wide, unlike the 4:3 film-strip frames.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterSnapshotFinalOnErrorHeightLimits = new ConfigParameterIntegerLimits(defaultValue: 3000, minValue: 1000, maxValue: 5000);
		/// <summary>
		/// Width runs 1000 to 2500, and its minimum equals the height minimum, so 1000 by 1000 is
		/// the smallest pair both ranges admit.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterSnapshotFinalOnErrorWidthLimits = new ConfigParameterIntegerLimits(defaultValue: 1300, minValue: 1000, maxValue: 2500);
		/// <summary>
		/// Default 75 with a floor of 25, a quarter of the top value of 100. Its default is the one
		/// narrowed to byte for _snapshotFinalOnErrorScaleDownFactor.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterSnapshotFinalOnErrorScaleDownFactorLimits = new ConfigParameterIntegerLimits(defaultValue: 75, minValue: 25, maxValue: 100);
		/// <summary>
		/// JPEG quality runs from 0 to 100; 0 is accepted by this limit.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterSnapshotJpegQualityLimits = new ConfigParameterIntegerLimits(defaultValue: 40, minValue: 0, maxValue: 100);
		/// <summary>
		/// Read by the SonicFeoSaveOptimizedImagesToFileSystem initializer at the top of the class.
		/// As a bool it has no limits object and no range.
		/// </summary>
		private static readonly bool ParameterSonicFeoSaveOptimizedImagesToFileSystemDefault = false;
		/// <summary>
		/// Public, unlike the other limits, so that callers outside this class can validate
		/// viewport sizes against the same range.
		/// </summary>
		public static readonly ConfigParameterIntegerLimits ParameterViewPortHeightLimits = new ConfigParameterIntegerLimits(defaultValue: 768, minValue: 300, maxValue: 2000);
		/// <summary>
		/// The defaults of 1024 by 768 give a 4:3 viewport. Both dimensions share the 300 to 2000
		/// range, so a square such as 2000 by 2000 is also in range. _viewPortWidth and
		/// _viewPortHeight start from these two defaults.
		/// </summary>
		public static readonly ConfigParameterIntegerLimits ParameterViewPortWidthLimits = new ConfigParameterIntegerLimits(defaultValue: 1024, minValue: 300, maxValue: 2000);

        // for monitoring requests
        private static long MonitorTypeBitFlagsEmulatedPlus = (SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.EmulatedPlayback) + SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.EmulatedPlaybackMobile));
        /// <summary>
        /// Holds only the FEO desktop bit; combine it with other flags using bitwise OR.
        /// </summary>
        private static long MonitorTypeBitFlagsFeo = SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.FeoDesktop);

        private static readonly Regex ChromeFlashVersionRegex = new Regex("\\\"version\\\":\\s\\\"(\\d+\\.\\d+\\.\\d+\\.\\d+)\\\",",
                                System.Text.RegularExpressions.RegexOptions.Compiled);

        // Indicate certain rule applying that for each transaction step can report error's data (networkLog) to server as needed.
        private static bool _allowCaptureOnErrorDataForAllTransactionSteps = true;
        /// <summary>
        /// These flags are plain statics, neither volatile nor readonly. A write on one thread is
        /// not guaranteed to be seen by readers on another unless both go through a lock or another
        /// memory barrier. This one and the next two start false.
        /// </summary>
        private static bool _allowChildTooManyBytesErrorToStopTest = false;
        private static bool _allowChildTooManyRedirectsErrorToStopTest = false;
        /// <summary>
        /// Starts false, so by default this switch is off until something assigns it.
        /// </summary>
        private static bool _allowSpeedIndexCalcsOnFilmstrip = false;
        /// <summary>
        /// Starts true, as do the two flags that follow. These start values hold until code
        /// elsewhere in the class assigns new ones.
        /// </summary>
        private static bool _doPageSpeedScoreViaImpact = true;
        private static bool _showWaterfall = true;
        private static bool _showZoneHostProcessingTime = true;

        /// <summary>
        /// volatile so that a value changed on one thread is seen by test threads without taking
        /// the lock.
        /// </summary>
        private static volatile bool _scheduleServerRequestFormatBinary = true;

        /// <summary>
        /// Each field starts at its limit's default, and volatile gives single reads and writes of
        /// these ints cross-thread visibility. A read followed by a write is still not atomic.
        /// </summary>
        private static volatile int _cleanupOldBrowserTestFilesFreqSec = ParameterCleanupOldBrowserTestFilesFreqSecLimits.DefaultInt;
        /// <summary>
        /// Starts at 7, the default of the associated-zones limit. A later assignment is not held
        /// to the 1 to 12 range by this declaration.
        /// </summary>
        private static volatile int _maxAssociatedContentZones = ParameterMaxAssociatedContentZonesLimits.DefaultInt;
        private static volatile int _maxPageSpeedResourceIndexesToDisplay = ParameterMaxPageSpeedResourceIndexesToDisplayLimits.DefaultInt;
        /// <summary>
        /// The four parallel-job fields each start at 1, the shared default of their four separate
        /// limit instances.
        /// </summary>
        private static volatile int _maxParallelJobsDnsTrace = ParameterMaxParallelJobsDnsTraceLimits.DefaultInt;
        private static volatile int _maxParallelJobsEmulated = ParameterMaxParallelJobsEmulatedLimits.DefaultInt;
        private static volatile int _maxParallelJobsSingleObject = ParameterMaxParallelJobsSingleObjectLimits.DefaultInt;
        private static volatile int _maxParallelJobsTraceRoute = ParameterMaxParallelJobsTraceRouteLimits.DefaultInt;
        /// <summary>
        /// Starts at 2. As with every volatile int here, a read-modify-write such as an increment
        /// can lose an update when two threads run it together.
        /// </summary>
        private static volatile int _maxTestsToRequest = ParameterMaxTestsToRequestLimits.DefaultInt;
        /// <summary>
        /// Starts at 30, half of _maxTransactionStepTimeSec's start of 60.
        /// </summary>
        private static volatile int _maxTestTimeSec = ParameterMaxTestTimeSecLimits.DefaultInt;
        /// <summary>
        /// Starts at 19, eleven below the start of _maxTestUrlTimeSec on the next line. Because
        /// these are two separate volatile ints, a reader taking one and then the other may see one
        /// old value and one new value if a writer changes both between the reads.
        /// </summary>
        private static volatile int _maxTestUrlCancelTimeSec = ParameterMaxTestUrlCancelTimeSecLimits.DefaultInt;
        private static volatile int _maxTestUrlTimeSec = ParameterMaxTestUrlTimeSecLimits.DefaultInt;
        private static volatile int _maxTransactionStepTimeSec = ParameterMaxTransactionStepTimeSecLimits.DefaultInt;
        /// <summary>
        /// Both URL caps start at 2500, the shared default of their limits.
        /// </summary>
        private static volatile int _maxUrlsPerDomain = ParameterMaxUrlsPerDomainLimits.DefaultInt;
        private static volatile int _maxUrlsPerTest = ParameterMaxUrlsPerTestLimits.DefaultInt;
        /// <summary>
        /// The cast to byte fits because the limit's maximum is 50.
        /// </summary>
        private static volatile byte _minRootLoadTimePctToTriggerDebugOnError = (byte)ParameterMinRootLoadTimePctToTriggerDebugOnErrorLimits.DefaultInt;

        /// <summary>
        /// Shared lock for this class.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Default endpoints that point at the local machine until configuration replaces them.
        /// </summary>
        private static string _logServerUrl = "http://localhost/hawklogserver/sn.ashx";
        /// <summary>
        /// String reference writes are atomic, so a reader sees either the old URL or the new one
        /// in full, never a mix. Without volatile or the lock, however, a new value may not be seen
        /// promptly on other threads. Both URLs start on localhost.
        /// </summary>
        private static string _scheduleServerUrl = "http://localhost/hawkscheduleserver/sn.ashx";

        /// <summary>
        /// Seeded like the other ints and starts at 50. Its limit is one of the few that admits 0.
        /// </summary>
        private static volatile int _minOffsetBetweenRootFirstByteAndChildStart = ParameterMinOffsetBetweenRootFirstByteAndChildStartLimits.DefaultInt;
        /// <summary>
        /// The film-strip frame starts at 150 high by 200 wide. Height and width are separate
        /// volatile fields, so a reader may pair a new width with an old height while a writer
        /// updates both.
        /// </summary>
        private static volatile int _snapshotFilmStripHeight = ParameterSnapshotFilmStripHeightLimits.DefaultInt;
        private static volatile int _snapshotFilmStripWidth = ParameterSnapshotFilmStripWidthLimits.DefaultInt;
        /// <summary>
        /// The final-on-error snapshot starts at 3000 high and, on the next line, 1300 wide.
        /// </summary>
        private static volatile int _snapshotFinalOnErrorHeight = ParameterSnapshotFinalOnErrorHeightLimits.DefaultInt;
        private static volatile int _snapshotFinalOnErrorWidth = ParameterSnapshotFinalOnErrorWidthLimits.DefaultInt;
        /// <summary>
        /// The cast to byte fits because the limit's maximum is 100.
        /// </summary>
        private static volatile byte _snapshotFinalOnErrorScaleDownFactor = (byte)ParameterSnapshotFinalOnErrorScaleDownFactorLimits.DefaultInt;
        /// <summary>
        /// Starts at 40 on the 0 to 100 scale of its limit.
        /// </summary>
        private static volatile int _snapshotJpegQuality = ParameterSnapshotJpegQualityLimits.DefaultInt;
        /// <summary>
        /// The viewport starts at 768 high by 1024 wide. The public limits let outside code check a
        /// proposed size against the same ranges.
        /// </summary>
        private static volatile int _viewPortHeight = ParameterViewPortHeightLimits.DefaultInt;
        private static volatile int _viewPortWidth = ParameterViewPortWidthLimits.DefaultInt;

        /// <summary>
        /// Unlike the fields above, these two are not volatile.
        /// </summary>
        private static int _regexTimeoutMSecInsight = ParameterRegexTimeoutMSecInsightLimits.DefaultInt;
        /// <summary>
        /// Starts at 1500, against the Insight timeout's 3000. Reads and writes of an int are still
        /// atomic, but without volatile a thread may keep seeing an older value.
        /// </summary>
        private static int _regexTimeoutMSecZoneHost = ParameterRegexTimeoutMSecZoneHostLimits.DefaultInt;

		/// <summary>
		/// Indexed by monitor type value, so position 0 is type 0 and the last entry, at position
		/// 44, is BGP-BASIC's neighbour BGP-PEER-STATUS. A new monitor type must be appended at the
		/// matching position here and in every other per-type array in this class, or lookups will
		/// return the wrong name.
		/// </summary>
		private static readonly string[] MonitorTypeAcronyms =
		{
			"SNB-IE",
			"RU",
			"SNO",
			"SNE",
			"FEO-DESKTOP",
			"MQTT",
			"IMAP",
			"NTP",
			"PING",
			"TRACERT",
			"DNS-TRACE",
			"PING-TCP",
			"DNS-EXP",
			"DNS-DIRECT",
			"TRACERT-UDP",
			"PORT-TCP",
			"FTP",
			"SNAPIRT",
			"SNB-CHROME",
			"SNE-PLAYBACK",
			"SNE-PLAYBACK-MOB",
			"SMTP",
			"PORT-UDP",
			"PING-UDP",
			"STREAMING",
			"SNE-API",
			"SNB-MOB",
			"SFTP",
			"SSH",
			"TRACERT-TCP",
			"WS",
			"SSL",
			"WIFI",
			"SHELL",
			"BGP",
			"TRACERT-SACK",
			"BANDWIDTH",
			"WPT",
			"UPLOAD-LOG",
			"SN-EDGE",
			"NPROBE",
			"BGP-BASIC",
			"TRACERT-QUIC",
			"NPROBERFACTOR",
			"BGP-PEER-STATUS"
		};

		/// <summary>
		/// Each forward is a readonly copy taken when this class is initialised; it keeps the value
		/// SyntheticUtility held at that moment.
		/// </summary>
		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static readonly long MonitorTypeBitFlagsRealUser = SyntheticUtility.MonitorTypeBitFlagsRealUser;
        /// <summary>
        /// An Obsolete attribute with only a message makes each use raise a build warning rather
        /// than an error, so existing callers still build while being pointed at SyntheticUtility.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsRealUserAnyEndpoint = SyntheticUtility.MonitorTypeBitFlagsRealUserAnyEndpoint;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsNonDebugOnError = SyntheticUtility.MonitorTypeBitFlagsNonDebugOnError;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowserChrome = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserChrome;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowserIE = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserIE;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticHeartbeat = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticHeartbeat;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticStreaming = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticStreaming;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowserChromeOrStreaming = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserChromeOrStreaming;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowser = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowser;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowserOrStreaming = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserOrStreaming;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticRealTimeSummary = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticRealTimeSummary;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowserOrStreamingOrRealTimeSummary = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserOrStreamingOrRealTimeSummary;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticHttpBasedExcludingSingleObject = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticHttpBasedExcludingSingleObject;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticHttpBased = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticHttpBased;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticPort = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPort;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticHttpBasedWithCertificate = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticHttpBasedWithCertificate;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticNonHttpBased = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticNonHttpBased;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticHttpBasedIncludingApiRealTimeSummary = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticHttpBasedIncludingApiRealTimeSummary;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticNonDiagnosticNonSingleObject = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticNonDiagnosticNonSingleObject;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticNonDiagnosticNonTraceRoute = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticNonDiagnosticNonTraceRoute;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticNonDiagnostic = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticNonDiagnostic;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticSchedulingDns = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticSchedulingDns;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticBgp = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticDns = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticDns;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticEmulated = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticEmulated;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticEmulatedPlus = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticEmulatedPlus;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticFeo = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticFeo;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticFtp = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticFtp;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticNtp = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticNtp;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticPing = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPing;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticShellScript = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticShellScript;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsOnlySyntheticSingleObject = SyntheticUtility.MonitorTypeBitFlagsOnlySyntheticSingleObject;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticPortOrSingleObject = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPortOrSingleObject;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticSingleObject = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticSingleObject;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticSmtp = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticSmtp;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticImap = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticImap;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticMqtt = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticMqtt;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticSsl = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticSsl;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticTraceRoute = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticTraceRouteOrPing = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRouteOrPing;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticWifi = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticWifi;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnyWebPageTest = SyntheticUtility.MonitorTypeBitFlagsAnyWebPageTest;
		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static readonly long MonitorTypeBitFlagsAnySyntheticTraceRouteOrWifi = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRouteOrWifi;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticWebSocket = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticWebSocket;
		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticTransactional = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTransactional;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticHttpBasedIncludingWebSocket = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticHttpBasedIncludingWebSocket;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticDiagnostic = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticDiagnostic;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticWithDebugOnError = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticWithDebugOnError;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticOther = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticOther;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAnySyntheticWithContent = SyntheticUtility.MonitorTypeBitFlagsAnySyntheticWithContent;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsPreventUsageInWirelessNodes = SyntheticUtility.MonitorTypeBitFlagsPreventUsageInWirelessNodes;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsForMinuteFreq = SyntheticUtility.MonitorTypeBitFlagsForMinuteFreq;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsInternetWeather = SyntheticUtility.MonitorTypeBitFlagsInternetWeather;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsInsightEnabled = SyntheticUtility.MonitorTypeBitFlagsInsightEnabled;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsSnapshotEnabled = SyntheticUtility.MonitorTypeBitFlagsSnapshotEnabled;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsUsesTotalLoadTimePage = SyntheticUtility.MonitorTypeBitFlagsUsesTotalLoadTimePage;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsWindowsOnly = SyntheticUtility.MonitorTypeBitFlagsWindowsOnly;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsLinuxOnly = SyntheticUtility.MonitorTypeBitFlagsLinuxOnly;
        /// <summary>
        /// readonly stops only reassignment of this field. The elements of the array can still be
        /// changed through it by any caller.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly AvailableMonitorType[] MonitorTypesForAlerting = SyntheticUtility.MonitorTypesForAlerting;
		/// <summary>
		/// Unlike its neighbours, this is computed here and not taken from SyntheticUtility:
		/// Enum.GetValues lists every member, and Max picks the highest by value. The per-type
		/// tables in this class hold rows 0 to 44, so a maximum above 44 would index past their
		/// end. Max on an empty sequence throws, and in a static initializer that would surface as
		/// TypeInitializationException.
		/// </summary>
		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static readonly AvailableMonitorType MaxMonitorType = Enum.GetValues(typeof(AvailableMonitorType)).Cast<AvailableMonitorType>().Max();
		/// <summary>
		/// A readonly array reference, like MonitorTypesForAlerting above, so its contents are not
		/// fixed even though the field is.
		/// </summary>
		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static readonly AvailableMonitorType[] MonitorTypesForAdditionalMonitor = SyntheticUtility.MonitorTypesForAdditionalMonitor;
        /// <summary>
        /// A long has 64 bits, so a set holding one bit per monitor type has room for types 0
        /// through 63, and the 45 types here fit.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeBitFlagsAdditionalMonitor = SyntheticUtility.MonitorTypeBitFlagsAdditionalMonitor;
        /// <summary>
        /// Another readonly array reference whose elements remain writable through this field.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly AvailableMonitorType[] MonitorTypesForBilling = SyntheticUtility.MonitorTypesForBilling;
        /// <summary>
        /// An int copied once at class initialisation. It stays fixed even if SyntheticUtility's
        /// value is later changed.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly int MaxMonitorTypesForBilling = SyntheticUtility.MaxMonitorTypesForBilling;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly AvailableMonitorType[] MonitorTypesForFailureChecking = SyntheticUtility.MonitorTypesForFailureChecking;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly AvailableMonitorType[] MonitorTypesForScheduling = SyntheticUtility.MonitorTypesForScheduling;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly AvailableMonitorType[] MonitorTypesForRawData = SyntheticUtility.MonitorTypesForRawData;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly AvailableMonitorType[] MonitorTypesForDataWebhook = SyntheticUtility.MonitorTypesForDataWebhook;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly AvailableMonitorType[] MonitorTypesForNonBrowserJob = SyntheticUtility.MonitorTypesForNonBrowserJob;

        // To support Queue
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeQueueBitFlagsBrowser = SyntheticUtility.MonitorTypeQueueBitFlagsBrowser;
        /// <summary>
        /// The queue flag names match the five queue targets used in MonitorTypeToMonitorTypeQueue
        /// below: BrowserIe, DnsTrace, Emulated, SingleObject and TraceRoute.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeQueueBitFlagsDnsTrace = SyntheticUtility.MonitorTypeQueueBitFlagsDnsTrace;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeQueueBitFlagsEmulated = SyntheticUtility.MonitorTypeQueueBitFlagsEmulated;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeQueueBitFlagsSingleObject = SyntheticUtility.MonitorTypeQueueBitFlagsSingleObject;
        /// <summary>
        /// The "MinusAdditionalMonitorTypes" variants leave out the types listed in
        /// MonitorTypesForAdditionalMonitor.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeQueueBitFlagsSingleObjectMinusAdditionalMonitorTypes = SyntheticUtility.MonitorTypeQueueBitFlagsSingleObjectMinusAdditionalMonitorTypes;
        /// <summary>
        /// The TraceRoute counterpart of the SingleObject variant above. It is copied when the
        /// class initialises, like every forward here.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeQueueBitFlagsTraceRouteMinusAdditionalMonitorTypes = SyntheticUtility.MonitorTypeQueueBitFlagsTraceRouteMinusAdditionalMonitorTypes;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly long MonitorTypeQueueBitFlagsTraceRoute = SyntheticUtility.MonitorTypeQueueBitFlagsTraceRoute;

        /// <summary>
        /// These report maxima are copied from SyntheticUtility, whereas MaxMonitorType above is
        /// computed locally from the enum.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly AvailablePartitionTestReportMetricType MaxReportMetricType = SyntheticUtility.MaxReportMetricType;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly AvailablePartitionTestReportMetricDataType MaxReportDataType = SyntheticUtility.MaxReportDataType;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly AvailablePartitionTestReportMetricDerivativeType MaxReportDerivativeType = SyntheticUtility.MaxReportDerivativeType;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly AvailablePartitionTestReportType MaxReportType = SyntheticUtility.MaxReportType;
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static readonly AvailableLightCustomReportNonDateKey MaxReportDimensionType = SyntheticUtility.MaxReportDimensionType;

        /// <summary>
        /// Indexed by the numeric monitor type value, so row N must stay at position N; every entry
        /// names the queue type whose job limit applies. Several types share one queue, so MQTT,
        /// IMAP, SMTP and SSL all draw on the DnsTrace queue and its parallel-job limit. A null
        /// entry means the type has no queue here, and any lookup must handle that null rather than
        /// assume a value.
        /// </summary>
        private static readonly AvailableMonitorType?[] MonitorTypeToMonitorTypeQueue =
       {
			/*  0 NOT_A_MONITOR_TYPE */		AvailableMonitorType.BrowserIe,
			/*  1 RESERVED */				default(AvailableMonitorType?),
			/*  2 SYNTHETIC_NON_BROWSER */	AvailableMonitorType.SingleObject,
			/*  3 EMULATED */				AvailableMonitorType.Emulated,
			/*  4 FEO_DESKTOP */			AvailableMonitorType.BrowserIe,
			/*  5 MQTT */					AvailableMonitorType.DnsTrace,
			/*  6 IMAP */					AvailableMonitorType.DnsTrace,
			/*  7 NTP */					AvailableMonitorType.SingleObject,
			/*  8 PING */					AvailableMonitorType.SingleObject,
			/*  9 TRACE_ROUTE */			AvailableMonitorType.TraceRoute,
			/* 10 DNS_TRACE */				AvailableMonitorType.DnsTrace,
			/* 11 PING_TCP */				AvailableMonitorType.SingleObject,
			/* 12 DNS_EXPERT */				AvailableMonitorType.DnsTrace,
			/* 13 DNS_DIRECT */				AvailableMonitorType.DnsTrace,
			/* 14 TRACE_ROUTE_UDP */		AvailableMonitorType.TraceRoute,
			/* 15 PORT_TCP */				AvailableMonitorType.SingleObject,
			/* 16 FTP */					AvailableMonitorType.TraceRoute,
			/* 17 SYNTHETIC_API_REAL_TIME_SUMMARY using VisualApi */		default(AvailableMonitorType?),
			/* 18 BROWSER_CHROME */ 		AvailableMonitorType.BrowserIe,
			/* 19 EMULATED_PLAYBACK */      AvailableMonitorType.Emulated,
			/* 20 EMULATED_PLAYBACK_MOB */  AvailableMonitorType.Emulated,
			/* 21 SMTP */					AvailableMonitorType.DnsTrace,
			/* 22 PORT_UDP */				AvailableMonitorType.SingleObject,
			/* 23 PING_UDP */				AvailableMonitorType.SingleObject,
			/* 24 STREAMING */				AvailableMonitorType.BrowserIe,
			/* 25 SYNTHETIC_API_REAL_TIME_SUMMARY using SnAPiRT */			AvailableMonitorType.Emulated,
			/* 26 BROWSER_MOBILE */         AvailableMonitorType.BrowserIe,
			/* 27 RESERVED */				AvailableMonitorType.TraceRoute,
			/* 28 SSH */					AvailableMonitorType.TraceRoute,
			/* 29 TRACERT_TCP */			AvailableMonitorType.TraceRoute,
			/* 30 WEBSOCKET */     			AvailableMonitorType.Emulated,
			/* 31 SSL */					AvailableMonitorType.DnsTrace,
			/* 32 WIFI */					AvailableMonitorType.TraceRoute,
			/* 33 SHELL */					AvailableMonitorType.TraceRoute,
			/* 34 BGP */             		default(AvailableMonitorType?),
			/* 35 TRACERT_SACK */			AvailableMonitorType.TraceRoute,
			/* 36 - Bandwidth */			default(AvailableMonitorType?),
			/* 37 - WebPageTest */			default(AvailableMonitorType?),
			/* 38 - Upload Log */			default(AvailableMonitorType?),
			/* 39 - SN_EDGE */				AvailableMonitorType.BrowserIe,
			/* 40 - Nprobe */				default(AvailableMonitorType?),
			/* 41 - BGP_BASIC */     		default(AvailableMonitorType?),
			/* 42 - TRACERT_QUIC */			AvailableMonitorType.TraceRoute,
			/* 43 - Nprobe RFactor */       default(AvailableMonitorType?),
			/* 44 - Bgp Peer Status */		default(AvailableMonitorType?)
		};

		// The array allows for an easy de-serializing byte to a name at an offset in C#, a bitwise array in Java
		private static readonly SyntheticNodeUtility.CreateRawDataDelegate[] _createRawDataDelegates =
			/*  0 NOT_A_MONITOR_TYPE */		{ CreateRawDataBrowser,
			/*  1 RESERVED */				null,
			/*  2 SYNTHETIC_NON_BROWSER */	CreateRawDataSingleObject,
			/*  3 EMULATED */				CreateRawDataEmulated,
			/*  4 FEO_DESKTOP */			CreateRawDataBrowser,
			/*  5 MQTT */					CreateRawDataMqtt,
			/*  6 IMAP */					CreateRawDataIMap,
			/*  7 NTP */					CreateRawDataNtp,
			/*  8 PING */					CreateRawDataPing,
			/*  9 TRACE_ROUTE */			CreateRawDataTraceRoute,
			/* 10 DNS_TRACE */				CreateRawDataDns,
			/* 11 PING_TCP */				CreateRawDataPing,
			/* 12 DNS_EXPERT */				CreateRawDataDns,
			/* 13 DNS_DIRECT */				CreateRawDataDns,
			/* 14 TRACE_ROUTE_UDP */		CreateRawDataTraceRoute,
			/* 15 PORT_TCP */				CreateRawDataPortTcp,
			/* 16 FTP */					CreateRawDataFtp,
			/* 17 SYNTHETIC_API_REAL_TIME_SUMMARY using VisualApi */		CreateRawDataSingleObject,
			/* 18 BROWSER_CHROME */			CreateRawDataBrowser,
			/* 19 EMULATED_PLAYBACK */      CreateRawDataEmulated,
			/* 20 EMULATED_PLAYBACK_MOB */  CreateRawDataEmulated,
			/* 21 SMTP */					CreateRawDataSmtp,
			/* 22 PORT_UDP */				CreateRawDataPortTcp,
			/* 23 PING_UDP */				CreateRawDataPing,
			/* 24 STREAMING */				CreateRawDataStreaming,
			/* 25 SYNTHETIC_API_REAL_TIME_SUMMARY using SnAPiRT */			CreateRawDataEmulated,
			/* 26 BROWSER_MOBILE */			CreateRawDataBrowser,
			/* 27 RESERVED */				CreateRawDataFtp,
			/* 28 SSH */					CreateRawDataSsh,
			/* 29 TRACERT_TCP */			CreateRawDataTraceRoute,
			/* 30 WEBSOCKET */     			CreateRawDataWebSocket,
			/* 31 SSL */					CreateRawDataSsl,
			/* 32 WIFI */					CreateRawDataWifi,
			/* 33 SHELL/SCRIPT */			CreateRawDataSsh,
			/* 34 BGP */             		CreateRawDataBgp,
			/* 35 TRACERT_SACK */			CreateRawDataTraceRoute,
			/* 36 - Bandwidth */			null,
			/* 37 - WebPageTest */			CreateRawDataWebPageTest,
			/* 38 - Upload Log */			CreateRawDataSingleObject,
			/* 39 - SN_EDGE */				CreateRawDataEdge,
			/* 40 - Nprobe */				null,
			/* 41 - BGP_BASIC */     		CreateRawDataBgp,
			/* 42 - TRACERT_QUIC */			CreateRawDataTraceRoute,
			/* 43 - Nprobe RFactor */       null,
			/* 44 - Bgp Peer Status */		null
		};

		// To be able to deserialize per Monitor Type to class stuff
		private static readonly SyntheticNodeUtility.CreateTestResultsDataDelegate[] _createTestResultsDataDelegates =
			/*  0 NOT_A_MONITOR_TYPE */		{ CreateTestResultsDataBrowser,
			/*  1 RESERVED */				null,
			/*  2 SYNTHETIC_NON_BROWSER */	CreateTestResultsDataSingleObject,
			/*  3 EMULATED */				CreateTestResultsDataEmulated,
			/*  4 FEO_DESKTOP */			CreateTestResultsDataBrowser,
			/*  5 MQTT */					CreateTestResultsDataMqtt,
			/*  6 IMAP */					CreateTestResultsDataIMap,
			/*  7 NTP */					CreateTestResultsDataNtp,
			/*  8 PING */					CreateTestResultsDataPing,
			/*  9 TRACE_ROUTE */			CreateTestResultsDataTraceRoute,
			/* 10 DNS_TRACE */				CreateTestResultsDataDns,
			/* 11 PING_TCP */				CreateTestResultsDataPing,
			/* 12 DNS_EXPERT */				CreateTestResultsDataDns,
			/* 13 DNS_DIRECT */				CreateTestResultsDataDns,
			/* 14 TRACE_ROUTE_UDP */		CreateTestResultsDataTraceRoute,
			/* 15 PORT_TCP */				CreateTestResultsDataPortTcp,
			/* 16 FTP */					CreateTestResultsDataFtp,
			/* 17 SYNTHETIC_API_REAL_TIME_SUMMARY using VisualApi */		CreateTestResultsDataSingleObject,
			/* 18 BROWSER_CHROME */			CreateTestResultsDataBrowser,
			/* 19 EMULATED_PLAYBACK */      CreateTestResultsDataEmulated,
			/* 20 EMULATED_PLAYBACK_MOB */  CreateTestResultsDataEmulated,
			/* 21 SMTP */					CreateTestResultsDataSmtp,
			/* 22 PORT_UDP */				CreateTestResultsDataPortUdp,
			/* 23 PING_UDP */				CreateTestResultsDataPing,
			/* 24 STREAMING */				CreateTestResultsDataStreaming,
			/* 25 SYNTHETIC_API_REAL_TIME_SUMMARY using SnAPiRT */			CreateTestResultsDataEmulated,
			/* 26 BROWSER_MOBILE */			CreateTestResultsDataBrowser,
			/* 27 RESERVED */				CreateTestResultsDataFtp,
			/* 28 SSH */					CreateTestResultsDataSsh,
			/* 29 TRACERT_TCP */			CreateTestResultsDataTraceRoute,
			/* 30 WEBSOCKET */     			CreateTestResultsDataWebSocket,
			/* 31 SSL */					CreateTestResultsDataSsl,
			/* 32 WIFI */					CreateTestResultsDataWifi,
			/* 33 SHELL/SCRIPT */			CreateTestResultsDataSsh,
			/* 34 BGP */             		CreateTestResultsDataBgp,
			/* 35 TRACERT_SACK */			CreateTestResultsDataTraceRoute,
			/* 36 - Bandwidth */			null,
			/* 37 - WebPageTest */			CreateTestResultsDataWebPageTest,
			/* 38 - Upload Log */			CreateTestResultsDataSingleObject,
			/* 39 - SN_EDGE */				CreateTestResultsDataEdge,
			/* 40 - Nprobe */				null,
			/* 41 - BGP_BASIC */     		CreateTestResultsDataBgp,
			/* 42 - TRACERT_QUIC */			CreateTestResultsDataTraceRoute,
			/* 43 - Nprobe RFactor */       null,
			/* 44 - Bgp Peer Status */		null
		};

		/// <summary>
		/// Indexed by SyntheticGroupType value, so the order must follow that enum; "TOTAL" is the
		/// final row and has no monitor type mapped to it below.
		/// </summary>
		private static readonly string[] SyntheticGroupTypeAcronyms =
		{
			"HTTP (Browser)",
			"HTTP (Non-Browser)",
			"HTTP (Emulated)",
			"TRACE-ROUTE",
			"PING",
			"DNS",
			"EMAIL",
			"SSL",
			"PORT",
			"WIFI",
			"SCRIPT",
			"FTP",
			"BGP",
			"HTTP (WebSocket)",
			"NTP",
			"STREAMING",
			"OTHER",
			"TOTAL"
		};

		/// <summary>
		/// Maps each monitor-type row to a group and, unlike the queue and delegate tables, has no
		/// null rows, with Other as the catch-all. The tables choose independently: row 25 is
		/// HttpNonBrowser here yet uses the Emulated queue and the emulated factories, and row 17
		/// has no queue but has both factories. The delegate tables are null at rows 1, 36, 40, 43
		/// and 44, so callers must check before invoking. Because this field is private and
		/// Obsolete, each use inside the class raises a build warning.
		/// </summary>
		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		private static readonly SyntheticGroupType[] SyntheticMonitorToGroup =
		{
			SyntheticGroupType.HttpBrowser,     // SYNTHETIC_BROWSER_IE
			SyntheticGroupType.Other,        // RESERVED number 1 at this point
			SyntheticGroupType.HttpNonBrowser,  // SYNTHETIC_NON_BROWSER
			SyntheticGroupType.HttpEmulated,    // EMULATED
			SyntheticGroupType.Other,        // SYNTHETIC_NON_BROWSER_FEO
			SyntheticGroupType.Other,        // MQTT,
			SyntheticGroupType.Email,        // IMAP,
			SyntheticGroupType.Ntp,          // NTP
			SyntheticGroupType.Ping,         // PING
			SyntheticGroupType.TraceRoute,   // TRACE_ROUTE_ICMP
			SyntheticGroupType.Dns,          // DNS_TRACE
			SyntheticGroupType.Ping,         // PING_TCP
			SyntheticGroupType.Dns,          // DNS_EXPERT
			SyntheticGroupType.Dns,          // DNS_DIRECT
			SyntheticGroupType.TraceRoute,   // TRACE_ROUTE_UDP
			SyntheticGroupType.Port,         // PORT_TCP
			SyntheticGroupType.Ftp,          // FTP
			SyntheticGroupType.Other,        // SYNTHETIC_API_REAL_TIME_SUMMARY
			SyntheticGroupType.HttpBrowser,     // SYNTHETIC_BROWSER_CHROME
			SyntheticGroupType.HttpEmulated,    // EMULATED_PLAYBACK
			SyntheticGroupType.HttpEmulated,    // EMULATED_PLAYBACK_MOB
			SyntheticGroupType.Email,        // SMTP
			SyntheticGroupType.Port,         // PORT_UDP
			SyntheticGroupType.Ping,         // PING_UDP
			SyntheticGroupType.Streaming,        // STREAMING
			SyntheticGroupType.HttpNonBrowser,  // SYNTHETIC_API_REAL_TIME_SUMMARY via SnApiRT
			SyntheticGroupType.HttpBrowser,  // SYNTHETIC_BROWSER_MOB
			SyntheticGroupType.Ftp,          // SYNTHETIC_FTP
			SyntheticGroupType.Script,          // SYNTHETIC_SSH
			SyntheticGroupType.TraceRoute,   // TRACE_ROUTE_TCP
			SyntheticGroupType.HttpWebSocket,        // WEBSOCKET
			SyntheticGroupType.Ssl,          // SSL
			SyntheticGroupType.Wifi,         // WIFI
			SyntheticGroupType.Script,       // SHELL
			SyntheticGroupType.Bgp,          // BGP
			SyntheticGroupType.TraceRoute,   // TRACE_ROUTE_SACK
			SyntheticGroupType.Other,		// BANDWIDTH 36
			SyntheticGroupType.Other,		// WebPageTest 37
			SyntheticGroupType.Other,		// Special Upload log
			SyntheticGroupType.HttpBrowser,	// SN_EDGE 39
			SyntheticGroupType.Other,		// NPROBE 40
			SyntheticGroupType.Bgp,			// Bgp_basic
			SyntheticGroupType.TraceRoute,	// TRACE_ROUTE_QUIC 42
			SyntheticGroupType.Other,   // NPROBERFACTOR 43
			SyntheticGroupType.Other    // BGP-PEER-STATUS 44
		};

		/// <summary>
		/// An explicit static constructor, even an empty one, stops the type from being marked
		/// beforefieldinit, so the field initializers above run on first access to the class and
		/// not at an earlier point the runtime may choose.
		/// </summary>
		static SyntheticNodeUtility()
        {
        }

    }
}
