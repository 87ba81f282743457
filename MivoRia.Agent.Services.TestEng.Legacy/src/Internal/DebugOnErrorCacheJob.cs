/*
 * Keeps a per-test record of debug-on-error timestamps in the keyed dictionary that the base
 * DictionaryJob holds, and decides whether a test may trigger another one. Init creates the single
 * instance under _lockStatic and registers it for monitor queries. Callers then use Add, which
 * refuses a test once it already holds the configured maximum number of timestamps. DoWork is
 * scheduled by RunFrequencySec. It drops timestamps older than the expiry window and removes tests
 * left with none. AddParameters registers three config parameters whose OnSetValue handlers copy
 * their values into static fields, and every dictionary access goes through _lockDictionary.
 */
#region Using Directives

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;

using System;
using System.Collections.Generic;

#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    /// <summary>
    /// <para>This tracks how many times each test triggers a debug-on-error condition over a given period of time.</para>
    /// </summary>
    internal class DebugOnErrorCacheJob : DictionaryJob<long, DebugOnErrorCacheData>, IMonitorQuery
    {
        #region Constants/Fields

        private const string CacheFileName = "debug_on_error_test_job_cache.dat.gz";
        private const byte CurrentFileVersion = 1;
        private const string ParameterIsActive = "DebugOnErrorCacheIsActive";
        private const string ParameterIsActiveDescription = "Specifies whether or not to activate the 'DebugOnErrorCacheJob'";
        private const bool ParameterIsActiveDefault = false;
        private const string ParameterMaxCount = "DebugOnErrorCacheMaxCount";
        private const string ParameterMaxCountDescription = "Specifies the max-#-of-occurrences of Debug-on-Error allowed per Test over the given 'DebugOnErrorCacheMinAgeToExpireSec' window of time.";
        private const string ParameterMinAgeToExpireSec = "DebugOnErrorCacheMinAgeToExpireSec";
        private const string ParameterMinAgeToExpireSecDescription = "Specifies the min-age (in seconds) to expire cached test timestamps data for Debug-on-Error caching.";

        /// <summary>
        /// The limits object also supplies the starting value of _maxCount below through
        /// DefaultInt, so the cap applies before any config value is set.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxCountLimits =
            new ConfigParameterIntegerLimits(3, 1, 100);
        /// <summary>
        /// The upper bound 24*60*60 works out to 86400 seconds, a one-day window. Its DefaultInt
        /// seeds _minAgeToExpireSec.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinAgeToExpireSecLimits =
            new ConfigParameterIntegerLimits(3600, 1800, 24*60*60);
        /// <summary>
        /// Guards only creation of the singleton in Init. The dictionary itself is guarded by the
        /// base class's _lockDictionary.
        /// </summary>
        private static object _lockStatic = new object();
        private static bool _isActive = false;
        /// <summary>
        /// Volatile so that values written by the OnSetValue handlers are seen by Add and DoWork.
        /// Those methods read the values without taking _lockStatic.
        /// </summary>
        private static volatile int _maxCount = ParameterMaxCountLimits.DefaultInt;
        private static volatile int _minAgeToExpireSec = ParameterMinAgeToExpireSecLimits.DefaultInt;
        private static DebugOnErrorCacheJob _instance;

        /// <summary>
        /// A single list is reused across DoWork runs to collect keys for removal. DoWork clears it
        /// before each scan.
        /// </summary>
        private List<long> _listTestsToRemove = new List<long>(101);
        
        #endregion

        #region Properties

        /// <summary>
        /// Null until Init has run once.
        /// </summary>
        public static DebugOnErrorCacheJob Instance
        {
            get { return _instance; }
        }

        //############################################################
        public static bool IsActive
        {
            get
            {
                // Set only through the config handler. Add and DoWork here do not read it, so
                // callers must check it themselves.
                return _isActive;
            }
        }

        //############################################################
        public string MonitorName
        {
            get
            {
                return "debug-on-error-cache-job";
            }
        }

        //####################################################################
        public string MonitorDescription
        {
            get
            {
                return "This displays the stats for the times in which the process performed the 'dnscmd /clearcache' command.";
            }
        }
        
        #endregion

        #region Constructors/Destructors

        //############################################################
        protected DebugOnErrorCacheJob() : base(CurrentFileVersion, CacheFileName, FileUtility.DirectoryCache, true)
        {
            // 300 seconds means expired timestamps can stay counted for up to five minutes past
            // the window before DoWork drops them.
            RunFrequencySec = 300;
            IsSorted = true;
        }

        #endregion

        #region Methods

        //############################################################
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter param;

            // Each parameter gets a handler that copies its value into the matching static field.
            // Until a value is set, the statics keep the defaults declared above.
            param = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault);
            param.OnSetValue += new EventHandler(param_OnSetValueIsActive);
            parameters.Add(param);


            param = new ConfigParameter(ParameterMaxCount, ParameterMaxCountDescription, ParameterMaxCountLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueMaxCount);
            parameters.Add(param);


            param = new ConfigParameter(ParameterMinAgeToExpireSec, ParameterMinAgeToExpireSecDescription, ParameterMinAgeToExpireSecLimits);
            param.OnSetValue += new EventHandler(param_OnSetValueMinAgeToExpireSec);
            parameters.Add(param);
        }

        //############################################################
        public static DebugOnErrorCacheJob Init(ILogger logger)
        {
            // Delegates to Init(). On a second call that throws before Log is assigned, so the
            // existing instance keeps its logger.
            DebugOnErrorCacheJob job = Init();
            job.Log = logger;
            return job;
        }

        //############################################################
        public static DebugOnErrorCacheJob Init()
        {
            lock (_lockStatic)
            {
                // Only the first call creates and registers the instance. Later calls throw
                // InvalidOperationException rather than returning the existing one.
                if (null == _instance)
                {
                    _instance = new DebugOnErrorCacheJob();

                    // Registration makes GetMonitorResults reachable through the monitor query
                    // singleton.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                    throw new InvalidOperationException("The 'DebugOnErrorCacheJob' has already been instantiated.");
            }

            return _instance;
        }

        //############################################################
        private static void param_OnSetValueIsActive(object sender, EventArgs e)
        {
            // The cast is valid because this handler is attached only to the ConfigParameter built
            // in AddParameters.
            _isActive = ((ConfigParameter)sender).ValueBool;
        }

        //############################################################
        private static void param_OnSetValueMinAgeToExpireSec(object sender, EventArgs e)
        {
            _minAgeToExpireSec = ((ConfigParameter)sender).ValueInt;
        }

        //############################################################
        private static void param_OnSetValueMaxCount(object sender, EventArgs e)
        {
            _maxCount = ((ConfigParameter)sender).ValueInt;
        }

        
        //############################################################
        public override bool DoWork()
        {
            var utcNow = DateTime.UtcNow;
            var timerLogger = new LoggerTimer(Log, null);
            DebugOnErrorCacheData data;
            // Example: at 12:00:00 UTC with a 3600-second window, the cutoff is 11:00:00.
            // ClearOldestTimestamps clears entries older than that and returns how many it
            // removed.
            DateTime olderThanUtc = utcNow.AddSeconds(-_minAgeToExpireSec);
            int countTimestampsToClear = 0, countTestsToClear = 0;

            // Keys are collected during the scan and removed after the foreach, rather than
            // removing from the dictionary while it is being enumerated.
            _listTestsToRemove.Clear();

            lock (_lockDictionary)
            {
                //First go thru each Test-Cached-Object and clear out their Old info..
                foreach (var item in _dictionaryData)
                {
                    data = item.Value;
                    countTimestampsToClear += data.ClearOldestTimestamps(olderThanUtc);

                    // A test whose timestamps have all expired is queued for removal. Its next Add
                    // then starts a fresh entry.
                    if (0 == data.CountTimestamps)
                        _listTestsToRemove.Add(item.Key);
                }

                //Now remove each Test-Cached-Obj that no longer has any occurrences of debug-on-error's..
                countTestsToClear = _listTestsToRemove.Count;
                if (0 < countTestsToClear)
                {
                    // Counter is set only when tests are removed, so the timer below logs only
                    // runs that removed something.
                    timerLogger.Counter = countTestsToClear;

                    for (var i = 0; i<countTestsToClear; ++i)
                        _dictionaryData.Remove(_listTestsToRemove[i]);
                }
            }//end lock..

            if (0 < timerLogger.Counter)
                timerLogger.Stop();

            // Returns true on every run, whether or not anything expired.
            return true;
        }

        //############################################################
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            // The parameters and response context are not used. The output is always HTML.
            var html = new HtmlWriter();
            MonitorFormat format = MonitorFormat.Html;

            //Title..
            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));


            //Header..
            html.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
            // Count is read here outside _lockDictionary. The content section below takes the
            // lock.
            html.TableKeyValueRecord("Count-Cache", Count);
            html.TableEnd().Hr(2);


            //Content..
            lock (_lockDictionary)
            {
                // The content section is skipped entirely when the cache is empty.
                if (0 < _dictionaryData.Count)
                    html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryData));
            }//end lock..

            html.BodyEndHtmlEnd();

            return html.ToString();
        }

        //############################################################
        protected override void Initialize()
        {
            base.Initialize();
        }

        //############################################################
        /// <summary>
        /// Returns 'true' if can add to cache and the Test still doesn't have too many Debug-on-error occurrences, else returns 'false'
        /// based on '_maxCount'.
        /// </summary>
        public bool Add(long testId, DateTime timestamp)
        {
            // A test seen for the first time is always accepted, whatever _maxCount is.
            var canAdd = true;

            lock (_lockDictionary)
            {
                DebugOnErrorCacheData data;

                //Find the Test-Cached-Obj in the cache..
                if (false == _dictionaryData.TryGetValue(testId, out data))
                {
                    //Add a new Test-Cached-Obj..
                    data = new DebugOnErrorCacheData(testId, timestamp);
                    // The new entry is built with the first timestamp. No count check is made on
                    // this path.
                    _dictionaryData.Add(testId, data);
                }
                else
                {
                    //Determine if this Test has too many Debug-on-error occurrences added already..
                    canAdd = (data.CountTimestamps < _maxCount);
                    
                    // Example with _maxCount 3: counts 0, 1 and 2 reach AddTimestamp, while count
                    // 3 is refused without adding. AddTimestamp can still return false, and that
                    // is passed back unchanged.
                    if (canAdd)
                        canAdd = data.AddTimestamp(timestamp);
                }
            }//end lock..
            
            return canAdd;
        }

        #endregion
    }
}
