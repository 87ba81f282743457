/*
 * Runs synthetic-node tests from the command line against URLs, host names or schedule-server test
 * IDs, then exits. The constructor sets up logging, lets each library register its configuration
 * parameters, registers this tester's own parameters and reads every value. The properties turn
 * those raw values into typed settings. Run filters the URL list, picks a runner from the queue
 * that the chosen monitor type maps to, and hands it URLs, headers, post data and credentials.
 * Most runners build SyntheticNodeTest objects, enqueue any tests fetched by ID before them, and
 * let StartStopJobPool drain and stop the pool; the WinHttp runner sends its requests directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using SafeRegex = MivoRia.Common.Shared.SafeRegex;
using MivoRia.Common.Server.Monitor;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Synthetic.Transaction;
using MivoRia.Hawk.Synthetic.Library;
using MivoRia.Common.Core.Threading;

namespace HawkSyntheticNodeServiceTester
{
    /// <summary>
    /// Main builds one instance, and it holds the run's configuration. Almost every property reads
    /// the parameter container again on each access. File-backed values such as PostData and
    /// FeederFileReferences are therefore re-read from disk whenever they are used. TestIds is the
    /// exception: it caches its parsed result.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Signature for runners that take only the URL list; the runner reads every other setting
        /// from the properties itself.
        /// </summary>
        public delegate void TestDelegate(string[] urls);
        /// <summary>
        /// Signature for runners that receive request settings as arguments. Run passes headers
        /// formatted for the queue, PostData, the mapped AuthScheme and the diagnostic switches,
        /// and always passes isAsync as false.
        /// </summary>
        public delegate void WinHttpTestDelegate(
            string[] urls,
            string headers,
            string postData,
            WinHttpAuthScheme authScheme,
            string authUsername,
            string authPassword,
            bool isAsync,
            bool isPing,
            bool isTraceRoute,
            bool isDnsTrace,
            bool isDnsTracePing
            );

        /// <summary>
        /// Runs once, during type initialization. It installs a default two-second match timeout
        /// for SafeRegex and a callback for its diagnostics. The callback writes each message to
        /// the console and forwards it to the logger with the caller's file, member and line.
        /// Warning, Info and Error go to the logger methods of the same names, and any other level
        /// goes to Debug.
        /// </summary>
        static readonly bool RegexTimeoutInited = SafeRegex.Regex.InitDefaultRegexTimeout(SafeRegex.Regex.MatchTimeoutTwoSec, (msg, level, callerFile, callerName, callerLine) =>
        {
            Console.WriteLine($"{level}: {msg}");
            // LoggerSingleton.Log may be null; then log is null as well, the null-conditional
            // calls below write nothing, and only the console line appears.
            var origLogger = LoggerSingleton.Log;
            ILoggerWithCallerInfo log = origLogger?.From(callerFile, callerName, callerLine);
            switch (level)
            {
                case SafeRegex.Regex.RegexLoggerLevel.Warning:
                    log?.Warn(msg);
                    break;
                case SafeRegex.Regex.RegexLoggerLevel.Info:
                    log?.Info(msg);
                    break;
                case SafeRegex.Regex.RegexLoggerLevel.Error:
                    log?.Error(msg);
                    break;
                default:
                    log?.Debug(msg);
                    break;
            }
        });

        /// <summary>
        /// An explicit static constructor, even an empty one, keeps the type from being marked
        /// beforefieldinit. The static initializers above, including the regex timeout setup,
        /// therefore run when Program is first used, which is before Main's body executes.
        /// </summary>
        static Program()
        {
        }

        /// <summary>
        /// Each parameter pairs a name constant with a description constant. The name is the key
        /// looked up on the command line, in the app registry, in the app config and in environment
        /// variables. Renaming a name constant changes the switch users type and the key read from
        /// every other source.
        /// </summary>
        private const string ParameterAdditionalConfigurationData = "add_config";
        private const string ParameterAdditionalConfigurationDataDescription = "Specifies additional configuration data, which currently is used by DNS monitor types and MQTT test monitor only.";
        private const string ParameterAlertHostFailure = "alert_host_failure";
        private const string ParameterAlertHostFailureDescription = "If set, it'll apply a host-failure alert for each SNE test-run.";
        private const string ParameterAlertPageFailure = "alert_page_failure";
        private const string ParameterAlertPageFailureDescription = "If set, it'll apply a page-failure alert for each test-run.";
        private const string ParameterAlertTriggerLevel = "alert_trigger_level";
        private const string ParameterAlertTriggerLevelDescription = "Specifies the alert-level.";
        /// <summary>
        /// Limit objects are handed to the matching ConfigParameter in the constructor to constrain
        /// the integer that parameter accepts. Parameters registered without one take text, string
        /// arrays or on/off switches instead.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterAlertTriggerLevelLimits = new ConfigParameterIntegerLimits(0, 0, 2);
        private const string ParameterApiFormat = "api_format";
        private const string ParameterApiFormatDescrption = "Specifies the POST format of the API Real-Time data.\r\n\t> 1 = JSON\r\n\t> 2 = XML";
        private static readonly ConfigParameterIntegerLimits ParameterApiFormatLimits = new ConfigParameterIntegerLimits((long)AvailableApiPostFormatType.Json, (long)AvailableApiPostFormatType.Json, (long)AvailableApiPostFormatType.Xml);
        private const string ParameterApiRequestHeader = "api_header";
        private const string ParameterApiRequestHeaderDescription = "Specifies the api request-headers to apply to the POST API-Real-Time-Summary request.";
        private const string ParameterApiUrl = "api_url";
        private const string ParameterApiUrlDescription = "Specifies the URL in which to POST API-Real-Time-Summary results.";
        private const string ParameterApplicationVersion = "application_version";
        private const string ParameterApplicationVersionDescription = "Specifies the version of application to use to execute the test";
        private const string ParameterApplicationVersionType = "application_version_type";
        private const string ParameterApplicationVersionTypeDescription = "Specified the type of the monitor version, where by:\r\n\t>  1=Stable (default)\r\n\t>  2=Preview \r\n\t>  3=Other \r\n";
        private static readonly ConfigParameterIntegerLimits ParameterApplicationVersionTypeLimits = new ConfigParameterIntegerLimits((byte)AvailableApplicationVersionType.Stable, (byte)AvailableApplicationVersionType.Stable, (byte)AvailableApplicationVersionType.Other);
        private const string ParameterAuthPassword = "pass";
        private const string ParameterAuthPasswordDescription = "Specifies the password to use for any WinHttp tested URL that requires authentication.";
        private const string ParameterAuthScheme = "auth";
        private const string ParameterAuthSchemeDescription = "Specifies the authentication-scheme to use for any WinHttp tested URL that requires authentication.\r\nThe valid settings are:\r\n\t> 0 = None,\r\n\t> 1 = Basic (HTTP),\r\n\t> 2 = Digest (HTTP)\r\n\t> 3 = NTLM (HTTP)\r\n\t> 4 = Plain (SMTP)\r\n\t> 5 = Login (SMTP)\r\n\t> 6 = CramMD5 (SMTP)\r\n\t> 7 = Negotiate (HTTP)";
        private static readonly ConfigParameterIntegerLimits ParameterAuthSchemeLimits = new ConfigParameterIntegerLimits(0, 0, 7);
        private const string ParameterAuthUserName = "user";
        private const string ParameterAuthUserNameDescription = "Specifies the username to use for any WinHttp tested URL that requires authentication.";
        private const string ParameterCollectCookies = "cookies";
        private const string ParameterCollectCookiesDescription = "If set, it'll cause the collection of cookie data.";
        private const string ParameterCustomDataBitFlags = "c_flags";
        private const string ParameterCustomDataBitFlagsDescription = "Specifies the custom-data-bit-flags to associate to each custom-data element.";
        /// <summary>
        /// Built from the OR of all three custom-data flags, which is the largest value any
        /// combination of them can form.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterCustomDataBitFlagsLimits = new ConfigParameterIntegerLimits(0, 0, (long)(AvailableCustomTestDataFlags.IncludeInRequest | AvailableCustomTestDataFlags.IncludeInResponse | AvailableCustomTestDataFlags.ApplyForOnlyFirstOccurrence));
        private const string ParameterCustomDimensionContent = "c_dim_c";
        private const string ParameterCustomDimensionContentDescription = "Specifies the pattern(s) to use for finding a custom-dimension in the test-URL's HTTP response content.";
        private const string ParameterCustomDimensionHeader = "c_dim_h";
        private const string ParameterCustomDimensionHeaderDescription = "Specifies the pattern(s) to use for finding a custom-dimension in the test-URL's HTTP response header.";
        private const string ParameterCustomMetricContent = "c_metric_c";
        private const string ParameterCustomMetricContentDescription = "Specifies the pattern(s) to use for finding a custom-metric in the test-URL's HTTP response content.";
        private const string ParameterCustomMetricHeader = "c_metric_h";
        private const string ParameterCustomMetricHeaderDescription = "Specifies the pattern(s) to use for finding a custom-metric in the test-URL's HTTP response header.";
        private const string ParameterCertificateFile = "cert_file";
        private const string ParameterCertificateFileDescription = "Specifies a PKCS#12 container that contains certificates used for authentication";
        private const string ParameterCertificateFilePassphrase = "cert_file_pwd";
        private const string ParameterCertificateFilePassphraseDescription = "Specifies the passphrase securing the PFX file passed in the -cert_file parameter";
        private const string ParameterChromeVersionString = "chrome_version";
        private const string ParameterChromeVersionStringDescription = "Specifies the full version string of the Chrome version to use.";
        private const string ParameterDebugOnError = "debug_on_error";
        private const string ParameterDebugOnErrorDescription = "If set, it'll cause a Ping, DNS-Trace and/or Trace-Route upon each test URL's host that has had a DNS or Connection failure.";
        private const string ParameterDebugOnErrorFirstChild = "debug_on_error_first_child";
        private const string ParameterDebugOnErrorFirstChildDescription = "If set, it'll cause a Ping, DNS-Trace and/or Trace-Route upon the 1st child-host for a given test that has had a DNS or Connection failure.";
        private const string ParameterDnsQueryType = "dns_qtype";
        private const string ParameterDnsQueryTypeDescription = "Specifies the query-type to use for the DNS-Direct monitor.";
        private static readonly ConfigParameterIntegerLimits ParameterDnsQueryTypeLimits = new ConfigParameterIntegerLimits((ushort)AvailableDnsRecordType.A, (ushort)AvailableDnsRecordType.A, 32769);
        private const string ParameterDnsTrace = "dnstrace";
        private const string ParameterDnsTraceDescription = "If set, it'll cause a DNS-Trace upon each WinHttp tested URL.";
        private const string ParameterDnsTracePing = "dnstraceping";
        private const string ParameterDnsTracePingDescription = "If set, it'll cause a Ping for each found DNS for each level below the top-level domain.";
        private const string ParametersDoRunPageSpeed = "run_pagespeed";
        private const string ParametersDoRunPageSpeedDescription = "If set, run PageSpeed for each test run for Chrome browser tests.";
        private const string ParameterFtpTestBitFlags = "ftp_flags";
        /// <summary>
        /// Declared static readonly rather than const because it concatenates enum values, which C#
        /// can only render as text at run time.
        /// </summary>
        private static readonly string ParameterFtpTestBitFlagsDescription = "Specifies the FTP bit-flags to use only for FTP tests, whereby the values are:\r\n\t> 0x01 (01) = " + AvailableFtpTestFlag.PasvActive + "\r\n\t> 0x02 (02) = " + AvailableFtpTestFlag.PasvPassive + "\r\n\t> 0x04 (04) = " + AvailableFtpTestFlag.BinaryTransferMode + "\r\n\t> 0x08 (08) = " + AvailableFtpTestFlag.ListCommand + "\r\n\t> 0x10 (16) = " + AvailableFtpTestFlag.DownloadCommand + "\r\n\t> 0x20 (32) = " + AvailableFtpTestFlag.UploadCommand + "\r\n";
        private static readonly ConfigParameterIntegerLimits ParameterFtpTestBitFlagsLimits = new ConfigParameterIntegerLimits(0, 0, 63);
        private const string ParameterFtpTestUploadFileSize = "ftp_upload";
        private const string ParameterFtpTestUploadFileSizeDescription = "Specifies the FTP upload-file size to use only for FTP tests.";
        private const string ParameterHubTime = "hubtime";
        private const string ParameterHubTimeDescription = "If set, it'll cause the test to be treated as a HubTime test.";
        private const string ParameterHttpMethodTypeId = "http_method";
        private const string ParameterHttpMethodTypeIdDescription = "Assigns one of the following HTTP method/verbs for single-URL SNO or SNE monitor-types:\r\n\t> 0=GET (default)\r\n\t> 1=POST\r\n\t> 2=HEAD\r\n\t> 3=DELETE\r\n\t> 4=OPTIONS\r\n\t> 5=PUT\r\n\t> 6=TRACE\r\n";
        private static readonly ConfigParameterIntegerLimits ParameterHttpMethodTypeIdLimits = new ConfigParameterIntegerLimits((byte)AvailableHttpMethodType.Get, (byte)AvailableHttpMethodType.Get, (byte)AvailableHttpMethodType.Trace);
        private const string ParameterIgnoreFileSizeLimits = "ignore_file_size_limits";
        private const string ParameterIgnoreFIleSizeLimitsDescription = "If true, it'll ignore file-size limits on SNO & SNE tests.";
        private const string ParameterIsEntreprise = "is_enterprise";
        private const string ParameterIsEnterpriseDescription = "If set, tester will run in enterprise(on-prem) mode, NonBrowserScheduleServerRequestJob will be used";
        private const string ParameterMonitor = "monitor";
        private const string ParameterMonitorDescription = "Specifies the monitor-type in which to test the URLs, whereby:\r\n\t>  0=WinHttp (default)\r\n\t>  2=SNO (single-object, uses WinHttp)\r\n\t>  3=SNE (emulated, uses WinHttp)\r\n\t>  4=FEO (feo-desktop (Sonic))\r\n\t>  5=MQTT (cp-mqtt, cp-mqtts)\r\n\t>  6=IMAP (cp-imap, cp-imaps)\r\n\t>  7=NTP (cp-ntp)\r\n\t>  8=PING (ping-icmp)\r\n\t>  9=TRACERT (trace-route-icmp)\r\n\t> 10=DNS-TRACE (dns-traversal)\r\n\t> 11=PING-TCP (ping-tcp)\r\n\t> 12=DNS-EXP (dns-experience)\r\n\t> 13=DNS-DIRECT (dns-direct)\r\n\t> 14=TRACE-UDP (trace-route-udp)\r\n\t> 15=PORT-TCP (cp-tcp, cp-tcps)\r\n\t> 16=FTP (ftp)\r\n\t> 18=SNB-Chrome (snb-chrome) - NOTE: Only working for Windows at the moment.\r\n\t> 19=SNE+ (emulated+, uses WinHttp w/MiniHarLog)\r\n\t> 20=SNE+MOB (emulated+mobile, uses WinHttp w/MiniHarLog)\r\n\t> 21=SMTP (smtp)\r\n\t> 22=PORT-UDP (cp-udp)\r\n\t> 23=PING-UDP (ping-udp)\r\n\t> 25=SNE-API (emulated-api, uses WinHttp)\r\n\t> 27=SFTP (sftp, uses SSH)\r\n\t> 28=SSH (ssh-exec-command)\r\n\t> 29=TRACE-TCP (trace-route-tcp)\r\n\t> 30=WS (web-sockets)";
        private static readonly ConfigParameterIntegerLimits ParameterMonitorLimits = new ConfigParameterIntegerLimits((int)AvailableMonitorType.WinHttp, (int)AvailableMonitorType.WinHttp, (int)SyntheticNodeUtility.MaxMonitorType);
        private const string ParameterParallelJobs = "parallel_jobs";
        private const string ParameterParallelJobsDescription = "Specifies the parallel-jobs to run while the 'NonBrowserScheduleServerRequestJob' is active.";
        private static readonly ConfigParameterIntegerLimits ParameterParallelJobsLimits = new ConfigParameterIntegerLimits(1, 1, 64);
        private const string ParameterPing = "ping";
        private const string ParameterPingDescription = "If set, it'll cause a Ping upon each WinHttp tested URL.";
        private const string ParameterPingAttempts = "ping_attempts";
        private const string ParameterPingAttemptsDescription = "Specifies the #-of-attempts per 'Ping' hop, to override the default ping settings if > 0.";
        private static readonly ConfigParameterIntegerLimits ParameterPingAttemptsLimits = new ConfigParameterIntegerLimits(0, 0, byte.MaxValue);
        private const string ParameterPingBufferSize = "ping_bufsize";
        private const string ParameterPingBufferSizeDescription = "Specifies the buffer-size for an ICMP 'Ping', to override the default settings if > 0.";
        private static readonly ConfigParameterIntegerLimits ParameterPingBufferSizeLimits = new ConfigParameterIntegerLimits(0, 0, short.MaxValue);
        private const string ParameterPingAlways = "ping_always";
        private const string ParameterPingAlwaysDescription = "If set, it'll cause a Ping to occur for a SNB-CHROME, SNE*, SNO, FTP, PORT-TCP, DNS-DIRECT, DNS-EXPERIENCE or SMTP test, after the test has run.\r\nChoices are:\r\n\t>  8=PING-ICMP\r\n\t> 11=PING-TCP\r\n\t> 23=PING-UDP\r\n\t> else NONE (default)";
        /// <summary>
        /// PingAlways keeps only Ping, PingTcp and PingUdp from this range. Any other in-range
        /// value, for example 9, counts as no extra ping.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPingAlwaysLimits = new ConfigParameterIntegerLimits(0, 0, (int)AvailableMonitorType.PingUdp);
        private const string ParameterPingOverride = "ping_override";
        private const string ParameterPingOverrideDescription = "Specifies the Host or IP-address used for a Ping overrides.";
        private const string ParameterPostData = "post_data";
        private const string ParameterPostDataDescription = "Specifies the data used as \"POST\" data (for HTTP based tests).\r\nor the transaction script when it's a transactional test";
        private const string ParameterPostDataFile = "post_data_file";
        private const string ParameterPostDataFileDescription = "Specifies a file whose content will be used as the \"POST\" data or the transaction script";
        private const string ParameterPostDataFormat = "post_data_fmt";
        private const string ParameterPostDataFormatDescription = "Specifies the text format to use for the \"POST\" data (for PORT-TCP/UDP based tests only).";
        private static readonly ConfigParameterIntegerLimits ParameterPostDataFormatLimits = new ConfigParameterIntegerLimits((int)AvailableTextFormatType.NotApplicable, (int)AvailableTextFormatType.NotApplicable, (int)AvailableTextFormatType.Hexadecimal);
        private const string ParameterRepeat = "repeat";
        private const string ParameterRepeatDescription = "Specifies the #-of-times to re-run each test.";
        private static readonly ConfigParameterIntegerLimits ParameterRepeatLimits = new ConfigParameterIntegerLimits(0, 0, 1000000);
        private const string ParameterRequestHeader = "header";
        private const string ParameterRequestHeaderDescription = "Specifies the request-headers to apply for each WinHttp tested URL (hence, overriding the default headers).";
        private const string ParameterTestFlags = "test_flags";
        private const string ParameterTestFlagsDescription = "Specifies the Test-Flags to run upon each test, which do not include other parameters that make use of the Test-Flags, like:\r\n\t> cookies\r\n\t> debug_on_error\r\n\t> debug_on_error_first_child\r\n\t> verify_on_error";
        private static readonly ConfigParameterIntegerLimits ParameterTestFlagsLimits = new ConfigParameterIntegerLimits(0, 0, long.MaxValue);
        private const string ParameterTestId = "test_id";
        private const string ParameterTestIdDescription = "Specifies the Test-IDs to run from the ScheduleServer.  This can be used in conjunction with 'url' and 'url_file' parameters.";
        private const string ParameterTestMaxTime = "max_test_time";
        private const string ParameterTestMaxTimeDescription = "If supplied, overrides the default maximum allowed test time for the given monitor to the specified value in seconds.";
        private static readonly ConfigParameterIntegerLimits ParameterTestMaxTimeLimits = new ConfigParameterIntegerLimits(0, 0, 120);
        private const string ParameterTestTypeId = "test_type_id";
        /// <summary>
        /// Formatted once at type initialization with the invariant culture, so the listed IDs are
        /// the plain byte values of the three test types.
        /// </summary>
        private static readonly string ParameterTestTypeIdDescription = string.Format(
            CultureInfo.InvariantCulture,
            "Specfies the Test-Type-ID to use for the given test(s), whose values can be:\r\n" +
            "\t> {0} = Single-URL\r\n" +
            "\t> {1} = Transactional (*)\r\n" +
            "\t> {2} = HTML-Content (*)\r\n" +
            "\r\n" +
            "\t(*) = Can only run one test, while applying the 'post_data' or 'post_data_file' parameter.\r\n",
            (byte)AvailableTestTypeType.Url,
            (byte)AvailableTestTypeType.Transaction,
            (byte)AvailableTestTypeType.Content
            );
        private static readonly ConfigParameterIntegerLimits ParameterTestTypeIdLimits = new ConfigParameterIntegerLimits((byte)AvailableTestTypeType.Url, (byte)AvailableTestTypeType.Url, (byte)AvailableTestTypeType.Content);
        private const string ParameterTraceRoute = "traceroute";
        private const string ParameterTraceRouteDescription = "If set, it'll cause a TraceRoute upon each WinHttp tested URL.";
        private const string ParameterTraceRouteAlways = "traceroute_always";
        private const string ParameterTraceRouteAlwaysDescription = "If set, it'll cause a TraceRoute to occur for a SNB-CHROME, SNE*, SNO, FTP, PORT-TCP, DNS-DIRECT, DNS-EXPERIENCE or SMTP test, after the test has run.\r\nChoices are:\r\n\t>  9=TRACERT-ICMP\r\n\t> 14=TRACERT-UDP\r\n\t> 29=TRACERT-TCP\r\n\t> else NONE (default)";
        /// <summary>
        /// TraceRouteAlways keeps only TraceRoute, TraceRouteUdp and TraceRouteTcp from this range.
        /// A value such as 8 counts as no extra trace-route.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterTraceRouteAlwaysLimits = new ConfigParameterIntegerLimits(0, 0, (int)AvailableMonitorType.TraceRouteTcp);
        private const string ParameterRegexUnescapePostData = "regex_unescape_post_data";
        private const string ParameterRegexUnescapePostDataDescription = "If set, the post data will be escaped";
        private const string ParameterUploadFilePath = "upload_file_path";
        private const string ParameterUploadFilePathDescription = "Specifies the path of the file to attach to test, which will be used by fileupload verb.\r\n";
        private const string ParameterUploadFileName = "upload_file_name";
        private const string ParameterUploadFileNameDescription = "Specifies the name of the file to be uploaded, doesn't have to be the same as name on the file system that passed in via upload_file_path, \r\nbut it needs to be match the file name in the upload file verb's parameters, otherwise the verb cannot find the file from test";
        private const string ParameterUrl = "url";
        private const string ParameterUrlDescription = "Specifies URL, IP-Adddress or Host-Name to test. Can be repeated multiple times to perform multiple tests.";
        private const string ParameterUrlFile = "url_file";
        private const string ParameterUrlFileDescription = "Specifies a file that contains URLs (one per line) to test.";
        private const string ParameterVerifyOnError = "verify_on_error";
        private const string ParameterVerifyOnErrorDescription = "If set, it'll the test to immediately re-run if the test URL fails.";
        private const string ParameterViewResponseData = "view_response_data";
        private const string ParameterViewResponseDataDescription = "If set, it'll display the response-data to the log output.";
        private const string ParameterUseWebRequest = "use_webrequest";
        private const string ParameterUseWebRequestDescription = "Only used for -monitor=0. If set, SNS tests the url with C# WebRequest instead of WinHttp.";

        /// <summary>
        /// Together with _testIds, caches the TestIds property: test_id is parsed on the first
        /// read, and later reads return the same array or null.
        /// </summary>
        private bool _hasCheckedTestIds = false;
        /// <summary>
        /// Created in the constructor. Every settings property reads through it, so it must exist
        /// before any of them is used.
        /// </summary>
        private ConfigParameterContainer _parameters;
        private Logger _log;
        private long[] _testIds = null;
        /// <summary>
        /// Set only in enterprise mode, in Run. While it is non-null, every pool-based runner
        /// enqueues onto it instead of creating its own monitor-specific pool, and StartStopJobPool
        /// falls back to it when given null.
        /// </summary>
        private NonBrowserMonitorJobPool _nonBrowserMonitorJobPool;
        /// <summary>
        /// Enterprise schedule-server job. GetTestsFromScheduleServer uses it for test-ID lookups
        /// in place of a per-queue job while enterprise mode is on.
        /// </summary>
        private NonBrowserScheduleServerRequestJob _nonBrowserScheduleServerRequestJob;
        private ScheduleServerRequestJob _scheduleServerRequestJobForBrowser;
        /// <summary>
        /// Registry subkey used for the AppRegistry input. It ends with the app domain's friendly
        /// name with ".vshost" and ".exe" removed, so "snsvctest.vshost.exe" and "snsvctest.exe"
        /// both end in "snsvctest".
        /// </summary>
        private static readonly string DefaultAppRegSubkey = $@"Hawk\SyntheticNode\Service\{AppDomain.CurrentDomain.FriendlyName}"
           .Replace(".vshost", String.Empty)
           .Replace(".exe", String.Empty);

        /// <summary>
        /// Pass-through properties cast the raw container value to the type the tests need. They
        /// are evaluated on every access, not stored.
        /// </summary>
        public string AdditionalConfigurationData { get { return _parameters[ParameterAdditionalConfigurationData].ValueString; } }
        public AvailableApiPostFormatType ApiFormat { get { return (AvailableApiPostFormatType)_parameters[ParameterApiFormat].ValueInt; } }
        public string ApiUrl { get { return _parameters[ParameterApiUrl].ValueString; } }
        public string AuthPassword { get { return _parameters[ParameterAuthPassword].ValueString; } }
        /// <summary>
        /// Maps the numeric auth selection to a WinHttp scheme: 1 Basic, 2 Digest, 3 NTLM, 7
        /// Negotiate. Every other value becomes None, including the SMTP-only choices 4 to 6. For
        /// example, auth=5 gives None here, while AuthMethodType still carries 5.
        /// </summary>
        public WinHttpAuthScheme AuthScheme
        {
            get
            {
                int authSchemeSelection = _parameters[ParameterAuthScheme].ValueInt;
                WinHttpAuthScheme authScheme =
                    (1 == authSchemeSelection)
                        ? WinHttpAuthScheme.Basic
                    : (2 == authSchemeSelection)
                        ? WinHttpAuthScheme.Digest
                    : (3 == authSchemeSelection)
                        ? WinHttpAuthScheme.Ntlm
                    : (7 == authSchemeSelection)
                        ? WinHttpAuthScheme.Negotiate
                    : WinHttpAuthScheme.None;
                return authScheme;
            }
        }
        /// <summary>
        /// Casts the raw auth value straight to the method enum. Choices that AuthScheme collapses
        /// to None still reach SNO, SNE, trace-route and DNS tests through
        /// AuthenticationMethodTypeId.
        /// </summary>
        public AvailableAuthenticationMethodType AuthMethodType { get { return (AvailableAuthenticationMethodType)_parameters[ParameterAuthScheme].ValueInt; } }
        public string AuthUsername { get { return _parameters[ParameterAuthUserName].ValueString; } }
        public string CertificateFilePath { get { return _parameters[ParameterCertificateFile].ValueString; } }
        public string CertificatePassphrase { get { return _parameters[ParameterCertificateFilePassphrase].ValueString; } }
        public string ChromeVersion { get { return _parameters[ParameterChromeVersionString].ValueString; } }
        public int CustomDataBitFlags { get { return _parameters[ParameterCustomDataBitFlags].ValueInt; } }
        public string[] CustomDimensionContent { get { return _parameters[ParameterCustomDimensionContent].ValueStringArray; } }
        public string[] CustomDimensionHeader { get { return _parameters[ParameterCustomDimensionHeader].ValueStringArray; } }
        public string[] CustomMetricContent { get { return _parameters[ParameterCustomMetricContent].ValueStringArray; } }
        public string[] CustomMetricHeader { get { return _parameters[ParameterCustomMetricHeader].ValueStringArray; } }
        public bool DebugOnError { get { return _parameters[ParameterDebugOnError].ValueBool; } }
        public bool DebugOnErrorFirstChild { get { return _parameters[ParameterDebugOnErrorFirstChild].ValueBool; } }
        public ushort DnsQueryTypeId { get { return _parameters[ParameterDnsQueryType].ValueUShort; } }
        public bool AlertHostFailure { get { return _parameters[ParameterAlertHostFailure].ValueBool; } }
        public bool AlertPageFailure { get { return _parameters[ParameterAlertPageFailure].ValueBool; } }
        public AvailableAlertTriggerLevel AlertTriggerLevel { get { return (AvailableAlertTriggerLevel)_parameters[ParameterAlertTriggerLevel].ValueByte; } }
        public bool DoCollectCookies { get { return _parameters[ParameterCollectCookies].ValueBool; } }
        public int FtpTestBitFlags { get { return _parameters[ParameterFtpTestBitFlags].ValueInt; } }
        public int FtpTestUploadFileSize { get { return _parameters[ParameterFtpTestUploadFileSize].ValueInt; } }
        public byte HttpMethodTypeId { get { return _parameters[ParameterHttpMethodTypeId].ValueByte; } }
        public bool IgnoreFileSizeLimits { get { return _parameters[ParameterIgnoreFileSizeLimits].ValueBool; } }
        public bool IsEnterprise { get { return _parameters[ParameterIsEntreprise].ValueBool; } }
        /// <summary>
        /// The product flag is the inverse of the "hubtime" switch: without -hubtime, every test is
        /// marked IsMivoRia.
        /// </summary>
        public bool IsMivoRia { get { return !(_parameters[ParameterHubTime].ValueBool); } }
        public bool IsDnsTrace { get { return _parameters[ParameterDnsTrace].ValueBool; } }
        public bool IsDnsTracePing { get { return _parameters[ParameterDnsTracePing].ValueBool; } }
        public bool DoRunPageSpeed { get { return _parameters[ParametersDoRunPageSpeed].ValueBool; } }
        /// <summary>
        /// The four Is*Test checks each require a non-null PostData. Every evaluation therefore
        /// runs the PostData getter, with any unescaping and file read. The constructor's exit
        /// check, Run's exit check and RunEmulated all evaluate them.
        /// </summary>
        public bool IsEmulatedPlusTest { get { return (null != PostData) && (AvailableMonitorType.EmulatedPlus == Monitor); } }
        /// <summary>
        /// Requires the Content test type, post data, and exactly the Emulated monitor. For
        /// EmulatedApi only the transactional check below can match.
        /// </summary>
        public bool IsHtmlContentTest { get { return ((byte)AvailableTestTypeType.Content == TestTypeId) && (null != PostData) && (AvailableMonitorType.Emulated == Monitor); } }
        public bool IsPing { get { return _parameters[ParameterPing].ValueBool; } }
        public bool IsSftpTest { get { return (AvailableMonitorType.Sftp == Monitor); } }
        /// <summary>
        /// True when test_type_id is Transaction, post data is present, and the monitor is Emulated
        /// or EmulatedApi. The monitor is read once into a local so both comparisons use the same
        /// value.
        /// </summary>
        public bool IsTransactionalTest
        {
            get
            {
                AvailableMonitorType monitorType = Monitor;
                return ((byte)AvailableTestTypeType.Transaction == TestTypeId) && (null != PostData) && ((AvailableMonitorType.Emulated == monitorType) || (AvailableMonitorType.EmulatedApi == monitorType));
            }
        }
        public bool IsTraceRoute { get { return _parameters[ParameterTraceRoute].ValueBool; } }
        /// <summary>
        /// Needs only post data and the WebSockets monitor, whatever test_type_id holds.
        /// RunEmulated types such a test as Transaction.
        /// </summary>
        public bool IsWebSocketTest { get { return (null != PostData) && (AvailableMonitorType.WebSockets == Monitor); } }

        /// <summary>
        /// Builds at most one upload reference from upload_file_path and upload_file_name. The
        /// file's bytes are read from disk on each access. The reference takes the given upload
        /// name, not the file name in the path. A missing setting or a nonexistent file gives an
        /// empty list, not null.
        /// </summary>
        public List<FeederFileReference> FeederFileReferences
        {
            get
            {
                List<FeederFileReference> ret = new List<FeederFileReference>();
                string filepath = _parameters[ParameterUploadFilePath].ValueString;
                string filename = _parameters[ParameterUploadFileName].ValueString;
                if (!string.IsNullOrEmpty(filepath) && !string.IsNullOrEmpty(filename) && File.Exists(filepath))
                {
                    FeederFileReference fileReference = new FeederFileReference();
                    byte[] data = File.ReadAllBytes(_parameters[ParameterUploadFilePath].ValueString);
                    fileReference.FileData = data;
                    fileReference.FileName = _parameters[ParameterUploadFileName].ValueString;
                    fileReference.ReferenceName = fileReference.FileName;
                    // Id 1 is fixed because this list never holds more than one reference.
                    fileReference.Id = 1;
                    ret.Add(fileReference);
                }
                return ret;
            }
        }

        public short MaxTestTimeSecOverride { get { return _parameters[ParameterTestMaxTime].ValueShort; } }
        public AvailableMonitorType Monitor { get { return (AvailableMonitorType)_parameters[ParameterMonitor].ValueInt; } }
        /// <summary>
        /// ORs the main monitor's bit with the optional ping-always and trace-route-always bits.
        /// For example, monitor 3 with ping_always=8 and traceroute_always=14 yields the Emulated,
        /// Ping and TraceRouteUdp bits together. An unset or non-matching extra adds 0.
        /// </summary>
        public long MonitorTypeBitFlags
        {
            get
            {
                AvailableMonitorType? pingAlways = PingAlways;
                AvailableMonitorType? traceRouteAlways = TraceRouteAlways;
                long monitorTypeBitFlags =
                    SyntheticNodeUtility.ConvertMonitorTypeToMonitorTypeBitFlags(Monitor)
                    | (pingAlways.HasValue ? SyntheticNodeUtility.ConvertMonitorTypeToMonitorTypeBitFlags(pingAlways.Value) : 0L)
                    | (traceRouteAlways.HasValue ? SyntheticNodeUtility.ConvertMonitorTypeToMonitorTypeBitFlags(traceRouteAlways.Value) : 0L);
                return monitorTypeBitFlags;
            }
        }
        public string ApplicationVersion { get { return _parameters[ParameterApplicationVersion].ValueString; } }
        public AvailableApplicationVersionType ApplicationVersionType { get { return (AvailableApplicationVersionType)(byte)_parameters[ParameterApplicationVersionType].ValueInt; } }
        public byte ParallelJobs { get { return _parameters[ParameterParallelJobs].ValueByte; } }
        /// <summary>
        /// Returns the extra ping monitor to run after a test, or null. The raw value is cast to
        /// the monitor enum and kept only if it is one of the three ping types: 11 gives PingTcp,
        /// and 0 gives null.
        /// </summary>
        public AvailableMonitorType? PingAlways
        {
            get
            {
                AvailableMonitorType? pingAlways = null;
                AvailableMonitorType monitorType = (AvailableMonitorType)_parameters[ParameterPingAlways].ValueInt;
                switch (monitorType)
                {
                    case AvailableMonitorType.Ping:
                    case AvailableMonitorType.PingTcp:
                    case AvailableMonitorType.PingUdp:
                        pingAlways = monitorType;
                        break;
                        // Not applicable for other monitor types
                }
                return pingAlways;
            }
        }
        public short PingAttempts { get { return _parameters[ParameterPingAttempts].ValueShort; } }
        public short PingBufferSize { get { return _parameters[ParameterPingBufferSize].ValueShort; } }
        public string PingOverride { get { return _parameters[ParameterPingOverride].ValueString; } }
        public bool IsUseWebRequest { get { return _parameters[ParameterUseWebRequest].ValueBool; } }
        /// <summary>
        /// Resolves post data from the inline post_data value, optionally passed through
        /// Regex.Unescape. If that is absent, it uses the contents of post_data_file decoded as
        /// UTF-8. Each access recomputes the value, so the file is read again every time PostData
        /// is used.
        /// </summary>
        public string PostData
        {
            get
            {
                string postData = _parameters[ParameterPostData].ValueString;

                // Only the inline value is unescaped, and only when regex_unescape_post_data is
                // set; a literal backslash-n in the argument then becomes a newline. For a
                // malformed escape, the warning is logged and the raw text is kept.
                if (postData != null && RegexUnescapePostData)
                {
                    try
                    {
                        postData = Regex.Unescape(postData);
                    }
                    catch
                    {
                        _log.Warn("Can't regex unescape the input, left it unescaped as: " + postData);
                    }
                }
                // The file is a fallback, used only when post_data is absent (null). An empty
                // inline value still wins over the file.
                if (null == postData)
                {
                    string pathPostDataFile = _parameters[ParameterPostDataFile].ValueString;
                    if (null != pathPostDataFile)
                    {
                        FileInfo fileInfo = new FileInfo(pathPostDataFile);
                        // A missing file, or one larger than 2,000,000 bytes, is ignored and
                        // PostData stays null.
                        if (fileInfo.Exists && (fileInfo.Length <= 2000000))
                        {
                            // A read failure is swallowed and leaves postData null, the same
                            // outcome as having no file.
                            try
                            {
                                postData = Encoding.UTF8.GetString(File.ReadAllBytes(pathPostDataFile));
                                // Text over 65,535 characters is cut to its first 65,535, except
                                // for the SNE+ monitor. That monitor's post data is parsed as HAR
                                // JSON by CreateMiniHarLog and is kept whole.
                                if((Monitor != AvailableMonitorType.EmulatedPlus) && (postData.Length > 65535))
                                {
                                    postData = postData.Substring(0, 65535);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                return postData;
            }
        }
        public AvailableTextFormatType PostDataFormat { get { return (AvailableTextFormatType)_parameters[ParameterPostDataFormat].ValueInt; } }
        public bool RegexUnescapePostData { get { return _parameters[ParameterRegexUnescapePostData].ValueBool; } }
        public int Repeat { get { return _parameters[ParameterRepeat].ValueInt; } }

        public string[] RequestHeaders { get { return _parameters[ParameterRequestHeader].ValueStringArray; } }
        public string[] ApiRequestHeaders { get { return _parameters[ParameterApiRequestHeader].ValueStringArray; } }

        /// <summary>
        /// Normalizes the header parameters. It loads them into a scratch SyntheticNodeTest,
        /// populates child-host pattern headers and reads back the test's header string. Returns
        /// null when no header was given. Run passes this form to RunWinHttp.
        /// </summary>
        public string RequestHeadersString
        {
            get
            {
                string[] headers = this.RequestHeaders;
                string requestHeaders = null;
                if (headers != null)
                {
                    SyntheticNodeTest test = new SyntheticNodeTest();
                    test.AddRequestHeaders(String.Join("\n", headers), false, false);
                    test.PopulateChildHostPatternRequestHeaders();
                    requestHeaders = test.GetRequestHeadersString(true);
                }
                return requestHeaders;
            }
        }
        /// <summary>
        /// Raw form that Run passes to RunEmulated: the header parameters joined with LF, unparsed,
        /// or null when none were given.
        /// </summary>
        public string RequestHeadersStringAll
        {
            get
            {
                string[] headers = this.RequestHeaders;
                string requestHeaders = null;
                if (headers != null)
                {
                    requestHeaders = String.Join("\n", headers);
                }
                return requestHeaders;
            }
        }
        public long TestFlags { get { return _parameters[ParameterTestFlags].ValueLong; } }
        /// <summary>
        /// Parses test_id only on the first read. The flag below is set even when the result is
        /// null, so an empty or invalid list is not re-parsed.
        /// </summary>
        public long[] TestIds
        {
            get
            {
                if (!_hasCheckedTestIds)
                {
                    List<long> testIds = new List<long>();
                    string[] testIdStrings = _parameters[ParameterTestId].ValueStringArray;
                    if (null != testIdStrings)
                    {
                        Dictionary<long, bool> dictionaryTestId = new Dictionary<long, bool>(1 + testIdStrings.Length);
                        long testId;
                        bool alreadyExists;
                        foreach (string testIdString in testIdStrings)
                        {
                            // Keeps values that parse as long, are positive, and have not been
                            // seen yet, in first-seen order. The inputs "5", "x", "5", "-2", "7"
                            // give {5, 7}.
                            if (long.TryParse(testIdString, out testId) && (0L < testId) && (!dictionaryTestId.TryGetValue(testId, out alreadyExists)))
                            {
                                dictionaryTestId[testId] = true;
                                testIds.Add(testId);
                            }
                        }
                    }
                    // An empty result is stored as null, which the constructor, Run and
                    // GetTestsFromScheduleServer all read as having no test IDs.
                    _testIds = (0 < testIds.Count) ? testIds.ToArray() : null;
                    _hasCheckedTestIds = true;
                }
                return _testIds;
            }
        }
        public byte TestTypeId { get { return _parameters[ParameterTestTypeId].ValueByte; } }
        public AvailableMonitorType? TraceRouteAlways
        {
            get
            {
                AvailableMonitorType? traceRouteAlways = null;
                AvailableMonitorType monitorType = (AvailableMonitorType)_parameters[ParameterTraceRouteAlways].ValueInt;
                switch (monitorType)
                {
                    case AvailableMonitorType.TraceRoute:
                    case AvailableMonitorType.TraceRouteUdp:
                    case AvailableMonitorType.TraceRouteTcp:
                        traceRouteAlways = monitorType;
                        break;
                        // Not applicable for other monitor types
                }
                return traceRouteAlways;
            }
        }
        public string[] Urls { get { return _parameters[ParameterUrl].ValueStringArray; } }
        public string UrlFile { get { return _parameters[ParameterUrlFile].ValueString; } }
        public bool VerifyOnError { get { return _parameters[ParameterVerifyOnError].ValueBool; } }
        public bool ViewResponseData { get { return _parameters[ParameterViewResponseData].ValueBool; } }

        /// <summary>
        /// Sets the application-name and test-mode flags before Program is constructed, so they are
        /// already in effect while the constructor sets up logging and registers the jobs'
        /// parameters. The measured time covers both construction and Run.
        /// </summary>
        static void Main(string[] args)
        {
            ProcessUtility.UseAssemblyTitleAsApplicationName = true;
            BaseJob.IsInTestMode = true;

            DateTime startTime = DateTime.UtcNow;
            Program program = new Program(args);
            program.Run();
            TimeSpan timeSpan = DateTime.UtcNow - startTime;
            // The constructor and Run can call Environment.Exit, and in that case this timing line
            // is never logged.
            program._log.Info("Time = {0}", TimeSpanUtility.GetString(timeSpan, TimeSpanUtility.Format.Standard));
        }

        /// <summary>
        /// Adds url to listUrls if it passes the check for the given monitor type. Rejected entries
        /// are dropped without any message.
        /// </summary>
        private static void ValidateUrl(byte monitorTypeId, string url, List<string> listUrls)
        {
            if (((byte)AvailableMonitorType.Emulated) < monitorTypeId)
            {
                // Only validate URLs for WinHttp, single-object and emulated monitors;  otherwise, store all provided
                listUrls.Add(url);
            }
            else
            {
                Uri uri;
                if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    listUrls.Add(url);
                }
                else if (url.IndexOf("www.", StringComparison.Ordinal) == 0)
                {
                    listUrls.Add(url);
                }
            }
        }

        /// <summary>
        /// Captured once, when the instance is created. Every ApplyMacros call passes this same
        /// instant, so all tests in a run expand time macros identically, however late they are
        /// built.
        /// </summary>
        DateTime _utcNow = DateTime.UtcNow;
        /// <summary>
        /// Tests fetched by ID. GetTestsFromScheduleServer clears it, and job_OnValidWebResponse
        /// fills it while the requests run.
        /// </summary>
        List<SyntheticNodeTest> _listSyntheticNodeTests = new List<SyntheticNodeTest>();

        /// <summary>
        /// Sets up logging first, then builds the parameter container. Each library registers its
        /// parameters, then the tester registers its own, and all values are read. The process
        /// exits with code 1 if nothing is configured to test. _log is assigned before anything
        /// else, so every later step and property can log.
        /// </summary>
        public Program(string[] args)
        {
            {
                // The log directory is pulled from the raw arguments because the logger is created
                // before the container exists. If several arguments contain "-logdir=",
                // Array.FindLast picks the last one. The directory is that argument's text after
                // the prefix length; with no such argument, FileUtility.DirectoryLog is used.
                const string logArg = "-logdir=";
                var longestMatch = new Predicate<string>(
                    (el) => (el.IndexOf(logArg) >= 0)
                );
                var arg = Array.FindLast(args, longestMatch);
                var custom_log_dir = arg?.Substring(logArg.Length) ?? FileUtility.DirectoryLog;

                // Initialize _log in constructor (as opposed to when Run was called) to make sure _log is not null when other methods are called
                _log = LoggerSingleton.Init(null, false, LoggerOptions.Encode, LoggerOptions.Console, custom_log_dir);
                // Values come from the command line and from the app registry under
                // DefaultAppRegSubkey. The app config and case-insensitive environment variables
                // are searched as well.
                _parameters = new MivoRia.Common.Core.Configuration.ConfigParameterContainer(ConfigParameterContainer.Options.SearchAppConfig | ConfigParameterContainer.Options.SearchEnvironmentVariablesCaseInsensitive, ConfigParameter.InputTypes.CommandLine | ConfigParameter.InputTypes.AppRegistry, DefaultAppRegSubkey);
                _parameters.SetConfiguration();
                // The container reports through the logger created just above.
                _parameters.Log = _log;

                // Each library adds its own parameters to this same container, so one command line
                // can also configure the job pools, DNS, ping, WinHttp and browser jobs. They are
                // all registered before GetValues, so their values are read together with the
                // tester's own.
                ApiRealTimeSummaryQueueJobPool.AddParameters(_parameters);
                AsnLookupJob.AddParameters(_parameters);
                CommonConfiguration.AddParameters(_parameters);
                DnsExperienceNameServerCacheJob.AddParameters(_parameters);
                DnsTraceUtility.AddParameters(_parameters);
                EmulatedWinHttpJobPool.AddParameters(_parameters);
                FtpUtility.AddParameters(_parameters);
                JobPool.AddParameters(_parameters);
                NonBrowserScheduleServerRequestJob.AddParameters(_parameters);
                PingUtility.AddParameters(_parameters);
                PortTcpUtility.AddParameters(_parameters);
                ReverseIPAddressLookupCacheJob.AddParameters(_parameters);
                ReverseIPAddressLookupJob.AddParameters(_parameters);
                SmtpUtility.AddParameters(_parameters);
                SshUtility.AddParameters(_parameters);
                MivoRia.Hawk.Synthetic.Library.BusinessObjects.SyntheticNodeUtility.AddParameters(_parameters, false);
                MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility.AddParameters(_parameters, false);
                SyntheticTransactionUtility.AddParameters(_parameters, true);
                TraceRouteUtility.AddParameters(_parameters);
                WinHttp.AddParameters(_parameters, true);
                WinHttpHostData.AddParameters(_parameters);
                ChromeBrowserManagerJob.AddParameters(_parameters);

                // Browser files are looked up under a fixed folder on FileUtility.RootDrive.
                // Browser logs and check logs go to the same directory as this tester's log.
                ChromeBrowserManagerJob.ChromeDirectoryOverride = Path.Combine(FileUtility.RootDrive, "meldalor", "hawk", "syntheticnode", "service", "chrome");
                ChromeBrowserManagerJob.ChromeLogDirectoryOverride = custom_log_dir;
                SyntheticNodeCheckUtility.SetLogDirectoryOverride(custom_log_dir);
            }

            // The tester's own parameters. Those registered with a false default and LocalRuntime
            // act as on/off switches and are read through ValueBool.
            _parameters.Add(new ConfigParameter(ParameterAdditionalConfigurationData, ParameterAdditionalConfigurationDataDescription));

            _parameters.Add(new ConfigParameter(ParameterAlertHostFailure, ParameterAlertHostFailureDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterAlertPageFailure, ParameterAlertPageFailureDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterAlertTriggerLevel, ParameterAlertTriggerLevelDescription, ParameterAlertTriggerLevelLimits));
            _parameters.Add(new ConfigParameter(ParameterApiFormat, ParameterApiFormatDescrption, ParameterApiFormatLimits));
            _parameters.Add(new ConfigParameter(ParameterApiRequestHeader, ParameterApiRequestHeaderDescription, (string[])null));
            _parameters.Add(new ConfigParameter(ParameterApiUrl, ParameterApiUrlDescription));
            _parameters.Add(new ConfigParameter(ParameterAuthPassword, ParameterAuthPasswordDescription));
            _parameters.Add(new ConfigParameter(ParameterAuthScheme, ParameterAuthSchemeDescription, ParameterAuthSchemeLimits));
            _parameters.Add(new ConfigParameter(ParameterAuthUserName, ParameterAuthUserNameDescription));
            _parameters.Add(new ConfigParameter(ParameterCertificateFile, ParameterCertificateFileDescription));
            _parameters.Add(new ConfigParameter(ParameterChromeVersionString, ParameterChromeVersionStringDescription));
            _parameters.Add(new ConfigParameter(ParameterCertificateFilePassphrase, ParameterCertificateFilePassphraseDescription));            
            _parameters.Add(new ConfigParameter(ParameterCollectCookies, ParameterCollectCookiesDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterCustomDataBitFlags, ParameterCustomDataBitFlagsDescription, ParameterCustomDataBitFlagsLimits));
            _parameters.Add(new ConfigParameter(ParameterCustomDimensionContent, ParameterCustomDimensionContentDescription, (string[])null));
            _parameters.Add(new ConfigParameter(ParameterCustomDimensionHeader, ParameterCustomDimensionHeaderDescription, (string[])null));
            _parameters.Add(new ConfigParameter(ParameterCustomMetricContent, ParameterCustomMetricContentDescription, (string[])null));
            _parameters.Add(new ConfigParameter(ParameterCustomMetricHeader, ParameterCustomMetricHeaderDescription, (string[])null));
            _parameters.Add(new ConfigParameter(ParameterDebugOnError, ParameterDebugOnErrorDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterDebugOnErrorFirstChild, ParameterDebugOnErrorFirstChildDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterDnsQueryType, ParameterDnsQueryTypeDescription, ParameterDnsQueryTypeLimits));
            _parameters.Add(new ConfigParameter(ParameterDnsTrace, ParameterDnsTraceDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterDnsTracePing, ParameterDnsTracePingDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParametersDoRunPageSpeed, ParametersDoRunPageSpeedDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterFtpTestBitFlags, ParameterFtpTestBitFlagsDescription, ParameterFtpTestBitFlagsLimits));
            _parameters.Add(new ConfigParameter(ParameterFtpTestUploadFileSize, ParameterFtpTestUploadFileSizeDescription, SyntheticNodeTest.FtpTestUploadFileSizeLimits));
            _parameters.Add(new ConfigParameter(ParameterHubTime, ParameterHubTimeDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterHttpMethodTypeId, ParameterHttpMethodTypeIdDescription, ParameterHttpMethodTypeIdLimits));
            _parameters.Add(new ConfigParameter(ParameterIgnoreFileSizeLimits, ParameterIgnoreFIleSizeLimitsDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterIsEntreprise, ParameterIsEnterpriseDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterMonitor, ParameterMonitorDescription, ParameterMonitorLimits));
            _parameters.Add(new ConfigParameter(ParameterApplicationVersion, ParameterApplicationVersionDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterApplicationVersionType, ParameterApplicationVersionTypeDescription, false, ConfigParameter.ParameterType.LocalRuntimeOnly));
            _parameters.Add(new ConfigParameter(ParameterParallelJobs, ParameterParallelJobsDescription, ParameterParallelJobsLimits));
            _parameters.Add(new ConfigParameter(ParameterPing, ParameterPingDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterPingAttempts, ParameterPingAttemptsDescription, ParameterPingAttemptsLimits));
            _parameters.Add(new ConfigParameter(ParameterPingBufferSize, ParameterPingBufferSizeDescription, ParameterPingBufferSizeLimits));
            _parameters.Add(new ConfigParameter(ParameterPingAlways, ParameterPingAlwaysDescription, ParameterPingAlwaysLimits));
            _parameters.Add(new ConfigParameter(ParameterPingOverride, ParameterPingOverrideDescription));
            _parameters.Add(new ConfigParameter(ParameterPostData, ParameterPostDataDescription));
            _parameters.Add(new ConfigParameter(ParameterPostDataFile, ParameterPostDataFileDescription, (string)null, ConfigParameter.ExtraConditions.OptionalFile));
            _parameters.Add(new ConfigParameter(ParameterPostDataFormat, ParameterPostDataFormatDescription, ParameterPostDataFormatLimits));
            _parameters.Add(new ConfigParameter(ParameterRepeat, ParameterRepeatDescription, ParameterRepeatLimits));
            _parameters.Add(new ConfigParameter(ParameterRequestHeader, ParameterRequestHeaderDescription, (string[])null));
            // test_flags is the only parameter registered here that names an input type, and it is
            // restricted to ConfigParameter.InputTypes.CommandLine.
            _parameters.Add(new ConfigParameter(ParameterTestFlags, ParameterTestFlagsDescription, ParameterTestFlagsLimits, ConfigParameter.ParameterType.LocalRuntime | ConfigParameter.ParameterType.LocalRuntimeOnly, ConfigParameter.InputTypes.CommandLine));
            _parameters.Add(new ConfigParameter(ParameterTestId, ParameterTestIdDescription, (string[])null));
            _parameters.Add(new ConfigParameter(ParameterTestMaxTime, ParameterTestMaxTimeDescription, ParameterTestMaxTimeLimits));

            _parameters.Add(new ConfigParameter(ParameterTestTypeId, ParameterTestTypeIdDescription, ParameterTestTypeIdLimits));
            _parameters.Add(new ConfigParameter(ParameterTraceRoute, ParameterTraceRouteDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterTraceRouteAlways, ParameterTraceRouteAlwaysDescription, ParameterTraceRouteAlwaysLimits));
            _parameters.Add(new ConfigParameter(ParameterRegexUnescapePostData, ParameterRegexUnescapePostDataDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterUploadFileName, ParameterUploadFileNameDescription, (ConfigParameterIntegerLimits)null, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterUploadFilePath, ParameterUploadFilePathDescription, (ConfigParameterIntegerLimits)null, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterUrl, ParameterUrlDescription, (string[])null));
            _parameters.Add(new ConfigParameter(ParameterUrlFile, ParameterUrlFileDescription, (string)null, ConfigParameter.ExtraConditions.OptionalFile));
            _parameters.Add(new ConfigParameter(ParameterVerifyOnError, ParameterVerifyOnErrorDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterViewResponseData, ParameterViewResponseDataDescription, false, ConfigParameter.ParameterType.LocalRuntime));
            _parameters.Add(new ConfigParameter(ParameterUseWebRequest, ParameterUseWebRequestDescription, false, ConfigParameter.ParameterType.LocalRuntime));

            // Values are read only after every parameter is registered. The property-based check
            // below reads them through the container.
            _parameters.GetValues();
            // Exits with code 1 when there are no URLs, no URL file, no valid test IDs and no
            // special test. An HTML-content, transactional, WebSocket or SNE+ setup can proceed on
            // post data alone. Run repeats a stricter check after filtering the URLs.
            if (null == Urls && null == UrlFile && null == TestIds && !IsHtmlContentTest && !IsTransactionalTest && !IsEmulatedPlusTest && !IsWebSocketTest)
            {
                Console.WriteLine($@"You must enter at least one '{ParameterUrlFile}', '{ParameterUrl}', or '{ParameterTestId}' parameter, or do an HTML-Content, Transactional, WebSocket or SNE+ test");
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Filters the URLs and initializes shared services and the synthetic-node configuration.
        /// It sets up the enterprise job when that mode is on, then calls one runner chosen from
        /// the monitor's queue type. It returns once that runner has finished.
        /// </summary>
        public void Run()
        {
            string[] urls = GetUrls();
            // Unlike the constructor's check, this one counts only URLs that survived ValidateUrl.
            // A run given only rejected URLs, and nothing else to test, exits here with code 1.
            if ((0 == urls.Length) && (null == TestIds) && !IsHtmlContentTest && !IsTransactionalTest && !IsEmulatedPlusTest && !IsWebSocketTest)
            {
                Console.WriteLine($"No valid urls or Test-IDs were found from the '{ParameterUrl}', '{ParameterUrlFile}' or '{ParameterTestId}' parameters, nor was an HTML-Content, Transactional, WebSocket or SNE+ test setup for testing.");
                Environment.Exit(1);
            }
            else
            {
                // Logs the start and the parameter values. It then initializes shared services
                // before any runner builds tests: the temporary container, the common
                // configuration, the ASN and reverse-lookup jobs when active, and WinHttp.
                _parameters.LogStartAndParameters();
                AvailableMonitorType monitorType = Monitor;
                AvailableMonitorType monitorTypeQueue = SyntheticNodeUtility.GetMonitorTypeQueue(monitorType);
                WinHttpTestDelegate winHttpDelegate = null;
                TestDelegate testDelegate = null;
                string headers = null;
                TemporaryManualContainerSingleton.Init(_log);
                CommonConfiguration.Init(_log);
                if (AsnLookupJob.IsActive)
                {
                    // Use default dns server
                    AsnLookupJob.Init();
                }
                if (ReverseIPAddressLookupCacheJob.IsActive)
                {
                    // Use default dns server
                    ReverseIPAddressLookupCacheJob.Init();
                }
                WinHttp.Init(_log, 0);
                // The content-zone and blacklist feeder jobs start only when test_flags contains
                // the matching test flag.
                long testFlags = TestFlags;
                if (SyntheticNodeTest.HasTestFlag(testFlags, AvailableTestFlag.ContentZone))
                {
                    FeederContentZoneJob.Init(false, false, true).InitializePublic();
                }
                if (SyntheticNodeTest.HasTestFlag(testFlags, AvailableTestFlag.BlackListIgnore))
                {
                    FeederHostCollectionBlacklistJob.Init(false, false, true).InitializePublic();
                }
                // A fresh configuration object becomes the current synthetic-node configuration,
                // with one core per machine. When ignore_file_size_limits is set, its location
                // flags are set to DoNotLimitFileSize.
                SyntheticNodeConfigurationJob.Init();
                SyntheticNodeConfigurationData syntheticNodeConfigurationData = new SyntheticNodeConfigurationData();
                SyntheticNodeConfigurationJob.ConfigurationDataCurrent = syntheticNodeConfigurationData;
                syntheticNodeConfigurationData.CoresPerMachine = 1;
                if (IgnoreFileSizeLimits)
                {
                    syntheticNodeConfigurationData.SyntheticLocationBitFlags = (AvailableSyntheticLocationFlags.DoNotLimitFileSize);
                }
                // Enterprise mode needs both the enterprise request job to be active and
                // is_enterprise to be set. Only then does _nonBrowserMonitorJobPool become
                // non-null and take over queuing for every pool-based runner.
                if (NonBrowserScheduleServerRequestJob.IsActive && this.IsEnterprise)
                {
                    // Defines a single monitor set with ID 1. It carries the chosen monitor's bit
                    // with every browser, Chrome and streaming bit masked off, and passes
                    // ParallelJobs as its job count.
                    syntheticNodeConfigurationData.MonitorSets = new FeederSyntheticMonitorSet[] { new FeederSyntheticMonitorSet(1, (SyntheticNodeUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & ~SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticBrowserChromeOrStreaming), AvailableSyntheticMonitorSetFlags.None, ParallelJobs) };
                    _nonBrowserScheduleServerRequestJob = NonBrowserScheduleServerRequestJob.Init();
                    _nonBrowserMonitorJobPool = _nonBrowserScheduleServerRequestJob.FirstJobPool;
                    _nonBrowserMonitorJobPool.Log = _log;
                }
                _scheduleServerRequestJobForBrowser = ScheduleServerRequestJob.Init(false, 1);
                // Routing keys on the queue a monitor type maps to, not on the type itself.
                // DnsExperience shares the DnsTraversal queue and also starts its name-server
                // cache. In the SingleObject queue, every type except SingleObject itself goes to
                // RunPing.
                switch (monitorTypeQueue)
                {
                    case AvailableMonitorType.WinHttp:
                        // In the WinHttp queue, the browser and FeoDesktop types go to RunChrome,
                        // and plain WinHttp goes to RunWinHttp with normalized headers.
                        if ((monitorType == AvailableMonitorType.BrowserChrome) || (monitorType == AvailableMonitorType.FeoDesktop))
                        {
                            testDelegate = RunChrome;
                        }
                        else if (monitorType == AvailableMonitorType.WinHttp)
                        {
                            winHttpDelegate = RunWinHttp;
                            headers = this.RequestHeadersString;
                        }
                        break;
                    case AvailableMonitorType.SingleObject:
                        if (monitorType == AvailableMonitorType.SingleObject)
                        {
                            winHttpDelegate = RunSingleObject;
                            // SNO headers are joined with CRLF exactly as given. Compare
                            // RequestHeadersString for WinHttp and the LF-joined raw list for SNE.
                            string[] headersArray = RequestHeaders;
                            if (null != headersArray && headersArray.Length > 0)
                            {
                                headers = string.Join("\r\n", headersArray);
                            }
                        }
                        else
                        {
                            testDelegate = RunPing;
                        }
                        break;
                    case AvailableMonitorType.Emulated:
                        winHttpDelegate = RunEmulated;
                        headers = this.RequestHeadersStringAll;
                        break;
                    case AvailableMonitorType.TraceRoute:
                        testDelegate = RunTraceRoute;
                        break;
                    case AvailableMonitorType.DnsTraversal:
                        MonitorNetworkData.Init();
                        if (monitorType == AvailableMonitorType.DnsExperience)
                        {
                            DnsExperienceNameServerCacheJob.Init(true);
                        }
                        testDelegate = RunDnsTrace;
                        break;
                    // Any other queue falls back to direct WinHttp requests with normalized
                    // headers.
                    default:
                        winHttpDelegate = RunWinHttp;
                        headers = this.RequestHeadersString;
                        break;
                }

                // The WinHttp-style delegate takes precedence; otherwise the URL-only runner is
                // called. The call is synchronous, and Run returns when the runner does.
                if (null != winHttpDelegate)
                {
                    winHttpDelegate(urls, headers, this.PostData, this.AuthScheme, this.AuthUsername, this.AuthPassword,
                        false, IsPing, IsTraceRoute, IsDnsTrace, IsDnsTracePing
                        );
                }
                else
                {
                    testDelegate(urls);
                }
            }
        }

        /// <summary>
        /// Builds the URL list from the url parameters first, then from the url_file lines,
        /// trimmed. Every entry goes through ValidateUrl, and duplicates are kept. If the file
        /// cannot be read, it contributes nothing and the error is swallowed.
        /// </summary>
        private string[] GetUrls()
        {
            List<string> listUrls = new List<string>();
            string[] urls = this.Urls;
            string urlFile = this.UrlFile;
            byte monitorTypeId = (byte)Monitor;
            if (null != urls)
            {
                foreach (string url in urls)
                {
                    ValidateUrl(monitorTypeId, url, listUrls);
                }
            }
            if (null != urlFile)
            {
                try
                {
                    string[] file_urls = File.ReadAllLines(urlFile);
                    foreach (string url in file_urls)
                    {
                        ValidateUrl(monitorTypeId, url.Trim(), listUrls);
                    }
                }
                catch (Exception)
                {
                    // Log nothing to eliminate clutter
                }
            }

            return listUrls.ToArray();
        }

        /// <summary>
        /// Sends requests on this thread with one WinHttp instance, with no job pool, and logs each
        /// result. Each request can be followed by ping, trace-route and DNS-trace diagnostics. The
        /// use_webrequest switch replaces all of this with a single HttpWebRequest.
        /// </summary>
        private void RunWinHttp(
            string[] urls,
            string headers,
            string postData,
            WinHttpAuthScheme authScheme,
            string authUsername,
            string authPassword,
            bool isAsync,
            bool isPing,
            bool isTraceRoute,
            bool isDnsTrace,
            bool isDnsTracePing
            )
        {
            int count = urls.Length;
            int i;
            // The local shadows the Repeat property. The loops run Repeat+1 times, so repeat=2
            // sends each URL three times.
            int Repeat = this.Repeat;
            bool viewResponseData = ViewResponseData;
            // Maps the numeric http_method value to its verb string. Both the WebRequest path and
            // the URL loop use it.
            string httpMethodType = SyntheticNodeTest.GetHttpMethodTypeString(this.HttpMethodTypeId);
            string url;
            // Only the first URL is requested, with automatic redirects and a 10,000 ms timeout.
            // Repeat, diagnostics and tests fetched by ID do not apply on this path.
            if (this.IsUseWebRequest)
            {
                HttpWebRequest wrequest = (HttpWebRequest)WebRequest.Create(urls[0]);
                wrequest.Method = httpMethodType;
                wrequest.AllowAutoRedirect = true;
                wrequest.Timeout = 10000;
                string code = string.Empty, content = string.Empty;

                using (HttpWebResponse wresponse = (HttpWebResponse)wrequest.GetResponse())
                {
                    // The status is logged as its numeric code, for example 200 rather than "OK".
                    code = ((int)wresponse.StatusCode).ToString("d");
                    using (StreamReader reader = new StreamReader(wresponse.GetResponseStream()))
                    {
                        content = reader.ReadToEnd();
                    }
                }

                _log.Info("HTTPBODY:" + Environment.NewLine + content + Environment.NewLine + "HTTPSTATUS:" + code);

                return;
            }

            {
                // One WinHttp instance is reused for every request. LogCompletion is set on the
                // class, not on this instance.
                WinHttp winHttp = new WinHttp();
                WinHttp.LogCompletion = true;
                winHttp.Log = _log;
                // All repetitions of the tests fetched by ID run before any URL test. They use GET
                // with each test's own headers, URL-encoded post data, authentication scheme and
                // decrypted password.
                if (GetTestsFromScheduleServer(AvailableMonitorType.SingleObject))
                {
                    for (i = 0; i <= Repeat; i++)
                    {
                        foreach (SyntheticNodeTest syntheticNodeTest in _listSyntheticNodeTests)
                        {
                            url = syntheticNodeTest.Url;
                            // Child-host pattern headers are populated before the test's header
                            // string is read for the request.
                            syntheticNodeTest.PopulateChildHostPatternRequestHeaders();
                            winHttp.Run(
                                url,
                                syntheticNodeTest.GetRequestHeadersString(false),
                                "GET",
                                syntheticNodeTest.RequestPostDataUrlEncoded,
                                BaseWinHttpJob.GetAuthenticationScheme((AvailableAuthenticationMethodType)syntheticNodeTest.AuthenticationMethodTypeId),
                                syntheticNodeTest.AuthenticationUserName,
                                syntheticNodeTest.DecryptPassword(),
                                syntheticNodeTest.IsAsync
                                );
                            RunWinHttpDiagnostics(winHttp, url, isPing, isTraceRoute, isDnsTrace, isDnsTracePing, viewResponseData);
                        }
                    }
                }
                // URL tests use the shared arguments from Run: the http_method verb, the given
                // headers, post data and credentials. They go in URL order within each repetition.
                for (i = 0; i <= Repeat; i++)
                {
                    for (int urlIndex = 0; urlIndex < count; urlIndex++)
                    {
                        url = urls[urlIndex];
                        winHttp.Run(
                            url,
                            headers,
                            httpMethodType,
                            postData,
                            authScheme,
                            authUsername,
                            authPassword,
                            isAsync
                            );
                        RunWinHttpDiagnostics(winHttp, url, isPing, isTraceRoute, isDnsTrace, isDnsTracePing, viewResponseData);
                    }
                }
            }
        }

        /// <summary>
        /// Closes the request, then runs the requested diagnostics and optionally logs the response
        /// body. The same helper runs after every request in RunWinHttp, for fetched tests and URL
        /// tests alike.
        /// </summary>
        private void RunWinHttpDiagnostics(WinHttp winHttp, string url, bool isPing, bool isTraceRoute, bool isDnsTrace, bool isDnsTracePing, bool viewResponseData)
        {
            // The resolved IP is read before Close. Ping and trace-route then target that address,
            // while the DNS trace starts from the URL's host name.
            string ipAddress = winHttp.IpAddress;
            PingReply reply;
            PingData pingData;
            TraceRouteData traceRouteData;
            DnsTraceData dnsData;

            short pingAttempts = this.PingAttempts;
            short pingBufferSize = this.PingBufferSize;
            winHttp.Close();
            if (isPing)
            {
                pingData = PingUtility.Ping(ipAddress, _log, pingAttempts, out reply, false, pingBufferSize);
                _log.Info("PING - {0}", pingData);
            }
            if (isTraceRoute)
            {
                traceRouteData = TraceRouteUtility.Trace(ipAddress, _log, pingAttempts, pingBufferSize);
                _log.Info("TRACEROUTE - {0}", traceRouteData);
            }
            // The DNS trace needs an absolute URL. For a bare host name the trace is skipped
            // without a message.
            if (isDnsTrace && Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                dnsData = DnsTraceUtility.DnsTrace(uri.Host, isDnsTracePing, pingAttempts, pingBufferSize, _log, monitorType: AvailableMonitorType.DnsTraversal, doForwardLookup: true);
                _log.Info("DNSTRACE - {0}", dnsData);
            }

            // The response body is taken from the instance GetFinalWinHttp returns. It is logged
            // as UTF-8, and only when non-empty.
            WinHttp winHttpFinal = winHttp.GetFinalWinHttp();
            if (viewResponseData)
            {
                byte[] responseData = winHttpFinal.ResponseDataDecompressed;
                if ((null != responseData) && (0 < responseData.Length))
                {
                    _log.Info("RESPONSE_DATA:\r\n{0}", System.Text.Encoding.UTF8.GetString(responseData));
                }
            }
        }

        /// <summary>
        /// Collects every custom dimension and metric pattern into one list with sequential IDs.
        /// With two content-dimension patterns and one header-metric pattern, the IDs are 1, 2 and
        /// 3. Returns null rather than an empty list when there are none.
        /// </summary>
        private IList<FeederCustomTestDataElementFlyweight> GetListCustomDataElements()
        {
            List<FeederCustomTestDataElementFlyweight> listCustomElements = new List<FeederCustomTestDataElementFlyweight>();
            int customDataBitFlags = this.CustomDataBitFlags;
            ApplyCustomDataElements(listCustomElements, this.CustomDimensionContent, AvailableCustomTestDataType.Dimension, AvailableCustomTestDataSourceType.Content, customDataBitFlags);
            ApplyCustomDataElements(listCustomElements, this.CustomDimensionHeader, AvailableCustomTestDataType.Dimension, AvailableCustomTestDataSourceType.Header, customDataBitFlags);
            ApplyCustomDataElements(listCustomElements, this.CustomMetricContent, AvailableCustomTestDataType.Metric, AvailableCustomTestDataSourceType.Content, customDataBitFlags);
            ApplyCustomDataElements(listCustomElements, this.CustomMetricHeader, AvailableCustomTestDataType.Metric, AvailableCustomTestDataSourceType.Header, customDataBitFlags);
            return (0 < listCustomElements.Count) ? listCustomElements : null;
        }

        /// <summary>
        /// Appends one element per pattern. The ID is the list's count plus one, so numbering
        /// continues across successive calls instead of restarting at 1.
        /// </summary>
        private static void ApplyCustomDataElements(IList<FeederCustomTestDataElementFlyweight> listCustomElements, string[] customDataFormats, AvailableCustomTestDataType dataType, AvailableCustomTestDataSourceType sourceType, int dataBitFlags)
        {
            if (null != customDataFormats)
            {
                FeederCustomTestDataElementFlyweight customElement;
                foreach (string customDataFormat in customDataFormats)
                {
                    customElement = new FeederCustomTestDataElementFlyweight();
                    customElement.Id = listCustomElements.Count + 1;
                    customElement.DataType = dataType;
                    customElement.SourceType = sourceType;
                    customElement.DataBitFlags = dataBitFlags;
                    customElement.DataFormat = customDataFormat;
                    listCustomElements.Add(customElement);
                }
            }
        }

        /// <summary>
        /// Returns the certificate passphrase as a SecureString, or null when none was given. An
        /// ArgumentException from the conversion is logged, and null is returned.
        /// </summary>
        private SecureString GetPfxPassPhrase()
        {
            byte[] pfxPassphraseData = null;
            SecureString pfxPassphrase = null;

            try
            {
                if (CertificatePassphrase != null)
                {
                    // The passphrase is encoded as UTF-16 bytes. The temporary array is zeroed
                    // right after the SecureString is built from it.
                    pfxPassphraseData = Encoding.Unicode.GetBytes(CertificatePassphrase);
                    pfxPassphrase = CertificateUtility.CreateSecureString(pfxPassphraseData);
                    Array.Clear(pfxPassphraseData, 0, pfxPassphraseData.Length);
                }
            }
            catch (ArgumentException ae)
            {
                _log.Exception(ae);
            }

            return pfxPassphrase;
        }

        /// <summary>
        /// Reads the certificate file and asks CertificateUtility to describe it with the
        /// passphrase. An empty file gives null, and a missing file is logged and gives null.
        /// </summary>
        private CertificateFileInfo GetCertificateFileInfo(SecureString pfxPassphrase)
        {
            CertificateFileInfo certFileInfo = null;
            byte[] certFileData = null;

            try
            {
                certFileData = File.ReadAllBytes(CertificateFilePath);

                if (certFileData != null && certFileData.Length > 0)
                {
                    certFileInfo = CertificateUtility.GetCertificateFileInfo(certFileData, pfxPassphrase);
                }
            }
            catch (FileNotFoundException fnfe)
            {
                _log.Exception(fnfe);
            }
            catch (ArgumentException ae)
            {
                // Only argument errors naming certData or passphrase are logged. Any other
                // ArgumentException returns null silently, and exceptions of other types are not
                // caught here.
                if (ae.ParamName == "certData")
                {
                    _log.Exception(ae);
                }
                else if (ae.ParamName == "passphrase")
                {
                    _log.Exception(ae);
                }
            }

            return certFileInfo;
        }

        /// <summary>
        /// Returns the encoded certificate bytes for tests, or null when no cert_file is set or a
        /// check fails. GetPfxPassPhrase and GetCertificateFileInfo supply the inputs, and each
        /// failed check logs its reason.
        /// </summary>
        private byte[] GetCertificateData()
        {
            if (string.IsNullOrEmpty(CertificateFilePath))
            {
                return null;
            }

            SecureString pfxPassphrase = GetPfxPassPhrase();
            CertificateFileInfo certInfo = GetCertificateFileInfo(pfxPassphrase);

            bool IsValid = false;

            // The checks run in a fixed order, and the first failure returns null. The order is:
            // PKCS#12 container, passphrase accepted, client certificate present, then chain
            // validity.
            if (certInfo != null)
            {
                IsValid = certInfo.IsPkcs12Container;
                if (!IsValid)
                {
                    _log.Error("GetCertificateData - Not a valid PKCS#12 file - " + CertificateFilePath); return null;
                }

                IsValid = !certInfo.Pkcs12RequiresPassphrase;
                if (!IsValid)
                {
                    _log.Error("GetCertificateData - No passphrase or incorrect certificate passphrase entered"); return null;
                }

                IsValid = certInfo.Pkcs12ContainsDefaultClientCertificate;
                if (!IsValid)
                {
                    _log.Error("GetCertificateData - " + CertificateFilePath + " does not contain a client certificate"); return null;
                }

                // With more than one client certificate, the run continues after this warning.
                if (certInfo.Pkcs12ContainsMultipleClientCertificates)
                {
                    _log.Warn("GetCertificateData - Multiple client certificates present. The first certificate will be used for authentication");
                }

                IsValid = certInfo.IsValid;
                if (!IsValid)
                {
                    if (certInfo.HasValidationErrorsSoftOnly)
                    {
                        _log.Warn("GetCertificateData - Invalid client certificate, but errors ignored if IgnoreSsl Flag is set");
                    }
                    else
                    {
                        // Each entry pairs a certificate thumbprint with its chain-status flags.
                        // The flags become WinHttp error codes in priority order, logged as one
                        // comma-separated line per certificate.
                        foreach (KeyValuePair<string, X509ChainStatusFlags> kvp in certInfo.ValidationErrorFlagsByCertificate)
                        {
                            string thumbprint = kvp.Key;
                            X509ChainStatusFlags errorFlags = kvp.Value;
                            WinHttpErrorCode[] errorCodes = CertificateUtility.ConvertChainStatusFlagsToPrioritizedErrorCodes(errorFlags);
                            if (errorCodes != null)
                            {
                                StringBuilder sbErrorCode = new StringBuilder("GetCertificateData - Invalid client certificate due to following WinHttp Errors: ");
                                for (int i = 0; i < errorCodes.Length; i++)
                                {
                                    if (i > 0) { sbErrorCode.Append(", "); }
                                    sbErrorCode.Append((int)errorCodes[i]);
                                }
                                _log.Error(sbErrorCode.ToString());
                            }
                        }
                    }
                }
            }

            // The file is read again and encoded with the same passphrase only when IsValid is
            // true at this point. When no file info was produced, IsValid is still false and null
            // is returned.
            byte[] certData = null;
            {
                if (IsValid)
                {
                    certData = CertificateUtility.EncodeCertificate(File.ReadAllBytes(CertificateFilePath), pfxPassphrase);
                }
            }

            return certData;
        }

        /// <summary>
        /// Returns api_url trimmed, or null when it is not an absolute URI, which leaves API
        /// posting off. A valid URL also creates the API summary pool on first use, so
        /// StartStopJobPool finds it. Null or empty input is returned unchanged.
        /// </summary>
        private string GetApiUrl()
        {
            string apiUrl = ApiUrl;

            if (!string.IsNullOrEmpty(apiUrl))
            {
                apiUrl = apiUrl.Trim();
                if (!Uri.TryCreate(apiUrl, UriKind.Absolute, out Uri uri))
                {
                    apiUrl = null;
                }
                else if (ApiRealTimeSummaryQueueJobPool.Instance == null)
                {
                    ApiRealTimeSummaryQueueJobPool.Init();
                }
            }

            return apiUrl;
        }

        /// <summary>
        /// Turns on real-time summary posting for a test only when apiUrl is non-empty. Without it,
        /// a test keeps only its API format type.
        /// </summary>
        private static void PrepareTestForApi(SyntheticNodeTest test, string apiUrl)
        {
            if (!string.IsNullOrEmpty(apiUrl))
            {
                test.ApiPostUrlRealTime = apiUrl;
                test.DoApiRealTimeSummary = true;
            }
        }

        /// <summary>
        /// Runs the queued tests to completion. It starts the API summary pool if one exists, then
        /// starts the given pool, or the enterprise pool when null is passed. It waits for the
        /// test-mode queue-empty event, then stops the pool, and finally finishes and stops the API
        /// pool.
        /// </summary>
        private void StartStopJobPool(JobPool jobPool)
        {
            // The API pool is started before the test pool, so summaries produced by tests have a
            // running consumer.
            ApiRealTimeSummaryQueueJobPool jobPoolApi = ApiRealTimeSummaryQueueJobPool.Instance;
            if (jobPoolApi != null)
            {
                jobPoolApi.Start();
            }

            if (null == jobPool)
            {
                jobPool = _nonBrowserMonitorJobPool;
            }

            jobPool.Log = _log;
            jobPool.Start();

            // Blocks on the test-mode queue-empty event raised by the jobs. Stop is called only
            // after it fires.
            BaseJob.WaitForEventTestModeQueueEmpty();
            jobPool.Stop(1000);

            if (jobPoolApi != null)
            {
                // The API jobs set their event only on a pass that sees the tests done: one more pass now
                jobPoolApi.Resume();
                ApiRealTimeSummaryJob.WaitForEventTestModeQueueEmpty();
                jobPoolApi.Stop(1000);
            }
        }

        /// <summary>
        /// Queues single-object tests. Tests fetched by ID go first, then one test per URL per
        /// repetition, built from the command-line settings. It then runs the pool to completion
        /// through StartStopJobPool.
        /// </summary>
        private void RunSingleObject(
            string[] urls,
            string headers,
            string postData,
            WinHttpAuthScheme authScheme,
            string authUsername,
            string authPassword,
            bool isAsync,
            bool isPing,
            bool isTraceRoute,
            bool isDnsTrace,
            bool isDnsTracePing
            )
        {
            SyntheticNodeTest test;
            bool isMivoRia = IsMivoRia;
            AvailableMonitorType monitorType = this.Monitor;
            byte httpMethodTypeId = this.HttpMethodTypeId;
            byte monitorTypeId = (byte)monitorType;
            long monitorTypeBitFlags = MonitorTypeBitFlags;
            int count = urls.Length;
            // Outside enterprise mode, the shared single-object pool is reused or created. In
            // enterprise mode it stays null, and StartStopJobPool falls back to the enterprise
            // pool.
            SingleObjectWinHttpJobPool singleObjectWinHttpJobPool = (_nonBrowserMonitorJobPool != null) ? null : (SingleObjectWinHttpJobPool.Instance ?? SingleObjectWinHttpJobPool.Init());
            IList<FeederCustomTestDataElementFlyweight> listCustomElements = GetListCustomDataElements();
            AvailableAuthenticationMethodType authMethodType = AuthMethodType;
            int i;
            int Repeat = this.Repeat;
            long testFlags = this.TestFlags;
            string pingOverride = this.PingOverride;
            AvailableApiPostFormatType apiFormat = this.ApiFormat;
            string apiUrl = this.GetApiUrl();
            short pingAttempts = this.PingAttempts;
            short pingBufferSize = this.PingBufferSize;
            AvailableTextFormatType postDataFormat = this.PostDataFormat;
            short maxTestTimeSecOverride = this.MaxTestTimeSecOverride;
            // The queue size covers every test about to be enqueued. With 2 fetched tests, 3 URLs
            // and repeat=1, it is (2 + 3) * 2 = 10.
            if (GetTestsFromScheduleServer(AvailableMonitorType.SingleObject))
            {
                if (null != _nonBrowserMonitorJobPool)
                {
                    _nonBrowserMonitorJobPool.MaxQueueSize = (_listSyntheticNodeTests.Count + count) * (1 + Repeat);
                }
                else
                {
                    singleObjectWinHttpJobPool.MaxQueueSize = (_listSyntheticNodeTests.Count + count) * (1 + Repeat);
                }

                for (i = 0; i <= Repeat; i++)
                {
                    foreach (SyntheticNodeTest test2 in _listSyntheticNodeTests)
                    {
                        if (null != _nonBrowserMonitorJobPool)
                        {
                            _nonBrowserMonitorJobPool.Enqueue(test2);
                        }
                        else
                        {
                            singleObjectWinHttpJobPool.Enqueue(test2);
                        }
                    }
                }
            }
            else
            {
                if (null != _nonBrowserMonitorJobPool)
                {
                    _nonBrowserMonitorJobPool.MaxQueueSize = (count) * (1 + Repeat);
                }
                else
                {
                    singleObjectWinHttpJobPool.MaxQueueSize = (count) * (1 + Repeat);
                }
            }

            // Each repetition builds new test objects instead of re-enqueuing the same ones.
            // Fetched tests, by contrast, are enqueued as the same instances in every repetition.
            for (i = 0; i <= Repeat; i++)
            {
                for (int urlIndex = 0; urlIndex < count; urlIndex++)
                {
                    test = new SyntheticNodeTest();
                    test.Url = urls[urlIndex];
                    test.IsAsync = isAsync;
                    test.IsMivoRia = isMivoRia;
                    test.IsManualTest = true;
                    test.MonitorTypeBitFlags = monitorTypeBitFlags;
                    test.TestBitFlags = testFlags;
                    test.AuthenticationMethodTypeId = (byte)authMethodType;
                    test.AuthenticationUserName = authUsername;
                    test.AuthenticationPasswordOverride = authPassword;
                    test.AddRequestHeaders(headers);
                    test.RequestPostData = postData;
                    test.PingAttempts = pingAttempts;
                    test.PingBufferSize = pingBufferSize;
                    test.PingOverride = pingOverride;
                    test.RequestPostDataFormatType = postDataFormat;
                    test.ApiPostUrlRealTimeFormatType = apiFormat;
                    test.HttpMethodTypeId = httpMethodTypeId;
                    test.MaxStepRuntimeSecOverride = maxTestTimeSecOverride;                    
                    // Re-parsed for every test through GetRequestHeaders; null when no api_header
                    // was given.
                    test.ListApiRealTimeSummaryRequestHeaders = GetRequestHeaders(ApiRequestHeaders);

                    // These switches are set after TestBitFlags is assigned, so they add to
                    // test_flags instead of being overwritten by it.
                    if (DoCollectCookies)
                    {
                        test.SetTestFlag(AvailableTestFlag.CollectCookieData, true);
                    }
                    if (DebugOnError)
                    {
                        test.SetTestFlag(AvailableTestFlag.DebugOnError, true);
                    }
                    if (VerifyOnError)
                    {
                        test.SetTestFlag(AvailableTestFlag.VerifyOnError, true);
                    }
                    // ApplyMacros comes after alerts, API settings and custom data, and uses the
                    // run-wide _utcNow.
                    ApplyAlerts(test);
                    PrepareTestForApi(test, apiUrl);
                    test.AddCustomTestDataElements(listCustomElements);
                    test.ApplyMacros(_utcNow, 0);
                    if (null != _nonBrowserMonitorJobPool)
                    {
                        _nonBrowserMonitorJobPool.Enqueue(test);
                    }
                    else
                    {
                        singleObjectWinHttpJobPool.Enqueue(test);
                    }
                }
            }

            StartStopJobPool(singleObjectWinHttpJobPool);
        }

        /// <summary>
        /// Parses the SNE+ post data as JSON, reads it as a HAR log and reduces it to a MiniHarLog.
        /// It returns null when parsing or HAR reading throws, and the exception is logged. The
        /// timer logs the duration with the entry count and, for several steps, the step count.
        /// </summary>
        private MiniHarLog CreateMiniHarLog(string postData)
        {
            LoggerTimer timer = new LoggerTimer(_log);
            MiniHarLog miniLog = null;

            try
            {
                JsonObject jsonObject = new JsonObject();
                jsonObject.Parse(postData, JsonObject.StringType.Json, keepParent: false);

                HarLog harLog = new HarLog();
                harLog.Read(jsonObject);

                miniLog = harLog.CreateMiniLog();
                {
                    timer.Counter = miniLog.CountEntriesTotal;

                    // When the HAR reading yields no entries, the same JSON is read directly as a
                    // MiniHarLog instead.
                    if (miniLog.CountEntriesTotal == 0)
                    {
                        miniLog = new MiniHarLog();
                        miniLog.Read(jsonObject);
                        timer.Counter = miniLog.CountEntriesTotal;
                    }
                    // A step suffix is added only for more than one step, for example "steps=3".
                    if (1 < miniLog.CountSteps)
                    {
                        timer.Suffix = string.Format(CultureInfo.InvariantCulture, "steps={0}", miniLog.CountSteps);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Exception(e);
            }

            timer.Stop();
            return miniLog;
        }

        /// <summary>
        /// Builds browser tests and hands them to a ChromeBrowserTester, which distributes and runs
        /// them. Repeat and test IDs are not used here, and no job pool is involved.
        /// </summary>
        private void RunChrome(string[] urls)
        {
            ChromeBrowserTester browserRequestJobManager = new ChromeBrowserTester(_log, ChromeVersion, 50111);

            byte monitorTypeId = (byte)Monitor;
            int i = 0;

            // The do-while always builds at least one test. With no URLs, a single test with a
            // null Url is queued, so a post-data-only run still gets a test.
            do
            {
                var test = new SyntheticNodeTest
                {
                    Url = (urls.Length > 0) ? urls[i] : null,
                    IsMivoRia = IsMivoRia,
                    ListFileReferences = FeederFileReferences,
                    MonitorTypeId = monitorTypeId,
                    MonitorTypeBitFlags = MonitorTypeBitFlags,
                    MonitorVersion = ApplicationVersion,
                    MonitorVersionType = ApplicationVersionType,
                    RequestPostData = PostData,
                    TestBitFlags = TestFlags,
                    TestTypeId = TestTypeId,
                };

                if (DoCollectCookies)
                {
                    test.SetTestFlag(AvailableTestFlag.CollectCookieData, true);
                }

                if (DebugOnError)
                {
                    test.SetTestFlag(AvailableTestFlag.DebugOnError, true);
                }

                if (DebugOnErrorFirstChild)
                {
                    test.SetTestFlag(AvailableTestFlag.DebugOnErrorFirstChild, true);
                }

                if (VerifyOnError)
                {
                    test.SetTestFlag(AvailableTestFlag.VerifyOnError, true);
                }

                if (DoRunPageSpeed)
                {
                    test.SetTestFlag(AvailableTestFlag.PageSpeed, true);
                }

                // Full trace logging is switched on for page-speed runs and for every FeoDesktop
                // test. The check reads the flag that was just set, not the parameter.
                if (test.DoRunPageSpeed || Monitor == AvailableMonitorType.FeoDesktop)
                {
                    test.SetTestFlag(AvailableTestFlag.TraceLoggingAll, true);
                }

                ApplyAlerts(test);
                test.ApiPostUrlRealTimeFormatType = ApiFormat;
                PrepareTestForApi(test, ApiUrl);
                browserRequestJobManager.AddTest(test);
                i++;
            }
            while (i < urls.Length);

            // The distributor is started before RunTests, which runs the added tests.
            browserRequestJobManager.StartTestDistributor();
            browserRequestJobManager.RunTests();
        }

        /// <summary>
        /// Queues emulated tests. These are plain per-URL tests, or one special test per
        /// repetition: HTML content, transactional, SNE+ HAR or WebSocket. Tests fetched by ID go
        /// ahead of them, and the pool then runs to completion.
        /// </summary>
        private void RunEmulated(
            string[] urls,
            string headers,
            string postData,
            WinHttpAuthScheme authScheme,
            string authUsername,
            string authPassword,
            bool isAsync,
            bool isPing,
            bool isTraceRoute,
            bool isDnsTrace,
            bool isDnsTracePing
            )
        {
            SyntheticNodeTest test;
            bool isMivoRia = IsMivoRia;
            AvailableMonitorType monitorType = this.Monitor;
            AvailableMonitorType? pingAlways = this.PingAlways;
            byte httpMethodTypeId = this.HttpMethodTypeId;
            byte monitorTypeId = (byte)monitorType;
            long monitorTypeBitFlags = MonitorTypeBitFlags;
            string pingOverride = PingOverride;
            // The special kinds have a precedence: HTML content, then transactional, then SNE+.
            // Only the first match is true, and the WebSocket check is independent of the others.
            bool isHtmlContentTest = this.IsHtmlContentTest;
            bool isTransactionalTest = !isHtmlContentTest && IsTransactionalTest;
            bool isEmulatedPlusTest = !isHtmlContentTest && !isTransactionalTest && IsEmulatedPlusTest;
            bool isWebSocketTest = IsWebSocketTest;
            bool isSpecialTest = isHtmlContentTest || isTransactionalTest || isEmulatedPlusTest || isWebSocketTest;
            int count = urls.Length;
            // Outside enterprise mode, the shared emulated pool is reused or created. In
            // enterprise mode it stays null, and StartStopJobPool uses the enterprise pool.
            EmulatedWinHttpJobPool emulatedWinHttpJobPool = (_nonBrowserMonitorJobPool != null) ? null : (EmulatedWinHttpJobPool.Instance ?? EmulatedWinHttpJobPool.Init());
            IList<FeederCustomTestDataElementFlyweight> listCustomElements = GetListCustomDataElements();
            AvailableAuthenticationMethodType authMethodType = AuthMethodType;
            int i;
            int Repeat = this.Repeat;
            long testFlags = this.TestFlags;
            AvailableApiPostFormatType apiFormat = this.ApiFormat;
            string apiUrl = this.GetApiUrl();
            MiniHarLog miniHarLog = null;
            short pingAttempts = this.PingAttempts;
            short pingBufferSize = this.PingBufferSize;
            AvailableTextFormatType postDataFormat = PostDataFormat;
            short maxTestTimeSecOverride = this.MaxTestTimeSecOverride;

            // A special test needs at least one slot per repetition even without URLs. With 1
            // fetched test, 0 URLs, a special test and repeat=2, the size is (1 + 1) * 3 = 6.
            if (GetTestsFromScheduleServer(AvailableMonitorType.Emulated))
            {
                if (null != _nonBrowserMonitorJobPool)
                {
                    _nonBrowserMonitorJobPool.MaxQueueSize = (_listSyntheticNodeTests.Count + Math.Max(isSpecialTest ? 1 : 0, count)) * (1 + Repeat);
                }
                else
                {
                    emulatedWinHttpJobPool.MaxQueueSize = (_listSyntheticNodeTests.Count + Math.Max(isSpecialTest ? 1 : 0, count)) * (1 + Repeat);
                }
                for (i = 0; i <= Repeat; i++)
                {
                    foreach (SyntheticNodeTest test2 in _listSyntheticNodeTests)
                    {
                        if (null != _nonBrowserMonitorJobPool)
                        {
                            _nonBrowserMonitorJobPool.Enqueue(test2);
                        }
                        else
                        {
                            emulatedWinHttpJobPool.Enqueue(test2);
                        }
                    }
                }
            }
            else
            {
                if (null != _nonBrowserMonitorJobPool)
                {
                    _nonBrowserMonitorJobPool.MaxQueueSize = Math.Max(isSpecialTest ? 1 : 0, count) * (1 + Repeat);
                }
                else
                {
                    emulatedWinHttpJobPool.MaxQueueSize = Math.Max(isSpecialTest ? 1 : 0, count) * (1 + Repeat);
                }
            }

            // For SNE+, the HAR data is parsed once and the same MiniHarLog is attached to every
            // test. If parsing fails, the method returns without starting any pool.
            if (monitorType == AvailableMonitorType.EmulatedPlus)
            {
                miniHarLog = CreateMiniHarLog(postData);
                // This should only happen if data was invalid
                if (miniHarLog == null)
                {
                    return;
                }
            }

            for (i = 0; i <= Repeat; i++)
            {
                // The loop condition guarantees one pass for a special test even when the URL list
                // is empty. Plain tests get one pass per URL.
                for (int urlIndex = 0; (urlIndex < count) || (isSpecialTest && (urlIndex == 0)); urlIndex++)
                {
                    test = new SyntheticNodeTest();
                    // Only plain tests get a URL, the Url test type and the http_method verb.
                    // Special tests keep the test type set below, or the default.
                    if (!isSpecialTest)
                    {
                        test.Url = urls[urlIndex];
                        test.TestTypeId = (byte)AvailableTestTypeType.Url;
                        test.HttpMethodTypeId = httpMethodTypeId;
                    }
                    else
                    {
                        if (isHtmlContentTest)
                        {
                            test.TestTypeId = (byte)AvailableTestTypeType.Content;
                        }
                        else if (isTransactionalTest || isWebSocketTest || (miniHarLog.CountSteps > 1))
                        {
                            test.TestTypeId = (byte)AvailableTestTypeType.Transaction;
                        }
                    }
                    // HTML-content tests carry no authentication settings. Every other kind takes
                    // the shared credentials.
                    if (!isHtmlContentTest)
                    {
                        test.AuthenticationMethodTypeId = (byte)authMethodType;
                        test.AuthenticationUserName = authUsername;
                        test.AuthenticationPasswordOverride = authPassword;
                    }
                    test.IsAsync = isAsync;
                    test.IsMivoRia = isMivoRia;
                    test.IsManualTest = true;
                    test.MonitorTypeBitFlags = monitorTypeBitFlags;
                    test.TestBitFlags = testFlags;
                    if (DoCollectCookies)
                    {
                        test.SetTestFlag(AvailableTestFlag.CollectCookieData, true);
                    }
                    if (DebugOnError)
                    {
                        test.SetTestFlag(AvailableTestFlag.DebugOnError, true);
                    }
                    if (DebugOnErrorFirstChild)
                    {
                        test.SetTestFlag(AvailableTestFlag.DebugOnErrorFirstChild, true);
                    }
                    if (VerifyOnError)
                    {
                        test.SetTestFlag(AvailableTestFlag.VerifyOnError, true);
                    }
                    // A test carries either the raw post data or the parsed MiniHarLog, never
                    // both.
                    if (miniHarLog == null)
                    {
                        test.RequestPostData = postData;
                    }
                    else
                    {
                        test.MiniHarLogObject = miniHarLog;
                    }
                    test.PingAttempts = pingAttempts;
                    test.PingBufferSize = pingBufferSize;
                    test.PingOverride = pingOverride;
                    test.RequestPostDataFormatType = postDataFormat;
                    test.ApiPostUrlRealTimeFormatType = apiFormat;
                    test.MaxStepRuntimeSecOverride = maxTestTimeSecOverride;

                    ApplyAlerts(test);
                    PrepareTestForApi(test, apiUrl);
                    test.AddCustomTestDataElements(listCustomElements);

                    // Headers are added after custom data and before ApplyMacros. The API headers
                    // are re-parsed for each test.
                    test.AddRequestHeaders(headers);
                    test.ApplyMacros(_utcNow, 0);
                    test.ListApiRealTimeSummaryRequestHeaders = GetRequestHeaders(ApiRequestHeaders);

                    if (null != _nonBrowserMonitorJobPool)
                    {
                        _nonBrowserMonitorJobPool.Enqueue(test);
                    }
                    else
                    {
                        emulatedWinHttpJobPool.Enqueue(test);
                    }
                }
            }

            StartStopJobPool(emulatedWinHttpJobPool);
        }

        /// <summary>
        /// Queues tests for the single-object queue's monitor types other than SingleObject itself,
        /// such as ping and port types. Tests fetched by ID go first, then one test per URL per
        /// repetition. The pool then runs to completion.
        /// </summary>
        private void RunPing(string[] urls)
        {
            SyntheticNodeTest test;
            bool isMivoRia = IsMivoRia;
            int count = urls.Length;
            SingleObjectWinHttpJobPool singleObjectWinHttpJobPool = (_nonBrowserMonitorJobPool != null) ? null : (SingleObjectWinHttpJobPool.Instance ?? SingleObjectWinHttpJobPool.Init());
            byte monitorTypeId = (byte)this.Monitor;
            long monitorTypeBitFlags = MonitorTypeBitFlags;
            string postData = PostData;
            string pingOverride = PingOverride;
            int i;
            int Repeat = this.Repeat;
            long testFlags = this.TestFlags;
            AvailableApiPostFormatType apiFormat = this.ApiFormat;
            string apiUrl = this.GetApiUrl();
            AvailableTextFormatType postDataFormat = PostDataFormat;
            short pingAttempts = this.PingAttempts;
            short pingBufferSize = this.PingBufferSize;
            short maxTestTimeSecOverride = this.MaxTestTimeSecOverride;
            // The certificate is loaded and checked once, up front. Every URL test gets the same
            // certificate data, or null.
            byte[] certData = GetCertificateData();
            if (GetTestsFromScheduleServer(AvailableMonitorType.Ping))
            {
                if (null != _nonBrowserMonitorJobPool)
                {
                    _nonBrowserMonitorJobPool.MaxQueueSize = (_listSyntheticNodeTests.Count + count) * (1 + Repeat);
                }
                else
                {
                    singleObjectWinHttpJobPool.MaxQueueSize = (_listSyntheticNodeTests.Count + count) * (1 + Repeat);
                }
                for (i = 0; i <= Repeat; i++)
                {
                    foreach (SyntheticNodeTest test2 in _listSyntheticNodeTests)
                    {
                        if (null != _nonBrowserMonitorJobPool)
                        {
                            _nonBrowserMonitorJobPool.Enqueue(test2);
                        }
                        else
                        {
                            singleObjectWinHttpJobPool.Enqueue(test2);
                        }
                    }
                }
            }
            else
            {
                if (null != _nonBrowserMonitorJobPool)
                {
                    _nonBrowserMonitorJobPool.MaxQueueSize = (count) * (1 + Repeat);
                }
                else
                {
                    singleObjectWinHttpJobPool.MaxQueueSize = (count) * (1 + Repeat);
                }
            }

            for (i = 0; i <= Repeat; i++)
            {
                for (int urlIndex = 0; urlIndex < count; urlIndex++)
                {
                    test = new SyntheticNodeTest();
                    test.Url = urls[urlIndex];
                    test.IsMivoRia = isMivoRia;
                    test.IsManualTest = true;
                    test.MonitorTypeBitFlags = monitorTypeBitFlags;
                    test.TestBitFlags = testFlags;
                    test.RequestPostData = postData;
                    test.RequestPostDataFormatType = postDataFormat;
                    test.PingAttempts = pingAttempts;
                    test.PingBufferSize = pingBufferSize;
                    test.PingOverride = pingOverride;
                    test.ApiPostUrlRealTimeFormatType = apiFormat;
                    test.MaxStepRuntimeSecOverride = maxTestTimeSecOverride;
                    test.ListApiRealTimeSummaryRequestHeaders = GetRequestHeaders(ApiRequestHeaders);
                    // The same certData array is assigned to every test built in this loop.
                    test.CertificateData = certData;
                    if (DebugOnError)
                    {
                        test.SetTestFlag(AvailableTestFlag.DebugOnError, true);
                    }
                    if (VerifyOnError)
                    {
                        test.SetTestFlag(AvailableTestFlag.VerifyOnError, true);
                    }
                    ApplyAlerts(test);
                    PrepareTestForApi(test, apiUrl);
                    test.ApplyMacros(_utcNow, 0);
                    if (null != _nonBrowserMonitorJobPool)
                    {
                        _nonBrowserMonitorJobPool.Enqueue(test);
                    }
                    else
                    {
                        singleObjectWinHttpJobPool.Enqueue(test);
                    }
                }
            }

            StartStopJobPool(singleObjectWinHttpJobPool);
        }

        /// <summary>
        /// Queues tests for the trace-route queue. Tests fetched by ID go first, then one test per
        /// URL per repetition, with credentials, FTP settings and post data copied onto each. The
        /// pool then runs to completion.
        /// </summary>
        private void RunTraceRoute(string[] urls)
        {
            SyntheticNodeTest test;
            bool isMivoRia = IsMivoRia;
            byte monitorTypeId = (byte)this.Monitor;
            long monitorTypeBitFlags = MonitorTypeBitFlags;
            int count = urls.Length;
            TraceRouteTestJobPool traceRouteTestJobPool = (null != _nonBrowserMonitorJobPool) ? null : (TraceRouteTestJobPool.Instance ?? TraceRouteTestJobPool.Init());

            int ftpTestBitFlags = this.FtpTestBitFlags;
            // For SFTP the two lowest FTP bits are cleared; the ftp_flags description lists them
            // as PasvActive and PasvPassive. For example, ftp_flags=7 becomes 4.
            if (this.IsSftpTest)
            {
                ftpTestBitFlags &= ~3;
            }
            int ftpTestUploadFileSize = this.FtpTestUploadFileSize;
            string authUsername = this.AuthUsername;
            string authPassword = this.AuthPassword;
            byte authMethodTypeId = (byte)this.AuthMethodType;
            string postData = this.PostData;
            string pingOverride = this.PingOverride;
            int i;
            int Repeat = this.Repeat;
            long testFlags = this.TestFlags;
            AvailableApiPostFormatType apiFormat = this.ApiFormat;
            string apiUrl = this.GetApiUrl();
            short pingAttempts = this.PingAttempts;
            short pingBufferSize = this.PingBufferSize;
            short maxTestTimeSecOverride = this.MaxTestTimeSecOverride;

            if (GetTestsFromScheduleServer(AvailableMonitorType.TraceRoute))
            {
                if (null != _nonBrowserMonitorJobPool)
                {
                    _nonBrowserMonitorJobPool.MaxQueueSize = (_listSyntheticNodeTests.Count + count) * (1 + Repeat);
                }
                else
                {
                    traceRouteTestJobPool.MaxQueueSize = (_listSyntheticNodeTests.Count + count) * (1 + Repeat);
                }

                for (i = 0; i <= Repeat; i++)
                {
                    foreach (SyntheticNodeTest test2 in _listSyntheticNodeTests)
                    {
                        if (null != _nonBrowserMonitorJobPool)
                        {
                            _nonBrowserMonitorJobPool.Enqueue(test2);
                        }
                        else
                        {
                            traceRouteTestJobPool.Enqueue(test2);
                        }
                    }
                }
            }
            else
            {
                if (null != _nonBrowserMonitorJobPool)
                {
                    _nonBrowserMonitorJobPool.MaxQueueSize = (count) * (1 + Repeat);
                }
                else
                {
                    traceRouteTestJobPool.MaxQueueSize = (count) * (1 + Repeat);
                }
            }

            for (i = 0; i <= Repeat; i++)
            {
                for (int urlIndex = 0; urlIndex < count; urlIndex++)
                {
                    test = new SyntheticNodeTest();
                    test.Url = urls[urlIndex];
                    test.IsMivoRia = isMivoRia;
                    test.IsManualTest = true;
                    test.MonitorTypeBitFlags = monitorTypeBitFlags;
                    test.TestBitFlags = testFlags;
                    test.AuthenticationMethodTypeId = authMethodTypeId;
                    test.AuthenticationUserName = authUsername;
                    test.AuthenticationPasswordOverride = authPassword;
                    test.FtpTestBitFlags = ftpTestBitFlags;
                    test.FtpTestUploadFileSize = ftpTestUploadFileSize;
                    test.RequestPostData = postData;
                    test.PingAttempts = pingAttempts;
                    test.PingBufferSize = pingBufferSize;
                    test.PingOverride = pingOverride;
                    test.ApiPostUrlRealTimeFormatType = apiFormat;
                    test.MaxStepRuntimeSecOverride = maxTestTimeSecOverride;
                    test.ListApiRealTimeSummaryRequestHeaders = GetRequestHeaders(ApiRequestHeaders);

                    if (DebugOnError)
                    {
                        test.SetTestFlag(AvailableTestFlag.DebugOnError, true);
                    }
                    if (VerifyOnError)
                    {
                        test.SetTestFlag(AvailableTestFlag.VerifyOnError, true);
                    }
                    ApplyAlerts(test);
                    PrepareTestForApi(test, apiUrl);
                    test.ApplyMacros(_utcNow, 0);
                    if (null != _nonBrowserMonitorJobPool)
                    {
                        _nonBrowserMonitorJobPool.Enqueue(test);
                    }
                    else
                    {
                        traceRouteTestJobPool.Enqueue(test);
                    }
                }
            }

            StartStopJobPool(traceRouteTestJobPool);
        }

        /// <summary>
        /// Queues tests for the DNS queue, which Run also uses for DnsExperience. Each test gets
        /// the DNS query type, additional configuration data and any certificate data. Tests
        /// fetched by ID go first, and the pool then runs to completion.
        /// </summary>
        private void RunDnsTrace(string[] urls)
        {
            SyntheticNodeTest test;
            bool isMivoRia = IsMivoRia;
            int count = urls.Length;
            DnsTraceTestJobPool dnsTraceTestJobPool = (null != _nonBrowserMonitorJobPool) ? null : (DnsTraceTestJobPool.Instance ?? DnsTraceTestJobPool.Init());
            int ftpTestBitFlags = this.FtpTestBitFlags;
            byte monitorTypeId = (byte)this.Monitor;
            long monitorTypeBitFlags = MonitorTypeBitFlags;
            string authUsername = this.AuthUsername;
            string authPassword = this.AuthPassword;
            byte authMethodTypeId = (byte)this.AuthMethodType;
            string postData = this.PostData;
            string pingOverride = this.PingOverride;
            int i;
            int Repeat = this.Repeat;
            long testFlags = this.TestFlags;
            ushort dnsTestSubtype = this.DnsQueryTypeId;
            AvailableApiPostFormatType apiFormat = this.ApiFormat;
            string apiUrl = this.GetApiUrl();
            // add_config is passed through unchanged to every test built here.
            string additionalConfigurationData = AdditionalConfigurationData;
            short pingAttempts = this.PingAttempts;
            short pingBufferSize = this.PingBufferSize;
            short maxTestTimeSecOverride = this.MaxTestTimeSecOverride;
            byte[] certData = GetCertificateData();

            if (GetTestsFromScheduleServer(AvailableMonitorType.DnsTraversal))
            {
                if (null != _nonBrowserMonitorJobPool)
                {
                    _nonBrowserMonitorJobPool.MaxQueueSize = (_listSyntheticNodeTests.Count + count) * (1 + Repeat);
                }
                else
                {
                    dnsTraceTestJobPool.MaxQueueSize = (_listSyntheticNodeTests.Count + count) * (1 + Repeat);
                }
                for (i = 0; i <= Repeat; i++)
                {
                    foreach (SyntheticNodeTest test2 in _listSyntheticNodeTests)
                    {
                        if (null != _nonBrowserMonitorJobPool)
                        {
                            _nonBrowserMonitorJobPool.Enqueue(test2);
                        }
                        else
                        {
                            dnsTraceTestJobPool.Enqueue(test2);
                        }
                    }
                }
            }
            else
            {
                if (null != _nonBrowserMonitorJobPool)
                {
                    _nonBrowserMonitorJobPool.MaxQueueSize = (count) * (1 + Repeat);
                }
                else
                {
                    dnsTraceTestJobPool.MaxQueueSize = (count) * (1 + Repeat);
                }
            }

            for (i = 0; i <= Repeat; i++)
            {
                for (int urlIndex = 0; urlIndex < count; urlIndex++)
                {
                    test = new SyntheticNodeTest();
                    test.Url = urls[urlIndex];
                    test.IsMivoRia = isMivoRia;
                    test.IsManualTest = true;
                    test.MonitorTypeBitFlags = monitorTypeBitFlags;
                    test.TestBitFlags = testFlags;
                    test.AuthenticationMethodTypeId = authMethodTypeId;
                    test.AuthenticationUserName = authUsername;
                    test.AuthenticationPasswordOverride = authPassword;
                    test.FtpTestBitFlags = ftpTestBitFlags;
                    test.RequestPostData = postData;
                    test.AdditionalConfigurationData = additionalConfigurationData;
                    test.PingAttempts = pingAttempts;
                    test.PingBufferSize = pingBufferSize;
                    test.PingOverride = pingOverride;
                    test.DnsQueryTypeId = dnsTestSubtype;
                    test.ApiPostUrlRealTimeFormatType = apiFormat;
                    test.MaxStepRuntimeSecOverride = maxTestTimeSecOverride;
                    test.ListApiRealTimeSummaryRequestHeaders = GetRequestHeaders(ApiRequestHeaders);
                    test.CertificateData = certData;

                    // Every URL-built test here gets TestId 1.
                    test.TestId = 1;

                    if (DebugOnError)
                    {
                        test.SetTestFlag(AvailableTestFlag.DebugOnError, true);
                    }
                    if (VerifyOnError)
                    {
                        test.SetTestFlag(AvailableTestFlag.VerifyOnError, true);
                    }
                    ApplyAlerts(test);
                    PrepareTestForApi(test, apiUrl);
                    test.ApplyMacros(_utcNow, 0);
                    if (null != _nonBrowserMonitorJobPool)
                    {
                        _nonBrowserMonitorJobPool.Enqueue(test);
                    }
                    else
                    {
                        dnsTraceTestJobPool.Enqueue(test);
                    }
                }
            }

            StartStopJobPool(dnsTraceTestJobPool);
        }

        /// <summary>
        /// Adds the optional alerts to a test, all at the same alert_trigger_level. The
        /// page-failure alert is added whenever alert_page_failure is set. The host-failure alert
        /// also needs one of the test's monitor bits to be an emulated type.
        /// </summary>
        private void ApplyAlerts(SyntheticNodeTest test)
        {
            AvailableAlertTriggerLevel alertTriggerLevel = this.AlertTriggerLevel;
            if (AlertPageFailure)
            {
                ApplyAlert(test, AvailableAlertType.Emulated, AvailableAlertSubtype.EmulatedResult, alertTriggerLevel, AvailableOperatorType.Equality, null, null, null);
            }
            // The check uses the test's own MonitorTypeBitFlags, so it must run after those flags
            // are assigned.
            if (AlertHostFailure && (SyntheticNodeUtility.AreAnyMonitorTypeBitFlagsTargeted(test.MonitorTypeBitFlags, SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticEmulated)))
            {
                ApplyAlert(test, AvailableAlertType.PingNonBrowserResult, AvailableAlertSubtype.NonBrowserSuccessRate, alertTriggerLevel, AvailableOperatorType.Equality, null, null, null);
            }
        }

        /// <summary>
        /// Creates one alert group item with equality as the operator and no range or regex. It is
        /// appended to the test with the next free index.
        /// </summary>
        private static void ApplyAlert(SyntheticNodeTest test, AvailableAlertType alertType, AvailableAlertSubtype alertSubtype, AvailableAlertTriggerLevel alertTriggerLevel, AvailableOperatorType operatorType, float? triggerRangeStart, float? triggerRangeEnd, string triggerRegexMatch)
        {
            // The index continues from the test's existing items. A test that already has one item
            // gets index 2.
            int indexAlert = test.CountAlertGroupItems + 1;
            FeederAlertGroupItem alertGroupItem = new FeederAlertGroupItem(indexAlert);
            alertGroupItem.AlertTypeId = (byte)alertType;
            alertGroupItem.AlertSubtypeId = (ushort)(byte)alertSubtype;
            alertGroupItem.AlertTriggerLevelId = (byte)alertTriggerLevel;
            alertGroupItem.TriggerOperatorTypeId = (byte)operatorType;
            alertGroupItem.TriggerRangeStart = triggerRangeStart;
            alertGroupItem.TriggerRangeEnd = triggerRangeEnd;
            alertGroupItem.TriggerRegexMatch = triggerRegexMatch;
            test.AddAlertGroupItem(alertGroupItem);
        }

        /// <summary>
        /// Fetches the tests for TestIds from a schedule-server job and returns true if any
        /// arrived. The requests run synchronously on this thread, and job_OnValidWebResponse
        /// collects the results into _listSyntheticNodeTests.
        /// </summary>
        private bool GetTestsFromScheduleServer(AvailableMonitorType monitorType)
        {
            _listSyntheticNodeTests.Clear();
            long[] testIds = this.TestIds;
            if (null != testIds)
            {
                BaseScheduleServerRequestJob jobScheduleServerRequest = null;
                // In enterprise mode, the job created in Run is reused for every monitor type.
                if (NonBrowserScheduleServerRequestJob.IsActive && this.IsEnterprise)
                {
                    jobScheduleServerRequest = _nonBrowserScheduleServerRequestJob;
                }
                else
                {
                    // Otherwise a request job is chosen by queue type. A queue with no case here
                    // leaves the job null, and the method then returns false.
                    switch (SyntheticNodeUtility.GetMonitorTypeQueue(monitorType))
                    {
                        case AvailableMonitorType.Emulated:
                            jobScheduleServerRequest = EmulatedScheduleServerRequestJob.Init();
                            break;
                        case AvailableMonitorType.SingleObject:
                            jobScheduleServerRequest = SingleObjectScheduleServerRequestJob.Init();
                            break;
                        case AvailableMonitorType.TraceRoute:
                            jobScheduleServerRequest = TraceRouteScheduleServerRequestJob.Init();
                            break;
                        case AvailableMonitorType.DnsTraversal:
                            jobScheduleServerRequest = DnsTraceScheduleServerRequestJob.Init();
                            break;
                    }
                }
                if (null != jobScheduleServerRequest)
                {
                    // The handler is attached before any request, so every valid response,
                    // including one from the first test ID, reaches the list.
                    jobScheduleServerRequest.OnValidWebResponse += new EventHandler<ScheduleServerRequestJobEventArgs>(job_OnValidWebResponse);
                    foreach (long testId in testIds)
                    {
                        jobScheduleServerRequest.MakeRequest(testId, true);
                        jobScheduleServerRequest.DoWork();
                    }
                }
            }
            // True only when at least one test was collected; an empty or null TestIds gives
            // false.
            return (0 < _listSyntheticNodeTests.Count);
        }

        /// <summary>
        /// Adds every test in a valid response to _listSyntheticNodeTests. A null list adds
        /// nothing.
        /// </summary>
        private void job_OnValidWebResponse(object sender, ScheduleServerRequestJobEventArgs e)
        {
            IList<SyntheticNodeTest> listTests = e.ListTests;
            SyntheticNodeTest test;
            byte monitorTypeId = (byte)Monitor;
            long monitorBitTypeBitFlags = this.MonitorTypeBitFlags;
            int count = (null != listTests) ? listTests.Count : 0;
            for (int i = 0; i < count; i++)
            {
                test = listTests[i];
                // Each fetched test's monitor bits are replaced with the command-line value,
                // including any ping-always or trace-route-always bits, so it runs with this run's
                // monitor selection.
                test.MonitorTypeBitFlags = monitorBitTypeBitFlags;
                _listSyntheticNodeTests.Add(test);
            }
        }

        /// <summary>
        /// Parses header lines into request-header objects by loading them into a scratch
        /// SyntheticNodeTest and returning its header list. Returns null for a null or empty array.
        /// </summary>
        private List<FeederAssociatedRequestHeaderFlyweight> GetRequestHeaders(string[] apiRequestHeaders)
        {
            if (apiRequestHeaders == null || apiRequestHeaders.Length == 0)
            {
                return null;
            }

            string headers = string.Join("\n", apiRequestHeaders);
            SyntheticNodeTest test = new SyntheticNodeTest();
            // The lines are joined with LF so AddRequestHeaders receives a single block, as
            // RequestHeadersString does.
            test.AddRequestHeaders(headers);

            return test.ListRequestHeaders;
        }
    }
}
