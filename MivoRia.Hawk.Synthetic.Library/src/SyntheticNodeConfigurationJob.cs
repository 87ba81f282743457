/*
 * Keeps a synthetic node's dynamic configuration current. A non-browser instance posts parameters
 * to the configuration URL each cycle and parses the JSON reply in ValidateResponseData. When that
 * reply changes, it saves the data to a shared file and applies it; browser instances (application
 * index 0 or more) instead watch that file's creation time and reload it. Unless the configuration
 * changed, each DoWork cycle then moves the Log- or Schedule-server override to the next URL after
 * a cycle in which every request failed, and reverts to the primary after enough consecutive
 * successful probes or too many failover cycles. Changes are appended to a capped stats list saved
 * per instance. The current data, counters and stats list are shared under one lock object, and
 * Init must run before the static accessors.
 */
using MivoRia.Agent.Monitor.Sdk;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using SyntheticNodeUtility = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility;

namespace MivoRia.Hawk.Synthetic.Library
{
#pragma warning disable IDE0063

	public partial class SyntheticNodeConfigurationJob : BaseServerWebRequestJob, IMonitorQuery, ILegacyDynamicConfig
	{
		#region Delegates

		#endregion

		#region Constants

		/// <summary>
		/// The configuration file sits in the parent of the root directory, so every instance
		/// shares it; the stats file sits in the root directory and its name depends on the
		/// application index.
		/// </summary>
		private const string ConfigurationFileName = "synthetic_node_configuration.dat";
		private const string StatsFilePrefix = "synthetic_node_configuration_stats";
		private const string StatsFileSuffix = ".dat.gz";
		private const string StatsFileNameDefault = StatsFilePrefix + StatsFileSuffix;

		#endregion

		#region Static Fields

		/// <summary>
		/// Empty placeholder shown on the monitor page when no configuration is loaded yet, so its
		/// URL rows render as blank cells instead of dereferencing null.
		/// </summary>
		private static readonly SyntheticNodeConfigurationData ConfigDataNull = new SyntheticNodeConfigurationData();
		/// <summary>
		/// These limits feed the ConfigParameters built in AddParameters, and their DefaultInt
		/// values seed the static fields at the bottom of the class until a parameter value is set.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxIterationsForRevertToPrimaryLimits = new ConfigParameterIntegerLimits(120, 15, 1440);
		private static readonly ConfigParameterIntegerLimits ParameterMaxStatsLimits = new ConfigParameterIntegerLimits(20, 10, 100);
		private static readonly ConfigParameterIntegerLimits ParameterMinConsecutiveSuccessesForRevertToPrimaryLimits = new ConfigParameterIntegerLimits(10, 1, 30);
		private static readonly string ParameterTimeChangeThresholdMinutesDescription = "Specifies the # of minutes the server time is off from the Schedule server to trigger a system time change.";
		private static readonly ConfigParameterIntegerLimits ParameterTimeChangeThresholdMinutesLimits = new ConfigParameterIntegerLimits(120, 15, 1440);
		private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(150, 60, 300);
		private const string ParameterMaxIterationsForRevertToPrimary = "SyntheticNodeConfigurationMaxIterationsForRevertToPrimary";
		private const string ParameterMaxIterationsForRevertToPrimaryDescription = "Specifies the max-#-of-cycles before reverting to the primary server (Log or Schedule) when using a failover server.";
		private const string ParameterMaxStats = "SyntheticNodeConfigurationMaxStats";
		private const string ParameterMaxStatsDescription = "Specifies the max-#-of-stats to store fo the 'SyntheticNodeConfigurationJob'.";
		private const string ParameterMinConsecutiveSuccessesForRevertToPrimary = "SyntheticNodeConfigurationMinConsecutiveSuccessesForRevertToPrimary";
		private const string ParameterMinConsecutiveSuccessesForRevertToPrimaryDescription = "Specifies the min-#-of-consecutive successes to the primary server (Log or Schedule) before reverting to the primary server (when using a failover server).";
		private const string ParameterTimeChangeThresholdMinutes = "SyntheticNodeTimeChangeThresholdMinutes";
		private const string ParameterRunFreqSec = "SyntheticNodeConfigurationRunFreqSec";
		private const string ParameterRunFreqSecDescription = "Specifies how often to check for configuration updates in seconds. NOTE: Changing this value will result in also changing the reporting frequency of the test-results statistics. Change this setting IF AND ONLY IF you *ABSOLUTELY KNOW* what you are doing and understand the impact of the change to Core and FE!";

		#endregion

		#region Static Properties

		/// <summary>
		/// Set once by Init; every static accessor below goes through it, so using them before Init
		/// throws a NullReferenceException.
		/// </summary>
		public static SyntheticNodeConfigurationJob Instance { get { return _instance; } }

		public static SyntheticNodeConfigurationData ConfigurationDataCurrent
		{
			get { return Instance.CurrentConfigData; }
			set { Instance.CurrentConfigData = value; }
		}

		/// <summary>
		/// Rebuilt on each read from FileUtility.RootDirectory: the file name joined to the full
		/// name of that directory's parent.
		/// </summary>
		public static string ConfigurationFileNamePath
		{
			get { DirectoryInfo dir = new DirectoryInfo(FileUtility.RootDirectory); string path = FileUtility.ConcatenateDirectoryAndFile(dir.Parent.FullName, ConfigurationFileName); return path; }
		}

		/// <summary>
		/// Inserted into the POST body by AcquirePostData when not null or empty.
		/// </summary>
		public static string HarmonyDetails
		{
			get;
			set;
		}

		public static bool IsEnabledForIgnoreFileSizeLimits
		{
			get { return Instance.IsIgnoreFileSizeLimitsEnabled; }
		}

		public static bool IsEnabledForMonitorTypeBrowserChrome
		{
			get { return Instance.IsMonitorTypeBrowserChromeEnabled; }
		}

		public static bool IsEnabledForMonitorTypeBrowserIE
		{
			get { return Instance.IsMonitorTypeBrowserIEEnabled; }
		}

		public static bool IsEnabledForMonitorTypeGroupDns
		{
			get { return Instance.IsMonitorTypeGroupDnsEnabled; }
		}

		public static bool IsEnabledForMonitorTypeGroupEmulated
		{
			get { return Instance.IsMonitorTypeGroupEmulatedEnabled; }
		}

		public static bool IsEnabledForMonitorTypeGroupSingleObject
		{
			get { return Instance.IsMonitorTypeGroupSingleObjectEnabled; }
		}

		public static bool IsEnabledForMonitorTypeGroupTraceRoute
		{
			get { return Instance.IsMonitorTypeGroupTraceRouteEnabled; }
		}

		public static TimeSpan SpanNodeToServerOffset
		{
			get { return Instance.NodeToServerOffsetSpan; }
			set { Instance.NodeToServerOffsetSpan = value; }
		}

