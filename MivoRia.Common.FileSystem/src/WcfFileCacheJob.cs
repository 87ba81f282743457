using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;

namespace MivoRia.Common.FileSystem {
    /// <summary>Job that keeps one 'WcfFileCacheData' cache for reading &amp; one for writing.  Both are keyed on the file name being requested (read or written) and entries are removed once they haven't been accessed for the configured amount of time in seconds.</summary>
    public class WcfFileCacheJob : Job, IMonitorQuery {
        public const string RandomizeVersionKey = "WcfFileCacheJob.Version";
        public const string RandomizeCountKey = "WcfFileCacheJob.Count";
        public const string TimeIntervalMonitorDescription = "This measures the the #-of-files removed from the \"{0}\" cache.<br/>The successes represent the #-of-times that the cache cleanup ran and there was at least one removal from the cache (failures aren't applicable).";
        public static readonly string MonitorDescriptionReadCache = string.Format("This measures the the #-of-files removed from the \"{0}\" cache.<br/>The successes represent the #-of-times that the cache cleanup ran and there was at least one removal from the cache (failures aren't applicable).", "read");
        public static readonly string MonitorDescriptionWriteCache = string.Format("This measures the the #-of-files removed from the \"{0}\" cache.<br/>The successes represent the #-of-times that the cache cleanup ran and there was at least one removal from the cache (failures aren't applicable).", "write");
        public const string ClassName = "WcfFileCacheJob";
        /// <summary>This is the current version value for any versionable data-items.</summary>
        public const byte CurrentVersionValue = 1;
        private const string TimeIntervalKeyRemoveReading = "wcf-file-cache-remove-read";
        private const string TimeIntervalKeyRemoveWriting = "wcf-file-cache-remove-write";
        /// <summary>Specifies the config-parameter name that tells the service whether or not file caching should be used for read/write requests.<br/><br/>The default is yes.</summary>
        private const string ParameterAllowCaching = "WcfFileCacheJobAllowCaching";
        /// <summary>Tells the customer what the 'ParameterAllowCaching' config parameter is all about.</summary>
        private const string ParameterAllowCachingDescription = "If set, it'll allow file caching to be used for request coming into the service, , which should boost throughput (via cutting down on IO hits).";
        private const bool ParameterAllowCachingDefault = true;
        /// <summary>Specifies the config-parameter name that tells the service the max-#-of-seconds stale a file cache entry can be before it gets removed.<br/><br/>The default is '120'.</summary>
        private const string ParameterMaxAgeSec = "WcfFileCacheJobMaxAgeSec";
        /// <summary>Tells the customer what the 'ParameterMaxAgeSec' config parameter is all about.</summary>
        private const string ParameterMaxAgeSecDescription = "Specifies the max-#-of-seconds old a file-cache entry can be kept without being accessed before it gets removed from the cache.";
        /// <summary>Specifies the config-parameter name that tells the service the max-#-of-allowed file cache entries both for reading and writing will hold until it stops adding entries to the caching structures.<br/><br/>The default is '5000'.</summary>
        private const string ParameterMaxSize = "WcfFileCacheJobMaxSize";
        /// <summary>Tells the customer what the 'ParameterMaxSize' config parameter is all about.</summary>
        private const string ParameterMaxSizeDescription = "Specifies the max-#-of-file-cache entries permitted before preventing and additional entries into the 'WcfFileCacheJob' caching structures.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits(120, 60, 900);
        private static readonly ConfigParameterIntegerLimits ParameterMaxSizeLimits = new ConfigParameterIntegerLimits(5000, 100, 20000);
        private byte _version = CurrentVersionValue;
        private static object _lockObject = new object();
        private static WcfFileCacheJob _instance;
        private static bool _allowCaching = true;
        private static int _maxAgeSec = ParameterMaxAgeSecLimits.DefaultInt;
        private static int _maxSize = ParameterMaxSizeLimits.DefaultInt;
        private readonly object _lockReading = new object();
        private readonly object _lockWriting = new object();
        private Dictionary<string, WcfFileCacheData> _dictionaryReading;
        private Dictionary<string, WcfFileCacheData> _dictionaryWriting;
        private TimeIntervalMetricJob _timeIntervalMetricJob;
        /// <summary>Constructor.</summary>
        private WcfFileCacheJob() {
            // Both capacities are sized from _maxSize as it stands when Init runs, e.g. 5000 gives
            // 1 + 2 * 5000 = 10001. A later config change alters the cap checked in HandleReading
            // and HandleWriting, but not this capacity.
            _dictionaryReading = new Dictionary<string, WcfFileCacheData>(1 + (2 * _maxSize));
            _dictionaryWriting = new Dictionary<string, WcfFileCacheData>(1 + (2 * _maxSize));
            // Cleanup runs every half of the max age, e.g. 120 gives 60, so an idle entry is
            // dropped between maxAge and 1.5 * maxAge after its last access. Math.Round rounds
            // midpoints to even, so 61 gives 30. This is fixed at construction, so later changes
            // to _maxAgeSec do not alter it.
            RunFrequencySec = (int)Math.Round(_maxAgeSec / 2d, 0);
        }

