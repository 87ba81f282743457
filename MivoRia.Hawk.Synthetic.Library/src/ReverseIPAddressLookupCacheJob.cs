/*
 * Keeps a size-limited, process-wide cache that maps IP addresses to host names. Init creates the
 * single instance and registers it for monitor queries; a second call throws. AddParameters wires
 * three configuration values whose callbacks update the static fields read by Add and DoWork. Add
 * inserts new entries only while the cache is below its size limit, and TryGet reads them back.
 * DoWork, whose run frequency is set to 900 seconds, removes entries older than the minimum expiry
 * age and then calls ReadWrite. GetMonitorResults reports the entry count and, when given an 'ip'
 * parameter, the matching entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Synthetic.Library
{
  public class ReverseIPAddressLookupCacheJob : DictionaryJob<IPAddress, ReverseIPAddressLookupCacheData>, IMonitorQuery
  {
    #region constants

    /// <summary>
    /// The three numbers go to ConfigParameterIntegerLimits, and DefaultInt from each seeds the
    /// matching static field below.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSizeLimits = new ConfigParameterIntegerLimits(10000, 1000, 1000000);
    private static readonly ConfigParameterIntegerLimits ParameterMinAgeToExpireSecLimits = new ConfigParameterIntegerLimits(86400, 3600, 604800);

    /// <summary>
    /// This file name and version, together with FileUtility.DirectoryCache, are passed to the base
    /// constructor.
    /// </summary>
    private const string CacheFileName = "reverse_ip_address_lookup_job_cache.dat.gz";
    private const byte CurrentFileVersion = 1;

    private const string ParameterIsActive = "ReverseIPAddressLookupCacheIsActive";
    private const string ParameterIsActiveDescription = "Specifies whether or not to activate the 'ReverseIPAddressLookupCacheJob'";
    private const bool ParameterIsActiveDefault = true;
    private const string ParameterMaxCacheSize = "ReverseIPAddressLookupCacheMaxCacheSize";
    private const string ParameterMaxCacheSizeDescription = "Specifies the max number of 'reverse-ip-address-lookup' data to cache.";
    private const string ParameterMinAgeToExpireSec = "ReverseIPAddressLookupCacheMinAgeToExpireSec";
    private const string ParameterMinAgeToExpireSecDescription = "Specifies the min-age (in seconds) to expire cached 'reverse-ip-address-lookup' data.";

    private const string MonitorParameterIpAddress = "ip";

    
    #endregion
    
    #region class-members-static

    private static ReverseIPAddressLookupCacheJob _instance;
    private static object _lockStatic = new object();
    private static bool _isActive = ParameterIsActiveDefault;
    /// <summary>
    /// Marked volatile so that reads in Add and DoWork see the latest value written by the
    /// configuration callbacks.
    /// </summary>
    private static volatile int _maxCacheSize = ParameterMaxCacheSizeLimits.DefaultInt;
    private static volatile int _minAgeToExpireSec = ParameterMinAgeToExpireSecLimits.DefaultInt;
    
    #endregion
    
    #region properties-static

    public static ReverseIPAddressLookupCacheJob Instance => _instance;
    public static bool IsActive => _isActive;

    #endregion
    
    #region constructors-destructors

    protected ReverseIPAddressLookupCacheJob()
      : base(CurrentFileVersion, CacheFileName, FileUtility.DirectoryCache, true)
    {
      RunFrequencySec = 900;
      // Capacity takes _maxCacheSize only once, at construction; later parameter changes affect
      // the size check in Add but not this value.
      Capacity = _maxCacheSize;
    }

    #endregion

    #region methods-static

    /// <summary>
    /// Each parameter's OnSetValue handler copies the new value into a static field, so settings
    /// take effect without recreating the instance.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters)
    {
      var param = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault);
      param.OnSetValue += param_OnSetValueIsActive;
      parameters.Add(param);
      param = new ConfigParameter(ParameterMaxCacheSize, ParameterMaxCacheSizeDescription, ParameterMaxCacheSizeLimits);
      param.OnSetValue += param_OnSetValueMaxCacheSize;
      parameters.Add(param);
      param = new ConfigParameter(ParameterMinAgeToExpireSec, ParameterMinAgeToExpireSecDescription, ParameterMinAgeToExpireSecLimits);
      param.OnSetValue += param_OnSetValueMinAgeToExpireSec;
      parameters.Add(param);
    }

    public static ReverseIPAddressLookupCacheJob Init()
    {
      lock (_lockStatic)
      {
        // Only the first call creates and registers the instance; Instance returns null until
        // then.
        if (_instance == null)
        {
          _instance = new ReverseIPAddressLookupCacheJob();
          MonitorQuerySingleton.Instance.Add(_instance);
        }
        else throw new InvalidOperationException($"The '{nameof(ReverseIPAddressLookupCacheJob)}' has already been instantiated.");
      }
      return _instance;
    }

    private static void param_OnSetValueIsActive(object sender, EventArgs e)
    {
      _isActive = ((ConfigParameter)sender).ValueBool;
    }
    private static void param_OnSetValueMinAgeToExpireSec(object sender, EventArgs e)
    {
      _minAgeToExpireSec = ((ConfigParameter)sender).ValueInt;
    }
    private static void param_OnSetValueMaxCacheSize(object sender, EventArgs e)
    {
      _maxCacheSize = ((ConfigParameter)sender).ValueInt;
    }

    #endregion
    
    #region methods

    public override bool DoWork()
    {
      var utcNow = DateTime.UtcNow;
      var loggerTimer = new LoggerTimer(Log);
      // Entries stamped at or before this cutoff expire. Example: with _minAgeToExpireSec at 86400
      // and utcNow at 12:00, an entry stamped 12:00 the previous day is removed, while one stamped
      // a second later is kept.
      var utcTimestampExpiredRemoveOlderThan = utcNow.AddSeconds(-_minAgeToExpireSec);
      ReverseIPAddressLookupCacheData removeMe;
      var removeCounter = 0;
      _listAddressesToRemove.Clear();
      
      lock (_lockDictionary)
      {
        // Keys are gathered first and removed afterwards, because a Dictionary cannot be modified
        // while it is being enumerated.
        foreach (var pair in _dictionaryData)
        {
          removeMe = pair.Value;
          if (removeMe.UtcTimestamp <= utcTimestampExpiredRemoveOlderThan)
            _listAddressesToRemove.Add(pair.Key);
        }

        removeCounter = _listAddressesToRemove.Count;
        if (0 < removeCounter)
        {
          // The logger timer gets a counter only when entries were removed, and Stop is called
          // only in that case.
          loggerTimer.Counter = removeCounter;
          for (var i = 0; i < removeCounter; ++i)
          {
            _dictionaryData.Remove(_listAddressesToRemove[i]);
          }
        }
      }
      if (0 < loggerTimer.Counter)
        loggerTimer.Stop();
      // ReadWrite(false) runs on every pass, whether or not anything was removed.
      ReadWrite(false);
      return true;
    }
    public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
    {
      var html = new HtmlWriter();
      var format = MonitorFormat.Native;
      IPAddress address;
      var addressString = string.Empty;
      ReverseIPAddressLookupCacheData data = null;
      // The entry is looked up only when an 'ip' parameter is present and parses as an address;
      // otherwise the page shows just the count.
      if (parameters != null &&
          parameters.TryGetValue(MonitorParameterIpAddress, out addressString) &&
          IPAddress.TryParse(addressString, out address))
      {
        data = this[address];
      }
      
      // When an entry is found, the title is the monitor anchor followed by ':ip=' and the
      // address; otherwise it is just MonitorName.
      html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format,
        string.Format(CultureInfo.InvariantCulture, "{0}{1}", (data != null ? MonitorQuerySingleton.GetMonitorAnchor(this) : MonitorName), (data != null ? string.Format(CultureInfo.InvariantCulture, ":ip={0}", data.Address) : string.Empty))));
      html.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
      html.TableKeyValueRecord("Count-Cache", Count).
        TableEnd();

      if (data != null)
      {
        html.Hr(2);
        // The entry's own header, content and footer render its single table row.
        html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, data));
      }
      html.BodyEndHtmlEnd();
      return html.ToString();
    }
    
    protected override void Initialize()
    {
      base.Initialize();
    }

    public bool TryGet(IPAddress address, out string host)
    {
      // Returns false with a null host when the indexer yields no entry; an entry whose host is
      // null still returns true.
      var datum = this[address];
      var result = (datum != null);
      host = (result ? datum.Host : null);
      return result;
    }

    public bool Add(IPAddress address, string host)
    {
      var result = false;
      lock (_lockDictionary)
      {
        // The dictionary is created on first use with room for 1 + 2 × _maxCacheSize entries, for
        // example 20001 when the limit is 10000.
        if (_dictionaryData == null)
          _dictionaryData = new Dictionary<IPAddress, ReverseIPAddressLookupCacheData>(1 + (2 * _maxCacheSize));
        // Once the count reaches _maxCacheSize, new addresses get false until DoWork expires older
        // entries.
        if (_dictionaryData.Count < _maxCacheSize)
        {
          ReverseIPAddressLookupCacheData data;
          // An existing entry is left unchanged, host and timestamp included, so Add returns false
          // for a known address even when the host differs.
          if (!_dictionaryData.TryGetValue(address, out data))
          {
            result = true;
            data = new ReverseIPAddressLookupCacheData(address, host);
            _dictionaryData.Add(address, data);
          }
        }
      }
      return result;
    }

    #region methods-interface-IMonitorQuery
    //--------------------------------------------------------------------------------------------

    public string MonitorName => "reverse-ip-address-lookup-cache";
    public string MonitorDescription => "This displays the stats for the cached 'reverse-ip-address-lookup' data.<br/>To lookup a specific cached ip-address, use the parameter 'ip'.";

    //--------------------------------------------------------------------------------------------
    #endregion

    #region other-members

    private List<IPAddress> _listAddressesToRemove = new List<IPAddress>(101);
    #endregion

    #endregion
  }
}
