/*
 * Keeps a single process-wide, size-limited list of BgpOutOfOrderData records, which the ListJob
 * base persists to a gzip cache file. Init creates the only instance and registers it for
 * monitoring, and AddParameters links three configuration values to static properties read by the
 * job. On each DoWork pass, records are first expired by the age of TimestampPrevious and then the
 * base work runs. On the first iteration, the file is read and written again if anything was
 * expired. The monitor view shows the count and a sorted copy of the records, taken under the list
 * lock.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp;

/// <summary>
/// The cache maintains all 'VALIDATION' records, where a sanitized BGP record was received out-of-order (and equivalent to a previously received record),
/// or an actual BGP event record was received out-of-order (and equivalent to a previously received record).
/// </summary>
public class BgpOutOfOrderCacheJob : ListJob<BgpOutOfOrderData>, IMonitorQuery
{
    #region Constants

    private const string ClassName              = "BgpOutOfOrderCacheJob";
    private const string CacheFileName          = "bgp_out_of_order_cache.dat.gz";
    private const string ParameterIsActive      = "BgpOutOfOrderCacheJob.IsActive";
    private const bool   ParameterIsActiveDefault = true;
    private const string ParameterMaxCacheSize  = "BgpOutOfOrderCacheJob.MaxCacheSize";

    private const string ParameterMinAgeToExpireHours =
        "BgpOutOfOrderCacheJob.MinAgeToExpireHours";

    private static readonly string ParameterIsActiveDescription = "Indicates if the 'BgpOutOfOrderCacheJob' is to be used or not.";

    private static readonly string ParameterMaxCacheSizeDescription = "Specifies the maximum #-of-items to cache in the 'BgpOutOfOrderCacheJob'.";

    private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSizeLimits = new(10000, 1000, 100000);

    private static readonly string ParameterMinAgeToExpireHoursDescription = "Specifies the minimum age old (in hours) to expire cached data in the 'BgpOutOfOrderCacheJob'";

    private static readonly ConfigParameterIntegerLimits ParameterMinAgeToExpireHoursLimits = new(720, 168, 8760);

    #endregion Constants

    #region Fields

    private static BgpOutOfOrderCacheJob? _instance;
    /// <summary>
    /// Guards creation of _instance and the push of MaxCacheSize into it. The list itself is
    /// guarded by the base's _lockList.
    /// </summary>
    private static object _lockObject = new();
    /// <summary>
    /// Holds the validated size even before Init, so the constructor can pick up a value that was
    /// configured earlier.
    /// </summary>
    private static int _maxCacheSize = ParameterMaxCacheSizeLimits.DefaultInt;

    #endregion Fields

    #region Properties

    public static           bool  IsActive            { get; private set; }  = ParameterIsActiveDefault;
    public static BgpOutOfOrderCacheJob? Instance => _instance;
    /// <summary>
    /// The value is clamped by the limits before it is stored. If the instance already exists, its
    /// MaxListSize is updated under _lockObject.
    /// </summary>
    public static           int   MaxCacheSize        { get => _maxCacheSize; set { _maxCacheSize = ParameterMaxCacheSizeLimits.Validate(value); lock (_lockObject) { if (_instance != null) _instance.MaxListSize = _maxCacheSize; } } }
    /// <summary>
    /// Read again on every expiration pass, so a changed value takes effect at the next DoWork.
    /// </summary>
    public static int MinAgeToExpireHours { get; set; } = ParameterMinAgeToExpireHoursLimits.DefaultInt;

    public string MonitorDescription => "Displays the cached set of the most-recent 'BgpOutOfOrderData' objects.";

    public string MonitorName => "bgp-out-of-order-cache";

    #endregion Properties

    #region Constructor

    /// <summary>
    /// Private so that Init is the only way to create the job; the constructor applies the current
    /// configured size.
    /// </summary>
    private BgpOutOfOrderCacheJob() : base(CacheFileName)
    {
        MaxListSize = _maxCacheSize;
    }

    #endregion Constructor

    /// <summary>
    /// Each parameter's callback writes the matching static property. IsActive has a private
    /// setter, so this is the only place it is set.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters)
    {
        parameters.Add(new BoolConfigParameter
                       (
                           ParameterIsActive,
                           ParameterIsActiveDescription,
                           ParameterIsActiveDefault,
                           x => IsActive = x
                       ));

        parameters.Add(new IntConfigParameter
                       (
                           ParameterMaxCacheSize,
                           ParameterMaxCacheSizeDescription,
                           ParameterMaxCacheSizeLimits,
                           x => MaxCacheSize = x
                       ));

        parameters.Add(new IntConfigParameter
                       (
                           ParameterMinAgeToExpireHours,
                           ParameterMinAgeToExpireHoursDescription,
                           ParameterMinAgeToExpireHoursLimits,
                           x => MinAgeToExpireHours = x
                       ));
    }

    /// <summary>
    /// Create the singleton instance.
    /// </summary>
    /// <returns></returns>
    public static BgpOutOfOrderCacheJob Init()
    {
        // The lock makes sure concurrent callers cannot create two instances. Any call after the
        // first throws SingletonAlreadyInitializedException instead of returning the existing job.
        // MonitorQuerySingleton.Instance is expected to exist before this runs.
        lock (_lockObject)
        {
            if (_instance == null)
            {
                _instance = new();

                // Add to 'Monitor'
                MonitorQuerySingleton.Instance!.Add(_instance);
            }
            else
            {
                throw new SingletonAlreadyInitializedException(ClassName);
            }
        }

        return _instance;
    }

    #region IMonitorQuery implementation

    /// <summary>
    /// Get monitor results for this 'BgpOutOfOrderCacheJob' object.
    /// Called by the 'Monitor' API.
    /// See 'BaseServer.TaskMonitor'.
    /// </summary>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
    {
        var wh = new HtmlWriter();
        var format = MonitorFormat.HtmlNonLive;

        // Always start with a default title (but no title if content/header/footer)
        wh.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));

        wh.Table();

        wh.TableKeyValueHeader();

        // The count, the closing of the table and the copy of the list are all taken inside the
        // lock, so the shown count matches the rows listed.
        lock (_lockList)
        {
            var count = Count;
            
            wh.TableKeyValueRecord("Count", count);
            
            wh.TableEnd();

            if (0 < count)
            {
                wh.Hr();

                // Sorting a copy keeps the live list in its original order. The order comes from
                // BgpOutOfOrderData.CompareTo.
                var results = new List<BgpOutOfOrderData>(_listData!);

                results.Sort();
                
                wh.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, results));
            }
        }

        wh.BodyEndHtmlEnd();

        return wh.ToString();
    }

    #endregion IMonitorQuery implementation

    #region LoopTimerJob implementation

    // Expire the cache (limited to once per hour)
    public override bool DoWork()
    {
        var isFirstIteration = IsFirstIteration; // Save as changes later
        var isExpirations    = DoExpirations();
        // Expirations run before the base work, so the first write already leaves out expired
        // records.
        var workPerformed    = base.DoWork();
              
        // Only write changes the first time, AFTER expirations
        if (isFirstIteration && isExpirations)
        {
            ReadWrite();
        }

        return workPerformed;
    }

    #endregion LoopTimerJob implementation

    #region Expirations

    /// <summary>
    /// Expire data in the cache.
    /// </summary>
    /// <returns></returns>
    private bool DoExpirations()
    {
        var timer = new LoggerTimer(Log);

        // Start at the top of the current hour (basically, once per hour)
        var truncateAge = DateTimeUtility.TruncateToHour(timer.UtcStartTime).AddHours(-MinAgeToExpireHours);

        lock (_lockList)
        {
            // A null list is treated as empty, and nothing is done.
            var count = _listData?.Count ?? 0; // Total consumed

            if (0 < count)
            {
                // Builds a new list of the kept records in their original order and then replaces
                // _listData, instead of removing entries in place.
                var listData = new List<BgpOutOfOrderData>(count);

                for (var i = 0; i < count; i++)
                {
                    var obj = _listData![i];
                    
                    // The comparison is strict, so a record whose TimestampPrevious equals the
                    // cutoff exactly is expired. timer.Counter counts the removed records.
                    if (truncateAge < obj.TimestampPrevious)
                    {
                        listData.Add(obj);
                    }
                    else
                    {
                        timer.Counter++;
                    }
                }

                _listData = listData;
            }
        }

        timer.Stop();

        // True only when at least one record was removed; DoWork uses this to decide whether to
        // rewrite the cache file.
        var isExpirations = 0 < timer.Counter;

        // Here to avoid a cyclical reference
        if (isExpirations)
        {
            // The metric is recorded only when something expired. It is skipped when
            // TimeIntervalMetricJob has no instance.
            TimeIntervalMetricJob.Instance?.AddMetric($"{ClassName}.DoExpirations", timer.UtcStartTime,
                0, true, timer.Counter, description: $"Counts the number of times expirations occurred in the '{ClassName}', and averages the number of expirations when it occurs.");
        }

        return isExpirations;
    }

    #endregion Expirations
}
