/*
 * Keeps open per-file cache entries for chunked reads and writes so that successive chunks of the
 * same file reuse one entry instead of reopening the file. Init builds the single instance, and
 * AddParameters wires configuration events into the static settings. The constructor reads the
 * max-size and max-age settings once, so their values at Init time fix the dictionary capacity and
 * the sweep interval. HandleReading and HandleWriting look up or create an entry, serve the chunk,
 * and close the entry when it finishes or was never cached. DoWork sweeps out idle entries and
 * reports the counts as metrics.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Enumeration;

namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// This is a job that offers in-memory caching for 'ReadFileChunkRequest' and 
    /// 'WriteFileChunkRequest' objects, using the 'WcfFileCacheData' data.
    /// </summary>
    /// <remarks>So, this job uses a dictionary whose 'key' is the file path, and which is guarded by a lock.</remarks>
    /// <remarks>And, the value associated with the key is the 'WcfFileCacheData' object, which is responsible for responding to the service-request</remarks> 
    /// <remarks>(by reading or writing).</remarks> 
    ///
    /// <remarks>The best way that this works is: 1-"read from the same file multiple times", or, 2-"write to the same file multiple, successive times".</remarks>
    /// <remarks>In order to support the 2-ways, there are actually 2-dictionaries: one for reading and one for writing.</remarks>
    ///
    /// <remarks>The way the caching works is thus:</remarks>
    /// <remarks> 1- When a service request comes into this [file-IO] service, then we first try and retrieve a 'WcfFileCacheData' object for the service-request.</remarks>
    /// <remarks> 2- If we don't find an existing entry for the service-request, then we create a new 'WcfFileCacheData' object, and cache it.</remarks>
    /// <remarks> 3- If the dictionary is already filled to capacity, then we don't cache the entry; it serves the request and is closed right away.</remarks>
    ///
    /// <remarks> 4- Periodically (every half of the max-age, 60 seconds by default), a background run closes-and-removes-from-memory any file-cache entries that haven't been used</remarks> 
    /// <remarks>    within the max-age (120-seconds by default).</remarks>
    ///
    /// <remarks>In effect, each file-cache entry is stored in one of 2-dictionaries: 1-reading and 1-writing and access to the dictionary is guarded by a lock.</remarks>
    /// <remarks>The key-to-the-dictionary is the file-path/full-file-name, and the value in the dictionary is a 'WcfFileCacheData' object which holds the date-of-last-access.</remarks> 
    /// <remarks>When there's a read, we [1] compare the file-path-of-the-read with the file-paths-in-the-dictionary and [2] return the contents of the associated file-cache entry.</remarks> 
    [DataContract]
    public class WcfFileCacheJob : Job, IMonitorQuery
    {
        public const string ClassName = "WcfFileCacheJob";

        #region Version
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCountKey = ClassName + ".Count";

        public const byte CurrentVersionValue = 1;
        [DataMember(IsRequired = true)]
        public byte Version
        {
            get { return _version; }
            set
            {
                // The incoming value is checked against CurrentVersionValue (1) before it is
                // stored.
                _version = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValue);
            }
        }

        [OptionalField(VersionAdded = CurrentVersionValue)]
        private byte _version = CurrentVersionValue;
        #endregion Version

        /// <summary>
        /// The "read" or "write" word is placed into the {0} slot of
        /// TimeIntervalMonitorDescription, giving one monitor text per cache.
        /// </summary>
        public static readonly string MonitorDescriptionReadCache = string.Format(TimeIntervalMonitorDescription, "read");
        public static readonly string MonitorDescriptionWriteCache = string.Format(TimeIntervalMonitorDescription, "write");
        private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits(120, 60, 900); // 2-, 1-, 15-min
        /// <summary>
        /// The limit applies to each dictionary separately, because each handler compares only its
        /// own dictionary's Count, so up to twice this many entries can be open in total.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxSizeLimits = new ConfigParameterIntegerLimits(5000, 100, 20000);

        /// <summary>
        /// Guards only the creation of the singleton in Init, not the caches.
        /// </summary>
        private static object _lockObject = new object();
        /// <summary>
        /// These three statics are set by the configuration handlers below and are read without a
        /// lock by every request and sweep.
        /// </summary>
        private static bool _allowCaching = true;
        private static int _maxAgeSec = ParameterMaxAgeSecLimits.DefaultInt;
        private static int _maxSize = ParameterMaxSizeLimits.DefaultInt;

        public static bool AllowCaching { get { return _allowCaching; } }
        private const string ParameterAllowCaching = "WcfFileCacheJobAllowCaching";
        private const string ParameterAllowCachingDescription = "If set, it'll allow file caching to be used for request coming into the service, , which should boost throughput (via cutting down on IO hits).";
        private const bool ParameterAllowCachingDefault = true;

        private const string ParameterMaxAgeSec = "WcfFileCacheJobMaxAgeSec";
        private const string ParameterMaxAgeSecDescription = "Specifies the max-#-of-seconds old a file-cache entry can be kept without being accessed before it gets removed from the cache.";

        private const string ParameterMaxSize = "WcfFileCacheJobMaxSize";
        private const string ParameterMaxSizeDescription = "Specifies the max-#-of-file-cache entries permitted before preventing and additional entries into the 'WcfFileCacheJob' caching structures.";

        public int CountReading
        {
            // Taking the reading lock keeps the count from being read while a handler or a sweep
            // is changing the dictionary.
            get { lock (_lockReading) { return _dictionaryReading.Count; } }
        }
        public int CountWriting
        {
            get { lock (_lockWriting) { return _dictionaryWriting.Count; } }
        }

        /// <summary>
        /// Keys are the request's FullName, so two requests share an entry only when that string
        /// matches exactly.
        /// </summary>
        private Dictionary<string, WcfFileCacheData> _dictionaryReading;
        private Dictionary<string, WcfFileCacheData> _dictionaryWriting;

        /// <summary>
        /// Separate locks let reads and writes proceed without waiting on each other.
        /// </summary>
        private object _lockReading = new object();
        private object _lockWriting = new object();

        public static WcfFileCacheJob Instance { get { return _instance; } }

        private static WcfFileCacheJob _instance;
        private WcfFileCacheJob()
        {
            // With the default max size of 5000, each dictionary is pre-sized for 10001 entries,
            // which avoids rehashing while the cache grows toward its limit.
            _dictionaryReading = new Dictionary<string,WcfFileCacheData>(1 + (2 * _maxSize));
            _dictionaryWriting = new Dictionary<string, WcfFileCacheData>(1 + (2 * _maxSize));

            // Half the max age, rounded to even at the midpoint: 120 gives 60, while 61 gives
            // 30.5, which rounds to 30. Later changes to the max age move the eviction cutoff but
            // not this frequency.
            RunFrequencySec = (int)Math.Round((_maxAgeSec / 2.0), 0);
        }
        /// <summary>
        /// Each parameter's OnSetValue handler copies the new value into the matching static field
        /// whenever the parameter is set.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter configCachingEnabled = new ConfigParameter(ParameterAllowCaching, ParameterAllowCachingDescription, ParameterAllowCachingDefault);
            configCachingEnabled.OnSetValue += new EventHandler(param_OnSetValueAllowCaching);
            parameters.Add(configCachingEnabled);

            ConfigParameter configMaxAgeSec = new ConfigParameter(ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits);
            configMaxAgeSec.OnSetValue += new EventHandler(param_OnSetValueMaxAgeSec);
            parameters.Add(configMaxAgeSec);

            ConfigParameter configMaxSize = new ConfigParameter(ParameterMaxSize, ParameterMaxSizeDescription, ParameterMaxSizeLimits);
            configMaxSize.OnSetValue += new EventHandler(param_OnSetValueMaxSize);
            parameters.Add(configMaxSize);
        }
        /// <summary>
        /// Throws on a second call, so Instance stays null until the first call and never changes
        /// after it. The new instance is registered for monitor queries while the creation lock is
        /// still held.
        /// </summary>
        public static WcfFileCacheJob Init()
        {
            lock (_lockObject)
            {
                if (null != _instance)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }

                _instance = new WcfFileCacheJob();
                MonitorQuerySingleton.Instance.Add(_instance);
            }

            return _instance;
        }
        /// <summary>
        /// Works in two passes. The first pass collects the stale keys, because removing entries
        /// while enumerating a Dictionary would throw. The second pass removes and closes those
        /// entries, and TryGetValue skips any key that another caller removed between the passes.
        /// The return value is the number of stale keys that the first pass found.
        /// </summary>
        private static int RemoveOldItems(DateTime utcMinAgeToKeep, IDictionary<string, WcfFileCacheData> dictionary, object lockObject)
        {
            List<string> list = new List<string>();

            WcfFileCacheData data;

            lock (lockObject)
            {
                foreach (KeyValuePair<string, WcfFileCacheData> kvp in dictionary)
                {
                    data = kvp.Value;
                    // The comparison is strict, so an entry last touched exactly at the cutoff is
                    // kept.
                    if (data.LastCacheAccessUtc < utcMinAgeToKeep)
                    {
                        list.Add(kvp.Key);
                    }
                }
            }

            int count = list.Count;
            if (0 < count)
            {
                lock (lockObject)
                {
                    for (int n = 0; n < count; n++)
                    {
                        string key = list[n];
                        if (dictionary.TryGetValue(key, out data))
                        {
                            dictionary.Remove(key);
                            data.Close();
                        }
                    }
                }
            }

            return count;
        }

        private static void param_OnSetValueAllowCaching(object sender, EventArgs e)
        {
            _allowCaching = ((ConfigParameter)sender).ValueBool;
        }
        private static void param_OnSetValueMaxAgeSec(object sender, EventArgs e)
        {
            _maxAgeSec = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueMaxSize(object sender, EventArgs e)
        {
            _maxSize = ((ConfigParameter)sender).ValueInt;
        }

        /// <summary>
        /// Each scheduled run performs one sweep of both caches.
        /// </summary>
        public override bool DoWork()
        {
            RemoveOldItems();
            return true;
        }
        
        /// <summary>
        /// Both arguments are ignored, and the output is always HTML. Each count is taken under its
        /// own lock, so the two numbers may come from slightly different moments.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter html = new HtmlWriter();
            MonitorFormat format = MonitorFormat.Html;

            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));
            html.Table().TableKeyValueHeader();
            html.TableKeyValueRecord("Count-Reading", CountReading);
            html.TableKeyValueRecord("Count-Writing", CountWriting);
            html.TableEnd().BodyEndHtmlEnd();

            return html.ToString();
        }

        protected override void Initialize()
        {
            // The metric job is captured before the base initialization. It may be null, which
            // RemoveOldItems checks before recording metrics.
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;

            base.Initialize();
        }

        /// <summary>
        /// Finding or creating the entry happens under the reading lock. The chunk is then read
        /// under a lock on the entry itself, so concurrent readers of one file take turns. After
        /// the last chunk, a cached entry is closed and removed. An entry that was never cached is
        /// closed after its single read.
        /// </summary>
        public void HandleReading(DateTime utcNow, ReadFileChunkRequest request, ReadFileChunkResponse response)
        {
            WcfFileCacheData data = null;
            string name = request.FullName;
            bool foundOrAdded = true;
            lock (_lockReading)
            {
                if (!_dictionaryReading.TryGetValue(name, out data))
                {
                    data = new WcfFileCacheData(utcNow, request);
                    // The cache is full at the limit: with the default of 5000, the request for a
                    // 5001st distinct file gets an entry that is used once and then closed.
                    if (_dictionaryReading.Count < _maxSize)
                    {
                        _dictionaryReading.Add(name, data);
                    }
                    else
                    {
                        foundOrAdded = false;
                    }
                }
                else
                {
                    data.LastCacheAccessUtc = utcNow;
                    // Refreshing the file info on each hit lets a cached entry notice changes made
                    // to the file on disk.
                    data.RefreshFileInfo(); // In case e.g. the file was just overwritten.
                }
            }

            lock (data)
            {
                // An entry can be closed between the lookup and this lock, for example by a sweep,
                // by RemoveFromReading or by another reader's last chunk. In that case a fresh
                // uncached entry serves the read.
                if (data.IsClosed)
                {
                    // entry was finished by another request; read through a private one
                    data = new WcfFileCacheData(utcNow, request);
                    foundOrAdded = false;
                }
                data.Read(request, response);
            }

            if (response.IsLastChunk || (false == foundOrAdded))
            {
                if (foundOrAdded)
                {
                    // The locks are always nested in the same order, reading lock first and then
                    // the entry, and the earlier lock on the entry is taken alone, so the two
                    // paths cannot deadlock.
                    lock (_lockReading)
                    {
                        lock (data)
                        {
                            data.Close();
                        }
                        WcfFileCacheData current;
                        // The entry is removed only if the name still maps to this same instance,
                        // so a newer entry added for the same file is left alone.
                        if (_dictionaryReading.TryGetValue(name, out current) && current == data)
                        {
                            _dictionaryReading.Remove(name);
                        }
                    }
                }
                else
                {
                    data.Close();
                }
            }
        }
        /// <summary>
        /// A cached entry is reused only when it matches the incoming request. A different request
        /// for the same file is rejected, so two writers cannot interleave chunks. The write itself
        /// runs outside the writing lock.
        /// </summary>
        public void HandleWriting(DateTime utcNow, WriteFileChunkRequest request)
        {
            WcfFileCacheData data = null;
            string name = request.FullName;

            bool foundOrAdded = true;
            lock (_lockWriting)
            {
                if (!_dictionaryWriting.TryGetValue(name, out data))
                {
                    data = new WcfFileCacheData(utcNow, request);
                    if (_dictionaryWriting.Count < _maxSize)
                    {
                        _dictionaryWriting.Add(name, data);
                    }
                    else
                    {
                        foundOrAdded = false;
                    }
                }
                else if (data.Equals(request))
                {
                    data.LastCacheAccessUtc = utcNow;
                }
                else
                {
                    // The lock statement releases the writing lock when this exception leaves the
                    // block.
                    throw new InvalidOperationException(
                        "Cannot write to a file that's in progress from a different request.");
                }
            }

            data.Write(request);

            if (foundOrAdded)
            {
                // IsClosed is checked after Write, so an entry that the write has closed leaves
                // the cache right away.
                if (data.IsClosed)
                {
                    lock (_lockWriting)
                    {
                        _dictionaryWriting.Remove(data.FileName);
                    }
                }
            }
            else
            {
                // An entry created while the cache was full serves this one chunk only.
                data.Close();
            }
        }

        public bool RemoveFromReading(string fileName)
        {
            bool found = false;
            lock (_lockReading)
            {
                WcfFileCacheData data;
                found = _dictionaryReading.TryGetValue(fileName, out data);
                if (found)
                {
                    // Closing and removing under the same lock means no handler can fetch the
                    // entry between the two steps. The return value reports whether an entry
                    // existed.
                    data.Close();
                    _dictionaryReading.Remove(fileName);
                }
            }

            return found;
        }
        public bool RemoveFromWriting(string fileName)
        {
            bool found = false;
            lock (_lockWriting)
            {
                WcfFileCacheData data;
                found = _dictionaryWriting.TryGetValue(fileName, out data);
                if (found)
                {
                    data.Close();
                    _dictionaryWriting.Remove(fileName);
                }
            }

            return found;
        }
        private void RemoveOldItems()
        {
            // Get the reference-time that we'll use for [1] the call to 'RemoveOldItems'
            // (in the next 2-lines) and [2] update the 'TimeIntervalMetricJob'.
            LoggerTimer timer = new LoggerTimer(Log);
            // One start time serves as the cutoff for both caches and as the timestamp of the
            // metrics. A sweep at time T with a max age of 120 seconds removes entries last used
            // before T minus 120 seconds.
            DateTime utcNow = timer.UtcStartTime;

            int countReading = RemoveOldItems(
                utcNow.AddSeconds(-_maxAgeSec),
                _dictionaryReading, _lockReading);

            int countWriting = RemoveOldItems(
                utcNow.AddSeconds(-_maxAgeSec),
                _dictionaryWriting, _lockWriting);

            // Nothing is logged or recorded when a sweep removes nothing.
            if ((0 < countReading) || (0 < countWriting))
            {
                // For example, 3 read entries and 2 write entries give a counter of 5 and the
                // suffix "reading=3, writing=2".
                timer.Counter = countReading + countWriting;
                timer.Suffix = string.Format(CultureInfo.InvariantCulture, "reading={0}, writing={1}", countReading, countWriting);
                timer.Stop();

                if (null != _timeIntervalMetricJob)
                {
                    // A metric is added for each cache only when that cache actually lost entries,
                    // so a sweep that removed only write entries adds no read metric.
                    if (0 < countReading)
                    {
                        _timeIntervalMetricJob.AddMetric(TimeIntervalKeyRemoveReading,
                            utcNow, 0, true, countReading, false, null, null, MonitorDescriptionReadCache);
                    }
                    if (0 < countWriting)
                    {
                        _timeIntervalMetricJob.AddMetric(TimeIntervalKeyRemoveWriting,
                            utcNow, 0, true, countWriting, false, null, null, MonitorDescriptionWriteCache);
                    }
                }
            }
        }

        /// <summary>
        /// Set in Initialize and used only by the sweep.
        /// </summary>
        private TimeIntervalMetricJob _timeIntervalMetricJob;

        #region Metric
        /// <summary>
        /// These keys separate the read-cache and write-cache removal counts in the metric job.
        /// </summary>
        private const string TimeIntervalKeyRemoveReading = "wcf-file-cache-remove-read";
        private const string TimeIntervalKeyRemoveWriting = "wcf-file-cache-remove-write";

        public const string TimeIntervalMonitorDescription = "This measures the the #-of-files removed from the \"{0}\" cache.<br/>" +
            "The successes represent the #-of-times that the cache cleanup ran and there was at least one removal from the cache (failures aren't applicable).";
        /// <summary>
        /// Used as the title of the monitor output that GetMonitorResults builds.
        /// </summary>
        public string MonitorName { get { return "wcf-file-cache"; } }
        public string MonitorDescription { get { return "Displays the current 'WcfFileCacheJob' stats."; } }
        #endregion Metric
    }
}