		/// <summary>
		/// Overwritten every time a configuration is applied, with null when that configuration
		/// lists no matching Chrome application version.
		/// </summary>
		public static string ChromeVersionLimitOverride
		{
			get;
			set;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Used by AcquirePostData as a composite format string: {0} receives the monitor-stats
		/// JSON and {1} the Harmony fragment.
		/// </summary>
		public string CgiParameters
		{
			get
			{
				lock (_lockObject)
				{
					return _cgiParameters;
				}
			}
			set
			{
				lock (_lockObject)
				{
					_cgiParameters = value;
				}
			}
		}

		public SyntheticNodeConfigurationData CurrentConfigData
		{
			get
			{
				lock (_lockObject)
				{
					return _configDataCurrent;
				}
			}
			set
			{
				lock (_lockObject)
				{
					_configDataCurrent = value;
				}
			}
		}

		SyntheticNodeConfigurationData ILegacyDynamicConfig.CurrentConfigData
		{
			get { return CurrentConfigData; }
		}

		/// <summary>
		/// Init() passes -1, so the default instance is the non-browser one that talks to the
		/// server and writes the configuration file.
		/// </summary>
		public bool IsBrowserInstance
		{
			get { return (0 <= _applicationIndex); }
		}

		/// <summary>
		/// Each feature flag below reads the current data under the lock and reports false while no
		/// configuration has been loaded.
		/// </summary>
		public bool IsIgnoreFileSizeLimitsEnabled
		{
			get
			{
				lock (_lockObject)
				{
					return (_configDataCurrent?.IsEnabledForIgnoreFileSizeLimits) ?? false;
				}
			}
		}

		public bool IsMonitorTypeBrowserChromeEnabled
		{
			get
			{
				lock (_lockObject)
				{
					return (_configDataCurrent?.IsEnabledForMonitorTypeBrowserChrome) ?? false;
				}
			}
		}

		public bool IsMonitorTypeBrowserIEEnabled
		{
			get
			{
				lock (_lockObject)
				{
					return (_configDataCurrent?.IsEnabledForMonitorTypeBrowserIE) ?? false;
				}
			}
		}

		public bool IsMonitorTypeGroupDnsEnabled
		{
			get
			{
				lock (_lockObject)
				{
					return (_configDataCurrent?.IsEnabledForMonitorTypeGroupDns) ?? false;
				}
			}
		}

		public bool IsMonitorTypeGroupEmulatedEnabled
		{
			get
			{
				lock (_lockObject)
				{
					return (_configDataCurrent?.IsEnabledForMonitorTypeGroupEmulated) ?? false;
				}
			}
		}

		public bool IsMonitorTypeGroupSingleObjectEnabled
		{
			get
			{
				lock (_lockObject)
				{
					return (_configDataCurrent?.IsEnabledForMonitorTypeGroupSingleObject) ?? false;
				}
			}
		}

		public bool IsMonitorTypeGroupTraceRouteEnabled
		{
			get
			{
				lock (_lockObject)
				{
					return (_configDataCurrent?.IsEnabledForMonitorTypeGroupTraceRoute) ?? false;
				}
			}
		}

		public TimeSpan NodeToServerOffsetSpan
		{
			get
			{
				lock (_lockObject)
				{
					// Reports TimeSpan.Zero while no configuration is loaded; the setter is
					// silently ignored in that state.
					return (TimeSpan)((_configDataCurrent?.SpanNodeToServerOffset) ?? TimeSpan.Zero);
				}
			}
			set
			{
				lock (_lockObject)
				{
					if (null != _configDataCurrent)
					{
						_configDataCurrent.SpanNodeToServerOffset = value;
					}
				}
			}
		}

		/// <summary>
		/// Example: application index 3 gives synthetic_node_configuration_stats.3.dat.gz in the
		/// root directory, while -1 gives the plain default name.
		/// </summary>
		public string StatsFileNamePath
		{
			get { return FileUtility.ConcatenateDirectoryAndFile(FileUtility.RootDirectory, _statsFileName); }
		}

		#endregion

		#region Attributes: Query Monitor

		/// <summary>
		/// The failover counters are read and written through Interlocked rather than the lock; Add
		/// with 0 is an atomic read.
		/// </summary>
		int CountLogServerNonPrimaryIterations
		{
			get { return Interlocked.Add(ref _countLogServerNonPrimaryIterations, 0); }
			set { Interlocked.Exchange(ref _countLogServerNonPrimaryIterations, value); }
		}

		int CountLogServerPrimaryCheckConsecutiveSuccesses
		{
			get { return Interlocked.Add(ref _countLogServerPrimaryCheckConsecutiveSuccesses, 0); }
			set { Interlocked.Exchange(ref _countLogServerPrimaryCheckConsecutiveSuccesses, value); }
		}

		int CountScheduleServerNonPrimaryIterations
		{
			get { return Interlocked.Add(ref _countScheduleServerNonPrimaryIterations, 0); }
			set { Interlocked.Exchange(ref _countScheduleServerNonPrimaryIterations, value); }
		}

		int CountScheduleServerPrimaryCheckConsecutiveSuccesses
		{
			get { return Interlocked.Add(ref _countScheduleServerPrimaryCheckConsecutiveSuccesses, 0); }
			set { Interlocked.Exchange(ref _countScheduleServerPrimaryCheckConsecutiveSuccesses, value); }
		}

		public string MonitorName { get { return (@"synthetic-node-configuration"); } }
		public string MonitorDescription { get { return ("Displays the Log-Server & Schedule-Server URL  configuratoin overrides."); } }
		#endregion

		# region Static Methods

		/// <summary>
		/// Adds the Job's parameters to the 'ConfigParameterContainer' provided. 
		/// </summary>
		/// <param name="parameters">the reference to a 'ConfigParameterContainer' instance.</param>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			ConfigParameter paramMaxIterationsForRevertToPrimary = new ConfigParameter(ParameterMaxIterationsForRevertToPrimary, ParameterMaxIterationsForRevertToPrimaryDescription, ParameterMaxIterationsForRevertToPrimaryLimits);
			paramMaxIterationsForRevertToPrimary.OnSetValue += param_OnSetValueMaxIterationsForRevertToPrimary;
			parameters.Add(paramMaxIterationsForRevertToPrimary);

			ConfigParameter paramMaxStats = new ConfigParameter(ParameterMaxStats, ParameterMaxStatsDescription, ParameterMaxStatsLimits);
			paramMaxStats.OnSetValue += param_OnSetValueMaxStats;
			parameters.Add(paramMaxStats);

			ConfigParameter paramMinConsecutiveSuccessesForRevertToPrimary = new ConfigParameter(ParameterMinConsecutiveSuccessesForRevertToPrimary, ParameterMinConsecutiveSuccessesForRevertToPrimaryDescription, ParameterMinConsecutiveSuccessesForRevertToPrimaryLimits);
			paramMinConsecutiveSuccessesForRevertToPrimary.OnSetValue += param_OnSetValueMinConsecutiveSuccessesForRevertToPrimary;
			parameters.Add(paramMinConsecutiveSuccessesForRevertToPrimary);

			ConfigParameter paramTimeChangeThresholdMinutes = new ConfigParameter(ParameterTimeChangeThresholdMinutes, ParameterTimeChangeThresholdMinutesDescription, ParameterTimeChangeThresholdMinutesLimits);
			paramTimeChangeThresholdMinutes.OnSetValue += delegate (object sender_, EventArgs e_)
			{
				_timeChangeThresholdMinutes = ((ConfigParameter)sender_).ValueInt;
			};
			parameters.Add(paramTimeChangeThresholdMinutes);

			ConfigParameter paramRunFreqSec = new ConfigParameter(ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits);
			paramRunFreqSec.OnSetValue += delegate (object sender, EventArgs e)
			{
				_runFreqSec = ((ConfigParameter)sender).ValueInt;
			};
			parameters.Add(paramRunFreqSec);
		}

