/*
 * Loads capture-server synthetic population records from the database and republishes them to
 * reader processes, which index them by population and by machine. A writing run queries either
 * all active rows (full) or rows changed in a time window plus deleted ids from the change log
 * (delta), and adds them to the base keyed collection. A successful write sends the output file to
 * capture servers through the machine job. Config parameters registered by AddParameters update
 * static fields through their OnSetValue handlers; Initialize copies those fields into the base
 * properties, and each writing run stores new feed timestamps back into the same parameters. Init
 * must run once to create the singleton and register it for monitor queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// This job creates the monitor for displaying the feeder data for the CaptureServerSyntheticPopulation info.
    /// </summary>
    public class FeederCaptureServerSyntheticPopulationJob : DictionaryDeltaFullFeederJob<int, FeederCaptureServerSyntheticPopulation>
    {
        #region Public Properties and Config Parameters

        /// <summary>
        /// Constant for the singleton of this job class
        /// </summary>
        public const string ClassName = "FeederCaptureServerSyntheticPopulationJob";

        // Parameters 
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
        /// <summary>
        /// Each parameter name embeds FeederJobType, so this one becomes
        /// LastFullFeedCaptureServerSyntheticPopulationUtc, which keeps its key apart from other
        /// feeder jobs' keys in a shared container.
        /// </summary>
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        // Config parameters
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        /// <summary>
        /// These static defaults apply until a registered parameter's OnSetValue handler overwrites
        /// them; Initialize then copies them onto the instance.
        /// </summary>
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        // Detailed Monitor description and Monitor Name
        public override string MonitorDescription => String.Format(CultureInfo.InvariantCulture,
                                "Displays either the {0} totals or a specific {0}'s detailed information  " +
                                "via the parameter 'id', provided that the process is not a feeder process.\n" +
                                "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                                "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                                            FeederJobType);

        /// <summary>
        /// Used as the monitor's query name; requests resolve single items through GetMonitorItem.
        /// </summary>
        public override string MonitorName => "capture-server-synthetic-population";

        #endregion

        #region Private Properties

        /// <summary>
        /// Declared after its uses above, which is allowed because a const is a compile-time value
        /// and does not depend on static initialization order.
        /// </summary>
        private const string FeederJobType = "CaptureServerSyntheticPopulation";
        /// <summary>
        /// The .gz suffix matches IsCompressed being set to true in the constructor.
        /// </summary>
        private const string FeederFileName = "feeder_capture_server_synthetic_population.dat.gz";
        /// <summary>
        /// Guards only singleton creation in Init; the lookup indexes are guarded by the base
        /// class's _lockDictionary instead.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Kept so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write values back by
        /// parameter name after a query run.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// Set by parameter handlers, then passed through ChangeDateLimits.Validate and copied to
        /// the base properties in Initialize when a connection is used.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        private static FeederCaptureServerSyntheticPopulationJob _instance;
        /// <summary>
        /// Stays null until Initialize fetches FeederMachineJob.Instance, so writing and file
        /// sending depend on Initialize having run.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        /// <summary>
        /// Key of this dictionary is SyntheticPopulationId, Values is CaptureServerMachines of this SyntheticPopulationId.
        /// </summary>
        private IDictionary<int, List<FeederCaptureServerSyntheticPopulation>> _dictionaryByPopulation;
        /// <summary>
        /// Key of this dictionary is MachineId, Values is one CaptureServerMachine of this MachineId.
        /// </summary>
        private IDictionary<int, FeederCaptureServerSyntheticPopulation> _dictionaryByMachine;
        #endregion

        #region Constructor and Initialization

        /// <summary>
        /// Protected so instances come only through Init, which enforces a single instance.
        /// </summary>
        protected FeederCaptureServerSyntheticPopulationJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Output is written compressed, consistent with the .gz file name.
            IsCompressed = true;
        }

        /// <summary>
        /// Stores the container statically for later write-backs, then registers parameters whose
        /// OnSetValue handlers keep the static fields in sync.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter param;
            // Non-host processes also get the schedule and resume-point parameters; a host
            // registers only the max-cached-metrics parameter below.
            if (!isHost)
            {
                // Every time this value is set, the below operation is invoked.
                param = new ConfigParameter(ParameterRunFreqSecDelta,
                                            ParameterRunFreqSecDeltaDescription,
                                            RunFreqSecDeltaLimits);
                // The handler reads the new value from the sender, so any later set of this
                // parameter updates the static field that Initialize reads.
                param.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                parameters.Add(param);

                // Every time this value is set, the below operation is invoked.
                param = new ConfigParameter(ParameterRunFreqSecFull,
                                            ParameterRunFreqSecFullDescription,
                                            RunFreqSecFullLimits);
                param.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                parameters.Add(param);

                // Every time this value is set, the below operation is invoked.
                param = new ConfigParameter(ParameterLastDeltaFeedUtc,
                                            ParameterLastDeltaFeedUtcDescription,
                                            DateTime.MinValue,
                                            ConfigParameter.InputTypes.TextBox);
                param.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(param);

                // Every time this value is set, the below operation is invoked.
                param = new ConfigParameter(ParameterLastFullFeedUtc,
                                            ParameterLastFullFeedUtcDescription,
                                            DateTime.MinValue,
                                            ConfigParameter.InputTypes.TextBox);
                param.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(param);

                // Every time this value is set, the below operation is invoked.
                param = new ConfigParameter(ParameterMaxChangeDatePrevUtc,
                                            ParameterMaxChangeDatePrevUtcDescription,
                                            DateTime.MinValue,
                                            ConfigParameter.InputTypes.TextBox);
                param.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(param);
            }

            // Every time this value is set, the below operation is invoked.
            param = new ConfigParameter(ParameterMaxCachedMetrics,
                                        ParameterMaxCachedMetricsDescription,
                                        MaxCachedMetricLimits);
            param.OnSetValue += (sender, e) => _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);
        }

        //Constructor must be protected - thus singleton enforced
        public static FeederCaptureServerSyntheticPopulationJob Init(bool useConnection)
        {
            // Convenience overload that passes false for useConnectionWithDictionary.
            return Init(useConnection, false);
        }

        public static FeederCaptureServerSyntheticPopulationJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lock)
            {
                // A second call throws even when called with different arguments, so each process
                // can create the job only once.
                if (_instance == null)
                {
                    _instance = new FeederCaptureServerSyntheticPopulationJob(useConnection, useConnectionWithDictionary);
                    // Registration makes the instance reachable by monitor queries by MonitorName.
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

        #region Public Methods
        /// <summary>
        /// Null until Init has succeeded.
        /// </summary>
        public static FeederCaptureServerSyntheticPopulationJob Instance => _instance;

        /// <summary>
        /// Returns the indexed list itself rather than a copy, sorted by Id; the result is null
        /// when no index has been built yet or the population id is absent.
        /// </summary>
        public IList<FeederCaptureServerSyntheticPopulation> GetCaptureServerMachines(int syntheticPopulationId)
        {
            lock (_lockDictionary)
            {
                if (_dictionaryByPopulation != null && _dictionaryByPopulation.TryGetValue(syntheticPopulationId, out var machines))
                {
                    return machines;
                }

                return null;
            }
        }

        /// <summary>
        /// Null when the index has not been built or the machine id is absent; if several records
        /// share a machine id, the last one indexed is returned.
        /// </summary>
        public FeederCaptureServerSyntheticPopulation GetFromMachineId(int machineId)
        {
            lock (_lockDictionary)
            {
                if (_dictionaryByMachine != null && _dictionaryByMachine.TryGetValue(machineId, out var value))
                {
                    return value;
                }

                return null;
            }
        }

        public override void SetDictionaryForUnitTest(Dictionary<int, FeederCaptureServerSyntheticPopulation> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            if (dictionary != null)
            {
                // Rebuilds both lookup indexes so tests see the same views a reader process gets
                // after loading files.
                RefreshDictionary();
            }
        }
        #endregion

        #region Protected and Private Methods
        // Abstract routine called in Run to load the config-parameters (thus before any change dates used by delta-feed)
        protected override void Initialize()
        {
            // Runs before any delta query, so the change dates and frequencies loaded here decide
            // the next query window.
            MaxCachedMetrics = _maxCachedMetricsStatic;
            if (UseConnection)
            {
                // Stored values are validated and written back to the statics before being copied,
                // so later runs start from the validated dates.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }
            // Fetched here rather than in the constructor, so the machine job only needs to exist
            // by the time the job runs.
            _feederMachineJob = FeederMachineJob.Instance;
            // Called last so the base sees the values assigned above.
            base.Initialize();
        }

        // Creates an empty header.
        // Thus, derived classes can expand upon this with more data
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(3);
        }

        // Flow control: handle host, feeder, or capture-server logic
        protected override bool DoWorkWriting()
        {
            // Don't write if we have don't have the machine-jobs or no valid machines
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                // Skips the base write and the file send entirely when validation fails.
                return false;
            }

            bool success = base.DoWorkWriting();
            if (success && _feederMachineJob != null)
            {
                // The file is sent only after a successful write, and only to capture servers.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.CaptureServers);
            }
            return success;
        }

        // Abstract routine implemented to query the database for the object type and update the dictionary internals (thus doesn't have to deal with change-dates)
        protected override void DoWorkWritingQuery()
        {
            // Captured once so the query filter, the deletion lookup and the timestamp update all
            // use the same mode.
            bool isDelta = CurrentIsDelta;
            ILogger l = Log;
            LoggerTimer timer = new LoggerTimer(l, "(" + (isDelta ? "delta" : "full") + ")");
            IDbConnection connection = Connection;
            IHawkDataContext dataContext = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            IQueryable<CaptureServerSyntheticPopulation> capSynPops = dataContext.CaptureServerSyntheticPopulation;
            FeederCaptureServerSyntheticPopulation fcc;
            IQueryable<CaptureServerSyntheticPopulation> capSynPopIter;
            // The upper bound reaches past the start time; for example, a start of 10:00:00 with a
            // 60-second buffer takes rows changed before 10:01:00.
            DateTime utcQueryNow = timer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime maxChangeDate = DateTime.MinValue;
            DateTime maxChangeDatePrev = MaxChangeDatePrevUtc;
            DateTime latestDeletedDate = DateTime.MinValue;
            List<long> removeObjects = null;
            bool shouldUpdate = false;
            // The lower bound steps back from the stored resume point, so with 09:55:00 and a
            // 30-second buffer the query starts at 09:54:30 and re-reads overlapping rows.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFeedBackwardsBufferSec);
            if (isDelta)
            {
                // The delta window is half-open, from maxChangeDatePrevUtcPlusBuffer up to but not
                // including utcQueryNow, and rows of any status are taken.
                capSynPopIter = capSynPops.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryNow);
            }
            else
            {
                // A full run takes only active rows and ignores change dates.
                capSynPopIter = capSynPops.Where(c => c.StatusTypeId == (int)AvailableStatusType.Active);
            }
            foreach (CaptureServerSyntheticPopulation capSynPop in capSynPopIter)
            {
                // Delta Job
                if (isDelta)
                {
                    // Set only when the delta window returned at least one row; deletions alone
                    // leave it false.
                    shouldUpdate = true;
                }
                // Full Job or with some new change-log
                fcc = new FeederCaptureServerSyntheticPopulation(capSynPop);
                // Each row is passed to the base collection's Add; maxChangeDate tracks the newest
                // ChangeDate among the rows and stays MinValue when none are returned.
                Add(fcc);
                if (fcc.ChangeDate > maxChangeDate)
                {
                    maxChangeDate = fcc.ChangeDate;
                }
            }

            if (isDelta)
            {
                // Deleted ids come from the change log for the same window; each is added as an
                // object built from its id alone.
                removeObjects = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryNow, AvailableObjectType.CaptureServerSyntheticPopulation, connection, l, ref latestDeletedDate);
                if (removeObjects != null)
                {
                    foreach (long removeObject in removeObjects)
                    {
                        fcc = new FeederCaptureServerSyntheticPopulation((int)removeObject);
                        Add(fcc);
                    }
                }
            }
            // Timestamps advance only when items exist and the run was full or a delta that found
            // changed rows.
            if (0 < CountList && (!isDelta || shouldUpdate))
            {
                // MinValue means no row carried a change date newer than MinValue, so the resume
                // point is left unchanged.
                if (!maxChangeDate.Equals(DateTime.MinValue))
                {
                    // Update the max of (current MaxChangeDatePrev and maxChangeDate)
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, maxChangeDate));
                }
                // Records CurrentFeedTimeUtc under the delta or full parameter, depending on the
                // run type.
                UpdateLastFeedUtc(isDelta);

                // Reports the number of items handled on the log timer before it stops.
                timer.Counter = CountList;
            }
            timer.Stop();
        }

        // Flow control: handle host, feeder, or capture-server logic
        protected override bool DoWorkReading()
        {
            // Evaluated before base.DoWorkReading, so the check reflects the full or delta files
            // pending when the call began.
            bool shouldRefreshDictionary = NewWorkingFullFile != null || ListNewWorkingDeltaFiles.Count > 0;
            bool ret = base.DoWorkReading();
            // Only processes without a connection rebuild the indexes, and only when new files
            // were pending and the base read succeeded.
            if (shouldRefreshDictionary && ret && !UseConnection)
            {
                RefreshDictionary();
            }
            return ret;
        }

        /// <summary>
        /// The base class reads change dates through this method, using the record's own
        /// ChangeDate.
        /// </summary>
        protected override DateTime GetChangeDate(FeederCaptureServerSyntheticPopulation value)
        {
            return value.ChangeDate;
        }

        protected override object GetMonitorItem(long id)
        {
            // Monitor ids arrive as long and are narrowed to int to match the dictionary key.
            return this[(int)id];
        }

        /// <summary>
        /// The lock is held for the whole rebuild, so lookups taking the same lock never see a
        /// half-filled index.
        /// </summary>
        private void RefreshDictionary()
        {
            lock (_lockDictionary)
            {
                _dictionaryByPopulation = new Dictionary<int, List<FeederCaptureServerSyntheticPopulation>>();
                // Sized from the base dictionary, which holds at most one entry per record.
                _dictionaryByMachine = new Dictionary<int, FeederCaptureServerSyntheticPopulation>(_dictionary.Count);

                List<FeederCaptureServerSyntheticPopulation> allMachines;
                int synPopId;
                foreach (var client in _dictionary.Values)
                {
                    synPopId = client.SyntheticPopulationId;
                    // Creates the population list the first time a population id is seen.
                    if (!_dictionaryByPopulation.TryGetValue(synPopId, out allMachines))
                    {
                        allMachines = new List<FeederCaptureServerSyntheticPopulation>();
                        _dictionaryByPopulation.Add(synPopId, allMachines);
                    }
                    allMachines.Add(client);

                    // The indexer overwrites, so a repeated MachineId keeps the last record while
                    // every record stays in its population list.
                    _dictionaryByMachine[client.MachineId] = client;
                }

                foreach (var machines in _dictionaryByPopulation.Values)
                {
                    // Sorts each population's machines by ascending Id, giving callers a stable
                    // order.
                    machines.Sort((record1, record2) => record1.Id.CompareTo(record2.Id));
                }
            }
        }

        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                // Setting the value also runs the handler registered in AddParameters, which
                // updates _lastDeltaFeedUtcStatic.
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            // Updates both the live base property and the stored parameter; the parameter's
            // handler also refreshes _maxChangeDatePrevUtcStatic.
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
        #endregion
    }
}
