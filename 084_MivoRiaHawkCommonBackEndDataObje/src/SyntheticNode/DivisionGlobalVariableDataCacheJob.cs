/*
 * Keeps a per-division cache of global variables whose behaviour depends on the application type
 * given to Init, which creates the single instance. On a ScheduleServer the dictionary is the live
 * store: Update and Synchronize write into it, and DoWork reads peer data once, then cleans out
 * old entries, persists the dictionary and rebuilds compressed JSON, MessagePack and ProtoBuf
 * snapshots. GetLatestDownloadData returns those snapshots only to callers whose change date is
 * older. SyntheticNode and FeederService instances poll a schedule server with their last known
 * change date and deserialize the reply. The node keeps the reply in a timestamped file, and the
 * feeder sends its serialized file on to other servers. _lockObject guards the snapshots and the
 * change date, and _lockDictionary guards the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;

using MivoRia.Hawk.Common.BackEndDataObjects.DataContract.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	public class DivisionGlobalVariableDataCacheJob : DictionaryFeederJob<int, DivisionGlobalVariableData>, IMonitorQuery
	{
		#region Public Constants

		/// <summary>
		/// Used as the name passed to SingletonAlreadyInitializedException and as the prefix of the
		/// key-removal log message.
		/// </summary>
		public const string ClassName = "DivisionGlobalVariableDataCacheJob";

		#endregion

		#region Private Constants

		// It may be desirable to use a different port to keep unwanted traffic off the primary port.
		private const string HeaderOverridePlaceholder = "CPID: AddCoreCpidHeaders\nCPM: AddCoreCpmHeaders\n";
		/// <summary>
		/// Every poll URL built in DoWorkWritingQuery(string) has its port replaced by this value,
		/// whatever port the schedule-server URL carried.
		/// </summary>
		private const Int32 TemporarySchedulerPort = 50125;
		private const String FeederFileName = "division_global_variable_data.dat.gz";
		/// <summary>
		/// Initial capacity of the dictionary created for a ScheduleServer.
		/// </summary>
		private const Int32 DictionaryDefaultCapacity = 10001;

		// Monitor-Parameter constants
		private const string MonitorParameterAll = "all";
		private const string MonitorParameterDivisionId = "d";
		private const string MonitorParameterForceGlobalVarRemovalKey = "force_global_var_removal_key";
		private const string MonitorParameterForceGlobalVarSync = "force_global_var_sync";

		private const string TimeIntervalKeyPrefix = "division-global-variable-data";
		private const string TimeIntervalKeyCount = TimeIntervalKeyPrefix + "-count";
		private const string TimeIntervalKeyRemovals = TimeIntervalKeyPrefix + "-removals";
		private const string TimeIntervalKeySpan = TimeIntervalKeyPrefix + "-span";

		private const string ParameterPrefix = "DivisionGlobalVariableData";
		private const string ParameterMaxPerDivision = ParameterPrefix + "MaxPerDivision";
		private const string ParameterMaxPerDivisionDescription = "Specifies the max-#-of-global-variables a given division can store at a time.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxPerDivisionLimits = new ConfigParameterIntegerLimits(500L, 50L, 10000L);
		private const string ParameterMinHoursOldToRemove = ParameterPrefix + "MinHoursOldToRemove";
		private const string ParameterMinHoursOldToRemoveDescription = "Specifies the min-#-of-hours old to remove unchanged global-variable data.";
		private static readonly ConfigParameterIntegerLimits ParameterMinHoursOldToRemoveLimits = new ConfigParameterIntegerLimits(168L, 24L, 720L);
		private const string ParameterRunFreqSec = ParameterPrefix + "RunFreqSec";
		private const string ParameterRunFreqSecDescription = "Specifies the run-frequency (in seconds) of the 'DivisionGlobalVariableDataCacheJob'.";
		private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(150L, 60L, 3600L);

		// Monitor-Results constants
		private const string MostRecentDownloadedFileNameFormat = "division_global_variable_data_{0}.json.gz";
		/// <summary>
		/// Glob used both to load the newest downloaded file and to delete older ones; it has to
		/// keep matching the names produced from MostRecentDownloadedFileNameFormat.
		/// </summary>
		private const string MostRecentDownloadedFileNameSearch = "division_global_variable_data_?????????????????.json.gz";
		private static readonly MonitorParameter MonitorParameterAllObject = new MonitorParameter(MonitorParameterAll, "ALL", MonitorParameter.DataType.Boolean);
		private static readonly MonitorParameter MonitorParameterDivisionIdObject = new MonitorParameter(MonitorParameterDivisionId, "Division-ID", MonitorParameter.DataType.Int);
		/// <summary>
		/// Optional, so the per-division search form can be submitted with only a division id.
		/// </summary>
		private static readonly MonitorParameter MonitorParameterForceGlobalVarRemoveKeyObject = new MonitorParameter(MonitorParameterForceGlobalVarRemovalKey, "Force-Global-Var-Removal-Key", MonitorParameter.DataType.String) { IsRequired = false };
		private static readonly MonitorParameter MonitorParameterForceGlobalVarSyncObject = new MonitorParameter(MonitorParameterForceGlobalVarSync, "Force-Global-Var-Sync", MonitorParameter.DataType.Boolean);

		/// <summary>
		/// Fields shown together in the per-division search form of the monitor page.
		/// </summary>
		private static readonly List<MonitorParameter> ListMonitorParametersByDivision = new List<MonitorParameter>(2)
			{
				MonitorParameterDivisionIdObject,
				MonitorParameterForceGlobalVarRemoveKeyObject
			};

		private const string TimeIntervalMonitorDescriptionWriting = "This measures the write query of division-global-variable-data cache job.<br/>The successes represent the number of times that cleanup ran (failures are queries where the request to Schedule Server failed).<br/>The average represents the number of records contained in the cache.";
		/// <summary>
		/// Both cleanup descriptions are filled from the shared base text, differing only in what
		/// the averaging counter means.
		/// </summary>
		private static readonly string TimeIntervalMonitorDescriptionCleanup = String.Format(TimeIntervalMonitorDescriptionCleanupBase, "the total number of records removed");
		private static readonly string TimeIntervalMonitorDescriptionCleanupSpan = String.Format(TimeIntervalMonitorDescriptionCleanupBase, "the time in milliseconds that the cleanup job ran");

		private const string TimeIntervalMonitorDescriptionCleanupBase = "This measures the cleanup of division-global-variable-data cache job.<br/>The successes represent the number of times that cleanup ran (failures aren't applicable).<br/>The averaging counter represents {0}.";

		#endregion

		#region Private Fields

		/// <summary>
		/// Set once by Init under _lockObject; stays null until then.
		/// </summary>
		private static DivisionGlobalVariableDataCacheJob _instance = null;
		private static object _lockObject = new object();
		/// <summary>
		/// These three statics start at the limits' DefaultInt and are overwritten by the
		/// OnSetValue handlers registered in AddParameters.
		/// </summary>
		private static int _maxPerDivision = ParameterMaxPerDivisionLimits.DefaultInt;
		private static int _minHoursOldToRemove = ParameterMinHoursOldToRemoveLimits.DefaultInt;
		private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;
		private AvailableApplicationType _appType;
		private FeederMachineJob _machineJob;
		private bool _isScheduleServer;
		private bool _isScheduleServerFirstIteration;
		private bool _isSyntheticNode;
		private bool _isFeederService;
		/// <summary>
		/// Raw response body of the last successful poll; WriteNewData stores it to disk and clears
		/// it, and the feeder path of DoWork clears it after each run.
		/// </summary>
		private byte[] _downloadedData;
		/// <summary>
		/// Compressed snapshots built only on a ScheduleServer; all three, with
		/// _maxChangeDatePrevUtc, are replaced together under _lockObject so a reader never gets a
		/// mix of old and new.
		/// </summary>
		private byte[] _mostRecentDownloadedFileDataJson;
		private byte[] _mostRecentDownloadedFileDataMessagePack;
		private byte[] _mostRecentDownloadedFileDataProtoBuf;
		/// <summary>
		/// Newest ChangeDateUtc seen; it is sent to the server when polling and compared against
		/// callers in GetLatestDownloadData.
		/// </summary>
		private DateTime _maxChangeDatePrevUtc = DateTime.MinValue;

		// Metrics.
		TimeIntervalMetricJob _timeIntervalMetricJob;

		// WinHttp-related.
		private WinHttp _winHttp;

		/// <summary>
		/// Set after the first resilient read so DoSerializationViaDictionary cannot write the
		/// dictionary out before it has been filled.
		/// </summary>
		private bool _isFirstReadComplete;

		#endregion

		#region Public Properties

		public static DivisionGlobalVariableDataCacheJob Instance
		{
			get
			{
				return _instance;
			}
		}

		public static int MaxPerDivision
		{
			get
			{
				return _maxPerDivision;
			}
		}

		/// <summary>
		/// Guarded by _lockObject because UpdateMostRecentDownloadData and GetLatestDownloadData
		/// touch the same value from other threads.
		/// </summary>
		public DateTime MaxChangeDatePrevUtc
		{
			get
			{
				lock (_lockObject)
				{
					return _maxChangeDatePrevUtc;
				}
			}
			set
			{
				lock (_lockObject)
				{
					_maxChangeDatePrevUtc = value;
				}
			}
		}

		public string MachineNameOverride { get; set; }

		/// <summary>
		/// Static and settable; Synchronize reads it through this property, while DoCleanup reads
		/// the backing field directly.
		/// </summary>
		public static int MinHoursOldToRemove
		{
			get
			{
				return _minHoursOldToRemove;
			}
			set
			{
				_minHoursOldToRemove = value;
			}
		}

		#endregion

		#region Public Virtual (Override) Properties

		public override string DirectoryOutputFileName
		{
			get
			{
				// Input and output to the same directory.
				return DirectoryWorkingFileName;
			}
		}

		public override string MonitorDescription
		{
			get
			{
				return "Get the cached stats of division-based global-variables.<br/>Use the parameter '" + MonitorParameterDivisionId + "' to get division-specific global-variable information.<br/>To view all the data, use the parameter '" + MonitorParameterAll + "=1'.<br/>To remove a specific global-variable (in an emergency), in addition to using the '" + MonitorParameterDivisionId + "' division parameter, set the '" + MonitorParameterForceGlobalVarRemovalKey + "' parameter to a specific key to be removed from that specific division.<br/>Set the '" + MonitorParameterForceGlobalVarSync + "' parameter to 1 to force synchronization of global variables between \"ScheduleServers\".";
			}
		}

		public override string MonitorName
		{
			get
			{
				return "division-global-variable-data-cache";
			}
		}

		#endregion

		#region Public and Protected Constructor(s)

		/// <summary>
		/// The base receives flags for feeder and synthetic-node mode. Only a ScheduleServer
		/// allocates its own dictionary here; the other two types create a WinHttp instead.
		/// </summary>
		protected DivisionGlobalVariableDataCacheJob(AvailableApplicationType appType) : base((appType == AvailableApplicationType.FeederService), (appType == AvailableApplicationType.SyntheticNode), FeederFileName)
		{
			IsCompressed = true;
			RunFrequencySec = _runFreqSec;
			// Fixed at one hour, independent of MinHoursOldToRemove.
			MinHoursOldToDelete = 1; // Hardcoded weird feeder behavior.
			_appType = appType;
			_isScheduleServer = (_appType == AvailableApplicationType.ScheduleServer);
			_isSyntheticNode = (_appType == AvailableApplicationType.SyntheticNode);
			_isFeederService = (_appType == AvailableApplicationType.FeederService);
			if (_isScheduleServer)
			{
				_isScheduleServerFirstIteration = true;
				_dictionary = new Dictionary<int, DivisionGlobalVariableData>(DictionaryDefaultCapacity);
			}
			else if (_isFeederService || _isSyntheticNode)
			{
				_winHttp = new WinHttp();
			}
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// MaxPerDivision and MinHoursOldToRemove are registered only for a ScheduleServer, while
		/// the run frequency is registered for every application type. Each handler copies the new
		/// integer value into the matching static field when the parameter is set.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, AvailableApplicationType appType)
		{
			if (appType == AvailableApplicationType.ScheduleServer)
			{
				var p = new ConfigParameter(ParameterMaxPerDivision, ParameterMaxPerDivisionDescription, ParameterMaxPerDivisionLimits);
				p.OnSetValue += new EventHandler((object sender, EventArgs e) => { _maxPerDivision = ((ConfigParameter)sender).ValueInt; });
				parameters.Add(p);
				p = new ConfigParameter(ParameterMinHoursOldToRemove, ParameterMinHoursOldToRemoveDescription, ParameterMinHoursOldToRemoveLimits);
				p.OnSetValue += new EventHandler((object sender, EventArgs e) => { _minHoursOldToRemove = ((ConfigParameter)sender).ValueInt; });
				parameters.Add(p);
			}

			var p2 = new ConfigParameter(ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits);
			p2.OnSetValue += new EventHandler((object sender, EventArgs e) => { _runFreqSec = ((ConfigParameter)sender).ValueInt; });
			parameters.Add(p2);
		}

		/// <summary>
		/// Creates the singleton and registers it for monitor queries. A second call throws
		/// SingletonAlreadyInitializedException instead of returning the existing instance.
		/// </summary>
		public static DivisionGlobalVariableDataCacheJob Init(AvailableApplicationType appType)
		{
			lock (_lockObject)
			{
				if (_instance is null)
				{
					_instance = new DivisionGlobalVariableDataCacheJob(appType);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			return _instance;
		}

		#endregion

		/// <summary>
		/// Queues a forced synchronization for every division id known to FeederDivisionJob, not
		/// only those present in this cache. Returns false when the cache is empty, when
		/// SynchronizerJob has no instance, or when there are no division keys.
		/// </summary>
		public bool ForceGlobalVariablesSync()
		{
			if (0 < CountDictionary)
			{
				int[] divisionIds = FeederDivisionJob.Instance?.GetDictionaryKeys();
				SynchronizerJob synchronizerJob = SynchronizerJob.Instance;
				bool result = (synchronizerJob is not null && divisionIds is not null);
				if (result)
				{
					foreach (int divisionId in divisionIds)
					{
						synchronizerJob.AddDivisionGlobalVariableKey(divisionId, true);
					}
					Log?.Info("DivisionGlobalVariableDataCacheJob.ForceGlobalVariablesSync - done");
				}

				return result;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Builds the file name in the input directory by formatting the date with DateTimeUtility
		/// and inserting it into MostRecentDownloadedFileNameFormat.
		/// </summary>
		public static string GetMostRecentDownloadedFileName(DateTime date)
		{
			return FileUtility.ConcatenateDirectoryAndFile(FileUtility.DirectoryInput,String.Format(CultureInfo.InvariantCulture, MostRecentDownloadedFileNameFormat, DateTimeUtility.GetString(date, DateTimeUtility.Format.YearMonthDayHourMinuteSecondMillisecond)));
		}

		#region IJob (Override) Methods

		/// <summary>
		/// Returns false only when a synthetic node's download fails or the base feeder work fails;
		/// the ScheduleServer path always returns true.
		/// </summary>
		public override bool DoWork()
		{
			bool result = true;
			
			if (_isScheduleServer)
			{
				// The peer read happens only on the first run; the flag is cleared before the
				// read, so a failing read is not retried on later runs.
				if (_isScheduleServerFirstIteration)
				{
					_isScheduleServerFirstIteration = false;
					// Read data from other Schedule-Servers concurrently.
					DoWorkResilientReading();
					_isFirstReadComplete = true;
				}
				// Do some cleanup.
				DoCleanup();
				// Serialize the dictionary.
				DoSerializationViaDictionary();
				// Update Latest-Data from the fresh actual-data.
				UpdateMostRecentDownloadData(false);
			}
			else if (_isSyntheticNode)
			{
				// A synthetic node skips the base feeder cycle and only polls its own schedule
				// server.
				result = DownloadLatest();
			}
			else
			{
				// The reply held from polling is dropped after each feeder cycle.
				result = base.DoWork();
				_downloadedData = null;
			}

			return result;
		}

		/// <summary>
		/// The monitor item id is narrowed to an int division id before the indexer lookup.
		/// </summary>
		protected override object GetMonitorItem(long id)
		{
			return this[(int)id];
		}

		#endregion

		#region IJob (Protected) Methods

		protected override bool DoWorkReading()
		{
			// After a successful base read the change date is refreshed from the loaded
			// dictionary, so the next poll asks only for newer data.
			bool result = base.DoWorkReading();
			if (result)
			{
				UpdateMostRecentDownloadData(false);
			}

			return result;
		}

		protected override bool DoWorkWriting()
		{
			// Reset first so the file is sent on only when something during this writing pass sets
			// ForceSerialization, such as a non-trivial poll reply.
			ForceSerialization = false;
			bool result = base.DoWorkWriting();
			if (ForceSerialization && (_machineJob is not null))
			{
				_machineJob.SendFileToServers(DirectoryOutputFileName, FileName, (FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic | FeederMachineJob.SendToMachineFlags.LogServersBgp | FeederMachineJob.SendToMachineFlags.LogServersWpt | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser));
			}

			return result;
		}

		/// <summary>
		/// Tries the local schedule server first, then the override URLs of each synthetic
		/// population in sorted order, skipping any URL equal to the local one ignoring case. It
		/// stops at the first server whose request succeeds; when all fail, nothing changes.
		/// </summary>
		protected override void DoWorkWritingQuery()
		{
			bool success = false;
			FeederSyntheticPopulationJob feederSyntheticPopulationJob;
			FeederSyntheticPopulation feederSyntheticPopulation;
			short[] dictionaryKeys;
			string[] arrayScheduleServerUrl;

			string scheduleServerUrlLocal = SyntheticNodeUtility.ScheduleServerUrl;     // 1st: Try to poll the Schedule-Server of the Syn-Pop of this box, in this Datacenter.
			// Check returned "success" (using the immediate response or the simple web-request), so this logic can query multiple places until it's successful.
			if (DoWorkWritingQuery(scheduleServerUrlLocal))
				return;

			feederSyntheticPopulationJob = FeederSyntheticPopulationJob.Instance;
			if (feederSyntheticPopulationJob is null)
				return;

			dictionaryKeys = feederSyntheticPopulationJob.GetDictionaryKeys();
			int countPopulationIds;
			// Stops when the population job returned no keys or a null array.
			if (0 == (countPopulationIds = (null != dictionaryKeys ? dictionaryKeys.Length : 0)))
				return;

			List<FeederSyntheticPopulation> syntheticPopulations = new List<FeederSyntheticPopulation>(countPopulationIds);
			int count;
			for (int i = 0; i < countPopulationIds; i++)
			{
				feederSyntheticPopulation = feederSyntheticPopulationJob[dictionaryKeys[i]];
				if (feederSyntheticPopulation is not null)
					syntheticPopulations.Add(feederSyntheticPopulation);
			}

			// Reduce the size of the list, and sort it in case there's an order of preference.
			countPopulationIds = syntheticPopulations.Count;
			syntheticPopulations.Sort();

			for (int i = 0; i < countPopulationIds; i++)
			{
				feederSyntheticPopulation = syntheticPopulations[i];
				arrayScheduleServerUrl = SyntheticNodeUtility.GetScheduleServerUrlOverrides(feederSyntheticPopulation.ScheduleServerUrl);
				count = (null != arrayScheduleServerUrl ? arrayScheduleServerUrl.Length : 0);
				for (int j = 0; j < count; j++)
				{
					string scheduleServerUrlOverride = arrayScheduleServerUrl[j];
					if (false == String.Equals(scheduleServerUrlOverride, scheduleServerUrlLocal, StringComparison.OrdinalIgnoreCase))    // Don't ask the same server twice.
					{
						success = DoWorkWritingQuery(scheduleServerUrlOverride); // The immediate response or the simple web-request.
						if (success)
							break; // Found in a #2nd datacenter (or at least the 1st Syn-Pop's that box's Schedule-Server).
					}
				}

				if (success)
					break;
			}
		}

		/// <summary>
		/// Sends one poll that carries MaxChangeDatePrevUtc. A successful request counts as success
		/// even when the body is null or a single byte; only a longer body is deserialized and sets
		/// ForceSerialization. Each call records one metric with the success flag and the number of
		/// items received.
		/// </summary>
		private bool DoWorkWritingQuery(string scheduleServerUrl)
		{
			LoggerTimer loggerTimer = new LoggerTimer(Log);
			string url = SyntheticNodeUtility.ConvertScheduleServerUrlToSyntheticNodeFeederUrl(scheduleServerUrl, AvailableObjectType.DivisionGlobalVariableData, MaxChangeDatePrevUtc);
			string header;
			if (_isSyntheticNode)
			{
				// Synthetic nodes send the fixed placeholder header, and other types send an
				// encrypted machine-identifier header.
				header = HeaderOverridePlaceholder;
			}
			else
			{
				// This app-service uses the following override such that the logs report it differently.
				header = HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier(overrideMachineName: MachineNameOverride);
			}
			bool result;
			var uriBuilder = new UriBuilder(url);
			uriBuilder.Port = TemporarySchedulerPort;
			using (WinHttp winHttp = new WinHttp())
			{
				result = winHttp.Run(uriBuilder.Uri.ToString(), header);
				// Response data is taken from the final WinHttp returned by GetFinalWinHttp, not
				// from the first request object.
				WinHttp winHttpFinal = winHttp.GetFinalWinHttp();
				if (result)
				{
					_downloadedData = winHttpFinal.ResponseDataDecompressed;
					if (_downloadedData is not null && 1 < _downloadedData.Length)
					{
						DeserializeJson(_downloadedData);
						loggerTimer.Counter = (_list is not null ? _list.Count : 0);
						ForceSerialization = true;
					}
				}
				else
				{
					loggerTimer.Suffix = String.Format(CultureInfo.InvariantCulture, "error={0}, method={1}", winHttp.ErrorCode, winHttp.LastErrorMethod);
				}
			}

			loggerTimer.Stop();
			if (_timeIntervalMetricJob is not null)
				_timeIntervalMetricJob.AddMetric(TimeIntervalKeyCount, loggerTimer.UtcStartTime, 0L, result, loggerTimer.Counter, false, null, null, TimeIntervalMonitorDescriptionWriting);

			return result;
		}

		/// <summary>
		/// Parses the UTF-8 JSON into _list. Without a dictionary connection, it stores the newest
		/// ChangeDateUtc from the list as the previous change date. Otherwise it builds a fresh
		/// dictionary keyed by DivisionId, where a later duplicate overwrites an earlier one, and
		/// swaps it in whole under the lock.
		/// </summary>
		private void DeserializeJson(byte[] data)
		{
			string content = System.Text.Encoding.UTF8.GetString(data);
			JsonObject json = new JsonObject();
			json.Parse(content, JsonObject.StringType.Content, false);
			JsonObject.ConvertJsonObjectToList(json, ref _list);

			// Deserialize to _list or _dictionary and set ChangeDate variables.
			int count = _list is not null ? _list.Count : 0;
			DivisionGlobalVariableData data1;
			DateTime max = DateTime.MinValue;
			if (false == UseConnectionWithDictionary)
			{
				for (int i = 0; i < count; i++)
				{
					data1 = _list[i];
					if (max < data1.ChangeDateUtc)
						max = data1.ChangeDateUtc;
				}
				MaxChangeDatePrevUtc = max;
			}
			else
			{
				// Sized at one and a half times the item count plus one; for example, 100 items
				// give a capacity of 151.
				Dictionary<int, DivisionGlobalVariableData> dictionary = new Dictionary<int, DivisionGlobalVariableData>(1 + (int)(count * 1.5));
				for (int i = 0; i < count; i++)
				{
					data1 = _list[i];
					dictionary[data1.DivisionId] = data1;
				}
				lock (_lockDictionary)
				{
					_dictionary = dictionary;
				}
			}
		}

		/// <summary>
		/// Also rebuilds the snapshots so unit tests see serialized data that matches the injected
		/// dictionary.
		/// </summary>
		public override void SetDictionaryForUnitTest(Dictionary<int, DivisionGlobalVariableData> dictionary)
		{
			base.SetDictionaryForUnitTest(dictionary);
			UpdateMostRecentDownloadData(false);
		}

		#endregion

		#region IMonitorQuery Methods

		// This is for debugging and data-verification for unit-testing.
		public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			// A valid non-negative division id that is cached selects the per-division view, where
			// the removal key may also be applied. Otherwise the "all" and sync flags are read,
			// and sync takes effect only on a ScheduleServer when the value is "1" and
			// ForceGlobalVariablesSync succeeds.
			if (parameters is null)
				parameters = new Dictionary<string, string>();

			HtmlWriter writer = new HtmlWriter();
			MonitorFormat format = MonitorFormat.Html5;
			int divisionId = 0;
			string keyName = null;
			DivisionGlobalVariableData divisionData = null;
			bool all = false;
			bool forceGlobalVarRemoval = false;
			bool forceGlobalVarSync = false;

			if (parameters is not null)
			{
				// Process the division-id earlier than the rest.
				if (parameters.TryGetValue(MonitorParameterDivisionId, out string valueDivisionId) && int.TryParse(valueDivisionId, out divisionId) && (0 <= divisionId))
				{
					divisionData = this[divisionId];
				}

				if (divisionData is null)
				{
					if (parameters.TryGetValue(MonitorParameterAll, out string valueAll)) all = valueAll.Equals("1");
					if (_isScheduleServer && parameters.TryGetValue(MonitorParameterForceGlobalVarSync, out string valueForceGlobalVarSync)) forceGlobalVarSync = (valueForceGlobalVarSync.Equals("1")) && ForceGlobalVariablesSync();
				}
				else if (parameters.TryGetValue(MonitorParameterForceGlobalVarRemovalKey, out keyName))
				{
					forceGlobalVarRemoval = divisionData.ClearSpecificGlobalVariable(keyName);
					if (forceGlobalVarRemoval)
						Log?.Info($"{ClassName}.{nameof(GetMonitorResults)}.{nameof(DivisionGlobalVariableData.ClearSpecificGlobalVariable)} - division: {divisionId}, key: {keyName}");
				}
			}

			// The title is built from the anchor or monitor name, then the division or ":all=1",
			// then any sync and removal markers that actually took effect.
			writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", ((divisionData is not null) || all) ? MonitorQuerySingleton.GetMonitorAnchor(this) : MonitorName, ((divisionData is not null) ? string.Format(CultureInfo.InvariantCulture, ":{0}", divisionId) : (all ? ":all=1" : string.Empty)), forceGlobalVarSync ? ":force_global_var_sync=1" : string.Empty, (forceGlobalVarRemoval ? (":force_global_var_removal_key=" + keyName) : string.Empty))));
			if (divisionData is not null)
			{
				writer.Table().Tr().Th("Division-Count").TrEnd().Tr().Td(divisionData.CountData).TrEnd().TableEnd().Hr();
				writer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, divisionData));
			}
			else
			{
				writer.Table().TableKeyValueHeader().Tr().Td("Count").Td($"{Count:n0}", "right").TrEnd().TableEnd();
				if (0 < CountDictionary)
				{
					writer.Hr()
						.Append(MonitorParameter.CreateScriptForSearchOnClick(this))
						.Append(MonitorParameterAllObject.CreateTableRecordForSearchOnClick());
					// The sync search field is hidden once a sync has just been performed.
					if (_isScheduleServer && (false == forceGlobalVarSync))
						writer.Append(MonitorParameterForceGlobalVarSyncObject.CreateTableRecordForSearchOnClick());
					writer.Append(MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParametersByDivision));
					if (all)
					{
						writer.Hr().Table().Tr().Th("Division-ID").Th("Division-Count").TrEnd();

						List<DivisionGlobalVariableData> list;
						lock (_lockDictionary)
						{
							// Values are copied under the lock and then sorted outside it, so the
							// dictionary is not held while the HTML is written.
							list = _dictionary.Values.ToList();
						}
						list.Sort();

						foreach (var divisionDataLocal in list)
						{
							writer.Tr()
									.Td(MonitorQuerySingleton.GetMonitorAnchor(this, $"{MonitorParameterDivisionId}={divisionDataLocal.DivisionId}", divisionDataLocal.DivisionId), "right")
									.Td(divisionDataLocal.CountData, "right")
									.TrEnd();
						}

						writer.TableEnd();
					}
				}
			}

			writer.BodyEndHtmlEnd();
			return writer.ToString();
		}

		#endregion

		/// <summary>
		/// Captures the machine and metric singletons before the base initialization. A
		/// ScheduleServer reapplies the configured frequency, which may have changed since
		/// construction. A synthetic node runs every 300 seconds and reloads its last downloaded
		/// file, so data is available before the first poll.
		/// </summary>
		protected override void Initialize()
		{
			_machineJob = FeederMachineJob.Instance;
			_timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
			base.Initialize();
			if (_isScheduleServer)
			{
				RunFrequencySec = _runFreqSec;
			}
			else if (_isSyntheticNode)
			{
				RunFrequencySec = 300;
				ReadMostRecentDownloadFile(false);
			}
		}

		protected override void Terminate()
		{
			if (_isScheduleServer)
			{
				// Persists the live dictionary on shutdown, subject to the same first-read guard
				// as a normal run.
				DoSerializationViaDictionary();
			}

			base.Terminate();
		}

		protected override IBinaryReaderWriter CreateHeader()
		{
			return new DeltaFullFeederFileHeader(2);
		}

		#region Public and Protected Methods

		/// <summary>
		/// Returns false with an empty value when the dictionary is null or the division is
		/// missing; otherwise the per-division Lookup decides. Only the dictionary lookup is done
		/// under the lock.
		/// </summary>
		public bool Lookup(int divisionId, string keyName, out string value)
		{
			bool result = false;
			DivisionGlobalVariableData data = null;
			lock (_lockDictionary)
			{
				if (_dictionary is not null)
					_dictionary.TryGetValue(divisionId, out data);
			}

			if (data is not null)
				result = data.Lookup(keyName, out value);
			else
				value = string.Empty;

			return result;
		}

		/// <summary>
		/// Returns a snapshot only if the stored change date is more than one second newer than the
		/// caller's; otherwise it returns null. For example, a caller at 10:00:00 against a stored
		/// 10:00:05 gets data, while a caller at 10:00:04.5 gets null. Bson maps to the MessagePack
		/// bytes, ProtoBuf to the ProtoBuf bytes, and any other format to JSON.
		/// </summary>
		public byte[] GetLatestDownloadData(DateTime maxChangeDateUtc, ScheduleServerUtility.ResponseFormatType responseFormatType)
		{
			byte[] data = null;
			lock (_lockObject)
			{
				if (maxChangeDateUtc.AddSeconds(1.0) < _maxChangeDatePrevUtc)
				{
					data = (responseFormatType == ScheduleServerUtility.ResponseFormatType.Bson ? _mostRecentDownloadedFileDataMessagePack : ((responseFormatType == ScheduleServerUtility.ResponseFormatType.ProtoBuf) ? _mostRecentDownloadedFileDataProtoBuf : _mostRecentDownloadedFileDataJson));
				}
			}

			return data;
		}

		/// <summary>
		/// A null or empty list returns zero without creating the division. Otherwise it counts the
		/// items for which the per-division Update returned true; the global lock covers only the
		/// get-or-create step.
		/// </summary>
		public int Update(int divisionId, List<GlobalVariableData> listGlobalVariableData, DateTime utcNow, bool isInstantaneous, long id, int machineId, short syntheticPopulationId)
		{
			int count = (listGlobalVariableData is not null ? listGlobalVariableData.Count : 0);
			if (0 == count)
				return 0;

			int countUpdates = 0;   // This includes data that's not new but updated cached timestamp of that global variable.
			DivisionGlobalVariableData divisionGlobalVariableData;
			lock (_lockDictionary)
			{
				if (!_dictionary.TryGetValue(divisionId, out divisionGlobalVariableData))
				{
					divisionGlobalVariableData = new DivisionGlobalVariableData(divisionId);
					// No need for TryAdd() here because the global _lockDictionary is preventing another thread from adding something in-between.
					_dictionary[divisionId] = divisionGlobalVariableData;
				}
			}
			for (int i = 0; i < count; i++)
			{
				if (divisionGlobalVariableData.Update(listGlobalVariableData[i], utcNow, isInstantaneous, id, machineId, syntheticPopulationId))
					countUpdates++;
			}

			return countUpdates;
		}

		/// <summary>
		/// Restores the first-iteration state so a unit test can run the one-time peer read and the
		/// serialization guard again.
		/// </summary>
		public void ResetScheduleServerFirstIterationForUnitTest()
		{
			_isScheduleServerFirstIteration = true;
			_isFirstReadComplete = false;
		}

		/// <summary>
		/// Creates the division even when the per-division Update then returns false.
		/// </summary>
		public bool Update(int divisionId, string keyName, string value, DateTime utcNow, bool isInstantaneous = false, long id = 0L, int? machineId = null, short? syntheticPopulationId = null)
		{
			DivisionGlobalVariableData divisionGlobalVariableData;
			lock (_lockDictionary)
			{
				if (!_dictionary.TryGetValue(divisionId, out divisionGlobalVariableData))
				{
					divisionGlobalVariableData = new DivisionGlobalVariableData(divisionId);
					// No need for TryAdd() here because the global _lockDictionary is preventing another thread from adding something in-between.
					_dictionary[divisionId] = divisionGlobalVariableData;

				}
			}

			return divisionGlobalVariableData.Update(keyName, value, utcNow, isInstantaneous, id, machineId, syntheticPopulationId);
		}

		/// <summary>
		/// Entries whose ChangeDateUtc is at or before now minus MinHoursOldToRemove hours are
		/// skipped and left in listData; at 168 hours the cutoff is seven days ago. Known divisions
		/// are merged, and entries that produce no updates are removed from listData in place.
		/// Unknown divisions get the incoming object inserted directly and count all of its data as
		/// updates.
		/// </summary>
		public int Synchronize(List<DivisionGlobalVariableData> listData, ref int countDuplicates, int machineId, bool isFromOtherSyntheticPopulation = false)
		{
			int countUpdates = 0;
			DateTime utcNow = DateTime.UtcNow;
			DateTime utcAfterJustify = utcNow.AddHours(-1 * MinHoursOldToRemove);

			int whileCount = listData.Count;
			for (int i = 0; i < whileCount; i++)
			{
				DivisionGlobalVariableData data = listData[i];
				if (utcAfterJustify >= data.ChangeDateUtc)
				{
					continue;
				}

				int divisionId = data.DivisionId;
				DivisionGlobalVariableData divisionGlobalVariableData = this[divisionId];
				if (divisionGlobalVariableData is not null)
				{
					int updateCount = divisionGlobalVariableData.Synchronize(data, ref countDuplicates, machineId, isFromOtherSyntheticPopulation, utcAfterJustify);
					if (0 < updateCount)
					{
						countUpdates += updateCount;
					}
					else
					{
						// Decrementing i and whileCount keeps the loop on the element that moved
						// into this slot.
						listData.RemoveAt(i--);
						whileCount--;
					}
				}
				else
				{
					if (isFromOtherSyntheticPopulation)
						data.UpdateMachineId(machineId);
					lock (_lockDictionary)
					{
						_dictionary[data.DivisionId] = data;
					}
					countUpdates += data.CountData;
				}
			}

			return countUpdates;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Polls only the configured schedule server. On success it records the change date and
		/// writes the reply to a new timestamped file.
		/// </summary>
		private bool DownloadLatest()
		{
			bool result = false;
			LoggerTimer loggerTimer = new LoggerTimer(Log);
			if (DoWorkWritingQuery(SyntheticNodeUtility.ScheduleServerUrl))
			{
				loggerTimer.Counter = (_list is not null ? _list.Count : 0);
				UpdateMostRecentDownloadData(true);
				result = true;
			}

			loggerTimer.Stop();
			return result;
		}

		/// <summary>
		/// Does nothing unless more than one matching file exists. It then deletes every match
		/// whose full path differs from mostRecentFile, ignoring case, and logs only if something
		/// was deleted.
		/// </summary>
		private void ClearOldDownloadFiles(string mostRecentFile)
		{
			LoggerTimer loggerTimer = new LoggerTimer(Log);
			DirectoryInfo directoryInfo = new DirectoryInfo(FileUtility.DirectoryInput);
			if (directoryInfo.Exists)
			{
				var files = directoryInfo.GetFiles(MostRecentDownloadedFileNameSearch);
				int count = files.Length;
				if (1 < count)
				{
					string name;
					for (int i = 0; i < count; i++)
					{
						name = files[i].FullName;
						if (false == String.Equals(name, mostRecentFile, StringComparison.OrdinalIgnoreCase))
						{
							FileUtility.DeleteSafe(name);
							loggerTimer.Counter++;
						}
					}
				}
			}

			// Log only if something some happened.
			if (0L < loggerTimer.Counter)
				loggerTimer.Stop();
		}

		/// <summary>
		/// Falls back to a fixed default directory when the input directory is missing. It loads
		/// the last entry in the array GetFiles returns, decompresses and deserializes it, and
		/// updates the change date without writing back to disk.
		/// </summary>
		public void ReadMostRecentDownloadFile(bool isBrowser)
		{
			LoggerTimer loggerTimer = new LoggerTimer(Log);
			string directoryInput = FileUtility.DirectoryInput;
			DirectoryInfo directoryInfo = new DirectoryInfo(directoryInput);
			if (isBrowser)   // hack
			{
				// In browser mode the path is rewritten so that the service's input directory is
				// read instead of the application's. directoryInfo is rebuilt from the rewritten
				// path.
				directoryInput = directoryInput.Replace("application", "service");
				directoryInfo = new DirectoryInfo(directoryInput);
			}
			if (!directoryInfo.Exists)
			{
				directoryInput = FileUtility.ValidateDirectoryDefaultToSystemDirectoryDriveLetter(@"d:\meldalor\hawk\syntheticnode\service\input");
				directoryInfo = new DirectoryInfo(directoryInput);
			}
			if (directoryInfo.Exists)
			{
				var files = directoryInfo.GetFiles(MostRecentDownloadedFileNameSearch);
				int count = files.Length;
				if (0 < count)
				{
					var file = files[count - 1];
					byte[] data = CompressionUtility.Decompress(File.ReadAllBytes(file.FullName));
					DeserializeJson(data);
					UpdateMostRecentDownloadData(false);
					// The counter reports decompressed bytes, so a successful load is always
					// logged.
					loggerTimer.Counter = data.Length;
				}
			}

			// Log only if something some happened.
			if (0L < loggerTimer.Counter)
				loggerTimer.Stop();
		}

		/// <summary>
		/// Finds the newest ChangeDateUtc in the dictionary and acts only when it is strictly newer
		/// than the stored one. A ScheduleServer then rebuilds all three compressed snapshots from
		/// clones taken under the dictionary lock. Other types only store the new date and, when
		/// asked, write the last reply to disk. Any exception is logged, and the previous snapshots
		/// stay in place.
		/// </summary>
		protected void UpdateMostRecentDownloadData(bool updateToDisk)
		{
			ILogger log = Log;
			try
			{
				int count = Count;
				// The lists exist only on a ScheduleServer; elsewhere they are null and the loop
				// below just tracks the maximum date.
				List<JsonObject> listJson = (_isScheduleServer ? new List<JsonObject>(1 + Count) : null);
				List<JsonObject> listJsonMessagePack = (_isScheduleServer ? new List<JsonObject>(1 + Count) : null);
				List<DivisionGlobalVariableDataContract> listDataContract = (_isScheduleServer ? new List<DivisionGlobalVariableDataContract>(1 + Count) : null);
				DivisionGlobalVariableData divisionGlobalVariableData;
				DateTime max = DateTime.MinValue;
				if (0 < count)
				{
					lock (_lockDictionary)
					{
						DateTime utc;
						foreach (KeyValuePair<int, DivisionGlobalVariableData> pair in _dictionary)
						{
							divisionGlobalVariableData = pair.Value;
							utc = divisionGlobalVariableData.ChangeDateUtc;
							if (max < utc)
								max = utc;
							if (listJson is not null)
							{
								// Each entry is cloned before conversion, and the same clone feeds
								// both the JSON list and the data contract.
								DivisionGlobalVariableData clone = new DivisionGlobalVariableData(divisionGlobalVariableData, true);
								listJson.Add(JsonObject.ConvertObjectToJsonObject(clone));
								DivisionGlobalVariableDataContract contract = new DivisionGlobalVariableDataContract(clone);
								listJsonMessagePack.Add(JsonObject.ToJsonByteDictionary(contract));
								listDataContract.Add(contract);
							}
						}
					}
				}

				if (max > _maxChangeDatePrevUtc) // _mostRecentDownloadedFileData changed needs serialization
				{
					if (_isScheduleServer)
					{
						JsonObject json = new JsonObject(listJson);
						string jsonContent = json.ToString();
						byte[] data = System.Text.Encoding.UTF8.GetBytes(jsonContent);

						// Non-Binary.
						byte[] mostRecentDownloadedFileDataJson = CompressionUtility.Compress(data);

						// Binary for MessagePack.
						json = new JsonObject(listJsonMessagePack);
						byte[] binaryMessagePack = json.ToByteArray();
						byte[] mostRecentDownloadedFileDataMessagePack = CompressionUtility.Compress(binaryMessagePack);

						// Binary for ProtoBuf.
						ListDivisionGlobalVariableData listDataContractRoot = new ListDivisionGlobalVariableData() { Items = listDataContract };
						byte[] binaryProtoBuf = MivoRia.Common.Core.IO.ProtoBufSerializer.SerializeToByteArray(listDataContractRoot);
						byte[] mostRecentDownloadedFileDataProtoBuf = CompressionUtility.Compress(binaryProtoBuf);

						lock (_lockObject)
						{
							_mostRecentDownloadedFileDataJson = mostRecentDownloadedFileDataJson;
							_mostRecentDownloadedFileDataMessagePack = mostRecentDownloadedFileDataMessagePack;
							_mostRecentDownloadedFileDataProtoBuf = mostRecentDownloadedFileDataProtoBuf;
							_maxChangeDatePrevUtc = max;
						}
					}
					else
					{
						lock (_lockObject)
						{
							_maxChangeDatePrevUtc = max;
						}
						if (updateToDisk)
							WriteNewData();
					}
				}

			}
			catch (Exception ex)
			{
				if (log is not null)
					log.Exception(ex);
			}
		}

		/// <summary>
		/// The file name comes from the newly stored change date. The compressed reply is written,
		/// the held reply is released, and older download files are removed; any failure is logged
		/// and swallowed.
		/// </summary>
		private void WriteNewData()
		{
			try
			{
				string mostRecentDownloadedFileName = GetMostRecentDownloadedFileName(_maxChangeDatePrevUtc);
				FileInfo fileInfo = new FileInfo(mostRecentDownloadedFileName);
				if (!Directory.Exists(fileInfo.DirectoryName))
					Directory.CreateDirectory(fileInfo.DirectoryName);
				File.WriteAllBytes(mostRecentDownloadedFileName, CompressionUtility.Compress(_downloadedData));
				_downloadedData = null;
				ClearOldDownloadFiles(mostRecentDownloadedFileName);
			}
			catch (Exception ex)
			{
				ILogger log = Log;
				if (log is not null)
					log.Exception(ex);
			}
		}

		/// <summary>
		/// Writes the dictionary through BinaryFile.Serialize, with a header from CreateHeader
		/// whose count is set inside the same lock. That way the header count matches the entries
		/// written.
		/// </summary>
		private void DoSerializationViaDictionary()
		{
			ILogger log = Log;
			if (!_isFirstReadComplete)
			{
				if (log is not null)
					log.From().Warn("Attempting to serialize the dictionary before reading it first.");
				return;
			}

			LoggerTimer loggerTimer = new LoggerTimer(log);
			IBinaryReaderWriter binaryReaderWriter = CreateHeader();
			var header1 = binaryReaderWriter as BaseFileHeader;
			int countDictionary = 0;
			string path = DirectoryOutputFileName;
			try
			{
				lock (_lockDictionary)
				{
					countDictionary = CountDictionary;
					if (header1 is not null)
						header1.Count = countDictionary;
					BinaryFile.Serialize(path, binaryReaderWriter, _dictionary, true, true, log);
				}
			}
			catch (Exception ex)
			{
				if (log is not null)
					log.Exception(ex);
			}

			loggerTimer.Counter = countDictionary;
			loggerTimer.Stop();
		}

		/// <summary>
		/// Removes data older than now minus _minHoursOldToRemove hours from each division, summing
		/// the removal counts. Divisions left with no data are dropped after the loop, because the
		/// dictionary cannot be changed while it is being enumerated. It then records two metrics:
		/// the number removed and the run time in milliseconds.
		/// </summary>
		private void DoCleanup()
		{
			LoggerTimer loggerTimer = new LoggerTimer(Log);
			DateTime utcAfterJustify = loggerTimer.UtcStartTime.AddHours(-_minHoursOldToRemove);
			var listKeyToRemove = new LinkedList<int>();
			DivisionGlobalVariableData divisionGlobalVariableData;
			int removeCount;
			lock (_lockDictionary)
			{
				foreach (var pair in _dictionary)
				{
					divisionGlobalVariableData = pair.Value;
					loggerTimer.Counter += divisionGlobalVariableData.CleanupOldData(utcAfterJustify);
					if (0 == divisionGlobalVariableData.CountData)
						listKeyToRemove.AddLast(pair.Key);
				}
				removeCount = listKeyToRemove.Count;
				if (0 < removeCount)
				{
					foreach (int divisionId in listKeyToRemove)
					{
						_dictionary.Remove(divisionId);
					}
				}
			}

			if (0 < removeCount)
				loggerTimer.Suffix = $"divisions_removed={removeCount}";
			loggerTimer.Stop();

			// Metrics.
			if (_timeIntervalMetricJob is not null)
			{
				DateTime utc = DateTime.UtcNow;
				_timeIntervalMetricJob.AddMetric(TimeIntervalKeyRemovals, utc, 0L, true, loggerTimer.Counter, false, null, null, TimeIntervalMonitorDescriptionCleanup);
				_timeIntervalMetricJob.AddMetric(TimeIntervalKeySpan, utc, 0L, true, (long)loggerTimer.Span.TotalMilliseconds, false, null, null, TimeIntervalMonitorDescriptionCleanupSpan);
			}
		}

		#endregion

		#region Public Inner Classes

		/// <summary>
		/// ProtoBuf root message that wraps the list of contracts as field 1 for the ProtoBuf
		/// snapshot.
		/// </summary>
		[ProtoContract]
		public class ListDivisionGlobalVariableData
		{
			[ProtoMember(1)]
			public List<DivisionGlobalVariableDataContract> Items { get; set; }
		}

		#endregion
	}
}