		public static SyntheticNodeConfigurationJob Init()
		{
			return Init(-1);
		}

		/// <summary>
		/// The configuration is asked for at the configured run frequency, from the URL that
		/// GetNextWebRequestUrl gives.
		/// </summary>
		private SyntheticNodeConfigurationJob(int applicationIndex)
			: base(AvailableSyntheticNodeTimeIntervalKey.ScheduleServer.ToString(), SyntheticNodeUtility.SyntheticNodeConfigurationUrl)
		{
			_applicationIndex = applicationIndex;
			// Example: application index 2 builds "synthetic_node_configuration_stats.2.dat.gz"
			// with the invariant culture; -1 keeps StatsFileNameDefault.
			_statsFileName = -1 == applicationIndex ? StatsFileNameDefault : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}{2}", StatsFilePrefix, applicationIndex, StatsFileSuffix);
			RunFrequencySec = _runFreqSec;
		}

		/// <summary>
		/// Only one job may exist per process: a second call throws, and the first also registers
		/// the job with the monitor-query page.
		/// </summary>
		public static SyntheticNodeConfigurationJob Init(int applicationIndex)
		{
			if (null == _instance)
			{
				_instance = new SyntheticNodeConfigurationJob(applicationIndex);
				MonitorQuerySingleton.Instance.Add(_instance);
			}
			else
			{
				throw new InvalidOperationException("The 'SyntheticNodeConfigurationJob' has already been initialized.");
			}

			return _instance;
		}

		/// <summary>
		/// Returns DateTime.MinValue when the file is missing or its metadata cannot be read, which
		/// DoWork treats as "nothing to reload".
		/// </summary>
		public static DateTime GetConfigurationFileCreateTimeUtc(ILogger log)
		{
			DateTime createTimeUtc = DateTime.MinValue;
			string configurationPath = SyntheticNodeConfigurationJob.ConfigurationFileNamePath;
			FileInfo file = new FileInfo(configurationPath);

			try
			{
				if (file.Exists)
				{
					createTimeUtc = file.CreationTimeUtc;
				}
			}
			catch (Exception ex)
			{
				if (null != log)
				{
					log.Exception(ex);
				}
			}

			return createTimeUtc;
		}

		/// <summary>
		/// Returns null when the file is missing or fails to deserialize; with doUpdate false the
		/// data is neither filtered nor pushed into SyntheticNodeUtility, leaving that to the
		/// caller.
		/// </summary>
		public static SyntheticNodeConfigurationData ReadConfigurationFile(ILogger log, bool doUpdate)
		{
			SyntheticNodeConfigurationData configData = null;
			string configurationPath = SyntheticNodeConfigurationJob.ConfigurationFileNamePath;
			FileInfo file = new FileInfo(configurationPath);

			if (file.Exists)
			{
				try
				{
					// Recorded before deserializing, so a browser instance will not retry a file
					// with this creation time even if reading it fails.
					_lastConfigurationFileCreateTimeUtc = file.CreationTimeUtc;

					BaseFileHeader header = new BaseFileHeader();
					configData = new SyntheticNodeConfigurationData();
					BinaryFile.Deserialize(configurationPath, header, configData, false, log, 0);

					if (doUpdate)
					{
						FilterConfiguration(configData, log);

						// The capture upload URL is saved before the utility update and restored
						// afterwards, the same sequence UpdateConfiguration uses.
						string captureServerUrl_ = CaptureServerUtility.UploadUrl;
						SyntheticNodeUtility.UpdateSyntheticNodeConfiguration(configData);
						ChromeVersionLimitOverride = GetMivoriaChromeVersionLimiterFromConfigData(configData);
						CaptureServerUtility.UpdateCaptureServerUrlOverride(captureServerUrl_, false, false);
					}
				}
				catch (Exception ex)
				{
					configData = null;

					if (null != log)
					{
						log.Exception(ex);
					}
				}
			}

			if (null != log)
			{
				if (null != configData)
				{
					log.Info("SyntheticNodeConfigurationJob.ReadConfigurationFile - log-server={0}, schedule-server={1}, capture-server={2}", configData.LogServerUrl, configData.ScheduleServerUrl, configData.CaptureServerUrl);
				}
				else
				{
					log.Info("SyntheticNodeConfigurationJob.ReadConfigurationFile - no saved configuration found, using server-supplied configuration data initially");
				}
			}

			// A successful read also becomes the current configuration through the static setter,
			// so this needs Init to have run.
			if (null != configData)
			{
				ConfigurationDataCurrent = configData;
			}

			return configData;
		}

		#endregion

		#region Static Event Handlers

		private static void param_OnSetValueMaxIterationsForRevertToPrimary(object sender, EventArgs e)
		{
			_maxIterationsForRevertToPrimary = ((ConfigParameter)sender).ValueInt;
		}

		private static void param_OnSetValueMaxStats(object sender, EventArgs e)
		{
			_maxStats = ((ConfigParameter)sender).ValueInt;
		}

		private static void param_OnSetValueMinConsecutiveSuccessesForRevertToPrimary(object sender, EventArgs e)
		{
			_minConsecutiveSuccessesForRevertToPrimary = ((ConfigParameter)sender).ValueInt;
		}

		#endregion

		#region Static Methods: Internal

		/// <summary>
		/// Applies the offset of the current configuration, which is zero while none is loaded.
		/// </summary>
		public static DateTime AdjustTimestampViaNodeToServerOffset(DateTime timestamp)
		{
			TimeSpan nodeToServerOffsetSpan = SpanNodeToServerOffset;

			return (SyntheticNodeTest.GetAdjustedTimestamp(nodeToServerOffsetSpan, timestamp));
		}

		public static bool IsEnabledForMonitorTypeBitFlags(Int64 monitorTypeBitFlags)
		{
			return Instance.AreMonitorTypeBitFlagsEnabled(monitorTypeBitFlags);
		}

		/// <summary>
		/// A null argument writes nothing; serialization errors are logged and swallowed, so
		/// callers continue with the in-memory data.
		/// </summary>
		private static void WriteConfigurationFile(SyntheticNodeConfigurationData data, ILogger log)
		{
			string configurationPath = SyntheticNodeConfigurationJob.ConfigurationFileNamePath;

			if (null != data)
			{
				try
				{
					BaseFileHeader header = new BaseFileHeader();
					BinaryFile.Serialize(configurationPath, header, data, false, true, log);

					if (null != log)
					{
						log.Info("SyntheticNodeConfigurationJob.WriteConfigurationFile - wrote config file");
					}
				}
				catch (Exception ex)
				{
					if (null != log)
					{
						log.Exception(ex);
					}
				}
			}
		}

