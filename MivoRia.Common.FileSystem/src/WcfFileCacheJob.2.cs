/*
 * Caches open WcfFileCacheData entries for chunked reads and writes, in two dictionaries keyed by
 * full file name, each with its own lock. HandleReading and HandleWriting find or create an entry,
 * run the chunk through it outside the dictionary lock, and drop it once its last chunk is done.
 * As a scheduled Job, DoWork sweeps out entries not accessed within the configured maximum age and
 * closes them. The class is a singleton created once by Init and registered with the monitor; the
 * configuration handlers update static limits that later calls read.
 */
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

namespace MivoRia.Common.FileSystem
{
    public class WcfFileCacheJob : Job, IMonitorQuery
    {
        #region Constants

        public const string ClassName = "WcfFileCacheJob";
        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCountKey = ClassName + ".Count";

        /// <summary>
        /// No dot between ClassName and the suffix here, unlike the randomize keys above.
        /// </summary>
        private const string ParameterAllowCaching= ClassName + "AllowCaching";
        private const string ParameterAllowCachingDescription= "If set, it'll allow file caching to be used for request coming into the service, , which should boost throughput (via cutting down on IO hits).";
        private const bool ParameterAllowCachingDefault = true;

        private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits(120, 60L, 900L);
        private const string ParameterMaxAgeSec = ClassName + "MaxAgeSec";
        private const string ParameterMaxAgeSecDescription = "Specifies the max-#-of-seconds old a file-cache entry can be kept without being accessed before it gets removed from the cache.";

        private static readonly ConfigParameterIntegerLimits ParameterMaxSizeLimits= new ConfigParameterIntegerLimits(5000L, 100L, 20000L);
        private const string ParameterMaxSize = ClassName + "MaxSize";
        private const string ParameterMaxSizeDescription = "Specifies the max-#-of-file-cache entries permitted before preventing and additional entries into the '" + ClassName + "' caching structures.";

        private const string TimeIntervalKeyRemoveReading= "wcf-file-cache-remove-read";
        private const string TimeIntervalKeyRemoveWriting= "wcf-file-cache-remove-write";

        #endregion

        #region Properties

        /// <summary>
        /// Static, changed by the configuration handler; this job does not read it, so callers must
        /// check it themselves.
        /// </summary>
        public static bool AllowCaching => _allowCaching;

        public static WcfFileCacheJob Instance => _instance;

        public int CountReading
        {
            get
            {
                lock (_lockReading)
                {
                    return _dictionaryReading.Count;
                }
            }
        }

        public int CountWriting
        {
            get
            {
                lock (_lockWriting)
                {
                    return _dictionaryWriting.Count;
                }
            }
        }

        public byte Version
        {
            get { return _version; }
            set { _version = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValue); }
        }

        #endregion

        #region IMonitorQuery Properties

        public string MonitorName => "wcf-file-cache";

        public string MonitorDescription => "Displays the current '" + ClassName + "' stats.";

        #endregion

        #region Private Data Members

        /// <summary>
        /// Single instance set by Init under _lockObject.
        /// </summary>
        private static WcfFileCacheJob _instance;
        private static object _lockObject = new object();

        private byte _version= CurrentVersionValue;
        /// <summary>
        /// Entries for files being read, guarded by _lockReading.
        /// </summary>
        private Dictionary<string, WcfFileCacheData> _dictionaryReading;
        /// <summary>
        /// Entries for files being written, guarded by _lockWriting; kept separate so reads and
        /// writes of the same path do not share one entry.
        /// </summary>
        private Dictionary<string, WcfFileCacheData> _dictionaryWriting;
        private object _lockReading= new object();
        private object _lockWriting= new object();
        private TimeIntervalMetricJob _timeIntervalMetricJob;

        private static bool _allowCaching = ParameterAllowCachingDefault;
        private static int _maxAgeSec= ParameterMaxAgeSecLimits.DefaultInt;
        private static int _maxSize = ParameterMaxSizeLimits.DefaultInt;

        #endregion

        #region Ctor

        /// <summary>
        /// Private so only Init can create the instance. Dictionaries are presized from the current
        /// _maxSize. The sweep runs at half the maximum age, e.g. 45 s gives Math.Round(22.5)=22 s
        /// because the default rounding is to even; it is computed once here.
        /// </summary>
        private WcfFileCacheJob() : base()
        {
            _dictionaryReading= new Dictionary<string, WcfFileCacheData>(1 + 2*_maxSize);
            _dictionaryWriting= new Dictionary<string, WcfFileCacheData>(1 + 2*_maxSize);
            RunFrequencySec = (int) Math.Round(_maxAgeSec / 2.0, 0);
        }

