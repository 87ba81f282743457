/*
 * Keeps a size-limited list of the most recently processed BGP out-of-order objects as a singleton
 * periodic job, stored through the base ListJob under a fixed file name, and shows that list as a
 * monitor page. Configuration callbacks registered by AddParameters set static settings, and
 * MaxCacheSize is also pushed into the live instance once one exists. Init creates and registers
 * the single instance. Each DoWork first drops entries older than the expiry age, then runs the
 * base list work, and on the first iteration writes the file again if anything was dropped. The
 * list is read and replaced only while holding the base class's _lockList.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    // System Imports...
    using System;
    using System.Collections.Generic;

    // Mivoria Component Imports...
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.Log;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Threading;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    
    /// <summary>
    /// This will create a background thread that will persist a set of 
    /// the most-recently-processed out-of-order data objects, to serve 
    /// as a cache (in the application layer) to avoid repeatedly 
    /// retrieving this data when it has not yet changed in the 
    /// database/database-cache.
    /// </summary>
    public class BgpOutOfOrderCacheJob : ListJob<BgpOutOfOrderData>, IMonitorQuery
    {
        private const string ClassName = "BgpOutOfOrderCacheJob";
        private const string CacheFileName = "bgp_out_of_order_cache.dat.gz";

        private const string ParameterIsActive = ClassName + ".IsActive";
        private static readonly string ParameterIsActiveDescription = $"Indicates if the '{ClassName}' is to be used or not.";
        private const bool ParameterIsActiveDefault = true;

        private const string ParameterMaxCacheSize = ClassName + ".MaxCacheSize";
        private static readonly string ParameterMaxCacheSizeDescription = $"Specifies the maximum #-of-items to cache in the '{ClassName}'.";
        /// <summary>
        /// DefaultInt of these limits is the starting cache size, and the MaxCacheSize setter
        /// passes every new value through Validate against them.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSizeLimits = new ConfigParameterIntegerLimits(10000, 1000, 100000);
        
        private const string ParameterMinAgeToExpireHours = ClassName + ".MinAgeToExpireHours";
        private static readonly string ParameterMinAgeToExpireHoursDescription = $"Specifies the minimum age old (in hours) to expire cached data in the '{ClassName}'";
        /// <summary>
        /// These limits are in hours: 24 * 30 is 30 days and 24 * 365 is 365 days, and DefaultInt
        /// supplies the starting value of MinAgeToExpireHours.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinAgeToExpireHoursLimits = new ConfigParameterIntegerLimits(24 * 30 /* 24 hours * 30 days */, 24 * 7 /* 24 hours * 7 days */, 24 * 365);
        
        /*
         * Singleton instance & Init()...
         */
        private static object _lockObject = new object();
        /// <summary>
        /// Init sets this once under _lockObject, and Instance returns null until then, so the
        /// MaxCacheSize setter checks for null before using it.
        /// </summary>
        private static BgpOutOfOrderCacheJob _instance = null;
        public static BgpOutOfOrderCacheJob Instance { get { return _instance; } }

        /// <summary>
        /// When not-active, specifies to stop the job thread, and to no-longer add to 
        /// the cache.
        /// </summary>
        public static bool IsActive { get; private set; } = ParameterIsActiveDefault;

        /// <summary>
        /// The value is held statically so that a size configured before Init is still applied when
        /// the constructor copies it into MaxListSize.
        /// </summary>
        private static int _maxCacheSize = ParameterMaxCacheSizeLimits.DefaultInt;
        public static int MaxCacheSize
        {
            get { return _maxCacheSize; }
            set
            {
                _maxCacheSize = ParameterMaxCacheSizeLimits.Validate(value);
                // This takes the same lock as Init, and the field is already updated. Either the
                // constructor, running inside Init's lock, reads the new size, or this block
                // updates the instance afterwards, so a new setting is never lost.
                lock(_lockObject)
                {
                    if(_instance != null)
                        _instance.MaxListSize = _maxCacheSize;
                }
            }
        }

        /// <summary>
        /// DoExpirations drops an entry once its TimestampPrevious is this many hours or more
        /// before the current truncated hour.
        /// </summary>
        public static int MinAgeToExpireHours { get; set; } = ParameterMinAgeToExpireHoursLimits.DefaultInt;

        // IMonitorQuery...
        public string MonitorDescription => $"Displays the cached set of the most-recent 'BgpOutOfOrderData' objects.";
        public string MonitorName => "bgp-out-of-order-cache";

        /// <summary>
        /// Constructor.
        /// </summary>
        BgpOutOfOrderCacheJob() : base(CacheFileName)
        {
            MaxListSize = _maxCacheSize;
        }

        /// <summary>
        /// Each callback writes the static property, so configuration may be applied before or
        /// after Init.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // Add 'ClassName' parameters...
            parameters.Add(new BoolConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault, x => { IsActive = x; }));
            parameters.Add(new IntConfigParameter(ParameterMaxCacheSize, ParameterMaxCacheSizeDescription, ParameterMaxCacheSizeLimits, x => { MaxCacheSize = x; }));
            parameters.Add(new IntConfigParameter(ParameterMinAgeToExpireHours, ParameterMinAgeToExpireHoursDescription, ParameterMinAgeToExpireHoursLimits, x => { MinAgeToExpireHours = x; }));
        }

        /// <summary>
        /// Creates the singleton and registers it as a monitor query. A second call throws
        /// SingletonAlreadyInitializedException rather than returning the existing instance.
        /// </summary>
        public static BgpOutOfOrderCacheJob Init()
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new BgpOutOfOrderCacheJob();
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                    throw new SingletonAlreadyInitializedException(ClassName);
            }

            return _instance;
        }

        /// <summary>
        /// For performing a monitor query.
        /// </summary>
        /// <param name="parameters">The query parameters.</param>
        /// <param name="responseContext">Associated response context info.</param>
        /// <returns>The query results.</returns>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter results = new HtmlWriter();

            MonitorFormat format = MonitorFormat.Html;
            results.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));

            // Add a table of key-value attributes...
            results.Table();
            results.TableKeyValueHeader();

            // The count and the copy are both taken under the list lock, so the table and the
            // listed rows describe the same list even while DoExpirations runs.
            lock (_lockList)
            {
                var count = Count;
                results.TableKeyValueRecord("Count", count);

                results.TableEnd();

                if (0 < count)
                {
                    results.Hr();
                    // Sorting a copy leaves the cached list's own order unchanged.
                    // BgpOutOfOrderData's comparison decides the displayed order.
                    var outOfOrders = new List<BgpOutOfOrderData>(_listData);

                    outOfOrders.Sort();
                    results.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, outOfOrders));
                }
            }

            results.BodyEndHtmlEnd();

            return results.ToString();
        }
        
        // PeriodicThreadJob abstract methods...
        public override bool DoWork()
        {
            // This is read before base.DoWork runs, so it reflects the state on entry to this
            // call.
            bool isFirstIteration = IsFirstIteration;
            // Expiry runs before the base work, and its result is kept for the first-iteration
            // write below.
            bool expiredSomeData = DoExpirations();
            bool r = base.DoWork();

            if (isFirstIteration && expiredSomeData)
            {
                // Write updated data to the file...
                ReadWrite(false);
            }

            return r;
        }

        private bool DoExpirations()
        {
            var timer = new LoggerTimer(Log);

            // The cut-off is the hour from TruncateToHour minus MinAgeToExpireHours. With the
            // default 720, an entry whose TimestampPrevious equals that hour minus exactly 720
            // hours is dropped, and one a minute later is kept.
            var expireBeforeDateTime = DateTimeUtility.TruncateToHour(timer.UtcStartTime, 1).AddHours(-MinAgeToExpireHours);
            
            lock (_lockList)
            {
                // A null _listData counts as empty and is left null.
                var count = _listData?.Count ?? 0;
                if (0 < count)
                {
                    // This list collects entries whose TimestampPrevious is strictly after the
                    // cut-off. Every other entry only increments timer.Counter and disappears when
                    // this list replaces _listData.
                    var listExpired = new List<BgpOutOfOrderData>(count);
                    for (int i = 0; i < count; i++)
                    {
                        var bgpOutOfOrder = _listData[i];
                        if(expireBeforeDateTime < bgpOutOfOrder.TimestampPrevious)
                            listExpired.Add(bgpOutOfOrder);
                        else
                            timer.Counter++;
                    }

                    // The swap happens inside the lock, so GetMonitorResults sees either the old
                    // list or the trimmed one, never a partly filtered list.
                    _listData = listExpired;
                }
            }

            timer.Stop();

            // timer.Counter holds the number of dropped entries. A metric is recorded only when it
            // is above zero, and only if TimeIntervalMetricJob.Instance is not null.
            var r = (0 < timer.Counter);
            if (r)
            {
                var job = TimeIntervalMetricJob.Instance;
                job?.AddMetric($"{ClassName}.{nameof(DoExpirations)}", timer.UtcStartTime, 0, true, timer.Counter, false, null, null, $"Counts the number of times expirations occurred in the '{ClassName}', and averages the number of expirations when it occurs.");
            }

            return r;
        }
    }
}