		/// <summary>
		/// Takes the version of the first entry whose application type matches, and ignores any
		/// later duplicates.
		/// </summary>
		private static string GetMivoriaChromeVersionLimiterFromConfigData(SyntheticNodeConfigurationData configData)
		{
			string chromeVersion = null;

			if ((null != configData) && (null != configData.ListApplicationVersions))
			{
				foreach (FeederAssociatedApplicationVersion versions in configData.ListApplicationVersions)
				{
					if (versions.ApplicationTypeId == AvailableApplicationType.TypeGoogleChromeCpInternalWebDriver)
					{
						chromeVersion = versions.ApplicationVersion;
						break;
					}
				}
			}

			return (chromeVersion);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Zero requested flags, no loaded configuration, or zero enabled flags all count as
		/// enabled; only otherwise is the overlap test in SyntheticNodeUtility consulted.
		/// </summary>
		public bool AreMonitorTypeBitFlagsEnabled(Int64 monitorTypeBitFlags)
		{
			bool isEnabled = (0 == monitorTypeBitFlags);

			if (false == isEnabled)
			{
				lock (_lockObject)
				{
					if (null != _configDataCurrent)
					{
						Int64 flagsEnabled = _configDataCurrent.MonitorTypeBitFlags;
						isEnabled = (0 == flagsEnabled) || SyntheticNodeUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, flagsEnabled);
					}
					else
					{
						isEnabled = true;
					}
				}
			}

			return (isEnabled);
		}

		/// <summary>
		/// DoWork does nothing until this has run once, so no cycle happens before the first
		/// explicit call.
		/// </summary>
		public bool DoFirstWork()
		{
			_isInitialized = true;
			return (DoWork());
		}

		public override bool DoWork()
		{
			if (false == _isInitialized)
			{
				return (true);
			}

			bool success = true;
			// NOTE: We *never* write the configuration file for *browser* jobs, only *non-browser* jobs to prevent race-conditions.
			bool doWriteConfigurationFile = false;
			ILogger log = Log;
			DateTime utcNow = DateTime.UtcNow;

			// Both flags describe only the current cycle; ValidateResponseData and the failover
			// checks set them during the cycle.
			_hasConfigurationBeenUpdated = false;
			_haveConfigurationMonitorSetsBeenUpdated = false;

			if (false == IsBrowserInstance)
			{
				// DoWebRequest reaches ValidateResponseData, which already writes the file itself
				// when the server data changed.
				_lastHttpRequestTimeUtc = utcNow;
				success = DoWebRequest();
			}
			else
			{
				DateTime configFileCreateTimeUtc = GetConfigurationFileCreateTimeUtc(log);

				// Reloads only when the file exists and its creation time is newer than the one
				// seen at the last read, a value shared across instances through a static field.
				if ((false == configFileCreateTimeUtc.Equals(DateTime.MinValue)) && (configFileCreateTimeUtc > _lastConfigurationFileCreateTimeUtc))
				{
					// Read without update so the override URLs are applied only through
					// UpdateConfiguration below.
					SyntheticNodeConfigurationData configData = ReadConfigurationFile(log, false);
					lock (_lockObject)
					{
						if (null != configData)
						{
							// Compares only the URLs, synthetic location and index overrides;
							// other differences in the file do not trigger an update here.
							if ((null == _configDataCurrent) || (false == configData.EqualsUrlsSyntheticLocationAndIndexOverrides(_configDataCurrent)))
							{
								_hasConfigurationBeenUpdated = true;
							}
						}
					}
					if (_hasConfigurationBeenUpdated)
					{
						UpdateConfiguration(configData);
					}
				}
			}
			// Failover stepping runs only in cycles with no new configuration; applying new data
			// resets all four failover counters instead.
			if (false == _hasConfigurationBeenUpdated)
			{
				CheckForLogServerUrlOverrideIncrement();
				CheckForScheduleServerUrlOverrideIncrement();

				if (false == IsBrowserInstance)
				{
					// Here the flag is true only if a failover check changed an override index, so
					// the file is written for index changes but not again after
					// ValidateResponseData has already saved it.
					doWriteConfigurationFile = _hasConfigurationBeenUpdated;
				}
			}
			else
			{
				_countLogServerNonPrimaryIterations = 0;
				_countLogServerPrimaryCheckConsecutiveSuccesses = 0;
				_countScheduleServerNonPrimaryIterations = 0;
				_countScheduleServerPrimaryCheckConsecutiveSuccesses = 0;
			}
			if (_hasConfigurationBeenUpdated)
			{
				SyntheticNodeConfigurationData configData = null;
				lock (_lockObject)
				{
					if (null != _configDataCurrent)
					{
						// The creation date only moves forward: a stamp later than now is left as
						// is.
						if (utcNow > _configDataCurrent.CreateDateUtc)
						{
							_configDataCurrent.CreateDateUtc = utcNow;
						}
						// Stats and the file receive a copy, so later edits to the current data do
						// not change entries already recorded.
						configData = new SyntheticNodeConfigurationData(_configDataCurrent);
					}
				}
				if (null != configData)
				{
					if ((null != log))
					{
						log.Info("SyntheticNodeConfigurationJob.DoWork - configuration updated, log_server={0}, schedule_server={1}, capture_server={2}", configData.LogServerUrl ?? String.Empty, configData.ScheduleServerUrl ?? String.Empty, configData.CaptureServerUrl ?? String.Empty);
					}

					AddToStats(configData);

					if (doWriteConfigurationFile)
					{
						WriteConfigurationFile(configData, log);
					}
					// Monitor-set changes are flagged only by ValidateResponseData, so only the
					// non-browser path can get here.
					if ((false == IsBrowserInstance) && _haveConfigurationMonitorSetsBeenUpdated && (null != _autoInstall))
					{
						if (null != log)
						{
							log.Info("SyntheticNodeConfigurationJob.DoWork - monitor sets updated, forcing service restart...");
						}

						// NOTE: Tickle JavascriptTestDownloadJob::DoWork() by making 'HaveTestsBeenPotentiallyDownloaded'
						//		 return 'true' to cause the *next* automatic download "window" to immediately occur which will
						//		 in-turn tickle the auto-install to trigger the service restart.
						_autoInstall.HasConfigurationChange = true;
						_autoInstall.Resume();
					}
				}
			}

			return (success);
		}