        /// <summary>Indicates whether or not byte data should be cached for the 'read'/'write' methods on the "WcfFileChunkService" WCF service.</summary>
        public static bool AllowCaching {
            // HandleReading and HandleWriting do not check this flag, so callers must check it
            // before using the caches.
            get { return _allowCaching; }
        }

        /// <summary>Singleton to 'WcfFileCacheJob' that it can maintain its state.</summary>
        public static WcfFileCacheJob Instance {
            get { return _instance; }
        }

        /// <summary>Indicates the current # of file caches for reading.</summary>
        public int CountReading {
            get {
                lock (_lockReading)
                    return _dictionaryReading.Count;
            }
        }

        /// <summary>Indicates the current # of file caches for writing.</summary>
        public int CountWriting {
            get {
                lock (_lockWriting)
                    return _dictionaryWriting.Count;
            }
        }

        /// <summary>The current version for any versionable data to which this config-parameter is configured.</summary>
        public byte Version {
            get { return _version; }
            // Assigned values go through version validation against CurrentVersionValue before
            // being stored.
            set { _version = BaseVersionedData.ValidateVersionForReading(value, WcfFileCacheJob.CurrentVersionValue); }
        }

        /// <summary>Simple route to what 'IMonitorMethod' that this object implements would query.</summary>
        public string MonitorName {
            get { return "wcf-file-cache"; }
        }

        /// <summary>Simple route to what 'IMonitorMethod' that this object implements would query.</summary>
        public string MonitorDescription {
            get { return "Displays the current 'WcfFileCacheJob' stats."; }
        }

        /// <summary>Add the parameters that this class depends on.</summary>
        /// <param name="parameters">The parameters to modify.</param>
        public static void AddParameters(ConfigParameterContainer parameters) {
            var param = new ConfigParameter(ParameterAllowCaching, ParameterAllowCachingDescription, true);
            param.OnSetValue += param_OnSetValueAllowCaching;
            parameters.Add(param);
            param = new ConfigParameter(ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits);
            param.OnSetValue += param_OnSetValueMaxAgeSec;
            parameters.Add(param);
            param = new ConfigParameter(ParameterMaxSize, ParameterMaxSizeDescription, ParameterMaxSizeLimits);
            param.OnSetValue += param_OnSetValueMaxSize;
            parameters.Add(param);
        }

        /// <summary>Set ourselves up to be used by creating our 'Singleton'.</summary>
        public static WcfFileCacheJob Init() {
            // Only one instance may ever exist. A second call throws instead of replacing the
            // instance, and the first call also registers it for the monitor page.
            lock (_lockObject) {
                if (_instance == null) {
                    _instance = new WcfFileCacheJob();
                    MonitorQuerySingleton.Instance.Add(_instance);
                } else
                    throw (new SingletonAlreadyInitializedException(WcfFileCacheJob.ClassName));
            }
            return _instance;
        }

