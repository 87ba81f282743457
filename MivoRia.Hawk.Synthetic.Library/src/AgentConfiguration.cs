using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// ConfigParameter management
    /// </summary>
    public static class AgentConfiguration
    {
        // USER-AGENTS

        /// <summary>
        /// IE7 (Windows XP)
        /// </summary>
        public const string DefaultUserAgentBrowserIE7 = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; Mivoria)";

        /// <summary>
        /// IE8 (Windows XP)
        /// </summary>
        public const string DefaultUserAgentBrowserIE8 = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0; Mivoria)";

        /// <summary>
        /// IE9 (Windows 7)
        /// </summary>
        public const string DefaultUserAgentBrowserIE9 = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0; Mivoria)";

        /// <summary>
        /// IE10 (Windows 8.1)
        /// </summary>
        public const string DefaultUserAgentBrowserIE10 = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.3; Trident/6.0; Mivoria)";

        /// <summary>
        /// IE11 (Windows 8.1)
        /// </summary>
        public const string DefaultUserAgentBrowserIE11 = "Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; rv:11.0; Mivoria) like Gecko";

        // CONFIGURATION-PARAMETERS

        /// <summary>
        /// Default for whether IE is application-virtualization enabled.
        /// </summary>
        public const bool ParameterApplicationVirtualizationDefault = false;

        /// <summary>
        /// If true, it'll use cause additional debugging information to display, provided the standard debug flag is also being used as well.
        /// </summary>
        public const string ParameterDebugMore = "DebugMore";

        /// <summary>
        /// Only meaningful together with the standard debug flag, according to the description.
        /// </summary>
        public const string ParameterDebugMoreDescription = "If true, it'll use cause additional debugging information to display, provided the standard debug flag is also being used.";
        public const bool ParameterDebugMoreDefault = false;

        /// <summary>
        /// Specifies the #-of-seconds to cache DNS data.
        /// </summary>
        public const string ParameterDnsCacheTimeoutSec = "DnsCacheTimeoutSec";

        public const string ParameterDnsCacheTimeoutSecDescription = "Specifies the #-of-seconds to cache DNS data.  This setting must be low to ensure that each test doesn't make use of previous tests' DNS data.";
        /// <summary>
        /// DNS cache time defaults to 1 second and is held between 0 and 30. The description
        /// requires it to stay low so that each test does not reuse another test's lookups.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterDnsCacheTimeoutSecLimits = new ConfigParameterIntegerLimits(1, 0, 30);

        /// <summary>
        /// Specifies the request-cache-control-header deletion mode.
        /// </summary>
        public const string ParameterIERequestCacheCtlHeadersDeleteMode = "IEReqCacheCtlHdrDelMode";

        /// <summary>
        /// Specifies the min-#-of-seconds old an IE-cache item must be before it can be deleted, when the automatic IE-cache flush occurs.
        /// </summary>
        public const string ParameterIECacheMinAgeSecToDelete = "IECacheMinAgeSecToDelete";

        public const string ParameterIECacheMinAgeSecToDeleteDescription = "Specifies the min-#-of-seconds old an IE-cache item must be before it can be deleted, when the automatic IE-cache flush occurs.  If set to zero, then the all items will get flushed irrespective of the age of the cached item.";
        /// <summary>
        /// A minimum age of 0 flushes every IE-cache item regardless of age. The default is 60
        /// seconds and the maximum is 300.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterIECacheMinAgeSecToDeleteLimits = new ConfigParameterIntegerLimits(60, 0, 300);

        /// <summary>
        /// If true, the automation is running, otherwise it has been paused.
        /// </summary>
        public const string ParameterIsActive = "IsActive";

        public const bool ParameterIsActiveDefault = true;
        public const string ParameterIsActiveDescription = "Specifies whether the application is running (=1) or paused (=0).";

        /// <summary>
        /// Specifies the percentage of log-items to remove  from the 'Log' tab when the 'MaxLogItems' has been reached.
        /// </summary>
        public const string ParameterLogItemRemovalPercentage = "LogItemRemovalPercentage";

        public const string ParameterLogItemRemovalPercentageDescription = "Specifies the percentage of log-items to remove  from the 'Log' tab when the 'MaxLogItems' has been reached.";
        /// <summary>
        /// Removal percentage defaults to 10 and ranges from 1 to 50. With the default MaxLogItems
        /// of 10,000, 10 percent is 1,000 items.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterLogItemRemovalPercentageLimits = new ConfigParameterIntegerLimits(10, 1, 50);

        /// <summary>
        /// Specifies the main timer frequency, in milliseconds.
        /// </summary>
        public const string ParameterMainTimerFrequency = "MainTimerFrequency";

        public const string ParameterMainTimerFrequencyDescription = "Specifies the frequency (in milliseconds) of the main timer.";
        /// <summary>
        /// Main timer period defaults to 100 ms and is held between 50 and 500 ms.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMainTimerFrequencyLimits = new ConfigParameterIntegerLimits(100, 50, 500);

        /// <summary>
        /// Specifies the manual Alert-Group items that were most recently used.
        /// </summary>
        public const string ParameterManualAlertGroupItems = "ManualAlertGroupItems";

        public const string ParameterManualAlertGroupItemsDescription = "Specifies the JSON-formatted, manual Alert-Group-Items that were most recently used for testing.";

        /// <summary>
        /// Specifies the max-#-of-seconds to cache host data (i.e. 'Host -> IP-Address'), for use in case an URL's IP-Address wasn't detected by the PassthruApp code.  This apparantly happens when the same URL gets run too quickly (sometimes immediately) after having already ran before.
        /// </summary>
        public const string ParameterMaxHostCacheAgeSec = "MaxHostCacheAgeSec";

        public const string ParameterMaxHostCacheAgeSecDescription = "Specifies the max-#-of-seconds to cache host data (i.e. 'Host -> IP-Address'), for use in case an URL's IP-Address wasn't detected by the PassthruApp code.  This apparantly happens when the same URL gets run too quickly (sometimes immediately) after having already ran before.";
        /// <summary>
        /// Defaults to 300 seconds, with a range of 30 to 900 seconds (15 minutes).
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxHostCacheAgeSecLimits = new ConfigParameterIntegerLimits(300, 30, 900); // MAX 15-MINUTES!

        /// <summary>
        /// Specifies the max-#-of-log items to view in the 'Log' tab.
        /// </summary>
        public const string ParameterMaxLogItems = "MaxLogItems";

        public const string ParameterMaxLogItemsDescription = "Specifies the max-#-of-log items to view in the 'Log' tab.";
        /// <summary>
        /// 1 * 10 * 1000 gives a default of 10,000 items, with a range of 1,000 to 100,000.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxLogItemsLimits = new ConfigParameterIntegerLimits(1 * 10 * 1000, 1 * 1000, 100 * 1000); // 100,000 ITEMS

        /// <summary>
        /// Specifies the max-#-of-seconds to permit a 'META REFRESH' to occur.
        /// </summary>
        public const string ParameterMaxTestMetaRefreshTimeSec = "MaxTestMetaRefreshTimeSec";

        public const string ParameterMaxTestMetaRefreshTimeSecDescription = "Specifies the max-#-of-seconds to permit a 'META REFRESH' to occur.";
        /// <summary>
        /// A value of 0 is within range, and the default is 5 seconds with a maximum of 10.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxTestMetaRefreshTimeSecLimits = new ConfigParameterIntegerLimits(5, 0, 10);

        /// <summary>
        /// Specifies the max-#-of-milliseconds to wait after a test has completed before considering the test to be done.  This is done to handle additional activity after the DOM completes loading.
        /// </summary>
        public const string ParameterMaxTestPostCompletionTimeMSec = "MaxTestPostCompletionTimeMSec";

        public const string ParameterMaxTestPostCompletionTimeMSecDescription = "Specifies the max-#-of-milliseconds to wait after a test has completed before considering the test to be done.  This is done to handle additional activity after the DOM completes loading.";
        /// <summary>
        /// The general post-completion wait defaults to 2,000 ms. Its transaction counterpart below
        /// defaults to 500 ms, and both allow up to 15,000 ms.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxTestPostCompletionTimeMSecLimits = new ConfigParameterIntegerLimits(2000, 0, 15000);

        /// <summary>
        /// Specifies the max-#-of-milliseconds to wait after a test has completed before considering the test to be done.  This is done to handle additional activity after the DOM completes loading.
        /// </summary>
        public const string ParameterMaxTestPostCompletionTimeMSecTransaction = "MaxTestPostCompletionTimeMSecTransaction";

        public const string ParameterMaxTestPostCompletionTimeMSecTransactionDescription = "Specifies the max-#-of-milliseconds to wait after a test has completed before considering the test to be done.  This is done to handle additional activity after the DOM completes loading for transaction tests only.";
        public static readonly ConfigParameterIntegerLimits ParameterMaxTestPostCompletionTimeMSecTransactionLimits = new ConfigParameterIntegerLimits(500, 0, 15000);

        /// <summary>
        /// Specifies the max-#-of-milliseconds to wait after a test has entered an interactive state before considering the test to be done.  This is done to handle JS based activity while in an interactive state.
        /// </summary>
        public const string ParameterMaxTestPostInteractiveTimeMSec = "MaxTestPostInteractiveTimeMSec";

        public const string ParameterMaxTestPostInteractiveTimeMSecDescription = "Specifies the max-#-of-milliseconds to wait after a test has entered an interactive state before considering the test to be done.  This is done to handle JS based activity while in an interactive state.";
        /// <summary>
        /// Defaults to 30,000 ms and allows 0 to 45,000 ms. Setting the inactivity time can raise
        /// the effective value above this default.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxTestPostInteractiveTimeMSecLimits = new ConfigParameterIntegerLimits(30000, 0, 45000);

        /// <summary>
        /// Specifies the max-#-of-milliseconds to wait after a test has entered the complete state while the 'DocumentComplete' event hasn't yet occurred and without having any pending activity, before considering the test to be done.  This is done to handle AJAX-based activity while in the 'COMPLETE' or 'INTERACTIVE' state.
        /// </summary>
        public const string ParameterMaxTestInactivityTimeMSecPostCompleteInteractive = "MaxTestInactivityTimeMSecPostCompleteInteractive";

        public const string ParameterMaxTestInactivityTimeMSecPostCompleteInteractiveDescription = "Specifies the max-#-of-milliseconds to wait after a test has entered the complete state while the 'DocumentComplete' event hasn't yet occurred and without having any pending activity, before considering the test to be done.  This is done to handle AJAX-based activity while in the 'COMPLETE' or 'INTERACTIVE' state.";
        /// <summary>
        /// Defaults to 10,000 ms, with a minimum of 1,000 so the wait is never zero.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxTestInactivityTimeMSecPostCompleteInteractiveLimits = new ConfigParameterIntegerLimits(10000, 1000, 45000);

        /// <summary>
        /// Specifies the max-#-of-milliseconds to wait after a test has entered an interactive state, without getting any further activity, before considering the test to be done.  This is done to handle JS-based activity while in the interactive state.
        /// </summary>
        public const string ParameterMaxTestInactivityTimeMSec = "MaxTestInactivityTimeMSec";

        public const string ParameterMaxTestInactivityTimeMSecDescription = "Specifies the max-#-of-milliseconds to wait after a test has entered an interactive state, without getting any further activity, before considering the test to be done.  This is done to handle JS-based activity while in the interactive state.";
        /// <summary>
        /// Defaults to 30,000 ms, with a minimum of 3,000 ms. The effective value is also raised to
        /// at least the URL timeout in milliseconds.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxTestInactivityTimeMSecLimits = new ConfigParameterIntegerLimits(30000, 3000, 45000);

        /// <summary>
        /// Specifies the max-#-of-seconds to wait for the 'NavToBlank' to finish, before issuing a restart of the application.
        /// </summary>
        public const string ParameterMaxWaitForNavToBlankSec = "MaxWaitForNavToBlankSec";

        public const string ParameterMaxWaitForNavToBlankSecDescription = "Specifies the max-#-of-seconds to wait for the 'NavToBlank' to finish, before issuing a restart of the application.";
        /// <summary>
        /// The minimum equals the default of 5 seconds, so the wait can only be lengthened, up to
        /// 15 seconds.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxWaitForNavToBlankSecLimits = new ConfigParameterIntegerLimits(5, 5, 15);

        /// <summary>
        /// Specifies the max-#-of-msec to wait for the 'unload' to occur after a new transaction step begins.  If this amount of time is exceeded before the 'unload' occurs, then we'll consider the step to be AJAX-ian, and thus we won't wait for the doc-complete to occur.
        /// </summary>
        public const string ParameterMaxWaitForUnloadMSec = "MaxWaitForUnloadMSec";

        public const string ParameterMaxWaitForUnloadMSecDescription = "Specifies the max-#-of-msec to wait for the 'unload' to occur after a new transaction step begins.  If this amount of time is exceeded before the 'unload' occurs, then we'll consider the step to be AJAX-ian, and thus we won't wait for the doc-complete to occur.";
        /// <summary>
        /// Defaults to 2,000 ms, within 500 to 5,000 ms. Past this wait, a step is treated as
        /// AJAX-style and doc-complete is not awaited.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterMaxWaitForUnloadMSecLimits = new ConfigParameterIntegerLimits(2000, 500, 5000);

        /// <summary>
        /// Specifies the native C/C++ debug flags.
        /// </summary>
        public const string ParameterNativeDebugAssertModeFlags = "NativeDebugAssertModeFlags";

        public const string ParameterNativeDebugAssertModeFlagsDescription = "(Debug build only) Specifies the debug assertion mode flags for native C/C++ code. Possible flag values are:\n > 0x0 - default CRT behavior\n > 0x1 - redirect assert output to the debugger and continue execution\n > 0x2 - redirect assert output to the log file and continue execution (NOT IMPLEMENTED)\n > 0x4 - display interactive Abort-Retry-Ignore popup window";
        public static readonly ConfigParameterIntegerLimits ParameterNativeDebugAssertModeFlagsLimits = new ConfigParameterIntegerLimits(0, 0, 0x0008);

        /// <summary>
        /// If true, it'll minimize the thread-locking effects of requests and polling contending for test-run member access.
        /// </summary>
        public const string ParameterOptimizeThreadLocking = "OptimizeThreadLocking";

        public const string ParameterOptimizeThreadLockingDescription = "If set, it'll minimize the thread-locking effects of requests and polling contending for test-run member access.";
        public const bool ParameterOptimizeThreadLockingDefault = false;

        /// <summary>
        /// If true, it'll allow the use of the DOM for optimizing transaction element locating.
        /// </summary>
        public const string ParameterOptimizeUsingDom = "OptimizeUsingDom";

        public const string ParameterOptimizeUsingDomDescription = "If set, it'll allow the use of the DOM for optimizing transaction element locating.";
        public const bool ParameterOptimizeUsingDomDefault = true;

        /// <summary>
        /// If enabled, causes the final screenshots (on-error or always) to be saved to the \"screenshots\" directory under the agent's root directory.
        /// </summary>
        public const string ParameterSaveFinalScreenshots = "SaveFinalScreenshots";

        public const string ParameterSaveFinalScreenshotsDescription = "If enabled, causes the final screenshots (on-error or always) to be saved to the \"screenshots\" directory under the agent's root directory.";
        public const bool ParameterSaveFinalScreenshotsDefault = false;

        /// <summary>
        /// If true, it'll display the PassThruAPP information for each test.
        /// </summary>
        public const string ParameterShowPassThruApp = "ShowPassThruApp";

        public const string ParameterShowPassThruAppDescription = "If true, it'll display the PassThruAPP information for each test.";
        public const bool ParameterShowPassThruAppDefault = false;

        /// <summary>
        /// If true, it'll display the redirection information for each test.
        /// </summary>
        public const string ParameterShowRedirections = "ShowRedirections";

        public const string ParameterShowRedirectionsDescription = "If true, it'll display the redirection information for each test.";
        public const bool ParameterShowRedirectionsDefault = false;

        /// <summary>
        /// If true, it'll display the URL-Action information for each test.
        /// </summary>
        public const string ParameterShowUrlActions = "ShowUrlActions";

        public const string ParameterShowUrlActionsDescription = "If true, it'll display the URL-Action information for each test.";
        public const bool ParameterShowUrlActionsDefault = false;

        /// <summary>
        /// Specifies the %-size of the film-strip height and width to use for detecting the start-rendering time.  The lower the setting, the smaller the size and smaller CPU hit for checking for the start-rendering time.
        /// </summary>
        public const string ParameterSnapshotStartRenderingPctFactor = "SnapshotStartRenderingPctFactor";

        public const string ParameterSnapshotStartRenderingPctFactorDescription = "Specifies the %-size of the film-strip height and width to use for detecting the start-rendering time.  The lower the setting, the smaller the size and smaller CPU hit for checking for the start-rendering time.";

        /// <summary>
        /// Percent size defaults to 50 and ranges from 25 to 100. At 50, both the film-strip height
        /// and width are halved.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterSnapshotStartRenderingPctFactorLimits = new ConfigParameterIntegerLimits(50, 25, 100);

        /// <summary>
        /// Specifies which Stats interval index last selected.
        /// </summary>
        public const string ParameterStatsIntervalIndex = "StatsIntervalIndex";

        public const string ParameterStatsIntervalIndexDescription = "Specifies which index was last selected in the Statistics tab's Interval combo-box.";
        public static readonly ConfigParameterIntegerLimits ParameterStatsIntervalIndexLimits = new ConfigParameterIntegerLimits(0, 0, 1);

        /// <summary>
        /// Specifies which Stats type index last selected.
        /// </summary>
        public const string ParameterStatsTypeIndex = "StatsTypeIndex";

        public const string ParameterStatsTypeIndexDescription = "Specifies which index was last selected in the Statistics tab's Type combo-box.";
        public static readonly ConfigParameterIntegerLimits ParameterStatsTypeIndexLimits = new ConfigParameterIntegerLimits(0, 0, 3);

        /// <summary>
        /// Specifies which tab-index was last selected.
        /// </summary>
        public const string ParameterTabIndex = "TabIndex";

        public const string ParameterTabIndexDescription = "Specifies which tab index was last selected.";
        public static readonly ConfigParameterIntegerLimits ParameterTabIndexLimits = new ConfigParameterIntegerLimits(0, 0, 4);

        /// <summary>
        /// Specifies the authentication username.
        /// </summary>
        public const string ParameterTestAuthenticationUsername = "TestAuthenticationUsername";

        public const string ParameterTestAuthenticationUsernameDescription = "Specifies the manual Tests' authentication username.";

        /// <summary>
        /// Specifies which test-bit flags last selected.
        /// </summary>
        public const string ParameterTestBitFlags = "TestBitFlags";

        public const string ParameterTestBitFlagsDescription = "Specifies which manual test-bit-flags were last selected.";
        public static readonly ConfigParameterIntegerLimits ParameterTestBitFlagsLimits = new ConfigParameterIntegerLimits(0x4000, 0, int.MaxValue);

        /// <summary>
        /// Specifies which entry type was last entered.
        /// </summary>
        public const string ParameterTestEntry = "TestEntry";

        public const string ParameterTestEntryDescription = "Specifies which entry was last entered Test tab's Entry text-box.";

        /// <summary>
        /// Specifies whether or not 'Ping' was last selected.
        /// </summary>
        public const string ParameterTestPing = "TestPing";

        public const string ParameterTestPingDescription = "Specifies whether or not the 'Ping' entry was last selected.";

        /// <summary>
        /// Specifies the input file to use for performing multiple consecutive Tests.
        /// </summary>
        public const string ParameterMultipleTestInput = "TestMultipleInput";

        public const string ParameterMultipleTestInputDescription = "Specifies the input file to use for performing multiple consecutive manual Tests.";

        /// <summary>
        /// Specifies the overriding viewport height to use for manual tests.
        /// </summary>
        public const string ParameterTestHeight = "TestHeight";

        public const string ParameterTestHeightDescription = "Specifies the overriding viewport height to use for manual tests.";

        /// <summary>
        /// Specifies the JSON-ized 'Insight' data to apply for manual URL Tests.
        /// </summary>
        public const string ParameterTestInsightData = "TestInsightData";

        public const string ParameterTestInsightDataDescription = "Specifies the JSON-ized 'Insight' data to apply for manual URL Tests.";

        /// <summary>
        /// Specifies the User-Agent enumerated type to apply for manual tests.
        /// </summary>
        public const string ParameterTestUserAgentTypeId = "TestUserAgentTypeId";

        public const string ParameterTestUserAgentTypeIdDescription = "Specifies the enumerated user-agent type to apply for manual tests.";
        public static readonly ConfigParameterIntegerLimits ParameterTestUserAgentTypeIdLimits = new ConfigParameterIntegerLimits(0, 0, 7);

        /// <summary>
        /// Specifies the overriding viewport width to use for manual tests.
        /// </summary>
        public const string ParameterTestWidth = "TestWidth";

        public const string ParameterTestWidthDescription = "Specifies the overriding viewport width to use for manual tests.";

        /// <summary>
        /// Specifies the post-data to apply for manual URL Tests.
        /// </summary>
        public const string ParameterTestPostData = "TestPostData";

        public const string ParameterTestPostDataDescription = "Specifies the post-data to apply for manual URL Tests.";

        /// <summary>
        /// Specifies the request headers to apply for manual tests.
        /// </summary>
        public const string ParameterTestRequestHeaders = "TestRequestHeaders";

        public const string ParameterTestRequestHeadersDescription = "Specifies the request headers to apply for manual Tests.";

        /// <summary>
        /// Specifies which test type index last selected.
        /// </summary>
        public const string ParameterTestTypeIndex = "TestTypeIndex";

        public const string ParameterTestTypeIndexDescription = "Specifies which index was last selected in the Test tab's Type combo-box.";
        public static readonly ConfigParameterIntegerLimits ParameterTestTypeIndexLimits = new ConfigParameterIntegerLimits(0, 0, 4);

        /// <summary>
        /// Specifies which max-time-seconds override index last selected.
        /// </summary>
        public const string ParameterTestMaxTimeoutSecOverrideIndex = "TestMaxTimeoutSecOverrideIndex";

        public const string ParameterTestMaxTimeoutSecOverrideIndexDescription = "Specifies which maximum test and transaction-step time was last selected.";
        public static readonly ConfigParameterIntegerLimits ParameterTestMaxTimeoutSecOverrideIndexLimits = new ConfigParameterIntegerLimits(0, 0, 8);

        /// <summary>
        /// If true, forces SNB-IE to read response data from the shared IE/WinInet browser cache. If false, response data is read from the ComUtilties in-memory cache.
        /// </summary>
        public const string ParameterUseBrowserCache = "UseBrowserCache";

        public const string ParameterUseBrowserCacheDescription = "If true, forces SNB-IE to read response data from the shared IE/WinInet browser cache. If false, response data is read from the ComUtilties in-memory cache.";
        public const bool ParameterUseBrowserCacheDefault = false;

        /// <summary>
        /// If true, it'll use the the browser-specific DOM 'window.performance.timing' object (if available) for timing values in the waterfall.
        /// </summary>
        public const string ParameterUseBrowserPerformanceTimingObject = "UseBrowserPerfTimingObject";

        public const string ParameterUseBrowserPerformanceTimingObjectDescription = "If true, uses the browser DOM 'window.performance.timing' object (if available) for timing values in the waterfall.";
        public const bool ParameterUseBrowserPerformanceTimingObjectDefault = true;

        /// <summary>
        /// If true, it'll use a high-priority timer instead of a WM_TIMER message to pump the main processing checks in the UI thread.
        /// </summary>
        public const string ParameterUseHighPriorityMainTimer = "UseHighPriorityTimer";

        public const string ParameterUseHighPriorityMainTimerDescription = "If true, it'll use a high-priority timer instead of a WM_TIMER message to pump the main processing checks in the UI thread.";
        public const bool ParameterUseHighPriorityMainTimerDefault = true;

        /// <summary>
        /// If set, it'll use the "Selenium" styled click instead of the "IHtmlElement" styled click for the "click/clickAndWait" verbs.
        /// </summary>
        public const string ParameterUseSeleniumClick = "UseSeleniumClick";

        public const string ParameterUseSeleniumClickDescription = "If set, it'll use the \"Selenium\" styled click (now called \"clickMouse\") instead of the \"IHtmlElement\" styled click for the \"click/clickAndWait\" verbs.";
        public const bool ParameterUseSeleniumClickDefault = false;

        /// <summary>
        /// If true, it'll cause additional debugging information to display, provided the standard debug flag is also being used as well.
        /// </summary>
        public static bool DebugMore {
            // Private setter, so only the static constructor and the DebugMore parameter handler
            // change this value.
            get; private set;
        }

        /// <summary>
        /// This can either be a fully formed user-agent or a partial string that gets appended to the user-agent.  When a partial string is defined, the main user-agent string gets saved so that it gets used when new tests begin.
        /// </summary>
        public static string DefaultUserAgentBrowser {
            get; set;
        }

        /// <summary>
        /// Specifies the length of time -in seconds- that DNS entries to be kept in the DNS cache.  This setting must be low to ensure that each test doesn't make use of previous tests' DNS data.
        /// </summary>
        public static int DnsCacheTimeoutSec {
            get; set;
        }

        /// <summary>
        /// Specifies the min-#-of-seconds old an IE-cache item must be before it can be deleted, when the automatic IE-cache flush occurs.
        /// </summary>
        public static int InternetExplorerCacheMinAgeSecToDelete {
            get; private set;
        }

        /// <summary>
        /// If true, the automation is running, otherwise it has been paused.
        /// </summary>
        public static bool IsActive {
            get; set;
        }

        /// <summary>
        /// Maintains whether or not IE was application-virtualization enabled prior to running.
        /// </summary>
        public static bool IsUsingApplicationVirtualization {
            get; private set;
        }

        /// <summary>
        /// Specifies the percentage of log-items to remove from the 'Log' tab when the 'MaxLogItems' has been reached.
        /// </summary>
        public static int LogItemRemovalPercentage {
            get; set;
        }

        /// <summary>
        /// Specifies the main timer frequency, in milliseconds.
        /// </summary>
        public static int MainTimerFrequencyMSec {
            get; private set;
        }

        /// <summary>
        /// Specifies the #-of-seconds to cache host data (i.e. 'Host -> IP-Address').  This is done to work-around an issue with SNB-IE not getting the IP-Address detected after repeatedly running the same URL test too quickly, which results in a flame-out.
        /// </summary>
        public static int MaxHostCacheAgeSec {
            get; private set;
        }

        /// <summary>
        /// Specifies the max-#-of-log items to view in the 'Log' tab.
        /// </summary>
        public static int MaxLogItems {
            get; set;
        }

        /// <summary>
        /// Max-#-of-milliseconds to wait since last activity after DOM has completed loaded before considering test to be done if there isn't any JS-based activity while in the interactive state.
        /// </summary>
        public static int MaxTestInactivityTimeMSecDefault {
            get; private set;
        }

        /// <summary>
        /// Max-#-of-milliseconds to wait since last activity after DOM has completed loading since entering 'complete' state and without 'DocumentComplete' having occurred, before considering the test to be done, if there isn't any AJAX-based activity while in the 'COMPLETE' or 'INTERACTIVE' state.
        /// </summary>
        public static int MaxTestInactivityTimeMSecPostCompleteInteractive {
            get; private set;
        }

        /// <summary>
        /// Max-#-of-seconds to permit a 'META REFRESH' to occur before considering the test to have been completed.
        /// </summary>
        public static int MaxTestMetaRefreshSecDefault {
            get; private set;
        }

        /// <summary>
        /// Max-#-of-milliseconds to wait after a test has completed before considering the test to be done.  This is done to handle additional activity after the DOM completes loading.
        /// </summary>
        public static int MaxTestPostCompletionTimeMSecDefault {
            get; private set;
        }

        /// <summary>
        /// Max-#-of-milliseconds to wait after a test has completed before considering the test to be done.  This is done to handle additional activity after the DOM completes loading for transaction tests only.
        /// </summary>
        public static int MaxTestPostCompletionTimeMSecTransactionDefault {
            get; private set;
        }

        /// <summary>
        /// Max-#-of-milliseconds to wait after a test has entered an interactive state before considering the test to be done.  This is done to handle JS based activity while in an interactive state.
        /// </summary>
        public static int MaxTestPostInteractiveTimeMSecDefault {
            get; private set;
        }

        /// <summary>
        /// Specifies the max-#-of-seconds to wait for the 'Blank Doc' to finish, before issuing a restart of the application.
        /// </summary>
        public static int MaxWaitForNavToBlankSec {
            get; private set;
        }

        /// <summary>
        /// Specifies the max-#-of-msec to wait for the 'unload' to occur after a new transaction step begins.  If this amount of time is exceeded before the 'unload' occurs, then we'll consider the step to be AJAX-ian, and thus we won't wait for the doc-complete to occur.
        /// </summary>
        public static int MaxWaitForUnloadMSec {
            get; private set;
        }

        /// <summary>
        /// Specifies the native C/C++ debug flags.
        /// </summary>
        public static uint NativeDebugAssertModeFlags {
            get; private set;
        }

        /// <summary>
        /// If true, it'll minimize the thread-locking effects of requests and polling contending for test-run member access.
        /// </summary>
        public static bool OptimizeThreadLocking {
            get; private set;
        }

        /// <summary>
        /// If true, it'll allow the use of the DOM for optimizing transaction element locating.
        /// </summary>
        public static bool OptimizeUsingDom {
            get; set;
        }

        /// <summary>
        /// If enabled, causes the final screenshots (on-error or always) to be saved to the \"screenshots\" directory under the agent's root directory.
        /// </summary>
        public static bool SaveFinalScreenshots {
            get; set;
        }

        /// <summary>
        /// If true, it'll display the PassThruAPP information for completed tests.
        /// </summary>
        public static bool ShowPassThruApp {
            get; set;
        }

        /// <summary>
        /// If true, it'll display the redirection information for completed tests.
        /// </summary>
        public static bool ShowRedirections {
            get; set;
        }

        /// <summary>
        /// If true, it'll display the URL-Action information for completed tests.
        /// </summary>
        public static bool ShowUrlActions {
            get; set;
        }

        /// <summary>
        /// Specifies the %-size of the largest film-strip width and height to use for comparing against for detecting the start-rendering time.  The lower the setting, the smaller the size and smaller CPU hit for checking for the start-rendering time.
        /// </summary>
        public static int SnapshotStartRenderingPctFactor {
            get; private set;
        }

        /// <summary>
        /// If true, forces SNB-IE to read response data from the shared IE/WinInet browser cache. If false, response data is read from the ComUtilties in-memory cache.
        /// </summary>
        public static bool UseBrowserCache {
            get; set;
        }

        /// <summary>
        /// If true, uses the browser DOM 'window.performance.timing' object (if available) for timing values in the waterfall.
        /// </summary>
        public static bool UseBrowserPerfTimingObject {
            get; private set;
        }

        /// <summary>
        /// If true, it'll use a high-priority timer instead of a WM_TIMER message to pump the main processing checks in the UI thread.
        /// </summary>
        public static bool UseHighPriorityMainTimer { get; private set; }

        /// <summary>
        /// If set, it'll use the \"Selenium\" styled click instead of the \"IHtmlElement\" styled click for the \"click/clickAndWait\" verbs.
        /// </summary>
        public static bool UseSeleniumClick {
            get; set;
        }

        /// <summary>
        /// Sets every property to its declared default so the values are usable before
        /// AddParameters runs. Until a parameter's OnSetValue fires, readers see these values and
        /// not what the container holds.
        /// </summary>
        static AgentConfiguration() {
            // SET DEFAULT-DEFAULTS.
            DebugMore = false;
            // The IE8 string is the starting user-agent. DefaultUserAgentBrowser has no registered
            // parameter in AddParameters, so it only changes through its public setter.
            DefaultUserAgentBrowser = DefaultUserAgentBrowserIE8;
            DnsCacheTimeoutSec = ParameterDnsCacheTimeoutSecLimits.DefaultInt;
            InternetExplorerCacheMinAgeSecToDelete = ParameterIECacheMinAgeSecToDeleteLimits.DefaultInt;
            IsActive = ParameterIsActiveDefault;
            // Starts false here and has a private setter, so nothing in this class changes it
            // after construction. ParameterApplicationVirtualizationDefault is a separate constant
            // and is not read here.
            IsUsingApplicationVirtualization = false;
            LogItemRemovalPercentage = ParameterLogItemRemovalPercentageLimits.DefaultInt;
            MainTimerFrequencyMSec = ParameterMainTimerFrequencyLimits.DefaultInt;
            MaxHostCacheAgeSec = ParameterMaxHostCacheAgeSecLimits.DefaultInt;
            MaxLogItems = ParameterMaxLogItemsLimits.DefaultInt;
            // The static constructor does not apply the post-interactive clamping. The two
            // defaults here are stored as declared, and they are only adjusted once the inactivity
            // or post-interactive parameter is set.
            MaxTestInactivityTimeMSecDefault = ParameterMaxTestInactivityTimeMSecLimits.DefaultInt;
            MaxTestInactivityTimeMSecPostCompleteInteractive = ParameterMaxTestInactivityTimeMSecPostCompleteInteractiveLimits.DefaultInt;
            MaxTestMetaRefreshSecDefault = ParameterMaxTestMetaRefreshTimeSecLimits.DefaultInt;
            MaxTestPostCompletionTimeMSecDefault = ParameterMaxTestPostCompletionTimeMSecLimits.DefaultInt;
            MaxTestPostCompletionTimeMSecTransactionDefault = ParameterMaxTestPostCompletionTimeMSecTransactionLimits.DefaultInt;
            MaxTestPostInteractiveTimeMSecDefault = ParameterMaxTestPostInteractiveTimeMSecLimits.DefaultInt;
            MaxWaitForNavToBlankSec = ParameterMaxWaitForNavToBlankSecLimits.DefaultInt;
            MaxWaitForUnloadMSec = ParameterMaxWaitForUnloadMSecLimits.DefaultInt;
            // The integer default is cast to uint, because the property is unsigned while the
            // limits object holds an int.
            NativeDebugAssertModeFlags = (uint) ParameterNativeDebugAssertModeFlagsLimits.DefaultInt;
            OptimizeThreadLocking = ParameterOptimizeThreadLockingDefault;
            OptimizeUsingDom = ParameterOptimizeUsingDomDefault;
            SaveFinalScreenshots = ParameterSaveFinalScreenshotsDefault;
            ShowPassThruApp = ParameterShowPassThruAppDefault;
            ShowRedirections = ParameterShowRedirectionsDefault;
            ShowUrlActions = ParameterShowUrlActionsDefault;
            SnapshotStartRenderingPctFactor = ParameterSnapshotStartRenderingPctFactorLimits.DefaultInt;
            UseBrowserCache = ParameterUseBrowserCacheDefault;
            UseBrowserPerfTimingObject = ParameterUseBrowserPerformanceTimingObjectDefault;
            UseHighPriorityMainTimer = ParameterUseHighPriorityMainTimerDefault;
            UseSeleniumClick = ParameterUseSeleniumClickDefault;
        }

        /// <summary>
        /// Adds the parameters to the referenced configuration parameter container.
        /// </summary>
        /// <param name="parameters">Referenced configuration parameter container being added to.</param>
        public static void AddParameters(ConfigParameterContainer parameters) {
            // One variable is reused for every registration. Each handler reads the value back
            // through its sender and not through this variable, so reusing it does not mix up the
            // parameters.
            ConfigParameter configParameter = null;
            configParameter = new ConfigParameter(ParameterDebugMore, ParameterDebugMoreDescription, ParameterDebugMoreDefault);
            // The inline handler does the same work as the named param_OnSetValue methods: it
            // casts sender to ConfigParameter and copies the typed value into the static property.
            // The sender must be the ConfigParameter itself, or the cast throws.
            configParameter.OnSetValue += (sender_, e_) => { DebugMore = ((ConfigParameter)sender_).ValueBool; };
            parameters.Add(configParameter);
            // This integer parameter is registered with a GroupBox input type. Most of the other
            // integer parameters use the constructor overload without one.
            configParameter = new ConfigParameter(ParameterDnsCacheTimeoutSec, ParameterDnsCacheTimeoutSecDescription, ParameterDnsCacheTimeoutSecLimits, ConfigParameter.InputTypes.GroupBox);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueDnsCacheTimeoutSec);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterIECacheMinAgeSecToDelete, ParameterIECacheMinAgeSecToDeleteDescription, ParameterIECacheMinAgeSecToDeleteLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueIECacheMinAgeSecToDelete);
            parameters.Add(configParameter);
            // IsActive is the only parameter here given the Button input type together with an
            // explicit Bool parameter type. Its description treats 1 as running and 0 as paused.
            configParameter = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault, ConfigParameter.ParameterType.Bool, ConfigParameter.InputTypes.Button);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueIsActive);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterLogItemRemovalPercentage, ParameterLogItemRemovalPercentageDescription, ParameterLogItemRemovalPercentageLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueLogItemRemovalPercentage);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterMainTimerFrequency, ParameterMainTimerFrequencyDescription, ParameterMainTimerFrequencyLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueMainTimerFrequency);
            parameters.Add(configParameter);
            // default(string) is null, so every string parameter that uses emptyStr starts with a
            // null default, not an empty string.
            var emptyStr = default(string);
            // No OnSetValue handler is attached. The most recent alert-group JSON is held only in
            // the container, and no static property here mirrors it.
            configParameter = new ConfigParameter(ParameterManualAlertGroupItems, ParameterManualAlertGroupItemsDescription, emptyStr, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterMaxHostCacheAgeSec, ParameterMaxHostCacheAgeSecDescription, ParameterMaxHostCacheAgeSecLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueMaxHostCacheAgeSec);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterMaxLogItems, ParameterMaxLogItemsDescription, ParameterMaxLogItemsLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueMaxLogItems);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterMaxTestInactivityTimeMSec, ParameterMaxTestInactivityTimeMSecDescription, ParameterMaxTestInactivityTimeMSecLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueMaxTestInactivityTimeMSec);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterMaxTestInactivityTimeMSecPostCompleteInteractive, ParameterMaxTestInactivityTimeMSecPostCompleteInteractiveDescription, ParameterMaxTestInactivityTimeMSecPostCompleteInteractiveLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueMaxTestInactivityTimeMSecPostCompleteInteractive);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterMaxTestMetaRefreshTimeSec, ParameterMaxTestMetaRefreshTimeSecDescription, ParameterMaxTestMetaRefreshTimeSecLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueMaxTestMetaRefreshTimeSec);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterMaxTestPostCompletionTimeMSec, ParameterMaxTestPostCompletionTimeMSecDescription, ParameterMaxTestPostCompletionTimeMSecLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueMaxTestPostCompletionTimeMSec);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterMaxTestPostCompletionTimeMSecTransaction, ParameterMaxTestPostCompletionTimeMSecTransactionDescription, ParameterMaxTestPostCompletionTimeMSecTransactionLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueMaxTestPostCompletionTimeMSecTransaction);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterMaxTestPostInteractiveTimeMSec, ParameterMaxTestPostInteractiveTimeMSecDescription, ParameterMaxTestPostInteractiveTimeMSecLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueMaxTestPostInteractiveTimeMSec);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterMaxWaitForNavToBlankSec, ParameterMaxWaitForNavToBlankSecDescription, ParameterMaxWaitForNavToBlankSecLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueMaxWaitForNavToBlankSec);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterMaxWaitForUnloadMSec, ParameterMaxWaitForUnloadMSecDescription, ParameterMaxWaitForUnloadMSecLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueMaxWaitForUnloadMSec);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterNativeDebugAssertModeFlags, ParameterNativeDebugAssertModeFlagsDescription, ParameterNativeDebugAssertModeFlagsLimits);
            // Reads the value as unsigned, to match the uint property type.
            configParameter.OnSetValue += (sender_, e_) => { NativeDebugAssertModeFlags = ((ConfigParameter)sender_).ValueUInt; };
            parameters.Add(configParameter);
            // Like the other saved test-screen selections, this has no handler and lives only in
            // the container.
            configParameter = new ConfigParameter(ParameterMultipleTestInput, ParameterMultipleTestInputDescription, emptyStr, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterOptimizeThreadLocking, ParameterOptimizeThreadLockingDescription, ParameterOptimizeThreadLockingDefault);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueOptimizeThreadLocking);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterOptimizeUsingDom, ParameterOptimizeUsingDomDescription, ParameterOptimizeUsingDomDefault);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueOptimizeUsingDom);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterSaveFinalScreenshots, ParameterSaveFinalScreenshotsDescription, ParameterSaveFinalScreenshotsDefault);
            configParameter.OnSetValue += (sender_, e_) => { SaveFinalScreenshots = ((ConfigParameter)sender_).ValueBool; };
            parameters.Add(configParameter);
            // No handler is attached to the three Show* parameters. Changing them in the container
            // does not update ShowPassThruApp, ShowRedirections or ShowUrlActions, which only
            // change through their public setters.
            configParameter = new ConfigParameter(ParameterShowPassThruApp, ParameterShowPassThruAppDescription, ParameterShowPassThruAppDefault, ConfigParameter.ParameterType.Bool);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterShowRedirections, ParameterShowRedirectionsDescription, ParameterShowRedirectionsDefault, ConfigParameter.ParameterType.Bool);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterShowUrlActions, ParameterShowUrlActionsDescription, ParameterShowUrlActionsDefault, ConfigParameter.ParameterType.Bool);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterSnapshotStartRenderingPctFactor, ParameterSnapshotStartRenderingPctFactorDescription, ParameterSnapshotStartRenderingPctFactorLimits);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueSnapshotStartRenderingPctFactor);
            parameters.Add(configParameter);
            // The Stats, Tab and Test selection indexes are stored for the UI only. Their limits
            // bound the index: Stats interval 0 to 1, Stats type 0 to 3, tab 0 to 4.
            configParameter = new ConfigParameter(ParameterStatsIntervalIndex, ParameterStatsIntervalIndexDescription, ParameterStatsIntervalIndexLimits, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterStatsTypeIndex, ParameterStatsTypeIndexDescription, ParameterStatsTypeIndexLimits, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterTabIndex, ParameterTabIndexDescription, ParameterTabIndexLimits, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterTestAuthenticationUsername, ParameterTestAuthenticationUsernameDescription, emptyStr, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            // Bit flags allow any non-negative int. The default is the single bit 0x4000.
            configParameter = new ConfigParameter(ParameterTestBitFlags, ParameterTestBitFlagsDescription, ParameterTestBitFlagsLimits, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterTestEntry, ParameterTestEntryDescription, emptyStr, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            // Unlike the other selections, the default here is a literal false and not a named
            // constant.
            configParameter = new ConfigParameter(ParameterTestPing, ParameterTestPingDescription, false, ConfigParameter.ParameterType.Bool, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            // Height and width are stored as strings with a null default, not as integers with
            // limits. No range is enforced here.
            configParameter = new ConfigParameter(ParameterTestHeight, ParameterTestHeightDescription, emptyStr, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterTestPostData, ParameterTestPostDataDescription, emptyStr, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterTestInsightData, ParameterTestInsightDataDescription, emptyStr, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            // The timeout override index is limited to 0 to 8.
            configParameter = new ConfigParameter(ParameterTestMaxTimeoutSecOverrideIndex, ParameterTestMaxTimeoutSecOverrideIndexDescription, ParameterTestMaxTimeoutSecOverrideIndexLimits, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterTestRequestHeaders, ParameterTestRequestHeadersDescription, emptyStr, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterTestTypeIndex, ParameterTestTypeIndexDescription, ParameterTestTypeIndexLimits, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            // The user-agent type id is limited to 0 to 7.
            configParameter = new ConfigParameter(ParameterTestUserAgentTypeId, ParameterTestUserAgentTypeIdDescription, ParameterTestUserAgentTypeIdLimits, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterTestWidth, ParameterTestWidthDescription, emptyStr, ConfigParameter.InputTypes.GroupBox);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterUseBrowserCache, ParameterUseBrowserCacheDescription, ParameterUseBrowserCacheDefault);
            // Copies the container value into UseBrowserCache on every change, including changes
            // that keep the value the same if the container raises the event for those.
            configParameter.OnSetValue += (sender_, e_) => { UseBrowserCache = ((ConfigParameter)sender_).ValueBool; };
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterUseBrowserPerformanceTimingObject, ParameterUseBrowserPerformanceTimingObjectDescription, ParameterUseBrowserPerformanceTimingObjectDefault);
            configParameter.OnSetValue += (sender_, e_) => { UseBrowserPerfTimingObject = ((ConfigParameter)sender_).ValueBool; };
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterUseHighPriorityMainTimer, ParameterUseHighPriorityMainTimerDescription, ParameterUseHighPriorityMainTimerDefault);
            // The handler name differs from the parameter name, but it updates
            // UseHighPriorityMainTimer.
            configParameter.OnSetValue += new EventHandler(param_OnSetValueUseHighPriorityTimer);
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterUseSeleniumClick, ParameterUseSeleniumClickDescription, ParameterUseSeleniumClickDefault);
            configParameter.OnSetValue += new EventHandler(param_OnSetValueUseSeleniumClick);
            parameters.Add(configParameter);
        }

        /// <summary>
        /// Public so callers can clamp their own pair of values with the same rules. Both arguments
        /// can only be raised, never lowered. The steps run in a fixed order: the inactivity time
        /// is raised to the URL timeout first, and the post-interactive time is then compared with
        /// that raised value. For example, if WinHttp.MaxUrlTimeSecStatic were 30, the floor would
        /// be 30,000 ms. An inactivity time of 20,000 would become 30,000, and a post-interactive
        /// time of 25,000 would then also become 30,000. Swapping the two checks would let the
        /// post-interactive time end up below the raised inactivity time.
        /// </summary>
        public static void ValidatePostInteractiveTimeSettings(ref int maxTestPostInteractiveTimeMSec, ref int maxTestInactivityTimeMSec) {
            // MAKE SURE THE INTERACTIVE TIME IS AT LEAST AS LONG AS HOW THE AGENT WAITS FOR A TIMEOUT.
            var valModMax = 1000 * WinHttp.MaxUrlTimeSecStatic;
            if (maxTestInactivityTimeMSec < valModMax) {
                maxTestInactivityTimeMSec = valModMax;
            }

            // MAKE SURE THE POST-INTERACTIVE TIMEOUT IS AT LEAST AS LONG AS THE INTERACTIVE TIMEOUT.
            if (maxTestPostInteractiveTimeMSec < maxTestInactivityTimeMSec) {
                maxTestPostInteractiveTimeMSec = maxTestInactivityTimeMSec;
            }
        }

        /// <summary>
        /// Properties cannot be passed by ref, so the two stored values are copied into locals,
        /// clamped, and written back. Both properties are written back, even if neither value
        /// changed.
        /// </summary>
        private static void ValidatePostInteractiveTimeSettings() {
            var maxTestPostInteractiveTimeMSec = MaxTestPostInteractiveTimeMSecDefault;
            var maxTestInactivityTimeMSec = MaxTestInactivityTimeMSecDefault;
            ValidatePostInteractiveTimeSettings(ref maxTestPostInteractiveTimeMSec, ref maxTestInactivityTimeMSec);
            MaxTestPostInteractiveTimeMSecDefault = maxTestPostInteractiveTimeMSec;
            MaxTestInactivityTimeMSecDefault = maxTestInactivityTimeMSec;
        }

        private static void param_OnSetValueDnsCacheTimeoutSec(object sender, EventArgs e) {
            DnsCacheTimeoutSec = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueIECacheMinAgeSecToDelete(object sender, EventArgs e) {
            InternetExplorerCacheMinAgeSecToDelete = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueIsActive(object sender, EventArgs e) {
            IsActive = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueLogItemRemovalPercentage(object sender, EventArgs e) {
            LogItemRemovalPercentage = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueMainTimerFrequency(object sender, EventArgs e) {
            MainTimerFrequencyMSec = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueMaxHostCacheAgeSec(object sender, EventArgs e) {
            MaxHostCacheAgeSec = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueMaxLogItems(object sender, EventArgs e) {
            MaxLogItems = ((ConfigParameter) sender).ValueInt;
        }

        /// <summary>
        /// Re-applies the clamping rules after every change to the inactivity time. A raised
        /// inactivity value can therefore also raise MaxTestPostInteractiveTimeMSecDefault, and the
        /// stored value can end up above the configured one.
        /// </summary>
        private static void param_OnSetValueMaxTestInactivityTimeMSec(object sender, EventArgs e) {
            MaxTestInactivityTimeMSecDefault = ((ConfigParameter)sender).ValueInt;
            ValidatePostInteractiveTimeSettings();
        }

        private static void param_OnSetValueMaxTestInactivityTimeMSecPostCompleteInteractive(object sender, EventArgs e) {
            MaxTestInactivityTimeMSecPostCompleteInteractive = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxTestMetaRefreshTimeSec(object sender, EventArgs e) {
            MaxTestMetaRefreshSecDefault = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueMaxTestPostCompletionTimeMSec(object sender, EventArgs e) {
            MaxTestPostCompletionTimeMSecDefault = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueMaxTestPostCompletionTimeMSecTransaction(object sender, EventArgs e) {
            MaxTestPostCompletionTimeMSecTransactionDefault = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueMaxTestPostInteractiveTimeMSec(object sender, EventArgs e) {
            MaxTestPostInteractiveTimeMSecDefault = ((ConfigParameter) sender).ValueInt;
            ValidatePostInteractiveTimeSettings();
        }

        private static void param_OnSetValueMaxWaitForNavToBlankSec(object sender, EventArgs e) {
            MaxWaitForNavToBlankSec = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueMaxWaitForUnloadMSec(object sender, EventArgs e) {
            MaxWaitForUnloadMSec = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueOptimizeThreadLocking(object sender, EventArgs e) {
            OptimizeThreadLocking = ((ConfigParameter) sender).ValueBool;
        }

        private static void param_OnSetValueOptimizeUsingDom(object sender, EventArgs e) {
            OptimizeUsingDom = ((ConfigParameter) sender).ValueBool;
        }

        private static void param_OnSetValueSnapshotStartRenderingPctFactor(object sender, EventArgs e) {
            SnapshotStartRenderingPctFactor = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueUseHighPriorityTimer(object sender, EventArgs e) {
            UseHighPriorityMainTimer = ((ConfigParameter) sender).ValueBool;
        }

        private static void param_OnSetValueUseSeleniumClick(object sender, EventArgs e) {
            UseSeleniumClick = ((ConfigParameter) sender).ValueBool;
        }
    }
}
