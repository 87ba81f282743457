/*
 * A single shared pool that queues capture-file data for upload, keeping items in a memory queue
 * bounded by a configurable cache size and writing overflow items as files to a cache
 * subdirectory. Enqueue drops items older than the report-window age and spills to disk when the
 * memory queue is full. Each DoWork run first reloads cached files, oldest write time first, back
 * into memory before the base processing. Dequeue returns null while a pause is in effect;
 * IncrementUploadStatus starts the pause after enough consecutive failures. Settings live in
 * static fields set by configuration callbacks from AddParameters, and Init may succeed only once.
 */
using MivoRia.Common.Core.Configuration;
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

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
    /// <summary>
    /// The upload capture-file data job-queue, which contains memory cache as well as the disk cache.
    /// 
    /// All of the upload capture-file data will go through this, which inherits from the
    ///   job-queue from Core.
    /// 
    /// It has its own upload capture-file data caching structure with a backing disk cache.
    /// </summary>
    public class UploadCaptureFileJobPool
        : QueueJobPool<CaptureFileData, UploadCaptureFileJob>, IMonitorQuery
    {
        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = "UploadCaptureFileJobPool";
        /// <summary>
        /// Null until Init creates the pool; Init assigns it only once, under _lockObject.
        /// </summary>
        private static UploadCaptureFileJobPool _instance = null;
        /// <summary>
        /// Guards singleton creation and also the consecutive-failure counter and pause timestamp
        /// used by Dequeue and IncrementUploadStatus.
        /// </summary>
        private static object _lockObject = new object();

        // NOTE: For the caching, these are not used by HAWK but since it's defined in CORE, we want to
        // store it in its own separate location for ease of use.
        private const string CacheFileNamePrefix = "upload_capture_job_pool_cache";
        /// <summary>
        /// The constructor uses CacheFileName for application index -1; any other index is placed
        /// between prefix and suffix, so index 2 gives "upload_capture_job_pool_cache.2.dat".
        /// </summary>
        private const string CacheFileNameSuffix = ".dat";
        private const string CacheFileName = CacheFileNamePrefix + CacheFileNameSuffix;

        /// <summary>
        /// Version number handed to the base job pool together with the cache file name and
        /// directory.
        /// </summary>
        private const byte CurrentFileVersion = 1;

        /// <summary>
        /// Memory-queue capacity in items: 1000 by default, clamped to 20..100000 by the limits.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSizeLimits
            = new ConfigParameterIntegerLimits(defaultValue: 1000, minValue: 20, maxValue: 100000);
        private const string ParameterMaxCacheSize = "UploadCaptureFileJobPoolMaxCacheSize";
        private const string ParameterMaxCacheSizeDescription = "Specifies the max-#-of-cached items in the 'UploadCaptureFileJobPool'.";

        /// <summary>
        /// Age limit in seconds: default 7200 (two hours), range 3600 to 86400. It applies both to
        /// an item's CreateDateUtc in Enqueue and to a cached file's last write time in
        /// EnqueueFromDisk.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxReportWindowUtcAgeSecLimits
            = new ConfigParameterIntegerLimits(defaultValue: 3600 * 2, minValue: 3600 * 1, maxValue: 3600 * 24);
        private const string ParameterMaxReportWindowUtcAgeSec = "UploadCaptureFileJobPoolMaxReportWindowUtcAgeSec";
        private const string ParameterMaxReportWindowUtcAgeSecDescription = "Specifies the max-age-in-sec for any report-window-utc value before the upload-data ages out.";

        /// <summary>
        /// Default of 10 attempts, range 5..100; this class only stores and exposes the value.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxUploadAttemptsLimits
            = new ConfigParameterIntegerLimits(defaultValue: 10, minValue: 5, maxValue: 100);
        private const string ParameterMaxUploadAttempts = "UploadCaptureFileJobPoolMaxUploadAttempts";
        private const string ParameterMaxUploadAttemptsDescription = "Specifies the max-attempts for any upload-data before it gets removed from the queue.";

        /// <summary>
        /// Number of parallel upload jobs, default 3, range 1..8. It reaches the base class only
        /// through the constructor.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxUploadJobsLimits
            = new ConfigParameterIntegerLimits(defaultValue: 3, minValue: 1, maxValue: 8);
        private const string ParameterMaxUploadJobs = "UploadCaptureFileJobPoolMaxUploadJobs";
        private const string ParameterMaxUploadJobsDescription = "Specifies the max-#-of-upload-jobs to run in parallel.";

        /// <summary>
        /// Upload size limit in bytes: default 16 * 1024 * 1024 = 16,777,216, range 4 MiB to 64
        /// MiB.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxUploadSizeLimits
            = new ConfigParameterIntegerLimits(defaultValue: 16 * 1024 * 1024, minValue: 4 * 1024 * 1024, maxValue: 64 * 1024 * 1024);
        private const string ParameterMaxUploadSize = "UploadCaptureFileJobPoolMaxUploadSize";
        private const string ParameterMaxUploadSizeDescription = "Specifies the max-upload-size for any upload-data, which is exceeded will be rejected.";

        /// <summary>
        /// Count of back-to-back failures that starts a pause in IncrementUploadStatus: default 10,
        /// range 1..100.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinConsecutiveFailuresToPauseLimits
            = new ConfigParameterIntegerLimits(defaultValue: 10, minValue: 1, maxValue: 100);
        private const string ParameterMinConsecutiveFailuresToPause = "UploadCaptureFileJobPoolMinConsecutiveFailuresToPause";
        private const string ParameterMinConsecutiveFailuresToPauseDescription = "Specifies the min-#-of-consecutive failures to pause uploads to the capture server.";

        /// <summary>
        /// Length of that pause in seconds, checked in Dequeue: default 60, range 30..300.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPauseSecFromConsecutiveFailuresLimits
            = new ConfigParameterIntegerLimits(defaultValue: 60, minValue: 30, maxValue: 300);
        private const string ParameterPauseSecFromConsecutiveFailures = "UploadCaptureFileJobPoolPauseSecFromConsecutiveFailures";
        private const string ParameterPauseSecFromConsecutiveFailuresDescription = "Specifies the #-of-seconds to pause when the #-of-min-consecutive failures has occurred.";

        /// <summary>
        /// Run frequency in seconds: default 60 * 2 + 30 = 150, range 60..900.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits
            = new ConfigParameterIntegerLimits(defaultValue: 60 * 2 + 30, minValue: 60 * 1, maxValue: 60 * 15);
        private const string ParameterRunFreqSec = "UploadCaptureFileJobPoolRunFreqSec";
        private const string ParameterRunFreqSecDescription = "Specifies how often (in seconds) to run the 'UploadCaptureFileJobPool' job, to check for disk-cached upload-data, and to deserialize it into the memory-cache (and remove from disk).";

        private const string ParameterUseCompression = "UploadCaptureFileJobPoolUseCompression";
        private const string ParameterUseCompressionDescription = "If set, it'll upload (and store) the capture data as GZIP compressed data.";
        /// <summary>
        /// Compression is on unless configuration turns it off; the value is exposed through
        /// UseCompression.
        /// </summary>
        private const bool ParameterUseCompressionDefault = true;

        /// <summary>
        /// These statics start at their limits' defaults and are overwritten only by the
        /// configuration callbacks registered in AddParameters.
        /// </summary>
        private static int _maxCacheSize = ParameterMaxCacheSizeLimits.DefaultInt;

        private static int _maxUploadAttempts = ParameterMaxUploadAttemptsLimits.DefaultInt;
        private static int _maxUploadJobs = ParameterMaxUploadJobsLimits.DefaultInt;
        private static int _maxUploadSize = ParameterMaxUploadSizeLimits.DefaultInt;
        private static int _maxReportWindowUtcAgeSec = ParameterMaxReportWindowUtcAgeSecLimits.DefaultInt;
        private static int _minConsecutiveFailuresToPause = ParameterMinConsecutiveFailuresToPauseLimits.DefaultInt;
        private static int _pauseSecFromConsecutiveFailures = ParameterPauseSecFromConsecutiveFailuresLimits.DefaultInt;
        private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;

        private static bool _useCompression = ParameterUseCompressionDefault;

        /// <summary>
        /// Chooses both the cache file name and the cache subdirectory; -1 is the index used by the
        /// parameterless Init overloads.
        /// </summary>
        private int _applicationIndex = 0;
        /// <summary>
        /// Together with _pauseTimestampUtc, this is read and written only under _lockObject; a
        /// non-null timestamp marks when the current pause began.
        /// </summary>
        private int _consecutiveFailures = 0;
        private DateTime? _pauseTimestampUtc = null;

        /// <summary>
        /// Copies the static settings current at construction time into the base (job count) and
        /// into MaxQueueSize and RunFrequencySec, so the configuration callbacks need to run before
        /// Init for those values to take effect.
        /// </summary>
        protected UploadCaptureFileJobPool(int applicationIndex)
            : base(CurrentFileVersion,
                   (-1 == applicationIndex) ? CacheFileName : string.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", CacheFileNamePrefix, applicationIndex, CacheFileNameSuffix),
                   FileUtility.DirectoryCache,
                   _maxUploadJobs)
        {
            IsCompressed = false;
            // Enqueue and EnqueueFromDisk compare against the static _maxCacheSize directly, not
            // against this property.
            MaxQueueSize = _maxCacheSize;

            _applicationIndex = applicationIndex;
            RunFrequencySec = _runFreqSec;
        }

        /// <summary>
        /// Returns null until one of the Init overloads has run.
        /// </summary>
        public static UploadCaptureFileJobPool Instance { get { return _instance; } }
        public static int MaxReportWindowUtcAgeSec { get { return _maxReportWindowUtcAgeSec; } }
        public static int MaxUploadAttempts { get { return _maxUploadAttempts; } }
        public static int MaxUploadJobs { get { return _maxUploadJobs; } }
        public static int MaxUploadSize { get { return _maxUploadSize; } }
        public static bool UseCompression { get { return _useCompression; } }

        /// <summary>
        /// The caching directory sub-directory used to cache the data.
        /// </summary>
        public string SubDirectoryCache
        {
            get
            {
                // An index above zero gets its own folder, so index 3 maps to "upload_capture_3".
                // Index 0 and the default -1 both map to "upload_capture" under the base's
                // DirectoryName.
                return FileUtility.ConcatenateDirectoryAndFile(DirectoryName,
                                                               (0 < _applicationIndex) ?
                                                                    string.Format(CultureInfo.InvariantCulture, "upload_capture_{0}", _applicationIndex) :
                                                                    "upload_capture");
            }
        }

        protected override void DoWork()
        {
            // Reloading disk-cached files first lets the base processing in the same run see them
            // in the memory queue.
            EnqueueFromDisk();
            base.DoWork();
        }

        /// <summary>
        /// Runs when the base queue drops an item at capacity; the item is only logged here and is
        /// not written to disk.
        /// </summary>
        protected override void HandleOverflowDequeuedItem(CaptureFileData item)
        {
            ILogger log = Log;
            if (log != null)
            {
                log.From().Warn(string.Format("Dequeueing capture data due to queue being at capacity. Data: {0}", item));
            }
        }

        public string MonitorName { get { return "upload-capture-job-pool"; } }
        public string MonitorDescription { get { return "Displays the current upload-capture job-pool size."; } }

        /// <summary>
        /// Always builds HTML: a title, then a key/value table with the queue limit, the job count
        /// and the current queue count.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter html = new HtmlWriter();
            MonitorFormat format = MonitorFormat.HTML;

            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));

            html.Table().TableKeyValueHeader();

            html.TableKeyValueRecord("Max-Queue", MaxQueueSize);
            html.TableKeyValueRecord("Count-Jobs", CountJobs);
            html.TableKeyValueRecord("Count-Queue", CountQueue);

            html.TableEnd().BodyEndHtmlEnd();

            return html.ToString();
        }

        public static UploadCaptureFileJobPool Init()
        {
            // Uses application index -1, so the pool gets the default cache file name and the
            // "upload_capture" subdirectory.
            return Init(-1);
        }

        public static UploadCaptureFileJobPool Init(ILogger logger)
        {
            // The logger is set after construction, so the pool has no Log while its constructor
            // runs.
            UploadCaptureFileJobPool instance = UploadCaptureFileJobPool.Init(-1);
            instance.Log = logger;
            return instance;
        }

        public static UploadCaptureFileJobPool Init(int applicationIndex)
        {
            // NOTE: Make sure to do this first to ensure the caching directories exist!
            CaptureServerUtility.Init();

            // The check and the assignment share one lock, so concurrent callers cannot create two
            // pools; a later call throws even if it passes a different index.
            lock (_lockObject)
            {
                if (null == _instance)
                {
                    _instance = new UploadCaptureFileJobPool(applicationIndex);
                    // Registers the new pool with the monitor singleton so GetMonitorResults can
                    // be queried.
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
        /// With isAgent false, only the max-upload-size parameter is registered and the other
        /// statics keep their defaults. Each callback writes the value it receives into the
        /// matching static field.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isAgent = true)
        {
            ConfigParameter p;

            if (isAgent)
            {
                p = new ConfigParameter(name: UploadCaptureFileJobPool.ParameterMaxCacheSize,
                                        description: UploadCaptureFileJobPool.ParameterMaxCacheSizeDescription,
                                        limits: UploadCaptureFileJobPool.ParameterMaxCacheSizeLimits);
                p.OnSetValue += param_OnSetValueMaxCacheSize;
                parameters.Add(p);

                // Unlike the other parameters, this one is built with IntConfigParameter and a
                // typed callback, and is marked ReadWriteNeedsService.
                new IntConfigParameter(name: UploadCaptureFileJobPool.ParameterMaxUploadJobs,
                                        description: UploadCaptureFileJobPool.ParameterMaxUploadJobsDescription,
                                        defaultValue: UploadCaptureFileJobPool.ParameterMaxUploadJobsLimits,
                                        inputTypes: ConfigParameter.InputTypes.ReadWriteNeedsService,
                                        onSetValue: delegate(int v)
                                        {
                                            UploadCaptureFileJobPool._maxUploadJobs = v;
                                        }).AddTo(parameters);

                p = new ConfigParameter(name: UploadCaptureFileJobPool.ParameterMaxReportWindowUtcAgeSec,
                                        description: UploadCaptureFileJobPool.ParameterMaxReportWindowUtcAgeSecDescription,
                                        limits: UploadCaptureFileJobPool.ParameterMaxReportWindowUtcAgeSecLimits);
                p.OnSetValue += param_OnSetValueMaxReportWindowUtcAgeSec;
                parameters.Add(p);

                p = new ConfigParameter(name: UploadCaptureFileJobPool.ParameterMaxUploadAttempts,
                                        description: UploadCaptureFileJobPool.ParameterMaxUploadAttemptsDescription,
                                        limits: UploadCaptureFileJobPool.ParameterMaxUploadAttemptsLimits);
                p.OnSetValue += param_OnSetValueMaxUploadAttempts;
                parameters.Add(p);

                p = new ConfigParameter(name: UploadCaptureFileJobPool.ParameterMinConsecutiveFailuresToPause,
                                        description: UploadCaptureFileJobPool.ParameterMinConsecutiveFailuresToPauseDescription,
                                        limits: UploadCaptureFileJobPool.ParameterMinConsecutiveFailuresToPauseLimits);
                // The sender is cast to ConfigParameter to read the value, so this callback
                // expects to be raised by that parameter.
                p.OnSetValue += delegate(object sender, EventArgs e)
                {
                    _minConsecutiveFailuresToPause = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(p);

                p = new ConfigParameter(name: UploadCaptureFileJobPool.ParameterPauseSecFromConsecutiveFailures,
                                        description: UploadCaptureFileJobPool.ParameterPauseSecFromConsecutiveFailuresDescription,
                                        limits: UploadCaptureFileJobPool.ParameterPauseSecFromConsecutiveFailuresLimits);
                p.OnSetValue += delegate(object sender, EventArgs e)
                {
                    _pauseSecFromConsecutiveFailures = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(p);

                p = new ConfigParameter(name: UploadCaptureFileJobPool.ParameterRunFreqSec,
                                        description: UploadCaptureFileJobPool.ParameterRunFreqSecDescription,
                                        limits: UploadCaptureFileJobPool.ParameterRunFreqSecLimits);
                p.OnSetValue += param_OnSetValueRunFreqSec;
                parameters.Add(p);

                // Built from a boolean default instead of integer limits; its callback reads
                // ValueBool.
                p = new ConfigParameter(name: UploadCaptureFileJobPool.ParameterUseCompression,
                                        description: UploadCaptureFileJobPool.ParameterUseCompressionDescription,
                                        defaultValue: UploadCaptureFileJobPool.ParameterUseCompressionDefault);
                p.OnSetValue += param_OnSetValueUseCompression;
                parameters.Add(p);
            }

            p = new ConfigParameter(name: UploadCaptureFileJobPool.ParameterMaxUploadSize,
                                    description: UploadCaptureFileJobPool.ParameterMaxUploadSizeDescription,
                                    limits: UploadCaptureFileJobPool.ParameterMaxUploadSizeLimits);
            // Registered for agents and non-agents alike, so _maxUploadSize is always
            // configurable.
            p.OnSetValue += delegate(object sender, EventArgs e)
            {
                _maxUploadSize = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(p);
        }

        /// <summary>
        /// Takes effect for later Enqueue and EnqueueFromDisk checks at once, but MaxQueueSize
        /// keeps the value copied in the constructor.
        /// </summary>
        private static void param_OnSetValueMaxCacheSize(object sender, EventArgs e)
        {
            _maxCacheSize = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxUploadAttempts(object sender, EventArgs e)
        {
            _maxUploadAttempts = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxReportWindowUtcAgeSec(object sender, EventArgs e)
        {
            _maxReportWindowUtcAgeSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueRunFreqSec(object sender, EventArgs e)
        {
            // Read only by the constructor, so a change after Init does not alter RunFrequencySec.
            _runFreqSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueUseCompression(object sender, EventArgs e)
        {
            _useCompression = ((ConfigParameter)sender).ValueBool;
        }

        /// <summary>
        /// Example with the default 7200 s: an item created 3 hours ago (10800 s) is only logged
        /// and not stored, yet the method still returns true because success keeps its initial
        /// value.
        /// </summary>
        public override bool Enqueue(CaptureFileData item, bool doResume)
        {
            bool success = true;

            // SOW: Before putting it on the proper queue, check the item's report window utc age. If it is to old, just
            // drop it as it's no longer useful at this point.
            var dtNow = DateTime.UtcNow;
            var itemAge = dtNow - item.CreateDateUtc;
            if (itemAge.TotalSeconds <= _maxReportWindowUtcAgeSec)
            {
                // _lockQueue is the base queue's lock; holding it keeps the count check and the
                // choice between memory and disk consistent with other enqueues.
                lock (_lockQueue)
                {
                    // NOTE: If the memory cache is full, write it to the disk cache.
                    if (_queueData.Count < _maxCacheSize)
                    {
                        // Passes false so that Resume runs at most once, below and outside the
                        // lock.
                        success = base.Enqueue(item, false);
                    }
                    else
                    {
                        var log = Log;
                        if (log != null)
                        {
                            log.From().Warn(string.Format("Enqueueing capture data to disk due to queue being full. Queue count: {0}", _queueData.Count));
                        }

                        // A disk write failure is returned as false, and Resume is then skipped.
                        success = EnqueueToDisk(item);
                    }
                }

                // Resume runs only when the item was stored, in memory or on disk, and the caller
                // asked for it.
                if (success && doResume)
                {
                    // NOTE: Call the top-level class, not the base!
                    Resume();
                }
            }
            else
            {
                var log = Log;
                if (log != null)
                {
                    log.From().Warn(string.Format("Not enqueueing capture data to disk due to age. Data: {0}", item));
                }
            }

            return success;
        }

        /// <summary>
        /// Example with a 60 s pause that starts at T: a call at T+45 returns null without touching
        /// the base queue, while a call at T+61 clears the timestamp and the failure count and then
        /// dequeues normally.
        /// </summary>
        public override CaptureFileData Dequeue()
        {
            // SOW: Determine whether uploads are paused due to consecutive failures.

            CaptureFileData item = null;

            bool isPauseInEffect = false;
            lock (_lockObject)
            {
                if (_pauseTimestampUtc.HasValue)
                {
                    var timeSpan = DateTime.UtcNow - _pauseTimestampUtc.Value;
                    isPauseInEffect = timeSpan.TotalSeconds < _pauseSecFromConsecutiveFailures;
                    if (!isPauseInEffect)
                    {
                        _pauseTimestampUtc = null;
                        _consecutiveFailures = 0;
                    }
                }
            }

            if (!isPauseInEffect)
            {
                // Runs outside _lockObject, so the pause check and the dequeue are not one atomic
                // step.
                item = base.Dequeue();
            }

            return item;
        }

        /// <summary>
        /// Example with the default threshold of 10: the tenth failure in a row stamps the pause
        /// time, and later failures keep that first stamp. A success, or a failure that is not
        /// repeatable, resets both values.
        /// </summary>
        internal void IncrementUploadStatus(bool successOrNotRepeatable)
        {
            lock (_lockObject)
            {
                if (successOrNotRepeatable)
                {
                    // Only a run of failures needs resetting; a success after no failures leaves
                    // the state unchanged.
                    if (0 < _consecutiveFailures)
                    {
                        _consecutiveFailures = 0;
                        _pauseTimestampUtc = null;
                    }
                }
                else
                {
                    _consecutiveFailures++;
                    // The HasValue check stops further failures from extending a pause that is
                    // already running.
                    if ((_minConsecutiveFailuresToPause <= _consecutiveFailures) &&
                        !_pauseTimestampUtc.HasValue)
                    {
                        _pauseTimestampUtc = DateTime.UtcNow;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the bytes from ConvertToByteArray to a file in SubDirectoryCache, named by
        /// GetCaptureFileName with compressed false and extra hash data. Any exception is logged
        /// and reported as false.
        /// </summary>
        internal bool EnqueueToDisk(CaptureFileData item)
        {
            bool success = true;

            ILogger log = Log;

            var outfile = FileUtility.ConcatenateDirectoryAndFile(SubDirectoryCache, CaptureServerUtility.GetCaptureFileName(item, compressed: false, extraHashData: true));
            try
            {
                var data = item.ConvertToByteArray();

                var file = new BinaryFile(outfile);
                file.OpenWrite();
                file.WriterStream.Write(data, 0, data.Length);
                file.Close();

                if(log != null)
                {
                    log.From().Debug(string.Format("Enqueued capture data to disk: {0}", item));
                }
            }
            catch (Exception ex)
            {
                success = false;
                if (log != null)
                {
                    log.Exception(ex);
                }
            }

            return success;
        }

        /// <summary>
        /// Orders files by last write time, oldest first, for List.Sort. A file that no longer
        /// exists sorts ahead of one that does, and two missing files compare as equal.
        /// </summary>
        private static int CompareFiles(string file1, string file2)
        {
            int compareResults = 0;

            var fi1 = new FileInfo(file1);
            var fi2 = new FileInfo(file2);

            if (fi1.Exists)
            {
                if (fi2.Exists)
                {
                    compareResults = fi1.LastWriteTimeUtc.CompareTo(fi2.LastWriteTimeUtc);
                }
                else
                {
                    compareResults = 1;
                }
            }
            else if (fi2.Exists)
            {
                // NOTE: In reality, the first index wouldn't exist...
                compareResults = -1;
            }

            return compareResults;
        }

        /// <summary>
        /// Files are read from disk into memory one at a time until the memory queue reaches
        /// _maxCacheSize. A file is deleted once it has been read and enqueued, or when it cannot
        /// be parsed, or when it is too old. It stays on disk when it cannot be opened or when a
        /// read file is not accepted by Enqueue.
        /// </summary>
        private void EnqueueFromDisk()
        {
            // NOTE:
            // To attempt to speed this up and not have it do too much within a lock, to read all the cached files
            // beforehand (which is friendly to the disk input), and then to enqueue (with a possible parsing
            // exception), the cached files are cached in memory first!

            // NOTE:
            // Not sure if it's sorted by last-write-time or not, so do it here instead!

            string[] allFiles = CaptureServerUtility.GetCaptureFilesFromDirectory(SubDirectoryCache);
            var filesLength = (allFiles != null) ? allFiles.Length : 0;
            // Nothing to do when there are no files or when the memory queue is already full.
            if (0 == filesLength || _maxCacheSize <= CountQueue)
            {
                return;
            }

            // NOTE: To attempt to reduce garbage collection, pre-allocate the array!
            int i = 0;
            // The list is sized to the file count and filled so it can be sorted with
            // CompareFiles.
            var files = new List<string>(filesLength);
            for (i = 0; i < filesLength; i++)
            {
                files.Add(allFiles[i]);
            }

            files.Sort(CompareFiles);

            ILogger log = Log;

            // The timer's start time serves as "now" for every file, so all ages in one run are
            // measured against the same instant.
            var loggerTimer = new LoggerTimer(log, null);
            var dtNow = loggerTimer.UtcStartTime;

            TimeSpan fileAge;
            string fileName;
            CaptureFileData cfd = null;
            var binFile = new BinaryFile();
            FileInfo fi;
            int countFilesDeleted = 0, countFilesEnqueued = 0;
            bool tryEnqueueAgain = false, fileReadSuccess = true;
            // Every file's existence is checked again, because another run may have deleted it
            // after the listing.
            for (i = 0; i < filesLength; i++)
            {
                // NOTE: It's now deferred to the threaded queue to do this work so if there's other work now queued, stop trying to enqueue more,
                // and let the next instance do the enqueueing!
                if (_maxCacheSize <= CountQueue)
                {
                    break;
                }

                fileName = files[i];

                fi = new FileInfo(fileName);
                if (fi.Exists)
                {
                    // NOTE: Don't forget for the capture generator that the 'LastWriteTimeUtc' is when the files are completely
                    // flushed and closed, and there are "move-scenarios" on linux which don't update the file-time, but there's
                    // no known data for this in the capture files anywhere yet!

                    fileAge = dtNow - fi.LastWriteTimeUtc;
                    // Age comes from the file's last write time, not from the item's CreateDateUtc
                    // as in Enqueue.
                    if (fileAge.TotalSeconds <= _maxReportWindowUtcAgeSec)
                    {
                        // Reset for each file: tryEnqueueAgain becomes the enqueue result, and
                        // fileReadSuccess turns true only after a full read.
                        tryEnqueueAgain = true;
                        fileReadSuccess = false;

                        cfd = new CaptureFileData();
                        try
                        {
                            binFile.OpenRead(fileName);
                        }
                        catch (Exception ex)
                        {
                            if (log != null)
                            {
                                log.Exception(ex, LoggerOptions.None, LoggerLevel.Warning);
                            }
                            // A file that cannot be opened stays on disk for a later run; continue
                            // skips the delete step because the finally block below has not been
                            // entered.
                            continue;
                        }
                        try
                        {
                            binFile.ReadData(cfd);

                            fileReadSuccess = true;

                            // Uses the one-argument Enqueue overload; its result decides whether
                            // the file is counted as enqueued and whether it is deleted.
                            tryEnqueueAgain = Enqueue(cfd);

                            if (tryEnqueueAgain)
                            {
                                countFilesEnqueued++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A parse failure marks the file for deletion, so a corrupt file is
                            // not read again on every run.
                            fileReadSuccess = false;
                            if (log != null)
                            {
                                log.Exception(ex, LoggerOptions.None, LoggerLevel.Error);
                            }
                        }
                        finally
                        {
                            binFile.Close();

                            // NOTE: After reading the cached file, remove it from the disk!
                            if (!fileReadSuccess || tryEnqueueAgain)
                            {
                                FileUtility.DeleteSafe(fileName);

                                countFilesDeleted++;
                            }
                        }
                    }
                    else
                    {
                        // Files older than the age limit are deleted without being read, so they
                        // count as deleted but never as enqueued.
                        FileUtility.DeleteSafe(fileName);

                        countFilesDeleted++;
                    }
                }
            }

            // Example: 5 files deleted and 3 enqueued give 2 dropped, and the timer's level is
            // raised to Error.
            var countFilesDropped = countFilesDeleted - countFilesEnqueued;
            if (0 != countFilesDropped)
            {
                loggerTimer.Level = LoggerLevel.Error;
            }

            // SOW: Include summary log information.
            string finalMsgAppend = (0 != countFilesDropped) ? string.Format(", {0} Capture data files have been dropped!", countFilesDropped) : "";
            // The suffix records the enqueued and deleted counts, plus the dropped count when it
            // is not zero, before the timer is stopped.
            loggerTimer.Suffix = string.Format(CultureInfo.InvariantCulture,
                                               "files_enqueued={0}, files_deleted={1}{2}",
                                               countFilesEnqueued, countFilesDeleted, finalMsgAppend);
            loggerTimer.Stop();
        }
    }
}