        /// <summary>
        /// The scan and the removal run under two separate acquisitions of the lock, so readers and
        /// writers can get in between them. A key found stale here may already be gone by the
        /// second pass, which TryGetValue allows for. The returned count is the number of stale
        /// keys found in the first pass, not the number actually removed.
        /// </summary>
        private static int RemoveOldItems(DateTime utcMinAgeToKeep, IDictionary<string, WcfFileCacheData> dictionary, object lockObject) {
            var toRemove = new List<string>();
            WcfFileCacheData cached;
            lock (lockObject) {
                foreach (var kvp in dictionary) {
                    cached = kvp.Value;
                    if (cached.LastCacheAccessUtc < utcMinAgeToKeep)
                        toRemove.Add(kvp.Key);
                }
            }
            var count = toRemove.Count;
            if (0 < count) {
                lock (lockObject) {
                    for (var i = 0; i < count; i++) {
                        var fileName = toRemove[i];
                        // The entry is taken out of the dictionary before it is closed, so no
                        // other caller can look it up again once this lock is released.
                        if (dictionary.TryGetValue(fileName, out cached)) {
                            dictionary.Remove(fileName);
                            cached.Close();
                        } //rare situation where someone beat us to the removal due to closing or cache-miss
                    }
                }
            }
            return count;
        }

        private static void param_OnSetValueAllowCaching(object sender, EventArgs e) {
            WcfFileCacheJob._allowCaching = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueMaxAgeSec(object sender, EventArgs e) {
            WcfFileCacheJob._maxAgeSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxSize(object sender, EventArgs e) {
            WcfFileCacheJob._maxSize = ((ConfigParameter)sender).ValueInt;
        }

        /// <summary>Do a run.</summary>
        public override bool DoWork() {
            RemoveOldItems();
            return true;
        }

        /// <summary>Query the data that this 'IMonitorQuery' method is interested in and report the results.</summary>
        /// <param name="parameters">The parameters it was called with.</param>
        /// <param name="responseContext">To modify for the response.</param>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext) {
            var sb = new HtmlWriter();
            var monitorFormat = MonitorFormat.None;
            sb.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, MonitorName));
            sb.Table()
              .TableKeyValueHeader();
            // Each count is taken under its own lock, so the two figures may come from slightly
            // different moments.
            sb.TableKeyValueRecord("Count-Reading", CountReading);
            sb.TableKeyValueRecord("Count-Writing", CountWriting);
            sb.TableEnd()
              .BodyEndHtmlEnd();
            return sb.ToString();
        }

        /// <summary>Initialize the job.</summary>
        protected override void Initialize() {
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
            base.Initialize();
        }

        /// <summary>Prepare for a read-request, filling the response with the byte-data to send back.</summary>
        /// <param name="request">It holds the filename which and the starting offset and requested amount</param>
        public void HandleReading(DateTime utcNow, ReadFileChunkRequest request, ReadFileChunkResponse response) {
            WcfFileCacheData cached = null;
            var fileName = request.FullName;
            var includedInCache = true;
            lock (_lockReading) {
                // On a miss, an entry is opened even when the cache is full. It then serves this
                // one request and is closed right after the read.
                if (!_dictionaryReading.TryGetValue(fileName, out cached)) {
                    cached = new WcfFileCacheData(utcNow, request);
                    if (_dictionaryReading.Count < _maxSize)
                        _dictionaryReading.Add(fileName, cached);
                    else
                        includedInCache = false;
                } else {
                    cached.LastCacheAccessUtc = utcNow;
                    // A hit refreshes the access time, which keeps the cleanup from dropping an
                    // active transfer, and reloads the file info.
                    cached.RefreshFileInfo(); //refresh our cached info on the file given someone is still accessing it
                }
            }
            // The read happens outside the lock, so a slow read does not block lookups for other
            // files.
            lock (cached) {
                if (cached.IsClosed) {
                    // entry was finished by another request; read through a private one
                    cached = new WcfFileCacheData(utcNow, request);
                    includedInCache = false;
                }
                cached.Read(request, response);
            }
            // The entry is dropped after the last chunk, or at once when it was never cached, so
            // no handle stays open beyond its use.
            if (response.IsLastChunk || !includedInCache) {
                if (includedInCache)
                    lock (_lockReading) {
                        lock (cached) {
                            cached.Close();
                        }
                        WcfFileCacheData current;
                        if (_dictionaryReading.TryGetValue(fileName, out current) && current == cached)
                            _dictionaryReading.Remove(fileName);
                    }
                else
                    cached.Close();
            }
        }

