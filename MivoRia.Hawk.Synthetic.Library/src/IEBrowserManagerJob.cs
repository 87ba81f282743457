using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Synthetic.Library
{
    #region IEBrowserManagerJob

    /// Provides to management of the 'HawkSyntheticNodeApplication' processes, via shutdowns, restart and such.
    public class IEBrowserManagerJob : ListJob<IEBrowserManagerJobStats>, IMonitorQuery
    {
        #region Constants

        /// The cache file version to be managed.
        public const byte CacheFileVersion = 1;

        /// The synthetic-node-application name.
        public const string HawkSyntheticNodeApplicationName = "HawkSyntheticNodeApplication";

        public const string HawkSyntheticNodeApplicationManualTestAppName = HawkSyntheticNodeApplicationName + "Test";

        /// The IExplorer process name.
        private const string IExploreName = "iexplore";

        /// The cache file name.
        private const string CacheFileName = "synthetic_node_application_manager_job_stats_cache.dat.gz";

        /// The localhost address.
        private const string LocalHost = "127.0.0.1";

        /// The string containing the regular expression containing the process ID.
        private static readonly Regex RegexMonitorStatusProcessId = new Regex(".*?<tr><td>HawkSyntheticNodeApplication</td><td>(\\d+\\.\\d+\\.\\d+\\.\\d+)</td><td>[^<]*?</td><td>(\\d+)", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);

        /// Specifies the configuration parameter, key name for amount of time (sec) to wait before checking whether HawkSyntheticNodeApplication process instances are working.
        private const string ParameterConfirmAttemptSleepSec = "ManagerJobConfirmAttemptSleepSec";

        /// Specifies the configuration parameter, key name for amount of time (sec) to wait before checking whether HawkSyntheticNodeApplication process instances are working.
        private const string ParameterConfirmAttemptSleepSecDescription = "Specifies the #-of-sec to wait before checking whether a new HawkSyntheticNodeApplication instance is up and running properly.";

        /// Specifies the confirm-attempt-sleep #-of-sec's limits.
        private static readonly ConfigParameterIntegerLimits ParameterConfirmAttemptSleepSecLimits = new ConfigParameterIntegerLimits(5, 1, 10);

        /// Specifies the configuration parameter, key name for the #-of-confirmation-attempts to wait before a new instance is marked as unconfirmed.
        private const string ParameterMaxConfirmAttempts = "ManagerJobMaxConfirmAttempts";

        /// Specifies the configuration parameter description for the #-of-confirmation-attempts to wait before a new instance is marked as unconfirmed.
        private const string ParameterMaxConfirmAttemptsDescription = "Specifies the #-of-attempts to confirm the creation of a new HawkSyntheticNodeApplication instance.";

        /// Specifies the max-#-of-attempts limits.
        private static readonly ConfigParameterIntegerLimits ParameterMaxConfirmAttemptsLimits = new ConfigParameterIntegerLimits(3, 1, 5);

        /// Specifies the configuration parameter, key name for the max-uptime (in seconds) in order for an instance of HawkSyntheticNodeApplication to get restarted.  This is utilized to ensure the 'HawkSyntheticNodeApplication' instances are up-to-date (via AutoInstall, which only occurs for the application-index #0), in case the application is frozen and not detected by the manager-job, and for clearing the snb-instance process caches (like for ssl-failures and odd internal caching as seen in some flash files).
        private const string ParameterMaxUptimeSecForRestart = "ManagerJobMaxUptimeSecForRestart";

        /// Specifies the configuration parameter description for the max-uptime (in seconds) in order for an instance of HawkSyntheticNodeApplication to get restarted.
        private const string ParameterMaxUptimeSecForRestartDescription = "Specifies the max-uptime (in seconds) in order for an instance of HawkSyntheticNodeApplication to get restarted.  This is utilized to ensure the 'HawkSyntheticNodeApplication' instances are up-to-date (via AutoInstall, which only occurs for the application-index #0), in case the application is frozen and not detected by the manager-job, and for clearing the snb-instance process caches (like for ssl-failures and odd internal caching as seen in some flash files).";

        /// Specifies the max-uptime (in seconds) in order for an instance of HawkSyntheticNodeApplication to get restarted limits.
        private static readonly ConfigParameterIntegerLimits ParameterMaxUptimeSecForRestartLimits = new ConfigParameterIntegerLimits(600, 300, 604800);

        /// Specifies the configuration parameter for the max-wait-time for shutdown in seconds (i.e. the max-wait-time to wait for shutdown process of process instances).
        private const string ParameterMaxWaitTimeForShutdownSec = "ManagerJobMaxWaitTimeForShutdownSec";

        /// Specifies the configuration parameter description for the max-wait-time for shutdown in seconds (i.e. the max-wait-time to wait for shutdown process of process instances).
        private const string ParameterMaxWaitTimeForShutdownSecDescription = "Specifies the max-#-of-seconds after issuing a shutdown (or restart) before forcing the given 'HawkSyntheticNodeApplication' instance to be killed.";

        /// Specifies the max-wait-time for shutdown in seconds (i.e. the max-wait-time to wait for shutdown process of process instances) limits.
        private static readonly ConfigParameterIntegerLimits ParameterMaxWaitTimeForShutdownSecLimits = new ConfigParameterIntegerLimits(60, 60, 300);

        /// Specifies the min #-of-consecutive-CPU-triggered instances to trigger a shutdown.
        private const string ParameterMinConsecutiveCpuTriggersInstanceForShutdown = "ManagerJobMinConsecutiveCpuTriggersInstanceForShutdown";

        /// Specifies the min #-of-consecutive-CPU-triggered instances to trigger a shutdown description.
        private const string ParameterMinConsecutiveCpuTriggersInstanceForShutdownDescription = "Specifies the min-consecutive #-of-instance-triggered CPU usage intervals that could trigger a restart of the 'HawkSyntheticNodeApplication' instances.";

        /// Specifies the min #-of-consecutive-CPU-triggered instances to trigger a shutdown description limits.
        private static readonly ConfigParameterIntegerLimits ParameterMinConsecutiveCpuTriggersInstanceForShutdownDescriptionLimits = new ConfigParameterIntegerLimits(2, 1, 15);

        /// Specifies the min #-of-consecutive-CPU-triggered total to trigger a shutdown.
        private const string ParameterMinConsecutiveCpuTriggersTotalForShutdown = "ManagerJobMinConsecutiveCpuTriggersTotalForShutdown";

        /// Specifies the min #-of-consecutive-CPU-triggered total to trigger a shutdown description.
        private const string ParameterMinConsecutiveCpuTriggersTotalForShutdownDescription = "Specifies the min-consecutive #-of-total-triggered CPU usage intervals that could trigger a restart of the 'HawkSyntheticNodeApplication' instances.";

        /// Specifies the min #-of-consecutive-CPU-triggered total to trigger a shutdown description limits.
        private static readonly ConfigParameterIntegerLimits ParameterMinConsecutiveCpuTriggersTotalForShutdownDescriptionLimits = new ConfigParameterIntegerLimits(2, 1, 15);

        /// Specifies the min #-of-consecutive-CPU-inactivity to trigger a shutdown.
        private const string ParameterMinConsecutiveCpuInactivityTriggersForShutdown = "ManagerJobMinConsecutiveCpuInactivityTriggersForShutdown";

        /// Specifies the min #-of-consecutive-CPU-inactivity to trigger a shutdown description.
        private const string ParameterMinConsecutiveCpuInactivityTriggersForShutdownDescription = "Specifies the min-consecutive intervals where the 'HawkSyntheticNodeApplication' has too little processor activity, hence causing a trigger to shutdown the application.  The trigger point is based on the CPU activity being less-than-or-equal to the 'CpuInactivityTrigger' setting.";

        /// Specifies the min #-of-consecutive-CPU-inactivity to trigger a shutdown description limits.
        private static readonly ConfigParameterIntegerLimits ParameterMinConsecutiveCpuInactivityTriggersForShutdownLimits = new ConfigParameterIntegerLimits(4, 1, 30);

        /// Specifies the min #-of-consecutive-unknown-application-indexes to trigger a shutdown.
        private const string ParameterMinConsecutiveUnknownApplicationIndexForShutdown = "ManagerJobMinConsecutiveUnknownApplicationIndexForShutdown";

        /// Specifies the min #-of-consecutive-unknown-application-indexes to trigger a shutdown description.
        private const string ParameterMinConsecutiveUnknownApplicationIndexForShutdownDescription = "Specifies the min-consecutive #-of-intervals in which the application-index wasn't obtained from a given 'HawkSyntheticNodeApplication' instance to force a shutdown.";

        /// Specifies the min #-of-consecutive-unknown-application-indexes to trigger a shutdown description limits.
        private static readonly ConfigParameterIntegerLimits ParameterMinConsecutiveUnknownApplicationIndexForShutdownDescriptionLimits = new ConfigParameterIntegerLimits(3, 1, 5);

        /// Specifies the frequency (in seconds) for how often the manager job runs.
        private const string ParameterRunFrequencySec = "ManagerJobRunFrequencySec";

        /// Specifies the frequency (in seconds) for how often the manager job description.
        private const string ParameterRunFrequencySecDescription = "Specifies the frequency (in seconds) for how often the manager job runs.";

        /// Specifies the frequency (in seconds) for how often the manager job limits.
        private static readonly ConfigParameterIntegerLimits ParameterRunFrequencySecLimits = new ConfigParameterIntegerLimits(40, 1, 300);

        /// Specifies the min-memory-usage to suspend an 'iexplore' instance.
        private const string ParameterMinIExploreInstanceMemoryUsageToForceKill = "ManagerJobMinIExploreInstanceMemoryUsageToForceKill";

        /// Specifies the min-memory-usage to suspend an 'iexplore' instance description.
        private const string ParameterMinIExploreInstanceMemoryUsageToForceKillDescription = "Specifies the min-amount-of-memory-usage taken up by any 'iexplore' instance, to force the killing of that instance.  This is done because sometimes 'iexplore' instances get lauched by the SNB instances, and they can consume a lot of memory, which can impact the perforance of the synthetic-jobs on the machine.";

        /// Specifies the min-memory-usage to suspend an 'iexplore' instance description limits.
        private static readonly ConfigParameterIntegerLimits ParameterMinIExploreInstanceMemoryUsageToForceKillLimits = new ConfigParameterIntegerLimits(100000000, 25000000, 500000000);  // 100MB

        /// Specifies the min-uptime to suspend an 'iexplore' instance.
        private const string ParameterMinIExploreInstanceUptimeSecToForceKill = "ManagerJobMinIExploreInstanceUptimeSecToForceKill";

        /// Specifies the min-uptime to suspend an 'iexplore' instance description.
        private const string ParameterMinIExploreInstanceUptimeSecToForceKillDescription = "Specifies the min-amount-of-uptime (sec) for any 'iexplore' instance, to force the killing of that instance.  This is done because sometimes 'iexplore' instances get lauched by the SNB instances, and they may not take up much memory, but they'll linger until the OS reboots or manually cleaned up.";

        /// Specifies the min-uptime to suspend an 'iexplore' instance description limits.
        private static readonly ConfigParameterIntegerLimits ParameterMinIExploreInstanceUptimeSecToForceKillLimits = new ConfigParameterIntegerLimits(3600, 300, 2592000);  // 30 days

        /// Specifies the frequency (in seconds) to check for 'iexplore' processes consuming too much memory.
        private const string ParameterIExploreCheckRunFrequencySec = "ManagerJobIExploreCheckRunFrequencySec";

        /// Specifies the frequency (in seconds) to check for 'iexplore' processes consuming too much memory description.
        private const string ParameterIExploreCheckRunFrequencySecDescription = "Specifies the frequency (in seconds) to check for 'iexplore' processes consuming too much memory.";

        /// Specifies the frequency (in seconds) to check for 'iexplore' processes consuming too much memory limits.
        private static readonly ConfigParameterIntegerLimits ParameterIExploreCheckRunFrequencySecLimits = new ConfigParameterIntegerLimits(300, 60, 3600);  // 1 hour

        /// Parameter to specify whether or not to launch SNB-IE Monitors via a launcher in the interactive desktop session.  By default, we stil use the 'service-context manager-job' to launch the actual monitor instances.
        private const string ParameterIExploreLaunchWithInteractiveUser = "IExploreLaunchWithInteractiveUser";

        /// Description for 'Parameter_IExplore_LaunchWithInteractiveUser'.
        private const string ParameterIExploreLaunchWithInteractiveUserDescription = "If set, will use the interactive user to launch the SNB-IE Monitor processes in an interactive desktop.";

        /// Default value for 'Parameter_IExplore_LaunchWithInteractiveUser'.
        private const bool ParameterIExploreLaunchWithInteractiveUserDefault = true;

        /// The initial size of the per-HTTP-response data-buffer.
        private const int ResponseBufferSize = 16 * 1024;  // 16K

        /// Registry key for overriding the default address selection if busy.
        private const string RegKeyOverrideDefaultAddressSelection = "OverrideDefaultAddressSelection";

        /// Registry key for setting the maximum cache TTL.
        private const string RegKeyMaxCacheTtl = "MaxCacheTTL";

        /// Registry value for setting the maximum cache TTL value.
        private const int RegKeyMaxCacheTtlValue = 172800;  // 2 days

        #endregion

        #region Fields

        /// Singleton instance.
        private static IEBrowserManagerJob _instance;

        /// Lock object.
        private static object _lockObject = new object();

        /// The configured amount of time (sec) to sleep, after starting a new instance, before checking to see whether the new instance is running.
        private static int _confirmAttemptSleepSec = ParameterConfirmAttemptSleepSecLimits.DefaultInt;

        /// The max-confirm-attempts.
        private static int _maxConfirmAttempts = ParameterMaxConfirmAttemptsLimits.DefaultInt;

        /// The amount of time (sec) to keep a 'HawkSyntheticNodeApplication' alive before restarting.
        private static int _maxUptimeSecForRestart = ParameterMaxUptimeSecForRestartLimits.DefaultInt;

        /// The max-wait-time for shutdown in seconds (i.e. the max-wait-time to wait for shutdown process of process instances).
        private static int _maxWaitTimeForShutdownSec = ParameterMaxWaitTimeForShutdownSecLimits.DefaultInt;

        /// The min #-of-consecutive-CPU-triggered instances to trigger a shutdown.
        private static int _minConsecutiveCpuTriggersInstanceForShutdown = ParameterMinConsecutiveCpuTriggersInstanceForShutdownDescriptionLimits.DefaultInt;

        /// The min #-of-consecutive-CPU-triggered total to trigger a shutdown.
        private static int _minConsecutiveCpuTriggersTotalForShutdown = ParameterMinConsecutiveCpuTriggersTotalForShutdownDescriptionLimits.DefaultInt;

        /// The min #-of-consecutive-CPU-inactivity to trigger a shutdown.
        private static int _minConsecutiveInactivityTriggersForShutdown = ParameterMinConsecutiveCpuInactivityTriggersForShutdownLimits.DefaultInt;

        /// The min-memory-usage to suspend an 'iexplore' instance.
        private static int _minIExploreInstanceMemoryUsageToForceKill = ParameterMinIExploreInstanceMemoryUsageToForceKillLimits.DefaultInt;

        /// The min-uptime to suspend an 'iexplore' instance.
        private static int _minIExploreInstanceUptimeSecToForceKill = ParameterMinIExploreInstanceUptimeSecToForceKillLimits.DefaultInt;

        /// The min #-of-consecutive-unknown-application-indexes to trigger a shutdown.
        private static int _minConsecutiveUnknownApplicationIndexForShutdown = ParameterMinConsecutiveUnknownApplicationIndexForShutdownDescriptionLimits.DefaultInt;

        /// Static run frequency for 'ListJob'.
        private static int _runFrequencySecStatic = ParameterRunFrequencySecLimits.DefaultInt;

        /// The frequency (in seconds) to check for 'iexplore' processes consuming too much memory.
        private static int _browserCheckRunFrequencySec = ParameterIExploreCheckRunFrequencySecLimits.DefaultInt;

        /// Flag saying whether or not to launch SNB-IE Monitors via a launcher in the interactive desktop session.
        private static bool _launchWithInteractiveUser = ParameterIExploreLaunchWithInteractiveUserDefault;

        /// Array tracking the usage of application-indexes.
        private bool[] _arrayApplicationIndexesInUse;

        /// The #-of-consecutive-maximum-CPU-usage-total-intervals.
        private byte _consecutiveMaxCpuUsageTotalIntervals;

        /// The previous timestamp.
        private DateTime _previousTimestampUtc;

        /// The previous 'iexplore' timestamp.
        private DateTime _previousIExplorerCheckTimestampUtc;

        /// The previous registry timestamp.
        private DateTime _previousRegistryCheckTimestampUtc;

        /// The dictionary of processes.
        private Dictionary<int, BrowserProcessData> _dictionaryProcesses = new Dictionary<int, BrowserProcessData>();

        /// The registry helper for the HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters.
        private RegistryUtility _regCurrentControlSetServicesTcpipParametersLocalMachine = new RegistryUtility(Microsoft.Win32.Registry.LocalMachine, "SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters");
        private RegistryUtility _regCurrentControlSetServicesDnsParametersLocalMachine = new RegistryUtility(Microsoft.Win32.Registry.LocalMachine, "SYSTEM\\CurrentControlSet\\Services\\DNS\\Parameters");

        /// The current stats structure.
        private IEBrowserManagerJobStats _stats;

        /// The max-simultaneous-processes as calculated for this machine/instance.
        private int _maxProcessesActual;

        /// The latest synthetic-node-application file-version.
        private string _syntheticNodeApplicationFileVersion;

        /// The url.
        private string _url;

        /// The max-uptime for restarts span.
        private TimeSpan _spanMaxUptimeForRestart;

        private TimeSpan _spanMaxWaitTimeForShutdown;

        /// The WinHttp handle.
        private WinHttp _winHttp;

        #endregion

        #region Properties

        /// Singleton instance. can be null.
        public static IEBrowserManagerJob Instance => _instance;

        /// Accessor for '_confirmAttemptSleepSec'.
        public static int ConfirmAttemptSleepSec => _confirmAttemptSleepSec;

        /// Accessor for '_maxConfirmAttempts'.
        public static int MaxConfirmAttempts => _maxConfirmAttempts;

        public static int RunFrequencySecStatic => _runFrequencySecStatic;

        public int MaxProcessesActual => _maxProcessesActual;

        #endregion

        #region IMonitorQuery

        /// The monitor name for querying via 'MonitorService'. Must not be null or empty.
        #region Implementation of IMonitorQuery

        public string MonitorName => "manager-job-ie";

        /// The monitor description. A null (Nothing) returned value means to use the standard description (an empty string means there is no description).
        public string MonitorDescription => "Displays the historical stats for the 'IE' manager-job, namely the #-of-HawkSyntheticNodeApplication processes, memory-usage, CPU-usage and more.";

        #endregion

        #endregion

        #region Constructors

        protected IEBrowserManagerJob (int coresPerMachine = 0) : base(CacheFileVersion, CacheFileName, FileUtility.DirectoryCache)
        {
            // The list job does not treat its first run specially here.
            IsFirstIteration = false;
            // The static frequency is copied once at construction, so config changes made later do
            // not alter this instance's schedule.
            RunFrequencySec = _runFrequencySecStatic;
            MaxListSize = CommonConfiguration.MaxManagerJobStatsToCache;
            MaxListSizeReductionPercentage = 1;
            // Caps the worker count at the smaller of the configured limit (or coresPerMachine
            // when non-zero) and a percentage of the logical processors, but never below 1. For
            // example, 8 processors at MaxInstancesPerProcessorPct 50 give Round(4.0) = 4, and
            // with MaxProcesses 6 the result is Min(6, 4) = 4.
            _maxProcessesActual = Math.Max(1, Math.Min(coresPerMachine == 0 ? CommonConfiguration.MaxProcesses : coresPerMachine, (int)Math.Round(Environment.ProcessorCount * (CommonConfiguration.MaxInstancesPerProcessorPct / 100.0))));
            // One slot per allowed worker, so an application-index is always in the range 0 to
            // _maxProcessesActual - 1 and doubles as the offset of the worker's status port.
            _arrayApplicationIndexesInUse = new bool[_maxProcessesActual];
            // The uptime and shutdown-wait spans are fixed at construction from the values
            // configured at that time.
            _spanMaxUptimeForRestart = new TimeSpan(0, 0, _maxUptimeSecForRestart);
            _spanMaxWaitTimeForShutdown = new TimeSpan(0, 0, _maxWaitTimeForShutdownSec);
            _winHttp = new WinHttp();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registers every tunable with its limits. Each setter writes a static field, so values
        /// must be set before Init for the constructor-derived spans, frequency and process limit
        /// to see them.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            var param = new ConfigParameter(ParameterConfirmAttemptSleepSec, ParameterConfirmAttemptSleepSecDescription, ParameterConfirmAttemptSleepSecLimits);
            param.OnSetValue += param_OnSetValueConfirmAttempSleepSec;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMaxConfirmAttempts, ParameterMaxConfirmAttemptsDescription, ParameterMaxConfirmAttemptsLimits);
            param.OnSetValue += param_OnSetValueMaxConfirmAttempts;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMaxUptimeSecForRestart, ParameterMaxUptimeSecForRestartDescription, ParameterMaxUptimeSecForRestartLimits);
            param.OnSetValue += param_OnSetValueMaxUptimeSecForRestart;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMinConsecutiveCpuTriggersInstanceForShutdown, ParameterMinConsecutiveCpuTriggersInstanceForShutdownDescription, ParameterMinConsecutiveCpuTriggersInstanceForShutdownDescriptionLimits);
            param.OnSetValue += param_OnSetValueMinConsecutiveCpuTriggeredInstanceForShutdown;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMinConsecutiveCpuTriggersTotalForShutdown, ParameterMinConsecutiveCpuTriggersTotalForShutdownDescription, ParameterMinConsecutiveCpuTriggersTotalForShutdownDescriptionLimits);
            param.OnSetValue += param_OnSetValueMinConsecutiveCpuTriggeredTotalForShutdown;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMinConsecutiveCpuInactivityTriggersForShutdown, ParameterMinConsecutiveCpuInactivityTriggersForShutdownDescription, ParameterMinConsecutiveCpuInactivityTriggersForShutdownLimits);
            param.OnSetValue += param_OnSetValueMinConsecutiveCpuInactivityTriggersForShutdown;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMinConsecutiveUnknownApplicationIndexForShutdown, ParameterMinConsecutiveUnknownApplicationIndexForShutdownDescription, ParameterMinConsecutiveUnknownApplicationIndexForShutdownDescriptionLimits);
            param.OnSetValue += param_OnSetValueMinConsecutiveUnknownApplicationIndexForShutdown;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMaxWaitTimeForShutdownSec, ParameterMaxWaitTimeForShutdownSecDescription, ParameterMaxWaitTimeForShutdownSecLimits);
            param.OnSetValue += param_OnSetValueMaxWaitTimeForShutdownSec;
            parameters.Add(param);

            param = new ConfigParameter(ParameterRunFrequencySec, ParameterRunFrequencySecDescription, ParameterRunFrequencySecLimits);
            param.OnSetValue += param_OnSetValueRunFrequencySec;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMinIExploreInstanceMemoryUsageToForceKill, ParameterMinIExploreInstanceMemoryUsageToForceKillDescription, ParameterMinIExploreInstanceMemoryUsageToForceKillLimits);
            param.OnSetValue += param_OnSetValueMinIExploreInstanceMemoryUsageToForceKill;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMinIExploreInstanceUptimeSecToForceKill, ParameterMinIExploreInstanceUptimeSecToForceKillDescription, ParameterMinIExploreInstanceUptimeSecToForceKillLimits);
            param.OnSetValue += param_OnSetValueMinIExploreInstanceUptimeSecToForceKill;
            parameters.Add(param);

            param = new ConfigParameter(ParameterIExploreCheckRunFrequencySec, ParameterIExploreCheckRunFrequencySecDescription, ParameterIExploreCheckRunFrequencySecLimits);
            param.OnSetValue += param_OnSetValueIExploreCheckRunFrequencySec;
            parameters.Add(param);

            new BoolConfigParameter(ParameterIExploreLaunchWithInteractiveUser, ParameterIExploreLaunchWithInteractiveUserDescription, ParameterIExploreLaunchWithInteractiveUserDefault,
                                    ConfigParameter.InputTypes.Optional | ConfigParameter.InputTypes.Config | ConfigParameter.InputTypes.Cmd | ConfigParameter.InputTypes.Hidden, v => _launchWithInteractiveUser = v)
                        .AddTo(parameters);
        }

        /// Creates the singleton instance and registers it for monitor queries.  May only be called once.
        public static IEBrowserManagerJob Init(int coresPerMachine = 0)
        {
            // The lock makes concurrent Init calls create at most one instance. The second caller
            // gets an exception.
            lock (_lockObject)
            {
                if (_instance != null)
                    throw new InvalidOperationException("The 'IEBrowserManagerJob' has already been initialized.");

                _instance = new IEBrowserManagerJob(coresPerMachine);
                // The instance is registered under MonitorName so the status page can query its
                // history.
                MonitorQuerySingleton.Instance.Add(_instance);
            }

            return _instance;
        }

        private static void param_OnSetValueIExploreCheckRunFrequencySec(object sender, EventArgs e)
        {
            _browserCheckRunFrequencySec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMinIExploreInstanceUptimeSecToForceKill(object sender, EventArgs e)
        {
            _minIExploreInstanceUptimeSecToForceKill = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMinIExploreInstanceMemoryUsageToForceKill(object sender, EventArgs e)
        {
            _minIExploreInstanceMemoryUsageToForceKill = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueConfirmAttempSleepSec(object sender, EventArgs e)
        {
            _confirmAttemptSleepSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueRunFrequencySec(object sender, EventArgs e)
        {
            _runFrequencySecStatic = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMinConsecutiveCpuInactivityTriggersForShutdown(object sender, EventArgs e)
        {
            _minConsecutiveInactivityTriggersForShutdown = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxConfirmAttempts(object sender, EventArgs e)
        {
            _maxConfirmAttempts = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMinConsecutiveCpuTriggeredInstanceForShutdown(object sender, EventArgs e)
        {
            _minConsecutiveCpuTriggersInstanceForShutdown = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMinConsecutiveCpuTriggeredTotalForShutdown(object sender, EventArgs e)
        {
            _minConsecutiveCpuTriggersTotalForShutdown = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMinConsecutiveUnknownApplicationIndexForShutdown(object sender, EventArgs e)
        {
            _minConsecutiveUnknownApplicationIndexForShutdown = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxWaitTimeForShutdownSec(object sender, EventArgs e)
        {
            _maxWaitTimeForShutdownSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxUptimeSecForRestart(object sender, EventArgs e)
        {
            _maxUptimeSecForRestart = ((ConfigParameter)sender).ValueInt;
        }

        /// Parses the given responsed data (from a 'status' request to a 'HawkSyntheticNodeApplication' for the process ID (which should be the parent PID of the SNB instance).
        /// The ASCII encoded data obtained from the HTTP response from a 'status' request.
        /// The output version of the SNB instance from the status request.
        /// The parsed ID, otherwise 0 if not found.
        private static int ParseIdFromMonitorData(string data, ref string version)
        {
            // Returns 0 when the status table has no worker row. Group 1 is the dotted version and
            // group 2 is the PID. On no match, version keeps whatever value the caller passed in.
            int id = 0;

            var match = RegexMonitorStatusProcessId.Match(data);
            if ( match.Success )
            {
                version = match.Groups[1].ToString();
                id = int.Parse(match.Groups[2].ToString(), CultureInfo.InvariantCulture);
            }

            return id;
        }

        public override bool DoWork ()
        {
            // The version is read from the executable's file info once. After that, running
            // instances at index 0 keep it updated.
            if (_syntheticNodeApplicationFileVersion == null)
                GetSyntheticNodeApplicationFileInfo();

            CommonConfiguration.InitializeMemoryChecks();

            // A MaxMemoryUsage of zero or less disables all management. Only the base list work
            // runs.
            if (0 < CommonConfiguration.MaxMemoryUsage)
            {
                if (SyntheticNodeConfigurationJob.IsEnabledForMonitorTypeBrowserIE)
                {
                    // A fresh stats record is filled by the steps below and appended at the end.
                    // The order matters: the dictionary is refreshed before the totals, forced
                    // kills free their indexes before the limit checks, and restarts run before
                    // new instances are started.
                    _stats = new IEBrowserManagerJobStats();
                    DoIExploreInstanceChecks();
                    CheckRegistrySettings();
                    UpdateProcessDictionary();
                    UpdateTotalStats();
                    CheckForShutdownsForced();
                    CheckForShutdowns();
                    CheckForRestarts();
                    EnsureEnoughInstances();
                    Add(_stats);
                }
                else
                    DoTerminateShutdowns("SNB-IE Deactivated via Node Configuration", false);
            }

            return base.DoWork();
        }

        /// Sends the output data to the output stream.
        /// A monitor-specific parameter collection.
        /// Contains monitor-specific response context information.
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var html = new HtmlWriter();
            var format = MonitorFormat.Html;
            var name = MonitorName;
            if (!SyntheticNodeConfigurationJob.IsEnabledForMonitorTypeBrowserIE)
                name += " (PAUSED)";

            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, name));
            html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listData, true /* Show footer. */));
            html.BodyEndHtmlEnd();

            return html.ToString();
        }

        public override void Stop (int timeoutMSec)
        {
            // All workers are killed before the base job stops.
            DoTerminateShutdowns("Service Termination", true);
            base.Stop(timeoutMSec);
        }

        protected override void Initialize ()
        {
            base.Initialize();
            // Cached history loaded from disk is sorted before new entries are appended.
            Sort();

            var systemMonitorSingleton = SystemMonitorSingleton.Instance;
            if (systemMonitorSingleton == null)
                throw new InvalidOperationException("The 'SystemMonitorSingleton' was not instantiated.");

            systemMonitorSingleton.OnMonitorResults += systemMonitorSingleton_OnMonitorResults;
        }

        private void systemMonitorSingleton_OnMonitorResults (object sender, SystemMonitorSingletonEventArgs e)
        {
                var dictionary = e.JsonDictionary;
                var count = 0;
                IEBrowserManagerJobStats stats = null;
                // The newest record is read under the list lock, because the job thread appends to
                // it.
                lock (_lockList)
                {
                    count = _listData.Count;
                    if (0 < count)
                        stats = _listData[count - 1];
                }

                if (stats != null)
                    dictionary["snb_instances"] = new JsonObject(stats.TotalProcesses);
        }

        #region DoIExploreInstanceChecks

        private void DoIExploreInstanceChecks ()
        {
            var currentTimeUtc = DateTime.UtcNow;
            // This runs at most once every _browserCheckRunFrequencySec seconds (default 300). The
            // MinValue test makes the first call always run.
            if (!_previousIExplorerCheckTimestampUtc.Equals(DateTime.MinValue) && (currentTimeUtc - _previousIExplorerCheckTimestampUtc).TotalSeconds < _browserCheckRunFrequencySec)
                return;

            var log = Log;
            var timerLogger = new LoggerTimer(log);
            var processes = ProcessUtility.GetProcessesByName(IExploreName);
            var totalIterations = processes.Length;
            var procList = new List<BrowserProcessInfo>();
            Process proc;
            var totalMemUsageCalc = 0L;
            for (var index = 0; index < totalIterations; ++index)
            {
                proc = processes[index];
                try
                {
                    var procId = proc.Id;
                    var memUsage = proc.PrivateMemorySize64;
                    var uptime = currentTimeUtc - proc.StartTime.ToUniversalTime();

                    // Memory is tested before uptime, so an instance over both limits is logged
                    // with the memory reason. Only instances under both limits count toward the
                    // total-memory pass.
                    if (memUsage >= _minIExploreInstanceMemoryUsageToForceKill)
                    {
                        log?.From().Warn("Killing '{0}' instance #{1} due to instance memory usage being too high ({2:n0} bytes).",
                                         IExploreName, procId, memUsage);
                        timerLogger.Counter++;
                        proc.Kill();
                    }
                    else if (uptime.TotalSeconds >= _minIExploreInstanceUptimeSecToForceKill)
                    {
                        log?.From().Warn("Killing '{0}' instance #{1} due to instance uptime being too high ({2:f0} sec).",
                                         IExploreName, procId, uptime.TotalSeconds);
                        timerLogger.Counter++;
                        proc.Kill();
                    }
                    else
                    {
                        procList.Add(new BrowserProcessInfo(procId, memUsage, proc));
                        totalMemUsageCalc += memUsage;
                    }
                }
                catch (Exception)
                {
                    // NOT TRACKED on purpose.
                }
            }

            // Survivors of the per-instance checks are killed largest first until their summed
            // private memory drops below the total threshold. For example, with a 500 MB threshold
            // and survivors of 300, 200 and 100 MB, the total of 600 triggers the kill of the 300
            // MB instance, and the new total of 300 stops the loop.
            if (CommonConfiguration.MinTotalMemoryUsageToKillBrowser <= totalMemUsageCalc && 0 < procList.Count)
            {
                // The sort order comes from BrowserProcessInfo's comparison, which sorts by memory
                // usage descending.
                procList.Sort();  // Order by memory-usage descending.
                totalIterations = procList.Count;
                for (var index = 0; index < totalIterations; ++index)
                {
                    if (totalMemUsageCalc < CommonConfiguration.MinTotalMemoryUsageToKillBrowser)
                        break;

                    var procInfo = procList[index];
                    proc = procInfo.Proc;
                    try
                    {
                        log?.From().Warn("Killing '{0}' instance #{1} due to total memory usage being too high (instance={2:n0}; total={3:n0}).",
                                         IExploreName, procInfo.Id, procInfo.MemoryUsage, totalMemUsageCalc);
                        // The total is reduced before Kill, so a failed kill still counts as freed
                        // memory and the loop can stop early.
                        totalMemUsageCalc -= procInfo.MemoryUsage;
                        timerLogger.Counter++;
                        proc.Kill();
                    }
                    catch (Exception)
                    {
                        // NOT TRACKED on purpose.
                    }
                }
            }

            _previousIExplorerCheckTimestampUtc = currentTimeUtc;
            // The counter holds the number of kills at this point and is stored capped at 255 to
            // fit the byte field. It is then reused to hold the number of processes seen, for the
            // timing log.
            _stats.CountKilledIExploreProcesses = (byte)Math.Min(timerLogger.Counter, 255);
            timerLogger.Counter = totalIterations;
            timerLogger.Stop();
            ObjectUtility.SafeClearAndUnrootList(ref procList);
            ObjectUtility.SafeDisposeAndUnrootArray(ref processes);
        }

        #endregion

        #region CheckRegistrySetting

        private void CheckRegistrySettings ()
        {
            var currentTimeUtc = DateTime.UtcNow;
            // Registry settings are checked at most once an hour, and always on the first call.
            if (!_previousRegistryCheckTimestampUtc.Equals(DateTime.MinValue) && (currentTimeUtc - _previousRegistryCheckTimestampUtc).TotalSeconds < 3600 /* 1 hour */)
                return;

            var log = Log;
            var timerLogger = new LoggerTimer(log);

            var valueOverrideDefaultAddressSelection = _regCurrentControlSetServicesTcpipParametersLocalMachine.GetValue(RegKeyOverrideDefaultAddressSelection, true);
            try
            {
                // The setting is forced to exactly 1. A missing value and any other value are both
                // overwritten.
                if (valueOverrideDefaultAddressSelection == null || (int)valueOverrideDefaultAddressSelection != 1)
                {
                    _regCurrentControlSetServicesTcpipParametersLocalMachine.SetValue(RegKeyOverrideDefaultAddressSelection, 1);
                    timerLogger.Counter++;
                }

            }
            catch (Exception)
            {
                // Not tracked on purpose.
            }

            try
            {
                var valueMaxCacheTtl = _regCurrentControlSetServicesDnsParametersLocalMachine.GetValue(RegKeyMaxCacheTtl, true);
                // The DNS cache TTL is only raised, never lowered. A value of 172800 (two days) or
                // more is left alone.
                if (valueMaxCacheTtl == null || (int)valueMaxCacheTtl < RegKeyMaxCacheTtlValue)
                {
                    _regCurrentControlSetServicesDnsParametersLocalMachine.SetValue(RegKeyMaxCacheTtl, RegKeyMaxCacheTtlValue);
                    timerLogger.Counter++;
                    var success = false;
                    var scExe = System.IO.Path.Combine(Environment.SystemDirectory, "sc.exe");
                    // The DNS service is restarted so the new TTL takes effect. The start is only
                    // attempted when the stop exits with code 0 within 5 seconds.
                    var startInfo = new ProcessStartInfo(scExe, $"stop dns");
                    startInfo.UseShellExecute = false;
                    using (var proc = Process.Start(startInfo))
                    {
                        if (proc.WaitForExit(5000) && proc.ExitCode == 0)
                        {
                            startInfo.Arguments = $"start dns";
                            using (var proc2 = Process.Start(startInfo))
                            {
                                // Success here means only that sc.exe finished within 5 seconds;
                                // its exit code is not checked.
                                if (proc2.WaitForExit(5000))
                                {
                                    success = true;
                                    log?.From().Info("'dns' service restart successful");
                                }
                            }
                        }

                        if (!success)
                        {
                            log?.From().Warn("'dns' service restart failed");
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Not tracked on purpose.
            }

            _previousRegistryCheckTimestampUtc = currentTimeUtc;
            timerLogger.Stop();
        }

        #endregion

        #region UpdateProcessDictionary

        /// Update's the '_dictionary' using the latest 'Process' list.
        private void UpdateProcessDictionary ()
        {
            var iterator = new LoggerTimer(Log);
            var found = false;
            var currentTimeUtc = DateTime.UtcNow;
            // Zero on the first run, so the first CPU sample of each tracked process has no
            // elapsed interval to measure against.
            var diffTime = !_previousTimestampUtc.Equals(DateTime.MinValue) ? currentTimeUtc - _previousTimestampUtc : TimeSpan.Zero;
            var processes = ProcessUtility.GetProcessesByName(HawkSyntheticNodeApplicationName);
            Process proc;
            BrowserProcessData procData;
            var count = processes.Length;
            var index = 0;
            int id;
            var unknownList = new List<Process>();
            var mapFoundInCurrentList = new Dictionary<int, bool>();
            var idListToRemove = new List<int>();
            for (; index < count; ++index)
            {
                proc = processes[index];
                id = proc.Id;
                mapFoundInCurrentList[id] = true;

                // Processes not yet tracked are handed to discovery, which takes ownership of
                // them. Tracked processes without a shutdown request are refreshed from the new
                // Process object. For tracked processes that already have a shutdown request, the
                // fresh object is disposed, because the dictionary keeps its own.
                if (!_dictionaryProcesses.TryGetValue(id, out procData))
                    unknownList.Add(proc);
                else if (!procData.HasShutdownRequest)
                    procData.Update(proc, diffTime);
                else
                    ObjectUtility.SafeDispose(ref proc);
            }

            // Remove the dictionary entries that no longer exist. 
            if (0 < _dictionaryProcesses.Count)
            {
                foreach (var kvp in _dictionaryProcesses)
                {
                    // Entries whose PID is missing from the current process list have exited.
                    // Their keys are collected first, because the dictionary cannot be modified
                    // while it is being enumerated.
                    if (!mapFoundInCurrentList.TryGetValue(kvp.Value.ProcessId, out found))
                    {
                        idListToRemove.Add(kvp.Key);
                        kvp.Value.Dispose();
                    }
                }

                count = idListToRemove.Count;
                for (index = 0; index < count; ++index)
                {
                    id = idListToRemove[index];
                    _dictionaryProcesses.Remove(id);
                }
            }


            // The in-use slots are rebuilt from the surviving entries before discovery, so
            // discovery only probes indexes that no tracked process holds.
            UpdateDictionaryApplicationIndexesInUse();
            DetermineApplicationIndexesFromUnknownProcesses(unknownList);
            _previousTimestampUtc = currentTimeUtc;
            _stats.TimestampUtc = _previousTimestampUtc;
            // count holds the number of removed entries at this point, not the number of processes
            // scanned.
            iterator.Counter = count;
            if (0 < unknownList.Count)
                iterator.Suffix = $"unknown={unknownList.Count}";
            iterator.Stop();
        }

        #endregion

        #region UpdateTotalStats

        /// Update the '_stats' with the total percentages and totals.
        private void UpdateTotalStats ()
        {
            // The byte cast assumes fewer than 256 tracked processes.
            _stats.TotalProcesses = (byte)_dictionaryProcesses.Count;
            if (0 < _dictionaryProcesses.Count)
            {
                BrowserProcessData procData;
                foreach (var kvp in _dictionaryProcesses)
                {
                    procData = kvp.Value;
                    _stats.TotalProcessesCpuUsage += procData.LatestCpuUsagePercentageTotal;
                    _stats.TotalProcessesMemoryUsage += procData.LatestMemoryUsage;
                }
            }
        }

        #endregion

        #region CheckForShutdownsForced

        /// Checks for shutdown request issuing of not-responding or not-found instances.
        private void CheckForShutdownsForced ()
        {
            if (_dictionaryProcesses.Count == 0)
                return;

            BrowserProcessData procData;
            Process proc;
            TimeSpan diffTime;
            var shutdown = false;
            var found = false;
            string reason = null;
            string version = null;
            var listShutdownForced = new List<BrowserProcessData>();
            foreach (var kvp in _dictionaryProcesses)
            {
                procData = kvp.Value;
                // Instances that are new and already confirmed are exempt from all forced-shutdown
                // checks in this interval.
                if (procData.IsNew && procData.IsConfirmed)
                    continue;  // No checks for processes that are just starting up.

                proc = procData.ProcessObject;
                shutdown = false;
                version = null;
                if (procData.HasShutdownRequest)
                {
                    // Check if shutdown has frozen or not-responding for too long.
                    diffTime = _previousTimestampUtc - procData.ShutdownTimeUtc;
                    // An instance that has not exited within the shutdown wait (default 60 s,
                    // range 60–300) after its request is killed.
                    if (_spanMaxWaitTimeForShutdown <= diffTime)
                    {
                        shutdown = true;
                        reason = $"'MaxWaitTimeForShutdownSec' exceeded ({TimeSpanUtility.GetString(diffTime)} > {TimeSpanUtility.GetString(_spanMaxWaitTimeForShutdown)})";
                    }
                }
                else if (!(proc.Responding && proc.Id != 0))
                {
                    shutdown = true;
                    reason = "Not-Responding";
                }
                else if (-1 == procData.ApplicationIndex)
                {
                    shutdown = true;
                    reason = "Unknown Application-Index";
                }
                else if (GetApplicationIndexForProcess(proc, procData.ApplicationIndex, true, false, ref version, out found))
                {
                    procData.ConsecutiveUnknownApplicationIndex = 0;
                    procData.Version = version;
                    if (!procData.IsConfirmed)
                        procData.IsConfirmed = true;
                }
                else if (++procData.ConsecutiveUnknownApplicationIndex >= _minConsecutiveUnknownApplicationIndexForShutdown)
                {
                    shutdown = true;
                    reason = "Unconfirmed Application-Index too many times";
                }

                if (shutdown)
                {
                    if (!ForceShutdown(procData, reason))
                        _stats.CountExceptions++;
                    _stats.CountShutdownsForced++;

                    // Track the app-index that was just shutdown so it can be reused for the next-startup (for EnsureEnoughInstances()).
                    listShutdownForced.Add(procData);
                }
            }

            // Get rid of all instances that had to be forced to shutdown.
            if (0 < listShutdownForced.Count)
            {
                foreach (var instanceData in listShutdownForced)
                {
                    _dictionaryProcesses.Remove(instanceData.ProcessId);
                    // An index of -1 means no slot was ever held, so there is nothing to free.
                    if (0 <= instanceData.ApplicationIndex)
                        _arrayApplicationIndexesInUse[instanceData.ApplicationIndex] = false;
                    instanceData.Dispose();
                }
            }
        }

        private bool ForceShutdown (BrowserProcessData procData, string reason)
        {
            var success = true;
            var log = Log as Logger;
            var proc = procData.ProcessObject;
            var procId = procData.ProcessId;
            var errMsg = $"(pid={procId}, application_index={procData.ApplicationIndex}, test_id={procData.TestKey}, reason=\"{reason}\") ";
            try
            {
                proc.Refresh();
                // Unkillable processes are passed to the force-kill helper even when they report
                // as exited.
                if (!proc.HasExited || ProcessUtility.IsUnkillable(proc))
                {
                    if (!ProcessUtility.ForceKillRebootUnkillable(proc))
                    {
                        log?.From().Info(errMsg + " Killing process wasn't immediate. ProcessUtility will retry in a few seconds.");
                    }
                    else
                    {
                        log?.From().Info(errMsg + "Exited instance successfully");
                    }
                }
                else
                {
                    log?.From().Info(errMsg + "Instance had already exited");
                }
            }
            catch (Exception ex)
            {
                success = false;
                log?.From().Warn(ex, errMsg + "Failed to kill instance");
            }

            return success;
        }

        #endregion

        #region CheckForShutdowns

        /// Check for shutdown's based on active instances.
        private void CheckForShutdowns ()
        {
            var procCount = _dictionaryProcesses.Count;
            if (procCount == 0)
                return;

            var memoryLimit = false;
            var cpuLimit = false;
            var shutdownCount = 0;
            var startupList = new List<BrowserProcessData>();
            BrowserProcessData procData;
            var log = Log as Logger;
            var totalMemory = 0L;
            string reason = null;
            foreach (var kvp in _dictionaryProcesses)
            {
                procData = kvp.Value;
                if (procData.HasShutdownRequest)
                    continue;

                reason = null;
                // Memory is checked before the per-instance CPU streak, so an instance over both
                // limits reports the memory reason.
                if (procData.LatestMemoryUsage > CommonConfiguration.MaxMemoryUsagePerInstance)
                {
                    reason = $"'MaxMemoryUsagePerInstance' exceeded ({procData.LatestMemoryUsage} > {CommonConfiguration.MaxMemoryUsagePerInstance})";
                }
                else if (procData.ConsecutiveMaxCpuIntervals >= _minConsecutiveCpuTriggersInstanceForShutdown)
                {
                    reason = $"'MaxCpuUsageInstance' exceeded ({procData.LatestCpuUsagePercentageInstance} > {CommonConfiguration.MaxCpuUsageInstance}) enough consecutive times {_minConsecutiveCpuTriggersInstanceForShutdown}";
                }
                if (reason != null)
                {
                    MakeShutdownRequest(procData, false, reason, false);
                    shutdownCount++;
                }
            }

            // The total-CPU counter only advances in intervals where no per-instance shutdown was
            // issued. Any interval with a per-instance shutdown, or with total CPU at or under the
            // limit, resets it to zero. With the default of 2, two consecutive over-limit
            // intervals are needed.
            if (shutdownCount == 0 && _stats.TotalProcessesCpuUsage > CommonConfiguration.MaxCpuUsageTotal)
            {
                if (++_consecutiveMaxCpuUsageTotalIntervals >= _minConsecutiveCpuTriggersTotalForShutdown)
                {
                    cpuLimit = true;
                    reason = $"'MaxCpuUsageTotal' exceeded ({_stats.TotalProcessesCpuUsage:f2} > {CommonConfiguration.MaxCpuUsageTotal}) enough consecutive times {_minConsecutiveCpuTriggersTotalForShutdown}";
                }
            }
            else
                _consecutiveMaxCpuUsageTotalIntervals = 0;

            _stats.MaxCpuUsageTriggerTotalCounter = _consecutiveMaxCpuUsageTotalIntervals;

            // Each pass sheds at most one instance, the first after sorting (the oldest start time
            // among active, non-new instances), then recounts from scratch. The loop ends only
            // when neither the process-count nor the memory limit holds, or when no candidate is
            // left.
            for ( ;;)
            {
                foreach (var kvp in _dictionaryProcesses)
                {
                    procData = kvp.Value;
                    if (procData.HasShutdownRequest)
                    {
                        continue;
                    }

                    if (procData.IsNew)
                    {
                        continue;
                    }

                    startupList.Add(kvp.Value);

                    if (!cpuLimit)
                    {
                        try
                        {
                            totalMemory += procData.LatestMemoryUsage;
                        }
                        catch (Exception ex)
                        {
                            log?.From().Warn(ex, $"Failed to get the 'PrivateMemorySize64' for process #{procData.ProcessId}");
                        }
                    }
                }

                if (!cpuLimit)
                {
                    if (_maxProcessesActual < startupList.Count)
                    {
                        cpuLimit = true;
                        reason = $"'MaxProcesses' exceeded ({startupList.Count} > {_maxProcessesActual})";
                    }
                    else if (totalMemory > CommonConfiguration.MaxMemoryUsage)
                    {
                        memoryLimit = true;
                        reason = $"'MaxMemoryUsage' exceeded ({totalMemory} > {CommonConfiguration.MaxMemoryUsage})";
                    }
                }

                if (!(cpuLimit || memoryLimit) || 0 >= startupList.Count)
                    break; // no shutdown


                try
                {
                    // The sort order comes from BrowserProcessData's comparison, which sorts by
                    // start time ascending. A failed sort ends shedding for this interval.
                    startupList.Sort();  // Order by start-time, ascending.
                }
                catch (Exception ex)
                {
                    _stats.CountExceptions++;
                    log?.From().Warn(ex, "Failed to 'Sort' active process data");
                    break;  // No list available.  Must leave.
                }

                procData = startupList[0];
                // Asks for a real shutdown, not a restart, only when the CPU or count limit
                // triggered and more than one candidate remains. The last remaining instance is
                // therefore only ever restarted.
                MakeShutdownRequest(procData, cpuLimit && 1 < startupList.Count, reason, false);
                reason = null;
                totalMemory = 0;
                // The total-CPU trigger applies to the first pass only. Later passes recheck just
                // the process-count and memory limits.
                memoryLimit = cpuLimit = false;
                startupList.Clear();
            }
        }

        #endregion

        #region DoTerminateShutdowns

        /// Called when the service is shutting down (or another process exe).
        private void DoTerminateShutdowns (string reason, bool forceAll = false)
        {
            if (_dictionaryProcesses.Count == 0)
                return;

            var forceList = new List<BrowserProcessData>();
            var confirmedList = new List<BrowserProcessData>();
            BrowserProcessData procData;
            var index = 0;
            int count;
            foreach (var kvp in _dictionaryProcesses)
            {
                procData = kvp.Value;
                // On a normal deactivation, confirmed instances get a graceful shutdown request
                // and unconfirmed ones are killed. Instances that already have a request are left
                // as they are. With forceAll, every instance is killed.
                if (!forceAll)
                {
                    if (!procData.HasShutdownRequest)
                    {
                        if (procData.IsConfirmed)
                            confirmedList.Add(procData);
                        else
                            forceList.Add(procData);
                    }
                }
                else
                    forceList.Add(procData);
            }

            count = confirmedList.Count;
            for (index = 0; index < count; ++index)
            {
                procData = confirmedList[index];
                MakeShutdownRequest(procData, true, reason, true);
            }

            count = forceList.Count;
            for (index = 0; index < count; ++index)
            {
                procData = forceList[index];
                ForceShutdown(procData, @"Service Termination");
            }

            // Finally, any process with either executable name is killed, including ones never
            // tracked here.
            ForceKillChildProcesses();
        }

        /// Helper method for killing any child processes.
        public static void ForceKillChildProcesses()
        {
            // Kills by executable name, covering both the worker and its manual-test variant.
            ProcessUtility.ForceKillRunningProcess($"{HawkSyntheticNodeApplicationName}.exe");
            ProcessUtility.ForceKillRunningProcess($"{HawkSyntheticNodeApplicationManualTestAppName}.exe");
        }

        #endregion

        #region CheckForRestart

        /// Checks for restarts based on uptime.
        private void CheckForRestarts ()
        {
            var procCount = _dictionaryProcesses.Count;
            if (procCount == 0)
                return;

            BrowserProcessData procData;
            TimeSpan uptime;
            string reason = null;
            var log = Log as Logger;
            Dictionary<int, int> removeList = null;  // Note, the code to delete the entry is below in case of exception.
            foreach (var kvp in _dictionaryProcesses)
            {
                procData = kvp.Value;
                // Instances with a pending shutdown and new instances are exempt from restarts.
                if (procData.HasShutdownRequest || procData.IsNew)
                    continue;  // If shutdown is in process, then exit out.

                try
                {
                    reason = null;
                    uptime = _previousTimestampUtc - procData.StartupTimeUtc;
                    // The inactivity streak takes precedence over the uptime limit when both
                    // apply.
                    if (procData.ConsecutiveInactiveIntervals >= _minConsecutiveInactivityTriggersForShutdown)
                    {
                        reason = $"'MinConsecutiveCpuInactivityTriggersForShutdown' exceeded ({_minConsecutiveInactivityTriggersForShutdown})";
                    }
                    else if (uptime >= _spanMaxUptimeForRestart)
                    {
                        reason = $"'MaxUptimeSecForRestart' exceeded ({TimeSpanUtility.GetString(uptime, TimeSpanUtility.Format.MachineFriendlyWholeNumbers)} >= {TimeSpanUtility.GetString(_spanMaxUptimeForRestart, TimeSpanUtility.Format.MachineFriendlyWholeNumbers)})";
                    }

                    if (reason != null)
                    {
                        MakeShutdownRequest(procData, false, reason, false);
                    }
                }
                catch (Exception ex)
                {
                    // The keys and indexes are recorded and removed after enumeration. The slots
                    // are freed so the indexes can be reused.
                    if (removeList == null)
                        removeList = new Dictionary<int, int>();
                    removeList.Add(kvp.Key, procData.ApplicationIndex);
                    kvp.Value.Dispose();

                    _stats.CountExceptions++;
                    log?.From().Warn(ex, "Failed to get 'StartupTime' for instance (id={0}, application_index={1})",
                                     kvp.Key, procData.ApplicationIndex);
                }
            }

            if (removeList != null)
            {
                foreach (var removeEntry in removeList)
                {
                    _dictionaryProcesses.Remove(removeEntry.Key);

                    if (0 <= removeEntry.Value)
                        _arrayApplicationIndexesInUse[removeEntry.Value] = false;
                }
            }
        }

        #endregion

        #region EnsureEnoughInstances

        /// Get the 'HawkSyntheticNodeApplication' file-information.
        private FileInfo GetSyntheticNodeApplicationFileInfo ()
        {
            // A missing executable is logged on every call but is not fatal. EnsureEnoughInstances
            // simply returns.
            var fileInfo = new FileInfo(FileUtility.ConcatenateDirectoryAndFile(CommonConfiguration.ApplicationDirectory, $"{HawkSyntheticNodeApplicationName}.exe"));
            var log = Log as Logger;
            if (!fileInfo.Exists)
            {
                log?.From().Error("The '{0}' application does not exist in directory '{1}'!", HawkSyntheticNodeApplicationName, CommonConfiguration.ApplicationDirectory);
            }
            else if (_syntheticNodeApplicationFileVersion == null)
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(fileInfo.FullName);
                _syntheticNodeApplicationFileVersion = fileVersionInfo.FileVersion;
            }

            return fileInfo;
        }

        /// If there aren't enough running instances then start new instances.
        private void EnsureEnoughInstances ()
        {
            // No startups happen when the count limit is reached, or when the total memory of the
            // workers has reached the startup-prevention threshold.
            if (_dictionaryProcesses.Count >= _maxProcessesActual || _stats.TotalProcessesMemoryUsage >= CommonConfiguration.MinTotalMemoryUsageToPreventStartup)
                return;  // Exit early because there are enough active instances.

            var appFileInfo = GetSyntheticNodeApplicationFileInfo();
            var log = Log as Logger;
            var index = -1;
            var count = 0;
            var confirmAttempt = 0;
            var found = false;
            var isNonMatching = false;
            if (!appFileInfo.Exists)
                return;

            ProcessStartInfo startInfo;
            Process proc = null;
            string version = null;
            while (_dictionaryProcesses.Count < _maxProcessesActual)
            {
                index = -1;

                // The lowest free application-index is always used first.
                for (count = 0; count < _maxProcessesActual; ++count)
                {
                    if (!_arrayApplicationIndexesInUse[count])
                    {
                        index = count;
                        break;
                    }
                }

                if (-1 == index) // No free application-index available.
                    break;

                try
                {
                    startInfo = new ProcessStartInfo(appFileInfo.FullName, $"-application_index={index} -is_active=1");
                    startInfo.UseShellExecute = false;
                    // The process is started directly unless launching through the interactive
                    // user applies. That path is taken only when the setting is on, the OS is
                    // Windows 2012 or later, and the service runs non-interactively.
                    proc = null;
                    if (!_launchWithInteractiveUser || !OsDetectionUtility.IsWindows2012OrLater || Environment.UserInteractive)
                        proc = Process.Start(startInfo);
                    if (proc == null)
                        break;

                    version = null;
                    found = false;
                    // The start is logged before confirmation, with the PID and the index it was
                    // given on the command line.
                    log?.From().Info("Started new instance (pid={0}, application_index={1})", proc.Id, index);
                    // Polls the status port up to _maxConfirmAttempts times (default 3), sleeping
                    // _confirmAttemptSleepSec (default 5 s) before each poll. With the defaults,
                    // this blocks the job for up to 15 seconds per new instance.
                    for (confirmAttempt = 0; confirmAttempt < _maxConfirmAttempts; ++confirmAttempt)
                    {
                        Thread.Sleep(_confirmAttemptSleepSec * 1000); // Wait so we can be certain the new instance is functioning.  Note, it takes a while for versions and some proceses to get started.
                        if (GetApplicationIndexForProcess(proc, index, false, false, ref version, out isNonMatching))
                        {
                            // A reply carrying another PID leaves the instance unconfirmed, but
                            // its index is still marked in use below.
                            if (isNonMatching)
                                break; // Another process answers for this index (likely due to an old app-index being overwritten).

                            found = true;  // Found the process for this index, nothing else to do.
                            break;
                        }
                    }

                    // Only index 0 updates the recorded application version.
                    if (index == 0)
                        _syntheticNodeApplicationFileVersion = version;

                    // The slot is claimed even when the start is unconfirmed, so the while loop
                    // does not pick the same index again.
                    _arrayApplicationIndexesInUse[index] = true;  // Mark as in-use so not reused by another startup-instance.
                    _stats.TotalProcesses++;
                    _stats.CountNew++;
                    // New entries are keyed by PID, matching the keys UpdateProcessDictionary
                    // looks up on the next run.
                    var procData = new BrowserProcessData(proc, index, -1 /* Using max-value since we haven't yet gotten the #-of-app-starts. */, found, version, null, null);
                    _dictionaryProcesses[proc.Id] = procData;
                    if (found)
                    {
                        log?.From().Info("Confirmed start of new instance (id={0}, application_index={1})", procData.ProcessId, index);
                    }
                    else
                    {
                        _stats.CountNewUnconfirmed++;
                        log?.From().Warn("Unconfirmed start of new instance (id={0}, application_index={1})", procData.ProcessId, index);
                    }
                }
                catch (Exception ex)
                {
                    _stats.CountExceptions++;
                    log?.From().Warn(ex, (string)null);
                }
            }
        }

        /// Updates the '_arrayApplicationIndexesInUse' based off the latest '_dictionaryProcesses'.  Use this method to reflect the active instances by their application-index.
        private void UpdateDictionaryApplicationIndexesInUse ()
        {
            BrowserProcessData procData;
            // Every slot is cleared first, so indexes of removed entries become free again.
            for (var index = 0; index < _arrayApplicationIndexesInUse.Length; ++index)
                _arrayApplicationIndexesInUse[index] = false;

            if (0 < _dictionaryProcesses.Count)
            {
                foreach (var kvp in _dictionaryProcesses)
                {
                    procData = kvp.Value;
                    // Negative indexes mark processes whose index could not be determined. They
                    // hold no slot.
                    if (0 <= procData.ApplicationIndex)
                        _arrayApplicationIndexesInUse[procData.ApplicationIndex] = true;
                }
            }
        }

        /// Method to parse unknown processes to associate them to their active instances.
        /// List of 'Process'. Calling method gave ownership of these process object instances (must dispose them).
        private void DetermineApplicationIndexesFromUnknownProcesses (List<Process> listUnknownProcesses)
        {
            var count = listUnknownProcesses.Count;
            if (count == 0)
                return; // No unknown processes found.

            var index = 0;
            // -1 stays the value for a process whose index is still unknown after probing.
            var appIndex = -1;
            int id;
            Process proc;
            BrowserProcessData procData;
            var log = Log;
            string version = null;
            for (; index < count; ++index)
            {
                proc = listUnknownProcesses[index];
                try
                {
                    id = proc.Id;
                    // A process without an ID is disposed here because this method owns the
                    // Process objects it is given.
                    if (id == 0)
                    {
                        log?.From().Warn("Skipping process w/o a process-ID");
                        ObjectUtility.SafeDispose(ref proc);
                        continue;  // Skip.
                    }

                    version = null;
                    appIndex = GetApplicationIndexForProcess(proc, ref version);
                    if (0 <= appIndex)
                    {
                        _arrayApplicationIndexesInUse[appIndex] = true;
                        _stats.CountNewDiscovered++;
                        if (appIndex == 0)
                            _syntheticNodeApplicationFileVersion = version;
                    }
                    else
                    {
                        log?.From().Warn("Unknown application_index (id={0})", id);
                        _stats.CountNewUnknown++;
                    }

                    // Entries are stored even when the index is unknown (-1).
                    // CheckForShutdownsForced then kills them on the next pass as "Unknown
                    // Application-Index".
                    procData = new BrowserProcessData(proc, appIndex, version);
                    // The reference is cleared so the catch block cannot dispose an object that
                    // procData now owns.
                    proc = null;  // Set to null since 'procData' now owns this object.

                    _dictionaryProcesses[id] = procData;
                }
                catch (Exception ex)
                {
                    _stats.CountExceptions++;
                    log?.From().Warn(ex, (string)null);
                    ObjectUtility.SafeDispose(ref proc);
                }
            }
        }

        /// Parse the application-index from the given process.
        /// The process object to invoke on.
        private int GetApplicationIndexForProcess (Process proc, ref string version)
        {
            var appIndex = -1;
            var index = 0;
            var isNonMatching = false;
            var log = Log;
            // Probes each free index in ascending order and stops at the first port that answers
            // with a PID. When that PID belongs to another process, the search ends with -1 rather
            // than trying later indexes.
            for (; index < _maxProcessesActual; ++index)
            {
                if (!_arrayApplicationIndexesInUse[index])
                {
                    if (proc.Id == 0)
                    {
                        log?.From().Warn("Skipping process w/o a process-ID");
                        break;
                    }

                    if (GetApplicationIndexForProcess(proc, index, true, true, ref version, out isNonMatching))
                    {
                        if (isNonMatching)
                            break; // The index belongs to another process.

                        appIndex = index;
                        break;
                    }
                }
            }

            return appIndex;
        }

        /// Skips all application-index's that are indicated to be in-use.
        /// The process to invoke on.
        /// The application-index to check (and use if not in-use).
        /// True to log the success of a match.
        /// True if this is a (inverse) software-discovery-query.
        private bool GetApplicationIndexForProcess (Process proc, int applicationIndex, bool logIfFound, bool isNewDiscovery, ref string version, out bool nonMatchingProcessIds)
        {
            // Returns true whenever the port answered with any PID. The caller has to check
            // nonMatchingProcessIds to learn whether that PID is this process.
            var found = false;
            var responsePid = 0;
            var id = 0;
            string responseData;
            string responseVersion = null;
            var log = Log as Logger;
            nonMatchingProcessIds = false;
            try
            {
                id = proc.Id;
                if (id == 0)
                {
                    log?.From().Warn("Skipping process w/o a process-ID");
                    return found;
                }

                // The worker's status endpoint listens on port 50150 plus its application-index,
                // so index 2 is queried on 50152. A worker started with a given index has to
                // answer on that port, or it is never confirmed.
                _url = $"http://{LocalHost}:{50150 + applicationIndex}/monitorservice/web/query?name=status&parameters=";

                // The shared handle is closed in finally, so every call leaves it ready for the
                // next URL.
                _winHttp.Log = log;

                if (_winHttp.Run(_url))
                {
                    // The response is decoded as UTF-8 before it is matched against the status-row
                    // pattern.
                    responseData = System.Text.Encoding.UTF8.GetString(_winHttp.ResponseDataDecompressed);
                    responsePid = ParseIdFromMonitorData(responseData, ref responseVersion);
                    if (0 < responsePid)
                    {
                        found = true;
                        version = responseVersion;
                        if (responsePid == id)
                        {
                            if (logIfFound)
                                log?.Info("IEBrowserManagerJob.GetApplicationIndexForProcess - Found (id={0}, application_index={1}, version={2}{3})", id, applicationIndex, version, isNewDiscovery ? ", is_discovery" : String.Empty);
                        }
                        else
                        {
                            nonMatchingProcessIds = true;
                            log?.Warn("IEBrowserManagerJob.GetApplicationIndexForProcess - Found matching application_index for another process (id={0}, other_id={1}, application_index={2}, version={3}{4})", id, responsePid, applicationIndex, version, isNewDiscovery ? ", is_discovery" : String.Empty);
                        }
                    }
                    else
                    {
                        log?.Warn($"IEBrowserManagerJob.GetApplicationIndexForProcess - No process found " +
                                  $"(id={id}, application_index={applicationIndex}{(isNewDiscovery ? ", is_discovery" : String.Empty)}" +
                                  $"):\nDATA {responseData}");
                    }
                }
                else
                {
                    log?.Warn("IEBrowserManagerJob.GetApplicationIndexForProcess - WinHttp failure (id={0}, application_index={1}{2}, error={3})", id, applicationIndex, isNewDiscovery ? ", is_discovery" : String.Empty, _winHttp.ErrorCode);
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are only logged at debug level, and found stays false.
                if (log?.AllowDebug == true)
                    log.From().Debug(ex, "url=\"{0}\"", _url);
            }
            finally
            {
                _winHttp.Close();
            }

            return found;
        }

        private bool MakeShutdownRequest(BrowserProcessData procData, bool shutdown, string reason, bool isServiceShuttingDown)
        {
            // Instances that already have a request, or that have no index and therefore no port
            // to address, are never sent another request.
            if (procData.HasShutdownRequest || -1 == procData.ApplicationIndex)
                return false;  // No procData or invalid app-index (this is not possible, but to be safe - write the check anyway). Get outta here.  

            var success = false;
            var option = shutdown ? AvailableShutdownAction.ShutdownNow : AvailableShutdownAction.Restart;
            var log = Log as Logger;
            var procId = procData.ProcessId;
            var winHttp = _winHttp;
            // Shutdowns and restarts are counted only during normal operation. During service
            // termination, a separate handle with a 3000 ms timeout is used.
            if (!isServiceShuttingDown)
            {
                if (shutdown)
                    _stats.CountShutdowns++;
                else
                    _stats.CountRestarts++;
            }
            else
            {
                // New handle since we may be under running-state-odd conditions.  Use our own default timeout for connection timeouts.
                winHttp = new WinHttp();
                winHttp.SetTimeoutsOverrideToAll(3000);
            }

            //  Since we don't use async-call-back logic, we can keep this for the same flow to minimize code.
            procData.ShutdownTimeUtc = DateTime.UtcNow;
            try
            {
                // The shutdown action goes as the numeric value of AvailableShutdownAction, on the
                // same per-index port the status query uses.
                _url = $"http://{LocalHost}:{50150 + procData.ApplicationIndex}/monitorservice/web/query?name=shutdown&parameters=shutdown={(byte)option}";
                if (winHttp.Run(_url))
                {
                    log?.From().Info("{0} instance (id={1}, application_index={2}, reason=\"{3}\")", shutdown ? "Shutdown" : "Restart", procId, procData.ApplicationIndex, reason);
                }
                else
                {
                    log?.From().Warn("WinHttp failure to {0} instance (id={1}, application_index={2}, reason=\"{3}\") - url=\"{4}\", error={5}",
                                     shutdown ? "shutdown" : "restart", procId, procData.ApplicationIndex, reason, _url, winHttp.ErrorCode);
                }
           }
            catch (Exception ex)
            {
                log?.From().Info(ex, "Failure to {0} instance (id={1}, application_index={2}, reason=\"{3}\") - url=\"{4}\"", shutdown ? "shutdown" : "restart", procId, procData.ApplicationIndex, reason, _url);
            }
            finally
            {
                // The shared handle is the one closed, even when a separate handle served the
                // request.
                _winHttp.Close();  // Call this on the original 'WinHttp' object handle (since SnbLifeCycle has been rewritten, we can now touch this object during shutdown).
            }

            return success;
        }

        #endregion

        #endregion
    }

    #endregion
}
