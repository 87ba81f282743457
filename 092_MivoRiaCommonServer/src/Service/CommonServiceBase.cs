/*
 * Hosts a program as a Windows service, or as a console program when the command line holds "-c",
 * and drives its whole lifecycle. Run either hands the instance to ServiceBase.Run or calls
 * RunOnlyOnce, and both paths reach OnStart. OnStart calls Init, which runs only once and builds
 * the logger, the configuration container, several singletons and the job pool. Init then calls
 * AddParameters, which registers setters that write into this class's fields, and GetParameters,
 * which reads the values and adds jobs; a failure there ends the process. Pause, continue, stop
 * and shutdown all require a finished Init. A static helper keeps the per-executable Windows Error
 * Reporting LocalDumps registry values, and an unhandled-exception handler logs fatal errors under
 * a lock.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Connectivity;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Server.Insight;
using MivoRia.Common.Server.Monitor;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;

namespace MivoRia.Common.Server.Service
{
    /// <summary>
    /// Derived services customise the lifecycle through the virtual hooks; an override of
    /// AddParameters or GetParameters that does not call the base method leaves the shared
    /// parameters or jobs unregistered.
    /// </summary>
    public class CommonServiceBase :
        ServiceBase
    {
        /// <summary>
        /// Used as a prefix in log messages and in the InvalidOperationException text thrown before
        /// initialization.
        /// </summary>
        public const string ClassName = "CommonServiceBase";

        /// <summary>
        /// The numeric value is written as the DumpType DWORD of the LocalDumps key; None is never
        /// written, it makes SetupRegistryForCrashDumps delete the application's subkey instead.
        /// </summary>
        public enum CrashDumpType
        {
            None = 0,
            Mini = 1,
            Full = 2,
        }

        /// <summary>
        /// The field initializers below take their starting values from DefaultInt of these limits,
        /// and the config parameter keeps the configured dump count inside them.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterCrashDumpCountLimits
            = new ConfigParameterIntegerLimits(
                5,
                1,
                100
            );
        private const string ParameterCrashDumpCount = "ServiceCrashDumpCount";
        private const string ParameterCrashDumpCountDescription = "Specifies the maximum #-of-crash-dumps to write to disk.";
        private const int ParameterCrashDumpCountDefault = 5;

        /// <summary>
        /// The config parameter is registered with a null default; the fallback folder named here
        /// is applied by SetupRegistryForCrashDumps through DirectoryCrashDumps.
        /// </summary>
        private static readonly string ParameterCrashDumpFolderDescription
            = "Specifies the directory to where crash-dump files should be written." + Environment.NewLine +
            "If not set, it'll get set to the application's root-directory sub-folder 'crashdumps'.";
        private const string ParameterCrashDumpFolder ="ServiceCrashDumpFolder";

        /// <summary>
        /// Built from the enum's numeric values, so the help text lists the same numbers (0, 1, 2)
        /// that the config parameter accepts.
        /// </summary>
        private static readonly string ParameterCrashDumpTypeDescription
            = "Specifies the crash-dump type if the event the service crashes." + Environment.NewLine +
            "The possible values are:" + Environment.NewLine +
            $"> {(int)CrashDumpType.None} = None" + Environment.NewLine +
            $"> {(int)CrashDumpType.Mini} = Mini Dump" + Environment.NewLine +
            $"> {(int)CrashDumpType.Full} = Full Dump";
        /// <summary>
        /// Bounds the configured dump type to the enum's range, None (0) through Full (2).
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterCrashDumpTypeLimits
            = new ConfigParameterIntegerLimits(
                (int)CrashDumpType.Full,
                (int)CrashDumpType.None,
                (int)CrashDumpType.Full
            );
        private const string ParameterCrashDumpType = "ServiceCrashDumpType";

        /// <summary>
        /// Bounds the additional wait time to between 1000 and 600000 msec, that is 1 second to 10
        /// minutes.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRequestAdditionalTimeMSecLimits
            = new ConfigParameterIntegerLimits(
                10000,
                1000,
                600000
            );
        /// <summary>
        /// Read into _requestAdditionalTimeMSec, which StopService passes to the job pool only when
        /// it is not running as a console program.
        /// </summary>
        private const string ParameterRequestAdditionalTimeMSec = "ServiceRequestAdditionalTime";
        private const string ParameterRequestAdditionalTimeMSecDescription = "Specifies the additional amount of time (in msec.) for a pending service operation. Note: That this might be impacted by the AutoInstallServiceStartStopTimeoutSec config parameter.";

        private const string ParameterUseWebMonitorServiceHosting = "ServiceUseWebMonitorServiceHosting";
        private const string ParameterUseWebMonitorServiceHostingDescription = "If set, HTTP monitoring links will be hosted via the web monitor service instead of the WCF monitor service.\nThe application must be restarted for changes to take effect.";
        private const bool ParameterUseWebMonitorServiceHostingDefault = false;

        private const string ParameterIsBehindReverseProxy = "ServiceIsBehindReverseProxy";
        private const string ParameterIsBehindReverseProxyDescription = "If set, indicates that the service is running behind a reverse proxy.";
        private const bool ParameterIsBehindReverseProxyDefault = false;

        /// <summary>
        /// When set, OnStart calls DoReverseProxyConfiguration after the job pool has started.
        /// </summary>
        private const string ParameterSelfConfigureReverseProxy = "ServiceSelfConfigureReverseProxy";
        private const string ParameterSelfConfigureReverseProxyDescription = "If set, indicates that the service should self configure its reverse proxy.";
        private const bool ParameterSelfConfigureReverseProxyDefault = false;

        private const string ParameterServerBindingUrl = "ServiceHttpBindingUrl";
        private const string ParameterServerBindingUrlDescription = "The http/https binding URL a service should listen on. By default, the service will open a random port and listen for HTTP on all interfaces.";
        private const string ParameterServerBindingUrlDefault = "http://0.0.0.0:0";

        private const string ExtensionExe = ".exe";
        /// <summary>
        /// Windows Error Reporting reads per-executable subkeys of LocalDumps, named like
        /// "worker.exe", that hold the three values below.
        /// </summary>
        private const string RegistryKeyWindowsErrorReporting = @"SOFTWARE\Microsoft\Windows\Windows Error Reporting";
        private const string RegistryKeyLocalDumps = RegistryKeyWindowsErrorReporting + @"\LocalDumps";
        private const string RegistryValueDumpCount = "DumpCount";
        private const string RegistryValueDumpFolder = "DumpFolder";
        private const string RegistryValueDumpType = "DumpType";
        private const string SubFolderCrashDumps = "crashdumps";
        /// <summary>
        /// Computed on each read from FileUtility.RootDirectory, so it follows whatever root
        /// directory is current at call time.
        /// </summary>
        public static string DirectoryCrashDumps
        {
            get
            {
                return FileUtility.ConcatenatePaths(
                    FileUtility.RootDirectory,
                    SubFolderCrashDumps);
            }
        }

        /// <summary>
        /// Set only at the end of a successful Init. The On* handlers and StopService throw while
        /// it is false; AddParameters and GetParameters throw once it is true, so they run only
        /// during the first Init.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// Created in Init; until then IsServiceRunningAsConsole falls back to scanning the command
        /// line.
        /// </summary>
        private ConfigParameterContainer _parameters;
        private System.ComponentModel.IContainer _components = null;
        private LogFileMaintenanceJob _logFileMaintenanceJob;
        private Logger _log = null;
        private JobPool _jobPool;
        private MonitorJob _monitorJob;
        private bool _onStartLogParameters = true;
        /// <summary>
        /// This field, the next one and the crash-dump folder below are filled by config setters
        /// when GetParameters calls GetValues.
        /// </summary>
        private CrashDumpType _crashDumpType = (CrashDumpType)ParameterCrashDumpTypeLimits.DefaultInt;
        private int _crashDumpCount = ParameterCrashDumpCountLimits.DefaultInt;
        private int _requestAdditionalTimeMSec
            = ParameterRequestAdditionalTimeMSecLimits.DefaultInt;
        private string _crashDumpFolder;
        /// <summary>
        /// Handed to the configuration container, and used as the second fallback for the root
        /// directory name.
        /// </summary>
        private string _regKey;
        /// <summary>
        /// Lower-case and with forward slashes. It names the sub-folder for both the default data
        /// directory and the log directory.
        /// </summary>
        private string _rootDirectory;
        private string _serviceDescription;
        private TimeIntervalMetricJob _timeIntervalMetricJob;
        private bool _runWebMonitorService = false;
        /// <summary>
        /// Serializes the unhandled-exception handler, so fatal messages from threads that fail at
        /// the same time do not interleave.
        /// </summary>
        private object _lockUnhandledException = new object();
        /// <summary>
        /// When false, StartMonitorService and StopMonitorService do nothing, and a host start
        /// failure cannot end the process.
        /// </summary>
        private bool _startMonitorService = true;
        /// <summary>
        /// Before Init the container does not exist, so the property scans the raw command-line
        /// arguments for "-c", ignoring case: "svc.exe -C" gives true. After Init it takes the
        /// container's own answer.
        /// </summary>
        public bool IsServiceRunningAsConsole
        {
            get
            {
                bool r
                    = false;

                if (_parameters != null)
                {
                    r
                        = _parameters.IsServiceRunningAsConsole;
                }
                else
                {
                    string[] args
                        = Environment.GetCommandLineArgs();

                    if (args != null
                        && args.Length > 0)
                    {
                        foreach (string arg in args)
                        {
                            if (arg.Equals("-c", StringComparison.OrdinalIgnoreCase))
                            {
                                r
                                    = true;

                                break;
                            }
                        }
                    }
                }

                return r;
            }
        }
        public bool OnStartLogParameters { get { return _onStartLogParameters; } set { _onStartLogParameters = value; } }
        /// <summary>
        /// Starts at the default and is replaced by the config setter during GetParameters;
        /// DoReverseProxyConfiguration passes it on.
        /// </summary>
        public string ServerBindingUrl { get; private set; } = ParameterServerBindingUrlDefault;
        public ConfigParameterContainer ParameterContainer { get { return _parameters; } protected set { _parameters = value; } }
        public JobPool JobPoolObject { get { return _jobPool; } protected set { _jobPool = value; } }
        public Logger Log { get { return _log; } protected set { _log = value; } }
        public MonitorJob MonitorJobObject { get { return _monitorJob; } protected set { _monitorJob = value; } }
        public bool IsBehindReverseProxy { get; private set; }
        public bool ShouldSelfConfigureReverseProxy { get; private set; }
        protected System.ComponentModel.IContainer Components { get { return _components; } }

        /// <summary>
        /// The shorter constructors fill in the application's name and description from
        /// ProcessUtility and chain down to the five-argument constructor, with the monitor service
        /// enabled unless stated otherwise.
        /// </summary>
        protected CommonServiceBase()
            : this(ProcessUtility.ApplicationName, ProcessUtility.ApplicationDescription, null)
        { }
        protected CommonServiceBase(string regKey)
            : this(ProcessUtility.ApplicationName, ProcessUtility.ApplicationDescription, regKey, null)
        { }
        protected CommonServiceBase(string serviceName, string serviceDescription, string regKey)
            : this(serviceName, serviceDescription, regKey, null)
        { }
        protected CommonServiceBase(string regKey, string rootDirectory)
            : this(ProcessUtility.ApplicationName, ProcessUtility.ApplicationDescription, regKey, rootDirectory)
        { }
        protected CommonServiceBase(string regKey, string rootDirectory, bool startMonitorService)
            : this(ProcessUtility.ApplicationName, ProcessUtility.ApplicationDescription, regKey, rootDirectory, startMonitorService)
        { }
        protected CommonServiceBase(string serviceName, string serviceDescription, string regKey, string rootDirectory)
            : this(serviceName, serviceDescription, regKey, rootDirectory, true)
        { }
        /// <summary>
        /// AutoLog is turned off, so ServiceBase writes no event log entries of its own and logging
        /// goes through _log. Pause/continue and shutdown notifications are enabled.
        /// </summary>
        protected CommonServiceBase(string serviceName, string serviceDescription, string regKey, string rootDirectory, bool startMonitorService)
        {
            this.AutoLog = false;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            ServiceName
                = serviceName;
            _serviceDescription
                = serviceDescription;
            _regKey
                = regKey;
            _startMonitorService
                = startMonitorService;
            // Takes the first non-null of rootDirectory, regKey and serviceName, so "My\\Svc"
            // becomes "my/svc". If all three are null, ToLowerInvariant throws a
            // NullReferenceException.
            _rootDirectory
                = (rootDirectory ?? regKey ?? serviceName).ToLowerInvariant();
            _rootDirectory
                = _rootDirectory.Replace("\\", "/");

            // Subscribed in the constructor so it covers failures from the very start, but the
            // handler logs only once Init has set _log.
            AppDomain.CurrentDomain.UnhandledException
                += CurrentDomain_UnhandledException;

            // Creates the component container that Dispose releases.
            InitializeComponent();
        }

        /// <summary>
        /// Makes the LocalDumps subkey for one executable match the requested dump settings, and
        /// writes only when something differs.
        /// </summary>
        public static void SetupRegistryForCrashDumps(
            CrashDumpType crashDumpType = CrashDumpType.Full,
            int crashDumpCount = 5,
            string crashDumpFolder = null,
            Logger log = null,
            string applicationName = null)
        {
            try
            {
                // The name must be an executable file name: null becomes the application name plus
                // ".exe", and a name without a dot gets ".exe" appended ("worker" gives
                // "worker.exe", while "worker.svc" stays as it is).
                if (applicationName == null)
                {
                    applicationName
                        = ProcessUtility.ApplicationName + ExtensionExe;
                }
                else if (-1 == applicationName.LastIndexOf('.'))
                {
                    applicationName
                        += ExtensionExe;
                }

                if (crashDumpFolder == null)
                {
                    crashDumpFolder
                        = DirectoryCrashDumps;
                }

                // The folder is passed through FileUtility's directory validation before it is
                // compared with the registry or stored there.
                crashDumpFolder
                    = FileUtility.ValidateDirectoryDefaultToSystemDirectoryDriveLetter(crashDumpFolder);

                int i;
                RegistryUtility util
                    = new RegistryUtility(RegistryKeyLocalDumps);
                RegistryKey regKey
                    = util.RegKey;
                // Opened writable so the values can be set in place. It is null when the
                // application has no subkey yet.
                RegistryKey regKeySub
                    = regKey.OpenSubKey(applicationName, true);
                string regKeySubMessage
                    = null;

                // For a dump type other than None, the message decides everything: "Created" for a
                // new subkey, "Modified" for a mismatch, and null when all three values already
                // match, in which case nothing is written or logged.
                if (crashDumpType != CrashDumpType.None)
                {
                    if (regKeySub == null)
                    {
                        regKeySub
                            = regKey.CreateSubKey(applicationName, true);
                        regKeySubMessage
                            = "Created";
                    }
                    else
                    {
                        object valueCount
                            = regKeySub.GetValue(RegistryValueDumpCount);
                        object valueFolder
                            = regKeySub.GetValue(RegistryValueDumpFolder);
                        object valueType
                            = regKeySub.GetValue(RegistryValueDumpType);

                        // A value counts as different if it is missing, does not parse as an
                        // integer, or does not equal the request. The folder comparison is ordinal
                        // and case-sensitive, so "C:\\Dumps" and "c:\\dumps" count as a change.
                        // Example: a stored DumpCount of 10 against a requested 5 gives
                        // "Modified".
                        if (valueCount == null
                            || !int.TryParse(valueCount.ToString(), out i)
                            || i != crashDumpCount
                            || valueFolder == null
                            || !valueFolder.ToString().Equals(crashDumpFolder)
                            || valueType == null
                            || !int.TryParse(valueType.ToString(), out i)
                            || i != (int)crashDumpType)
                        {
                            regKeySubMessage
                                = "Modified";
                        }
                    }

                    if (!string.IsNullOrEmpty(regKeySubMessage))
                    {
                        // All three values are rewritten together, even if only one differed.
                        regKeySub.SetValue(RegistryValueDumpCount, crashDumpCount, RegistryValueKind.DWord);
                        // Stored as ExpandString, so environment-variable references in the folder
                        // are expanded when the value is read.
                        regKeySub.SetValue(RegistryValueDumpFolder, crashDumpFolder, RegistryValueKind.ExpandString);
                        regKeySub.SetValue(RegistryValueDumpType, (int)crashDumpType, RegistryValueKind.DWord);

                        log?
                            .Info(
                                $"{ClassName}.{nameof(SetupRegistryForCrashDumps)} - {regKeySubMessage} registry key '{applicationName}' for crash dumps (type={crashDumpType}, count={crashDumpCount}, path='{crashDumpFolder}').");
                    }
                }
                else
                {
                    // With None, an existing subkey is deleted with its whole tree; when there is
                    // none, nothing happens and nothing is logged.
                    if (regKeySub != null)
                    {
                        regKey.DeleteSubKeyTree(applicationName);

                        log?
                            .Info("CommonServiceBase.SetupRegistryForCrashDumps - Removed registry key '" + applicationName + "' for crash dumps");
                    }
                }
            }
            catch (Exception xx)
            {
                // Any failure, such as a registry access error, is logged as a warning and
                // swallowed, so callers get no signal that the key was left unchanged.
                log?
                    .Exception(
                        xx,
                        LoggerOptions.None,
                        LoggerLevel.Warning,
                        null);
            }
        }
        /// <summary>
        /// When running as a console program, the service starts and then blocks until Ctrl+C
        /// (SIGINT) or SIGTERM, or until a derived class's RunOnlyOnceSleep returns; then
        /// StopService stops it.
        /// </summary>
        protected virtual void RunOnlyOnce()
        {
            // The start arguments are null here, and OnStart does not read them.
            OnStart(null);
            RunOnlyOnceSleep();
            // true selects the logger's Stop rather than Shutdown, the same path as a normal
            // service stop.
            StopService(true);
        }
        /// <summary>
        /// Setting Cancel on each signal prevents the runtime's default termination, so control
        /// returns to RunOnlyOnce and StopService still runs. Leaving the using blocks unregisters
        /// both handlers.
        /// </summary>
        protected virtual void RunOnlyOnceSleep()
        {
            using (var stop = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); }))
            {
                stop.Wait();
            }
        }
        /// <summary>
        /// Order matters: Init must come first, because the logger, parameters and job pool it
        /// creates are used by every later step. The monitor host starts before the job pool, and
        /// either a host start failure (exit code 2) or a reverse-proxy failure (exit code 1) ends
        /// the process.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            bool isServiceRunningAsConsole
                = IsServiceRunningAsConsole;

            Init();

            if (_log != null)
            {
                _log.Start();
            }

            if (_onStartLogParameters
                && _parameters != null)
            {
                _parameters.LogParameters();
            }

            StartMonitorService();

            if (_jobPool != null)
            {
                _jobPool.Start();
            }

            if (ShouldSelfConfigureReverseProxy)
            {
                DoReverseProxyConfiguration();
            }
        }

        /// <summary>
        /// Sends the configured binding URL and the logger to IISSingleton. Any exception is logged
        /// as fatal and the process exits with code 1, so the service never runs without its proxy
        /// once self-configuration is enabled.
        /// </summary>
        protected virtual void DoReverseProxyConfiguration()
        {
            try
            {
                IISSingleton
                    .Instance
                    .ConfigureReverseProxy(
                        ServerBindingUrl,
                        false,
                        true,
                        false,
                        _log);
            }
            catch (Exception ex)
            {
                _log?.From().Fatal(ex, "Unable to configure IIS reverse-proxy. Application will exit.");
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Throws when Init never completed; otherwise it follows the same stop path as the console
        /// run.
        /// </summary>
        protected override void OnStop()
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("The '" + ClassName + "' was not initialized.");
            }

            StopService(true);
        }
        /// <summary>
        /// Pauses the logger and the job pool, then stops the monitor host. OnContinue undoes these
        /// steps in the same order.
        /// </summary>
        protected override void OnPause()
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("The '" + ClassName + "' was not initialized.");
            }

            if (_log != null)
            {
                _log.Pause();
            }

            if (_jobPool != null)
            {
                _jobPool.Pause();
            }

            StopMonitorService();
        }
        protected override void OnContinue()
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("The '" + ClassName + "' was not initialized.");
            }

            if (_log != null)
            {
                _log
                    .Resume();
            }

            if (_jobPool != null)
            {
                _jobPool
                    .Resume();
            }

            // The host restarts here, so a start failure on continue also stops the service and
            // exits with code 2.
            StartMonitorService();
        }
        /// <summary>
        /// Differs from OnStop only in passing false, which makes StopService call the logger's
        /// Shutdown instead of Stop.
        /// </summary>
        protected override void OnShutdown()
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("The '" + ClassName + "' was not initialized.");
            }

            StopService(false);
        }
        /// <summary>
        /// Each parameter is registered together with a setter that writes into a field or property
        /// of this class. The setters run only when GetParameters calls GetValues, so until then
        /// the fields keep their initial values.
        /// </summary>
        protected virtual void AddParameters()
        {
            if (_isInitialized)
            {
                throw new InvalidOperationException($"The '{nameof(AddParameters)}' method can only be called once.");
            }
            WebMonitor.WebMonitorService.AddParameters(_parameters); // WebMonitorServicePort etc. of the monitor host StartMonitorService starts

            _parameters
                .Add(
                    new IntConfigParameter(
                        ParameterRequestAdditionalTimeMSec,
                        ParameterRequestAdditionalTimeMSecDescription,
                        ParameterRequestAdditionalTimeMSecLimits,
                        x => _requestAdditionalTimeMSec = x));
            _parameters
                .Add(
                    new IntConfigParameter(
                        ParameterCrashDumpCount,
                        ParameterCrashDumpCountDescription,
                        ParameterCrashDumpCountLimits,
                        x => _crashDumpCount = x));
            _parameters
                .Add(
                    new StringConfigParameter(
                        ParameterCrashDumpFolder,
                        ParameterCrashDumpFolderDescription,
                        null,
                        x => _crashDumpFolder = x));
            _parameters
                .Add(
                    new IntConfigParameter(
                        ParameterCrashDumpType,
                        ParameterCrashDumpTypeDescription,
                        ParameterCrashDumpTypeLimits,
                        x => _crashDumpType = (CrashDumpType)x));

            _parameters
                .Add(
                    new BoolConfigParameter(
                        ParameterUseWebMonitorServiceHosting,
                        ParameterUseWebMonitorServiceHostingDescription,
                        ParameterUseWebMonitorServiceHostingDefault,
                        x => _runWebMonitorService = x));
            _parameters
                .Add(
                    new BoolConfigParameter(
                        ParameterIsBehindReverseProxy,
                        ParameterIsBehindReverseProxyDescription,
                        ParameterIsBehindReverseProxyDefault,
                        x => IsBehindReverseProxy = x));
            _parameters
                .Add(
                    new BoolConfigParameter(
                        ParameterSelfConfigureReverseProxy,
                        ParameterSelfConfigureReverseProxyDescription,
                        ParameterSelfConfigureReverseProxyDefault,
                        x => ShouldSelfConfigureReverseProxy = x));
            _parameters
                .Add(
                    new StringConfigParameter(
                        ParameterServerBindingUrl,
                        ParameterServerBindingUrlDescription,
                        ParameterServerBindingUrlDefault,
                        x => ServerBindingUrl = x));

            // The remaining calls register the parameters of the shared modules; auto-install goes
            // through a virtual hook so derived services can replace it.
            AddAutoInstallParameters(_parameters);
            DateTimeUtility.AddParameters(_parameters);
            EmailUtility.AddParameters(_parameters);
            FeederJob.AddParameters(_parameters);
            // The default data directory is the root drive, then "meldalor", then the normalized
            // root-directory name.
            FileUtility
                .AddParameters(
                    _parameters,
                    FileUtility.ConcatenatePaths(FileUtility.RootDrive, "meldalor", _rootDirectory));
            JobPool.AddParameters(_parameters);
            LogFileMaintenanceJob.AddParameters(_parameters);
            MonitorJob.AddParameters(_parameters, true);
            TimeIntervalMetricJob.AddParameters(_parameters);
            WcfMonitorService.AddParameters(_parameters);
            WinHttp.AddParameters(_parameters, false);
            MonitorEchoSingleton.AddParameters(_parameters);
            ConnectivityTestSingleton.AddParameters(_parameters);
            IISSingleton.AddParameters(_parameters);
        }
        protected virtual void AddAutoInstallParameters(ConfigParameterContainer parameters)
        {
            AutoInstall.AddParameters(_parameters, AutoInstall.ApplicationType.Service);
        }
        /// <summary>
        /// GetValues must come first: it runs the setters registered in AddParameters, and the jobs
        /// initialized afterwards depend on the configured values. Any exception here is caught by
        /// Init, which logs it and exits with code 1.
        /// </summary>
        protected virtual void GetParameters()
        {
            if (_isInitialized)
            {
                throw new InvalidOperationException("The 'GetParameters' method can only be called once.");
            }

            _parameters.GetValues();
            _monitorJob = MonitorJob.Init();
            _timeIntervalMetricJob = TimeIntervalMetricJob.Init();
            _logFileMaintenanceJob = LogFileMaintenanceJob.Init();
            // The jobs are added in this order: monitor, auto-install (if active), time-interval
            // metric, then log-file maintenance.
            _jobPool.Add(_monitorJob);
            AddAutoInstallToJobPool(_jobPool);
            _jobPool.Add(_timeIntervalMetricJob);
            _jobPool.Add(_logFileMaintenanceJob);
            InsightUtility.SetupParameters(FileUtility.RootDirectory, _log, _parameters);
            InsightModule.Init();
            // The log file is registered with the maintenance job only when the logger actually
            // has a LogFile object.
            LogFile logFile
                = _log?.LogFileObject;
            if (logFile != null)
            {
                _logFileMaintenanceJob.Add(logFile);
            }
        }
        /// <summary>
        /// Adds an auto-install job only when AutoInstall reports itself active; derived classes
        /// can override this to change that.
        /// </summary>
        protected virtual void AddAutoInstallToJobPool(JobPool jobPool)
        {
            if (AutoInstall.IsActive)
            {
                jobPool.Add(AutoInstall.Init());
            }
        }
        /// <summary>
        /// As a service, the job pool stop gets the configured additional time (10000 msec unless
        /// set otherwise); as a console program it gets -1. The logger is stopped last, so messages
        /// from the earlier shutdown steps are still recorded.
        /// </summary>
        protected virtual void StopService(bool isStop)
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("The '" + ClassName + "' was not initialized.");
            }

            bool isServiceRunningAsConsole
                = IsServiceRunningAsConsole;

            if (!isServiceRunningAsConsole)
            {
                _jobPool?.Stop(_requestAdditionalTimeMSec);
            }
            else
            {
                _jobPool?.Stop(-1);
            }

            InsightModule
                .Terminate();

            StopMonitorService();

            if (_log != null)
            {
                if(isStop)
                {
                    _log.Stop();
                }
                else
                {
                    _log.Shutdown();
                }
            }
        }
        /// <summary>
        /// Managed resources are released only when disposing is true; the null-conditional calls
        /// allow for a container or job pool that was never created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _components?.Dispose();
                _jobPool?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Virtual, so an override that skips the base call leaves _components null, which Dispose
        /// tolerates.
        /// </summary>
        protected virtual void InitializeComponent()
        {
            this._components = new System.ComponentModel.Container();
        }

        private static void PrejitAssemblyLoadEventHandler(object sender, AssemblyLoadEventArgs args)
        {
            System.Type[] assemblyTypes = args.LoadedAssembly.GetTypes();
            for (int assemblyTypeIndex = 0; assemblyTypeIndex < assemblyTypes.Length; ++assemblyTypeIndex)
            {
                System.Reflection.BindingFlags bindingFlags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
                System.Reflection.MethodInfo[] assemblyTypeMethods = assemblyTypes[assemblyTypeIndex].GetMethods(bindingFlags);

                for (int assemblyTypeMethodIndex = 0; assemblyTypeMethodIndex < assemblyTypeMethods.Length; ++assemblyTypeMethodIndex)
                {
                    System.Runtime.CompilerServices.RuntimeHelpers.PrepareMethod(assemblyTypeMethods[assemblyTypeMethodIndex].MethodHandle);
                }
            }
        }

        /// <summary>
        /// As a service, ServiceBase.Run blocks until the service control manager ends the service;
        /// as a console program, RunOnlyOnce blocks until a signal arrives.
        /// </summary>
        public void Run()
        {
            try
            {
                bool isServiceRunningAsConsole
                    = IsServiceRunningAsConsole;

                AppDomain
                    appDomain
                    = AppDomain.CurrentDomain;

                if (!isServiceRunningAsConsole)
                {
                    ServiceBase[] ServicesToRun
                        = new ServiceBase[]
                        {
                            this
                        };
                    ServiceBase.Run(ServicesToRun);
                }
                else
                {
                    RunOnlyOnce();
                }
            }
            catch (Exception err)
            {
                // If the failure happened before Init set _log, nothing is logged. For a service,
                // a Stop is then attempted, and any exception it throws is logged as well.
                _log?
                    .Exception(
                        err);

                if (!IsServiceRunningAsConsole)
                {
                    try
                    {
                        Stop();
                    }
                    catch (Exception inner)
                    {
                        _log?
                            .Exception(
                                inner);
                    }
                }
            }
        }
        /// <summary>
        /// Returns at once after the first success, so repeated OnStart calls (for example after a
        /// failed start) do not rebuild anything.
        /// </summary>
        private void Init()
        {
            if (_isInitialized)
            {
                return;
            }

            // Reuses an existing logger singleton if there is one; otherwise it creates a logger
            // writing under the root drive, "meldalor", the normalized root directory, then "log".
            _log
                = LoggerSingleton.Log
                ?? LoggerSingleton
                   .Init(
                        new LoggerParameters(
                            ServiceName,
                            true,
                            LoggerOptions.None,
                            LoggerOptions.None,
                            FileUtility.ConcatenatePaths(FileUtility.RootDrive, "meldalor", _rootDirectory, "log")));

            // A console run applies LoggerOptions.File to the logger through ApplyOptionsAll.
            if (IsServiceRunningAsConsole)
            {
                _log
                    ?.ApplyOptionsAll(
                        LoggerOptions.File);
            }

            // The container is built from the service description and registry key. Alternate
            // precedence is requested both as an option and through the property, and the logger
            // is attached before SetConfiguration runs.
            _parameters
                = ConfigParameterContainerSingleton
                  .Init(
                        _serviceDescription,
                        ConfigParameterContainer.Options.File
                        | ConfigParameterContainer.Options.UseAlternatePrecedence
                        | ConfigParameterContainer.Options.SaveConfigurationOnExit,
                        ConfigParameter.InputTypes.None,
                        _regKey);
            _parameters.UseAlternatePrecedence = true;
            _parameters.Log = _log;
            _parameters.SetConfiguration();

            SystemMonitorSingleton
                .Init(GetSystemMonitorTimeIntervalKeys());

            MonitorEchoSingleton
                .Init();

            IISSingleton
                .Init();

            MonitorFileSystemServiceSingleton
                .Init();

            ConnectivityTestSingleton
                .Init(_log);

            // Named after the service and given the same logger before any job is added to it.
            _jobPool
                = new JobPool(ServiceName);
            _jobPool.Log = _log;

            // An exception from AddParameters is not caught here and reaches OnStart's caller;
            // only GetParameters failures take the logging and exit path below.
            AddParameters();

            Exception initException = null;

            try
            {
                GetParameters();
            }
            catch (Exception ex)
            {
                initException = ex;
            }
            finally
            {
                // On success every registered job may run at once: with only the base jobs and
                // auto-install inactive, MaxParallelJobs is 3.
                if (initException == null)
                {
                    _jobPool
                        .MaxParallelJobs
                        = _jobPool.CountJobs;

                    WcfMonitorService.Log = _log;

                    _isInitialized = true;
                }
                else
                {
                    if (_log != null)
                    {
                        // Database utility failures get a fatal message pointing at the database
                        // configuration; any other exception is logged at Fatal level with its
                        // details.
                        if (initException is DatabaseUtilityException)
                        {
                            _log
                                .Fatal(
                                    "CommonServerBase.Init - {0}\r\n\tREASON:  Most likely, the database configuration settings, in particular, the database encryption files, are not setup properly.",
                                    Logger.GetExceptionMessage(initException, null, true, true));
                        }
                        else
                        {
                            _log
                                .Exception(
                                    initException,
                                    LoggerOptions.None,
                                    LoggerLevel.Fatal,
                                    null);
                        }
                    }

                    // Exit code 1 is used whether or not a logger was available to record the
                    // reason.
                    Environment.Exit(1);
                }
            }
        }
        /// <summary>
        /// Hook for derived services; the default null is passed straight to
        /// SystemMonitorSingleton.Init.
        /// </summary>
        protected virtual Dictionary<string, bool> GetSystemMonitorTimeIntervalKeys()
        {
            return null;
        }

        /// <summary>
        /// When the web monitor host fails to start, the service is stopped and the process exits
        /// with code 2. This runs only after Init has succeeded, so StopService's initialization
        /// check passes.
        /// </summary>
        private void StartMonitorService()
        {
            if (_startMonitorService
                && !WebMonitor.WebMonitorService.StartHost())
            {
                StopService(true);
                Environment.Exit(2);
            }
        }
        /// <summary>
        /// Stops the host only when this instance was configured to start it.
        /// </summary>
        private void StopMonitorService()
        {
            if (_startMonitorService)
            {
                WebMonitor.WebMonitorService.StopHost();
            }
        }
        /// <summary>
        /// Logs the exception type, terminating flag, message, stack trace and one level of inner
        /// exception. A non-Exception object gets only the terminating flag. If that logging
        /// throws, a shorter message about the logging failure is tried, then one with only the
        /// flag.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            lock(_lockUnhandledException)
            {
                if (_log != null)
                {
                    Exception exception
                        = e.ExceptionObject as Exception;

                    try
                    {
                        if (exception != null)
                        {
                            Exception inner
                                = exception.InnerException;

                            _log
                                .Fatal("CurrentDomain_UnhandledException - {0} - termnating={1}, msg=\"{2}\"\r\n{3}{4}",
                                       exception.GetType().Name,
                                       e.IsTerminating,
                                       exception.Message,
                                       exception.StackTrace,
                                       inner != null? string.Format(CultureInfo.InvariantCulture, "\r\n(inner={0}, msg=\"{1}\"\r\n{2})", inner.GetType().Name, inner.Message, inner.StackTrace) : string.Empty);
                        }
                        else
                        {
                            _log
                                .Fatal("CurrentDomain_UnhandledException - terminating={0}",
                                       e.IsTerminating? "y" : "n");
                        }
                    }
                    catch (Exception xx)
                    {
                        try
                        {
                            _log
                                .Fatal("CurrentDomain_UnhandledException (inner-catch) - {0} - termnating={1}, msg=\"{2}\"\r\n{3}",
                                       xx.GetType().Name,
                                       e.IsTerminating,
                                       xx.Message,
                                       xx.StackTrace);
                        }
                        catch (Exception)
                        {
                            _log
                                .Fatal("CurrentDomain_UnhandledException (inner-catch) - terminating={0}",
                                       e.IsTerminating? "y" : "n");
                        }
                    }

                }
            }
        }
    }
}
