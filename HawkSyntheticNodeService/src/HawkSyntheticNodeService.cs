/*
 * Hosts the synthetic node as a service: it sets up logging, registers every component's
 * configuration parameters, and once those are read, builds and wires the job pool. Logging starts
 * on a bootstrap logger whose messages are echoed to the console and buffered until OnStart
 * replays them into the service's own logger. Startup order is strict: wait for the communication
 * engine, initialize shared containers and configuration, load browser versions, then fetch
 * dynamic configuration. The browser jobs, non-browser jobs and WinHttp sizing are all derived
 * from that configuration. Stopping tears down the free-standing Harmony listener that startup may
 * have started.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using MivoRia.Common.Server.Service;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Synthetic.Transaction;
using MivoRia.Hawk.Synthetic.Library;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using MivoRia.Hawk.Synthetic.Library.Factories;
using MivoRia.Hawk.Synthetic.Library.Policies;
using SyntheticNodeUtility = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility;

namespace MivoRia.Hawk.Synthetic.Service
{
	/// <summary>
	/// Single service instance created through Init; the base class drives the AddParameters,
	/// GetParameters and OnStart callbacks in which the work below happens.
	/// </summary>
	public class HawkSyntheticNodeService : CommonServiceBase
	{
		public const string DefaultServiceName = "Hawk\\SyntheticNode\\Service";
		
		private const int OneSecondInMilliseconds = 1 * 1000;
		private const int OneMinuteInMilliseconds = 60 * 1000;

		private const string RestApiServiceAppName = "SnApiSvc.exe";
		private const string RestApiServiceName = "HawkSyntheticNodeApiService";
		private const string ServiceTesterAppName = "snsvctest.exe";
		
		/// <summary>
		/// Total polling budget for WaitForCommEngStartup; it becomes a 30 * 1000 = 30000 ms
		/// cancellation timer.
		/// </summary>
		private const int CommEngStartupWaitTimeoutSec = 30;
		private const int CommEngStartupWaitIntervalSec = 1;
		/// <summary>
		/// Set as the whole URL path, so it replaces any path in the gateway base URL rather than
		/// being appended to it.
		/// </summary>
		private const string CommEngStatusCheckEndpointPath = "status";
		
		private static readonly string DotNetCoreInstallDir = "/usr/bin";
		private static readonly string DotNetCoreExecutableName = "dotnet";
		private static readonly string ExecutableExtension = String.Empty;

		private const int ErrorInvalidData = 13;

		/// <summary>
		/// Guarded by _lockObject so that at most one instance is ever created and run.
		/// </summary>
		private static HawkSyntheticNodeService _instance;
		private static object _lockObject = new object();

		/// <summary>
		/// Serializes concurrent UnobservedTaskException callbacks so their multi-line log entries
		/// do not interleave.
		/// </summary>
		private object _lockUnhandledException = new object();

		/// <summary>
		/// Collects every message logged before OnStart so it can be written again once the service
		/// logger exists; guarded by _preStartupLoggingLock because logging can come from any
		/// thread.
		/// </summary>
		private readonly StringBuilder _preStartupLogging = new StringBuilder();
		private readonly object _preStartupLoggingLock = new object();
		
		protected HawkSyntheticNodeService() : base(HawkSyntheticNodeService.DefaultServiceName)
		{
			// Subscribed first, so exceptions from tasks started anywhere during construction and
			// startup are still reported.
			TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
			
			Log = new Logger(LoggerOptions.FileName, LoggerOptions.None);

			Log.ApplyOptionsAll(LoggerOptions.ConsoleEventStandard);

			// Every bootstrap message is both buffered and written to the console, so nothing is
			// lost before the real logger is configured.
			Log.OnLogging += (sender, e) => {
				lock (_preStartupLoggingLock) {
					_preStartupLogging.AppendLine(e.Message);
				}
				Console.WriteLine(e.Message);
			};

			LoggerSingleton.Log = Log;

			Log.Info("======= Pre Startup Logging Begin =======");

			// Routes messages from the regex library into the service log at the matching level,
			// with any unrecognized level mapped to Debug. Because Log is read on each call,
			// messages go only to the console while Log is null, such as during OnStart.
			Regex.SetLoggerFunctor((msg, level, callerFile, callerName, callerLine) => {
				Console.WriteLine(level + ": " + msg);
				ILoggerWithCallerInfo callerLog = Log?.From(callerFile, callerName, callerLine);
				switch (level) {
					case Regex.RegexLoggerLevel.Warn:
						callerLog?.Warn(msg);
						break;
					case Regex.RegexLoggerLevel.Info:
						callerLog?.Info(msg);
						break;
					case Regex.RegexLoggerLevel.Error:
						callerLog?.Error(msg);
						break;
					default:
						callerLog?.Debug(msg);
						break;
				}
			});
		}
		
		public static void Init() 
		{
			// Only the first call creates and runs the service; later calls find _instance set and
			// do nothing.
			lock (_lockObject)
				if (_instance == null) { 
					_instance = new HawkSyntheticNodeService(); 
					_instance.Run();
				}
		}

		protected override void AddParameters()
		{
			base.AddParameters();

			// Runs after base.AddParameters so these logger settings apply to the logger set up by
			// the constructor.
			Log.LogTimestampFormat = DateTimeUtility.Format.LogNoMs;

			Log.RemoveOptionsAll(LoggerOptions.FileAddCallerLabelPrefix);

			ConfigParameterContainer configParams = ParameterContainer;

			// Every component registers its parameters into the same container before any of them
			// is read; the boolean arguments are passed through to each component as given.
			HawkSyntheticNodeService.AddParameters(configParams);

			ApiRealTimeSummaryQueueJobPool.AddParameters(configParams, false);
			AsnLookupJob.AddParameters(configParams);
			CommonConfiguration.AddParameters(configParams);
			CaptureServerUtility.AddParameters(configParams, false, true);
			BrowserResultsQueueJobPool.AddParameters(configParams);
			ChromeBrowserAutoInstall.AddParameters(configParams);
			ChromeBrowserManagerJob.AddParameters(configParams);
			HarmonyTestListenerPolicy.AddParameters(configParams);
			LegacyDataFileCacheEntryPolicy.AddParameters(configParams);
			LegacyNetworkOutageDetectionEnabledDecoratorConfigPolicy.AddParameters(configParams);
			LegacyNetworkOutageDetectorFilterConfigPolicy.AddParameters(configParams);
			LegacyNetworkOutageNotificationDecoratorConfigPolicy.AddParameters(configParams);
			LegacySocketPolicy.AddParameters(configParams);
			DebugOnErrorCacheJob.AddParameters(configParams);
			DnsExperienceNameServerCacheJob.AddParameters(configParams);
			DnsTraceResultsJobPool.AddParameters(configParams, true);
			DnsTraceUtility.AddParameters(configParams);
			EmulatedWinHttpJobPool.AddParameters(configParams);
			FtpUtility.AddParameters(configParams);
			LogServerResponseQueueJobPool.AddParameters(configParams, false);
			NonBrowserScheduleServerRequestJob.AddParameters(configParams);
			PingUtility.AddParameters(configParams);
			PortTcpUtility.AddParameters(configParams);
			ReverseIPAddressLookupCacheJob.AddParameters(configParams);
			ReverseIPAddressLookupJob.AddParameters(configParams);
			ScheduleServerRequestJob.AddParameters(configParams, false);
			ScheduleServerResponseQueueJobPool.AddParameters(configParams, false);
			WebhookTestQueueJobPool.AddParameters(configParams, false);
			SmtpUtility.AddParameters(configParams);
			MivoRia.Hawk.Synthetic.Library.BusinessObjects.SyntheticNodeUtility.AddParameters(configParams, false);
			SyntheticNodeUtility.AddParameters(configParams, false);
			SyntheticNodeConfigurationJob.AddParameters(configParams);
			SyntheticTransactionUtility.AddParameters(configParams, true);
			TraceRouteResultsJobPool.AddParameters(configParams, true);
			TraceRouteUtility.AddParameters(configParams);
			UploadCaptureFileJobPool.AddParameters(configParams, true);
			WinHttp.AddParameters(configParams, false);
			WinHttpHostData.AddParameters(configParams);
		}
		
		protected override void GetParameters()
		{
			base.GetParameters();

			// Job setup runs only after the base class has processed the parameters registered in
			// AddParameters, because the IsActive, MaxParallelJobs and MaxProcesses values
			// consulted below come from configuration.
			InitializeAllSingletonsAndJobs();
		}
		
		//http://msdn.microsoft.com/en-us/library/47shws4y(v=vs.110).aspx
		protected override void OnStart(string[] args) 
		{
			try
			{
				// Stops file open/close events from being logged as info lines for all files
				// opened from here on.
				BaseFile.DefaultLogInfoUponOpen = false;
				BaseFile.DefaultLogInfoUponClose = false;

				Log?.Info("======= Pre Startup Logging End =======");
				// Dropping the bootstrap logger also stops the constructor's OnLogging handler
				// from buffering, since that handler is attached to the old logger object.
				Log = null;
				LoggerSingleton.Log = null;
		
				base.OnStart(args);

				// Replays the buffered bootstrap messages into whatever logger base.OnStart has
				// set up. If Log is still null nothing is replayed, but the buffer is cleared
				// either way.
				Log?.Info(_preStartupLogging.ToString());
				_preStartupLogging.Clear();
				Log?.ApplyOptionsAll(LoggerOptions.ConsoleEventStandard);
			}
			catch (System.Exception e)
			{
				// Log may be null at this point, so the failure goes to the console before the
				// exception is rethrown to the service host.
				Console.WriteLine("Exception during onStart!\n" + e.ToString());
                
                throw;
			}
		}
		
		protected override void OnPause() 
		{
			base.OnPause();
		}

		protected override void OnContinue()
		{
			base.OnContinue();
		}

		// The service control manager - service app gets the Stop/Restart command from UI or net stop/net restart etc.
		protected override void OnStop()
		{
			// Logged before base.OnStop so the reason for stopping is recorded while logging is
			// still available.
			Log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "OnStop", 571).Info("Service Stop/Restart called directly, via user or script (like net stop or UI on windows/systemctl on linux)");

			base.OnStop();
		}
		
		protected override void StopService(bool isStop)
		{
			// A false isStop marks a stop that did not come from OnStop, such as a shutdown
			// request or a programmatic stop.
			if (!isStop) {
				Log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "StopService", 582).Info("triggered automatically (such as Shutdown request or programatically by Agent service), not by service control manager stop/restart");
			}

			// Mirrors the Start call at the end of InitializeAllSingletonsAndJobs, so the listener
			// is only stopped when the same setting enabled it.
			if (CommonConfiguration.FreeStandingHarmonyEnabled) {
                TemporaryManualContainerSingleton.Instance.HarmonyTestListener.Stop();
			}

            base.StopService(isStop);
		}

		private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
		{
			// Nothing is logged, and the exception is not marked observed, while Log is null.
			lock (_lockUnhandledException) {
				if (Log != null) {
					Exception? src = e.Exception;

					try {
						if (src != null) {
							Exception? inner = src.InnerException;
							var innerStr = string.Empty;

                            if (inner != null) {
								innerStr = $"{Environment.NewLine}(inner={inner.GetType().Name}, msg={inner.Message}{Environment.NewLine}{inner.StackTrace})";
							}

							// The report gives the exception type, whether it was already
							// observed, the message, the stack trace, and the same details for one
							// level of inner exception when present.
							Log.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "TaskScheduler_UnobservedTaskException", 643)
								.Fatal($"{src.GetType().Name} - observed={e.Observed}, msg=\"{src.Message}\"{Environment.NewLine}{src.StackTrace}" +
									(inner != null ? $"{Environment.NewLine}(inner={inner.GetType().Name}, msg=\"{inner.Message}\"{Environment.NewLine}{inner.StackTrace}" : string.Empty));
						}
						else {
							Log.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "TaskScheduler_UnobservedTaskException", 656)
								.Fatal($"no exception object passed in event args, observed={e.Observed}");
						}
					}
					catch (System.Exception e2) {
						// If building the detailed message throws, a shorter entry about the
						// secondary exception is tried; if that also fails, a final entry carrying
						// only the observed flag is written.
						try {
							Log.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "TaskScheduler_UnobservedTaskException", 664)
								.Fatal($"(inner-catch) - {e2.GetType().Name} - observed={e.Observed}, msg=\"{e2.Message}\"{Environment.NewLine}{e2.StackTrace}");
						}
						catch (System.Exception) {
							Log.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "TaskScheduler_UnobservedTaskException", 673)
								.Fatal($"(inner-catch) - observed={e.Observed}");
						}
					}

					// Marks the exception as observed so the runtime does not escalate it as an
					// unobserved task exception.
					e.SetObserved();
				}
			}
		}

		private static void AddParameters(ConfigParameterContainer parameters)
		{
		}
		
		/// <summary>
		/// Counts the response jobs the legacy agents can run at once: the four per-type parallel
		/// limits, plus the browser manager's processes when browser instances may not make
		/// requests themselves. For example, limits 2 + 3 + 1 + 1 = 7 with a Chrome manager of 4
		/// processes gives 11. Because of the else-if, the IE manager's processes are used in
		/// preference to Chrome's when both are present.
		/// </summary>
		private static Int32 GetCountLegacyMaxResponseJobs(
			IEBrowserManagerJob? ieManagerJob, 
			ChromeBrowserManagerJob? chromeManagerJob) 
		{
			Int32 countMaxResponseJobs = SyntheticNodeUtility.MaxParallelJobsSingleObject +
				SyntheticNodeUtility.MaxParallelJobsEmulated + 
				SyntheticNodeUtility.MaxParallelJobsTraceRoute + 
				SyntheticNodeUtility.MaxParallelJobsDnsTrace;
			
			if (!SyntheticNodeUtility.AllowBrowserInstanceToMakeRequests) {
				if (ieManagerJob != null) {
					countMaxResponseJobs += ieManagerJob.MaxProcessesActual;
				}
				else if (chromeManagerJob != null) {	// CROM-4935 - added chrome else
					countMaxResponseJobs += chromeManagerJob.MaxProcessesActual;
				}
			}
		
			return countMaxResponseJobs;
		}

		private void InitializeAllSingletonsAndJobs()
		{
			// The logger is captured once here, so the log calls in this method all go to the
			// logger that was current at entry.
			var log = Log;

			// block until CommEng is up and running
			WaitForCommEngStartup();

			// MUST be done before any other LoggerSingleton based logging begins.
			TemporaryManualContainerSingleton.Init(log);
			// Follows the container initialization because, by the note above, no
			// LoggerSingleton-based logging may happen before it.
			CommonConfiguration.Init(Log);

			MonitorJob.Instance.DoWork(true);

			// Always initialize browser versions first, since the dynamic
			// configuration depends on the version information
			BrowserVersionsJob browserVersionsJob = BrowserVersionsJob.Init();

			// always initialize dynamic configuration first, since the behavior of the remaining Jobs, is determined by configuration settings
			(SyntheticNodeConfigurationJob syntheticNodeConfigurationJob, SyntheticNodeConfigurationData? syntheticNodeConfigurationData) = InitDynamicConfig(browserVersionsJob);

			// These defaults apply when no configuration data is returned: zero cores, no browser
			// monitor set (which sends InitBrowserMonitorJobs down its default path), and not
			// on-prem.
			byte coresPerMachine = 0;
			FeederSyntheticMonitorSet? monitorSetBrowser = null;
			var isOnPrem = false;

			if (syntheticNodeConfigurationData != null) {
				coresPerMachine = syntheticNodeConfigurationData.CoresPerMachine;
				monitorSetBrowser = syntheticNodeConfigurationData.MonitorSetBrowser;
				isOnPrem = syntheticNodeConfigurationData.IsSyntheticNetworkTypeEnterprise;

				log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "InitializeAllSingletonsAndJobs", 843)
					.Info($"received config data: cores={coresPerMachine}, browser-monitor-set={monitorSetBrowser?.MonitorTypeBitFlags.ToString() ?? String.Empty}, is-on-prem={isOnPrem}");
			}

			// Created before any job because the same notifier is passed to the browser and
			// non-browser schedule jobs.
			INotifyNetworkOutage2 notifyNetworkOutage = InitNetworkOutageDetector();

			JobPool jobPool = JobPoolObject;

			(IEBrowserManagerJob? ieManagerJob, ChromeBrowserManagerJob? chromeManagerJob) = InitBrowserMonitorJobs(jobPool, coresPerMachine, monitorSetBrowser, notifyNetworkOutage);

			// Add the Jobs that are required in all cases
			jobPool.Add(syntheticNodeConfigurationJob);
			jobPool.Add(browserVersionsJob);

			// new, non-browser-based agents
			NonBrowserScheduleServerRequestJob? nonBrowserScheduleServerRequestJob = isOnPrem && NonBrowserScheduleServerRequestJob.IsActive 
					? NonBrowserScheduleServerRequestJob.Init(notifyNetworkOutage) 
					: null;

			if (nonBrowserScheduleServerRequestJob != null) {
				log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "InitializeAllSingletonsAndJobs", 862)
					.Info($"activating {nonBrowserScheduleServerRequestJob.GetType().Name}");
			}

			// legacy agents
			InitNonBrowserMonitorAndInternalJobs(jobPool, ieManagerJob, chromeManagerJob, 
				nonBrowserScheduleServerRequestJob, notifyNetworkOutage);

			// Runs after every job has been added to the pool.
			InitEvents();

			// Started last, once all jobs are in place; StopService stops it under the same
			// condition.
			if (CommonConfiguration.FreeStandingHarmonyEnabled) {
                TemporaryManualContainerSingleton.Instance.HarmonyTestListener.Start();
            }
		}

		/// <summary>
		/// Decides which browser manager jobs exist and makes sure the pool always gets exactly one
		/// browser-oriented ScheduleServerRequestJob. Returns the managers that were created (null
		/// when absent) so the non-browser setup can size its job counts from them.
		/// </summary>
		private Tuple<IEBrowserManagerJob?, ChromeBrowserManagerJob?> InitBrowserMonitorJobs(JobPool jobPool, byte coresPerMachine, FeederSyntheticMonitorSet? monitorSetBrowser, INotifyNetworkOutage2 notifyNetworkOutage) 
		{
			IEBrowserManagerJob? ieManagerJob = null;
			ChromeBrowserManagerJob? chromeManagerJob = null;

			// Browser jobs need both a browser monitor set from the dynamic configuration and a
			// positive MaxProcesses; if either is missing, the else branch adds a default request
			// job.
			if (monitorSetBrowser != null && 0 < CommonConfiguration.MaxProcesses) {
				Logger? log = Log;

				if (ScheduleServerRequestJob.IsBrowserChromeActive) {
					// A Chrome manager is created only when the configured monitor set targets at
					// least one Chrome or streaming monitor type.
					if (SyntheticNodeUtility.AreAnyMonitorTypeBitFlagsTargeted(SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticBrowserChromeOrStreaming, monitorSetBrowser.MonitorTypeBitFlags)) {
						chromeManagerJob = ChromeBrowserManagerJob.Init(coresPerMachine);
						jobPool.Add(chromeManagerJob);

						// start web server serving local files
						// This is a temp solution for CROM-3657.
						LocalWebServerJob.Init();

						// Start ChromeBrowserAutoInstall Thread
						if (ChromeBrowserAutoInstall.IsActive) {
							jobPool.Add(ChromeBrowserAutoInstall.Init());
						}
						log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "InitBrowserMonitorJobs", 911)
							.Info("initialized SNB-CHROME jobs");
					}
				}

				// when the first job is not supposed to run requests, ScheduleServerRequestJob must handle managing it
				if (SyntheticNodeUtility.AllowBrowserInstanceToMakeRequests == false) {
					if (ieManagerJob != null || chromeManagerJob != null) {
						Int32 maxProcessesIeManagerJob = ieManagerJob?.MaxProcessesActual ?? 0;
						Int32 maxProcessesChromManagerJob = chromeManagerJob?.MaxProcessesActual ?? 0;

						if (ieManagerJob != null && maxProcessesIeManagerJob != maxProcessesChromManagerJob) {
							log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "InitBrowserMonitorJobs", 923).Warn($"MaxProcessesActual of IEBrowserManagerJob and ChromeBrowserManagerJob are different, IE: {maxProcessesIeManagerJob}, Chrome: {maxProcessesChromManagerJob}");
						}

						Int32 maxProcessesActual = Math.Max(maxProcessesIeManagerJob, maxProcessesChromManagerJob);
						ScheduleServerRequestJob scheduleServerRequestJob = ScheduleServerRequestJob.Init(false, (byte)maxProcessesActual, -1, notifyNetworkOutage);

						jobPool.Add(scheduleServerRequestJob);
						scheduleServerRequestJob.ChromeManagerJob = chromeManagerJob;
					}
				}

				// no browser manager was created -> add default ScheduleServerRequestJob
				if (ieManagerJob == null && chromeManagerJob == null) {
					jobPool.Add(ScheduleServerRequestJob.Init(false, 0, -1, notifyNetworkOutage));
				}
			}
			else { // ie,chrome,hybrids are disabled -> add default ScheduleServerRequestJob
				jobPool.Add(ScheduleServerRequestJob.Init(false, 0, -1, notifyNetworkOutage));
				Log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "InitBrowserMonitorJobs", 938).Info("no browser monitors enabled, initialized default " + typeof(ScheduleServerRequestJob).Name);
			}

			return Tuple.Create(ieManagerJob, chromeManagerJob);
		}
		
		/// <summary>
		/// Brings browser versions up to date, then loads dynamic configuration, returning the
		/// configuration job and the best data available. Exceptions are logged and swallowed so
		/// startup continues, possibly with null data that callers replace with defaults.
		/// </summary>
		private Tuple<SyntheticNodeConfigurationJob, SyntheticNodeConfigurationData?> InitDynamicConfig(BrowserVersionsJob browserVersionsJob)
		{
			SyntheticNodeConfigurationJob syntheticNodeConfigurationJob = SyntheticNodeConfigurationJob.Init();
			
			// Initialize the version information for the browsers. This must happen before the dynamic configuration is initialized	
			browserVersionsJob.InitializeConfiguration();
			
			// Do the first work of the browser version job to get the configuration up to date.
			browserVersionsJob.DoWork();
			
			SyntheticNodeConfigurationData? syntheticNodeConfigurationData = null;

			// Make the call to initialize dynamic configuration
			try {
				syntheticNodeConfigurationJob.InitializeConfiguration();

				// Taken before DoFirstWork so that, if fetching from the server fails or times
				// out, the data already available is still returned.
				syntheticNodeConfigurationData = SyntheticNodeConfigurationJob.ConfigurationDataCurrent; // safety, if DoFirstWork() below times out
				
				// Applied before the first server request so that the request goes to any gateway
				// override.
				CommonConfiguration.InitGatewayServerOverrides(Log);

				// Get the configuration from the server.
				syntheticNodeConfigurationJob.DoFirstWork();

				// legit returns config from server now (if everything went well)
				syntheticNodeConfigurationData = SyntheticNodeConfigurationJob.ConfigurationDataCurrent;
			}
			catch (Exception e) {
				Log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "InitDynamicConfig", 972).Error(e);
			}

			// note: syntheticNodeConfigurationData may still be null if no configuration data is returned and outside code will use defaults
			// otherwise may return diff config data compared to earlier var (if successful in getting new data)

			// No matter what, the dynamic configuration and browser versions MUST be loaded before the other Jobs are initialized or assumptions
			// are made within those Jobs that will result in undesired behavior			
			return Tuple.Create(syntheticNodeConfigurationJob, syntheticNodeConfigurationData ?? SyntheticNodeConfigurationJob.ConfigurationDataCurrent);
		}

		private void InitEvents() 
		{
		}

		/// <summary>
		/// Uses the global factory twice: once, through the filter-factory interface, to install
		/// the DNS trace results filter, and once to create the outage notifier shared by the
		/// request jobs.
		/// </summary>
		private INotifyNetworkOutage2 InitNetworkOutageDetector() 
		{
			DnsTraceUtility.DnsTraceResultsFilter = ((INetworkOutageDetectorFilterFactory)GlobalObjectFactory.Instance).Create();
			
			return GlobalObjectFactory.Instance.Create();
		}
		
		// only non-browser jobs
		private void InitNonBrowserMonitorAndInternalJobs(
			JobPool jobPool, 
			IEBrowserManagerJob? ieManagerJob, 
			ChromeBrowserManagerJob? chromeManagerJob,
			NonBrowserScheduleServerRequestJob? nonBrowserScheduleServerRequestJob,
			INotifyNetworkOutage notifyNetworkOutage) 
		{
			// are legacy agens active:
			if (nonBrowserScheduleServerRequestJob?.IsEnabled ?? (GetCountLegacyMaxResponseJobs(ieManagerJob, chromeManagerJob) > 0))
			{
				if (DebugOnErrorCacheJob.IsActive) 
				{
					jobPool.Add(DebugOnErrorCacheJob.Init());
				}
				
				if (AsnLookupJob.IsActive) {
					jobPool.Add(AsnLookupJob.Init());
				}

				if (DnsExperienceNameServerCacheJob.IsActive) {
					jobPool.Add(DnsExperienceNameServerCacheJob.Init());
				}

				// Each results pool is added only when its maximum queue size is positive, so a
				// configured size of 0 disables it.
				if (0 < DnsTraceResultsJobPool.MaxQueueSizeDnsTraceResultsJobs) {
					jobPool.AddJobPoolPreRequisite(DnsTraceResultsJobPool.Init());
				}

				if (0 < TraceRouteResultsJobPool.MaxQueueSizeTraceRouteResultsJobs) {
					jobPool.AddJobPoolPreRequisite(TraceRouteResultsJobPool.Init());
				}

				if (nonBrowserScheduleServerRequestJob != null) {
					jobPool.Add(nonBrowserScheduleServerRequestJob);
				}
				else {
					// Each legacy request job, and its matching WinHttp or test pool, is created
					// only when its configured parallel limit is positive.
					if (0 < SyntheticNodeUtility.MaxParallelJobsSingleObject) {
						jobPool.Add(SingleObjectScheduleServerRequestJob.Init(notifyNetworkOutage));
						SingleObjectWinHttpJobPool.Init();
					}
					if (0 < SyntheticNodeUtility.MaxParallelJobsEmulated) {
						jobPool.Add(EmulatedScheduleServerRequestJob.Init(notifyNetworkOutage));
						EmulatedWinHttpJobPool.Init();
					}
					if (0 < SyntheticNodeUtility.MaxParallelJobsTraceRoute) {
						jobPool.Add(TraceRouteScheduleServerRequestJob.Init(notifyNetworkOutage));
						TraceRouteTestJobPool.Init();
					}
					if (0 < SyntheticNodeUtility.MaxParallelJobsDnsTrace) {
						jobPool.Add(DnsTraceScheduleServerRequestJob.Init(notifyNetworkOutage));
						DnsTraceTestJobPool.Init();
					}
				}

				jobPool.AddJobPoolPreRequisite(LogServerResponseQueueJobPool.Init(notifyNetworkOutage));
				jobPool.AddJobPoolPreRequisite(ScheduleServerResponseQueueJobPool.Init(notifyNetworkOutage));
				jobPool.AddJobPoolPreRequisite(UploadCaptureFileJobPool.Init());
				jobPool.AddJobPoolPreRequisite(ApiRealTimeSummaryQueueJobPool.Init());
				jobPool.AddJobPoolPreRequisite(BrowserResultsQueueJobPool.Init(false));
				jobPool.AddJobPoolPreRequisite(WebhookTestQueueJobPool.Init(notifyNetworkOutage));
				
				// Builds a three-link chain from content zone to blacklist to router host; only
				// the head is added to the pool. The second link's JobNext is set through the
				// blacklist job's static Instance, which its Init call has just set.
				FeederContentZoneJob? feederContentZoneJob = FeederContentZoneJob.Init(false, false, true);
				feederContentZoneJob.JobNext = FeederHostCollectionBlacklistJob.Init(false, false, true);
				FeederHostCollectionBlacklistJob.Instance.JobNext = FeederRouterHostJob.Init(false, false, true);
				
				jobPool.Add(feederContentZoneJob);

				DivisionGlobalVariableDataCacheJob divisionGlobalVariableDataCacheJob = DivisionGlobalVariableDataCacheJob.Init(AvailableApplicationType.HawkSyntheticNode);
				jobPool.Add(divisionGlobalVariableDataCacheJob);

				if (ReverseIPAddressLookupCacheJob.IsActive) {
					jobPool.Add(ReverseIPAddressLookupCacheJob.Init());
				}

				// Sizes WinHttp from the parallel limits of every consumer, plus 6. Only the
				// emulated count is multiplied, by one plus the threads per host times the hosts
				// per job. For example, 2 emulated jobs with 3 threads per host and 2 hosts per
				// job give 2 * (1 + 3 * 2) = 14. The non-browser job's limits replace the
				// SyntheticNodeUtility values when that job exists.
				WinHttp.Init(Log, (6 + UploadCaptureFileJobPool.MaxUploadJobs + LogServerResponseQueueJobPool.MaxParallelJobsStatic +
					ScheduleServerResponseQueueJobPool.MaxParallelJobsStatic + ApiRealTimeSummaryQueueJobPool.MaxParallelJobsStatic + 
					WebhookTestQueueJobPool.MaxParallelJobsStatic + 
					(nonBrowserScheduleServerRequestJob?.MaxParallelJobsSingleObject ?? SyntheticNodeUtility.MaxParallelJobsSingleObject) + 
					(nonBrowserScheduleServerRequestJob?.MaxParallelJobsEmulated ?? SyntheticNodeUtility.MaxParallelJobsEmulated) * ( 1 + 
					EmulatedWinHttpJobPool.MaxThreadsPerHost * EmulatedWinHttpJobPool.MaxHostsPerJob)));
			} else { // use less ThreadObjectWinHttp instances in WinHttp
				// With no legacy agents active, WinHttp gets only 2 threads.
				WinHttp.Init(Log, 2);
			}
		}

		/// <summary>
		/// Wraps the message in a Win32Exception so it is logged fatally with a stack and type.
		/// Without an inner exception the ErrorInvalidData code is used; with one, the inner
		/// exception is kept as its cause.
		/// </summary>
		private void LogInternalIntegrityFailure(string message, System.Exception? innerEx = null)
		{
			string errorMessage = "MIVORIA INTERNAL ERROR - " + message;
			Win32Exception innerException = (innerEx != null) ? new Win32Exception(errorMessage, innerEx) : new Win32Exception(ErrorInvalidData, errorMessage);
			
			Log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "LogInternalIntegrityFailure", 1130).Fatal(innerException, $"INTERNAL INTEGRITY FAILURE!{Environment.NewLine}{innerException}");
		}

		private void RequestAdditionalStartupTime(int additionalTimeSec)
		{
		}

		// when running all-in-one deployment we need to ensure the corresponding CommunicationEngine is up and running because
		// we just connected to it (skip waiting logic when running on-prem because the CommunicationEngine is a separate service)
		private void WaitForCommEngStartup()
		{
			// With no gateway URL supplied, there is nothing to poll and startup proceeds
			// immediately.
			if (!CommonConfiguration.GatewayServerBaseUrlSupplied) {
				return;
			}

			Log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "WaitForCommEngStartup", 1150).Info($"waiting for CommEng startup for {CommEngStartupWaitTimeoutSec} seconds");

			Uri commEngUrl = new UriBuilder(CommonConfiguration.GatewayServerBaseUrl) {
				Path = CommEngStatusCheckEndpointPath
			}.Uri;

			WinHttp wh = new WinHttp();
			// The token source is used only as a deadline timer: it is checked after each failed
			// request, never passed to the request itself.
			CancellationTokenSource cts = new CancellationTokenSource(CommEngStartupWaitTimeoutSec * OneSecondInMilliseconds);

			while (true) {
				Log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "WaitForCommEngStartup", 1162).Debug("checking for CommEng startup...");

				// Success ends the wait at once; a failure is followed by the deadline check and
				// then a one-second pause. As a result, the last attempt can start shortly before
				// the 30 seconds run out, and the total wait also includes the time each request
				// takes.
				if (wh.Run(commEngUrl.AbsoluteUri)) {
					Log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "WaitForCommEngStartup", 1165).Info("CommEng startup confirmed, continuing startup");

					break;
				}

				if (cts.IsCancellationRequested) {
					// Startup continues after the timeout, so callers get no signal that the
					// engine is down; later requests to it may still fail.
					Log?.From("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Synthetic/Legacy/Service/HawkSyntheticNodeService.cs", "WaitForCommEngStartup", 1171).Warn("CommEng did not start, continuing startup anyway");

					break;
				}

				Task.Delay(OneSecondInMilliseconds).Wait();
			}
		}
	}
}
