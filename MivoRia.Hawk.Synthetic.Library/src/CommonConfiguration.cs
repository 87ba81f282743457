/*
 * Holds process-wide settings for the synthetic node as static fields and properties, each
 * starting at a hard-coded default. AddParameters registers every setting with a
 * ConfigParameterContainer and attaches a handler that copies the value into its static member
 * whenever the container sets it. Three separate steps then act on the stored values: Init chooses
 * and installs the HTTP proxy and its credentials, InitGatewayServerOverrides points the Core
 * server URLs at a gateway, and InitializeMemoryChecks turns memory percentages into byte
 * thresholds. Each of these reads whatever the handlers have stored by then, so running one before
 * the values are loaded gives results built from the defaults. One lock object guards the
 * application directory and the three memory thresholds; the other statics are read and written
 * without it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Synthetic.Library.Proxy;
using Mivoria.Hawk.Agent.Common.Models;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Every member is static, so a value stored by any handler or init step is seen by every
    /// reader in the process.
    /// </summary>
    public static class CommonConfiguration
    {
        /// <summary>
        /// Used only as a prefix in log text inside InitHttpProxyAndCredentials; the other log
        /// lines spell the class name out in full.
        /// </summary>
        private const string ClassName = "CommonConfiguration";

        #region Global Settings

        /// <summary>
        /// Name of the secured store that InitHttpProxyAndCredentials reads legacy proxy
        /// credentials from. It is also spliced into the user name and password descriptions and
        /// into the log text, so renaming it changes all three.
        /// </summary>
        private const string HttpProxyCredentialsSecurityStore = "HttpProxy";

        /// <summary>
        /// ApplicationDirectory searches the configured path for this text with a case-insensitive
        /// match to build an alternative path that has " (x86)" after it.
        /// </summary>
        internal const string ProgramFilesDirectory = @"Program Files";

        #endregion

        #region Parameter Definitions

        /// <summary>
        /// Prefix shared by the gateway and proxy parameter names. For example the host parameter
        /// becomes "CommonHttpProxyServerHost", the exact name that the port description quotes
        /// literally, so the two must be changed together.
        /// </summary>
        private const string ParamRootName = "Common";

        private const string ParameterGatewayServerBaseUrl = ParamRootName + "GatewayServerBaseUrl";
        private const string ParameterGatewayServerBaseUrlDescription = "If specified, this is the base URL (i.e. without path or query string) to the Mivoria Agent 2.0 " +
                                                                        "Communications Engine acting as a Gateway Server for all internal communications traffic to Mivoria's Core " +
                                                                        "servers. All Core server URLs will be rewritten using this Gateway Server base URL. Note that overriding of the " +
                                                                        "Core servers via the dynamic config data will be disabled when this setting is enabled. Also note that this " +
                                                                        "config setting can be also supplied as an environment variable or registry value to enable persistent between Agent software updates.";
        /// <summary>
        /// The string default handed to ConfigParameter and the Uri default below are both null, so
        /// the gateway stays off until a value is set and validated.
        /// </summary>
        private const string ParameterGatewayServerBaseUrlDefault     = (string)null;
        private static readonly Uri ParameterGatewayServerBaseUrlDefaultUrl = null;

        private const string ParameterHttpProxyServerAuthPassword = ParamRootName + "HttpProxyServerAuthPassword";
        private const string ParameterHttpProxyServerAuthPasswordDescription = "If supplied, the password supplied to the specified authenticating proxy server during authentication " +
                                                                               "challenges with HTTP and HTTPS traffic. This parameter is only valid if the \"" +
                                                                               ParameterHttpProxyServerHost + "\" parameter has been specified. This parameter will also override HTTP proxy credentials " +
                                                                               "supplied in secured \"" + HttpProxyCredentialsSecurityStore + "\" file or registry store and " +
                                                                               "should only be done for testing purposes.";
        private const string ParameterHttpProxyServerAuthPasswordDefault = (string)null;

        private const string ParameterHttpProxyServerAuthUserName = ParamRootName + "HttpProxyServerAuthUserName";
        private const string ParameterHttpProxyServerAuthUserNameDescription = "If supplied, the username supplied to the specified authenticating proxy server during authentication " +
                                                                               "challenges with HTTP and HTTPS traffic. This parameter is only valid if the \"" +
                                                                               ParameterHttpProxyServerHost + "\" parameter has been specified. This parameter will also override HTTP proxy credentials " +
                                                                               "supplied in secured \"" + HttpProxyCredentialsSecurityStore + "\" file or registry store and " +
                                                                               "should only be done for testing purposes.";
        private const string ParameterHttpProxyServerAuthUserNameDefault = (string)null;

        private const string ParameterHttpProxyServerHost = ParamRootName + "HttpProxyServerHost";
        private const string ParameterHttpProxyServerHostDescription = "If supplied, specifies the hostname of the proxy server to direct all HTTP and HTTPS traffic through.";
        private const string ParameterHttpProxyServerHostDefault = (string)null;

        private const string ParameterHttpProxyServerHostPort = ParamRootName + "HttpProxyServerHostPort";
        private const string ParameterHttpProxyServerHostPortDescription = "Specifies the proxy server's port to use when directing HTTP and HTTPS traffic to the proxy server. " +
                                                                           "This setting is only valid if the \"CommonHttpProxyServerHost\" parameter has been specified. The " +
                                                                           "default port value is the same as the default port used by Windows Internet Options(80). " +
                                                                           "Set to 0 to not specify a port and allow the default port for the scheme to be used.";
        /// <summary>
        /// DefaultInt of these limits is also the starting value of HttpProxyServerPort, so the
        /// port is 80 even when the parameter is never set.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterHttpProxyServerHostPortLimits =
            new ConfigParameterIntegerLimits(defaultValue: 80, minIntValue: 0, maxIntValue: 65535);

        private const string ParameterProxyUseHarmonySettingsFile = ParamRootName +
                                                                    "ProxyUseHarmonySettingsFile";
        private const string ParameterProxyUseHarmonySettingsFileDescription =
            "When enabled, loads configurations from Harmony settings files for settings like Proxy. " +
            "Useful for OnPrem typically." +
            "This configuration affects test like SNO/SNE/Chrome/FTP.";
        /// <summary>
        /// Defaults to true, so unless this is turned off InitHttpProxyAndCredentials takes the
        /// settings-file branch, and the legacy host and port are not used to build the proxy; only
        /// the legacy credentials can still flow into the merge there.
        /// </summary>
        private const bool   ParameterProxyUseHarmonySettingsFileDefault     = true;

        /// <summary>
        /// Unlike the names above, the four scheduler polling names carry no prefix. Each has its
        /// own limits object with a default of 20 seconds and a range of 1 to 60, so a value of 0
        /// is rejected by the limits rather than meaning "disabled".
        /// </summary>
        private const string ParameterDnsTraceScheduleServerRequestJobRunFreqSec =
            "DnsTraceScheduleServerRequestJobRunFreqSec";
        private const string ParameterDnsTraceScheduleServerRequestJobRunFreqSecDescription =
            "Indicates the polling frequency in seconds that this job should query for tests from the scheduler.";
        private static readonly ConfigParameterIntegerLimits
            ParameterDnsTraceScheduleServerRequestJobRunFreqSecLimits =
                new ConfigParameterIntegerLimits(
                    defaultValue: 20, minIntValue: 1, maxIntValue: 60);

        private const string ParameterEmulatedScheduleServerRequestJobRunFreqSec =
                "EmulatedScheduleServerRequestJobRunFreqSec";
        private const string ParameterEmulatedScheduleServerRequestJobRunFreqSecDescription =
            "Indicates the polling frequency in seconds that this job should query for tests from the scheduler.";
        private static readonly ConfigParameterIntegerLimits
            ParameterEmulatedScheduleServerRequestJobRunFreqSecLimits =
                new ConfigParameterIntegerLimits(
                    defaultValue: 20, minIntValue: 1, maxIntValue: 60);

        private const string ParameterSingleObjectScheduleServerRequestJobRunFreqSec =
            "SingleObjectScheduleServerRequestJobRunFreqSec";
        private const string ParameterSingleObjectScheduleServerRequestJobRunFreqSecDescription =
            "Indicates the polling frequency in seconds that this job should query for tests from the scheduler.";
        private static readonly ConfigParameterIntegerLimits
            ParameterSingleObjectScheduleServerRequestJobRunFreqSecLimits =
                new ConfigParameterIntegerLimits(
                    defaultValue: 20, minIntValue: 1, maxIntValue: 60);

        private const string ParameterTraceRouteScheduleServerRequestJobRunFreqSec =
                    "TraceRouteScheduleServerRequestJobRunFreqSec";
        private const string ParameterTraceRouteScheduleServerRequestJobRunFreqSecDescription =
            "Indicates the polling frequency in seconds that this job should query for tests from the scheduler.";
        private static readonly ConfigParameterIntegerLimits
            ParameterTraceRouteScheduleServerRequestJobRunFreqSecLimits =
                new ConfigParameterIntegerLimits(
                    defaultValue: 20, minIntValue: 1, maxIntValue: 60);

        /// <summary>
        /// The default below is also the starting value of _applicationDirectory. It contains no
        /// "Program Files" segment, so the x86 rewrite in ApplicationDirectory never applies to the
        /// default path.
        /// </summary>
        private const string ParameterApplicationDirectory = "ApplicationDirectory";
        private const string ParameterApplicationDirectoryDescription =
            "Specifies the directory in which the browser executable resides.";
        private const string ParameterApplicationDirectoryDefault =
            @"/opt/meldalor/hawk/syntheticnode/service";

        /// <summary>
        /// Prefix for the browser manager parameters, giving for example "ManagerJobMaxProcesses",
        /// the name that the per-processor description quotes.
        /// </summary>
        private const string BrowserParamPrefix = "ManagerJob";

        private const string ParameterMaxManagerJobStatsCacheSize     = BrowserParamPrefix + "MaxStatsCacheSize";
        private const string ParameterMaxManagerJobStatsCacheSizeDescription =
            "Specifies the max-#-of-chrome-manager-job-stats to cache in memory.";
        /// <summary>
        /// Default 1000 cached entries, held between 100 and 10000 by the limits.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxManagerJobStatsCacheSizeLimits =
            new ConfigParameterIntegerLimits(defaultValue: 1000, minIntValue: 100, maxIntValue: 10000);

        private const string ParameterMaxProcesses = BrowserParamPrefix + "MaxProcesses";
        private const string ParameterMaxProcessesDescription =
            "Specifies the max-#-of-browse instances that can run at a given time.";
        /// <summary>
        /// Internal rather than private, so code elsewhere in this assembly can read these limits
        /// as well as the handler here. A value of 0 is allowed by the range.
        /// </summary>
        internal static readonly ConfigParameterIntegerLimits
            ParameterMaxProcessesLimits = new ConfigParameterIntegerLimits(defaultValue: 1, minIntValue: 0, maxIntValue: 32);

        private const string ParameterMaxInstancesPerProcessorPct =
                    BrowserParamPrefix + "MaxInstancesPerProcessorPct";
        private const string ParameterMaxInstancesPerProcessorPctDescription =
            "Specifies the max-#-of-instances per CPU via a percentage.  The actual max-#-of-instances is the lesser " +
            "of this factor (in hundredths, multiplied by the #-of-CPUs) and the 'ManagerJobMaxProcesses' setting.";
        /// <summary>
        /// Only the percentage is stored here, in the range 25 to 100 with a default of 75; the
        /// lesser-of calculation that the description names is not done in this class.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxInstancesPerProcessorPctLimits =
            new ConfigParameterIntegerLimits(defaultValue: 75, minIntValue: 25, maxIntValue: 100);

        private const string ParameterCpuInactivityTrigger = BrowserParamPrefix + "CpuInactivityTrigger";
        private const string ParameterCpuInactivityTriggerDescription =
            "Specifies the CPU inactivity-trigger point (at the instance level) that can cause the browser instance to get restarted.  " +
            "This value is expressed in hundredths of a percent.";
        /// <summary>
        /// The integer range 0 to 100 becomes a fraction from 0.0 to 1.0 once the handler divides
        /// it by 100.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterCpuInactivityTriggerLimits =
            new ConfigParameterIntegerLimits(defaultValue: 5, minIntValue: 0, maxIntValue: 100);

        private const string ParameterMaxCpuUsageInstance = BrowserParamPrefix + "MaxCpuUsageInstance";
        private const string ParameterMaxCpuUsageInstanceDescription =
            "Specifies the max-allowable-instance-CPU usage, whereby if this percentage is exceeded, enough consecutive times (via the 'MinConsecutiveCpuTriggersInstanceForShutdown' setting), it will trigger a shutdown of one or more instances of the browser.";
        /// <summary>
        /// Per-instance CPU limit in whole percent, from 5 to 95 with a default of 70.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxCpuUsageInstanceLimits =
            new ConfigParameterIntegerLimits(defaultValue: 70, minIntValue: 5, maxIntValue: 95);

        private const string ParameterMaxCpuUsageTotal = BrowserParamPrefix + "MaxCpuUsageTotal";
        private const string ParameterMaxCpuUsageTotalDescription =
            "Specifies the max-allowable-total-CPU usage (across all instances), whereby if this percentage is exceeded, enough " +
            "consecutive times (via the 'MinConsecutiveCpuTriggersTotalForShutdown' setting), it will trigger a shutdown of one or more instances of the browser.";
        /// <summary>
        /// Total CPU limit in whole percent, from 20 to 95 with a default of 75.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxCpuUsageTotalLimits =
            new ConfigParameterIntegerLimits(defaultValue: 75, minIntValue: 20, maxIntValue: 95);

        private const string ParameterMaxMemoryUsagePerInstance = BrowserParamPrefix + "MaxMemoryUsagePerInstance";
        private const string ParameterMaxMemoryUsagePerInstanceDescription =
            "Specifies the max-#-of-bytes an instance of the browser can run before a restart will occur upon it.";
        /// <summary>
        /// Byte counts up to 1,500,000,000 fit in an int, whose maximum is 2,147,483,647, which is
        /// why the handler can read this value with ValueInt.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxMemoryUsagePerInstanceLimits =
            new ConfigParameterIntegerLimits(
                defaultValue: 750000000, minIntValue: 100000000, maxIntValue: 1500000000);

        private const string ParameterMaxPctOfMemoryCapacity = BrowserParamPrefix + "MaxPctOfMemoryCapacity";
        private const string ParameterMaxPctOfMemoryCapacityDescription =
            "Specifies the max-%-of-memory-capacity that all the instances of the browser can run before shutdowns can occur.";
        /// <summary>
        /// The range 10 to 75 caps the computed maximum at three quarters of physical memory;
        /// InitializeMemoryChecks divides this value by 100.0.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits
            ParameterMaxPctOfMemoryCapacityLimits = new ConfigParameterIntegerLimits(defaultValue: 50, minIntValue: 10, maxIntValue: 75);

        private const string ParameterMinIExploreTotalMemoryUsagePctToForceKill = BrowserParamPrefix +
            "MinIExploreTotalMemoryUsagePctToForceKill";
        private const string ParameterMinIExploreTotalMemoryUsagePctToForceKillDescription =
            "Specifies the min-%-of-memory-usage taken up by 'iexplore' processes, to " +
            "force the killing of " +
            "the highest memory consuming 'iexplore' processes.  This is done because sometimes 'iexplore' instances get lauched by the SNB instances, and they can consume a lot of memory, which can impact the perforance of the synthetic-jobs on the machine.";
        /// <summary>
        /// A value of 0 is allowed and gives a kill threshold of 0 bytes in InitializeMemoryChecks.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits
            ParameterMinIExploreTotalMemoryUsagePctToForceKillLimits =
                new ConfigParameterIntegerLimits(defaultValue: 5, minIntValue: 0, maxIntValue: 50);

        private const string ParameterPctOfMaxMemoryUsageToPreventStartup =
            BrowserParamPrefix + "PctOfMaxMemoryUsageToPreventStartup";
        private const string ParameterPctOfMaxMemoryUsageToPreventStartupDescription =
            "Specifies the percentage of the 'MaxPctOfMemoryCapacity' setting from which the " +
            "manager-service will stop trying to startup additional browser instances.";
        /// <summary>
        /// Percentage of the computed maximum, not of total memory; the range 50 to 100 means
        /// startup is blocked at no less than half of that maximum.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits
            ParameterPctOfMaxMemoryUsageToPreventStartupLimits = new ConfigParameterIntegerLimits(defaultValue: 100, minIntValue: 50, maxIntValue: 100);

        private const string ParameterDisableReboot = BrowserParamPrefix + "DisableReboot";
        private const string ParameterDisableRebootDescription =
            "Some client's VMs and systems do not react well to the Agent attempting to reboot the machine. Allow reboots to be disabled.";
        /// <summary>
        /// Declared static readonly rather than const, unlike the other boolean default in this
        /// class, but it is used the same way as a constructor argument.
        /// </summary>
        private static readonly bool ParameterDisableRebootDefault = false;


        /// <summary>
        /// Feature name with no prefix, registered by the last call in AddParameters.
        /// </summary>
        private const string FeatureFreeStandingHarmonyEnabled = "FreeStandingHarmonyEnabled";
        private const string FeatureFreeStandingHarmonyEnabledDescription = "Enables Harmony to drive test querying for all test types.";
        private const bool FeatureFreeStandingHarmonyEnabledDefault = false;

        #endregion

        #region Member Variables

        /// <summary>
        /// Taken by ApplicationDirectory, by the three memory-threshold getters and by
        /// InitializeMemoryChecks, so that those reads and writes do not interleave.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Written by the ApplicationDirectory handler, and may be replaced by the getter with the
        /// x86 fallback, or with null, when the directory does not exist.
        /// </summary>
        private static string _applicationDirectory              = ParameterApplicationDirectoryDefault;

        /// <summary>
        /// Null until a read of ApplicationDirectory finds "Program Files" after the start of the
        /// path; it then holds the x86 variant.
        /// </summary>
        private static string _applicationDirectoryOther;
        private static int    _maxManagerJobStatsToCache        = ParameterMaxManagerJobStatsCacheSizeLimits.DefaultInt;
        private static int    _maxProcesses                     = ParameterMaxProcessesLimits.DefaultInt;
        private static int    _maxInstancesPerProcessorPct      = ParameterMaxInstancesPerProcessorPctLimits.DefaultInt;
        /// <summary>
        /// Starts at the same fraction that the handler would store for the default value, so the
        /// property agrees whether or not the parameter is ever set.
        /// </summary>
        private static float  _cpuInactivityTrigger             = ParameterCpuInactivityTriggerLimits.DefaultInt / 100f;
        private static int    _maxCpuUsageInstance              = ParameterMaxCpuUsageInstanceLimits.DefaultInt;
        private static int    _maxCpuUsageTotal                 = ParameterMaxCpuUsageTotalLimits.DefaultInt;
        private static int    _maxMemoryUsagePerInstance        = ParameterMaxMemoryUsagePerInstanceLimits.DefaultInt;
        /// <summary>
        /// Held as a long and set through ValueLong, unlike the int percentages beside it.
        /// </summary>
        private static long   _maxPctOfMemoryCapacity            = ParameterMaxPctOfMemoryCapacityLimits.Default;
        /// <summary>
        /// Zero until InitializeMemoryChecks stores the computed maximum; that method treats a
        /// nonzero value as its "already done" mark.
        /// </summary>
        private static long   _maxMemoryUsage;
        private static int    _pctOfMaxMemoryUsageToPreventStartup =
            ParameterPctOfMaxMemoryUsageToPreventStartupLimits.DefaultInt;
        private static int    _minIExploreTotalMemoryUsagePctToForceKill =
            ParameterMinIExploreTotalMemoryUsagePctToForceKillLimits.DefaultInt;
        /// <summary>
        /// Zero until InitializeMemoryChecks runs, so any comparison against it before then behaves
        /// as though the threshold were 0 bytes.
        /// </summary>
        private static long   _minTotalMemoryUsageToPreventStartup;
        /// <summary>
        /// Also zero until InitializeMemoryChecks runs; unlike the threshold above it is derived
        /// from total capacity.
        /// </summary>
        private static long   _minTotalMemoryUsageToKillBrowser;

        #endregion

        #region Configuration Values

        /// <summary>
        /// Because the value is read under the lock, a configured directory replaces the default
        /// only when it is set before the first read.
        /// </summary>
        public static string ApplicationDirectory
        {
            get
            {
                lock (_lockObject)
                {
                    // The fallback path is worked out only on the first read. After that,
                    // _applicationDirectoryOther is non-null and the stored directory is returned
                    // unchanged.
                    if (_applicationDirectoryOther == null && _applicationDirectory != null)
                    {
                        // IndexOf returns -1 when the segment is absent. When the path has no such
                        // segment and the directory exists, the fallback stays null and this whole
                        // block runs again on each later read, repeating the existence check.
                        int posProgramFiles = _applicationDirectory.IndexOf(ProgramFilesDirectory,
                                                                    StringComparison.OrdinalIgnoreCase);

                        // The check uses "0 <" rather than "0 <=" so that a match at position 0 is
                        // not rewritten; a match needs some prefix such as a drive root before it.
                        // Example: "C:\Program Files\X" becomes "C:\Program Files (x86)\X".
                        if (0 < posProgramFiles && _applicationDirectoryOther == null)
                        {
                            // Built from the text before the match, then the constant as spelled
                            // in ProgramFilesDirectory, then " (x86)", then the rest. Because the
                            // match ignores case, a differently cased segment in the input comes
                            // out in the constant's casing.
                            _applicationDirectoryOther = string.Format(
                                CultureInfo.InvariantCulture, "{0}{1} (x86){2}",
                                _applicationDirectory.Substring(startIndex: 0, length: posProgramFiles),
                                ProgramFilesDirectory,
                                _applicationDirectory.Substring(startIndex:
                                                                posProgramFiles + ProgramFilesDirectory.Length));
                        }

                        // If the directory is missing and no "Program Files" segment was found,
                        // the fallback is still null, and so the getter returns null from now on.
                        if (!Directory.Exists(_applicationDirectory))
                        {
                            // The fallback is returned without checking that it exists itself.
                            _applicationDirectory = _applicationDirectoryOther;
                        }
                    }

                    return _applicationDirectory;
                }
            }
        }

        /// <summary>
        /// These expression-bodied getters read their fields without the lock; each returns
        /// whatever the matching handler stored last, or the limit's default if the parameter was
        /// never set.
        /// </summary>
        public static int MaxManagerJobStatsToCache => _maxManagerJobStatsToCache;
        public static int MaxProcesses => _maxProcesses;
        public static int MaxInstancesPerProcessorPct => _maxInstancesPerProcessorPct;
        /// <summary>
        /// A fraction from 0.0 to 1.0, not a whole percentage like the CPU limits below it.
        /// </summary>
        public static float CpuInactivityTrigger => _cpuInactivityTrigger;
        public static int MaxCpuUsageInstance => _maxCpuUsageInstance;
        public static int MaxCpuUsageTotal => _maxCpuUsageTotal;
        public static int MaxMemoryUsagePerInstance => _maxMemoryUsagePerInstance;

        /// <summary>
        /// Returns 0 until InitializeMemoryChecks has stored the computed maximum.
        /// </summary>
        public static long MaxMemoryUsage
        {
            get
            {
                lock (_lockObject)
                {
                    return _maxMemoryUsage;
                }
            }
        }

        /// <summary>
        /// Returns 0 until InitializeMemoryChecks has run; after that it is a fraction of
        /// MaxMemoryUsage.
        /// </summary>
        public static long MinTotalMemoryUsageToPreventStartup
        {
            get
            {
                lock (_lockObject)
                {
                    return _minTotalMemoryUsageToPreventStartup;
                }
            }
        }

        /// <summary>
        /// Returns 0 until InitializeMemoryChecks has run; after that it is a fraction of total
        /// physical memory.
        /// </summary>
        public static long MinTotalMemoryUsageToKillBrowser
        {
            get
            {
                lock (_lockObject)
                {
                    return _minTotalMemoryUsageToKillBrowser;
                }
            }
        }

        /// <summary>
        /// Set only by the gateway parameter's handler, which stores the absolute Uri returned by
        /// ValidateGatewayServerBaseUrl.
        /// </summary>
        public static Uri GatewayServerBaseUrl { get; private set; } = ParameterGatewayServerBaseUrlDefaultUrl;

        /// <summary>
        /// Compared by reference against a null default, so this is true whenever any URL has been
        /// set.
        /// </summary>
        public static bool GatewayServerBaseUrlSupplied => GatewayServerBaseUrl != ParameterGatewayServerBaseUrlDefaultUrl;

        /// <summary>
        /// Besides its handler, InitHttpProxyAndCredentials may replace this value from the secured
        /// store or from the settings file.
        /// </summary>
        public static string HttpProxyServerAuthPassword { get; private set; } =
            ParameterHttpProxyServerAuthPasswordDefault;

        /// <summary>
        /// Replaced the same way as the password above, by the secured store or by a non-blank user
        /// name in the settings file.
        /// </summary>
        public static string HttpProxyServerAuthUserName { get; private set; } =
            ParameterHttpProxyServerAuthUserNameDefault;

        /// <summary>
        /// Credentials count as supplied only when both the user name and the password contain
        /// non-whitespace text.
        /// </summary>
        public static bool HttpProxyCredentialsSupplied =>
            !string.IsNullOrWhiteSpace(HttpProxyServerAuthPassword) &&
            !string.IsNullOrWhiteSpace(HttpProxyServerAuthUserName);

        /// <summary>
        /// Only its whitespace status matters to HttpProxySupplied; the value itself is used only
        /// by the legacy branch of InitHttpProxyAndCredentials.
        /// </summary>
        public static string HttpProxyServerHost { get; private set; } = ParameterHttpProxyServerHostDefault;

        /// <summary>
        /// Stays null unless the settings-file branch of InitHttpProxyAndCredentials finds the main
        /// settings file and parses it without an exception.
        /// </summary>
        public static Mivoria.Hawk.Agent.Common.Models.ProxyConfig ProxyConfig { get; private set; } = null;

        /// <summary>
        /// Cast from the limit's default of 80; a port of 0 is also a valid stored value.
        /// </summary>
        public static ushort HttpProxyServerPort { get; private set; } =
            (ushort) ParameterHttpProxyServerHostPortLimits.DefaultInt;

        /// <summary>
        /// True for any host that contains non-whitespace text; no format check is made on it.
        /// </summary>
        public static bool HttpProxySupplied => !string.IsNullOrWhiteSpace(HttpProxyServerHost);


        /// <summary>
        /// Read once by InitHttpProxyAndCredentials to choose between the settings-file branch and
        /// the legacy branch.
        /// </summary>
        public static bool ProxyUseHarmonySettingsFile { get; private set; } =
            ParameterProxyUseHarmonySettingsFileDefault;


        /// <summary>
        /// Each of these four polling intervals is held in seconds within 1 to 60 by its limits.
        /// </summary>
        public static int DnsTraceScheduleServerRequestJobRunFreqSec { get; private set; } =
            ParameterDnsTraceScheduleServerRequestJobRunFreqSecLimits.DefaultInt;

        public static int EmulatedScheduleServerRequestJobRunFreqSec { get; private set; } =
            ParameterEmulatedScheduleServerRequestJobRunFreqSecLimits.DefaultInt;

        public static int SingleObjectScheduleServerRequestJobRunFreqSec { get; private set; } =
            ParameterSingleObjectScheduleServerRequestJobRunFreqSecLimits.DefaultInt;

        public static int TraceRouteScheduleServerRequestJobRunFreqSec { get; private set; } =
            ParameterTraceRouteScheduleServerRequestJobRunFreqSecLimits.DefaultInt;

        /// <summary>
        /// Set only by the last parameter registered in AddParameters.
        /// </summary>
        public static bool FreeStandingHarmonyEnabled { get; private set; } = FeatureFreeStandingHarmonyEnabledDefault;

        #endregion

        #region Public Methods

        /// <summary>
        /// Only creates and registers parameters; nothing is read here. Each handler runs when the
        /// container sets a value, so the statics keep their defaults until then. Calling this for
        /// a second container attaches a second set of handlers, and whichever container sets a
        /// value last wins.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // Accepted from configuration, the Windows registry or an environment variable, so the
            // gateway URL can come from outside the configuration file.
            ConfigParameter parameter = new ConfigParameter(ParameterGatewayServerBaseUrl, ParameterGatewayServerBaseUrlDescription,
                ParameterGatewayServerBaseUrlDefault,
                ConfigParameter.InputTypes.AssistOptional
                | ConfigParameter.InputTypes.Configuration
                | ConfigParameter.InputTypes.WindowsRegistry
                | ConfigParameter.InputTypes.EnvironmentVariable);
            // ValidateGatewayServerBaseUrl throws when the value is empty or is not an absolute
            // URL, so a bad value fails while the parameter is being set instead of being stored.
            parameter.OnSetValue +=
                (sender_, e_) => { GatewayServerBaseUrl = ValidateGatewayServerBaseUrl(((ConfigParameter)sender_).ValueString, ((ConfigParameter)sender_).Name); };
            parameters.Add(parameter);

            // Built with the short constructor, so unlike the gateway entry no input types are
            // listed here.
            parameter = new ConfigParameter(ParameterApplicationDirectory, ParameterApplicationDirectoryDescription, ParameterApplicationDirectoryDefault);
            // Writes the field without taking _lockObject; the getter still returns the x86
            // fallback if one was built on an earlier read.
            parameter.OnSetValue += (sender_, e_) => { _applicationDirectory = ((ConfigParameter)sender_).ValueString; };
            parameters.Add(parameter);

            // Both credential parameters use the short constructor and plain assignment; no check
            // pairs them, so one can be set without the other.
            parameter = new ConfigParameter(ParameterHttpProxyServerAuthPassword,
                ParameterHttpProxyServerAuthPasswordDescription,
                ParameterHttpProxyServerAuthPasswordDefault);
            parameter.OnSetValue += (sender_, e_) =>
                {
                    HttpProxyServerAuthPassword = ((ConfigParameter)sender_).ValueString;
                };
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterHttpProxyServerAuthUserName,
                ParameterHttpProxyServerAuthUserNameDescription,
                ParameterHttpProxyServerAuthUserNameDefault);
            parameter.OnSetValue += (sender_, e_) =>
                {
                    HttpProxyServerAuthUserName =
                        ((ConfigParameter)sender_).ValueString;
                };
            parameters.Add(parameter);

            // Listed without AssistOptional, unlike the gateway entry, but with the same three
            // sources.
            parameter = new ConfigParameter(ParameterHttpProxyServerHost,
                ParameterHttpProxyServerHostDescription,
                ParameterHttpProxyServerHostDefault,
                ConfigParameter.InputTypes.Configuration
                | ConfigParameter.InputTypes.WindowsRegistry
                | ConfigParameter.InputTypes.EnvironmentVariable);
            parameter.OnSetValue +=
                (sender_, e_) => { HttpProxyServerHost = ((ConfigParameter)sender_).ValueString; };
            parameters.Add(parameter);

            // The limits object supplies both the default and the range for this parameter.
            parameter = new ConfigParameter(ParameterHttpProxyServerHostPort,
                ParameterHttpProxyServerHostPortDescription,
                ParameterHttpProxyServerHostPortLimits,
                ConfigParameter.InputTypes.Configuration
                | ConfigParameter.InputTypes.WindowsRegistry
                | ConfigParameter.InputTypes.EnvironmentVariable);
            parameter.OnSetValue +=
                (sender_, e_) =>
                {
                    // The limits keep the port in the range 0 to 65535, so reading it as a ushort
                    // cannot overflow. A value of 0 means that no port is given.
                    HttpProxyServerPort = ((ConfigParameter)sender_).ValueUShort;
                };
            parameters.Add(parameter);

            // BoolConfigParameter and IntConfigParameter take the setter as a delegate and add
            // themselves through AddTo, in place of the OnSetValue and Add pairs used elsewhere.
            // This entry lists no registry source.
            new BoolConfigParameter(ParameterProxyUseHarmonySettingsFile,
                    ParameterProxyUseHarmonySettingsFileDescription,
                    ParameterProxyUseHarmonySettingsFileDefault,
                    ConfigParameter.InputTypes.Configuration
                    | ConfigParameter.InputTypes.EnvironmentVariable,
                    (v) => {ProxyUseHarmonySettingsFile = v;})
                .AddTo(parameters);

            // Each polling entry below has the same input types and only assigns its property.
            new IntConfigParameter(ParameterDnsTraceScheduleServerRequestJobRunFreqSec,
                ParameterDnsTraceScheduleServerRequestJobRunFreqSecDescription,
                ParameterDnsTraceScheduleServerRequestJobRunFreqSecLimits,
                ConfigParameter.InputTypes.AssistOptional
                | ConfigParameter.InputTypes.Configuration
                | ConfigParameter.InputTypes.General
                | ConfigParameter.InputTypes.WindowsRegistry,
                (v) => { DnsTraceScheduleServerRequestJobRunFreqSec = v; }
            ).AddTo(parameters);

            new IntConfigParameter(ParameterEmulatedScheduleServerRequestJobRunFreqSec,
                ParameterEmulatedScheduleServerRequestJobRunFreqSecDescription,
                ParameterEmulatedScheduleServerRequestJobRunFreqSecLimits,
                ConfigParameter.InputTypes.AssistOptional
                | ConfigParameter.InputTypes.Configuration
                | ConfigParameter.InputTypes.General
                | ConfigParameter.InputTypes.WindowsRegistry,
                (v) => { EmulatedScheduleServerRequestJobRunFreqSec = v; }
            ).AddTo(parameters);

            new IntConfigParameter(ParameterSingleObjectScheduleServerRequestJobRunFreqSec,
                ParameterSingleObjectScheduleServerRequestJobRunFreqSecDescription,
                ParameterSingleObjectScheduleServerRequestJobRunFreqSecLimits,
                ConfigParameter.InputTypes.AssistOptional
                | ConfigParameter.InputTypes.Configuration
                | ConfigParameter.InputTypes.General
                | ConfigParameter.InputTypes.WindowsRegistry,
                (v) => { SingleObjectScheduleServerRequestJobRunFreqSec = v; }
            ).AddTo(parameters);

            new IntConfigParameter(ParameterTraceRouteScheduleServerRequestJobRunFreqSec,
                ParameterTraceRouteScheduleServerRequestJobRunFreqSecDescription,
                ParameterTraceRouteScheduleServerRequestJobRunFreqSecLimits,
                ConfigParameter.InputTypes.AssistOptional
                | ConfigParameter.InputTypes.Configuration
                | ConfigParameter.InputTypes.General
                | ConfigParameter.InputTypes.WindowsRegistry,
                (v) => { TraceRouteScheduleServerRequestJobRunFreqSec = v; }
            ).AddTo(parameters);

            // Sets a process-wide flag on ProcessUtility, so the choice affects more than this
            // class.
            new BoolConfigParameter(ParameterDisableReboot,
                    ParameterDisableRebootDescription,
                    ParameterDisableRebootDefault,
                    ConfigParameter.InputTypes.AssistOptional
                    | ConfigParameter.InputTypes.Configuration
                    | ConfigParameter.InputTypes.General
                    | ConfigParameter.InputTypes.WindowsRegistry,
                    v =>
                    {
                        ProcessUtility.RebootDisabled = v;
                        // The warning is logged whenever the value is set, including when it is
                        // false.
                        LoggerSingleton.Log?.From().Warn("Automatic rebooting has been disabled by configuration parameter.");
                    })
                .AddTo(parameters);

            // Built with the short constructor, so only the limits object constrains the value.
            parameter = new ConfigParameter(ParameterCpuInactivityTrigger,
                ParameterCpuInactivityTriggerDescription,
                ParameterCpuInactivityTriggerLimits);
            parameter.OnSetValue += (sender, e) =>
            {
                // The configured value is an integer in hundredths, stored here as a fraction.
                // Example: the default of 5 becomes 0.05.
                _cpuInactivityTrigger = (float)((ConfigParameter)sender).ValueInt / 100f;
            };
            parameters.Add(parameter);

            // Writes the field behind MaxCpuUsageInstance directly.
            new IntConfigParameter(ParameterMaxCpuUsageInstance,
                ParameterMaxCpuUsageInstanceDescription,
                ParameterMaxCpuUsageInstanceLimits,
                ConfigParameter.InputTypes.AssistOptional
                | ConfigParameter.InputTypes.Configuration
                | ConfigParameter.InputTypes.General
                | ConfigParameter.InputTypes.WindowsRegistry,
                (v) => { _maxCpuUsageInstance = v; }).AddTo(parameters);

            // Registered with the short constructor, unlike the per-instance entry above, which
            // lists its input types.
            parameter = new ConfigParameter(ParameterMaxCpuUsageTotal, ParameterMaxCpuUsageTotalDescription,
                ParameterMaxCpuUsageTotalLimits);
            parameter.OnSetValue += (sender, e) =>
                {
                    _maxCpuUsageTotal = ((ConfigParameter)sender).ValueInt;
                };
            parameters.Add(parameter);

            // Read with ValueInt, which the int-sized upper limit allows.
            parameter = new ConfigParameter(ParameterMaxMemoryUsagePerInstance,
                ParameterMaxMemoryUsagePerInstanceDescription,
                ParameterMaxMemoryUsagePerInstanceLimits
            );
            parameter.OnSetValue += (sender, e) =>
            {
                _maxMemoryUsagePerInstance = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameter);

            // Declared as a percentage parameter and accepted only from the assist and
            // configuration sources; the value is read with ValueLong to match its field.
            parameter = new ConfigParameter(ParameterMaxPctOfMemoryCapacity,
                    ParameterMaxPctOfMemoryCapacityDescription,
                    ParameterMaxPctOfMemoryCapacityLimits,
                    ConfigParameter.ParameterType.Percentage,
                    ConfigParameter.InputTypes.AssistOptional
                    | ConfigParameter.InputTypes.Configuration);
            parameter.OnSetValue += (sender, e) => { _maxPctOfMemoryCapacity = ((ConfigParameter)sender).ValueLong; };
            parameters.Add(parameter);

            // The stored percentage is used only later, when InitializeMemoryChecks computes the
            // kill threshold.
            parameter = new ConfigParameter(ParameterMinIExploreTotalMemoryUsagePctToForceKill,
                    ParameterMinIExploreTotalMemoryUsagePctToForceKillDescription,
                    ParameterMinIExploreTotalMemoryUsagePctToForceKillLimits);
            parameter.OnSetValue += (sender, e) =>
                {
                    _minIExploreTotalMemoryUsagePctToForceKill = ((ConfigParameter)sender).ValueInt;
                };
            parameters.Add(parameter);

            // As above, it takes effect only through InitializeMemoryChecks, so changing it after
            // that method has run has no effect on the thresholds.
            parameter = new ConfigParameter(ParameterPctOfMaxMemoryUsageToPreventStartup,
                ParameterPctOfMaxMemoryUsageToPreventStartupDescription,
                ParameterPctOfMaxMemoryUsageToPreventStartupLimits);
            parameter.OnSetValue += (sender, e) =>
            {
                _pctOfMaxMemoryUsageToPreventStartup = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameter);

            // Sets the cache size field read by MaxManagerJobStatsToCache.
            parameter = new ConfigParameter(ParameterMaxManagerJobStatsCacheSize,
                ParameterMaxManagerJobStatsCacheSizeDescription,
                ParameterMaxManagerJobStatsCacheSizeLimits);
            parameter.OnSetValue += (sender, e) =>
                {
                    _maxManagerJobStatsToCache = ((ConfigParameter)sender).ValueInt;
                };
            parameters.Add(parameter);

            // A value of 0 is accepted by the limits and stored as is.
            parameter = new ConfigParameter(ParameterMaxProcesses, ParameterMaxProcessesDescription,
                ParameterMaxProcessesLimits);
            parameter.OnSetValue += (sender, e) =>
            {
                _maxProcesses = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameter);

            // Stored as a whole percentage without conversion, unlike the CPU inactivity value.
            parameter = new ConfigParameter(ParameterMaxInstancesPerProcessorPct,
                ParameterMaxInstancesPerProcessorPctDescription,
                ParameterMaxInstancesPerProcessorPctLimits);
            parameter.OnSetValue += (sender, e) =>
            {
                _maxInstancesPerProcessorPct = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameter);

            // Registered last; no code in this class reads FreeStandingHarmonyEnabled beyond
            // exposing it.
            new BoolConfigParameter(FeatureFreeStandingHarmonyEnabled,
                    FeatureFreeStandingHarmonyEnabledDescription,
                    FeatureFreeStandingHarmonyEnabledDefault,
                    ConfigParameter.InputTypes.AssistOptional
                    | ConfigParameter.InputTypes.Configuration
                    | ConfigParameter.InputTypes.General
                    | ConfigParameter.InputTypes.WindowsRegistry,
                    (v) => { FreeStandingHarmonyEnabled = v; })
                .AddTo(parameters);
        }

        /// <summary>
        /// Must be called after the configuration parameters have been loaded, because the proxy
        /// decisions read the property values they set.
        /// </summary>
        public static void Init(Logger log)
        {
            // Only the proxy step runs here; InitGatewayServerOverrides and InitializeMemoryChecks
            // are separate public calls.
            InitHttpProxyAndCredentials(log);
        }

        /// <summary>
        /// Only the path of each Core URL is kept; its scheme, host and port are replaced with
        /// those of the gateway. The override properties are set as well as the URLs.
        /// </summary>
        public static void InitGatewayServerOverrides(Logger log)
        {
            // Does nothing when no gateway URL has been set, leaving every Core URL as it was.
            if (GatewayServerBaseUrlSupplied)
            {
                // Copied once so that every rewrite below uses the same Uri.
                var gatewayUrl = GatewayServerBaseUrl;
                log?.Info("CommonConfiguration.InitGatewayServerOverrides - gateway override URL specified, " +
                          $"all Core servers will be overridden to the gateway, gateway url='{gatewayUrl}'");

                // update the Agent registration URL
                AutoInstall.PublishingServerUrl = RewriteCoreServerUrl(gatewayUrl,
                    AutoInstall.PublishingServerUrl, log);

                // warning: this also affects the file download URL for test update uploads
                string logUrl = RewriteCoreServerUrl(gatewayUrl,
                    SyntheticNodeUtility.LogServerUrl, log);
                // LogServerUrl is assigned before the instant-test line below, which rewrites the
                // log URL a second time; because a rewrite keeps only the path, that gives the
                // same address as logUrl.
                SyntheticNodeUtility.LogServerUrl = logUrl;
                // warning: do not remove the following line as it has affects in how the configuration UI behaves
                SyntheticNodeUtility.LogServerUrlOverride = logUrl;

                // warning: change about Instant Test URL is speculative
                CaptureServerUtility.InstantTestUploadUrl = RewriteCoreServerUrl(gatewayUrl,
                    SyntheticNodeUtility.LogServerUrl, log);

                // The scheduler URL is rewritten from the current value, so this method should run
                // only once; a second run would rewrite an already rewritten URL, which gives the
                // same result.
                string schedulerUrl = RewriteCoreServerUrl(gatewayUrl,
                    SyntheticNodeUtility.ScheduleServerUrl, log);
                // The scheduler URL and its override get the same rewritten value, as the log URLs
                // did above.
                SyntheticNodeUtility.ScheduleServerUrl = schedulerUrl;
                // warning: do not remove the following line as it has affects in how the configuration UI behaves
                SyntheticNodeUtility.ScheduleServerUrlOverride = schedulerUrl;

                // No value is assigned to SyntheticNodeConfigurationUrl in this method; the
                // message reports whatever it returns at this point.
                log?.Info("CommonConfiguration.InitGatewayServerOverrides - dynamic configuration URL " +
                          $"rewritten to '{SyntheticNodeUtility.SyntheticNodeConfigurationUrl}'");

                // update the capture server URL
                CaptureServerUtility.UpdateCaptureServerUrlOverride(gatewayUrl.AbsoluteUri, saveConfiguration: false);
                // UpdateCaptureServerUrlOverride receives the gateway's full absolute URI, path
                // included, rather than a rewritten Core URL, and is told not to save the
                // configuration.
                log?.Info("CommonConfiguration.InitGatewayServerOverrides - capture server URL overridden to " +
                          $"'{CaptureServerUtility.UploadUrl}'");
            }
        }

        /// <summary>
        /// Computes the memory thresholds once, after the configuration values have been loaded. It
        /// must run after the OnSetValue handlers so that it uses the configured percentages rather
        /// than the defaults.
        /// </summary>
        public static void InitializeMemoryChecks()
        {
            //  these settings are initialized prior to the declaration of 'AppConfigManager.ParamPostInitJobs'
            lock (_lockObject)
            {
                // A nonzero value means the thresholds have already been computed, so later calls
                // return at once. Two threads that both pass this check will both compute and
                // write; the result is the same either way because the inputs are the same.
                if (0L < _maxMemoryUsage)
                {
                    // The lock is released before the polling loop, so readers are not blocked
                    // while memory capacity is awaited.
                    return;
                }
            }

            // The capacity is kept outside the loop because the kill threshold below is computed
            // from it, not from the maximum.
            long maxMemoryUsage_     = 0;
            long memoryCapacityBytes = 0;

            // Loops until the machine data reports a nonzero memory capacity, polling every 5
            // seconds. If the capacity never becomes nonzero this call never returns, so callers
            // must not invoke it on a thread that has to stay responsive.
            while (true)
            {
                // The capacity is read again on each pass, so a reading that becomes available
                // later is picked up.
                memoryCapacityBytes = MonitorMachineData.MemoryCapacityBytes;
                // Percentage of total physical memory, as a byte count. Example: 50% of
                // 16,000,000,000 bytes gives 8,000,000,000. The divide by 100.0 is done in
                // floating point so small percentages are not truncated to zero first.
                maxMemoryUsage_ = (long)((_maxPctOfMemoryCapacity / 100.0) * memoryCapacityBytes);

                // A capacity of 0, or a product that truncates to 0, keeps the loop going. At the
                // minimum setting of 10%, a capacity of 9 bytes gives 0.9, which truncates to 0,
                // so in practice the loop waits for a real reading.
                if (maxMemoryUsage_ != 0)
                {
                    break;
                }

                // While this sleeps, the three threshold getters keep returning 0.
                Thread.Sleep(5000);
            }

            // All three thresholds are written under the same lock that the getters use, so a
            // reader never sees a new maximum paired with old derived thresholds.
            lock (_lockObject)
            {
                // The nonzero maximum stored here is what makes later calls return at the first
                // check.
                _maxMemoryUsage = maxMemoryUsage_;
                // Threshold taken from the configured maximum, not from total memory. Example:
                // with the defaults of 100% of an 8,000,000,000-byte maximum, startup is blocked
                // at 8,000,000,000 bytes.
                _minTotalMemoryUsageToPreventStartup = (long)((_pctOfMaxMemoryUsageToPreventStartup / 100.0) * _maxMemoryUsage);
                // This threshold is taken from total capacity, unlike the one above. Example: 5%
                // of 16,000,000,000 bytes gives 800,000,000 bytes.
                _minTotalMemoryUsageToKillBrowser    = (long)((_minIExploreTotalMemoryUsagePctToForceKill / 100.0) * memoryCapacityBytes);
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// With neither a legacy host nor the settings-file option, nothing is changed and the
        /// default proxy stays as it is. Credentials from the secured store are loaded first so
        /// that the settings-file values can override them or fall back to them below.
        /// </summary>
        private static void InitHttpProxyAndCredentials(Logger log)
        {
            // The legacy host and the settings-file option are tested independently, so with the
            // option on, this runs even when no legacy host is set.
            if (HttpProxySupplied || ProxyUseHarmonySettingsFile)
            {
                // The store is read only when the configured user name or password is blank; a
                // configured pair with both values set is never replaced by the store.
                if (!HttpProxyCredentialsSupplied)
                {
                    // Proxy credentials: note - this backwards compatable, maintain old style proxy
                    //     configs, this can probably be removed after all clints are on 10.11 or greater
                    //     ie no actions will be needed in harmony to read password at that point.
                    try
                    {
                        // InvalidOperationException is treated as meaning the store is empty. Any
                        // other failure is only logged, and the credentials are left as they were.
                        SecurityUtility.GetSecuredCredentials(HttpProxyCredentialsSecurityStore,
                            out var secureStoreProxyUserName, out var secureStoreProxyPassword);

                        // Both properties take the store's values together, so a partly configured
                        // pair is replaced as a whole.
                        HttpProxyServerAuthUserName = secureStoreProxyUserName;
                        HttpProxyServerAuthPassword = secureStoreProxyPassword;

                        // The user name is logged in clear and the password as a fixed mask.
                        log?.Info(
                            "CommonConfiguration.InitHttpProxyAndCredentials - old style proxy credentials loaded from secured store " +
                            $"{HttpProxyCredentialsSecurityStore} - {secureStoreProxyUserName}, **********");
                    }
                    catch (InvalidOperationException)
                    {
                        // Both catch blocks only log; execution continues with the settings-file
                        // or legacy step below.
                        log?.Warn("CommonConfiguration.InitHttpProxyAndCredentials - no old style " +
                                  "HTTP/HTTPS proxy authentication credentials supplied. " +
                                  "THIS IS BACKWARDS COMPATABILITY CODE, ignore in newer Agent versions.");
                    }
                    catch (Exception e_)
                    {
                        log?.Warn("CommonConfiguration.InitHttpProxyAndCredentials - error calling GetSecuredCredentials");
                        // The full exception text goes only to debug output, and only when the
                        // logger allows debug.
                        if (log?.AllowDebug == true)
                        {
                            log.Debug($"{ClassName}.{"InitHttpProxyAndCredentials"} - dumping exception details:" +
                                      $"{Environment.NewLine}{e_}");
                        }
                    }
                }

                // The settings file is tried only in this branch; the legacy host and port are not
                // used in it.
                if (ProxyUseHarmonySettingsFile)
                {
                    // Proxy, new style config
                    try
                    {
                        // If the main settings file is missing, ProxyConfig stays null and the
                        // branch below logs that no proxy will be used. The managed file is
                        // optional and is used only for authentication.
                        if (File.Exists(ProxyConfig.HarmonyCommEngSettingsFilePath))
                        {
                            log.Info($"CommonConfiguration.InitHttpProxyAndCredentials - Loading proxy information from Harmony Files, override previous settings");

                            // Stays null when the managed file is absent, and is passed on as
                            // null.
                            StreamReader managedConfigReader = null;
                            if(File.Exists(ProxyConfig.HarmonyCommEngManagedSettingsFilePath))
                            {
                                log.Info($"CommonConfiguration.InitHttpProxyAndCredentials - Loading proxy authentication");
                                managedConfigReader = new StreamReader(ProxyConfig.HarmonyCommEngManagedSettingsFilePath);
                            }

                            // ProxyConfig is replaced only when parsing returns; if it throws, the
                            // previous value stays, which is null on a first call.
                            ProxyConfig =
                                ProxyConfig.FromHarmonyConfiguration(
                                    new StreamReader(ProxyConfig.HarmonyCommEngSettingsFilePath),
                                    managedConfigReader);
                        }
                    }
                    catch (Exception e_)
                    {
                        // The message reads ProxyConfig.HarmonyCommEngSettingsFilePath again, in
                        // the same way as the existence check above.
                        log?.Warn($"CommonConfiguration.InitHttpProxyAndCredentials - Unable to read or harmony settings file ({ProxyConfig.HarmonyCommEngSettingsFilePath}). No proxy will be used.\n{e_.Message}");
                    }

                    // The null-conditional check covers both a failed read and a file that does
                    // not exist.
                    bool isConfigLoaded = ProxyConfig?.use_proxy == true;
                    
                   
                    // Everything below runs only when a configuration was loaded and its use_proxy
                    // flag is true.
                    if (isConfigLoaded)
                    {
                        // use_wpad is cleared before being passed to SetOverrideProxySettings
                        // below, so WPAD is never requested on this path.
                        if (ProxyConfig.use_wpad)
                        {
                            //Linux doesn't need this, disable
                            ProxyConfig.use_wpad = false;
                            log?.Warn($"CommonConfiguration.InitHttpProxyAndCredentials - Linux agent doesn't support WPAD");
                        }
                        
                        // A blank PAC URL skips validation and leaves use_pac as the file gave it;
                        // pacUrl below then comes out null anyway.
                        if (!string.IsNullOrWhiteSpace(ProxyConfig.pac_url))
                        {
                            // An unparsable URL turns PAC off and clears the URL, so pacUrl below
                            // is null.
                            if (!TryValidatePacUrl(ProxyConfig.pac_url))
                            {
                                log.From().Warn($"Unable to parse ProxyConfig.pac_url ({ProxyConfig.pac_url}) as a valid URL or is an unsupported scheme.");
                                log.From().Warn($"PAC proxy support will be disabled for legacy Agent monitors and Agent Webhook.");
                                // Both fields are cleared on the shared ProxyConfig object, so the
                                // browser manager and NetworkSettingsWebProxy receive the same PAC
                                // state as WinHttp.
                                ProxyConfig.use_pac = false;
                                ProxyConfig.pac_url = null;
                            }
                            else
                            {
                                log.From().Info($"PAC proxy support enabled. Using PAC URL/path {ProxyConfig.pac_url}");
                            }
                        }

                        // Unprotect runs before the credentials are merged, so the blank checks
                        // below test the readable values.
                        ProxyConfig.Unprotect();

                        // Settings-file credentials take priority. A blank value is filled from
                        // the legacy value, so both sources agree after this block.
                        if (string.IsNullOrWhiteSpace(ProxyConfig.username))
                        {
                            // Example: a file with a blank user name and a legacy user name set
                            // takes the legacy one, while a non-blank file password still replaces
                            // the legacy password in the branch below.
                            ProxyConfig.username = HttpProxyServerAuthUserName;
                        }
                        else
                        {
                            HttpProxyServerAuthUserName = ProxyConfig.username;
                        }

                        if (string.IsNullOrWhiteSpace(ProxyConfig.password))
                        {
                            // If both sources are blank, the blank legacy value is copied into the
                            // file's object.
                            ProxyConfig.password = HttpProxyServerAuthPassword;
                        }
                        else
                        {
                            HttpProxyServerAuthPassword = ProxyConfig.password;
                        }


                        // The address is used only when use_fixed is set; otherwise WinHttp gets a
                        // null address.
                        string fixed_proxy_address = ProxyConfig.use_fixed ? ProxyConfig.ip_address : null;
                        ushort? fixed_proxy_port = null;
                        // A port that is missing or not numeric leaves the port null rather than
                        // failing.
                        if (ProxyConfig.use_fixed && ProxyConfig.port != null && ushort.TryParse(ProxyConfig.port, out var fixed_proxy_port_tmp))
                        {
                            // ushort.TryParse accepts "8080" but rejects "65536", "-1" or text
                            // with letters, which all leave the port null.
                            fixed_proxy_port = fixed_proxy_port_tmp;
                        }

                        // Built from ProxyConfig after the changes above, so it reflects the
                        // merged settings.
                        string bypass_list = ProxyConfig.GenerateFixedProxyBypassList();
                        // Null when use_pac is false or the URL was cleared above, so WinHttp
                        // receives either a checked URL or nothing.
                        string pacUrl =
                            ProxyConfig.use_pac && !string.IsNullOrWhiteSpace(ProxyConfig.pac_url)
                                ? ProxyConfig.pac_url
                                : null;

                        log?.Info($"CommonConfiguration.InitHttpProxyAndCredentials -  ProxyUseHarmonySettingsFile enabled, using ProxyConfig:{Environment.NewLine}{ProxyConfig}");
                        // Password is passed before user name here, matching the argument order of
                        // the legacy call below.
                        WinHttp.SetOverrideProxySettings(
                            log,
                            fixed_proxy_address,
                            fixed_proxy_port,
                            ProxyConfig.password, ProxyConfig.username,
                            bypass_list,
                            ProxyConfig.use_wpad,
                            pacUrl);

                        //Newer ChromeBrowser support for proxies will use this value
                        //which ignores the Harmony Settings file
                        ChromeBrowserManagerJob.ProxyConfig = ProxyConfig;

                        // The default proxy is replaced only when use_proxy is true. Otherwise the
                        // process default stays as it is.
                        WebRequest.DefaultWebProxy = new NetworkSettingsWebProxy(ProxyConfig);
                        
                        //Be sure to hook up proxy resolution in WinCom PAC scripts, so the Agent can access
                        //webservices
                        WinHttp.IsBypassedFunctor = (url) =>
                        {
                            // Reads WebRequest.DefaultWebProxy each time it is called, so if the
                            // default proxy is replaced later, the functor follows the new one.
                            return WebRequest.DefaultWebProxy.IsBypassed(url);
                        };
                    }
                    else
                    {
                        // Reached when loading failed, the file was absent, or the file sets
                        // use_proxy to false; no proxy is installed in any of these cases.
                        log?.Info("CommonConfiguration.InitHttpProxyAndCredentials -  ProxyUseHarmonySettingsFile enabled, but use_proxy is false or ProxyConfig was null");
                    }
                }
                else
                {
                    // Reached only when the settings-file option is off, so the outer test means a
                    // legacy host is set here.
                    log?.Info(
                        $"{ClassName}.{"InitHttpProxyAndCredentials"} -  ProxyUseHarmonySettingsFile not enabled, using old style proxy if it is set. Proxy {HttpProxyServerHost}:{HttpProxyServerPort}");
                    // The bypass list, WPAD flag and PAC URL are always null, false and null on
                    // this path.
                    WinHttp.SetOverrideProxySettings(
                        log,
                        HttpProxyServerHost,
                        HttpProxyServerPort,
                        HttpProxyServerAuthPassword, HttpProxyServerAuthUserName,
                        null, false, null);

                    // A legacy port of 0 would still produce ":0" in this address.
                    if (HttpProxySupplied)
                    {
                        WebRequest.DefaultWebProxy = new WebProxy($"http://{HttpProxyServerHost}:{HttpProxyServerPort}");
                        // Credentials are attached only when both the user name and the password
                        // contain text.
                        if (HttpProxyCredentialsSupplied)
                        {
                            WebRequest.DefaultWebProxy.Credentials =
                                new NetworkCredential(HttpProxyServerAuthUserName,
                                    HttpProxyServerAuthPassword);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used only by InitGatewayServerOverrides, once per Core URL it rewrites.
        /// </summary>
        private static string RewriteCoreServerUrl(Uri gatewayUrl, string coreServerUrlStr, Logger log)
        {
            // Throws UriFormatException if the stored core URL is not absolute.
            var coreServerUrl = new Uri(coreServerUrlStr);
            // Only AbsolutePath is copied, so any query string or fragment of the Core URL is
            // dropped. When the gateway uses its scheme's default port, AbsoluteUri leaves the
            // port out: scheme https, port 443 and path /upload give the https scheme, the gateway
            // host, no explicit port and /upload.
            var uriBuilder    = new UriBuilder(gatewayUrl.Scheme, gatewayUrl.Host, gatewayUrl.Port, coreServerUrl.AbsolutePath);
            var outputUrl     = uriBuilder.Uri.AbsoluteUri;

            // Logged at warning level for every rewrite, so each overridden URL appears in the
            // log.
            log?.Warn(
                $"CommonConfiguration.RewriteCoreServerUrl - '{coreServerUrlStr}' rewritten to '{outputUrl}'");

            return outputUrl;
        }

        /// <summary>
        /// Only the success flag is returned; the parsed Uri is discarded.
        /// </summary>
        private static bool TryValidatePacUrl(string pacUrlStr)
        {
            // An absolute parse needs a scheme, so a value such as a bare file path falls through
            // to the second attempt.
            bool valid = Uri.TryCreate(pacUrlStr, UriKind.Absolute, out Uri pacUri);
            if (!valid)
            {
                //User might have supplied path instead
                valid = Uri.TryCreate(Uri.UriSchemeFile + "/" + pacUrlStr, UriKind.Absolute, out pacUri);
            }

            return valid;
        }

        /// <summary>
        /// Called from the gateway handler, so its exceptions reach whatever set the parameter, and
        /// GatewayServerBaseUrl keeps its previous value.
        /// </summary>
        private static Uri ValidateGatewayServerBaseUrl(string baseUrlString, string paramName)
        {
            // Null or empty fails here; a value made only of whitespace passes this test and is
            // rejected by the parse below instead.
            if (string.IsNullOrEmpty(baseUrlString))
            {
                throw new ArgumentException("parameter " + paramName + " cannot be an empty string",
                    nameof(baseUrlString));
            }

            Uri baseUrl = null;
            // A path or query in the base URL is accepted here. The rewrite method later uses only
            // its scheme, host and port, but the capture server override receives the whole URL.
            if (!Uri.TryCreate(baseUrlString, UriKind.Absolute, out baseUrl))
            {
                throw new ArgumentException("parameter " + paramName + " is not a valid URL", nameof(baseUrlString));
            }

            return baseUrl;
        }

        #endregion
    }
}
