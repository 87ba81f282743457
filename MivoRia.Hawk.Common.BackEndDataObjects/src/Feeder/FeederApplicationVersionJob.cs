/*
 * Reads application-version rows from the database, keeps them in a dictionary keyed by int id,
 * writes them to a gzip feeder file and sends that file to schedule servers; processes that read
 * the file rebuild a cache of version lists per application type. A delta run queries a
 * change-date window and adds ids from the change log's deleted objects. A full run takes only
 * rows with StatusTypeId 0. Static fields mirror config parameters through OnSetValue handlers,
 * and Initialize copies them into the base job's properties. Call AddParameters before a write
 * run, because the run stores its timestamps through the saved container; Init may be called only
 * once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using static MivoRia.Common.Core.Configuration.ConfigParameter;
using static MivoRia.Common.Server.Feeder.DeltaFullFeederJob;
using static MivoRia.Common.Server.Feeder.FeederJob;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Singleton feeder job for application versions; after each read it also builds a system-wide
    /// version cache and a per-node version cache from the loaded entries.
    /// </summary>
    public class FeederApplicationVersionJob : DictionaryDeltaFullFeederJob<int, FeederApplicationVersion>
    {
        #region Fields

        /// <summary>
        /// Name passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = "FeederApplicationVersionJob";

        /// <summary>
        /// Every parameter name and description below is built from this value, so changing it
        /// renames the stored configuration keys.
        /// </summary>
        private const string FeederJobType = "ApplicationVersion";
        /// <summary>
        /// Name of the compressed file that the base job writes and reads; DoWorkWriting sends this
        /// file to the servers.
        /// </summary>
        private const string FeederFileName = "feeder_application_version.dat.gz";

        /// <summary>
        /// For example, this resolves to "LastDeltaFeedApplicationVersionUtc", the key that
        /// UpdateLastFeedUtc writes after a delta run.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        /// <summary>
        /// Key of the persisted bookmark from which the next delta query starts, minus the
        /// backwards buffer.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// Guards only singleton creation in Init.
        /// </summary>
        private static object _lockApplicationVersionJob = new object();
        /// <summary>
        /// Guards the pair of cache references, so monitor output and
        /// GetDictionaryApplicationTypeVersionsConfigCache never read them while
        /// UpdateApplicationTypeVersionsConfigCache is swapping them.
        /// </summary>
        private static object _lockMonitorVersionsConfigCache = new object();

        /// <summary>
        /// Container saved by AddParameters; UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index
        /// into it, so it must be set before a write query records its results.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        private static FeederApplicationVersionJob _instance;
        /// <summary>
        /// Static copies kept current by the OnSetValue handlers in AddParameters; Initialize
        /// copies them onto the instance.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;
        /// <summary>
        /// Starts at DateTime.MinValue until a parameter value is set; Initialize passes it through
        /// ChangeDateLimits.Validate before use.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Taken from FeederMachineJob.Instance in Initialize; it validates a writing run and
        /// distributes the written file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;
        /// <summary>
        /// Node id maps to application type, which maps to version data; only SyntheticNode entries
        /// with a positive ObjectId land here, and the field is null when there are none.
        /// </summary>
        private Dictionary<int, Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>> _dictionaryApplicationTypeVersionConfigByNode;
        /// <summary>
        /// Versions from IlsComponent entries, grouped by application type; null when there are
        /// none.
        /// </summary>
        private Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> _dictionaryApplicationTypeVersionConfigBySystem;

        #endregion Fields

        #region Properties

        public static FeederApplicationVersionJob Instance
        {
            get { return _instance; }
        }

        public static int MaxAgeSec { get; private set; }

        /// <summary>
        /// The {0} placeholder is filled with FeederJobType, so the text names
        /// "ApplicationVersion".
        /// </summary>
        public override string MonitorDescription
        {
            get { return String.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType); }
        }

        public override string MonitorName
        {
            get { return "application-version"; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Only forwards the connection flags and the fixed feeder file name to the base job.
        /// </summary>
        public FeederApplicationVersionJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// With isHost true, only the max-cached-metrics parameter is registered; otherwise the run
        /// frequencies and three hidden timestamps are registered as well. Each handler writes its
        /// static mirror whenever the parameter value is set.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter parameter;

            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                // Hidden timestamp parameters default to DateTime.MinValue, so a first delta run
                // starts from the earliest date.
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, InputTypes.Hidden);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, InputTypes.Hidden);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, InputTypes.Hidden);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);
            }

            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            parameter.OnSetValue += delegate (object sender, EventArgs e) { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);
        }

        /// <summary>
        /// Same as the two-flag overload, with useConnectionWithDictionary set to false.
        /// </summary>
        public static FeederApplicationVersionJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates the instance and registers it with MonitorQuerySingleton so the monitor can
        /// query it; a second call throws instead of returning the existing instance.
        /// </summary>
        public static FeederApplicationVersionJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockApplicationVersionJob)
            {
                if (_instance == null)
                {
                    _instance = new FeederApplicationVersionJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }

                return _instance;
            }
        }

        /// <summary>
        /// Groups one entry into the dictionary by application type and creates the version
        /// container the first time a type appears. For example, two entries of the same type and
        /// one of another type give two keys, one holding two versions.
        /// </summary>
        private static void Add(
            Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> dictionaryAppTypeVersions,
            FeederApplicationVersion applicationVersion)
        {
            AvailableApplicationType appType = applicationVersion.ApplicationType;
            SyntheticNodeConfigurationApplicationTypeVersionsData serverApplicationTypeVersion = null;

            if (!dictionaryAppTypeVersions.TryGetValue(appType, out serverApplicationTypeVersion))
            {
                serverApplicationTypeVersion = new SyntheticNodeConfigurationApplicationTypeVersionsData();
                dictionaryAppTypeVersions.Add(appType, serverApplicationTypeVersion);
            }

            serverApplicationTypeVersion.Add(applicationVersion.ApplicationVersionType, applicationVersion.VersionName);
        }

        /// <summary>
        /// Writes a two-column HTML table of application type and rendered configuration; writes
        /// nothing for a null or empty dictionary and skips null values.
        /// </summary>
        private static void GetMonitorContentKeyValueRecordsByAppTypeVersions(
            HtmlWriter w,
            Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> dictionaryAppTypeVersions)
        {
            int countAppTypeVersion = dictionaryAppTypeVersions?.Count() ?? 0;

            if (countAppTypeVersion == 0)
            {
                return;
            }

            w.Table()
                .Tr()
                .Th("Application-Type")
                .Th("Configuration")
               .TrEnd();

            foreach (var pair in dictionaryAppTypeVersions)
            {
                SyntheticNodeConfigurationApplicationTypeVersionsData configTypeVersionsData = pair.Value;

                if (configTypeVersionsData == null)
                {
                    continue;
                }

                w.Tr()
                    .Td((object)pair.Key)
                    .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(MonitorFormat.Html, configTypeVersionsData))
                   .TrEnd();
            }

            w.TableEnd();
        }

        /// <summary>
        /// Sorts and then reverses each type's versions in place, and returns the total number of
        /// versions; for example, types holding 3 and 2 versions return 5.
        /// </summary>
        private static int Prepare(Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> dictionaryAppTypeVersions)
        {
            int countVersions = 0;

            foreach (var pair in dictionaryAppTypeVersions)
            {
                SyntheticNodeConfigurationApplicationTypeVersionsData serverApplicationTypeVersion = pair.Value;

                serverApplicationTypeVersion.SortAndReverseVersions();

                countVersions += serverApplicationTypeVersion.Count;
            }

            return countVersions;
        }

        /// <summary>
        /// Header version number 2 is passed to the delta/full file header.
        /// </summary>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(2);
        }

        /// <summary>
        /// The cache is rebuilt only when the base read returns true; otherwise the previous cache
        /// stays.
        /// </summary>
        protected override bool DoWorkReading()
        {
            bool didFileWrite = base.DoWorkReading();

            if (didFileWrite)
            {
                UpdateApplicationTypeVersionsConfigCache();
            }

            return didFileWrite;
        }

        /// <summary>
        /// Validation comes first so that an invalid job writes nothing. The file is sent only if
        /// it was written and a machine job exists.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            bool didFileWrite = base.DoWorkWriting();

            if (didFileWrite && _feederMachineJob != null)
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.ScheduleServers);
            }

            return didFileWrite;
        }

        /// <summary>
        /// Builds the query for the run type, adds each row, and tracks the highest ChangeDate. On
        /// delta runs it also adds change-log deletions, then advances the stored bookmarks.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            bool isDelta = CurrentIsDelta;
            ILogger log = Log;
            LoggerTimer timer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");
            IDbConnection conn = Connection;

            // A data context over the job's connection; the second argument is 300.
            IHawkDataContext entities = FeederUtilityEF.GetHawkDataContextEF(conn, 300);
            IQueryable<ApplicationVersion> applicationVersions = entities.ApplicationVersion;
            FeederApplicationVersion data;
            IQueryable<ApplicationVersion> queryApplicationVersions;

            DateTime utcQueryStart = timer.UtcStartTime;
            // The upper bound reaches DeltaFeedFutureBufferSec seconds past the timer start.
            DateTime utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime maxChangeDatePrev = DateTime.MinValue;
            DateTime maxChangeDatePrevCurrent = MaxChangeDatePrevUtc;
            DateTime dateTimeChangeLogNoDeleteBefore = DateTime.MinValue;
            List<long> deletedObjectList = null;
            bool didQueryHaveAny = false;

            // The lower bound is moved back by DeltaFeedBackwardsBufferSec, so rows near the last
            // bookmark are read again. For example, a bookmark of 10:00:00 with a 60-second buffer
            // starts at 09:59:00.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevCurrent.AddSeconds(-DeltaFeedBackwardsBufferSec);

            if (isDelta)
            {
                queryApplicationVersions = applicationVersions.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else
            {
                // A full run ignores change dates and takes every row whose StatusTypeId is 0.
                queryApplicationVersions = applicationVersions.Where(c => c.StatusTypeId == 0);
            }

            // The query runs when it is enumerated; each entity is wrapped and handed to the base
            // Add.
            foreach (ApplicationVersion entity in queryApplicationVersions)
            {
                // Only rows returned by the delta query set this flag; change-log deletions below
                // do not.
                if (isDelta)
                {
                    didQueryHaveAny = true;
                }

                data = new FeederApplicationVersion(entity);
                Add(data);

                if (data.ChangeDate > maxChangeDatePrev)
                {
                    maxChangeDatePrev = data.ChangeDate;
                }
            }

            if (isDelta)
            {
                // Looks up ids of application versions deleted within the same buffered window.
                deletedObjectList = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer,
                    utcQueryEnd,
                    AvailableObjectType.AvailableApplicationVersion,
                    conn,
                    log,
                    ref dateTimeChangeLogNoDeleteBefore,
                    true);

                if (deletedObjectList != null)
                {
                    foreach (long deletedObjectTypeId in deletedObjectList)
                    {
                        int id = (int)(deletedObjectTypeId);

                        // Each deleted id becomes an entry built from the id alone and goes
                        // through the same Add as queried rows.
                        data = new FeederApplicationVersion(id);
                        Add(data);
                    }
                }
            }

            int countListCurrent = CountList;

            // Bookmarks move only when CountList is nonzero and, for a delta, the query itself
            // returned rows; a delta that found only deletions leaves them unchanged.
            if (0 < countListCurrent && (!isDelta || didQueryHaveAny))
            {
                // maxChangeDatePrev stays MinValue when no row was enumerated, and then the
                // bookmark is not touched.
                if (maxChangeDatePrev != DateTime.MinValue)
                {
                    // The bookmark is capped at the query start, because the future buffer can
                    // admit later-dated rows. For example, a start of 12:00:00 and a highest row
                    // of 12:00:20 store 12:00:00.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDatePrev));
                }

                UpdateLastFeedUtc(isDelta);

                timer.Counter = countListCurrent;
            }

            timer.Stop();
        }

        protected override DateTime GetChangeDate(FeederApplicationVersion value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// The monitor passes a long id; it is cast to the int key of the indexer.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }

        /// <summary>
        /// Appends the base records, then the system cache and the per-node caches, all read under
        /// the cache lock so both references belong to one build.
        /// </summary>
        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            HtmlWriter w = new HtmlWriter();

            w.Append(base.GetMonitorContentKeyValueRecords(format));

            lock (_lockMonitorVersionsConfigCache)
            {
                int count = _dictionaryApplicationTypeVersionConfigBySystem?.Count() ?? 0;

                if (0 < count)
                {
                    w.Tr()
                        .Td(string.Format("Current-Application-Type-Versions (SYSTEM) [{0:n0}]", count)).Td();

                    GetMonitorContentKeyValueRecordsByAppTypeVersions(w, _dictionaryApplicationTypeVersionConfigBySystem);

                    w.TdEnd()
                       .TrEnd();
                }

                count = _dictionaryApplicationTypeVersionConfigByNode?.Count() ?? 0;

                if (0 < count)
                {
                    w.Tr()
                        .Td(string.Format("Current-Application-Type-Versions (NODE) [{0:n0}]", count)).Td()
                        .Table()
                        .Tr()
                        .Th("Node-ID")
                        .Th("Application-Type-Versions")
                       .TrEnd();

                    // Node ids are sorted so the monitor lists nodes in ascending order.
                    List<int> nodeIds = _dictionaryApplicationTypeVersionConfigByNode.Keys.ToList();

                    nodeIds.Sort();

                    foreach (int nodeId in nodeIds)
                    {
                        var appTypeVersions = _dictionaryApplicationTypeVersionConfigByNode[nodeId];
                        int countAppTypeVersions = appTypeVersions?.Count() ?? 0;

                        // A node whose dictionary is null or empty gets no row.
                        if (countAppTypeVersions == 0)
                        {
                            continue;
                        }

                        // The node id is rendered as a link to that node in
                        // FeederSyntheticLocationJob's monitor, followed by its application-type
                        // count.
                        w.Tr()
                            .Td(string.Format("{0} [{1}]", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, nodeId, null), countAppTypeVersions)).Td();

                        GetMonitorContentKeyValueRecordsByAppTypeVersions(w, appTypeVersions);

                        w.TdEnd()
                           .TrEnd();
                    }

                    w.TableEnd()
                       .TdEnd()
                       .TrEnd();
                }
            }

            return w.ToString();
        }

        /// <summary>
        /// Copies the static parameter mirrors onto the instance before base initialization runs.
        /// Timestamps and run frequencies are applied only when the job uses a connection, and each
        /// timestamp passes through ChangeDateLimits.Validate first.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        /// <summary>
        /// Loading a test dictionary also rebuilds the version cache, just as a file read does.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederApplicationVersion> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            UpdateApplicationTypeVersionsConfigCache();
        }

        /// <summary>
        /// Builds new dictionaries while holding _lockDictionary and prepares them outside any
        /// lock, then swaps both references under the cache lock, so readers see either the old
        /// pair or the new one. Returns early when no dictionary is loaded.
        /// </summary>
        private void UpdateApplicationTypeVersionsConfigCache()
        {
            if (_dictionary == null)
            {
                return;
            }

            LoggerTimer timer = new LoggerTimer(Log);
            Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> bySystem = new Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>();
            Dictionary<int, Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>> byNode = new Dictionary<int, Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>>();

            lock (_lockDictionary)
            {
                foreach (FeederApplicationVersion appVersion in _dictionary.Values)
                {
                    int appObjectId;
                    Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> appTypeVersions;
                    // IlsComponent entries go to the system cache and SyntheticNode entries to the
                    // node cache; any other object type is ignored.
                    AvailableObjectType objectType = (AvailableObjectType)appVersion.ObjectTypeId;

                    switch (objectType)
                    {
                        case AvailableObjectType.IlsComponent:
                            // The timer counter counts only entries that reach a cache.
                            timer.Counter += 1;
                            Add(bySystem, appVersion);

                            break;
                        case AvailableObjectType.SyntheticNode:
                            // A null ObjectId becomes 0 and fails the positive check, so the entry
                            // is not cached.
                            appObjectId = appVersion.ObjectId ?? 0;

                            if (0 < appObjectId)
                            {
                                timer.Counter += 1;

                                if (!byNode.TryGetValue(appObjectId, out appTypeVersions))
                                {
                                    appTypeVersions = new Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>();
                                    byNode.Add(appObjectId, appTypeVersions);
                                }

                                Add(appTypeVersions, appVersion);
                            }

                            break;
                    }
                }
            }

            int nodeCount = byNode.Count();
            int systemCount = bySystem.Count();
            int nodeVersions = 0;
            int systemVersions = 0;

            bool hasNodeConfig = 0 < nodeCount;
            bool hasSystemConfig = 0 < systemCount;

            // Versions are sorted and reversed before publishing, so readers never see an unsorted
            // list.
            if (hasSystemConfig)
            {
                systemVersions = Prepare(bySystem);
            }

            if (hasNodeConfig)
            {
                foreach (var pair in byNode)
                {
                    nodeVersions += Prepare(pair.Value);
                }
            }

            lock (_lockMonitorVersionsConfigCache)
            {
                // An empty result is stored as null, which the readers treat as having no data.
                _dictionaryApplicationTypeVersionConfigBySystem = hasSystemConfig ? bySystem : null;
                _dictionaryApplicationTypeVersionConfigByNode = hasNodeConfig ? byNode : null;
            }

            // Logged with the timer, for example "SYSTEM: count=2; versions=5; NODE:  count=1;
            // versions=3".
            timer.Suffix = string.Format("SYSTEM: count={0:n0}; versions={1:n0}; NODE:  count={2:n0}; versions={3:n0}", systemCount, systemVersions, nodeCount, nodeVersions);
            timer.Stop();
        }

        /// <summary>
        /// Returns a new dictionary seeded from the system cache; for the given node, its entries
        /// override system entries of the same application type. Example: system {A: v1} and node
        /// {A: v2, B: v3} give {A: v2, B: v3}. Returns null when neither applies. Values are shared
        /// with the cache, not copied.
        /// </summary>
        public Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> GetDictionaryApplicationTypeVersionsConfigCache(int? nodeId = null)
        {
            Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> application = null;
            Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> node = null;

            lock (_lockMonitorVersionsConfigCache)
            {
                if (_dictionaryApplicationTypeVersionConfigBySystem != null)
                {
                    application = new Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>(_dictionaryApplicationTypeVersionConfigBySystem);
                }

                // A null nodeId, a null node cache or an unknown node id leaves the system copy as
                // the result.
                if (nodeId != null && (_dictionaryApplicationTypeVersionConfigByNode?.TryGetValue((int)nodeId, out node) ?? false))
                {
                    if (application == null)
                    {
                        application = new Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>(node);
                    }
                    else
                    {
                        foreach (var pair in node)
                        {
                            application[pair.Key] = pair.Value;
                        }
                    }
                }
            }

            return application;
        }

        /// <summary>
        /// Saves CurrentFeedTimeUtc under the delta or full timestamp key, depending on the run
        /// type.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;

                return;
            }

            _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Sets the instance bookmark used by the next delta query, and also stores it in the
        /// parameter container.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        #endregion Methods
    }
}
