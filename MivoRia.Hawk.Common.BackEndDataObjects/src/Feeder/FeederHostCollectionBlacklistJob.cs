/*
 * Keeps an in-memory table of host-collection blacklist entries, keyed by int id, and rewrites
 * host names against it. On a node with a database connection, overrides hooked into the inherited
 * delta/full feeder cycle pull changed or all rows plus deleted ids, then write the feeder file
 * and send it to other servers. A reading node instead loads that file, and DoWorkReadingHelper
 * turns the active entries into compressed JSON, MessagePack and ProtoBuf payloads that
 * GetLatestDownloadData hands out. A synthetic node skips the base cycle: DoWork downloads the
 * JSON list over HTTP, UpdateMostRecentDownloadData swaps it into the dictionary and list and
 * keeps one copy on disk, and Initialize reloads that copy at startup. Configuration arrives
 * through AddParameters handlers into static fields, which Initialize copies into the single
 * instance that Init creates, and the resume point MaxChangeDatePrevUtc is shared by all paths.
 */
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
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
/// <summary>
/// Derives from the generic delta/full dictionary feeder with int keys; the inherited _dictionary,
/// _list and _lockDictionary hold the entries, and only one instance exists, created through Init.
/// </summary>
public class FeederHostCollectionBlacklistJob : DictionaryDeltaFullFeederJob<int, FeederHostCollectionBlacklist>
    {
        /// <summary>
        /// ProtoBuf wrapper that lets the list of data contracts serialize as one message, with the
        /// items under field 1; DoWorkReadingHelper fills it for the ProtoBuf payload.
        /// </summary>
        [ProtoContract]
        public class ListFeederHostCollectionBlacklist
        {
            [ProtoMember(1)]
            public List<FeederHostCollectionBlacklistDataContract> Items
            {
                get; set;
            }
        } // ListFeederHostCollectionBlacklist

        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init runs a second time.
        /// </summary>
        public const String ClassName = "FeederHostCollectionBlacklistJob";

        /// <summary>
        /// Job-type token substituted for {0} in the parameter names and descriptions below and in
        /// the monitor description.
        /// </summary>
        private const String FeederJobType = "HostCollectionBlacklist";

        /// <summary>
        /// Config key for the active switch; its handler sets _isActive, which only the static
        /// IsActive property reads here.
        /// </summary>
        private const String ParameterIsActive = "HostCollectionBlackListIsActive";
        private const String ParameterIsActiveDescription = "If set, it means the 'HostCollectionBlacklist' is in use.";
        private const Boolean ParameterIsActiveDefault = true;

        /// <summary>
        /// Name of the feeder file the base class writes and reads; it is separate from the
        /// date-stamped payload files below.
        /// </summary>
        private const String FeederFileName = "feeder_host_collection_blacklist.dat.gz";

        // can't have dashes (-) in file name, else we will have problems running the 'processrerun' command
        private const String MostRecentDownloadedFileNameJsonFormat = "feeder_host_collection_blacklist_{0}.json.gz";
        /// <summary>
        /// Name formats for the date-stamped payload files; GetMostRecentDownloadedFile puts the
        /// formatted max change date into {0}, so each distinct data state gets its own file name.
        /// </summary>
        private const String MostRecentDownloadedFileNameProtoBufFormat = "feeder_host_collection_blacklist_{0}.protobuf.gz";
        private const String MostRecentDownloadedFileNameMessagePackFormat = "feeder_host_collection_blacklist_{0}.msgpack.gz";
        /// <summary>
        /// Glob patterns matching the names the format strings produce, with a run of '?' wildcards
        /// where the time string goes; they must change together with the formats, or
        /// ClearOldDownloadFiles and ReadMostRecentDownloadFile stop finding the files.
        /// </summary>
        private const String MostRecentDownloadedFileNameJsonSearch = "feeder_host_collection_blacklist_?????????????????.json.gz";
        private const String MostRecentDownloadedFileNameProtoBufSearch = "feeder_host_collection_blacklist_?????????????????.protobuf.gz";
        private const String MostRecentDownloadedFileNameMessagePackSearch = "feeder_host_collection_blacklist_?????????????????.msgpack.gz";

        /// <summary>
        /// Built once from the job type, e.g. "LastDeltaFeed{0}Utc" becomes
        /// "LastDeltaFeedHostCollectionBlacklistUtc"; the same pattern produces every key and
        /// description below.
        /// </summary>
        private readonly static String ParameterLastDeltaFeedUtc =
            String.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        private readonly static String ParameterLastDeltaFeedUtcDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private readonly static String ParameterLastFullFeedUtc =
            String.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        private readonly static String ParameterLastFullFeedUtcDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        private readonly static String ParameterMaxCachedMetrics =
            String.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        private readonly static String ParameterMaxCachedMetricsDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        /// <summary>
        /// Key under which the resume point is persisted; UpdateMaxChangeDatePrevUtc writes it, and
        /// the handler from AddParameters copies it back into _maxChangeDatePrevUtcStatic.
        /// </summary>
        private readonly static String ParameterMaxChangeDatePrevUtc =
            String.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        private readonly static String ParameterMaxChangeDatePrevUtcDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        private readonly static String ParameterRunFreqSecDelta =
            String.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        private readonly static String ParameterRunFreqSecDeltaDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        private readonly static String ParameterRunFreqSecFull =
            String.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        private readonly static String ParameterRunFreqSecFullDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// Container given to AddParameters; UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index
        /// into it, so AddParameters must run before any feed completes.
        /// </summary>
        private static ConfigParameterContainer _parameters = null;
        private static Boolean _isActive = ParameterIsActiveDefault;
        /// <summary>
        /// Static copies of configured values, written by the OnSetValue handlers in AddParameters
        /// and read by Initialize; a value set after Initialize lands here but does not reach the
        /// instance properties until Initialize runs again.
        /// </summary>
        private static Int32 _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static Int32 _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
        private static Int32 _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Start at DateTime.MinValue and go through ChangeDateLimits.Validate in Initialize before
        /// they are used.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic = DateTime.MinValue;
        private static DateTime _lastFullFeedUtcStatic = DateTime.MinValue;
        private static DateTime _maxChangeDatePrevUtcStatic = DateTime.MinValue;

        // singleton member variables
        private static FeederHostCollectionBlacklistJob _instance = null;

        // instance variables
        private Boolean _isSyntheticNode = false;

        #region DataContract StorageItems

        /// <summary>
        /// Compressed JSON, MessagePack and ProtoBuf encodings of the active entries, returned as
        /// they are by GetLatestDownloadData; they stay null until DoWorkReadingHelper builds or
        /// loads them, and are swapped under _lockHostCollectionBlacklist.
        /// </summary>
        private Byte[] _mostRecentDownloadedFileDataJson = null;
        private Byte[] _mostRecentDownloadedFileDataMessagePack = null;
        private Byte[] _mostRecentDownloadedFileDataProtoBuf = null;
        /// <summary>
        /// Newest change date among active entries, set by DoWorkReadingHelper on non-synthetic
        /// nodes; GetLatestDownloadData compares the caller's date against it.
        /// </summary>
        private DateTime _maxChangeDatePrevUtcActive = DateTime.MinValue;

        #endregion DataContract StorageItems
        /// <summary>
        /// Static lock that guards singleton creation in Init and the three payload arrays; the
        /// entries themselves are guarded by the inherited _lockDictionary.
        /// </summary>
        private static readonly Object _lockHostCollectionBlacklist = new Object();

        /// <summary>
        /// Created only for synthetic nodes in the constructor; DownloadLatest uses it directly and
        /// is called only from the synthetic branch of DoWork.
        /// </summary>
        private WinHttp _winHttp = null;

        // avoid circular dependency
        private FeederMachineJob _feederMachineJob = null;

        #region Interface

        #region IMonitorQuery

        public override String MonitorName
        {
            get { return "host-collection-blacklist"; }
        }

        public override String MonitorDescription
        {
            get
            {
                return
                    String.Format(CultureInfo.InvariantCulture,
                        "Displays either the {0} totals or a specific {0}'s detailed information " +
                        " via the parameter 'id', provided that the process is not a feeder process." + '\n' +
                        "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', " +
                        "provided the class type possesses an 'IName' interface." + '\n' +
                        "Use the format parameter 'fmt' to return the matched results in another format " +
                        "besides HTML, such as: json, csv, binary, binarygzip",
                        FeederJobType
                    );
            }
        }

        #endregion IMonitorQuery

        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public static FeederHostCollectionBlacklistJob Instance
        {
            get { return _instance; }
        }

        public static Boolean IsActive
        {
            get { return _isActive; }
        }

        public IList<FeederHostCollectionBlacklist> List
        {
            get
            {
                // The lock covers only the read of the reference: the same list object is
                // returned, and callers such as ValidateHost(String) iterate it after the lock is
                // released, while UpdateMostRecentDownloadData swaps in a new list under this
                // lock.
                lock (_lockDictionary)
                {
                    return _list;
                }
            }
        }

        #endregion Interface

        // ctor: singleton
        protected FeederHostCollectionBlacklistJob(Boolean useConnection, Boolean useConnectionWithDictionary, Boolean isSyntheticNode) :
            base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // The constructor is protected; instances come only from Init, which allows a single
            // one.
            _isSyntheticNode = isSyntheticNode;

            // Only synthetic nodes download over HTTP, so on every other node _winHttp stays null.
            if (_isSyntheticNode)
                _winHttp = new WinHttp();

            // use compression since it is approximately 21x smaller for full feeds, and 8.6x smaller for delta-feeds
            IsCompressed = true;
        } // ctor

        #region Static Methods

        /// <summary>
        /// Registers this job's configuration parameters and keeps the container for later writes.
        /// The run frequencies and the three persisted dates are added only when isHost is false;
        /// the metric cache size and the active switch are added in both cases. Each parameter's
        /// OnSetValue handler copies the new value into its matching static field.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, Boolean isHost = true)
        {
            _parameters = parameters;

            // these parameters are only used for the main library node, not the "syntheticnode"
            if (!isHost)
            {
                var parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
                RunFreqSecDeltaLimits);
                parameter.OnSetValue += delegate (Object sender, EventArgs e)
                {
                    _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
                    RunFreqSecFullLimits);
                parameter.OnSetValue += delegate (Object sender, EventArgs e)
                {
                    _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameter);

                // derived ... don't have to initialize via the config-file
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue += delegate (Object sender, EventArgs e)
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue += delegate (Object sender, EventArgs e)
                {
                    _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue += delegate (Object sender, EventArgs e)
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);
            } // if not host

            var parameterMaxCachedMetrics = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
                MaxCachedMetricLimits);
            parameterMaxCachedMetrics.OnSetValue += delegate (Object sender, EventArgs e)
            {
                _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameterMaxCachedMetrics);

            var parameter3 = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault);
            parameter3.OnSetValue += delegate (Object sender, EventArgs e)
            {
                _isActive = ((ConfigParameter)sender).ValueBool;
            };
            parameters.Add(parameter3);
        } // AddParameters

        /// <summary>
        /// Shortcut for a non-synthetic job that does not use a dictionary connection.
        /// </summary>
        public static FeederHostCollectionBlacklistJob Init(Boolean useConnection)
        {
            return Init(useConnection, false, false);
        } // Init

        public static FeederHostCollectionBlacklistJob Init(Boolean useConnection, Boolean useConnectionWithDictionary, Boolean isSyntheticNode)
        {
            // The null check and the construction share one lock, so two concurrent callers cannot
            // both build an instance; the second caller gets SingletonAlreadyInitializedException
            // rather than the existing instance.
            lock (_lockHostCollectionBlacklist)
            {
                if (_instance == null)
                {
                    _instance = new FeederHostCollectionBlacklistJob(useConnection, useConnectionWithDictionary, isSyntheticNode);
                    // Registering with the monitor registry exposes the job under MonitorName for
                    // monitor queries.
                    MonitorQuerySingleton.Instance.Add(_instance);
                } // if not already initialized
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            } // lock

            return _instance;
        } // Init

        public static String GetMostRecentDownloadedFileNameJson(DateTime date)
        {
            return GetMostRecentDownloadedFile(date, MostRecentDownloadedFileNameJsonFormat);
        } // GetMostRecentDownloadedFileNameJson

        public static String GetMostRecentDownloadedFileNameProtoBuf(DateTime date)
        {
            return GetMostRecentDownloadedFile(date, MostRecentDownloadedFileNameProtoBufFormat);
        } // GetMostRecentDownloadedFileNameProtoBuf

        public static String GetMostRecentDownloadedFileNameMessagePack(DateTime date)
        {
            return GetMostRecentDownloadedFile(date, MostRecentDownloadedFileNameMessagePackFormat);
        } // GetMostRecentDownloadedFileNameMessagePack

        /// <summary>
        /// Builds a full path in FileUtility.DirectoryInput by putting the date, formatted as a
        /// compressed millisecond time string, into the given name format. Callers pass the max
        /// change date of the data rather than the current time, so the same data always maps to
        /// the same path, which lets DoWorkReadingHelper skip rebuilding when the files already
        /// exist.
        /// </summary>
        public static String GetMostRecentDownloadedFile(DateTime date, String fileNameFormat)
        {
            return FileUtility.ConcatenateDirectoryAndFile(FileUtility.DirectoryInput,
                        String.Format(CultureInfo.InvariantCulture, fileNameFormat, DateTimeUtility.GetString(date, DateTimeUtility.Format.MillisecondsCompressed)));
        } // GetMostRecentDownloadedFile

        /// <summary>
        /// Returns the SubstituteName of the first entry whose IsMatch accepts host, or host
        /// unchanged when the list is null, empty or has no match. List order sets precedence: if
        /// entries A and B both match, A's substitute wins. A non-null watchTimeout that has
        /// stopped ends the scan early and returns the original host; a null watchTimeout means no
        /// time limit.
        /// </summary>
        public static String ValidateHost(IList<FeederHostCollectionBlacklist> list, String host, StopWatch watchTimeout)
        {
            var hostResult = host;

            var blacklist = list;
            if (blacklist != null)
            {
                var blacklistCount = blacklist.Count;

                FeederHostCollectionBlacklist item;
                for (var i = 0; i < blacklistCount && (watchTimeout == null || watchTimeout.IsRunning()); i++)
                {
                    item = blacklist[i];
                    if (item.IsMatch(host))
                    {
                        hostResult = item.SubstituteName;
                        break;
                    } // if match
                } // foreach
            } // if not null

            return hostResult;
        } // ValidateHost

        #endregion Static Methods

        #region Instance Methods

        #region IFeederJob

        /// <summary>
        /// A synthetic node never runs the inherited feeder cycle; it only refreshes its data from
        /// the schedule server through DownloadLatest, and the return value reports whether that
        /// download succeeded.
        /// </summary>
        public override Boolean DoWork()
        {
            var isSuccess = true;

            if (!_isSyntheticNode)
            {
                isSuccess = base.DoWork();
            }
            else
            {
                // download the most recent file
                isSuccess = DownloadLatest();
            } // if ... else synthetic node

            return isSuccess;
        } // DoWork

        #endregion IFeederJob

        // this will only be called for the synthetic node, it is only called once at the beginnning of the synthetic node's lifetime
        public override void SetDictionaryForUnitTest(Dictionary<Int32, FeederHostCollectionBlacklist> dictionary)
        {
            // After the base stores the dictionary, the payloads are built in memory without
            // writing files, but if files for the data's date already exist on disk they are read
            // back instead.
            base.SetDictionaryForUnitTest(dictionary);
            DoWorkReadingHelper(false /* writeToDisk */);
        } // SetDictionaryForUnitTest

        #region FeederDeltaFullJob

        /// <summary>Loads the data now, on the caller's thread (snsvctest runs single tests without starting the job).</summary>
        public void InitializePublic()
        {
            Initialize();
        }

        protected override void Initialize()
        {
            // Copied on every node, unlike the values below, which apply only when a database
            // connection is used.
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                // Persisted dates pass through ChangeDateLimits.Validate, and the static fields
                // keep the validated result, so later reads see the same value as the instance
                // properties.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;

                // Taken here so DoWorkWriting can validate the job against it and send the written
                // file; without a connection it stays null.
                _feederMachineJob = FeederMachineJob.Instance;
            } // if use connection

            // Runs after the properties above are set, so anything the base does while
            // initializing already sees the configured dates and frequencies.
            base.Initialize();

            if (_isSyntheticNode)
            {
                // Synthetic nodes use their own run frequency and start from the newest JSON file
                // already on disk, so entries are loaded before the first download completes.
                RunFrequencySec = FeederSyntheticJob.RunFreqSecHostCollectionBlacklist;

                ReadMostRecentDownloadFile(false);
            } // if synthetic node
        } // Initialize

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(3);
        } // CreateHeader

        /// <summary>
        /// Writes the feeder file only after MachineJobUtility.ValidateFeederJob accepts this job
        /// together with the machine job, and returns false otherwise. A successful write is then
        /// sent through the machine job to schedule and partition-updater servers; without a
        /// connection _feederMachineJob is null, so the file stays local.
        /// </summary>
        protected override Boolean DoWorkWriting()
        {
            // avoid circular dependency
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            var isSuccessLocal = base.DoWorkWriting();

            // send the file to the partition-updater and scheduleserver machines
            if (isSuccessLocal && _feederMachineJob != null)
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                    FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
                    (FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic) | // has to save off to disk, not memory
                    FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);
            } // if

            return isSuccessLocal;
        } // DoWorkWriting

        /// <summary>
        /// Fills the dictionary from the database. A delta run reads rows whose ChangeDate falls
        /// between MaxChangeDatePrevUtc minus the backwards buffer and now plus the future buffer,
        /// then adds placeholders for ids the change log reports as deleted; a full run reads every
        /// row. The resume point and the last-feed time advance only when the dictionary is
        /// non-empty and the run is full or found changed rows.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var isDelta = CurrentIsDelta;

            // log query duration
            var log = Log;
            var watch = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");
            var connection = Connection; // to avoid multiple logging warnings if reusing
            var dataContextEF = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            var query = dataContextEF.HostCollectionBlacklist;

            // Get a list of blacklisted hosts.
            FeederHostCollectionBlacklist item;

            // The timer's start time is this run's 'now' for both the query window and the later
            // clamp by DateTimeUtility.Min: a row dated 10:05 read at 10:04 sets the resume point
            // to 10:04, so the next delta reads that row again.
            var currentUtc = watch.UtcStartTime;
            var utcQueryEnd = currentUtc.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            var maxChangeDate = DateTime.MinValue;
            var maxChangeDatePrev = MaxChangeDatePrevUtc;
            var newMaxChangeDatePrevUtc = DateTime.MinValue;
            List<Int64> deletedObjects = null;
            var areDifferences = false;
            // Starting before the previous resume point means rows dated just before it are
            // fetched again rather than missed.
            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

            #region Query

            IQueryable<HostCollectionBlacklist> queryable;

            if (isDelta)
            {
                queryable = query.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            } // if
            else // full
            {
                queryable = query.Select(c => c);
            } // else

            // Each row is wrapped and added by id, and maxChangeDate tracks the newest ChangeDate
            // seen, in both delta and full runs.
            foreach (var t in queryable)
            {
                if (isDelta)
                {
                    // If a record was returned, then it is different; add/update in the local memory
                    areDifferences = true;
                } // if

                item = new FeederHostCollectionBlacklist(t);
                Add(item);
                if (item.ChangeDate > maxChangeDate)
                    maxChangeDate = item.ChangeDate;
            } // foreach

            // remove (that hasn't been deleted yet) any items returned from the queryDeletedItems
            if (isDelta)
            {
                // The change-log lookup covers the same window as the row query, so deletions and
                // edits are taken from the same period.
                deletedObjects = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, /* minDate */ utcQueryEnd, AvailableObjectType.HostCollectionBlacklist, connection, log, ref newMaxChangeDatePrevUtc, true /* onlyCheckForOlderChanges */);

                if (deletedObjects != null)
                {
                    foreach (var deletedItem in deletedObjects)
                    {
                        // if is active, then remove it from the local memory structure; to do this, create a dummy object using its id, no need to retrieve it from the database
                        item = new FeederHostCollectionBlacklist((Int32)deletedItem);
                        Add(item);
                    }
                } // if deletedObjects
            } // if isDelta

            #endregion Query

            // if dictionary is greater than 0 ... update if there are changes (delta) or if it is a full run
            if (0 < CountList && (!isDelta | areDifferences))
            {
                // this is valid as long as the feed is not limited by time
                if (!maxChangeDate.Equals(DateTime.MinValue))
                {
                    // Update the next start location.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(currentUtc, maxChangeDate));
                }

                // Records CurrentFeedTimeUtc under the delta or full parameter; a delta run with
                // no changed rows skips this whole block, leaving both the resume point and the
                // last-feed time as they were.
                UpdateLastFeedUtc(isDelta);

                // Logs CountList, the total number of entries held, not the number of rows read by
                // this run.
                watch.Counter = CountList;
            } // if count

            watch.Stop();
        } // DoWorkWritingQuery

        protected override DateTime GetChangeDate(FeederHostCollectionBlacklist value)
        {
            return value.ChangeDate;
        } // GetChangeDate

        /// <summary>
        /// Monitor ids arrive as Int64 and are narrowed to the int key before the lookup.
        /// </summary>
        protected override Object GetMonitorItem(Int64 id)
        {
            return this[(Int32)id];
        } // GetMonitorItem

        #endregion FeederDeltaFullJob

        #region FeederJobAbstract

        /// <summary>
        /// Reading nodes without a connection load the feeder file through the base, then rebuild
        /// or reload the download payloads with files written to disk; with a connection, or when
        /// the base read fails, the base result is returned with nothing more done.
        /// </summary>
        protected override Boolean DoWorkReading()
        {
            var isSuccess = base.DoWorkReading();
            if (!isSuccess || UseConnection)
                return isSuccess;

            DoWorkReadingHelper(true /* writeToDisk */);

            return isSuccess;
        } // DoWorkReading

        #endregion FeederJobAbstract

        /// <summary>
        /// Returns the cached compressed payload in the requested format, or null when the caller
        /// is not behind. The caller counts as behind when its date plus one second is still before
        /// MaxChangeDatePrevUtc and its date differs from the newest active change date. Example:
        /// caller 10:00:00 against 10:00:00.500 gives 10:00:01, not earlier, so null; caller
        /// 10:00:00 against 10:00:05 gets data unless 10:00:00 equals _maxChangeDatePrevUtcActive.
        /// </summary>
        public Byte[] GetLatestDownloadData(DateTime maxChangeDateUtc, ScheduleServerUtility.ResponseFormatType responseFormatType)
        {
            Byte[] result = null;

            // Payloads hold only active entries, so a client that already has every active entry
            // can report a date older than MaxChangeDatePrevUtc when the newest change was to an
            // inactive entry; matching _maxChangeDatePrevUtcActive avoids resending in that case.
            if ((maxChangeDateUtc.AddSeconds(GlobalConstants.OneAsDouble)) < MaxChangeDatePrevUtc &&
                    maxChangeDateUtc != _maxChangeDatePrevUtcActive)
            {
                lock (_lockHostCollectionBlacklist)
                {
                    // ProtoBuf selects the ProtoBuf bytes, Bson selects the MessagePack bytes, and
                    // any other format gets JSON; each is null if no payload has been built yet.
                    result = responseFormatType == ScheduleServerUtility.ResponseFormatType.ProtoBuf ? _mostRecentDownloadedFileDataProtoBuf : 
                             (responseFormatType == ScheduleServerUtility.ResponseFormatType.Bson ? _mostRecentDownloadedFileDataMessagePack : _mostRecentDownloadedFileDataJson);
                } // lock
            } // if

            return result;
        } // GetLatestDownloadData

        /// <summary>
        /// Uri.Authority carries the port when it is not the scheme's default, so in that case the
        /// string tested against the entries includes the port.
        /// </summary>
        public String ValidateHost(Uri uri)
        {
            return ValidateHost(uri.Authority);
        } // ValidateHost

        /// <summary>
        /// Reads List once, so the whole scan uses one list reference even if
        /// UpdateMostRecentDownloadData swaps in a new one meanwhile.
        /// </summary>
        public String ValidateHost(String host)
        {
            return ValidateHost(List, host, null /* no timeout protection since this should never hit the network layer */);
        }

        #region Parameter-Based Setters

        /// <summary>
        /// Stores this run's CurrentFeedTimeUtc in the delta or full parameter; it relies on
        /// AddParameters having registered these keys, which happens only when isHost was false.
        /// </summary>
        private void UpdateLastFeedUtc(Boolean isDelta)
        {
            if (isDelta)
            {
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        } // UpdateLastFeedUtc

        /// <summary>
        /// Updates the in-memory resume point on every node but persists it to the parameter
        /// container only when a connection is used, so a synthetic node's resume point comes from
        /// whatever data it loads at startup or downloads.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;

            // Persist data for the next run.
            if (UseConnection)
            {
                _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
            }
        } // UpdateMaxChangeDatePrevUtc

        #endregion Parameter-Based Setters

        /// <summary>
        /// Requests the blacklist from the schedule server with MaxChangeDatePrevUtc in the URL,
        /// and on success hands the decompressed response to UpdateMostRecentDownloadData as plain
        /// JSON to be loaded and saved to disk. On failure the timer's log line carries the HTTP
        /// error code and the failing method, and false is returned.
        /// </summary>
        private Boolean DownloadLatest()
        {
            // log copy duration
            var log = Log;
            var watch = new LoggerTimer(log);

            var url = SyntheticNodeUtility.ScheduleServerUrl;
            var lastFedUrl = SyntheticNodeUtility.ConvertScheduleServerUrlToSyntheticNodeFeederUrl(url,
                AvailableObjectType.HostCollectionBlacklist, MaxChangeDatePrevUtc);

            String headersList;
            if (_isSyntheticNode)
            {
                headersList = HttpHeaderUtility.CreateSimpleEncryptedHeadersMachineAndMACAddressIdentifiers(String.Empty);
            }
            else
            {
                headersList = HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier(
                    DateTimeUtility.Format.FullDateAndTimeWithUtc);
            }

            var isSuccess = _winHttp.Run(lastFedUrl, headersList);
            if (isSuccess)
            {
                UpdateMostRecentDownloadData(_winHttp.ResponseDataDecompressed, false, true /* updateToDisk */);
            } // if 
            else
            {
                watch.Suffix = String.Format(CultureInfo.InvariantCulture, "error={0}, method={1}",
                    _winHttp.ErrorCode, _winHttp.LastErrorMethod);
            } // else

            watch.Stop();

            return isSuccess;
        } // DownloadLatest

        /// <summary>
        /// Deletes every file in the input directory that matches searchPattern except
        /// mostRecentFile, compared by full path ignoring case. Nothing is deleted when at most one
        /// file matches, and the timer logs only when at least one file was removed.
        /// </summary>
        private void ClearOldDownloadFiles(String mostRecentFile, String searchPattern)
        {
            // log copy duration
            var watch = new LoggerTimer(Log);
 
            var directoryData = new DirectoryInfo(FileUtility.DirectoryInput);

            if (directoryData.Exists)
            {
                var files = directoryData.GetFiles(searchPattern);
                var length = files.Length;
                if (1 < length)
                {
                    String filePath;
                    for (var i = 0; i < length; i++)
                    {
                        // these files are sorted by the time-string in the file name, so just delete if not the most recent one; saves time, because if files are deleted over time, then this routine doesn't have to run very long, it will be nop if there are no old files
                        filePath = files[i].FullName;
                        if (!String.Equals(filePath, mostRecentFile, StringComparison.OrdinalIgnoreCase))
                        {
                            FileUtility.DeleteSafe(filePath);
                            ++watch.Counter;
                        } // if
                    } // foreach
                } // if
            } // if directory exists

            if (0 < watch.Counter)
                watch.Stop();
        } // ClearOldDownloadFiles

        /// <summary>
        /// Loads the newest JSON download file into the dictionary without writing anything back.
        /// isBrowser swaps 'application' for 'service' in the input directory path, and when that
        /// directory is missing a fixed default directory is tried instead. Only JSON files are
        /// read, as compressed data, and the last match returned by GetFiles is taken as the
        /// newest.
        /// </summary>
        public void ReadMostRecentDownloadFile(Boolean isBrowser)
        {
            // log copy duration
            var watch = new LoggerTimer(Log);
 
            var directory = FileUtility.DirectoryInput;

            if (isBrowser)
            {
                directory = directory.Replace("application", "service");
            }

            var directoryData = new DirectoryInfo(directory);

            if (!directoryData.Exists)
            {
                // we must be in IIS, see if we can find the default file; shouldn't find this file, unless this is the first time the server is starting
                directory = FileUtility.ValidateDirectoryDefaultToSystemDirectoryDriveLetter("d:\\meldalor\\hawk\\syntheticnode\\service\\input");
                directoryData = new DirectoryInfo(directory);
            } // if

            if (directoryData.Exists)
            {
                var files = directoryData.GetFiles(MostRecentDownloadedFileNameJsonSearch);
                var length = files.Length;
                if (0 < length)
                {
                    var file = files[length - 1];
                    var downloadedData = System.IO.File.ReadAllBytes(file.FullName);

                    UpdateMostRecentDownloadData(downloadedData, true /* isCompressed */, false /* updateToDisk */);

                    // The counter is the compressed file size in bytes; it stays 0 and nothing is
                    // logged when no file is found.
                    watch.Counter = downloadedData.Length;
                } // if 
            } // if directory exists

            if (0 < watch.Counter)
                watch.Stop();
        } // ReadMostRecentDownloadFile

        /// <summary>
        /// Parses a JSON list of entries, replaces the dictionary and list in one locked swap, and
        /// sets the resume point to the newest ChangeDate in the data. With updateToDisk it also
        /// stores a compressed copy named after that date, removes older copies and records a
        /// cached metric; disk errors are logged and the in-memory update stays in place.
        /// </summary>
        private void UpdateMostRecentDownloadData(Byte[] downloadData, Boolean isCompressed, Boolean updateToDisk)
        {
            // Null, empty or one-byte input is ignored, leaving the current entries and resume
            // point unchanged.
            if (downloadData == null || 1 >= downloadData.Length)
                return;

            // overhead around 3 seconds to have a logging-session
            var log = Log;
            var watch = new LoggerTimer(log);

            Byte[] uncompressedData = downloadData;
            if (isCompressed)
            {
                uncompressedData = CompressionUtility.Decompress(downloadData);
            } // if

            var json = System.Text.Encoding.UTF8.GetString(uncompressedData);

            var jsonObject = new JsonObject();
            jsonObject.Parse(json);
            List<FeederHostCollectionBlacklist> list = null;
            JsonObject.ConvertJsonObjectToList(jsonObject, ref list);

            // A null list from the conversion is treated as zero entries.
            Int32 listCount = list != null ? list.Count : 0;
            // Capacity of 1 + 2 × count, e.g. 21 for 10 entries, leaves room so adding the entries
            // needs no resize.
            var dictionary = new Dictionary<Int32, FeederHostCollectionBlacklist>(GlobalConstants.One + GlobalConstants.Two * listCount);
            FeederHostCollectionBlacklist item;
            var maxChangeDate = DateTime.MinValue;
            for (var i = 0; i < listCount; i++)
            {
                item = list[i];
                // A repeated id keeps the last entry in the dictionary, while the list still holds
                // both.
                dictionary[item.Id] = item;

                if (item.ChangeDate > maxChangeDate)
                    maxChangeDate = item.ChangeDate;
            } // for

            // this is the most common place where the max-change-date is captured, for both the synthetic node or the feeder job
            UpdateMaxChangeDatePrevUtc(maxChangeDate);

            // An empty download has just set the resume point back to DateTime.MinValue, so the
            // next request asks for everything. Dictionary and list are swapped together under
            // _lockDictionary, so readers never see one from the old data and the other from the
            // new.
            lock (_lockDictionary)
            {
                _dictionary = dictionary;
                _list = list;
            } // lock

            if (list != null)
                watch.Counter = list.Count;

            if (updateToDisk)
            {
                try
                {
                    // The file name uses the newest ChangeDate, so identical data maps to the same
                    // file and overwrites it.
                    var path = GetMostRecentDownloadedFileNameJson(maxChangeDate);
                    var fileInfo = new FileInfo(path);
                    if (!Directory.Exists(fileInfo.DirectoryName))
                    {
                        Directory.CreateDirectory(fileInfo.DirectoryName);
                    }

                    // update the most recent downloaded file
                    System.IO.File.WriteAllBytes(path, isCompressed ? downloadData : CompressionUtility.Compress(uncompressedData));
                    // Refresh reloads the file's size and times, which the cached metric below
                    // reads.
                    fileInfo.Refresh();

                    watch.Suffix = String.Format(CultureInfo.InvariantCulture, "new-file={0}", path);

                    // clear any previously downloaded files
                    ClearOldDownloadFiles(path, MostRecentDownloadedFileNameJsonSearch);

                    // update the metric-information on this object, since it will be used again in the future; just reusing the memory-metric
                    AddCachedMetric(new FeederMetric(watch.UtcStartTime, true, watch.Counter, watch.Span, fileInfo));
                } // try
                // tolerant: errors are logged
                catch (Exception ex)
                {
                    // Errors are only logged when a logger exists; the timer still stops below
                    // either way.
                    if (log != null)
                    {
                        log.Exception(ex);
                    }
                } // catch
            } // if writeToDisk
            watch.Stop();
        } // UpdateMostRecentDownloadData

        /// <summary>
        /// Recomputes the newest change date of the held entries and, when it is later than the
        /// resume point, makes sure compressed JSON, MessagePack and ProtoBuf payloads for that
        /// date exist in memory and, with writeToDisk, on disk. When the data holds no newer
        /// change, nothing is done.
        /// </summary>
        private void DoWorkReadingHelper(Boolean writeToDisk)
        {
            // overhead around 3 seconds to have a logging-session
            var log = Log;
            var watch = new LoggerTimer(log);

            // make sure to recreate the file on disk if it is older than the last change (only active items count)
            var maxChangeDate = DateTime.MinValue;
            var maxChangeDateActive = DateTime.MinValue;
            DateTime currentChangeDate;
            FeederHostCollectionBlacklist item;
            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    foreach (var entry in _dictionary)
                    {
                        item = entry.Value;

                        currentChangeDate = item.ChangeDate;
                        if (currentChangeDate > maxChangeDate)
                            maxChangeDate = currentChangeDate;

                        // the synthetic node doesn't use the is-active parameter
                        if ((!_isSyntheticNode) && item.IsActiveActual && currentChangeDate > maxChangeDateActive)
                        {
                            maxChangeDateActive = currentChangeDate;
                        } // if
                    }
                } // if
            } // lock

            // The body needs a non-empty dictionary with a date later than MaxChangeDatePrevUtc:
            // entries dated 09:00 and 10:00 against a resume point of 09:30 go ahead with 10:00,
            // while a second call with the same data stops here because the resume point is now
            // 10:00.
            if (!maxChangeDate.Equals(DateTime.MinValue) && maxChangeDate > MaxChangeDatePrevUtc)
            {
                UpdateMaxChangeDatePrevUtc(maxChangeDate);

                if (!_isSyntheticNode)
                {
                    _maxChangeDatePrevUtcActive = maxChangeDateActive;
                } // if

                // All three names share the same date, so finding all three means payloads for
                // this exact data state were already produced.
                var filePathJson = GetMostRecentDownloadedFileNameJson(maxChangeDate);
                var filePathMessagePack = GetMostRecentDownloadedFileNameMessagePack(maxChangeDate);
                var filePathProtoBuf = GetMostRecentDownloadedFileNameProtoBuf(maxChangeDate);

                try
                {
                    // Any missing file forces all three payloads to be rebuilt from the
                    // dictionary; when all three exist they are read back instead, even when
                    // writeToDisk is false.
                    if (!System.IO.File.Exists(filePathJson) || !System.IO.File.Exists(filePathMessagePack) || !System.IO.File.Exists(filePathProtoBuf))
                    {
                        List<JsonObject> listItems = null;
                        List<JsonObject> listByteDictionaryItems = null;
                        List<FeederHostCollectionBlacklistDataContract> listDataContract = null;

                        lock (_lockDictionary)
                        {
                            // Reaching this point means the first scan found entries, so
                            // _dictionary is expected to be non-null; the capacities are sized to
                            // the whole dictionary, though only active entries are added.
                            listItems = new List<JsonObject>(GlobalConstants.One + _dictionary.Count);
                            listByteDictionaryItems = new List<JsonObject>(GlobalConstants.One + _dictionary.Count);
                            listDataContract = new List<FeederHostCollectionBlacklistDataContract>(GlobalConstants.One + _dictionary.Count);

                            foreach (var entry in _dictionary)
                            {
                                item = entry.Value;

                                // skip it if not active
                                if (item.IsActiveActual)
                                {
                                    // JSON comes from the item itself, while MessagePack and
                                    // ProtoBuf both come from the same
                                    // FeederHostCollectionBlacklistDataContract.
                                    listItems.Add(JsonObject.ConvertObjectToJsonObject(item));

                                    var dataContract = new FeederHostCollectionBlacklistDataContract(item);
                                    listByteDictionaryItems.Add(JsonObject.ToJsonByteDictionary(dataContract));
                                    listDataContract.Add(dataContract);
                                } // if active
                            }
                        } // lock

                        // save to a file; and then save the bytes in memory for later responses
                        var jsonObject = new JsonObject(listItems);
                        // The JSON text is UTF-8 encoded before compression, matching the UTF-8
                        // decoding in UpdateMostRecentDownloadData.
                        var dataJson = jsonObject.ToString();
                        var dataCompressedJson = CompressionUtility.Compress(System.Text.Encoding.UTF8.GetBytes(dataJson));

                        jsonObject = new JsonObject(listByteDictionaryItems);

                        var dataCompressedMessagePack = CompressionUtility.Compress(jsonObject.ToByteArray());

                        // The ProtoBuf payload is a single ListFeederHostCollectionBlacklist
                        // message that holds the data-contract list.
                        var dataCompressedProtoBuf = CompressionUtility.Compress(ProtoBufSerializer.SerializeToByteArray(new ListFeederHostCollectionBlacklist() { Items = listDataContract }));

                        if (writeToDisk)
                        {
                            // Files are written before the in-memory arrays change; if a write
                            // throws, the catch below logs it and the previous payloads stay in
                            // memory.
                            System.IO.File.WriteAllBytes(filePathJson, dataCompressedJson);
                            System.IO.File.WriteAllBytes(filePathMessagePack, dataCompressedMessagePack);
                            System.IO.File.WriteAllBytes(filePathProtoBuf, dataCompressedProtoBuf);
                        }

                        lock (_lockHostCollectionBlacklist)
                        {
                            // Swapped under the same static lock that GetLatestDownloadData takes,
                            // so a reader gets either the old or the new array for a format, never
                            // a half-updated set.
                            _mostRecentDownloadedFileDataJson = dataCompressedJson;
                            _mostRecentDownloadedFileDataMessagePack = dataCompressedMessagePack;
                            _mostRecentDownloadedFileDataProtoBuf = dataCompressedProtoBuf;
                        } // lock

                        // delete old copies
                        if (writeToDisk)
                        {
                            // Old copies are removed only after the new files exist, so there is
                            // no moment with neither old nor new files on disk.
                            ClearOldDownloadFiles(filePathJson, MostRecentDownloadedFileNameJsonSearch);
                            ClearOldDownloadFiles(filePathMessagePack, MostRecentDownloadedFileNameMessagePackSearch);
                            ClearOldDownloadFiles(filePathProtoBuf, MostRecentDownloadedFileNameProtoBufSearch);
                        }
                    }
                    else
                    {
                        // in memory is in sync with files on disk
                        lock (_lockHostCollectionBlacklist)
                        {
                            // The stored compressed bytes are read as they are, so the disk files
                            // and the served payloads are byte-identical.
                            _mostRecentDownloadedFileDataJson = System.IO.File.ReadAllBytes(filePathJson);
                            _mostRecentDownloadedFileDataMessagePack = System.IO.File.ReadAllBytes(filePathMessagePack);
                            _mostRecentDownloadedFileDataProtoBuf = System.IO.File.ReadAllBytes(filePathProtoBuf);
                        } // lock
                    }

                    // log metric
                    watch.Counter = _mostRecentDownloadedFileDataJson.Length + _mostRecentDownloadedFileDataMessagePack.Length + 
                                    _mostRecentDownloadedFileDataProtoBuf.Length;

                    // The logged counter is the combined byte size of the three payloads; on an
                    // exception the timer is not stopped and only the exception is logged.
                    watch.Stop();
                } // try
                catch (Exception ex)
                {
                    log.Exception(ex);
                } // catch
            } // if
        } // DoWorkReadingHelper

        #endregion Instance Methods
    } // class FeederHostCollectionBlacklistJob
} // MivoRia.Hawk.Common.BackEndDataObjects.Feeder
