/*
 * Caches global-variable data per division in one process-wide job whose behaviour depends on the
 * application role it was created for. On a ScheduleServer the job keeps the authoritative
 * dictionary. It reads the persisted file once, then on every run prunes stale entries, serializes
 * the dictionary back to disk and rebuilds three compressed snapshots that GetLatestDownloadData
 * hands to clients. On a synthetic node each run downloads JSON from the ScheduleServer, replaces
 * the dictionary and keeps the newest compressed download in the input directory. On a feeder the
 * base read/write cycle drives the download through DoWorkWritingQuery, with fallback URLs, and
 * pushes the resulting file to other servers. The dictionary is guarded by _lockDictionary, the
 * snapshots and the last change date by _lockObject, and Init must run exactly once before
 * Instance is used.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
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

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Keyed by division id; also registers itself as a monitor query so its state can be inspected
    /// and edited through the monitor page.
    /// </summary>
    public class DivisionGlobalVariableDataCacheJob : DictionaryFeederJob<int, DivisionGlobalVariableData>, IMonitorQuery
    {
        #region Constant and Readonly Fields

        public const string ClassName = "DivisionGlobalVariableDataCacheJob";
        /// <summary>
        /// The feeder file is gzip-compressed, which matches IsCompressed being set in the
        /// constructor.
        /// </summary>
        private const string FeederFileName = "division_global_variable_data.dat.gz";
        /// <summary>
        /// Initial capacity of the dictionary created up front on a ScheduleServer.
        /// </summary>
        private const int DictionaryDefaultCapacity = 10001;

        /// <summary>
        /// Query-string keys read by GetMonitorResults: "d" selects a division, "all" lists every
        /// division, and the two force keys trigger the emergency removal and resynchronization
        /// actions.
        /// </summary>
        private const string MonitorParameterAll = "all";
        private const string MonitorParameterDivisionId = "d";
        private const string MonitorParameterForceGlobalVarRemovalKey = "force_global_var_removal_key";
        private const string MonitorParameterForceGlobalVarSync = "force_global_var_sync";

        private const string TimeIntervalKeyPrefix = "division-global-variable-data";
        /// <summary>
        /// Metric keys: the count metric is recorded per download query, while removals and span
        /// are recorded once per ScheduleServer cleanup.
        /// </summary>
        private const string TimeIntervalKeyCount = "division-global-variable-data-count";
        private const string TimeIntervalKeyRemovals = "division-global-variable-data-removals";
        private const string TimeIntervalKeySpan = "division-global-variable-data-span";

        private const string ParameterPrefix = "DivisionGlobalVariableData";

        private const string ParameterMaxPerDivision = "DivisionGlobalVariableDataMaxPerDivision";
        private const string ParameterMaxPerDivisionDescription =
            "Specifies the max-#-of-global-variables a given division can store at a time.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxPerDivisionLimits =
            new ConfigParameterIntegerLimits(500, 50, 10000);

        private const string ParameterMinHoursOldToRemove = "DivisionGlobalVariableDataMinHoursOldToRemove";
        private const string ParameterMinHoursOldToRemoveDescription =
            "Specifies the min-#-of-hours old to remove unchanged global-variable data.";
        private static readonly ConfigParameterIntegerLimits ParameterMinHoursOldToRemoveLimits =
            new ConfigParameterIntegerLimits(7*24, 24, 24*30);

        private const string ParameterRunFreqSec = "DivisionGlobalVariableDataRunFreqSec";
        private const string ParameterRunFreqSecDescription =
            "Specifies the run-frequency (in seconds) of the 'DivisionGlobalVariableDataCacheJob'.";
        /// <summary>
        /// Values are in seconds; on a synthetic node Initialize overrides the run frequency with a
        /// fixed 300 seconds.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits =
            new ConfigParameterIntegerLimits(150, 60, 3600);

        /// <summary>
        /// These objects render the search controls on the monitor page; they do not parse input
        /// themselves.
        /// </summary>
        private static readonly MonitorParameter MonitorParameterAllObject =
            new MonitorParameter(MonitorParameterAll, "ALL", MonitorParameter.DataType.Boolean, null, 0, true, false);
        private static readonly MonitorParameter MonitorParameterDivisionIdObject =
            new MonitorParameter(MonitorParameterDivisionId, "Division-ID", MonitorParameter.DataType.Integer, null, 0, true, false);
        private static readonly MonitorParameter MonitorParameterForceGlobalVarRemoveKeyObject =
            new MonitorParameter(MonitorParameterForceGlobalVarRemovalKey, "Force-Global-Var-Removal-Key", MonitorParameter.DataType.String, null, 0, true, false) { IsRequired = false };
        private static readonly MonitorParameter MonitorParameterForceGlobalVarSyncObject =
            new MonitorParameter(MonitorParameterForceGlobalVarSync, "Force-Global-Var-Sync", MonitorParameter.DataType.Boolean, null, 0, true, false);
        /// <summary>
        /// Groups division id and removal key so both are rendered and submitted together, because
        /// a removal only applies within a selected division.
        /// </summary>
        private static readonly List<MonitorParameter> ListMonitorParametersByDivision =
            new List<MonitorParameter>(2) { MonitorParameterDivisionIdObject, MonitorParameterForceGlobalVarRemoveKeyObject };

        /// <summary>
        /// The format embeds a timestamp of the latest change date; the search pattern replaces
        /// that timestamp with single-character wildcards so only downloads of this shape are found
        /// or pruned.
        /// </summary>
        private const string MostRecentDownloadedFileNameFormat = "division_global_variable_data_{0}.json.gz";
        private const string MostRecentDownloadedFileNameSearch = "division_global_variable_data_?????????????????.json.gz";

        /// <summary>
        /// Descriptions shown alongside the metrics recorded in DoWorkWritingQuery and DoCleanup.
        /// </summary>
        private const string TimeIntervalMonitorDescriptionWriting = "This measures the write query of division-global-variable-data cache job.<br/>" +
                                                                     "The successes represent the number of times that cleanup ran (failures are queries where the request to Schedule Server failed).<br/>" +
                                                                     "The average represents the number of records contained in the cache.";
        private const string TimeIntervalMonitorDescriptionCleanupBase = "This measures the cleanup of division-global-variable-data cache job.<br/>" +
                                                                         "The successes represent the number of times that cleanup ran (failures aren't applicable).<br/>" +
                                                                         "The averaging counter represents {0}.";
        private static readonly String TimeIntervalMonitorDescriptionCleanup = 
            string.Format(TimeIntervalMonitorDescriptionCleanupBase, "the total number of records removed");
        private static readonly String TimeIntervalMonitorDescriptionCleanupSpan =
            string.Format(TimeIntervalMonitorDescriptionCleanupBase, "the time in milliseconds that the cleanup job ran");
        #endregion

        #region Fields

        /// <summary>
        /// Assigned only by Init; null until then.
        /// </summary>
        private static DivisionGlobalVariableDataCacheJob _instance;
        /// <summary>
        /// Guards singleton creation, _maxChangeDatePrevUtc and the three snapshot arrays, so a
        /// reader never sees snapshots from one rebuild paired with a date from another.
        /// </summary>
        private static object _lockObject = new object();
        /// <summary>
        /// The configured values are static so the OnSetValue handlers from AddParameters can
        /// update them before or after the instance exists; until a handler fires, each holds its
        /// limit's default.
        /// </summary>
        private static int _maxPerDivision = ParameterMaxPerDivisionLimits.DefaultInt;
        private static int _minHoursOldToRemove = ParameterMinHoursOldToRemoveLimits.DefaultInt;
        private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;

        private readonly AvailableApplicationType _appType;

        private FeederMachineJob _machineJob;
        /// <summary>
        /// At most one of the three role flags is true, depending on the appType passed to the
        /// constructor.
        /// </summary>
        private readonly bool _isScheduleServer;
        /// <summary>
        /// True until the ScheduleServer has done its one full read of the persisted file in
        /// DoWork.
        /// </summary>
        private bool _isScheduleServerFirstIteration;
        private readonly bool _isSyntheticNode;
        private readonly bool _isFeederService;
        /// <summary>
        /// Decompressed body of the last non-empty download; cleared after WriteNewData stores it
        /// or after the feeder's base cycle finishes.
        /// </summary>
        private byte[] _downloadedData;
        /// <summary>
        /// Compressed snapshots of the whole dictionary, built only on a ScheduleServer by
        /// UpdateMostRecentDownloadData.
        /// </summary>
        private byte[] _mostRecentDownloadedFileDataJson;
        private byte[] _mostRecentDownloadedFileDataMessagePack;
        private byte[] _mostRecentDownloadedFileDataProtoBuf;
        /// <summary>
        /// Highest ChangeDateUtc seen so far; it is embedded in the download URL and compared
        /// against the caller's date in GetLatestDownloadData.
        /// </summary>
        private DateTime _maxChangeDatePrevUtc;
        private TimeIntervalMetricJob _timeIntervalMetricJob;

        /// <summary>
        /// Created only for the Feeder and SyntheticNode roles, the only roles that download over
        /// HTTP.
        /// </summary>
        private readonly WinHttp _winHttp;
        /// <summary>
        /// Blocks DoSerializationViaDictionary until the first read has happened, so an empty
        /// in-memory dictionary cannot overwrite the persisted file.
        /// </summary>
        private bool _isFirstReadComplete;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The base class receives the feeder and synthetic-node flags plus the file name. A
        /// ScheduleServer gets its dictionary immediately, because Update and Synchronize write
        /// into it before any file is read.
        /// </summary>
        protected DivisionGlobalVariableDataCacheJob(AvailableApplicationType appType) :
            base(appType == AvailableApplicationType.Feeder, appType == AvailableApplicationType.SyntheticNode, FeederFileName)
        {
            IsCompressed = true;
            RunFrequencySec = _runFreqSec;
            MinHoursOldToDelete = 1;
            _appType = appType;
            _isScheduleServer = _appType == AvailableApplicationType.ScheduleServer;
            _isSyntheticNode = _appType == AvailableApplicationType.SyntheticNode;
            _isFeederService = _appType == AvailableApplicationType.Feeder;

            if (this._isScheduleServer)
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

        #region Public Properties

        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public static DivisionGlobalVariableDataCacheJob Instance => _instance;
        public static int MaxPerDivision => _maxPerDivision;

        /// <summary>
        /// Locked because the download thread writes this value while request threads read it.
        /// </summary>
        public DateTime MaxChangeDatePrevUtc
        {
            get { lock (_lockObject) return _maxChangeDatePrevUtc; }
            set { lock (_lockObject) _maxChangeDatePrevUtc = value; }
        }

        public string MachineNameOverride { get; set; }
        public static int MinHoursOldToRemove { get { return _minHoursOldToRemove; } set { _minHoursOldToRemove = value; } }
        /// <summary>
        /// Output and working file are the same path, so serialization rewrites the file that
        /// reading loads.
        /// </summary>
        public override string DirectoryOutputFileName => DirectoryWorkingFileName;
        public override string MonitorDescription =>
            "Get the cached stats of division-based global-variables.<br/>" +
            "Use the parameter 'd' to get division-specific global-variable information.<br/>" +
            "To view all the data, use the parameter 'all=1'.<br/>" +
            "To remove a specific global-variable (in an emergency), in addition to using the 'd' division parameter, set the 'force_global_var_removal_key' parameter to a specific key to be removed from that specific division.<br/>" +
            "Set the 'force_global_var_sync' parameter to 1 to force synchronization of global variables between \"ScheduleServers\".";
        public override string MonitorName => "division-global-variable-data-cache";

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Every role registers the run frequency; only a ScheduleServer also registers the
        /// per-division maximum and the minimum age, since cleanup and merging run there. Each
        /// handler copies the new value into the matching static field.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, AvailableApplicationType appType)
        {
            ConfigParameter parameter;

            if (appType == AvailableApplicationType.ScheduleServer)
            {
                parameter = new ConfigParameter(ParameterMaxPerDivision, ParameterMaxPerDivisionDescription, ParameterMaxPerDivisionLimits);
                parameter.OnSetValue += (sender, e) => _maxPerDivision = ((ConfigParameter)sender).ValueInt;
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMinHoursOldToRemove, ParameterMinHoursOldToRemoveDescription, ParameterMinHoursOldToRemoveLimits);
                parameter.OnSetValue += (sender, e) => _minHoursOldToRemove = ((ConfigParameter)sender).ValueInt;
                parameters.Add(parameter);
            } /* if */

            parameter = new ConfigParameter(ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits);
            parameter.OnSetValue += (sender, e) => _runFreqSec = ((ConfigParameter)sender).ValueInt;
            parameters.Add(parameter);
        }

        /// <summary>
        /// Creates and registers the singleton under the lock; a second call throws instead of
        /// replacing the existing instance.
        /// </summary>
        public static DivisionGlobalVariableDataCacheJob Init(AvailableApplicationType appType)
        {
            lock (_lockObject)
                if (_instance == null)
                {
                    _instance = new DivisionGlobalVariableDataCacheJob(appType);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else throw new SingletonAlreadyInitializedException(ClassName);

            return _instance;
        }

        /// <summary>
        /// Returns false when the cache is empty or when either the division job or the
        /// synchronizer job is unavailable. Otherwise it queues every division key known to
        /// FeederDivisionJob, not only divisions present in this cache, for synchronization.
        /// </summary>
        public bool ForceGlobalVariablesSync()
        {
            if (0 == CountDictionary)
                return false;

            var keyList = FeederDivisionJob.Instance?.GetDictionaryKeys();
            var synchronizerJob = SynchronizerJob.Instance;
            var success = synchronizerJob != null && keyList != null;

            if (success)
            {
                foreach (var key in keyList)
                    synchronizerJob.AddDivisionGlobalVariableKey(key, true);

                this.Log?.Info("DivisionGlobalVariableDataCacheJob.ForceGlobalVariablesSync - done");
            } /* if */

            return success;
        }

        /// <summary>
        /// Combines the input directory with a file name stamped with the given date, formatted
        /// with the invariant culture.
        /// </summary>
        public static string GetMostRecentDownloadedFileName(DateTime date) => FileUtility.ConcatenateDirectoryAndFile(FileUtility.DirectoryInput,
            string.Format(CultureInfo.InvariantCulture, MostRecentDownloadedFileNameFormat, DateTimeUtility.GetString(date, DateTimeUtility.Format.Timestamp)));

        /// <summary>
        /// The method defining the task to execute on its own thread
        /// </summary>
        /// <returns>True: If work is done; False: If work had issues and needs to be re-done.</returns>
        public override bool DoWork()
        {
            var success = true;

            // The ScheduleServer does cleanup, then serialization, then snapshot rebuild, so the
            // persisted file and the snapshots both exclude entries pruned in this run.
            if (this._isScheduleServer)
            {
                if (_isScheduleServerFirstIteration)
                {
                    // No reads performed, do a full read on a creation
                    _isScheduleServerFirstIteration = false;
                    DoWorkResilientReading();
                    // Set whether or not the read found data, so serialization is allowed from now
                    // on.
                    _isFirstReadComplete = true;
                } /* if */

                DoCleanup();
                DoSerializationViaDictionary();
                UpdateMostRecentDownloadData(false);
            }
            else if (_isSyntheticNode)
            {
                // A synthetic node skips the base read/write cycle and only downloads.
                success = DownloadLatest();
            }
            else
            {
                success = base.DoWork();
                // Releases the response buffer so it is not held until the next run.
                _downloadedData = null;
            } /* if...else */

            return success;
        }

        protected override object GetMonitorItem(long id)
        {
            // Monitor ids arrive as long; division ids are int.
            return this[(int)id];
        }

        protected override bool DoWorkReading()
        {
            // After a successful file read, refreshes the change date and, on a ScheduleServer,
            // the snapshots.
            var success = base.DoWorkReading();
            if (success)
                UpdateMostRecentDownloadData(false);

            return success;
        }

        protected override bool DoWorkWriting()
        {
            // Cleared first so that only a parse during this write cycle triggers sending the
            // file; the download path sets it after parsing a non-trivial response.
            ForceSerialization = false;

            var success = base.DoWorkWriting();
            if (ForceSerialization && _machineJob != null)
            {
                _machineJob.SendFileToServers(DirectoryOutputFileName, this.FileName,
                    FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                    FeederMachineJob.SendToMachineFlags.LogServersBgp |
                    FeederMachineJob.SendToMachineFlags.LogServersWpt |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            } /* if */

            return success;
        }

        /// <summary>
        /// Tries the configured ScheduleServer first. If that fails, it walks the synthetic
        /// populations in sorted order and tries each override URL that differs case-insensitively
        /// from the primary, stopping at the first success. With a primary URL and two populations
        /// whose overrides are {primary, B} and {C}, the order tried is primary, B, then C.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var success = false;
            // Get the ScheduleServer first
            string scheduleServerUrl = SyntheticNodeUtility.ScheduleServerUrl;
            if (DoWorkWritingQuery(scheduleServerUrl))
                return;

            // If the ScheduleServer has failed, and if it is the Synthetic Node, iterate through the synthetic-feeder list
            var feederSyntheticPopulationJob = FeederSyntheticPopulationJob.Instance;
            // Without the population job there is nothing to fall back to.
            if (feederSyntheticPopulationJob == null)
                return;

            var keyList = feederSyntheticPopulationJob.GetDictionaryKeys();
            var keyCount = keyList == null ? 0 : keyList.Length;
            if (keyCount == 0)
                return;

            var listSyntheticPopulations = new List<FeederSyntheticPopulation>(keyCount);
            for (int i = 0; i < keyCount; i++)
            {
                FeederSyntheticPopulation item = feederSyntheticPopulationJob[keyList[i]];
                if (item != null)
                    listSyntheticPopulations.Add(item);
            }

            keyCount = listSyntheticPopulations.Count;
            // Sorting uses the population type's own ordering, which makes the fallback order
            // repeatable from run to run.
            listSyntheticPopulations.Sort();
            for (int i = 0; i < keyCount; i++)
            {
                FeederSyntheticPopulation feederSyntheticPopulation = listSyntheticPopulations[i];
                string[] scheduleServerUrlOverrides = SyntheticNodeUtility.GetScheduleServerUrlOverrides(feederSyntheticPopulation.ScheduleServerUrl, null);
                {
                    var count = scheduleServerUrlOverrides == null ? 0 : scheduleServerUrlOverrides.Length;
                    for (var j = 0; j < count; j++)
                    {
                        string scheduleServerUrlOverride = scheduleServerUrlOverrides[j];
                        // Skips the primary URL, which has already failed.
                        if (!String.Equals(scheduleServerUrlOverride, scheduleServerUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            success = DoWorkWritingQuery(scheduleServerUrlOverride);
                            if (success)
                                break;
                        } /* if */
                    }
                }
                if (success)
                    break;
            }
        }

        /// <summary>
        /// Builds the feeder URL from the given ScheduleServer URL and the last change date, and
        /// signs the request with a header that depends on the role. A response of zero or one byte
        /// still counts as success but leaves the cached data untouched. Each attempt is timed and
        /// recorded as a count metric.
        /// </summary>
        private bool DoWorkWritingQuery(string scheduleServerUrl)
        {
            LoggerTimer loggerTimer = new LoggerTimer(this.Log);

            string url = SyntheticNodeUtility.ConvertScheduleServerUrlToSyntheticNodeFeederUrl(scheduleServerUrl,
                AvailableObjectType.Division, MaxChangeDatePrevUtc);

            string header;
            if (_isSyntheticNode)
                header = HttpHeaderUtility.CreateSimpleEncryptedHeadersMachineAndMACAddressIdentifiers("");
            else
                header = HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier(DateTimeUtility.Format.TimestampUtc, MachineNameOverride, true);

            var success = _winHttp.Run(url, header);
            if (success)
            {
                _downloadedData = _winHttp.ResponseDataDecompressed;
                // A body of at most one byte is treated as carrying nothing new.
                if (_downloadedData != null && 1 < _downloadedData.Length)
                {
                    DeserializeJson(_downloadedData);
                    loggerTimer.Counter = _list?.Count ?? 0;
                    // Tells DoWorkWriting that fresh data was parsed, so the file is sent to the
                    // servers.
                    ForceSerialization = true;
                }
            }
            else
                loggerTimer.Suffix = string.Format("error={0}, method={1}", _winHttp.ErrorCode, _winHttp.LastErrorMethod);

            loggerTimer.Stop();

            if (_timeIntervalMetricJob != null)
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeyCount, loggerTimer.UtcStartTime, 0, success, loggerTimer.Counter, false, null, null, TimeIntervalMonitorDescriptionWriting);

            return success;
        }

        /// <summary>
        /// Keeps the change date and snapshots consistent with the injected dictionary.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, DivisionGlobalVariableData> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            UpdateMostRecentDownloadData(false);
        }

        /// <summary>
        /// A valid "d" selects a division; if that division exists and a removal key is supplied,
        /// that key is removed from it and the removal is logged. Without a matching division,
        /// "all=1" lists every division and, on a ScheduleServer, "force_global_var_sync=1" queues
        /// a resync. For example, d=42 with force_global_var_removal_key=foo gives a title ending
        /// ":42:force_global_var_removal_key=foo".
        /// </summary>
        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            if (parameters == null)
                parameters = new Dictionary<string, string>();

            var htmlWriter = new HtmlWriter();

            var format = MonitorFormat.CsvHtmlHeader;

            var divisionId = 0;
            string keyName = null;
            DivisionGlobalVariableData divisionGlobalVariableData = null;

            var displayAll = false;
            var displayClearSpecificGlobalVariable = false;
            var displayForceGlobalVariablesSync = false;

            if (parameters != null)
            {
                // Non-numeric or negative ids are ignored; an id with no entry falls through to
                // the "all" and sync handling.
                if (parameters.TryGetValue(MonitorParameterDivisionId, out var parameterValue))
                    if (int.TryParse(parameterValue, out divisionId) && divisionId >= 0)
                        divisionGlobalVariableData = this[divisionId];

                if (divisionGlobalVariableData == null)
                {
                    if (parameters.TryGetValue(MonitorParameterAll, out parameterValue))
                        if (parameterValue.Equals("1"))
                            displayAll = true;

                    if (_isScheduleServer && parameters.TryGetValue(MonitorParameterForceGlobalVarSync, out parameterValue))
                        if (parameterValue.Equals("1"))
                            displayForceGlobalVariablesSync = ForceGlobalVariablesSync();
                }
                else if (parameters.TryGetValue(MonitorParameterForceGlobalVarRemovalKey, out keyName))
                {
                    // A removal key is honoured only when a division was found above.
                    displayClearSpecificGlobalVariable = divisionGlobalVariableData.ClearSpecificGlobalVariable(keyName);
                    if (displayClearSpecificGlobalVariable)
                        this.Log?.Info($"{ClassName}.{nameof(GetMonitorResults)}.{nameof(DivisionGlobalVariableData.ClearSpecificGlobalVariable)} - division: {divisionId}, key: {keyName}");
                }
            }

            // The title links back to the unfiltered view when a division or "all" is shown. The
            // removal key is HTML-encoded because it comes straight from the query string.
            htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}",
                (divisionGlobalVariableData != null) || displayAll ? MonitorQuerySingleton.GetMonitorAnchor(this) : MonitorName,
                divisionGlobalVariableData != null ? string.Format(CultureInfo.InvariantCulture, ":{0}", divisionId) : (displayAll ? ":all=1" : string.Empty) ,
                displayForceGlobalVariablesSync ? ":force_global_var_sync=1" : string.Empty,
                displayClearSpecificGlobalVariable ? ":force_global_var_removal_key=" + System.Net.WebUtility.HtmlEncode(keyName) : string.Empty)));

            if (divisionGlobalVariableData != null)
            {
                htmlWriter.Table().Tr().Th("Division-Count").TrEnd().Tr().Td(divisionGlobalVariableData.CountData).TrEnd().TableEnd().Hr();
                htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, divisionGlobalVariableData));
            }
            else
            {
                htmlWriter.Table().TableKeyValueHeader().Tr().Td("Count").Td(string.Format("{0:n0}", Count), "right").TrEnd().TableEnd();
                if (0 < CountDictionary)
                {
                    htmlWriter.Hr().Append(MonitorParameter.CreateScriptForSearchOnClick(this)).Append(MonitorParameterAllObject.CreateTableRecordForSearchOnClick(false));
                    // Hides the sync control right after a sync has been triggered.
                    if (_isScheduleServer && !displayForceGlobalVariablesSync)
                        htmlWriter.Append(MonitorParameterForceGlobalVarSyncObject.CreateTableRecordForSearchOnClick(false));

                    htmlWriter.Append(MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParametersByDivision));
                    if (displayAll)
                    {
                        htmlWriter.Hr().Table().Tr().Th("Division-ID").Th("Division-Count").TrEnd();

                        List<DivisionGlobalVariableData> listData;
                        // Values are copied under the lock; sorting and rendering happen outside
                        // it so updates are not blocked.
                        lock (_lockDictionary)
                            listData = _dictionary.Values.ToList();

                        listData.Sort();
                        foreach (var g in listData)
                            htmlWriter.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(this, string.Format("{0}={1}", MonitorParameterDivisionId, g.DivisionId), g.DivisionId), "right").Td(g.CountData, "right").TrEnd();

                        htmlWriter.TableEnd();
                    } /* if */
                } /* if */
            } /* if...else */

            htmlWriter.BodyEndHtmlEnd();
            return htmlWriter.ToString();
        }

        /// <summary>
        /// Dependencies are looked up before base.Initialize runs. The ScheduleServer re-reads the
        /// configured frequency, which may have changed since construction. A synthetic node uses a
        /// fixed five-minute frequency and loads its last saved download so lookups work before the
        /// first download completes.
        /// </summary>
        protected override void Initialize()
        {
            _machineJob = FeederMachineJob.Instance;
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
            base.Initialize();

            if (this._isScheduleServer)
            {
                RunFrequencySec = _runFreqSec;
            }
            else if (_isSyntheticNode)
            {
                RunFrequencySec = 5 * 60;
                ReadMostRecentDownloadFile(false);
            }
        }
        protected override void Terminate()
        {
            // Persists the ScheduleServer dictionary on shutdown; DoSerializationViaDictionary
            // itself skips this if no read ever completed.
            if (this._isScheduleServer)
                DoSerializationViaDictionary();

            base.Terminate();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            // The header carries the data version, so a file written by this code is recognised on
            // the next read.
            return new DeltaFullFeederFileHeader(DivisionGlobalVariableData.CurrentVersionValue);
        }

        /// <summary>
        /// Parses a UTF-8 JSON body into _list. Without a dictionary connection it only records the
        /// newest change date. Otherwise it builds a fresh dictionary in which a duplicated
        /// division id keeps the later entry. For 100 items the capacity is 1 + (int)(1.5 * 100) =
        /// 151.
        /// </summary>
        private void DeserializeJson(byte[] data)
        {
            string dataStr = Encoding.UTF8.GetString(data);
            var jsonObject = new JsonObject();
            jsonObject.Parse(dataStr, JsonObject.StringType.Json, false);
            JsonObject.ConvertJsonObjectToList<DivisionGlobalVariableData>(jsonObject, ref _list);
            var count = _list?.Count ?? 0;

            if (!UseConnectionWithDictionary)
            {
                // NOTE: This is for non-SN, where the global variables are querying in bulk-mode, not division-specific-mode.
                // As a consequence, no connections are made between the lists, and the dictionary in this case is null
                var maxChangeDateUtc = DateTime.MinValue;
                for (var i = 0; i < count; i++)
                {
                    DivisionGlobalVariableData data2 = _list[i];
                    if (data2.ChangeDateUtc > maxChangeDateUtc)
                        maxChangeDateUtc = data2.ChangeDateUtc;
                } /* for */

                // The dictionary path leaves this date to the next UpdateMostRecentDownloadData
                // call.
                MaxChangeDatePrevUtc = maxChangeDateUtc;
                return;
            } /* if */

            var dictionary = new Dictionary<int, DivisionGlobalVariableData>(1 + (int)(1.5 * count));
            for (var i = 0; i < count; i++)
            {
                DivisionGlobalVariableData data2 = _list[i];
                dictionary[data2.DivisionId] = data2;
            } /* for */

            // The whole dictionary is swapped by reference, so readers see either the old set or
            // the new one, never a partial mix.
            lock (_lockDictionary)
                _dictionary = dictionary;
        }
        /// <summary>
        /// Yields false with an empty string when the dictionary is null or the division is absent.
        /// The key lookup inside the division runs after the dictionary lock is released.
        /// </summary>
        public bool Lookup(int divisionId, string keyName, out string value)
        {
            bool gotKey = false;
            DivisionGlobalVariableData divisionGlobalVariableData = null;

            lock (_lockDictionary)
                _dictionary?.TryGetValue(divisionId, out divisionGlobalVariableData);
            if (divisionGlobalVariableData != null)
                gotKey = divisionGlobalVariableData.Lookup(keyName, out value);
            else
                value = string.Empty;

            return gotKey;
        }

        /// <summary>
        /// Returns a snapshot only if the caller's date plus one second is still earlier than the
        /// newest change date; otherwise it returns null, meaning nothing newer. Example: with a
        /// caller at 10:00:00 and a newest change at 10:00:00.5, 10:00:01 is not earlier, so the
        /// result is null. With a newest change at 10:00:02, the snapshot is returned. Bson maps to
        /// the MessagePack array, and any other format gets JSON.
        /// </summary>
        public byte[] GetLatestDownloadData(DateTime maxChangeDateUtc, ScheduleServerUtility.ResponseFormatType responseFormatType)
        {
            byte[] data = null;
            lock (_lockObject)
                if (maxChangeDateUtc.AddSeconds(1) < _maxChangeDatePrevUtc)
                    switch (responseFormatType)
                    {
                        case ScheduleServerUtility.ResponseFormatType.ProtoBuf:
                            data = _mostRecentDownloadedFileDataProtoBuf;
                            break;
                        case ScheduleServerUtility.ResponseFormatType.Bson:
                            data = _mostRecentDownloadedFileDataMessagePack;
                            break;
                        default:
                            data = _mostRecentDownloadedFileDataJson;
                            break;
                    }

            return data;
        }
        /// <summary>
        /// An empty or null list returns 0 without creating a division entry. Otherwise the
        /// division entry is found or created under the lock and each variable is applied outside
        /// it. The result counts the variables whose Update returned true. The dictionary must
        /// already exist, as it does on a ScheduleServer.
        /// </summary>
        public int Update(int divisionId, List<GlobalVariableData> listGlobalVariableData, DateTime utcNow, bool isInstantaneous, long id, int machineId, short syntheticPopulationId)
        {
            var count = listGlobalVariableData?.Count ?? 0;
            if (count == 0)
                return 0;

            var countUpdates = 0;
            DivisionGlobalVariableData item;

            lock (_lockDictionary)
                if (!_dictionary.TryGetValue(divisionId, out item))
                {
                    item = new DivisionGlobalVariableData(divisionId);
                    _dictionary[divisionId] = item;
                }
            for (var i = 0; i < count; i++)
                if (item.Update(listGlobalVariableData[i], utcNow, isInstantaneous, id, machineId, syntheticPopulationId))
                    countUpdates++;

            return countUpdates;
        }

        public void ResetScheduleServerFirstIterationForUnitTest()
        {
            this._isScheduleServerFirstIteration = true;
            _isFirstReadComplete = false;
        }
        /// <summary>
        /// Single-key form of the list overload: it finds or creates the division under the lock
        /// and returns the division's own update result.
        /// </summary>
        public bool Update(int divisionId, string keyName, string value, DateTime utcNow, bool isInstantaneous = false, long id = 0, int? machineId = null, short? syntheticPopulationId = null)
        {
            DivisionGlobalVariableData divisionGlobalVariableData;
            lock (_lockDictionary)
                if (!_dictionary.TryGetValue(divisionId, out divisionGlobalVariableData))
                {
                    divisionGlobalVariableData = new DivisionGlobalVariableData(divisionId);
                    _dictionary[divisionId] = divisionGlobalVariableData;
                }

            var success = divisionGlobalVariableData.Update(keyName, value, utcNow, isInstantaneous, id, machineId, syntheticPopulationId);
            return success;
        }
        /// <summary>
        /// Merges division data received from another server. Entries last changed before the
        /// minimum age are skipped, for example anything older than 168 hours with the default
        /// setting. Existing divisions merge variable by variable; unknown divisions adopt the
        /// incoming object as is. Entries that merge with zero changes are removed from listData,
        /// while skipped old entries stay in it. The return value sums merged changes and the
        /// variable counts of adopted divisions.
        /// </summary>
        public int Synchronize(List<DivisionGlobalVariableData> listData, ref int countDuplicates, int machineId, bool isFromOtherSyntheticPopulation = false)
        {
            var count = 0;

            var countData = listData.Count;
            DivisionGlobalVariableData divisionGlobalVariableData;
            // ReSharper disable once TooWideLocalVariableScope
            DivisionGlobalVariableData divisionGlobalVariableDataPrev;
            // ReSharper disable once TooWideLocalVariableScope
            int divisionId;
            // ReSharper disable once TooWideLocalVariableScope
            int countLocal;
            var maxChangeDateAllowedUtc = DateTime.UtcNow.AddHours(-1 * MinHoursOldToRemove);
            for (var i = 0; i < countData; i++)
            {
                divisionGlobalVariableData = listData[i];
                if (divisionGlobalVariableData.ChangeDateUtc <= maxChangeDateAllowedUtc)
                    // This data is too old -- no reason to process it
                    continue;

                divisionId = divisionGlobalVariableData.DivisionId;
                // Uses the base indexer to read the current entry for this division.
                divisionGlobalVariableDataPrev = this[divisionId];
                if (divisionGlobalVariableDataPrev != null)
                {
                    countLocal = divisionGlobalVariableDataPrev.Synchronize(divisionGlobalVariableData, ref countDuplicates, machineId, isFromOtherSyntheticPopulation, maxChangeDateAllowedUtc);
                    if (0 < countLocal)
                        count += countLocal;
                    else // 0 == countLocal
                    {
                        // Decrementing i and countData keeps the loop aligned after the removal
                        // shifts later items down by one.
                        listData.RemoveAt(i--);
                        countData--;
                    } /* if...else */
                }
                else
                {
                    // The incoming object is stored without copying, so its machine id is
                    // rewritten first when it comes from another population.
                    if (isFromOtherSyntheticPopulation)
                        divisionGlobalVariableData.UpdateMachineId(machineId);

                    lock (_lockDictionary)
                        _dictionary[divisionGlobalVariableData.DivisionId] = divisionGlobalVariableData;

                    count += divisionGlobalVariableData.CountData;
                } /* if...else */
            } /* for */

            return count;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Tries only the primary ScheduleServer, with no fallback URLs. On success it refreshes
        /// the change date and writes the download to disk.
        /// </summary>
        private bool DownloadLatest()
        {
            var success = false;
            LoggerTimer loggerTimer = new LoggerTimer(this.Log);

            if (DoWorkWritingQuery(SyntheticNodeUtility.ScheduleServerUrl))
            {
                loggerTimer.Counter = _list?.Count ?? 0;
                UpdateMostRecentDownloadData(true);
                success = true;
            }

            loggerTimer.Stop();
            return success;
        }

        /// <summary>
        /// Deletes every matching download except the given file, and only when more than one
        /// exists. Timing is logged only if something was deleted.
        /// </summary>
        private void ClearOldDownloadFiles(string mostRecentFile)
        {
            var loggerTimer = new LoggerTimer(Log);
            var directoryInfo = new DirectoryInfo(FileUtility.DirectoryInput);

            if (directoryInfo.Exists)
            {
                var listFiles = directoryInfo.GetFiles(MostRecentDownloadedFileNameSearch);
                var count = listFiles.Length;
                if (1 < count)
                {
                    for (var i = 0; i < count; i++)
                    {
                        var file = listFiles[i].FullName;
                        if (!String.Equals(file, mostRecentFile, StringComparison.OrdinalIgnoreCase))
                        {
                            FileUtility.DeleteSafe(file);
                            loggerTimer.Counter++;
                        }
                    }
                }
            }

            if (0 < loggerTimer.Counter)
                loggerTimer.Stop();
        }

        /// <summary>
        /// With isBrowser set, the path is rewritten from "application" to "service" so the
        /// service's input folder is read. A missing directory falls back to a fixed default
        /// directory. The last file returned by the search is decompressed, parsed and applied
        /// without writing back to disk.
        /// </summary>
        public void ReadMostRecentDownloadFile(bool isBrowser)
        {
            var loggerTimer = new LoggerTimer(Log);
            var directory = FileUtility.DirectoryInput;
            var directoryInfo = new DirectoryInfo(directory);
            if (isBrowser)
            {
                directory = directory.Replace("application", "service");
                directoryInfo = new DirectoryInfo(directory);
            }

            if (!directoryInfo.Exists)
            {
                directory = FileUtility.ValidateDirectoryDefaultToSystemDirectoryDriveLetter(
                    @"d:\meldalor\hawk\syntheticnode\service\input");
                directoryInfo = new DirectoryInfo(directory);
            }

            if (directoryInfo.Exists)
            {
                var listFiles = directoryInfo.GetFiles(MostRecentDownloadedFileNameSearch);
                var count = listFiles.Length;
                if (0 < count)
                {
                    var file = listFiles[count - 1];
                    byte[] data = CompressionUtility.Decompress(File.ReadAllBytes(file.FullName));
                    DeserializeJson(data);
                    UpdateMostRecentDownloadData(false);
                    loggerTimer.Counter = data.Length;
                }
            }

            if (0 < loggerTimer.Counter)
                loggerTimer.Stop();
        }

        /// <summary>
        /// Scans the dictionary for the newest change date; a ScheduleServer also builds detached
        /// JSON, byte-dictionary and contract lists. Nothing is published unless the newest date is
        /// strictly later than the stored one. The three compressed snapshots and the date are then
        /// swapped together under _lockObject. Other roles store only the date, and write the
        /// download when updateToDisk is set. Exceptions are logged rather than thrown, so a failed
        /// rebuild leaves the previous snapshots in place.
        /// </summary>
        protected void UpdateMostRecentDownloadData(bool updateToDisk)
        {
            ILogger log = Log;
            try
            {
                var count = Count;

                // "count + 1" to capacity is needed so that "JsonObject ((IList<JsonObject>)_list)" doesn't lose one of the entries due to Add(JsonObject) in the constructor
                var list = _isScheduleServer ? new List<JsonObject>(Count + 1) : null;
                var listDictionaries = _isScheduleServer ? new List<JsonObject>(Count + 1) : null;
                var listContracts = _isScheduleServer ? new List<DivisionGlobalVariableDataContract>(Count + 1) : null;

                DivisionGlobalVariableData divisionGlobalVariableData;
                var maxChangeDateUtc = DateTime.MinValue;

                if (0 < count)
                {
                    lock (_lockDictionary)
                        foreach (var i in _dictionary)
                        {
                            divisionGlobalVariableData = i.Value;
                            var changeDateUtc = divisionGlobalVariableData.ChangeDateUtc;
                            if (changeDateUtc > maxChangeDateUtc)
                                maxChangeDateUtc = changeDateUtc;

                            if (list != null)
                            {
                                // Create a copy
                                var data = new DivisionGlobalVariableData(divisionGlobalVariableData, true);

                                list.Add(JsonObject.ConvertObjectToJsonObject(data));
                                var contract = new DivisionGlobalVariableDataContract(data);
                                listDictionaries.Add(JsonObject.ToJsonByteDictionary(contract));
                                listContracts.Add(contract);
                            }
                        } /* foreach */
                } /* if */

                // With an empty dictionary the maximum stays at DateTime.MinValue, so nothing is
                // republished.
                if (maxChangeDateUtc > _maxChangeDatePrevUtc)
                {
                    if (_isScheduleServer)
                    {
                        var listDataCompressed = CompressionUtility.Compress(Encoding.UTF8.GetBytes(new JsonObject(list).ToString()));
                        var listDataCompressed2 = CompressionUtility.Compress(new JsonObject(listDictionaries).ToByteArray(true));
                        var listDataCompressed3 = CompressionUtility.Compress(ProtoBufSerializer.SerializeToByteArray(
                            new ListDivisionGlobalVariableData { Items = listContracts }, null, false));
                        lock (_lockObject)
                        {
                            _mostRecentDownloadedFileDataJson = listDataCompressed;
                            _mostRecentDownloadedFileDataMessagePack = listDataCompressed2;
                            _mostRecentDownloadedFileDataProtoBuf = listDataCompressed3;
                            _maxChangeDatePrevUtc = maxChangeDateUtc;
                        }
                    }
                    else
                    {
                        lock (_lockObject)
                            _maxChangeDatePrevUtc = maxChangeDateUtc;

                        if (updateToDisk)
                            WriteNewData();
                    }
                } /* if */
            }
            catch (Exception ex)
            {
                log?.Exception(ex);
            }
        }

        /// <summary>
        /// Names the file after the newest change date, creates the directory if needed, stores the
        /// compressed raw response, releases the buffer and prunes older downloads. Failures are
        /// logged as warnings.
        /// </summary>
        private void WriteNewData()
        {
            try
            {
                var downloadedFileName = GetMostRecentDownloadedFileName(_maxChangeDatePrevUtc);
                var fileInfo = new FileInfo(downloadedFileName);
                if (!Directory.Exists(fileInfo.DirectoryName))
                    Directory.CreateDirectory(fileInfo.DirectoryName);

                File.WriteAllBytes(downloadedFileName, CompressionUtility.Compress(_downloadedData));
                _downloadedData = null;

                ClearOldDownloadFiles(downloadedFileName);
            }
            catch (Exception ex)
            {
                Log?.Exception(ex, LoggerOptions.None, LoggerLevel.Warn);
            }
        }

        /// <summary>
        /// Refuses to run before the first read completes. Otherwise it writes the whole dictionary
        /// with a header whose count is set inside the same lock, so the count always matches the
        /// serialized content.
        /// </summary>
        private void DoSerializationViaDictionary()
        {
            var log = Log;
            if (!_isFirstReadComplete)
            {
                log?.From().Warn("Attempting to serialize the dictionary before reading it first.");
                return;
            }

            var loggerTimer = new LoggerTimer(Log);
            var header = CreateHeader();
            var baseFileHeader = header as BaseFileHeader;

            var count = 0;
            var directoryOutputFileName = DirectoryOutputFileName;

            try
            {
                lock (_lockDictionary)
                {
                    count = CountDictionary;

                    if (baseFileHeader != null)
                        baseFileHeader.Count = count;

                    BinaryFile.Serialize(directoryOutputFileName, header, _dictionary, true, true, Log);
                }
            }
            catch (Exception ex)
            {
                Log?.Exception(ex);
            }

            loggerTimer.Counter = count;
            loggerTimer.Stop();
        }

        /// <summary>
        /// The cutoff is the timer's start minus the minimum age; with 168 hours, entries unchanged
        /// for more than a week are cleaned. The counter accumulates each division's CleanupOldData
        /// result. Divisions left empty are gathered first and removed after the loop, because
        /// removing while enumerating would break the foreach.
        /// </summary>
        private void DoCleanup()
        {
            var loggerTimer = new LoggerTimer(Log);

            var maxUtcDateChange = loggerTimer.UtcStartTime.AddHours(-_minHoursOldToRemove);
            var linkedList = new LinkedList<int>();
            DivisionGlobalVariableData divisionGlobalVariableData;
            int countRemoved;

            lock (_lockDictionary)
            {
                foreach (var q in _dictionary)
                {
                    divisionGlobalVariableData = q.Value;
                    loggerTimer.Counter += divisionGlobalVariableData.CleanupOldData(maxUtcDateChange);
                    if (0 == divisionGlobalVariableData.CountData)
                        linkedList.AddLast(q.Key);
                }

                countRemoved = linkedList.Count;
                if (0 < countRemoved)
                    foreach (var key in linkedList)
                        _dictionary.Remove(key);
            } /* lock */

            if (0 < countRemoved)
                loggerTimer.Suffix = $"divisions_removed={countRemoved}";

            loggerTimer.Stop();

            if (_timeIntervalMetricJob != null)
            {
                var now = DateTime.UtcNow;
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeyRemovals, now, 0, true, loggerTimer.Counter, false, null, null, TimeIntervalMonitorDescriptionCleanup);
                // Removals use the accumulated counter and span uses elapsed milliseconds, both
                // stamped with the same time.
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeySpan, now, 0, true, (long)loggerTimer.Span.TotalMilliseconds, false, null, null, TimeIntervalMonitorDescriptionCleanupSpan);
            } /* if */
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Wraps the contract list as field 1 so the whole list serializes as a single ProtoBuf
        /// message.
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
