/*
 * Runs the single pool of emulated WinHttp jobs and holds the static settings those jobs read.
 * AddParameters registers configuration parameters, and each parameter's OnSetValue handler copies
 * the new value into a static field that a read-only static property exposes. Until a parameter is
 * set, each field keeps its default from a constant or a limits object. Init builds the one pool
 * instance under a lock and registers it with the monitor singleton, so Instance is null before
 * Init runs and a second Init call throws.
 */
using System;
using MivoRia.Agent.Domain.ValueTypes;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer;
using MivoRia.Hawk.Synthetic.Library.Utility;

namespace MivoRia.Hawk.Synthetic.Library
{
	/// <summary>
	/// The base pool is given a cache file name, a file version and a concurrency cap by the
	/// protected constructor below.
	/// </summary>
	public class EmulatedWinHttpJobPool:BaseTestJobPool<EmulatedWinHttpJob>
	{
		#region Public Static Properties

		/// <summary>
		/// Null until Init has completed.
		/// </summary>
		public static EmulatedWinHttpJobPool Instance => _instance;

		public static bool ManagedDns => _managedDns;

		public static bool ManagedDnsViaMutex => _managedDnsViaMutex;

		public static int MaxFrameRecursionLevel => _maxFrameRecursionLevel;

		public static int MaxHostsPerJob => _maxHostsPerJob;

		public static int MaxRedirectionLagMSec => _maxRedirectionLagMSec;

		public static int MaxThreadsPerHost => _maxThreadsPerHost;

		/// <summary>
		/// Returns null outside test mode even if a file name was set, so callers see a waterfall
		/// file only while BaseJob.IsInTestMode is true.
		/// </summary>
		public static string OutputWaterfallCsvFile => BaseJob.IsInTestMode ? EmulatedWinHttpJobPool._outputWaterfallCsvFile : null;

		#endregion

		#region BaseTestJobPool Overrides

		/// <summary>
		/// The pool's enabled state comes from the node configuration for the emulated monitor type
		/// group, not from any setting in this class.
		/// </summary>
		public override bool IsEnabled => SyntheticNodeConfigurationJob.IsEnabledForMonitorTypeGroupEmulated;

		public override string MonitorDescription => "Displays the current Emulated WinHttp job-pool size.";

		public override string MonitorName => "emulated-win-http-job-pool";

		#endregion

		#region Protected Constructors

		/// <summary>
		/// The constructor is protected, so code outside this type and its subclasses must go
		/// through Init to get the pool. MaxParallelJobsEmulated is read once here, so the base
		/// pool keeps the value it had when Init ran.
		/// </summary>
		protected EmulatedWinHttpJobPool() : base(_version: CurrentFileVersion, fileName: CacheFileName, maxConcurrentJobs: SyntheticNodeUtility.MaxParallelJobsEmulated)
		{
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Same as passing isBrowserApp = false, which registers the full set of parameters.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			AddParameters(parameters, false);
		}