        /// <summary>Prepare for a write-request, writing the given data.</summary>
        /// <param name="request">It holds the filename, offset within the file to write to, if it's the last data to be written &amp; the data to be written starting at the specified offset.</param>
        public void HandleWriting(DateTime utcNow, WriteFileChunkRequest request) {
            WcfFileCacheData cached = null;
            var fileName = request.FullName;
            var includedInCache = true;
            lock (_lockWriting) {
                if (!_dictionaryWriting.TryGetValue(fileName, out cached)) {
                    cached = new WcfFileCacheData(utcNow, request);
                    if (_dictionaryWriting.Count < _maxSize)
                        _dictionaryWriting.Add(fileName, cached);
                    else
                        includedInCache = false;
                } else {
                    // Only the request that opened the entry may keep writing to the file. Any
                    // other request for the same name is rejected while the entry is still cached.
                    if (cached.Equals(request))
                        cached.LastCacheAccessUtc = utcNow;
                    else
                        throw (new InvalidOperationException("Cannot write to a file that's in progress from a different request."));
                }
            }
            cached.Write(request);
            if (includedInCache) {
                // The write can close the entry itself. The cached entry is removed only in that
                // case and is otherwise kept for the next chunk.
                if (cached.IsClosed)
                    lock (_lockWriting) {
                        _dictionaryWriting.Remove(cached.FileName);
                    }
            } else
                cached.Close();
        }

        /// <summary>Remove the file item being read.</summary>
        public bool RemoveFromReading(string fileName) {
            var removed = false;
            lock (_lockReading) {
                WcfFileCacheData cached;
                // Returns false when no entry exists for the name, for example after it ended,
                // timed out or was never cached.
                removed = _dictionaryReading.TryGetValue(fileName, out cached);
                if (removed) {
                    cached.Close();
                    _dictionaryReading.Remove(fileName);
                }
            }
            return removed;
        }

        /// <summary>Remove the file item being written.</summary>
        public bool RemoveFromWriting(string fileName) {
            var removed = false;
            lock (_lockWriting) {
                WcfFileCacheData cached;
                removed = _dictionaryWriting.TryGetValue(fileName, out cached);
                if (removed) {
                    cached.Close();
                    _dictionaryWriting.Remove(fileName);
                }
            }
            return removed;
        }

        /// <summary>Remove any old items from the reading and writing dictionaries.</summary>
        private void RemoveOldItems() {
            var timer = new LoggerTimer(Log);
            var startTimeUtc = timer.UtcStartTime;
            // Entries last accessed before start minus _maxAgeSec are removed. For example, with
            // 120 and a start at time T, anything untouched since T - 120s goes.
            var utcMinAgeToKeep = startTimeUtc.AddSeconds(-_maxAgeSec);
            var removedReadCnt = RemoveOldItems(utcMinAgeToKeep, _dictionaryReading, _lockReading);
            var removedWriteCnt = RemoveOldItems(utcMinAgeToKeep, _dictionaryWriting, _lockWriting);
            // The timer is only stopped, and so only logged, when something was removed. Runs that
            // remove nothing leave no log or metric.
            if ((0 < removedReadCnt) || (0 < removedWriteCnt)) {
                timer.Counter = removedReadCnt + removedWriteCnt;
                timer.Suffix = string.Format(CultureInfo.InvariantCulture, "reading={0}, writing={1}", removedReadCnt, removedWriteCnt);
                timer.Stop();
                // _timeIntervalMetricJob is only set in Initialize. Until then removals are logged
                // but no metric is recorded.
                if (_timeIntervalMetricJob != null) {
                    // Each metric is recorded only for a cache that had removals, which matches
                    // the monitor description counting only runs with at least one removal.
                    if (0 < removedReadCnt)
                        _timeIntervalMetricJob.AddMetric(TimeIntervalKeyRemoveReading, startTimeUtc, 0L, true, removedReadCnt, description: MonitorDescriptionReadCache);
                    if (0 < removedWriteCnt)
                        _timeIntervalMetricJob.AddMetric(TimeIntervalKeyRemoveWriting, startTimeUtc, 0L, true, removedWriteCnt, description: MonitorDescriptionWriteCache);
                }
            }
        }
    }
}