		/// <summary>
		/// Builds an HTML page of the effective and overriding server URLs plus the stored stats;
		/// the current data and stats count are captured under the lock before rendering.
		/// </summary>
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			HtmlWriter content = new HtmlWriter();
			MonitorFormat format = MonitorFormat.Html;
			content.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));

			SyntheticNodeConfigurationData configData = ConfigDataNull;

			int statsCount = 0;
			DateTime MostRecentUpdateUTC = DateTime.MinValue;
			TimeSpan spanNodeToServerOffset = TimeSpan.Zero;

			lock (_lockObject)
			{
				if (null != _configDataCurrent)
				{
					configData = _configDataCurrent;
					MostRecentUpdateUTC = _configDataCurrent.CreateDateUtc;
					spanNodeToServerOffset = _configDataCurrent.SpanNodeToServerOffset;
				}
				statsCount = _listStats.Count;
			}

			content.Table()
				.TableKeyValueHeader();
			// Rows for the update time and offset are left out while they still hold their default
			// values.
			if (false == MostRecentUpdateUTC.Equals(DateTime.MinValue))
			{
				content.TableKeyValueRecord("Most-Recent-Update (UTC)", DateTimeUtility.GetString(MostRecentUpdateUTC, DateTimeUtility.Format.Detail2));
			}
			if (false == spanNodeToServerOffset.Equals(TimeSpan.Zero))
			{
				content.TableKeyValueRecord("Node-to-Server Offset", TimeSpanUtility.GetString(spanNodeToServerOffset, TimeSpanUtility.Format.TimeSpan));
			}
			content.TableKeyValueRecord("Log-Server URL", SyntheticNodeUtility.LogServerUrl ?? "&nbsp;");
			content.TableKeyValueRecord("Log-Server URL Override", SyntheticNodeUtility.LogServerUrlOverride ?? "&nbsp;");
			content.TableKeyValueRecord("Log-Server URL Override Index", SyntheticNodeUtility.IndexLogServerUrlOverride);
			content.TableKeyValueRecord("Log-Server URL Override Configuration", configData.LogServerUrl ?? "&nbsp;");
			content.TableKeyValueRecord("Schedule-Server URL", SyntheticNodeUtility.ScheduleServerUrl ?? "&nbsp;");
			content.TableKeyValueRecord("Schedule-Server URL Override", SyntheticNodeUtility.ScheduleServerUrlOverride ?? "&nbsp;");
			content.TableKeyValueRecord("Schedule-Server URL Override Index", SyntheticNodeUtility.IndexScheduleServerUrlOverride);
			content.TableKeyValueRecord("Schedule-Server URL Override Configuration", configData.ScheduleServerUrl ?? "&nbsp;");
			content.TableKeyValueRecord("Capture-Server-URL", configData.CaptureServerUrl ?? "&nbsp;");
			content.TableKeyValueRecord("AutoInstall-Publishing-Server URL", AutoInstall.PublishingServerUrl ?? "&nbsp;");
			content.TableKeyValueRecord("Capture-Server-Upload URL", CaptureServerUtility.UploadUrl ?? "&nbsp;");
			content.TableKeyValueRecord("Capture-Server-Instant-Test URL", CaptureServerUtility.InstantTestUploadUrl ?? "&nbsp;");
			content.TableKeyValueRecord("Node-Gateway URL", (CommonConfiguration.GatewayServerBaseUrlSupplied ? CommonConfiguration.GatewayServerBaseUrl.ToString() : "&nbsp;"));
			content.TableEnd();

			content.Hr()
				.Table()
					.Tr()
						.Th("Count Stats")
					.TrEnd()
					.Tr()
						.Td(statsCount.ToString())
					.TrEnd()
				.TableEnd();

			if (0 < statsCount)
			{
				content.Hr();
				// NOTE: For now we'll implement a 'lock' on the stats until we have a compelling reason to 'clone' the collection and dump it.
				lock (_lockObject)
				{
					content.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listStats, true, -1, null, null));
				}
			}

			content.BodyEndHtmlEnd();
			return (content.ToString());
		}

		/// <summary>
		/// Returns null when no CGI parameters are set. Example: HarmonyDetails "a:1" turns into
		/// the fragment /{"H":{a:1}}, which fills {1} of the CGI format.
		/// </summary>
		protected override byte[] AcquirePostData()
		{
			byte[] postData = null;

			string cgiParameters = CgiParameters;
			string statsJson = null;
			if (false == String.IsNullOrEmpty(cgiParameters))
			{
                try
                {
                    // A failure while collecting stats is logged and the body is still sent, with
                    // an empty string in place of the stats JSON.
                    statsJson = BrowserVersionsJob.Instance?.GetJsonForMonitorStats();
                } catch (Exception e)
                {
					Log?.Warn(e);
					Log?.Error("Issue getting monitor test run stats!");
                }
				
				string harmony = HarmonyDetails;
				string harmonyData = (false == String.IsNullOrEmpty(harmony)) ? ("/{\"H\":{" + harmony + "}}") : String.Empty;
				string rawPostData = String.Format(CultureInfo.InvariantCulture, cgiParameters, statsJson ?? String.Empty, harmonyData);
				
				Log?.Debug($"DYNAMIC-CONFIG-RAW-POST-DATA: {rawPostData}");

				postData = Encoding.UTF8.GetBytes(rawPostData);
			}

			return postData;
		}

		/// <summary>
		/// The order matters: the saved configuration and stats are loaded before the base job
		/// starts its cycles.
		/// </summary>
		protected override void Initialize()
		{
			_autoInstall = AutoInstall.Instance;

			InitializeConfiguration();
			DeserializeStats();
			
			base.Initialize();
		}

		/// <summary>
		/// The job never runs out of requests; each cycle asks for the current configuration URL
		/// again, so a URL change in the utility takes effect on the next request.
		/// </summary>
		protected override bool HasMoreWebRequests()
		{
			return (true);
		}

		protected override string GetNextWebRequestUrl()
		{
			return (SyntheticNodeUtility.SyntheticNodeConfigurationUrl);
		}

		/// <summary>
		/// A failed request counts as a Schedule-server failure that
		/// CheckForScheduleServerUrlOverrideIncrement sees at the end of the cycle.
		/// </summary>
		protected override void HandleException(Exception ex)
		{
			IncrementScheduleServerActivity(false);

			base.HandleException (ex);
		}

		protected override string GetJobDetails()
		{
			return (base.GetJobDetails());
		}

		/// <summary>
		/// Always returns true; success only sets the metric. An array reply is configuration data,
		/// an integer reply means nothing changed, anything else or an empty body is logged as a
		/// warning.
		/// </summary>
		protected override bool ValidateResponseData(byte[] responseData)
		{
			base.ValidateResponseData(responseData);
			bool success = false;

			bool doHasConfigurationChanged = false;
			string responseBody = ((null != responseData) ? Encoding.UTF8.GetString(responseData) : null);
			int lenResponseData = ((null != responseData) ? responseData.Length : 0);
			JsonObject jsonResponseBody = new JsonObject();
			SyntheticNodeConfigurationData configData = null;
			ILogger log = base.Log;

			// Sum of the WinHttp blocked, DNS, connection and send times for this request, added
			// below to the request start time.
			double ms_tot_tm = _winHttp.TimeBlocked + _winHttp.TimeDns + _winHttp.TimeConnection + _winHttp.TimeSend;
			double span = CurrentRequestTimeSpanMSec;
			string status = null;
			string configDataToString = string.Empty;
			DateTime timestampServer;
			TimeSpan spanCycleToServerOffset = TimeSpan.Zero;

			try
			{
				if (0 < lenResponseData)
				{
					jsonResponseBody.Parse(responseBody);

					success = true;
					if (true == jsonResponseBody.IsArray)
					{
						configData = new SyntheticNodeConfigurationData();
						configData.Read(jsonResponseBody);
						lock (_lockObject)
						{
							// The comparison runs under the lock so it sees one consistent current
							// object; monitor sets are compared only when something differs.
							doHasConfigurationChanged = ((null == _configDataCurrent) || (false == _configDataCurrent.Equals(configData, true)));
							_haveConfigurationMonitorSetsBeenUpdated = doHasConfigurationChanged && ((null == _configDataCurrent) || (false == _configDataCurrent.EqualsMonitorSets(configData, true)));
						}
						timestampServer = configData.ServerTimestampUtc;
						if (false == timestampServer.Equals(DateTime.MinValue))
						{
							// Positive when the node clock is ahead. Example: start 10:00:00,
							// timing sum 0.5, server stamp 07:00:00 gives an offset of 3:00:00.5.
							spanCycleToServerOffset = (StartRequestTimeUtc.AddSeconds(ms_tot_tm) - timestampServer);
						}
						// NOTE: If the config data has changed, get out the 'new' configuration data to a persistent file right away!
						//		 Otherwise we don't want to overwrite the existing configuration file.
						if (doHasConfigurationChanged)
						{
							_hasConfigurationBeenUpdated = true;

							configData.CreateDateUtc = StartRequestTimeUtc;
							configData.SpanNodeToServerOffset = spanCycleToServerOffset;

							status = "new";
							configDataToString = String.Format(CultureInfo.InvariantCulture, ", {0}", configData);

							FilterConfiguration(configData, log);
							WriteConfigurationFile(configData, log);

							// Replaces the current data, pushes the URLs into SyntheticNodeUtility
							// and zeroes the activity counters; the file was already written from
							// this same object.
							UpdateConfiguration(configData);
						}
						// NOTE: If the server timestamp is empty, then the server is or was | is running code "pre-integration of this Hawk Task".
						//		 Because we do not know, we should not make any changes or corrections to our current config even if the {log|schedule}_server URLs are different,
						//		 because it is entirely possible that the replies are from an earlier version of the code and that these are just "old" overrides which will cause problems.
						else if ((false == timestampServer.Equals(DateTime.MinValue)) && (false == spanCycleToServerOffset.Equals(SpanNodeToServerOffset)))
						{
							// With a 120-minute threshold, the offset of 3:00:00.5 from the
							// example above exceeds it and the system clock is set to UtcNow minus
							// the offset.
							TimeSpan tsThreshold = TimeSpan.FromMinutes(_timeChangeThresholdMinutes);

							if ((spanCycleToServerOffset < -tsThreshold) || (spanCycleToServerOffset > tsThreshold))
							{
								DateTime timeDesired = DateTime.UtcNow - spanCycleToServerOffset;
								int resultTimeCommand = NativeLinuxUtility.SetSystemTime(timeDesired);
								if (0 != resultTimeCommand)
								{
									if (null != log)
									{
										log.Error("{0}.ValidateResponseData - Unable to set system time (result={1}), system time has drifted by {2}", GetType().Name, resultTimeCommand, spanCycleToServerOffset);
									}
								}
								else
								{
									if (null != log)
									{
										log.Info("{0}.ValidateResponseData - system time has drifted by {1}, corrected to {2:R}", GetType().Name, spanCycleToServerOffset, timeDesired);
									}
									// Once the clock is corrected the node and server agree, so
									// zero is stored as the offset; on failure the measured drift
									// is kept.
									spanCycleToServerOffset = TimeSpan.Zero;
								}
							}

							configData.CreateDateUtc = StartRequestTimeUtc;
							configData.SpanNodeToServerOffset = spanCycleToServerOffset;

							FilterConfiguration(configData, log);

							// Only the stored data is replaced: SyntheticNodeUtility is not
							// updated and _hasConfigurationBeenUpdated stays false, so DoWork adds
							// no stats entry for an offset-only change.
							ConfigurationDataCurrent = configData;
							WriteConfigurationFile(configData, log);

							status = String.Format(CultureInfo.InvariantCulture, "modified node_to_server_offset ({0})", TimeSpanUtility.GetString(spanCycleToServerOffset, TimeSpanUtility.Format.TimeSpan));
						}
						else
						{
							status = "unchanged";
						}
					}
					else if (true == jsonResponseBody.IsInteger)
					{
						status = "no";
					}
					else
					{
						throw new JsonObjectException("Unexpected data received");
					}

					if (null != log)
					{
						log.Info("{0}.ValidateResponseData - {1} config data (span={2:f3}{3})", GetType().Name, status, span / (double)1000, configDataToString);
					}
				}
				else
				{
					throw new JsonObjectException("No data received");
				}
			}
			catch (JsonObjectException jsoe)
			{
				if (null != log)
				{
					log.Warn("{0}.ValidateResponseData - JsonObjectException - len={1}, message=\"{2}\"", GetType().Name, lenResponseData, jsoe.Message);
				}
			}
			catch (Exception ex)
			{
				if (null != log)
				{
					log.Warn("{0}.ValidateResponseData - {1} - len={2}, message=\"{3}\"\r\n{4}", GetType().Name, ex.GetType().Name, lenResponseData, ex.Message, ex.StackTrace);
				}
			}

			// Any non-empty body counts as a Schedule-server success, even one that failed to
			// parse; only empty bodies and request exceptions count as failures.
			IncrementScheduleServerActivity(0 < lenResponseData);
			AddMetric(StartRequestTimeUtc, success, (long)span);

			return (true);
		}

		/// <summary>
		/// Does nothing once configuration data exists; otherwise it hands the job logger to
		/// WinHttp and loads the file with full update.
		/// </summary>
		public void InitializeConfiguration()
		{
			if (null == _configDataCurrent)
			{
				ILogger log = Log;
				_winHttp.Log = (log as Logger);
				_ = ReadConfigurationFile(log, true);
			}
		}

		/// <summary>
		/// These counts cover one cycle: CheckForLogServerUrlOverrideIncrement reads them at the
		/// end of the cycle and zeroes them.
		/// </summary>
		public void IncrementLogServerActivity(bool isSuccess)
		{
			lock (_lockObject)
			{
				_countLogServerActivity++;
				if (false == isSuccess)
				{
					_countLogServerActivityFailures++;
				}
			}
		}

		public void IncrementScheduleServerActivity(bool isSuccess)
		{
			lock (_lockObject)
			{
				_countScheduleServerActivity++;
				if (false == isSuccess)
				{
					_countScheduleServerActivityFailures++;
				}
			}
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Clears all three server URLs on every call and logs a warning, so data applied or
		/// written after this carries no Core server URL overrides.
		/// </summary>
		private static void FilterConfiguration(SyntheticNodeConfigurationData configData, ILogger log)
		{
			configData.CaptureServerUrl = null;
			configData.LogServerUrl = null;
			configData.ScheduleServerUrl = null;

			if (null != log)
			{
				log.Warn("SyntheticNodeConfigurationJob.FilterConfiguration - Core server overrides are disabled via config setting, entries removed");
			}
		}

		/// <summary>
		/// Returns nothing; it reports changes by setting _hasConfigurationBeenUpdated, which
		/// DoWork reads to record stats and write the file.
		/// </summary>
		private void CheckForLogServerUrlOverrideIncrement()
		{
			ILogger log = Log;
			bool isIterationFailure = false;
			// True when the override index is above zero, meaning the node is on a failover entry;
			// reverting sets the index back to 0.
			bool isPrimaryIndex = (0 < SyntheticNodeUtility.IndexLogServerUrlOverride);

			lock (_lockObject)
			{
				// A cycle fails only when every request failed: 3 of 3 failures counts, 2 of 3
				// does not, and a cycle with no requests never does.
				if ((0 < _countLogServerActivity) && (_countLogServerActivityFailures >= _countLogServerActivity))
				{
					isIterationFailure = true;
				}
				_countLogServerActivity = 0;
				_countLogServerActivityFailures = 0;
			}

			// The utility call decides whether the index actually moved; only then is the new
			// index stored in the current data.
			if (isIterationFailure && SyntheticNodeUtility.IncrementLogServerUrlOverrideIndex())
			{
				ResetLogServerActivity();
				lock (_lockObject)
				{
					if (null != _configDataCurrent)
					{
						_configDataCurrent.IndexLogServerUrlOverride = SyntheticNodeUtility.IndexLogServerUrlOverride;
						if (isPrimaryIndex)
						{
							// Recomputed only when already on failover, so a move from 0 to 1
							// leaves this false and the primary is first probed in the next cycle.
							isPrimaryIndex = (0 < _configDataCurrent.IndexLogServerUrlOverride);
						}
						_hasConfigurationBeenUpdated = true;
						if (null != log)
						{
							log.Info("SyntheticNodeConfigurationJob.CheckForLogServerUrlOverrideIncrement - index={0}, url='{1}'", _configDataCurrent.IndexLogServerUrlOverride, SyntheticNodeUtility.LogServerUrlOverride);
						}
					}
				}
			}
			if (isPrimaryIndex)
			{
				// Example: with a minimum of 10, ten cycles in a row with a reachable primary
				// revert on the tenth, and one unreachable probe starts the streak again at 0.
				if (ValidateServerConnectivity(SyntheticNodeUtility.LogServerUrlOverridePrimary))
				{
					int countCheckSuccesses = CountLogServerPrimaryCheckConsecutiveSuccesses + 1;
					CountLogServerPrimaryCheckConsecutiveSuccesses = countCheckSuccesses;
					if (countCheckSuccesses >= _minConsecutiveSuccessesForRevertToPrimary)
					{
						SyntheticNodeUtility.RevertLogServerUrlOverrideIndexToPrimary();
						ResetLogServerActivity();
						lock (_lockObject)
						{
							if (null != _configDataCurrent)
							{
								_configDataCurrent.IndexLogServerUrlOverride = 0;
							}
						}
						_hasConfigurationBeenUpdated = true;
						if (null != log)
						{
							log.Info("SyntheticNodeConfigurationJob.CheckForLogServerUrlOverrideIncrement - revert=primary-is-ok-again, url='{0}'", SyntheticNodeUtility.LogServerUrlOverride);
						}
					}
				}
				else
				{
					CountLogServerPrimaryCheckConsecutiveSuccesses = 0;
				}
				// The non-primary cycle count grows only in cycles with no other change, so a
				// revert or step in this cycle postpones it.
				if (false == _hasConfigurationBeenUpdated)
				{
					int countIterations = CountLogServerNonPrimaryIterations + 1;
					CountLogServerNonPrimaryIterations = countIterations;
					// Reverts even while the primary probe keeps failing, once the failover has
					// lasted the configured number of cycles.
					if (countIterations >= _maxIterationsForRevertToPrimary)
					{
						SyntheticNodeUtility.RevertLogServerUrlOverrideIndexToPrimary();
						ResetLogServerActivity();
						lock (_lockObject)
						{
							if (null != _configDataCurrent)
							{
								_configDataCurrent.IndexLogServerUrlOverride = 0;
							}
						}
						_hasConfigurationBeenUpdated = true;
						if (null != log)
						{
							log.Info("SyntheticNodeConfigurationJob.CheckForLogServerUrlOverrideIncrement - revert=too-many-non-primary-iterations, url='{0}'", SyntheticNodeUtility.LogServerUrlOverride);
						}
					}
				}
			}
			else
			{
				// Back on the primary, the non-primary cycle count and the success streak restart.
				CountLogServerNonPrimaryIterations = 0;
				CountLogServerPrimaryCheckConsecutiveSuccesses = 0;
			}
		}

		/// <summary>
		/// Same failover logic as for the Log server, using the Schedule-server counters. It runs
		/// second in DoWork, so a change made by the Log check also keeps this method's non-primary
		/// cycle count from growing.
		/// </summary>
		private void CheckForScheduleServerUrlOverrideIncrement()
		{
			ILogger log = Log;
			bool isIterationFailure = false;
			bool isPrimaryIndex = (0 < SyntheticNodeUtility.IndexScheduleServerUrlOverride);

			lock (_lockObject)
			{
				if ((0 < _countScheduleServerActivity) && (_countScheduleServerActivityFailures >= _countScheduleServerActivity))
				{
					isIterationFailure = true;
				}
				_countScheduleServerActivity = 0;
				_countScheduleServerActivityFailures = 0;
			}

			// Failures come from HandleException and empty replies in ValidateResponseData, plus
			// external IncrementScheduleServerActivity calls.
			if (isIterationFailure && SyntheticNodeUtility.IncrementScheduleServerUrlOverrideIndex())
			{
				ResetScheduleServerActivity();
				lock (_lockObject)
				{
					if (null != _configDataCurrent)
					{
						_configDataCurrent.IndexScheduleServerUrlOverride = SyntheticNodeUtility.IndexScheduleServerUrlOverride;
						if (isPrimaryIndex)
						{
							isPrimaryIndex = (0 < _configDataCurrent.IndexScheduleServerUrlOverride);
						}
						_hasConfigurationBeenUpdated = true;
						if (null != log)
						{
							log.Info("SyntheticNodeConfigurationJob.CheckForScheduleServerUrlOverrideIncrement - index={0}, url='{1}'", _configDataCurrent.IndexScheduleServerUrlOverride, SyntheticNodeUtility.ScheduleServerUrlOverride);
						}
					}
				}
			}
			if (isPrimaryIndex)
			{
				if (ValidateServerConnectivity(SyntheticNodeUtility.ScheduleServerUrlOverridePrimary))
				{
					int countCheckSuccesses = CountScheduleServerPrimaryCheckConsecutiveSuccesses + 1;
					CountScheduleServerPrimaryCheckConsecutiveSuccesses = countCheckSuccesses;
					if (countCheckSuccesses >= _minConsecutiveSuccessesForRevertToPrimary)
					{
						SyntheticNodeUtility.RevertScheduleServerUrlOverrideIndexToPrimary();
						ResetScheduleServerActivity();
						lock (_lockObject)
						{
							if (null != _configDataCurrent)
							{
								_configDataCurrent.IndexScheduleServerUrlOverride = 0;
							}
						}
						_hasConfigurationBeenUpdated = true;
						if (null != log)
						{
							log.Info("SyntheticNodeConfigurationJob.CheckForScheduleServerUrlOverrideIncrement - revert=primary-is-ok-again, url='{0}'", SyntheticNodeUtility.ScheduleServerUrlOverride);
						}
					}
				}
				else
				{
					CountScheduleServerPrimaryCheckConsecutiveSuccesses = 0;
				}
				if (false == _hasConfigurationBeenUpdated)
				{
					int countIterations = CountScheduleServerNonPrimaryIterations + 1;
					CountScheduleServerNonPrimaryIterations = countIterations;
					if (countIterations >= _maxIterationsForRevertToPrimary)
					{
						SyntheticNodeUtility.RevertScheduleServerUrlOverrideIndexToPrimary();
						ResetScheduleServerActivity();
						lock (_lockObject)
						{
							if (null != _configDataCurrent)
							{
								_configDataCurrent.IndexScheduleServerUrlOverride = 0;
							}
						}
						_hasConfigurationBeenUpdated = true;
						if (null != log)
						{
							log.Info("SyntheticNodeConfigurationJob.CheckForScheduleServerUrlOverrideIncrement - revert=too-many-non-primary-iterations, url='{0}'", SyntheticNodeUtility.ScheduleServerUrlOverride);
						}
					}
				}
			}
			else
			{
				CountScheduleServerNonPrimaryIterations = 0;
				CountScheduleServerPrimaryCheckConsecutiveSuccesses = 0;
			}
		}

		/// <summary>
		/// A single WinHttp run against the given URL; its boolean result is the only signal used
		/// to count probe successes.
		/// </summary>
		private bool ValidateServerConnectivity(string url)
		{
			return (_winHttp.Run(url));
		}

		/// <summary>
		/// Appends the newest entry, then trims the oldest from the front: with a maximum of 20 and
		/// 21 entries, the first is removed. The whole list is saved after each add.
		/// </summary>
		private void AddToStats(SyntheticNodeConfigurationData configData)
		{
			if (null == configData) { throw new ArgumentNullException("configData"); }

			lock (_lockObject)
			{
				_listStats.Add(configData);

				int iStatsToDelete = _listStats.Count - _maxStats;

				if (0 < iStatsToDelete)
				{
					_listStats.RemoveRange(0, iStatsToDelete);
				}
			}

			SerializeStats();
		}

		/// <summary>
		/// Loads entries into the existing list before the base job starts; a corrupt file is
		/// logged and the list keeps whatever was read, if anything.
		/// </summary>
		private void DeserializeStats()
		{
			ILogger log = base.Log;
			LoggerTimer timer = new LoggerTimer(log);
			string filepath = StatsFileNamePath;
			if (File.Exists(filepath))
			{
				try
				{
					BinaryFile.Deserialize(filepath, _listStats, true, log);
					timer.Counter = _listStats.Count;
				}
				catch (Exception ex)
				{
					if (null != log)
					{
						log.Exception(ex);
					}
				}
				timer.Stop();
			}
		}

		/// <summary>
		/// Saves under the lock so no entry is added halfway through; the timer is stopped and
		/// logged only when entries were written.
		/// </summary>
		private void SerializeStats()
		{
			ILogger log = base.Log;
			LoggerTimer timer = new LoggerTimer(log);
			string filepath = StatsFileNamePath;

			try
			{
				lock (_lockObject)
				{
					BinaryFile.Serialize(filepath, _listStats, true, log);
					timer.Counter = _listStats.Count;
				}
			}
			catch (Exception ex)
			{
				if (null != log)
				{
					log.Exception(ex);
				}
			}

			if (0 < timer.Counter)
			{
				timer.Stop();
			}
		}

		/// <summary>
		/// Called for server-supplied data and for browser reloads; it does not filter or write the
		/// file, which callers do beforehand where needed.
		/// </summary>
		private void UpdateConfiguration(SyntheticNodeConfigurationData configData)
		{
			// NOTE: Certain CAPTURE_SERVER_ONLY related parameters are not passed in configuration updates from
			// the Schedule server, so let's save off the ones that would potentially get cleared in case they
			// are required for this uploading purposes.
			string captureServerUrl = CaptureServerUtility.UploadUrl;

			SyntheticNodeUtility.UpdateSyntheticNodeConfiguration(configData);

			ChromeVersionLimitOverride = GetMivoriaChromeVersionLimiterFromConfigData(configData);
			CaptureServerUtility.UpdateCaptureServerUrlOverride(captureServerUrl, false, false);
			// The activity counters restart because failures counted against the old URLs say
			// nothing about the new ones.
			lock (_lockObject)
			{
				_configDataCurrent = configData;
				_countLogServerActivity = 0;
				_countLogServerActivityFailures = 0;
				_countScheduleServerActivity = 0;
				_countScheduleServerActivityFailures = 0;
			}
		}

		/// <summary>
		/// Used after any step or revert so the next cycle judges the new Log-server URL with fresh
		/// counts.
		/// </summary>
		private void ResetLogServerActivity()
		{
			lock (_lockObject)
			{
				_countLogServerActivity = 0;
				_countLogServerActivityFailures = 0;
			}
		}

		private void ResetScheduleServerActivity()
		{
			lock (_lockObject)
			{
				_countScheduleServerActivity = 0;
				_countScheduleServerActivityFailures = 0;
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// Static values shared by every instance; the ConfigParameter handlers in AddParameters
		/// overwrite them.
		/// </summary>
		private static int _maxIterationsForRevertToPrimary = ParameterMaxIterationsForRevertToPrimaryLimits.DefaultInt;
		private static int _maxStats = ParameterMaxStatsLimits.DefaultInt;
		private static int _minConsecutiveSuccessesForRevertToPrimary = ParameterMinConsecutiveSuccessesForRevertToPrimaryLimits.DefaultInt;
		private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;
		private static int _timeChangeThresholdMinutes = ParameterTimeChangeThresholdMinutesLimits.DefaultInt;

		private static SyntheticNodeConfigurationJob _instance;
		/// <summary>
		/// Static so that the creation time of the last file read is shared by whichever instance
		/// reads the file next.
		/// </summary>
		private static DateTime _lastConfigurationFileCreateTimeUtc;

		/// <summary>
		/// -1 for the server-polling instance; 0 or more for browser instances, which also get
		/// their own stats file.
		/// </summary>
		private int _applicationIndex;
		private AutoInstall _autoInstall;
		private string _cgiParameters;
		private SyntheticNodeConfigurationData _configDataCurrent;
		private int _countLogServerActivity;
		private int _countLogServerActivityFailures;
		private int _countLogServerNonPrimaryIterations;
		private int _countLogServerPrimaryCheckConsecutiveSuccesses;
		private int _countScheduleServerActivity;
		private int _countScheduleServerActivityFailures;
		private int _countScheduleServerNonPrimaryIterations;
		private int _countScheduleServerPrimaryCheckConsecutiveSuccesses;
		/// <summary>
		/// Reset at the start of each DoWork and set by ValidateResponseData, the failover checks
		/// or a browser reload; it decides whether stats and the file are written.
		/// </summary>
		private bool _hasConfigurationBeenUpdated;
		private bool _haveConfigurationMonitorSetsBeenUpdated;
		private bool _isInitialized;
		private DateTime _lastHttpRequestTimeUtc;
		/// <summary>
		/// Oldest entry first, capped at _maxStats by AddToStats and guarded by _lockObject.
		/// </summary>
		private List<SyntheticNodeConfigurationData> _listStats = new List<SyntheticNodeConfigurationData>();
		/// <summary>
		/// Guards the current data, CGI parameters, activity counters and stats list; the failover
		/// counters use Interlocked instead.
		/// </summary>
		private object _lockObject = new object();
		private string _statsFileName;
		/// <summary>
		/// Shared by the timing figures in ValidateResponseData and the connectivity probes to the
		/// primary servers.
		/// </summary>
		private WinHttp _winHttp = new WinHttp();

		#endregion
	}
}