		public static void AddParameters(ConfigParameterContainer parameters, bool isBrowserApp)
		{
			// For a browser app only MaxThreadsPerHost is registered. The other settings then keep
			// their defaults, because no handler is attached to change them.
			if (!isBrowserApp)
			{
				// Parameter: EmulatedManagedDns
				var managedDns = new ConfigParameter(ParameterManagedDns, ParameterManagedDnsDescription, true);
				// The handler runs whenever the parameter value is set and overwrites the static
				// field. This is the only way the field changes after type initialization.
				managedDns.OnSetValue += param_OnSetValueManagedDns;
				parameters.Add(managedDns);

				// Parameter: EmulatedManagedDnsViaMutex
				var managedDnsWithMutex = new ConfigParameter(ParameterManagedDnsViaMutex, ParameterManagedDnsViaMutexDescription, false);
				managedDnsWithMutex.OnSetValue += param_OnSetValueManagedDnsViaMutex;
				parameters.Add(managedDnsWithMutex);

				// Parameter: 'MaxFrameRecursionLevel'
				var maxFrameRecursionLevel = new ConfigParameter(ParameterMaxFrameRecursionLevel, ParameterMaxFrameRecursionLevelDescription, ParameterMaxFrameRecursionLevelLimits);
				maxFrameRecursionLevel.OnSetValue += param_OnSetValueMaxFrameRecursionLevel;
				parameters.Add(maxFrameRecursionLevel);

				// Parameter: 'MaxRedirectionLagMSec'
				var maxRedirectionLagMSec = new ConfigParameter(ParameterMaxRedirectionLagMSec, ParameterMaxRedirectionLagMSecDescription, ParameterMaxRedirectionLagMSecLimits);
				maxRedirectionLagMSec.OnSetValue += param_OnSetValueMaxRedirectionLagMSec;
				parameters.Add(maxRedirectionLagMSec);

				// Parameter: 'MaxHostsPerJob'
				var maxHostsPerJob = new ConfigParameter(ParameterMaxHostsPerJob, ParameterMaxHostsPerJobDescription, ParameterMaxHostsPerJobLimits);
				maxHostsPerJob.OnSetValue += param_OnSetValueMaxHostsPerJob;
				parameters.Add(maxHostsPerJob);

				// The waterfall CSV parameter exists only in test mode. Its default is null, which
				// means no file.
				if (BaseJob.IsInTestMode)
				{
					// Parameter: 'OutputWaterfallCsvFile'
					var outputWaterfallCsvFile = new ConfigParameter(ParameterOutputWaterfallCsvFile, ParameterOutputWaterfallCsvFileDescription, (string)null);
					outputWaterfallCsvFile.OnSetValue += param_OnSetValueOutputWaterfallCsvFile;
					parameters.Add(outputWaterfallCsvFile);
				}
			}

			// This parameter is added regardless of the app type.
			{
				// Parameter: 'MaxThreadsPerHost'
				var maxThreadsPerHost = new ConfigParameter(ParameterMaxThreadsPerHost, ParameterMaxThreadsPerHostDescription, ParameterMaxThreadsPerHostLimits);
				// Registered in both branches, so thread-per-host tuning is available to browser
				// apps as well.
				maxThreadsPerHost.OnSetValue += param_OnSetValueMaxThreadsPerHost;
				parameters.Add(maxThreadsPerHost);
			}
		}

		/// <summary>
		/// Call this only once per process. A second call throws InvalidOperationException, even if
		/// the first instance is no longer in use.
		/// </summary>
		public static EmulatedWinHttpJobPool Init()
		{
			lock (_lockObject)
			{
				// The check and the assignment happen inside the same lock. Two concurrent callers
				// therefore cannot both create a pool or both register one with
				// MonitorQuerySingleton.
				if (_instance != null)
				{
					throw new InvalidOperationException("The '" + nameof(EmulatedWinHttpJobPool) + "' has already been instantiated.");
				}
				else
				{
					// Create the job-pool.
					_instance = new EmulatedWinHttpJobPool();

					// Add to the monitors singleton.
					MonitorQuerySingleton.Instance.Add(_instance);
				}
			}

			// Read after the lock is released. This is still the instance set above, because
			// nothing in this class clears _instance.
			return _instance;
		}

		#endregion

		#region Private Static Event Handlers

		/// <summary>
		/// Every handler assumes the sender is the ConfigParameter it was attached to, and casts
		/// without a check.
		/// </summary>
		private static void param_OnSetValueManagedDns(object sender, EventArgs e)
		{
			_managedDns = ((ConfigParameter)sender).ValueBool;
		}

		private static void param_OnSetValueManagedDnsViaMutex(object sender, EventArgs e)
		{
			_managedDnsViaMutex = ((ConfigParameter)sender).ValueBool;
		}

		private static void param_OnSetValueMaxFrameRecursionLevel(object sender, EventArgs e)
		{
			_maxFrameRecursionLevel = ((ConfigParameter)sender).ValueInt;
		}

		private static void param_OnSetValueMaxRedirectionLagMSec(object sender, EventArgs e)
		{
			_maxRedirectionLagMSec = ((ConfigParameter)sender).ValueInt;
		}

		private static void param_OnSetValueMaxThreadsPerHost(object sender, EventArgs e)
		{
			_maxThreadsPerHost = ((ConfigParameter)sender).ValueInt;
		}

		private static void param_OnSetValueMaxHostsPerJob(object sender, EventArgs e)
		{
			_maxHostsPerJob = ((ConfigParameter)sender).ValueInt;
		}

		private static void param_OnSetValueOutputWaterfallCsvFile(object sender, EventArgs e)
		{
			_outputWaterfallCsvFile = ((ConfigParameter)sender).ValueString;
		}

		#endregion

		#region Private Constants

		private const string CacheFileName = "emulated_win_http_job_pool_cache.dat.gz";

