/*
 * Keeps an in-memory dictionary of content zones keyed by id and fills it in one of two ways. On a
 * database-connected feeder, DoWork runs the inherited delta/full cycle: DoWorkWritingQuery reads
 * changed or live zones, deleted ids and their rules, then DoWorkWriting writes the feeder file
 * and pushes it to server groups. Readers of that file build compressed JSON, MessagePack-named
 * and ProtoBuf payloads of the active zones in DoWorkReadingHelper and serve them through
 * GetLatestDownloadData. A synthetic node skips the database: it loads the newest JSON download
 * from disk at Initialize and then polls a schedule server over HTTP in DownloadLatest.
 * AddParameters must run before Init and Initialize, because the static values it keeps up to date
 * are copied onto the singleton only inside Initialize.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;

    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Log;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Common.Server.Feeder;
    using MivoRia.Hawk.Common.BackEndDataObjects.DataContract.Feeder;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
    using MivoRia.Hawk.Common.DataObjectsEF;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    using ProtoBuf;

    /// <summary>
    /// Singleton feeder job keyed by content-zone id. The dictionary, list and their lock
    /// (_dictionary, _list, _lockDictionary) are inherited, and the delta/full scheduling around
    /// the overrides below comes from the base class.
    /// </summary>
    public class FeederContentZoneJob : DictionaryDeltaFullFeederJob<int, FeederContentZone>
    {
        #region Constants and Fields

        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = @"FeederContentZoneJob";

        /// <summary>
        /// Substituted into every parameter name and description below, so the delta frequency
        /// parameter is named "RunFreqSecDeltaContentZone".
        /// </summary>
        private const string FeederJobType = @"ContentZone";

        /// <summary>
        /// Name of the feeder file the base class writes and reads; the constructor sets
        /// IsCompressed to match the .gz suffix.
        /// </summary>
        private const string FeederFileName = @"feeder_content_zone.dat.gz";

        /// <summary>
        /// Per-format download file names; {0} receives DateTimeUtility.GetString of the newest
        /// change date, so each content state gets its own file.
        /// </summary>
        private const string MostRecentDownloadedFileNameJsonFormat = @"feeder_content_zone_{0}.json.gz";
        private const string MostRecentDownloadedFileNameMessagePackFormat = @"feeder_content_zone_{0}.msgpack.gz";
        private const string MostRecentDownloadedFileNameProtoBufFormat = @"feeder_content_zone_{0}.protobuf.gz";

        /// <summary>
        /// Wildcard forms of the three names, with one '?' per character of the date text;
        /// ClearOldDownloadFiles and ReadMostRecentDownloadFile use them to find every dated file
        /// of one format.
        /// </summary>
        private const string MostRecentDownloadedFileNameJsonSearch = @"feeder_content_zone_?????????????????.json.gz";
        private const string MostRecentDownloadedFileNameMessagePackSearch = @"feeder_content_zone_?????????????????.msgpack.gz";
        private const string MostRecentDownloadedFileNameProtoBufSearch = @"feeder_content_zone_?????????????????.protobuf.gz";

        /// <summary>
        /// Parameter names and descriptions are built once, when the type is first used; the Utc
        /// date values they name are written back by UpdateLastFeedUtc and
        /// UpdateMaxChangeDatePrevUtc.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, @"LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(
            CultureInfo.InvariantCulture,
            @"Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.",
            FeederJobType);

        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, @"LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(
            CultureInfo.InvariantCulture,
            @"Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.",
            FeederJobType);

        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, @"MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(
            CultureInfo.InvariantCulture,
            @"Specifies the max-#-of-cached {0} feeder-metric items.",
            FeederJobType);

        /// <summary>
        /// The delta query resumes from the value stored under this name, less a backwards buffer,
        /// so it must survive restarts through the parameter container.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, @"MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(
            CultureInfo.InvariantCulture,
            @"Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.",
            FeederJobType);

        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, @"RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(
            CultureInfo.InvariantCulture,
            @"Specifies the frequency for running the delta feed for the {0}.",
            FeederJobType);

        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, @"RunFreqSecFull{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecFullDescription = string.Format(
            CultureInfo.InvariantCulture,
            @"Specifies the frequency for running the full feed for the {0}.",
            FeederJobType);

        /// <summary>
        /// Static copies kept current by the OnSetValue handlers from AddParameters; Initialize
        /// copies them onto the instance, so a value changed after Initialize does not reach these
        /// instance properties.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;

        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Container saved by AddParameters. The two Update methods index it by name, and the three
        /// date parameters are registered only when AddParameters ran with isHost false.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        private static DateTime _lastDeltaFeedUtcStatic;

        private static DateTime _lastFullFeedUtcStatic;

        /// <summary>
        /// Guards singleton creation in Init and the three cached payload arrays, which are always
        /// swapped together under it.
        /// </summary>
        private static readonly object _lockContentZone = new object();

        private static DateTime _maxChangeDatePrevUtcStatic;

        private static FeederContentZoneJob _instance;

        /// <summary>
        /// When true on a process without a database connection, DoWorkReading also builds the
        /// download payloads and writes them to disk.
        /// </summary>
        private bool _createJsonFileAfterReading = true;

        /// <summary>
        /// Chooses the HTTP download path in DoWork and Initialize; only when it is set is _winHttp
        /// created.
        /// </summary>
        private bool _isSyntheticNode;

        /// <summary>
        /// Compressed payloads of the active zones in three formats, handed out as-is by
        /// GetLatestDownloadData.
        /// </summary>
        private byte[] _mostRecentDownloadedFileDataJson;

        private byte[] _mostRecentDownloadedFileDataMessagePack;

        private byte[] _mostRecentDownloadedFileDataProtoBuf;

        /// <summary>
        /// Newest change date among active zones, set only on non-synthetic readers;
        /// GetLatestDownloadData compares a caller's date against it.
        /// </summary>
        private DateTime _maxChangeDatePrevUtcActive;

        /// <summary>
        /// Assigned only when UseConnection is set; while it is null, DoWorkWriting writes the file
        /// but sends it nowhere.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        /// <summary>
        /// HTTP client used by DownloadLatest; it exists only for a synthetic node, which is also
        /// the only case in which DoWork calls DownloadLatest.
        /// </summary>
        private WinHttp _winHttp;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Protected so instances come only from Init; useConnection and
        /// useConnectionWithDictionary go to the base class unchanged.
        /// </summary>
        protected FeederContentZoneJob(bool useConnection, bool useConnectionWithDictionary, bool isSyntheticNode)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            this._isSyntheticNode = isSyntheticNode;

            if (this._isSyntheticNode)
            {
                this._winHttp = new WinHttp();
            }
            this.IsCompressed = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Null until Init succeeds.
        /// </summary>
        public static FeederContentZoneJob Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Exposes the same lock that guards the cached payloads, so outside code can coordinate
        /// with GetLatestDownloadData and DoWorkReadingHelper.
        /// </summary>
        public static object LockContentZone
        {
            get
            {
                return _lockContentZone;
            }
        }
        public bool CreateJsonFileAfterReading
        {
            get { return this._createJsonFileAfterReading; }

            set { this._createJsonFileAfterReading = value; }
        }

        /// <summary>
        /// Returns the live list reference; the lock only covers reading the field, so enumeration
        /// later happens outside it and can meet a list replaced by UpdateMostRecentDownloadData.
        /// </summary>
        public IList<FeederContentZone> List
        {
            get
            {
                lock (_lockDictionary)
                {
                    return this._list;
                }
            }
        }

        /// <summary>
        /// Unlike List, this builds a new list from the dictionary values while the lock is held,
        /// so callers get a snapshot.
        /// </summary>
        public IList<FeederContentZone> ListZones
        {
            get
            {
                lock (_lockDictionary)
                {
                    return this._dictionary.Values.ToList();
                }
            }
        }
        /// <summary>
        /// Help text shown by the monitor framework this job registers with in Init.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                return
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\n" +
                        "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                        "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                        FeederJobType);
            }
        }

        public override string MonitorName
        {
            get
            {
                return @"content-zone";
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Registers configuration parameters and wires each OnSetValue handler to its static
        /// field. A host (isHost true) registers only the cached-metrics limit; otherwise the
        /// frequencies and the three Utc dates are added too. The container is stored for later
        /// writes.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter param;

            if (false == isHost)
            {
                param = new ConfigParameter(
                    ParameterRunFreqSecDelta,
                    ParameterRunFreqSecDeltaDescription,
                    RunFreqSecDeltaLimits);
                param.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                parameters.Add(param);

                param = new ConfigParameter(
                    ParameterRunFreqSecFull,
                    ParameterRunFreqSecFullDescription,
                    RunFreqSecFullLimits);
                param.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                parameters.Add(param);

                param = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeText);
                param.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(param);

                param = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeText);
                param.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(param);

                param = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeText);
                param.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(param);
            }

            param = new ConfigParameter(
                ParameterMaxCachedMetrics,
                ParameterMaxCachedMetricsDescription,
                MaxCachedMetricLimits);
            param.OnSetValue += (sender, e) => _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);
        }

        /// <summary>
        /// Shorthand for a job without a dictionary connection that is not a synthetic node.
        /// </summary>
        public static FeederContentZoneJob Init(bool useConnection)
        {
            return Init(useConnection, false, false);
        }

        /// <summary>
        /// Creates the singleton under the lock and registers it for monitor queries; a second call
        /// throws, even with the same arguments.
        /// </summary>
        public static FeederContentZoneJob Init(bool useConnection, bool useConnectionWithDictionary, bool isSyntheticNode)
        {
            lock (_lockContentZone)
            {
                if (null == _instance)
                {
                    _instance = new FeederContentZoneJob(useConnection, useConnectionWithDictionary, isSyntheticNode);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        /// <summary>
        /// Builds the full path in the input directory for a payload file of the given change date;
        /// the three format helpers differ only in the suffix.
        /// </summary>
        public static string GetMostRecentDownloadedFileNameJson(DateTime date)
        {
            return GetMostRecentDownloadedFile(date, MostRecentDownloadedFileNameJsonFormat);
        }
        public static string GetMostRecentDownloadedFileNameMessagePack(DateTime date)
        {
            return GetMostRecentDownloadedFile(date, MostRecentDownloadedFileNameMessagePackFormat);
        }
        public static string GetMostRecentDownloadedFileNameProtoBuf(DateTime date)
        {
            return GetMostRecentDownloadedFile(date, MostRecentDownloadedFileNameProtoBufFormat);
        }
        public static string GetMostRecentDownloadedFile(DateTime date, string fileNameFormat)
        {
            return FileUtility.ConcatenateDirectoryAndFile(
                FileUtility.DirectoryInput,
                string.Format(CultureInfo.InvariantCulture, fileNameFormat, DateTimeUtility.GetString(date)));
        }

        /// <summary>
        /// Fills listContentZoneIds with the ids of zones whose IsMatch accepts the request. If the
        /// list is non-empty and nothing matched, a single 0 is added, so a null or empty list
        /// gives an empty result and a non-empty list gives at least one entry. The loop also stops
        /// once watchTimeout is no longer running; when that happens before any match, the result
        /// is [0]. For example, 3 zones with no match gives [0].
        /// </summary>
        public static void ValidateContentZoneIds(
            IList<FeederContentZone> list,
            IList<int> listContentZoneIds,
            Uri uri, IPAddress address,
            Uri uriParent, IPAddress addressParent,
            int divisionId,
            StopWatch watchTimeout)
        {
            listContentZoneIds.Clear();

            FeederContentZone czone;
            var czonesTotal = list != null ? list.Count : 0;

            if (0 < czonesTotal)
            {
                for (var i = 0; (i < czonesTotal) && (null == watchTimeout || watchTimeout.IsRunning()); i++)
                {
                    czone = list[i];

                    if (czone.IsMatch(uri, address, uriParent, addressParent, divisionId, watchTimeout))
                    {
                        listContentZoneIds.Add(czone.Id);
                    }
                }

                if (0 == listContentZoneIds.Count)
                {
                    listContentZoneIds.Add(0);
                }
            }
        }
        /// <summary>
        /// A database feeder runs the inherited delta/full cycle; a synthetic node only pulls its
        /// copy from the schedule server, and that download's success becomes the result.
        /// </summary>
        public override bool DoWork()
        {
            var result = true;
            if (false == this._isSyntheticNode)
            {
                // download zone content-rules
                result = base.DoWork();
            }
            else
            {
                // download from scheduleserver my content-zone copy
                result = DownloadLatest();
            }
            return result;
        }

        /// <summary>
        /// After the base class installs the test dictionary, builds the download payloads in
        /// memory only, writing nothing to disk.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederContentZone> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);

            this.DoWorkReadingHelper(false);
        }

        #endregion

        #region Methods

        /// <summary>Loads the data now, on the caller's thread (snsvctest runs single tests without starting the job).</summary>
        public void InitializePublic()
        {
            Initialize();
        }

        /// <summary>
        /// Order matters: the static configuration is validated and copied before base.Initialize.
        /// The synthetic-node override of RunFrequencySec and the disk load come afterwards, so
        /// zones from the last download are available before the first HTTP poll.
        /// </summary>
        protected override void Initialize()
        {
            this.MaxCachedMetrics = _maxCachedMetricsStatic;
            if (this.UseConnection)
            {
                // ChangeDateLimits.Validate is applied to each stored date, including the
                // DateTime.MinValue default, before it seeds the instance.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                this.LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                this.LastFullFeedUtc = _lastFullFeedUtcStatic;
                this.MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

                this.RunFreqSecDelta = _runFreqSecDeltaStatic;
                this.RunFreqSecFull = _runFreqSecFullStatic;

                // Taken only on connected processes; a non-connected process keeps null and
                // DoWorkWriting skips the send step.
                this._feederMachineJob = FeederMachineJob.Instance;
            }
            base.Initialize();

            // no sql access, but we can at least attempt to read from a FILE
            if (this._isSyntheticNode)
            {
                // A synthetic node polls the schedule server every 300 seconds; this is assigned
                // after base.Initialize.
                this.RunFrequencySec = 300; // 5 minutes

                this.ReadMostRecentDownloadFile(false);
            }
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(4);
        }

        /// <summary>
        /// Writing is refused unless MachineJobUtility accepts this job for the current machine. A
        /// written file is then pushed only to the server groups named in the flags, and the result
        /// reflects only the write.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (false == MachineJobUtility.ValidateFeederJob(this, this._feederMachineJob))
            {
                return false;
            }

            var successWriting = base.DoWorkWriting();

            if (
                successWriting
                && (null != this._feederMachineJob))
            {
                // only send the generated-file out via the feed-service
                this._feederMachineJob.SendFileToServers(
                    this.DirectoryOutputFileName,
                    FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly
                    | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic
                    | FeederMachineJob.SendToMachineFlags.LogServersRealUser
                    | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt
                    | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }
            return successWriting;
        }

        /// <summary>
        /// Fills the job's list for one run. A delta reads rows changed between the last stored
        /// change date less DeltaFeedBackwardsBufferSec and the run start plus
        /// DeltaFeedFutureBufferSec. A full run reads every row with StatusTypeId 0. Deleted ids
        /// from the change log are then added as id-only zones, and rules are loaded for the
        /// result.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            // get applicable Content Zone IDs

            var hasDelta = this.CurrentIsDelta;
            var log = this.Log;
            var timer = new LoggerTimer(log, string.Format("({0})", hasDelta ? "delta" : "full"));
            var conn = this.Connection;

            // A fresh EF context over this job's connection is opened for each run.
            var efCtx = FeederUtilityEF.GetHawkDataContextEF(this.Connection, 300);
            var dbEFQance = efCtx.ContentZone;

            FeederContentZone czone;

            IQueryable<ContentZone> efDbValues;
            // Exclusive upper bound of the delta window; with start S and future buffer F, rows
            // stamped before S+F are included.
            var utcQueryEnd = timer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            var currentChangeDate = DateTime.MinValue;
            var maxChangeDatePrevUtc = this.MaxChangeDatePrevUtc;
            var maxChangeDateDeleteUtc = DateTime.MinValue;

            List<long> deletedObjects = null;
            var anyNewChanges = false;

            // Widening the window backwards re-reads rows near the previous boundary; with stored
            // date D and buffer B, the delta starts at D−B.
            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            if (hasDelta)
            {
                efDbValues = dbEFQance.Where(c => (c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer) && (c.ChangeDate < utcQueryEnd) );
            }
            else
            {
                efDbValues = dbEFQance.Where(c => c.StatusTypeId == 0);
            }

            // Enumerating runs the query. Only a delta that returned rows sets anyNewChanges;
            // currentChangeDate tracks the newest ChangeDate seen.
            foreach (var db in efDbValues)
            {
                if (hasDelta)
                {
                    anyNewChanges = true;
                }
                czone = new FeederContentZone(db);
                this.Add(czone);

                if (currentChangeDate < czone.ChangeDate)
                {
                    currentChangeDate = czone.ChangeDate;
                }
            }

            // query 2 - dedupe Content Zone deleted-object IDs

            if (hasDelta)
            {
                // Deleted ids come from the change log over the same window as the row query, so
                // deletions and updates share one boundary.
                deletedObjects = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer,
                    utcQueryEnd, 
                    AvailableObjectType.ContentZone, 
                    conn,
                    log,
                    ref maxChangeDateDeleteUtc,
                    true);

                if (null != deletedObjects)
                {
                    foreach (var deletedObjectId in deletedObjects)
                    {
                        // A zone built from the id alone stands in for a deletion in the delta
                        // output.
                        czone = new FeederContentZone((int)deletedObjectId);
                        this.Add(czone);
                    }
                }
            }

            // query 3 - return if the first 2 queries returned Content Zones

            if ((0 < this.CountList) && ((false == hasDelta) || anyNewChanges))
            {
                // query Content Zone Rules

                this.DoQueryContentZoneRules();

                // update meta info

                if (false == currentChangeDate.Equals(DateTime.MinValue))
                {
                    // The stored resume point is capped at the run start, so a row stamped later
                    // than now (start 12:00, row 12:05) stores 12:00 rather than 12:05.
                    this.UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, currentChangeDate));
                }

                this.UpdateLastFeedUtc(hasDelta);

                timer.Counter = this.CountList;
            }

            timer.Stop();
        }

        /// <summary>
        /// Monitor ids arrive as long and are narrowed to the int dictionary key.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }

        /// <summary>
        /// Only a successful read on a process without a database connection, with
        /// CreateJsonFileAfterReading set, goes on to build the download payloads and write them to
        /// disk.
        /// </summary>
        protected override bool DoWorkReading()
        {
            var resultOfRead = base.DoWorkReading();
            if (false == resultOfRead)
            {
                return resultOfRead;
            }

            if (this.UseConnection || false == this._createJsonFileAfterReading)
            {
                return resultOfRead;
            }

            this.DoWorkReadingHelper(true);
            return resultOfRead;
        }

        /// <summary>
        /// Tells the base delta machinery which timestamp orders content zones.
        /// </summary>
        protected override DateTime GetChangeDate(FeederContentZone value)
        {
            return value.ChangeDate;
        }
        #endregion
        /// <summary>
        /// Returns a cached payload only when the caller's date is more than one second older than
        /// MaxChangeDatePrevUtc and differs from the newest active change date; otherwise it
        /// returns null. With MaxChangeDatePrevUtc 12:00:05, a caller at 12:00:03 passes (12:00:04
        /// &lt; 12:00:05), and a caller at 12:00:04.5 gets null. ProtoBuf maps to the ProtoBuf
        /// bytes, Bson to the MessagePack-named bytes, and every other format to JSON.
        /// </summary>
        public byte[] GetLatestDownloadData(DateTime maxChangeDateUtc, ScheduleServerUtility.ResponseFormatType responseFormatType)
        {
            byte[] result = null;
            if (
                maxChangeDateUtc.AddSeconds(1) < this.MaxChangeDatePrevUtc
                && maxChangeDateUtc != this._maxChangeDatePrevUtcActive)
            {
                lock (_lockContentZone)
                {
                    switch (responseFormatType)
                    {
                        case ScheduleServerUtility.ResponseFormatType.ProtoBuf:
                            {
                                result = this._mostRecentDownloadedFileDataProtoBuf;
                                break;
                            }
                        case ScheduleServerUtility.ResponseFormatType.Bson:
                            {
                                result = this._mostRecentDownloadedFileDataMessagePack;
                                break;
                            }
                        default:
                            {
                                result = this._mostRecentDownloadedFileDataJson;
                                break;
                            }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Instance form that matches against the live List reference.
        /// </summary>
        public void ValidateContentZoneIds(
            IList<int> listContentZoneIds,
            Uri uri, IPAddress address,
            Uri uriParent, IPAddress addressParent,
            int divisionId,
            StopWatch watchTimeout)
        {
            ValidateContentZoneIds(this.List, listContentZoneIds, uri, address, uriParent, addressParent, divisionId, watchTimeout);
        }
        #region Methods

        /// <summary>
        /// Finds the newest change date over all zones and, on non-synthetic readers, over active
        /// zones only. Nothing more happens unless that date is newer than MaxChangeDatePrevUtc, so
        /// repeated calls on unchanged data do no work. Otherwise it loads the three payload files
        /// for that date if all exist, or rebuilds them from the active zones.
        /// </summary>
        private void DoWorkReadingHelper(bool writeToDisk)
        {
            var log = this.Log;
            var timer = new LoggerTimer(log);
            var currentChangeDate = DateTime.MinValue;

            var itemChangeDate = DateTime.MinValue;
            // get max change-date

            FeederContentZone czone;
            DateTime changeDate;

            lock (_lockDictionary)
            {
                if (null != this._dictionary)
                {
                    foreach (var czonePair in this._dictionary)
                    {
                        czone = czonePair.Value;

                        changeDate = czone.ChangeDate;
                        if (changeDate > currentChangeDate)
                        {
                            currentChangeDate = changeDate;
                        }

                        // On a synthetic node itemChangeDate stays DateTime.MinValue and
                        // _maxChangeDatePrevUtcActive is not assigned.
                        if ((false == this._isSyntheticNode)
                            && czone.IsActiveActual
                            && (changeDate > itemChangeDate))
                        {
                            itemChangeDate = changeDate;
                        }
                    }
                }
            }

            // update MaxChangeDatePrevUTC

            if (false == currentChangeDate.Equals(DateTime.MinValue)
                && (currentChangeDate > this.MaxChangeDatePrevUtc))
            {
                // The stored date advances before any file work, so it is already updated if the
                // try block below fails.
                this.UpdateMaxChangeDatePrevUtc(currentChangeDate);

                if (false == this._isSyntheticNode)
                {
                    // if this job is run as a scheduleserver, then the active-in-DB is different than the active-to-live-traffic
                    this._maxChangeDatePrevUtcActive = itemChangeDate;
                }

                var mostRecentDownloadFileJson = GetMostRecentDownloadedFileNameJson(currentChangeDate);
                var mostRecentDownloadFileMessagePack = GetMostRecentDownloadedFileNameMessagePack(currentChangeDate);
                var mostRecentDownloadFileProtoBuf = GetMostRecentDownloadedFileNameProtoBuf(currentChangeDate);

                try
                {
                    // If any one of the three files is missing, all three are rebuilt, keeping the
                    // formats in step for the same date.
                    if (
                        false == File.Exists(mostRecentDownloadFileJson)
                        || false == File.Exists(mostRecentDownloadFileMessagePack)
                        || false == File.Exists(mostRecentDownloadFileProtoBuf)
                        )
                    {
                        // most recent download-file does not exist on disk, need to transform it
                        List<JsonObject> listOfCzonesObj, listOfCzonesObjMsgPack;
                        List<FeederContentZoneDataContract> listOfCzonesProtoBuf;

                        JsonObject json;
                        lock (_lockDictionary)
                        {
                            // Capacities are sized from the whole dictionary, although inactive
                            // zones are skipped below.
                            listOfCzonesObj = new List<JsonObject>(1 + this._dictionary.Count);
                            listOfCzonesObjMsgPack = new List<JsonObject>(1 + this._dictionary.Count);
                            listOfCzonesProtoBuf = new List<FeederContentZoneDataContract>(1 + this._dictionary.Count);

                            foreach (var czonePair in this._dictionary)
                            {
                                czone = czonePair.Value;

                                // Inactive zones are left out of every payload.
                                if (false == czone.IsActiveActual)
                                {
                                    continue;
                                }

                                // One data contract per zone feeds both the MessagePack-named byte
                                // dictionary and the ProtoBuf list; JSON comes from the zone's own
                                // Write.
                                czone.Write(out json);
                                var czoneProtoBuf = new FeederContentZoneDataContract(czone);

                                listOfCzonesObjMsgPack.Add(JsonObject.ToJsonByteDictionary(czoneProtoBuf));
                                listOfCzonesObj.Add(json);
                                listOfCzonesProtoBuf.Add(czoneProtoBuf);
                            }
                        }

                        // JSON payload: the array text encoded as UTF-8, then compressed.
                        json = new JsonObject(listOfCzonesObj);
                        var downloadDataUnzippedNonMsgPack = json.ToString();
                        var downloadDataJson = CompressionUtility.Compress(Encoding.UTF8.GetBytes(downloadDataUnzippedNonMsgPack));

                        json = new JsonObject(listOfCzonesObjMsgPack);
                        // MessagePack-named payload: per-zone byte dictionaries serialized through
                        // ToByteArray(true), then compressed.
                        var downloadDataMessagePack = CompressionUtility.Compress(json.ToByteArray(true));

                        // ProtoBuf payload: the list is wrapped in ListFeederContentZone, so the
                        // items travel as field 1.
                        var downloadDataProtoBuf = CompressionUtility.Compress(
                            ProtoBufSerializer.SerializeToByteArray(new ListFeederContentZone { Items = listOfCzonesProtoBuf }));

                        // Files are written before the in-memory swap; with writeToDisk false (the
                        // unit-test path) only memory is updated.
                        if (writeToDisk) // browser that needs to update to disk - not for synthetic
                        {
                            File.WriteAllBytes(mostRecentDownloadFileJson, downloadDataJson);
                            File.WriteAllBytes(mostRecentDownloadFileMessagePack, downloadDataMessagePack);
                            File.WriteAllBytes(mostRecentDownloadFileProtoBuf, downloadDataProtoBuf);
                        }

                        // All three arrays are replaced under one lock so GetLatestDownloadData
                        // never returns formats from different dates.
                        lock (_lockContentZone)
                        {
                            this._mostRecentDownloadedFileDataJson = downloadDataJson;
                            this._mostRecentDownloadedFileDataMessagePack = downloadDataMessagePack;
                            this._mostRecentDownloadedFileDataProtoBuf = downloadDataProtoBuf;
                        }

                        // After the new files exist, every other dated file of each format in the
                        // input directory is deleted.
                        if (writeToDisk)
                        {
                            // remove old, non-recent files from disk
                            this.ClearOldDownloadFiles(mostRecentDownloadFileJson, MostRecentDownloadedFileNameJsonSearch);
                            this.ClearOldDownloadFiles(mostRecentDownloadFileMessagePack, MostRecentDownloadedFileNameMessagePackSearch);
                            this.ClearOldDownloadFiles(mostRecentDownloadFileProtoBuf, MostRecentDownloadedFileNameProtoBufSearch);
                        }

                    }
                    else
                    {
                        // Files for this date already exist from an earlier run, so their bytes
                        // are reused as the cache.
                        lock (_lockContentZone)
                        {
                            this._mostRecentDownloadedFileDataJson = File.ReadAllBytes(mostRecentDownloadFileJson);
                            this._mostRecentDownloadedFileDataMessagePack = File.ReadAllBytes(mostRecentDownloadFileMessagePack);
                            this._mostRecentDownloadedFileDataProtoBuf = File.ReadAllBytes(mostRecentDownloadFileProtoBuf);
                        }
                    }
                    // The logged counter is the total compressed size of the three payloads.
                    timer.Counter = this._mostRecentDownloadedFileDataJson.Length + this._mostRecentDownloadedFileDataMessagePack.Length + this._mostRecentDownloadedFileDataProtoBuf.Length;
                    timer.Stop();
                }
                catch (Exception e)
                {
                    // File or serialization errors are logged and not rethrown; the cached arrays
                    // then keep their earlier contents.
                    if (null != log)
                    {
                        log.Exception(e, LoggerOptions.None);
                    }
                }
            }
        }
        /// <summary>
        /// Loads rules for each active zone in the list. The query is built once, but it captures
        /// the local contentZoneId, so each foreach re-executes it with the id assigned just
        /// before, costing one database round trip per active zone. The timer counts the rules
        /// added.
        /// </summary>
        private void DoQueryContentZoneRules()
        {
            var timer = new LoggerTimer(this.Log);
            var efCtx = FeederUtilityEF.GetHawkDataContextEF(this.Connection, 60);
            var dbEFCQuance = efCtx.ContentZoneRule;

            // Id = ContentZone.Id
            var contentZoneId = 0;

            var listTotal = this._list.Count;
            var trav = 0;

            FeederContentZone czone;
            var whereContentZonRule = dbEFCQuance.Where(c => c.ContentZoneId == contentZoneId);

            while (trav < listTotal)
            {
                czone = this._list[trav++];
                // Inactive zones keep no rules and cost no query.
                if (false == czone.IsActive)
                {
                    // query rules only for active Czones, because inactive czones are never used
                    continue;
                }

                // Id = czone.Id
                contentZoneId = czone.Id;

                foreach (var db in whereContentZonRule)
                {
                    czone.Add(new FeederContentZoneRuleFlyweight(db));
                    timer.Counter++;
                }
            }
            timer.Stop();
        }

        /// <summary>
        /// Writes this run's feed time to the delta or full parameter, depending on the kind of
        /// run.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                _parameters[ParameterLastDeltaFeedUtc].Value = this.CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = this.CurrentFeedTimeUtc;
            }
        }

        /// <summary>
        /// Updates the instance value every time, but writes the parameter only on connected
        /// processes, where AddParameters with isHost false has registered it.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            this.MaxChangeDatePrevUtc = value;
            if (this.UseConnection)
            {
                _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
            }
        }

        /// <summary>
        /// Builds the feeder URL from the schedule server address and the current
        /// MaxChangeDatePrevUtc, so the server knows what this node already holds. The request
        /// carries an encrypted identity header. A successful reply is decompressed and handed to
        /// UpdateMostRecentDownloadData, which also saves it to disk; a failure records the WinHttp
        /// error code and method in the timer suffix.
        /// </summary>
        private bool DownloadLatest()
        {
            var timer = new LoggerTimer(this.Log);
            var scheduleServerUrl = SyntheticNodeUtility.ScheduleServerUrl;
            var urlFeeder = SyntheticNodeUtility.ConvertScheduleServerUrlToSyntheticNodeFeederUrl(
                scheduleServerUrl,
                AvailableObjectType.ContentZone,
                this.MaxChangeDatePrevUtc);

            string httpHeader = null;

            if (this._isSyntheticNode)
            {
                // access from a synthetic node

                // create encryped-to-synthetic-node from machine and mac-address
                httpHeader = HttpHeaderUtility.CreateSimpleEncryptedHeadersMachineAndMACAddressIdentifiers("");
            }
            else
            {
                httpHeader = HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier(DateTimeUtility.Format.DateAndTime24H);
            }

            var successDownload = false;

            // _winHttp is non-null here because DoWork calls this method only when the job is a
            // synthetic node.
            successDownload = this._winHttp.Run(urlFeeder, httpHeader);

            if (successDownload)
            {
                this.UpdateMostRecentDownloadData(this._winHttp.ResponseDataDecompressed, false, true);
            }
            else
            {
                timer.Suffix = string.Format(CultureInfo.InvariantCulture, @"error={0}, method={1}", this._winHttp.ErrorCode, this._winHttp.LastErrorMethod);
            }
            timer.Stop();
            return successDownload;
        }
        /// <summary>
        /// Deletes every file matching searchPattern except mostRecentFile, comparing full paths
        /// case-insensitively. Nothing is deleted unless at least two files match. The timer is
        /// logged only when something was removed.
        /// </summary>
        private void ClearOldDownloadFiles(string mostRecentFile, string searchPattern)
        {
            var timer = new LoggerTimer(this.Log);
            var directory = new DirectoryInfo(FileUtility.DirectoryInput);

            // remove old download files
            if (directory.Exists)
            {
                var fileDownloads = directory.GetFiles(searchPattern);
                var total = fileDownloads.Length;

                if (1 < total)
                {
                    string fileName;
                    for (var i = 0; i < total; i++)
                    {
                        fileName = fileDownloads[i].FullName;
                        if (false == string.Equals(fileName, mostRecentFile, StringComparison.OrdinalIgnoreCase))
                        {
                            FileUtility.DeleteSafe(fileName);
                            timer.Counter++;
                        }
                    }
                }
            }

            if (0 < timer.Counter)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Loads the newest saved JSON download so zones are available without a network call. With
        /// isBrowser set, "application" in the input path is replaced by "service" so the service's
        /// files are read; a missing directory falls back to a fixed default directory.
        /// </summary>
        public void ReadMostRecentDownloadFile(bool isBrowser)
        {
            var timer = new LoggerTimer(this.Log);
            var mostRecentDownloadDirectory = FileUtility.DirectoryInput;
            if (isBrowser)
            {
                mostRecentDownloadDirectory = mostRecentDownloadDirectory.Replace("application", "service");
            }
            var mostRecentDownloadDirectoryInfo = new DirectoryInfo(mostRecentDownloadDirectory);
            if (false == mostRecentDownloadDirectoryInfo.Exists)
            {
                mostRecentDownloadDirectory = FileUtility.ValidateDirectoryDefaultToSystemDirectoryDriveLetter(@"d:\meldalor\hawk\syntheticnode\service\input");
                mostRecentDownloadDirectoryInfo = new DirectoryInfo(mostRecentDownloadDirectory);
            }
            if (mostRecentDownloadDirectoryInfo.Exists)
            {
                // Only the JSON search pattern is scanned; the last entry in directory
                // order is taken as the most recent, relying on the sortable date in the
                // fixed-width name.
                var mostRecentDownFilesFileInfo = mostRecentDownloadDirectoryInfo.GetFiles(MostRecentDownloadedFileNameJsonSearch);
                var mostRecentDownFilesTotal = mostRecentDownFilesFileInfo.Length;
                if (0 < mostRecentDownFilesTotal)
                {
                    var fileInfoMostRecentDownload = mostRecentDownFilesFileInfo[mostRecentDownFilesTotal - 1];

                    // read most recent download from disk
                    var downloadData = File.ReadAllBytes(fileInfoMostRecentDownload.FullName);
                    // Saved files are compressed, so they are decompressed here and not written
                    // back to disk.
                    this.UpdateMostRecentDownloadData(downloadData, true, false);
                    timer.Counter = downloadData.LongLength;
                }
            }
            if (0 < timer.Counter)
            {
                timer.Stop();
            }
        }
        /// <summary>
        /// Replaces the dictionary and list with the zones in a JSON payload. Null or one-byte
        /// input is ignored, so an empty server reply keeps the current zones. If a payload repeats
        /// an id, the dictionary keeps the last entry while the list keeps both.
        /// </summary>
        private void UpdateMostRecentDownloadData(byte[] downloadData, bool isCompressed, bool updateToDisk)
        {
            // return if not valid content
            if ((null == downloadData) || (1 >= downloadData.Length))
            {
                return;
            }

            var log = this.Log;
            var timer = new LoggerTimer(log);

            // deserialize into FeederContentZone

            var downloadDataReady = downloadData;
            if (isCompressed)
            {
                downloadDataReady = CompressionUtility.Decompress(downloadData);
            }

            var downloadDataString = Encoding.UTF8.GetString(downloadDataReady);

            var json = new JsonObject();
            json.Parse(downloadDataString);

            List<FeederContentZone> listOfCzones = null;
            JsonObject.ConvertJsonObjectToList(json, ref listOfCzones);

            var czonesCount = listOfCzones != null ? listOfCzones.Count : 0;

            // Capacity 1 + 2×count; three zones give 7.
            var dictNew = new Dictionary<int, FeederContentZone>(1 + 2 * czonesCount);
            FeederContentZone czone;
            var maxChangeDate = DateTime.MinValue;
            for (var i = 0; i < czonesCount; i++)
            {
                czone = listOfCzones[i];
                dictNew[czone.Id] = czone;

                if (czone.ChangeDate > maxChangeDate)
                {
                    maxChangeDate = czone.ChangeDate;
                }
            }

            // Assigned even when lower than the current value, and DateTime.MinValue when the
            // payload holds no zones.
            this.UpdateMaxChangeDatePrevUtc(maxChangeDate);

            // Dictionary and list are swapped together under the lock, so readers of List and
            // ListZones see the same load.
            lock (_lockDictionary)
            {
                this._dictionary = dictNew;
                this._list = listOfCzones;
            }

            if (null != listOfCzones)
            {
                timer.Counter = listOfCzones.Count;
            }

            if (updateToDisk)
            {
                try
                {
                    // The file is named by the payload's newest change date and stored compressed,
                    // reusing the input bytes when they already were compressed.
                    var mostRecentDownloadFile = GetMostRecentDownloadedFileNameJson(maxChangeDate);
                    var fileInfoMostRecentDownload = new FileInfo(mostRecentDownloadFile);
                    if (false == Directory.Exists(fileInfoMostRecentDownload.DirectoryName))
                    {
                        Directory.CreateDirectory(fileInfoMostRecentDownload.DirectoryName);
                    }

                    File.WriteAllBytes(mostRecentDownloadFile, isCompressed ? downloadData : CompressionUtility.Compress(downloadDataReady));
                    fileInfoMostRecentDownload.Refresh();
                    timer.Suffix = string.Format(CultureInfo.InvariantCulture, @"new-file={0}", mostRecentDownloadFile);

                    // clean the old downloads
                    this.ClearOldDownloadFiles(mostRecentDownloadFile, MostRecentDownloadedFileNameJsonSearch);

                    // A metric for the new file is recorded using the zone count and elapsed time
                    // from the timer.
                    this.AddCachedMetric(new FeederMetric(timer.UtcStartTime, true, timer.Counter, timer.Span, fileInfoMostRecentDownload));
                }
                catch (Exception e)
                {
                    if (null != log)
                    {
                        log.Exception(e, LoggerOptions.None);
                    }
                }
            }

            timer.Stop();
        }
        #endregion

        /// <summary>
        /// ProtoBuf envelope for the payload list; Items is serialized as field number 1.
        /// </summary>
        [ProtoContract]
        public class ListFeederContentZone
        {
            [ProtoMember(1)]
            public List<FeederContentZoneDataContract> Items { get; set; }
        }
    }
}