        #endregion

        #region AddParameters

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            var param= new ConfigParameter(ParameterAllowCaching, ParameterAllowCachingDescription, ParameterAllowCachingDefault);
            param.OnSetValue += param_OnSetValueAllowCaching;
            parameters.Add(param);

            param= new ConfigParameter(ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits);
            param.OnSetValue += param_OnSetValueMaxAgeSec;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMaxSize, ParameterMaxSizeDescription, ParameterMaxSizeLimits);
            param.OnSetValue += param_OnSetValueMaxSize;
            parameters.Add(param);
        }

        #endregion

        #region Init/RemoveOldItems

        /// <summary>
        /// Throws SingletonAlreadyInitializedException on a second call, so it must run exactly
        /// once before Instance is used.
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
        /// Sweeps one dictionary in two passes: collect stale keys under the lock, release it, then
        /// re-lock to remove and close them. Each key is looked up again in the second pass because
        /// a handler may have removed it in between. Returns the number of stale keys found in the
        /// first pass.
        /// </summary>
        private static int RemoveOldItems(DateTime utcMinAgeToKeep, IDictionary<string, WcfFileCacheData> dictionary, object lockObject)
        {
            var listOldFileNames= new List<string>();
            WcfFileCacheData data;
            lock (lockObject)
            {
                foreach (var kvp in dictionary)
                {
                    data = kvp.Value;
                    // An entry is stale when its last access is earlier than the cutoff, i.e.
                    // older than the maximum age.
                    if (data.LastCacheAccessUtc < utcMinAgeToKeep)
                    {
                        listOldFileNames.Add(kvp.Key);
                    }
                }
            }
            var length= listOldFileNames.Count;
            if (0 < length)
            {
                lock (lockObject)
                {
                    string fileName;
                    for (int index= 0; index < length; ++index)
                    {
                        fileName = listOldFileNames[index];
                        if (dictionary.TryGetValue(fileName, out data))
                        {
                            dictionary.Remove(fileName);
                            data.Close();
                        }
                    }
                }
            }
            return length;
        }

        #endregion

        #region Parameter EventHandler

        private static void param_OnSetValueAllowCaching(object sender, EventArgs e)
        {
            _allowCaching= ((ConfigParameter) sender).ValueBool;
        }

        private static void param_OnSetValueMaxAgeSec(object sender, EventArgs e)
        {
            // Read at each sweep, so a change applies from the next DoWork; RunFrequencySec keeps
            // the value fixed at construction.
            _maxAgeSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxSize(object sender, EventArgs e)
        {
            // Checked on every new entry, so a lower limit stops additions at once without
            // evicting existing entries.
            _maxSize = ((ConfigParameter)sender).ValueInt;
        }

        #endregion

        #region DoWork

        public override bool DoWork()
        {
            RemoveOldItems();
            return true;
        }

        #endregion

        #region IMonitorQuery Methods

        /// <summary>
        /// Builds an HTML page with the current entry counts of both dictionaries; the parameters
        /// argument is not read.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters)
        {
            var htmlWriter = new HtmlWriter();
            var fmt = MonitorFormat.Html;

            // add title
            htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(fmt, MonitorName));

            // add key-values
            htmlWriter.Table().TableKeyValueHeader();
            htmlWriter.TableKeyValueRecord("Count-Reading", CountReading);
            htmlWriter.TableKeyValueRecord("Count-Writing", CountWriting);
            htmlWriter.TableEnd().BodyEndHtmlEnd();

            return htmlWriter.ToString();
        }

        #endregion

        #region Abstract Base Override Methods

        protected override void Initialize()
        {
            // Cached before base initialization so the sweep can record metrics; if it is null,
            // sweeps run without metrics.
            _timeIntervalMetricJob= TimeIntervalMetricJob.Instance;
            base.Initialize();
        }

        protected override void Terminate()
        {
            base.Terminate();
        }

        #region Handle-Reading/ Handle-Writing

        /// <summary>
        /// Creating the entry opens the file while _lockReading is held. When the cache is full the
        /// new entry is used just for this request (add=false) and closed afterwards. An existing
        /// entry gets its access time and file length refreshed so a growing file can be read
        /// further.
        /// </summary>
        public void HandleReading(DateTime utcNow, ReadFileChunkRequest request, ReadFileChunkResponse response)
        {
            WcfFileCacheData data= null;
            string fileName = request.FullName;
            bool add= true;

            lock (_lockReading)
            {
                if (!_dictionaryReading.TryGetValue(fileName, out data))
                {
                    data = new WcfFileCacheData(utcNow, request);
                    if (_dictionaryReading.Count < _maxSize)
                    {
                        _dictionaryReading.Add(fileName, data);
                    }
                    else
                    {
                        add = false;
                    }
                }
                else
                {
                    data.LastCacheAccessUtc = utcNow;
                    data.RefreshFileInfo();
                }
            }

            // Locking the entry serializes chunk reads that share one stream. A closed entry means
            // another request finished it, so this read goes through a fresh private entry that is
            // closed right after.
            lock (data)
            {
                if (data.IsClosed)
                {
                    // entry was finished by another request; read through a private one
                    data = new WcfFileCacheData(utcNow, request);
                    add = false;
                }
                data.Read(request, response);
            }

            // done if last chunk
            if (response.IsLastChunk || !add)
            {
                if (add)
                {
                    lock (_lockReading)
                    {
                        lock (data)
                        {
                            data.Close();
                        }
                        WcfFileCacheData current;
                        // Removes the key only if it still maps to this exact instance, so an
                        // entry added later for the same file stays.
                        if (_dictionaryReading.TryGetValue(fileName, out current) && current == data)
                        {
                            _dictionaryReading.Remove(fileName);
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
        /// Creates or reuses the entry for an upload. A different upload to a path already in
        /// progress, judged by creation time and total size, is rejected with
        /// InvalidOperationException. Write runs outside the dictionary lock and closes the entry
        /// itself on the last chunk.
        /// </summary>
        public void HandleWriting(DateTime utcNow, WriteFileChunkRequest request)
        {
            WcfFileCacheData data = null;
            string fileName = request.FullName;
            bool add = true;

            lock (_lockWriting)
            {
                if (!_dictionaryWriting.TryGetValue(fileName, out data))
                {
                    data= new WcfFileCacheData(utcNow, request);
                    if (_dictionaryWriting.Count < _maxSize)
                    {
                        _dictionaryWriting.Add(fileName, data);
                    }
                    else
                    {
                        add= false;
                    }
                }
                else
                {
                    if (data.Equals(request))
                    {
                        data.LastCacheAccessUtc= utcNow;
                    }
                    else
                    {
                        throw new InvalidOperationException("Cannot write to a file that's in progress from a different request.");
                    }
                }
            }

            data.Write(request);

            if (add)
            {
                // done if last chunk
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
                // not enough space in cache
                data.Close();
            }
        }

        #endregion

        #region Remove-From-Reading/Writing

        /// <summary>
        /// Closes and removes the entry for this name; returns false when there is none.
        /// </summary>
        public bool RemoveFromReading(string fileName)
        {
            bool result= false;
            lock (_lockReading)
            {
                WcfFileCacheData data;
                result = _dictionaryReading.TryGetValue(fileName, out data);
                if (result)
                {
                    data.Close();
                    _dictionaryReading.Remove(fileName);
                }
            }
            return result;
        }

        public bool RemoveFromWriting(string fileName)
        {
            bool result = false;
            lock (_lockWriting)
            {
                WcfFileCacheData data;
                result = _dictionaryWriting.TryGetValue(fileName, out data);
                if (result)
                {
                    data.Close();
                    _dictionaryWriting.Remove(fileName);
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Cutoff is the sweep start minus the maximum age; e.g. with 120 s, a sweep at 12:10:00
        /// removes entries last accessed before 12:08:00. Logging and metrics happen only when at
        /// least one entry was found stale.
        /// </summary>
        private void RemoveOldItems()
        {
            var loggerTimer= new LoggerTimer(Log);
            var timeStart= loggerTimer.UtcStartTime;
            var timeMinAgeToKeep = timeStart.AddSeconds(-_maxAgeSec);
            var cReading = RemoveOldItems(timeMinAgeToKeep, _dictionaryReading, _lockReading);
            var cWriting = RemoveOldItems(timeMinAgeToKeep, _dictionaryWriting, _lockWriting);
            if (0 < cReading || 0 < cWriting)
            {
                loggerTimer.Counter= cReading+cWriting;
                loggerTimer.Suffix= string.Format(CultureInfo.InvariantCulture, "reading={0}, writing={1}", cReading, cWriting);
                loggerTimer.Stop();

                if (null != _timeIntervalMetricJob)
                {
                    if (0 < cReading)
                    {
                        _timeIntervalMetricJob.AddMetric(TimeIntervalKeyRemoveReading, timeStart, 0, true, cReading);
                    }
                    if (0 < cWriting)
                    {
                        _timeIntervalMetricJob.AddMetric(TimeIntervalKeyRemoveWriting, timeStart, 0, true, cWriting);
                    }
                }
            }
        }

        #endregion
    }
}