		/// <summary>
		/// Passed to the base pool together with CacheFileName.
		/// </summary>
		private const byte CurrentFileVersion = 62;

		private const string ParameterOutputWaterfallCsvFile = "EmulatedOutputWaterfallCsvFile";
		/// <summary>
		/// Only used when running in test mode; see the test-mode check in AddParameters.
		/// </summary>
		private const string ParameterOutputWaterfallCsvFileDescription = "If set, and while running in 'Test-Mode', it'll specify the output CSV file in which to place the waterfall results.  Only turn this on for diagnostic purposes, since leaving this on will cause log files to grow very large.";

		private const string ParameterManagedDns = "EmulatedManagedDns";
		private const bool ParameterManagedDnsDefault = true;
		private const string ParameterManagedDnsDescription = "If set, it'll make all SNE & SNO based jobs manage the DNS, redirections & cookies explicitly." +
																"\r\nThis is needed to have full control over the HTTP requests.";

		private const string ParameterManagedDnsViaMutex = "EmulatedManagedDnsViaMutex";
		private const bool ParameterManagedDnsViaMutexDefault = false;
		private const string ParameterManagedDnsViaMutexDescription = "If set, it'll make use of a per-host mutex to handle resolves while the 'EmulatedManagedDns' switch is on." +
																"\r\nOtherwise, it'll use a simple lock.";

		private const string ParameterMaxFrameRecursionLevel = "EmulatedMaxFrameRecursionLevel";
		private const string ParameterMaxFrameRecursionLevelDescription = "Specifies the max-#-of-recursions permitted for Frames/Iframes found in HTML content for an Emulated WinHttp job.";

		private const string ParameterMaxHostsPerJob = "EmulatedMaxHostsPerJob";
		private const string ParameterMaxHostsPerJobDescription = "Specifies the max-# of Hosts to run in parallel per Emulated WinHttp job.";

		private const string ParameterMaxThreadsPerHost = "EmulatedMaxThreadsPerHost";
		private const string ParameterMaxThreadsPerHostDescription = "Specifies the max-# of threads to run in parallel per Emulated WinHttp Host.";

		private const string ParameterMaxRedirectionLagMSec = "EmulatedMaxRedirectionLagMSec";
		private const string ParameterMaxRedirectionLagMSecDescription = "Specifies the max-#-of-msec permitted for the processing lag between a redirecting parent and its child.";

		#endregion

		#region Private Static Variables

		/// <summary>
		/// These limits fields must stay above the fields that read their DefaultInt. C# runs
		/// static field initializers in textual order, so moving them below would throw a
		/// NullReferenceException during type initialization.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxFrameRecursionLevelLimits =
			new ConfigParameterIntegerLimits(10, 1, 20);

		private static readonly ConfigParameterIntegerLimits ParameterMaxHostsPerJobLimits =
			new ConfigParameterIntegerLimits(6, 1, 16);

		private static readonly ConfigParameterIntegerLimits ParameterMaxThreadsPerHostLimits =
			new ConfigParameterIntegerLimits(6, 1, 16);

		private static readonly ConfigParameterIntegerLimits ParameterMaxRedirectionLagMSecLimits =
			new ConfigParameterIntegerLimits(1, 0, 100);

		/// <summary>
		/// Only Init takes this lock. The settings fields below are written by event handlers
		/// without it.
		/// </summary>
		private static object _lockObject = new object();

		private static EmulatedWinHttpJobPool _instance;

		/// <summary>
		/// These defaults apply until AddParameters is called and its parameters are set, and they
		/// stay in effect for any parameter that was never registered.
		/// </summary>
		private static bool _managedDns = ParameterManagedDnsDefault;
		private static bool _managedDnsViaMutex = ParameterManagedDnsViaMutexDefault;
		private static int _maxFrameRecursionLevel = ParameterMaxFrameRecursionLevelLimits.DefaultInt;
		private static int _maxHostsPerJob = ParameterMaxHostsPerJobLimits.DefaultInt;
		private static int _maxRedirectionLagMSec = ParameterMaxRedirectionLagMSecLimits.DefaultInt;
		private static int _maxThreadsPerHost = ParameterMaxThreadsPerHostLimits.DefaultInt;
		/// <summary>
		/// No initializer, so it stays null until test mode registers the parameter and a value is
		/// set.
		/// </summary>
		private static string _outputWaterfallCsvFile;

		#endregion
	}
}
