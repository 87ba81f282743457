/*
 * Drives bulk database loading for one named controller. It scans the watched directories for
 * control files that match the configured patterns and deserializes each new one into a DbBulk
 * held in a pending dictionary. It then admits pending files to a FIFO queue, which
 * GetNextControlFile drains, next to a JobPool of DbBulkJob workers built with this controller.
 * Queueing allows one in-flight file per table, or up to _maxShards distinct shards for sharded
 * DbBulks, and RemoveControlFile frees the slot again. When condensing is enabled, groups of
 * pending files with the same prefix and definition are first merged into one combined binary
 * file. Three locks split the shared state: one for the queue and pending and in-use tables, one
 * for the stats cache written on each DoWork, and one for per-file deadlock counts.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Runs as a Job whose DoWork performs the scan, condense and queue cycle, and as an
    /// IMonitorQuery whose GetMonitorResults renders the HTML status page.
    /// </summary>
    public class DbBulkJobController : Job, IMonitorQuery
    {
        public const string ClassName = "DbBulkJobController";

        /// <summary>
        /// Serves as both the initial dictionary capacity and the flush threshold for condensing: a
        /// merge buffer is written out once it holds more keys than this.
        /// </summary>
        public const int CondensingMaxRecordsCapacityDefault = 1000000;
        /// <summary>
        /// With 3600, a condensing pass runs at most once per 3600 seconds of the clock that
        /// CheckForNextControlFiles uses.
        /// </summary>
        public const int CondensingRunFreqSecDefault = 3600; // 1-hour

        /// <summary>
        /// Each limit holds a default first, then a lower and an upper bound; the constructor
        /// validates the condensing capacity against 1000 to 10000000.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterCondensingMaxRecordsCapacityLimits = new ConfigParameterIntegerLimits(CondensingMaxRecordsCapacityDefault, 1000, 10000000);
        public static readonly ConfigParameterIntegerLimits ParameterCondensingRunFreqSecLimits = new ConfigParameterIntegerLimits(CondensingRunFreqSecDefault, 0, 24 * 3600);
        /// <summary>
        /// Bounds for the DbBulkMaxCachedStats setting, which sizes the persisted list of finished
        /// DbBulk stats.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxCachedStatsLimits = new ConfigParameterIntegerLimits(1000, 100, 10000);
        /// <summary>
        /// Bounds for the monitor page's 'count' parameter: default 100, range 10 to 200.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits MonitorParameterCountLimits = new ConfigParameterIntegerLimits(100, 10, 200);

        // This byte sequence is "\n" for UTF8.
        private static readonly byte[] RecordSeparatorBytes = Encoding.UTF8.GetBytes("\n");

        /// <summary>
        /// Used in HandleDbBulkExceptions against exception messages; it is case-sensitive and
        /// unanchored, so any message containing 'deadlocked' matches.
        /// </summary>
        private static readonly Regex DeadlockedException = new Regex(".*deadlocked.*", RegexOptions.Compiled);
        /// <summary>
        /// A message that matches is logged as a warning rather than at the level DatabaseUtility
        /// would pick.
        /// </summary>
        private static readonly Regex NotFoundException = new Regex(@"The data-file '.*' does not exist.", RegexOptions.Compiled);

        /// <summary>
        /// {0} is the lowercased controller name, so each controller has its own cache file in
        /// FileUtility.DirectoryCache.
        /// </summary>
        private const string CacheFileFormat = "db_bulk_job_controller_cache_{0}.dat.gz";
        private const byte CurrentVersion = 1;

        /// <summary>
        /// Captures everything before the final '_digits.dat[.gz].ctl' tail. The lazy group still
        /// widens past earlier underscores, so 'a_b_12.dat.ctl' yields 'a_b' and
        /// 'orders_7.dat.gz.ctl' yields 'orders'.
        /// </summary>
        private static readonly Regex RegexControlFilePrefix = new Regex(@"^(.+?)_\d+\.dat(?:\.gz)?\.ctl$", RegexOptions.Compiled);

        /// <summary>
        /// Static and read only in the constructor, so a value set through AddParameters affects
        /// only controllers created after it has been applied.
        /// </summary>
        private static int _maxCachedStats = ParameterMaxCachedStatsLimits.DefaultInt;

        private const string ParameterMaxCachedStats = "DbBulkMaxCachedStats";
        private const string ParameterMaxCachedStatsDescription = "Specifies the max-#-of-db-bulk stats to cache.";

        private const string MonitorParameterCount = "count";
        private const string MonitorParameterIndex = "index";
        /// <summary>
        /// A table name removes that one table from the tables in use; the value 'all'
        /// (case-insensitive) clears every table.
        /// </summary>
        private const string MonitorParameterRemoveTable = "remove_table";
        private const string MonitorParameterRemoveTableValueAll = "all";

        /// <summary>
        /// Appended to a group's prefix to name the combined output file of a condensing pass.
        /// </summary>
        private const string SuffixCombined = "_combined";

        /// <summary>
        /// Metric key and description formats; {0} is the controller name in each of them.
        /// </summary>
        private const string TimeIntervalKeyArchiveCleanupCountFormat = "{0}-archive-cleanup-files";
        private const string TimeIntervalKeyArchiveCleanupSpanFormat = "{0}-archive-cleanup-span";
        private const string TimeIntervalKeyArchiveCleanupSpanDescriptionFormat = "This measures the #-of-msec to do archived file expirations for the '{0}' database.";
        private const string TimeIntervalKeyArchiveRetryCountFormat = "{0}-archive-retry-files";
        private const string TimeIntervalKeyArchiveRetrySpanFormat = "{0}-archive-retry-span";
        private const string TimeIntervalKeyArchiveRetrySpanDescriptionFormat = "This measures the #-of-msec to move retry-archived files for retrying for the '{0}' database.";
        private const string TimeIntervalKeyCondenseFilesFormat = "{0}-condense-files";
        private const string TimeIntervalKeyCondenseFilesDescriptionFormat = "This counts the #-of-files that got condensed for the '{0}' database.";
        private const string TimeIntervalKeyCondenseSpanFormat = "{0}-condense-span";
        private const string TimeIntervalKeyCondenseSpanDescriptionFormat = "This measures the #-of-msec it took to do file condensing for the '{0}' database.";
        private const string TimeIntervalKeyNonArchivedCleanupCountFormat = "{0}-non-archive-cleanup-files";

        private static readonly string TimeIntervalKeyArchiveCleanupCountDescriptionFormat = "This measures the #-of-archived files for the '{0}' database that got deleted due to expiration, as per the 'DbBulkMinDaysOldToDeleteArchivedFiles' configuration setting.";
        private static readonly string TimeIntervalKeyArchiveRetryCountDescriptionFormat = "This measures the #-of-retry-archived files for the '{0}' database that got moved for retrying, as per the 'DbBulkAutoRetryMaxAgeDays' configuration setting.";
        private static readonly string TimeIntervalKeyNonArchivedCleanupCountDescriptionFormat = "This measures the #-of-non-archived files for the '{0}' database that got deleted due to expiration, as per the 'DbBulkMinDaysOldToDeleteNonArchivedFiles' configuration setting.\r\nThis only measures when non-archived files get removed.";

        /// <summary>
        /// Set by AddToCache and cleared once DoWork has written the cache, so the file is
        /// rewritten only after a change.
        /// </summary>
        private bool _hasCacheChanged = false;
        /// <summary>
        /// The first DoWork does the one-time startup: it logs the parameters, scans, starts the
        /// job pool and enables the watchers.
        /// </summary>
        private bool _isFirstRun = true;

        private ConfigParameterContainer _subParameters;

        /// <summary>
        /// Control files ready for a worker, in the order UpdateQueue or UpdateQueueItem admitted
        /// them; guarded by _lockControlFiles.
        /// </summary>
        private Queue<string> _queueControlFiles = new Queue<string>();

        /// <summary>
        /// Maps a table name to the DbBulk that first claimed it and the set of shard names
        /// currently held ('' for unsharded). An entry exists only while at least one shard is
        /// held.
        /// </summary>
        private Dictionary<string, (DbBulk Item1, HashSet<string> Item2)> _dictionaryTablesInUse
            = new Dictionary<string, (DbBulk, HashSet<string>)>();
        /// <summary>
        /// Holds every known control file, queued or not. Scanned files are keyed by lowercased
        /// path and combined files by their built path; an entry stays after dequeue until
        /// RemoveControlFile drops it.
        /// </summary>
        private Dictionary<string, DbBulk> _dictionaryControlFileToDbBulk = new Dictionary<string, DbBulk>();
        /// <summary>
        /// Deadlock counts keyed by DbBulk.ControlFile; they are shown on the monitor page and
        /// pruned by RemoveDeadlockedFilesThatNoLongerExist.
        /// </summary>
        private Dictionary<string, int> _dictionaryDeadlockExceptionsPerFile = new Dictionary<string, int>();

        private DatabaseKind _dbKind = DatabaseKind.Unknown;

        /// <summary>
        /// Compiled ignore patterns from SetControlFilePatternsIgnore; a file matching any of them
        /// is copied to archive_ignore instead of being loaded.
        /// </summary>
        private List<Regex> _listControlFileRegexPatternsIgnore = new List<Regex>();
        /// <summary>
        /// Search patterns used for each watched directory; the first one also serves as the
        /// file-system watcher filter.
        /// </summary>
        private List<string> _listControlFilePatterns = new List<string>();

        /// <summary>
        /// Stays at MinValue until the first condensing pass; it gates the CondensingRunFreqSec
        /// interval and the condensing rows on the monitor page.
        /// </summary>
        private DateTime _lastCondensingTimestampUtc;

        /// <summary>
        /// Key-to-record buffer for the current DoCondensing call, shared with
        /// HandleRecordForCondensing and OutputCondensedRecords.
        /// </summary>
        private Dictionary<string, DataRecord> _dictionaryRecordsCondensed;

        /// <summary>
        /// Both are clamped in the constructor: connections to 1..64 (this is also the worker
        /// count) and shards to 1..8.
        /// </summary>
        private int _maxConnections = 0;
        private int _maxShards = 0;

        private List<string> _listDirectoriesToWatch = new List<string>();
        /// <summary>
        /// Created lazily by AddDirectoryToWatch, only when watchers are requested and the
        /// directory exists; otherwise it stays null.
        /// </summary>
        private List<FileSystemWatcher> _listWatchers = null;

        private string _connectionString;
        private string _monitorName;
        private string _monitorDescription;

        /// <summary>
        /// Recent finished DbBulk stats, persisted under the cache directory and shown on the
        /// monitor page; guarded by _lockCache.
        /// </summary>
        private ListJob<DbBulk> _listJobCachedStats;

        /// <summary>
        /// Created by StartJobs on the first DoWork. It is null before that, so every use goes
        /// through a null check.
        /// </summary>
        private JobPool _jobPool = null;
        private TimeIntervalMetricJob _timeIntervalMetricJob = null;

        /// <summary>
        /// _lockControlFiles guards the queue, the pending dictionary and the tables in use. It is
        /// taken again, reentrantly, by the count properties and by UpdateQueue when called from
        /// RemoveControlFile.
        /// </summary>
        private object _lockControlFiles = new object();
        private object _lockCache = new object();
        private object _lockDeadlockExceptions = new object();
        private object _lockDynamoDBUploaders = new object();
        private object _lockKafkaUploaders = new object();

        /// <summary>
        /// Current times a single DoCondensing group; Total spans a whole condensing pass.
        /// </summary>
        private StopWatch _watchCondensedCurrent = new StopWatch();
        private StopWatch _watchCondensedTotal = new StopWatch();

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// Files admitted to the queue but not yet taken by GetNextControlFile.
        /// </summary>
        public int CountControlFilesQueued
        {
            get
            {
                lock (_lockControlFiles)
                {
                    return _queueControlFiles.Count;
                }
            }
        }
        /// <summary>
        /// Known files not yet admitted (IsQueued false): they wait on a busy table or shard, or
        /// were found since the last queue update.
        /// </summary>
        public int CountControlFilesPending
        {
            get
            {
                lock (_lockControlFiles)
                {
                    return _dictionaryControlFileToDbBulk
                        .Where(x => (!x.Value.IsQueued))
                        .Count();
                }
            }
        }
        /// <summary>
        /// All known files: pending, queued, and dequeued but not yet removed.
        /// </summary>
        public int CountControlFilesTotal
        {
            get
            {
                lock (_lockControlFiles)
                {
                    return _dictionaryControlFileToDbBulk.Count;
                }
            }
        }
        /// <summary>
        /// Number of tables holding at least one shard slot.
        /// </summary>
        public int CountTablesInUse
        {
            get
            {
                lock (_lockControlFiles)
                {
                    return _dictionaryTablesInUse.Count;
                }
            }
        }

        /// <summary>
        /// Control file of the combined output being built; null outside DoCondensing. The monitor
        /// shows per-file rows only while it is set.
        /// </summary>
        public string CurrentCondensingFile { get; private set; }

        /// <summary>
        /// Set at the start of a condensing pass and reset to zero at its end, so the monitor shows
        /// the condensing totals only while a pass runs.
        /// </summary>
        public int CurrentCountCondensingFileGroups { get; private set; } = 0;
        public int CurrentCountCondensingFileGroupsCompleted { get; private set; } = 0;

        /// <summary>
        /// Per-group file counts, reset by each DoCondensing call; the Total pair accumulates
        /// across the groups of one pass and is reset when the pass ends.
        /// </summary>
        public long CurrentCountCondensedFilesFailure { get; private set; } = 0;
        public long CurrentCountCondensedFilesSuccess { get; private set; } = 0;

        public long CurrentCountTotalCondensedFilesFailure { get; private set; } = 0;
        public long CurrentCountTotalCondensedFilesSuccess { get; private set; } = 0;

        public DatabaseKind DbKind
        {
            get { return _dbKind; }
            set { _dbKind = value; }
        }
        public bool EnableCondensing { get; set; } = false;
        public int FailureCooldownSec { get; }

        public int CondensingMaxRecordsCapacity { get; set; } = CondensingMaxRecordsCapacityDefault;
        public int CondensingRunFreqSec { get; set; } = CondensingRunFreqSecDefault;

        public bool IsDynamoDB
        {
            get { return (_dbKind == DatabaseKind.DynamoDB); }
        }

        public bool IsKafka
        {
            get { return (_dbKind == DatabaseKind.Kafka); }
        }

        public string MonitorName { get { return _monitorName; } }
        public string MonitorDescription { get { return _monitorDescription; } }

        /// <summary>
        /// Lowercases the name first, so the job name, the monitor name ('db-bulk-' + name) and the
        /// cache file name all use the lowercase form. It clamps the numeric arguments and
        /// registers with the monitor singleton, so the page exists before Initialize or the first
        /// DoWork.
        /// </summary>
        public DbBulkJobController(string name, ConfigParameterContainer subParameters, int maxConnections,
            DatabaseKind dbKind = DatabaseKind.Unknown, int runFrequencySec = 20,
            bool enableCondensing = false, int condensingRunFreqSec = CondensingRunFreqSecDefault,
            int condensingMaxRecordsCapacity = CondensingMaxRecordsCapacityDefault,
            int maxShards = 1, int failureCooldownSec = 5)
        {
            // Lowercase the name.
            name = name.ToLowerInvariant();

            Name = name;

            _dbKind = dbKind;
            // Example: maxConnections 0 becomes 1 and 100 becomes 64; maxShards 12 becomes 8.
            _maxConnections = Math.Min(64, Math.Max(maxConnections, 1));
            _maxShards = Math.Min(8, Math.Max(maxShards, 1));
            FailureCooldownSec = Math.Max(failureCooldownSec, 0);

            RunFrequencySec = runFrequencySec;

            // Handle the parameters.

            _subParameters = subParameters;

            // Monitors.

            _monitorName = string.Format(CultureInfo.InvariantCulture, "db-bulk-{0}", name);
            _monitorDescription = string.Format(CultureInfo.InvariantCulture,
                "Displays the db-bulk stats for the controller name \"{0}\"." +
                "<br/>Use the '{1}' parameter (default=0) to specify the starting index for retrieving records." +
                "<br/>Use the '{2}' parameter (default={3}, min={4}, max={5}) to specify the #-of-records to retrieve." +
                "<br/>Use the '{6}' parameter to remove a specific table from the tables-in-use (in case of a table being stuck), and use the value '{7}' to clear all the tables in use.",
                name, MonitorParameterIndex,
                MonitorParameterCount, MonitorParameterCountLimits.DefaultInt,
                MonitorParameterCountLimits.MinInt, MonitorParameterCountLimits.MaxInt,
                MonitorParameterRemoveTable, MonitorParameterRemoveTableValueAll);

            // Built with the _maxCachedStats value current at this moment; the cache contents are
            // read later, in Initialize.
            _listJobCachedStats = new ListJob<DbBulk>(CurrentVersion, string.Format(CultureInfo.InvariantCulture, CacheFileFormat, name),
                FileUtility.DirectoryCache, _maxCachedStats);

            MonitorQuerySingleton.Instance.Add(this);

            // Condensing properties.

            EnableCondensing = enableCondensing;
            CondensingRunFreqSec = condensingRunFreqSec;
            // Only the capacity is validated here; the limits clamp it to 1000..10000000 as their
            // bounds define.
            CondensingMaxRecordsCapacity = ParameterCondensingMaxRecordsCapacityLimits.Validate(condensingMaxRecordsCapacity);
        }

        /// <summary>
        /// Registers the DbBulkMaxCachedStats setting. Its setter writes the static
        /// _maxCachedStats, which all controllers share.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(new IntConfigParameter(ParameterMaxCachedStats, ParameterMaxCachedStatsDescription,
                ParameterMaxCachedStatsLimits, x => _maxCachedStats = x));
        }

        // This first compares by FileInfo.CreationTime, then by FileInfo.LastWriteTime, and then by file name.
        private static int CompareFilesByCreationTime((string Item1, DbBulk Item2) item1, (string Item1, DbBulk Item2) item2)
        {
            // Each call builds fresh FileInfo objects and reads file times, so sorting touches the
            // file system on every comparison. The final case-insensitive ordinal name compare
            // keeps ties in a fixed order.
            string file1 = item1.Item1;
            string file2 = item2.Item1;

            var fileInfo1 = new FileInfo(file1);
            var fileInfo2 = new FileInfo(file2);

            int result = fileInfo1.CreationTimeUtc.CompareTo(fileInfo2.CreationTimeUtc);

            if (result == 0)
            {
                result = fileInfo1.LastWriteTimeUtc.CompareTo(fileInfo2.LastWriteTimeUtc);

                if (result == 0)
                {
                    result = string.Compare(file1, file2, StringComparison.OrdinalIgnoreCase);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null for names outside the '&lt;prefix&gt;_&lt;digits&gt;.dat[.gz].ctl' shape;
        /// CheckForCondensingPendingFiles then treats the file as not condensable.
        /// </summary>
        private static string GetDefaultPrefix(string file)
        {
            var fileInfo = new FileInfo(file);
            var match = RegexControlFilePrefix.Match(fileInfo.Name);

            if (match.Success == false)
            {
                return null;
            }

            return match.Groups[1].ToString();
        }

        /// <summary>
        /// The first run scans before StartJobs, so the queue already holds work when the workers
        /// start; the Resume inside UpdateQueue is skipped while _jobPool is null. Watchers are
        /// enabled last, so their events arrive only once the pool exists. Later runs only rescan
        /// and then flush the cache if it changed.
        /// </summary>
        public override bool DoWork()
        {
            if (_isFirstRun == true)
            {
                _subParameters?.LogParameters(Name);

                CheckForNextControlFiles();

                StartJobs();

                EnableWatchers();

                _isFirstRun = false;
            }
            else
            {
                CheckForNextControlFiles();
            }

            // Do caching outside of _lockControlFiles.
            lock (_lockCache)
            {
                if (_hasCacheChanged == true)
                {
                    _listJobCachedStats.ReadWrite(false);
                    _hasCacheChanged = false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses index, count and remove_table, then copies the requested slice of cached stats
        /// under _lockCache. It then writes the counters, the tables in use (after any requested
        /// removal), the deadlock counts, condensing progress, the DbBulk of each active DbBulkJob,
        /// and the cached slice.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var html = new HtmlWriter();

            var format = MonitorFormat.Html;

            int index = 0;
            int count = MonitorParameterCountLimits.DefaultInt;
            int countCached;
            int last;
            int first;

            var content = new List<DbBulk>();

            IList<DbBulk> allCached;

            string parameterTableRemove = null;

            if (parameters != null)
            {
                // Only a positive integer moves the start; negative or unparsable values leave it
                // at 0.
                if (parameters.TryGetValue(MonitorParameterIndex, out string value) == true && int.TryParse(value, out int indexValue) == true && 0 < indexValue)
                {
                    index = indexValue;
                }
                if (parameters.TryGetValue(MonitorParameterCount, out value) == true && int.TryParse(value, out indexValue) == true)
                {
                    // Passed through the count limits (default 100, range 10 to 200).
                    count = MonitorParameterCountLimits.Validate(indexValue);
                }
                if (parameters.TryGetValue(MonitorParameterRemoveTable, out value) == true)
                {
                    parameterTableRemove = value;
                }
            }

            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));

            lock (_lockCache)
            {
                allCached = _listJobCachedStats.ListData;
                countCached = allCached.Count;
                // index counts back from the end of the cached list. Example: 250 cached, index 0,
                // count 100 gives last 249 and first 150, so entries 150..249; index 300 gives
                // last -51 and nothing is copied.
                last = countCached - 1 - index;
                if (0 <= last)
                {
                    first = Math.Max(0, last - (count - 1));
                    for (int i = first; i <= last; i++)
                    {
                        content.Add(allCached[i]);
                    }
                }
            }

            html.Table().TableKeyValueHeader().TableKeyValueRecord("Max-Connections", _maxConnections).TableKeyValueRecord("Max-Shards", _maxShards);

            // The count properties below take this same lock again, which the reentrant Monitor
            // lock allows.
            lock (_lockControlFiles)
            {
                html.TableKeyValueRecord("Count-Control-Files (queued)", CountControlFilesQueued)
                    .TableKeyValueRecord("Count-Control-Files (pending)", CountControlFilesPending)
                    .TableKeyValueRecord("Count-Control-Files (total)", CountControlFilesTotal);

                int countTablesInUse = CountTablesInUse;
                // Removal is a manual release for a stuck table: once the table is gone,
                // UpdateQueueItem can admit another file for it. A single-name lookup is
                // case-sensitive against the stored table name.
                if (0 < countTablesInUse && string.IsNullOrEmpty(parameterTableRemove) == false)
                {
                    string parameterTableRemoved = null;

                    if (string.Equals(parameterTableRemove, MonitorParameterRemoveTableValueAll, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        parameterTableRemoved = string.Join(", ", _dictionaryTablesInUse.Keys);
                        _dictionaryTablesInUse.Clear();
                    }
                    else
                    {
                        if (_dictionaryTablesInUse.Remove(parameterTableRemove) == true)
                        {
                            parameterTableRemoved = parameterTableRemove;
                        }
                    }

                    if (string.IsNullOrEmpty(parameterTableRemoved) == false)
                    {
                        html.TableKeyValueRecord("Tables-In-Use (removed)", parameterTableRemoved);
                        // Recounting after an 'all' removal makes the tables section below show
                        // only a blank cell.
                        countTablesInUse = _dictionaryTablesInUse.Count;
                    }
                }

                if (0 < countTablesInUse)
                {
                    html.Tr().Td("Tables-In-Use").Td();
                    html.Table().Tr().Th("Table").Th("Shards").TrEnd();
                    foreach (var pair in _dictionaryTablesInUse)
                    {
                        html.Tr().Td(pair.Key).Td(string.Join(", ", pair.Value.Item2)).TrEnd();
                    }
                    html.TableEnd();
                }
                else
                {
                    html.Space();
                }
                html.TdEnd().TrEnd();
            }

            html.TableKeyValueRecord("Count-Cached-Stats", countCached)
                .TableKeyValueRecord("Requested-Index-Start", index)
                .TableKeyValueRecord("Requested-Count", count)
                .TableKeyValueRecord("Retrieved-Count", content.Count);

            GetMonitorContentDeadlockExceptions(html);

            // Condensing rows appear only after the first pass. The totals appear only while a
            // pass runs, because the group count is reset to zero when it ends.
            if (_lastCondensingTimestampUtc.Equals(DateTime.MinValue) == false)
            {
                html.TableKeyValueRecord("Last-Condensing-Timestamp (UTC)", DateTimeUtility.GetString(_lastCondensingTimestampUtc, DateTimeUtility.Format.MonitorHumanReadableFriendlyUtc));

                int countGroups = CurrentCountCondensingFileGroups;
                int countGroupsCompleted = CurrentCountCondensingFileGroupsCompleted;

                if (0 < countGroups)
                {
                    html.TableKeyValueRecord("Total-Condensed-Files-Success", string.Format("{0:n0}", CurrentCountTotalCondensedFilesSuccess));
                    html.TableKeyValueRecord("Total-Condensed-Files-Failure", string.Format("{0:n0}", CurrentCountTotalCondensedFilesFailure));
                    html.TableKeyValueRecord("Total-Condensing-File-Groups", string.Format("{0:n0} (completed={1:n0})", countGroups, countGroupsCompleted));
                    html.TableKeyValueRecord("Total-Condensing-File-Groups-Span (sec)", string.Format("{0:f0}", _watchCondensedTotal.Span));

                    string condensingFile = CurrentCondensingFile;
                    if (string.IsNullOrEmpty(condensingFile) == false)
                    {
                        html.TableKeyValueRecord("Current-Condensed-Files-Success", string.Format("{0:n0}", CurrentCountCondensedFilesSuccess));
                        html.TableKeyValueRecord("Current-Condensed-Files-Failure", string.Format("{0:n0}", CurrentCountCondensedFilesFailure));
                        html.TableKeyValueRecord("Current-Condensing-File", condensingFile);
                        html.TableKeyValueRecord("Current-Condensing-File-Span (sec)", string.Format("{0:f0}", _watchCondensedCurrent.Span));
                    }
                }
            }

            html.TableEnd().Hr(2);

            // Active jobs are read through the pool. Only DbBulkJob workers with a DbBulkObject
            // are listed, with the header before the first row and the footer after the last.
            int countActiveJobs = _jobPool?.CountJobs ?? 0;
            if (0 < countActiveJobs)
            {
                var listDbBulkActive = new List<DbBulk>(countActiveJobs);
                _jobPool.DoActionForEachJob(x =>
                    {
                        if (x is DbBulkJob job)
                        {
                            DbBulk dbBulk = job.DbBulkObject;
                            if (dbBulk != null)
                            {
                                listDbBulkActive.Add(dbBulk);
                            }
                        }
                    });

                int cTmp = listDbBulkActive.Count;
                if (0 < cTmp)
                {
                    DateTime utcNow = DateTime.UtcNow;
                    html.Bold("Active-Jobs:").Br();
                    for (int i = 0; i < cTmp; i++)
                    {
                        var dbBulk = listDbBulkActive[i];
                        if (i == 0)
                        {
                            html.Append(dbBulk.GetMonitorHeader(format, false));
                        }
                        html.Append(dbBulk.GetMonitorContent(format, false, utcNow));
                        if (i == cTmp - 1)
                        {
                            html.Append(dbBulk.GetMonitorFooter(format));
                        }
                    }
                    html.Hr(2);
                }
            }

            if (0 < content.Count)
            {
                html.Bold("Most-Recent-Jobs-Cache:").Br();
                html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, content, true, -1));
            }

            html.BodyEndHtmlEnd();

            return html.ToString();
        }

        /// <summary>
        /// Writes a nested table of control file and deadlock count under _lockDeadlockExceptions;
        /// it writes nothing when no file has deadlocked.
        /// </summary>
        public void GetMonitorContentDeadlockExceptions(HtmlWriter w)
        {
            lock (_lockDeadlockExceptions)
            {
                int count = _dictionaryDeadlockExceptionsPerFile.Count;
                if (0 < count)
                {
                    w.Tr().Td("Deadlock-Exceptions").Td();

                    w.Table().Tr().Th("Control-File").Th("Count-Exceptions").TrEnd();
                    foreach (var x in _dictionaryDeadlockExceptionsPerFile)
                    {
                        w.Tr().Td(x.Key).Td(x.Value).TrEnd();
                    }
                    w.TableEnd().TdEnd().TrEnd();
                }
            }
        }

        /// <summary>
        /// Takes the shared metric job before base initialization, then fills the stats cache with
        /// ReadWrite(true) and sorts it.
        /// </summary>
        protected override void Initialize()
        {
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;

            base.Initialize();

            _listJobCachedStats.ReadWrite(true);
            _listJobCachedStats.Sort();
        }

        /// <summary>
        /// Stops the worker pool (10000 is passed to Stop) before the final cache write, so stats
        /// added through AddToCache while workers finish are written with it.
        /// </summary>
        protected override void Terminate()
        {
            _jobPool?.Stop(10000);

            lock (_lockCache)
            {
                _listJobCachedStats.ReadWrite(false);
            }

            base.Terminate();
        }

        /// <summary>
        /// Creates one DbBulkJob per allowed connection, each built with this controller; the pool
        /// carries the connection string, database kind and logger.
        /// </summary>
        private void StartJobs()
        {
            _jobPool = new JobPool(Name, _maxConnections, _connectionString, DbKind)
            {
                Log = Log,
            };

            for (int i = 0; i < _maxConnections; i++)
            {
                _jobPool.Add(new DbBulkJob(this));
            }

            _jobPool.Start();
        }

        #region Directories to Watch
        /// <summary>
        /// Replaces the directory search patterns. Call it before SetDirectoriesToWatch, whose
        /// watcher filter uses the first pattern; with an empty array the scan finds no files at
        /// all.
        /// </summary>
        public void SetControlFilePatterns(string[] patterns)
        {
            if (patterns == null)
            {
                throw new ArgumentNullException(nameof(patterns));
            }

            _listControlFilePatterns.Clear();
            for (int i = 0; i < patterns.Length; i++)
            {
                _listControlFilePatterns.Add(patterns[i]);
            }
        }
        /// <summary>
        /// Turns wildcard patterns into unanchored, case-insensitive regexes that match anywhere in
        /// the file string; for example '*_test?.ctl' becomes '.*_test..ctl'. A literal '.' still
        /// acts as a regex wildcard. A null array keeps the previous list, and an invalid pattern
        /// is logged and skipped.
        /// </summary>
        public void SetControlFilePatternsIgnore(string[] patterns)
        {
            if (patterns == null)
            {
                return;
            }

            _listControlFileRegexPatternsIgnore.Clear();

            for (int i = 0; i < patterns.Length; i++)
            {
                string pattern = patterns[i];

                // Do some character changes without affecting the original pattern.

                // '*' -> '.*' (matches zero or more of any character)
                pattern = pattern.Replace(@"*", @".*");

                // '?' -> '.' (matches any character)
                pattern = pattern.Replace(@"?", @".");

                try
                {
                    var regex = new Regex(pattern, RegexOptions.IgnoreCase);
                    _listControlFileRegexPatternsIgnore.Add(regex);
                }
                catch (Exception ex)
                {
                    // Log error, but do not stop otherwise.
                    Log?.Error(Logger.GetExceptionMessage(ex, " (bad_regex: " + pattern + ")"));
                }
            }
        }
        /// <summary>
        /// Replaces the directory list. Every directory is added even if it does not exist yet,
        /// since scans skip missing ones, but a watcher is created only for directories that exist
        /// now.
        /// </summary>
        public void SetDirectoriesToWatch(string[] directories, bool enableFileSystemWatchers = false)
        {
            if (directories == null)
            {
                throw new ArgumentNullException(nameof(directories));
            }

            int countControlFilePatterns = _listControlFilePatterns.Count;
            // Falls back to '*.ctl' when no patterns have been set.
            string pattern = 0 < countControlFilePatterns ? _listControlFilePatterns[0] : @"*.ctl";

            _listDirectoriesToWatch.Clear();
            for (int i = 0; i < directories.Length; i++)
            {
                AddDirectoryToWatch(directories[i], pattern, enableFileSystemWatchers);
            }
        }
        #endregion

        /// <summary>
        /// Finds control files not yet known, deserializes them as pending, runs a condensing pass
        /// when one is due, and then admits pending files to the queue. With allowQueueUpdate
        /// false, everything stays pending and condensed output is not queued; utcNowOverride
        /// replaces the clock only for the condensing interval check.
        /// </summary>
        public void CheckForNextControlFiles(bool allowQueueUpdate = true, DateTime? utcNowOverride = null)
        {
            DbBulk dbBulk = null;

            bool isOnSharedFileProcessing = false;

            int countDirs = _listDirectoriesToWatch.Count;
            int countPatterns = _listControlFilePatterns.Count;
            int countPatternsIgnore = _listControlFileRegexPatternsIgnore.Count;

            int countFiles = 0;
            int countControlFilesIgnored = 0;
            var listNewFilesControlFile = new List<string>();
            string[] arrayFiles;
            string file;
            var logger = Log;
            var t = new LoggerTimer(logger, $"(\"{Name}\")");

            // Get the list of new control files (not within the currently pending ones).
            for (int i = 0; i < countDirs; i++)
            {
                string directory = _listDirectoriesToWatch[i];
                if (Directory.Exists(directory) == false)
                {
                    continue;
                }

                for (int j = 0; j < countPatterns; j++)
                {
                    string pattern = _listControlFilePatterns[j];
                    arrayFiles = DirectoryUtility.GetSortedFiles(directory, pattern);
                    countFiles = arrayFiles.Length;
                    if (countFiles == 0)
                    {
                        continue;
                    }

                    // Filter out ignored files
                    if (0 < countPatternsIgnore)
                    {
                        // Ignored files are copied to archive_ignore inside
                        // CheckControlFilesToIgnore and left out of listFilesToUse.
                        countControlFilesIgnored += CheckControlFilesToIgnore(arrayFiles, out var listFilesToUse);

                        countFiles = listFilesToUse?.Count ?? 0;
                        if (countFiles == 0)
                        {
                            continue;
                        }

                        arrayFiles = listFilesToUse.ToArray();
                    }
                
                    for (int k = 0; k < countFiles; k++)
                    {
                        // Lowercased so the same file found with different casing maps to one
                        // dictionary key.
                        file = arrayFiles[k].ToLowerInvariant();

                        // Lock access to pending files storage.
                        lock (_lockControlFiles)
                        {
                            // Known files, queued or not, are skipped, so a file is deserialized
                            // only once while it stays in the dictionary.
                            if (_dictionaryControlFileToDbBulk.ContainsKey(file) == false)
                            {
                                listNewFilesControlFile.Add(file);
                            }
                        }
                    }
                }
            }

            // Add all the new control files to the pending storage.
            countFiles = listNewFilesControlFile.Count;
            for (int i = 0; i < countFiles; i++)
            {
                file = listNewFilesControlFile[i];

                try
                {
                    // Deserialization reads the file outside _lockControlFiles; the lock is taken
                    // again only to add the result.
                    dbBulk = DbBulk.Deserialize(file);
                }
                catch (FileNotFoundException)
                {
                    // Means the file got picked up by another agent running on the same box.

                    continue;
                }
                catch (Exception ex)
                {
                    // A file locked by another process is left in place for a later scan. Any
                    // other failure is logged, and a copy of the control file goes to the sibling
                    // archive_bad directory.
                    isOnSharedFileProcessing = Logger.IsIOExceptionUsedByAnotherProcess(ex);

                    if (isOnSharedFileProcessing == false)
                    {
                        logger?.Exception(ex);

                        FileUtility.CopyToDirectory(file, FileUtility.GetRelativeDirectoryNameFromOtherFile(file, "archive_bad"), true, true, logger);
                    }

                    continue;
                }

                // Lock access to pending files storage.
                lock (_lockControlFiles)
                {
                    _dictionaryControlFileToDbBulk.Add(file, dbBulk);

                    // t.Counter counts the files accepted in this scan; the timer is logged only
                    // when it or the ignored count is positive.
                    t.Counter++;
                }
            }

            if (0 < countControlFilesIgnored)
            {
                t.Suffix = $"ignored_files: {countControlFilesIgnored:n0}";
            }

            if (0L < t.Counter || 0 < countControlFilesIgnored)
            {
                t.Stop();
            }

            // Condensing runs before queueing, so groups are merged from files that are still
            // pending rather than already handed to workers.
            CheckForCondensingPendingFiles(allowQueueUpdate, utcNowOverride);

            // Let us queue them so that we can process all shards that are available.

            if ((allowQueueUpdate == true) && (0 < CountControlFilesPending))
            {
                UpdateQueue();
            }

            // The locked file was not added, so the 100 ms sleep and Resume give the next run a
            // chance to read it.
            if (isOnSharedFileProcessing == true)
            {
                // Let other agent process the file first.

                Thread.Sleep(100);

                Resume();
            }
        }
        /// <summary>
        /// For each watched directory, removes old non-archived files and old files in the archive,
        /// archive_bad and archive_ignore subdirectories; DbBulk applies the age rules. It logs the
        /// totals and records count and duration metrics. Subdirectory paths are joined with a
        /// backslash.
        /// </summary>
        public void DeleteOldArchivedFiles()
        {
            ILogger logger = Log;
            string loggerName = Name;
            var t = new LoggerTimer(logger, $"(\"{ loggerName }\")");
            var timeIntervalUtcStart = t.UtcStartTime;

            int countDirs = _listDirectoriesToWatch.Count;
            string directory;
            long countNonArchived = 0L;
            for (int i = 0; i < countDirs; i++)
            {
                directory = _listDirectoriesToWatch[i];

                // Cleanup items (will only remove files that are sufficiently old).

                countNonArchived += DbBulk.DeleteOldNonArchivedFiles(directory, Log);

                // Cleanup the archived items (will only remove files that are sufficiently old).
                t.Counter += DbBulk.DeleteOldArchivedFiles(directory + @"\archive", Log);
                t.Counter += DbBulk.DeleteOldArchivedFiles(directory + @"\archive_bad", Log);
                t.Counter += DbBulk.DeleteOldArchivedFiles(directory + @"\archive_ignore", Log);
            }

            // Non-archived deletions show up only as a log suffix, and only when some occurred.
            if (0L < countNonArchived)
            {
                t.Suffix = string.Format("non-archived={0:n0}", countNonArchived);
            }

            t.Stop();

            if (_timeIntervalMetricJob != null)
            {
                _timeIntervalMetricJob.AddMetric(string.Format(TimeIntervalKeyArchiveCleanupCountFormat, loggerName), timeIntervalUtcStart,
                    0, true, t.Counter, false, null, null, string.Format(TimeIntervalKeyArchiveCleanupCountDescriptionFormat, loggerName));
                _timeIntervalMetricJob.AddMetric(string.Format(TimeIntervalKeyArchiveCleanupSpanFormat, loggerName), timeIntervalUtcStart,
                    0, true, (long)t.Span.TotalMilliseconds, false, null, null, string.Format(TimeIntervalKeyArchiveCleanupSpanDescriptionFormat, loggerName));

                if (0L < countNonArchived)
                {
                    _timeIntervalMetricJob.AddMetric(string.Format(TimeIntervalKeyNonArchivedCleanupCountFormat, loggerName), timeIntervalUtcStart,
                        0, true, t.Counter, false, null, null, string.Format(TimeIntervalKeyNonArchivedCleanupCountDescriptionFormat, loggerName));
                }
            }
        }

        /// <summary>
        /// Gives a snapshot of pending (not queued) file names, oldest first; listCopyTo stays null
        /// when there are none.
        /// </summary>
        public void GetControlFilesPending(out List<string> listCopyTo)
        {
            listCopyTo = null;

            List<(string, DbBulk)> listPendingControlFiles = GetListControlFilesPending();

            int countPending = listPendingControlFiles?.Count ?? 0;
            if (0 < countPending)
            {
                listCopyTo = new List<string>(countPending);
                for (int i = 0; i < countPending; i++)
                {
                    listCopyTo.Add(listPendingControlFiles[i].Item1);
                }
            }
        }

        /// <summary>
        /// Returns null when the queue is empty. The dequeued file stays in the pending dictionary,
        /// and its table slot stays held, until RemoveControlFile.
        /// </summary>
        public string GetNextControlFile()
        {
            string file = null;

            // Lock access to pending files storage and get the next file to work on.
            lock (_lockControlFiles)
            {
                if (0 < _queueControlFiles.Count)
                {
                    file = _queueControlFiles.Dequeue();
                }
            }

            return file;
        }

        /// <summary>
        /// For each watched directory, passes its archive_retry subdirectory and the directory
        /// itself to DbBulk.RetryArchivedFiles, and records count and duration metrics. It then
        /// drops deadlock counts for files that no longer exist.
        /// </summary>
        public void RetryArchivedFiles()
        {
            ILogger logger = Log;
            string loggerName = Name;
            var t = new LoggerTimer(logger, $"(\"{ loggerName }\")");
            var timeIntervalUtcStart = t.UtcStartTime;

            int countDirs = _listDirectoriesToWatch.Count;
            string directory;
            string directoryRetry;
            for (int i = 0; i < countDirs; i++)
            {
                directory = _listDirectoriesToWatch[i];
                directoryRetry = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", directory, "archive_retry");

                t.Counter += DbBulk.RetryArchivedFiles(directoryRetry, directory, Log);
            }

            t.Stop();

            if (_timeIntervalMetricJob != null)
            {
                _timeIntervalMetricJob.AddMetric(string.Format(TimeIntervalKeyArchiveRetryCountFormat, loggerName), timeIntervalUtcStart,
                    0, true, t.Counter, false, null, null, string.Format(TimeIntervalKeyArchiveRetryCountDescriptionFormat, loggerName));
                _timeIntervalMetricJob.AddMetric(string.Format(TimeIntervalKeyArchiveRetrySpanFormat, loggerName), timeIntervalUtcStart,
                    0, true, (long)t.Span.TotalMilliseconds, false, null, null, string.Format(TimeIntervalKeyArchiveRetrySpanDescriptionFormat, loggerName));
            }

            RemoveDeadlockedFilesThatNoLongerExist();
        }

        internal bool RemoveKafkaUploader(string table)
        {
            bool result = false;

            return result;
        }

        internal bool RemoveDynamoDBUploader(string table)
        {
            bool result = false;

            return result;
        }

        /// <summary>
        /// Only marks the cache as changed; the file write happens on the next DoWork or in
        /// Terminate.
        /// </summary>
        internal void AddToCache(DbBulk dbBulk)
        {
            // Do caching outside of _lockControlFiles.
            lock (_lockCache)
            {
                _hasCacheChanged = true;
                _listJobCachedStats.Add(dbBulk);
            }
        }

        // Returns the count of ignored files.
        private int CheckControlFilesToIgnore(string[] files, out List<string> listFilesToUse)
        {
            // Returns how many ignored files were actually copied to archive_ignore.
            // listFilesToUse stays null when every file is ignored, and the caller treats that as
            // zero files.
            listFilesToUse = null;

            int countIgnored = 0;

            int count = files.Length;
            for (int i = 0; i < count; i++)
            {
                string file = files[i];

                // Check if file is to be ignored.
                bool isIgnored = false;
                // The first matching pattern decides.
                foreach (var regex in _listControlFileRegexPatternsIgnore)
                {
                    var match = regex.Match(file);
                    if (match.Success == true)
                    {
                        isIgnored = true;
                        break;
                    }
                }

                if (isIgnored == false)
                {
                    if (listFilesToUse == null)
                    {
                        // Sized for the rest of the array, which is the most that can still be
                        // kept.
                        listFilesToUse = new List<string>(count - i);
                    }
                    listFilesToUse.Add(file);
                    continue;
                }

                // Read both control file and data file in order to see if we can copy both of them into the _Ignore folder.

                bool gatherDataFileFromDbBulk = true;
                DbBulk dbBulk = null;

                // Every path out of this try ends in continue, so the finally does the work. After
                // a successful read it copies the control file and, if present, its data file;
                // after FileNotFoundException nothing is copied; after any other error only the
                // control file is copied. The originals are not deleted, and the file is not
                // passed on.
                try
                {
                    dbBulk = DbBulk.Deserialize(file);

                    continue;
                }
                catch (FileNotFoundException)
                {
                    // Means the file got picked up by another agent running on the same box.

                    gatherDataFileFromDbBulk = false;

                    continue;
                }
                catch (Exception ex)
                {
                    if (Logger.IsIOExceptionUsedByAnotherProcess(ex) == false)
                    {
                        Log?.Exception(ex);
                    }

                    continue;
                }
                finally
                {
                    // Copy the control file into the ignore directory, but don't delete.

                    if (gatherDataFileFromDbBulk == true && FileUtility.CopyToDirectory(file, FileUtility.GetRelativeDirectoryNameFromOtherFile(file, "archive_ignore"), true, true, Log) == true)
                    {
                        countIgnored++;

                        // Ctl file has been copied. Now we need the data file.

                        string dataFile = dbBulk?.DataFile;
                        // dataFile is null when deserialization failed, and File.Exists(null)
                        // returns false.
                        if (File.Exists(dataFile) == true)
                        {
                            // Just copy the files. DeleteOldArchivedFiles() will clean up eventually.

                            FileUtility.CopyToDirectory(dataFile, FileUtility.GetRelativeDirectoryNameFromOtherFile(file, "archive_ignore"), true, true, Log);
                        }
                    }
                }
            }

            return countIgnored;
        }

        // Gets a copy of the current pending records sorted by the created timestamps of the files in ascending order.
        private List<(string, DbBulk)> GetListControlFilesPending()
        {
            // Returns null when no file is known at all, but an empty list when every known file
            // is already queued.
            List<(string, DbBulk)> listPendingControlFiles = null;

            // Lock access to pending files storage.
            lock (_lockControlFiles)
            {
                int pending = _dictionaryControlFileToDbBulk.Count;
                if (0 < pending)
                {
                    listPendingControlFiles = _dictionaryControlFileToDbBulk
                        .Where(x => (!x.Value.IsQueued))
                        .Select(x => (x.Key, x.Value))
                        .ToList();

                    if (1 < (listPendingControlFiles?.Count ?? 0))
                    {
                        // The sort runs while _lockControlFiles is held, and each comparison reads
                        // file times from disk.
                        listPendingControlFiles.Sort(CompareFilesByCreationTime);
                    }
                }
            }

            return listPendingControlFiles;
        }
        /// <summary>
        /// Groups pending files by prefix and merges each group of two or more matching files into
        /// one combined file. A file qualifies only if its DbBulk is updateable and has fields. The
        /// prefix is TableShardOperationString when a shard is set, otherwise the file-name prefix
        /// from GetDefaultPrefix, lowercased in both cases.
        /// </summary>
        private void CheckForCondensingPendingFiles(bool allowQueueUpdate, DateTime? utcNowOverride = null)
        {
            if (EnableCondensing == false)
            {
                return;
            }

            DateTime timestampUtcNow = utcNowOverride ?? DateTime.UtcNow;

            // Check that running at proper run-frequency, and set limit afterwards if passed.

            if (_lastCondensingTimestampUtc.Equals(DateTime.MinValue) == false)
            {
                var timespan = timestampUtcNow - _lastCondensingTimestampUtc;
                // Example: CondensingRunFreqSec 3600 and the last pass at 10:00; a call at 10:30
                // sees 1800 s and returns, while one at 11:00 or later runs. With 0, every call
                // runs.
                if (timespan.TotalSeconds < CondensingRunFreqSec)
                {
                    return;
                }
            }

            // Stamped before the file checks, so a pass that finds fewer than two files, or no
            // usable group, still restarts the interval.
            _lastCondensingTimestampUtc = timestampUtcNow;

            // Join every non-queued together, and separate by the "file" prefix.

            List<(string, DbBulk)> listPendingControlFiles = GetListControlFilesPending();

            int countFiles = listPendingControlFiles?.Count ?? 0;
            if (countFiles < 2)
            {
                return;
            }

            var t = new LoggerTimer(Log, $"(\"{Name}\")");

            // Track based on prefix.

            var dictionaryNames = new Dictionary<string, List<(string Item1, DbBulk Item2)>>();

            // Files arrive oldest first from GetListControlFilesPending; DoCondensing later
            // re-sorts each group by name.
            for (int i = 0; i < countFiles; i++)
            {
                (string file, DbBulk dbBulk) = listPendingControlFiles[i];

                var listFields = dbBulk.Fields;
                int countFields = listFields?.Count ?? 0;

                if ((dbBulk.IsUpdateable == false) || (countFields == 0))
                {
                    continue;
                }

                string prefix;
                string shard = dbBulk.Shard ?? string.Empty;
                if (string.IsNullOrEmpty(shard) == false)
                {
                    prefix = dbBulk.TableShardOperationString;
                }
                else
                {
                    // Unsharded files are grouped by name; for example 'orders_1.dat.ctl' and
                    // 'orders_2.dat.ctl' share the prefix 'orders'.
                    prefix = GetDefaultPrefix(file);

                    if (string.IsNullOrEmpty(prefix))
                    {
                        continue;
                    }
                }

                // Enforce case-insensitivity.
                prefix = prefix.ToLowerInvariant();

                // Get or create tracking-by-prefix list.

                if (dictionaryNames.TryGetValue(prefix, out var listPending) == false)
                {
                    listPending = new List<(string Item1, DbBulk Item2)>();
                    dictionaryNames[prefix] = listPending;
                }

                // Add to list.

                listPending.Add((file, dbBulk));
            }

            // Prune out any prefix/list combo where the DbBulk definition differs, or the list count is less than two. Load up the dictionary for the final list with just the pertinent .ctl files.

            var dictionaryPrefixToList = new Dictionary<string, List<(string Item1, DbBulk Item2)>>();

            foreach (var pair in dictionaryNames)
            {
                string prefix = pair.Key;
                var list = pair.Value;

                int count = list.Count;
                if ((0 < count) && (1 < count))
                {
                    var item = list[0];
                    string _ = item.Item1;
                    var dbBulkFirst = item.Item2;

                    // A group is kept only if every member Equals the first with (true, false).
                    // One differing member drops the whole group, and its files stay pending for
                    // normal loading.
                    if (list.Any(x => dbBulkFirst.Equals(x.Item2, true, false) == false) == false)
                    {
                        dictionaryPrefixToList[prefix] = list;
                    }
                }
            }

            CurrentCountCondensingFileGroups = dictionaryPrefixToList.Count;
            if (CurrentCountCondensingFileGroups == 0)
            {
                return;
            }

            _watchCondensedTotal.Start();

            // Go through list, and condense the pertinent ones.

            foreach (var pair in dictionaryPrefixToList)
            {
                var prefix = pair.Key;
                var list = pair.Value;

                // All dbBulks have gone through a procedure that prunes out any non-same DbBulk instances, so always use the same (first) one for info.
                var item = list[0];
                string _ = item.Item1;
                var dbBulk = item.Item2;
                // Decides whether HandleRecordForCondensing merges records with equal keys or
                // keeps only the latest one.
                bool doesUpdateIncrementOrDecrement = dbBulk.Fields.Any(x => x.IsUpdateIncrement || x.IsUpdateDecrement);

                // The combined output goes into the directory of the group's first file.
                var fileInfo = new FileInfo(_);
                DoCondensing(t, list, fileInfo.DirectoryName, prefix, doesUpdateIncrementOrDecrement, allowQueueUpdate);

                CurrentCountCondensingFileGroupsCompleted++;
            }

            if (0L < t.Counter)
            {
                t.Suffix = string.Format("condensed_files (success: {0:n0}; failure: {1:n0})", CurrentCountTotalCondensedFilesSuccess, CurrentCountTotalCondensedFilesFailure);
                t.Stop();
            }

            // Progress counters are cleared after the pass, so the monitor shows totals only while
            // CurrentCountCondensingFileGroups is positive.
            CurrentCountCondensingFileGroups = 0;
            CurrentCountCondensingFileGroupsCompleted = 0;

            CurrentCountTotalCondensedFilesFailure = 0L;
            CurrentCountTotalCondensedFilesSuccess = 0L;

            _watchCondensedTotal.Stop(false);
        }
        /// <summary>
        /// Streams every record of the group's files, in file-name order, through the key buffer
        /// into one binary output file next to them, and archives each input. When at least one
        /// input was read, it registers the combined control file as pending, and queues it at once
        /// if allowQueueUpdate is set. If no input succeeded, or the pass throws, the output data
        /// file is deleted.
        /// </summary>
        private void DoCondensing(LoggerTimer t, List<(string Item1, DbBulk Item2)> listFilesToUse, string directoryName, string prefix, bool doesUpdateIncrementOrDecrement, bool allowQueueUpdate)
        {
            int count = listFilesToUse.Count;
            if (count < 2)
            {
                return;
            }

            // Name order decides which record wins for a repeated key when no fields increment or
            // decrement: the record from the later file overwrites the earlier one.
            listFilesToUse.Sort((x, y) => x.Item1.CompareTo(y.Item1));

            var tuple0 = listFilesToUse[0];
            var dbBulk0 = tuple0.Item2;
            // The output takes its compression from the first file only.
            bool isCompressed = dbBulk0.IsCompressed;

            // Create the destination output file.

            string dataFile = DbBulk.MakeFileName(directoryName, prefix + SuffixCombined, t.UtcStartTime, isCompressed);
            // The data file is named from the group prefix plus '_combined' and the pass start
            // time from t; the control file is that name with '.ctl' appended.
            string controlFile = dataFile + ".ctl";

            // Recreate each time the job is run so that we start with an empty file.

            var binaryFileCondensed = new BinaryFile(dataFile, isCompressed);

            // Start-ish the processing.

            _watchCondensedCurrent.Start();

            CurrentCondensingFile = controlFile;

            CurrentCountCondensedFilesSuccess = 0L;
            CurrentCountCondensedFilesFailure = 0L;

            try
            {
                // Make a dictionary just for this session, and operate on it.

                _dictionaryRecordsCondensed = new Dictionary<string, DataRecord>(CondensingMaxRecordsCapacity);

                binaryFileCondensed.OpenWrite();

                // Every dbBulk has already gone through a procedure that prunes out any non-same DbBulk instances, so always use the same (first) one for info.

                var dbBulkCombined = new DbBulk(dbBulk0);
                dbBulkCombined.ControlFile = controlFile;
                dbBulkCombined.DataFile = dataFile;
                // Set because the merged records are written with WriteData in binary form,
                // whatever format the inputs had.
                dbBulkCombined.IsBinary = true;

                for (int i = 0; i < count; i++)
                {
                    var tuple = listFilesToUse[i];
                    var dbBulk = tuple.Item2;

                    bool isArchivable = true;

                    try
                    {
                        // Validate runs first, so a file that fails it is counted as a failure and
                        // passed to MoveToArchive with false, without any records being read.
                        dbBulk.Validate();

                        if (dbBulk.IsBinary == true)
                        {
                            dbBulk.ReadBinary(x => HandleRecordForCondensing(binaryFileCondensed, dbBulk, x, doesUpdateIncrementOrDecrement));
                        }
                        else
                        {
                            dbBulk.ReadText(x => HandleRecordForCondensing(binaryFileCondensed, dbBulk, x, doesUpdateIncrementOrDecrement));
                        }

                        CurrentCountCondensedFilesSuccess++;
                        CurrentCountTotalCondensedFilesSuccess++;
                    }
                    catch (Exception ex)
                    {
                        isArchivable = false;

                        // Deadlocks raised here are counted against the input's control file, the
                        // same as failures in the workers' loading path.
                        HandleDbBulkExceptions(ex, dbBulk);

                        CurrentCountCondensedFilesFailure++;
                        CurrentCountTotalCondensedFilesFailure++;
                    }
                    finally
                    {
                        // Delete the references to the control and data files now from the dictionary, and move the files out.

                        RemoveControlFile(tuple.Item1, allowQueueUpdate: false);
                        // Each input leaves the pending dictionary whether it succeeded or not. No
                        // queue update is made, since group files were never queued; failed inputs
                        // get MoveToArchive(false).
                        dbBulk.MoveToArchive(isArchivable);
                    }
                }

                // Flushes whatever remains in the buffer after the last input.
                OutputCondensedRecords(binaryFileCondensed);

                binaryFileCondensed.Close();

                // Counts completed groups; CheckForCondensingPendingFiles logs its timer only when
                // this is positive.
                t.Counter++;

                // If no success for any of the records in the list, just skip serialize step.

                if (0L < CurrentCountCondensedFilesSuccess)
                {
                    // Output the final dbBulk to disk.

                    dbBulkCombined.Serialize();

                    // Queue it up for processing.

                    lock (_lockControlFiles)
                    {
                        _dictionaryControlFileToDbBulk.Add(controlFile, dbBulkCombined);

                        if (allowQueueUpdate == true)
                        {
                            // Queued inside the lock with allowResume true, so the pool is woken
                            // right away for the combined file.
                            UpdateQueueItem(controlFile, dbBulkCombined, true);
                        }
                    }
                }
                else
                {
                    FileUtility.DeleteSafe(dataFile);
                }
            }
            catch (Exception ex)
            {
                // Ensure close is called.

                try
                {
                    // Close errors are swallowed so that the log entry and the delete below still
                    // happen.
                    binaryFileCondensed.Close();
                }
                catch (Exception)
                {
                }

                // Then log the error.

                Log?.Exception(ex);

                // And finally delete the binary output.

                FileUtility.DeleteSafe(dataFile);
            }
            finally
            {
                if (_timeIntervalMetricJob != null)
                {
                    // Metrics are recorded even when the group fails; success means at least one
                    // input was read.
                    bool success = (0L < CurrentCountCondensedFilesSuccess);

                    DateTime timestampUtcNow = DateTime.UtcNow;
                    string jobName = Name;

                    _timeIntervalMetricJob.AddMetric(string.Format(TimeIntervalKeyCondenseFilesFormat, jobName), timestampUtcNow,
                        0, success, CurrentCountCondensedFilesSuccess, false, null, null, string.Format(TimeIntervalKeyCondenseFilesDescriptionFormat, jobName));
                    _timeIntervalMetricJob.AddMetric(string.Format(TimeIntervalKeyCondenseSpanFormat, jobName), timestampUtcNow,
                        0, success, (long)_watchCondensedCurrent.Stop(true), false, null, null, string.Format(TimeIntervalKeyCondenseSpanDescriptionFormat, jobName));
                }

                // Cleared in finally, so the monitor stops showing per-file rows even after a
                // failed group.
                CurrentCondensingFile = null;
            }
        }

        /// <summary>
        /// Picks a log level from the exception. A missing data file warns. A deadlock raises the
        /// per-file count and warns until the count reaches DbBulk.MinDeadlocksBeforeLoggingError,
        /// then logs an error; with a threshold of 3, the first two warn and the third is an error.
        /// A first exception that DbBulk accepts for retry warns; anything else gets
        /// DatabaseUtility's level.
        /// </summary>
        internal void HandleDbBulkExceptions(Exception ex, DbBulk dbBulk)
        {
            ILogger logger = Log;

            LoggerLevel ll;

            if (NotFoundException.IsMatch(ex.Message) == true)
            {
                ll = LoggerLevel.Warn;
            }
            else if (DeadlockedException.IsMatch(ex.Message) == true)
            {
                int count;
                string file = dbBulk.ControlFile;
                lock (_lockDeadlockExceptions)
                {
                    _dictionaryDeadlockExceptionsPerFile.TryGetValue(file, out count);
                    // ++count applies to the value TryGetValue returned, which is 0 for a new
                    // file, so the first deadlock stores 1.
                    _dictionaryDeadlockExceptionsPerFile[file] = ++count;
                }

                if (count < DbBulk.MinDeadlocksBeforeLoggingError)
                {
                    ll = LoggerLevel.Warn;
                }
                else
                {
                    ll = LoggerLevel.Error;
                }
            }
            else if (DbBulk.CheckFirstExceptionForRetry(dbBulk.FirstException) == true)
            {
                ll = LoggerLevel.Warn;
            }
            else
            {
                ll = DatabaseUtility.GetExceptionLoggerLevel(ex);
            }

            logger?.Exception(ex, LoggerOptions.None, ll);
        }

        /// <summary>
        /// Buffers each record under its composite key. With increment or decrement fields, a
        /// repeated key is folded into the buffered record by CondenseRecords; otherwise the later
        /// record replaces it. Once the buffer holds more than CondensingMaxRecordsCapacity keys
        /// (1001 with 1000), it is written out and cleared, so a key seen again afterwards starts a
        /// new record and appears again in the output.
        /// </summary>
        private bool HandleRecordForCondensing(BinaryFile binaryFileCondensed, DbBulk dbBulk, DataRecord record, bool doesUpdateIncrementOrDecrement)
        {
            string key = dbBulk.GetCompositeKeyForRecord(record);

            // Records with the same composite key are merged by the dbBulk when fields get incremented or decremented.
            if (doesUpdateIncrementOrDecrement == true && _dictionaryRecordsCondensed.TryGetValue(key, out var recordExisting) == true)
            {
                dbBulk.CondenseRecords(recordExisting, record);
            }
            else
            {
                _dictionaryRecordsCondensed[key] = record;

                // Output records if past the records limit.

                if (_dictionaryRecordsCondensed.Count > CondensingMaxRecordsCapacity)
                {
                    OutputCondensedRecords(binaryFileCondensed);
                }
            }

            return true;
        }

        /// <summary>
        /// Writes each buffered record followed by the UTF-8 newline separator, then empties the
        /// buffer; records come out in dictionary enumeration order.
        /// </summary>
        private void OutputCondensedRecords(BinaryFile binaryFileCondensed)
        {
            var writer = binaryFileCondensed.Writer;

            // Output all the records in the dictionary.
            foreach (var record in _dictionaryRecordsCondensed.Values)
            {
                binaryFileCondensed.WriteData(record);
                writer.Write(RecordSeparatorBytes);
            }

            _dictionaryRecordsCondensed.Clear();
        }

        /// <summary>
        /// Drops a file from the pending dictionary and frees its shard in the table's in-use set,
        /// removing the table once no shard remains; UpdateQueueItem can then admit the next file
        /// for it. Unknown files are ignored. With allowQueueUpdate it runs UpdateQueue inside the
        /// lock; with doCheckFromDeadlocks it also clears the file's deadlock count after releasing
        /// _lockControlFiles.
        /// </summary>
        public void RemoveControlFile(string controlFile, bool allowQueueUpdate = true, bool doCheckFromDeadlocks = false)
        {
            // Lock access to pending files storage.
            lock (_lockControlFiles)
            {
                if (_dictionaryControlFileToDbBulk.TryGetValue(controlFile, out var dbBulk) == true)
                {
                    _dictionaryControlFileToDbBulk.Remove(controlFile);

                    string table = dbBulk.Table;
                    string shard = dbBulk.Shard ?? string.Empty;

                    // A missing table entry, for example after a manual remove_table on the
                    // monitor page, simply skips the release.
                    if (_dictionaryTablesInUse.TryGetValue(table, out var t0) == true)
                    {
                        var set = t0.Item2;
                        set?.Remove(shard);

                        int setCount = set?.Count ?? 0;
                        if (setCount == 0)
                        {
                            _dictionaryTablesInUse.Remove(table);
                        }
                        else
                        {
                            // Stores the removed file's DbBulk as the table's reference for later
                            // Equals checks in UpdateQueueItem.
                            _dictionaryTablesInUse[table] = (dbBulk, set);
                        }
                    }

                    if (allowQueueUpdate == true)
                    {
                        UpdateQueue();
                    }
                }
            }

            if (doCheckFromDeadlocks == true)
            {
                RemoveControlFileFromDeadlocks(controlFile);
            }
        }

        internal void RemoveControlFileFromDeadlocks(string controlFile)
        {
            // Lock access to _dictionaryDeadlockExceptionsPerFile storage.
            lock (_lockDeadlockExceptions)
            {
                _dictionaryDeadlockExceptionsPerFile.Remove(controlFile);
            }
        }
        /// <summary>
        /// A deadlocked file counts as gone only if neither it nor a same-named file in its
        /// archive_retry sibling exists. Names are gathered under _lockDeadlockExceptions and
        /// removed after it is released, since RemoveControlFile takes _lockControlFiles and then
        /// this lock on its own.
        /// </summary>
        internal void RemoveDeadlockedFilesThatNoLongerExist()
        {
            List<string> listFilesMissing = null;

            // Lock access to _dictionaryDeadlockExceptionsPerFile storage.
            lock (_lockDeadlockExceptions)
            {
                if (0 < _dictionaryDeadlockExceptionsPerFile.Count)
                {
                    string[] keys = _dictionaryDeadlockExceptionsPerFile.Keys.ToArray();
                    foreach (var file in keys)
                    {
                        var fileInfo = new FileInfo(file);
                        string fileFullNameRetried = Path.Combine(fileInfo.DirectoryName, "archive_retry", fileInfo.Name);

                        if ((File.Exists(file) == false) && (File.Exists(fileFullNameRetried) == false))
                        {
                            if (listFilesMissing == null)
                            {
                                listFilesMissing = new List<string>();
                            }

                            listFilesMissing.Add(file);
                        }
                    }
                }
            }

            if (listFilesMissing != null)
            {
                foreach (var file in listFilesMissing)
                {
                    Log?.Warn("DbBulkJobController.RemoveDeadlockedFilesThatNoLongerExist - removed no longer existing deadlocked file: " + file);

                    RemoveControlFile(file, allowQueueUpdate: false, doCheckFromDeadlocks: true);
                }
            }
        }

        // Update the queue of the oldest item, but don't re-evaluate new files just yet.
        private void UpdateQueue()
        {
            // Were any queued items added (max one per shard)?
            bool isNewEntries = false;

            // Get the list of pending items and evaluate all the oldest ones.
            List<(string, DbBulk)> listPendingControlFiles = GetListControlFilesPending();

            // Walks pending files oldest first, so when two files compete for the same table or
            // shard the older one is admitted. A file that cannot be admitted now stays pending
            // for a later call.
            int count = listPendingControlFiles?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                (string file, DbBulk dbBulk) = listPendingControlFiles[i];

                if (UpdateQueueItem(file, dbBulk, false) == true)
                {
                    isNewEntries = true;
                }
            }

            // Queue has been updated at this point, so we will signal that fact.

            if (isNewEntries == true)
            {
                // Resumes the pool once per call rather than once per admitted file.
                _jobPool?.Resume();
            }
        }

        /// <summary>
        /// Admits a file when its table has a free slot. An unsharded file (max 1) needs the table
        /// free. A sharded one needs fewer than _maxShards shards held, its own shard not held, and
        /// a DbBulk that Equals the table's reference DbBulk with (true, true). Example: _maxShards
        /// 4 and shards {a, b} held; a matching file with shard c is queued and the set becomes {a,
        /// b, c}, while another file with shard a waits.
        /// </summary>
        private bool UpdateQueueItem(string file, DbBulk dbBulk, bool allowResume)
        {
            bool status = false;

            string table = dbBulk.Table;
            string shard = dbBulk.Shard ?? string.Empty;
            int maxEntries = dbBulk.HasShard ? _maxShards : 1;

            // Lock access to pending files storage.
            lock (_lockControlFiles)
            {
                _dictionaryTablesInUse.TryGetValue(table, out var t0);
                // For an absent table the tuple is default, so both of its parts are null.
                var dbBulkInUse = t0.Item1;
                var shardsInUse = t0.Item2;

                int countShards = shardsInUse?.Count ?? 0;

                // Need to check that there are sufficient shards available and the control file entry has the right shard.

                if ((countShards < maxEntries) &&
                    ((dbBulkInUse == null) || (!shardsInUse.Contains(shard) && dbBulkInUse.Equals(dbBulk, true, true)))
                    )
                {
                    dbBulk.IsQueued = true;

                    // Track the table and control file.

                    dbBulkInUse = dbBulkInUse ?? dbBulk;

                    shardsInUse = shardsInUse ?? new HashSet<string>();
                    shardsInUse.Add(shard);

                    _dictionaryTablesInUse[table] = (dbBulkInUse, shardsInUse);

                    // Enqueue only one entry, and that is the control file.

                    _queueControlFiles.Enqueue(file);

                    status = true;
                }
            }

            // Resume runs after this method's own lock block; the return value tells UpdateQueue
            // whether anything was enqueued.
            if (status == true && allowResume == true)
            {
                _jobPool?.Resume();
            }

            return status;
        }

        #region File System Watchers
        /// <summary>
        /// Always records the directory for scanning. With watchers enabled and the directory
        /// present, it also creates a watcher filtered by pattern whose Created event resumes this
        /// job. Events start only when EnableWatchers runs on the first DoWork; creation errors are
        /// logged, and scanning still covers the directory.
        /// </summary>
        private void AddDirectoryToWatch(string dir, string pattern, bool enableFileSystemWatchers)
        {
            FileSystemWatcher watcher = null;

            _listDirectoriesToWatch.Add(dir);

            if (enableFileSystemWatchers == true)
            {
                try
                {
                    if (Directory.Exists(dir) == true)
                    {
                        // Only one pattern is watched, so files matching the other patterns are
                        // picked up by the periodic scan alone.
                        watcher = new FileSystemWatcher(dir, pattern);

                        // Set the watcher to check the name of the file as well as the last written timestamp.
                        watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;

                        // Add event handlers.
                        watcher.Created += OnWatchFileCreated;

                        if (_listWatchers == null)
                        {
                            _listWatchers = new List<FileSystemWatcher>();
                        }
                        _listWatchers.Add(watcher);
                    }
                }
                catch (Exception ex)
                {
                    Log?.Exception(ex);
                }
            }
        }
        private void EnableWatchers()
        {
            if (_listWatchers == null)
            {
                return;
            }

            try
            {
                foreach (var watch in _listWatchers)
                {
                    watch.EnableRaisingEvents = true;
                }
            }
            catch (Exception ex)
            {
                Log?.Exception(ex);
            }
        }

        // Define the event handlers. 
        private void OnWatchFileCreated(object sender, FileSystemEventArgs e)
        {
            // A new matching file only wakes this job; the file itself is picked up by the next
            // CheckForNextControlFiles scan.
            Resume();
        }
        #endregion
    }
}
