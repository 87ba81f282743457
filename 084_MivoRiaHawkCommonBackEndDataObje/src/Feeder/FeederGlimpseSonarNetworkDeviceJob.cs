/*
 * Loads sonar network device rows from the Hawk data context into a delta/full feeder keyed by
 * device id, writes them to a compressed feeder file and sends that file to other servers. It also
 * keeps a second index from sonar group id to a sorted list of devices, which is used for
 * IP-address lookups and per-group counts. Init creates the single instance and registers it for
 * monitor queries. Initialize copies the statically configured values into that instance.
 * DoWorkWritingQuery fills the list (delta window plus deletions, or all status-0 rows for a full
 * feed) and then attaches IP addresses. After a successful write or read, the group index is
 * rebuilt and swapped in. UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index _parameters,
 * which only AddParameters sets, so AddParameters has to run before a writing query finishes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{

  /// <summary>
  /// Feeder job whose base dictionary maps the int device id to its feeder record; delta and full
  /// runs are driven by the base class through the overrides below.
  /// </summary>
  public class FeederGlimpseSonarNetworkDeviceJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSonarNetworkDevice>
  {

    public const string ClassName = "FeederGlimpseSonarNetworkDeviceJob";
    /// <summary>
    /// Suffix for every configuration parameter name and description below; for example,
    /// ParameterLastDeltaFeedUtc becomes "LastDeltaFeedGlimpseSonarNetworkDeviceUtc".
    /// </summary>
    private const string FeederJobType = "GlimpseSonarNetworkDevice";

    #region Parameters

    private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
    private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
    private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
    private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
    private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
    private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
    private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
    private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
    private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
    private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

    #endregion

    private const string FeederFileName = "feeder_glimpse_sonar_network_device.dat.gz";

    /// <summary>
    /// Despite its name, this is used as a cap: the index's initial capacity is Math.Min of this
    /// and the previous group count, so 5 existing groups give 5, 50 give 20, and the first build
    /// gives 0.
    /// </summary>
    private const int DictionaryGroupToNetworkDevicesMinSize = 20;
    private const int ListNetworkDeviceInitialSize = 20;

    /// <summary>
    /// Short monitor query keys; GetCustomMonitorResults reads them, and both are declared optional
    /// ints.
    /// </summary>
    private const string MonitorParameterDivisionId = "d";
    private const string MonitorParameterSonarGroupId = "sg";
    private static readonly List<MonitorParameter> ListMonitorParameters = new List<MonitorParameter>(2)
    {
      new MonitorParameter(MonitorParameterDivisionId, "Division-ID", MonitorParameter.DataType.Int, null, 0, true, false) { IsRequired = false },
      new MonitorParameter(MonitorParameterSonarGroupId, "Sonar-Group-ID", MonitorParameter.DataType.Int, null, 0, true, false) { IsRequired = false }
    };

    /// <summary>
    /// Set only by AddParameters; the feed timestamps and change-date watermark are written back
    /// through it after each writing query.
    /// </summary>
    private static ConfigParameterContainer _parameters;
    /// <summary>
    /// These statics receive values from the config-parameter callbacks in AddParameters and are
    /// copied onto the instance in Initialize.
    /// </summary>
    private static DateTime _lastDeltaFeedUtcStatic;
    private static DateTime _lastFullFeedUtcStatic;
    private static DateTime _maxChangeDatePrevUtcStatic;
    private static FeederGlimpseSonarNetworkDeviceJob _instance;
    private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
    private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
    private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

    /// <summary>
    /// Guards creation of the singleton in Init.
    /// </summary>
    private static object _lock = new object();

    /// <summary>
    /// Guards only the reference to the group index; the index is built off-lock and replaced
    /// whole, and its lists are not changed after publication, so readers may iterate a fetched
    /// list after releasing the lock.
    /// </summary>
    private object _lockDictionaryGroupToNetworkDevices = new object();
    private FeederMachineJob _feederMachineJob;
    /// <summary>
    /// Sonar group id to that group's devices, each list sorted; null until the first rebuild.
    /// </summary>
    private Dictionary<int, List<FeederGlimpseSonarNetworkDevice>> _dictionaryGroupToNetworkDevices;

    public static FeederGlimpseSonarNetworkDeviceJob Instance { get { return _instance; } }

    public override string MonitorDescription
    {
      get
      {
        return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process." +
          "\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface." +
          "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip" +
          "\nFurthermore, you can also search by division via the 'd' parameter or sonar group via the 'sg parameter.", FeederJobType);
      }
    }
    public override string MonitorName { get { return "glimpse-sonar-network-device"; } }

    protected FeederGlimpseSonarNetworkDeviceJob(bool useConnection, bool useConnectionWithDictionary)
      : base(useConnection, useConnectionWithDictionary, FeederFileName)
    {
      // Matches the .gz feeder file name passed to the base constructor.
      this.IsCompressed = true;
    }

    /// <summary>
    /// When isHost is false, it also registers the run frequencies and the three hidden timestamps;
    /// the max-cached-metrics parameter is registered in both cases, and each callback stores the
    /// configured value in the matching static.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
    {
      _parameters = parameters;
      if (!isHost)
      {
        parameters.Add(new IntConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits, x => _runFreqSecDeltaStatic = x));
        parameters.Add(new IntConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits, x => _runFreqSecFullStatic = x));
        parameters.Add(new DateTimeConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Hidden, x => _lastDeltaFeedUtcStatic = x));
        parameters.Add(new DateTimeConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Hidden, x => _lastFullFeedUtcStatic = x));
        parameters.Add(new DateTimeConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Hidden, x => _maxChangeDatePrevUtcStatic = x));
      }
      parameters.Add(new IntConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits, x => _maxCachedMetricsStatic = x));
    }

    public static FeederGlimpseSonarNetworkDeviceJob Init(bool useConnection)
    {
      return Init(useConnection, false);
    }

    /// <summary>
    /// A second call throws SingletonAlreadyInitializedException instead of replacing the instance,
    /// and the new instance is added to MonitorQuerySingleton so it can answer monitor queries.
    /// </summary>
    public static FeederGlimpseSonarNetworkDeviceJob Init(bool useConnection, bool useConnectionWithDictionary)
    {
      lock (_lock)
      {
        if (_instance == null)
        {
          _instance = new FeederGlimpseSonarNetworkDeviceJob(useConnection, useConnectionWithDictionary);
          MonitorQuerySingleton.Instance.Add(_instance);
        }
        else
          throw new SingletonAlreadyInitializedException(ClassName);
      }
      return _instance;
    }

    /// <summary>
    /// Packs the group id into the low 32 bits and the device type into the high 32 bits; for
    /// example, group 7 with type value 2 gives 2&lt;&lt;32 | 7 = 8589934599.
    /// </summary>
    private static long GetGroupNetworkDeviceTypeKey(int sonarGroupId, AvailableGlimpseSonarNetworkDeviceType networkDeviceType)
    {
      return (long)sonarGroupId | ((long)((Int32)networkDeviceType) << 32);
    }

    /// <summary>
    /// Returns null when no IP is given, when the index has not been built, or when the group is
    /// unknown; otherwise it returns the first device in the group's sorted order that matches the
    /// IP.
    /// </summary>
    public FeederGlimpseSonarNetworkDevice GetMatchingNetworkDevice(int sonarGroupId, IPAddressStruct? ipAddress)
    {
      if (!ipAddress.HasValue)
        return null;

      List<FeederGlimpseSonarNetworkDevice> listGroupNetworkDevices = null;
      lock (_lockDictionaryGroupToNetworkDevices)
      {
        // With a null index, the ?. yields a null bool?, so comparing with true covers both the
        // null case and a missing key.
        if (_dictionaryGroupToNetworkDevices?.TryGetValue(sonarGroupId, out listGroupNetworkDevices) != true)
          return null;
      }

      FeederGlimpseSonarNetworkDevice result = null;
      int listCountGroupNetworkDevices = listGroupNetworkDevices.Count;
      for (int i = 0; i < listCountGroupNetworkDevices; i++)
      {
        FeederGlimpseSonarNetworkDevice networkDevice = listGroupNetworkDevices[i];
        if (networkDevice.IsIpAddressMatch(ipAddress.Value))
        {
          result = networkDevice;
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// Returns 0 when the index is null or the group has no entry.
    /// </summary>
    public int GetCountNetworkDevices(int sonarGroupId)
    {
      lock (_lockDictionaryGroupToNetworkDevices)
      {
        List<FeederGlimpseSonarNetworkDevice> listNetworkDevices = null;
        _dictionaryGroupToNetworkDevices?.TryGetValue(sonarGroupId, out listNetworkDevices);
        return listNetworkDevices?.Count ?? 0;
      }
    }

    protected override void Initialize()
    {
      // Always applied; the feed timestamps and run frequencies below are applied only to
      // connected (writing) instances.
      this.MaxCachedMetrics = _maxCachedMetricsStatic;

      if (this.UseConnection)
      {
        // Each stored timestamp is passed through ChangeDateLimits.Validate and saved back to its
        // static before being copied onto the instance.
        _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
        _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
        _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
        this.LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
        this.LastFullFeedUtc = _lastFullFeedUtcStatic;
        this.MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
        this.RunFreqSecDelta = _runFreqSecDeltaStatic;
        this.RunFreqSecFull = _runFreqSecFullStatic;
      }

      _feederMachineJob = FeederMachineJob.Instance;
      
      // Called last, after the configured values are on the instance.
      base.Initialize();
    }

    protected override IBinaryReaderWriter CreateHeader()
    {
      // Header version byte 1 for this feeder file format.
      return new DeltaFullFeederFileHeader((byte)1);
    }

    protected override bool DoWorkWriting()
    {
      // If the machine-job validation fails, nothing is written, indexed or sent.
      if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
        return false;

      var result = base.DoWorkWriting();

      // The group index is rebuilt on the writing side only when the job also keeps the
      // dictionary.
      if (result && this.UseConnectionWithDictionary)
        UpdateSonarNetworkDeviceDictionary();

      // Send file to all servers                  
      if (result && _feederMachineJob != null)
      {
        // The output file is sent only after a successful write and only when a machine job
        // exists.
        _feederMachineJob.SendFileToServers(this.DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.LogServersRealUser | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
      }

      return result;
    }
    protected override bool DoWorkReading()
    {
      var result = base.DoWorkReading();
      // Reading processes rebuild the group index from the newly loaded dictionary.
      if (result)
        UpdateSonarNetworkDeviceDictionary();

      return result;
    }

    protected override void DoWorkWritingQuery()
    {
      var isDelta = base.CurrentIsDelta;
      var logger = base.Log;

      LoggerTimer logTimer = new LoggerTimer(logger, string.Format(CultureInfo.InvariantCulture, "FeederGlimpseSonarNetworkDeviceJob.DoWorkWritingQuery ({0})", isDelta ? "delta" : "full"));

      var con = this.Connection;
      IHawkDataContext dataContext = FeederUtilityEF.GetHawkDataContextEF(this.Connection, 300);

      var query = dataContext.GlimpseSonarNetworkDevice;
      FeederGlimpseSonarNetworkDevice newItem;

      // The delta window runs from the previous watermark minus the backwards buffer up to the
      // start time plus the future buffer; for example, with a 60 s backwards buffer and a
      // watermark of 10:00:00, rows from 09:59:00 are re-read.
      var utcQueryEnd = logTimer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
      var maxChangeDate = DateTime.MinValue;
      var maxChangeDatePrev = this.MaxChangeDatePrevUtc;
      var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFeedBackwardsBufferSec);
      var batchMaxDelete = DateTime.MinValue;
      List<long> listDeletedIds = null;
      bool isDeltaAdds = false;

      if (isDelta)
      {
        foreach (var rec in query.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd))
        {
          // Only changed rows set this flag; deletions alone leave it false.
          isDeltaAdds = true;
          newItem = new FeederGlimpseSonarNetworkDevice(rec);
          this.Add(newItem);

          if (newItem.ChangeDate > maxChangeDate)
            maxChangeDate = newItem.ChangeDate;
        }

        // Deleted ids for this object type in the same window; batchMaxDelete is updated through
        // the ref argument.
        listDeletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.GlimpseSonarNetworkDevice, con, logger, ref batchMaxDelete, true);

        if (listDeletedIds != null)
        {
          foreach (var id in listDeletedIds)
          {
            // Each deleted id is added as an item built from the id alone, with the long id cast
            // to int.
            newItem = new FeederGlimpseSonarNetworkDevice((int)id);
            this.Add(newItem);
          }
        }
      }
      else
      {
        // A full feed takes only rows with StatusTypeId 0.
        foreach (var rec in query.Where(c=>c.StatusTypeId == 0))
        {
          newItem = new FeederGlimpseSonarNetworkDevice(rec);
          this.Add(newItem);

          if (newItem.ChangeDate > maxChangeDate)
            maxChangeDate = newItem.ChangeDate;
        }
      }

      // Skipped when the list is empty or when a delta found only deletions; in those cases no IP
      // addresses are loaded and neither the watermark nor the last-feed timestamp moves.
      if (0 < this.CountList && (!isDelta || isDeltaAdds))
      {
        DoQuerySonarNetworkDeviceIpAddress();

        if (!maxChangeDate.Equals(DateTime.MinValue))
          UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(logTimer.UtcStartTime, maxChangeDate));

        this.UpdateLastFeedUtc(isDelta);
        logTimer.Counter = this.CountList;
      }

      logTimer.Stop();
    }

    protected override DateTime GetChangeDate(FeederGlimpseSonarNetworkDevice value)
    {
      return value.ChangeDate;
    }

    protected override object GetMonitorItem(long id)
    {
      // Monitor ids arrive as long and are narrowed to the int dictionary key.
      return this[(int)id];
    }

    protected override string CreateAdditionalTableRecordsForSearchOnClick()
    {
      // Adds the 'd' and 'sg' parameters to the monitor's search form; no extra table records are
      // returned.
      for (int i = 0; i < ListMonitorParameters.Count; i++)
        this.ApplyAdditionalMonitorParameterToDefaultMonitorParameters(ListMonitorParameters[i]);
      return null;
    }

    public override void SetDictionaryForUnitTest(Dictionary<int, FeederGlimpseSonarNetworkDevice> dictionary)
    {
      base.SetDictionaryForUnitTest(dictionary);
      // Keeps the group index consistent with a dictionary injected by tests.
      UpdateSonarNetworkDeviceDictionary();
    }

    protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederGlimpseSonarNetworkDevice> listItems, ref string extraTitleInfo)
    {
      int divisionId = 0, sonarGroupId = 0;
      string parameterValueString;
      Func<FeederGlimpseSonarNetworkDevice, bool> valuesWhereFunction = null;

      // The sonar group takes precedence over division; values that are missing, unparsable or not
      // positive are ignored.
      if (parameters.TryGetValue(MonitorParameterSonarGroupId, out parameterValueString) && int.TryParse(parameterValueString, out sonarGroupId) && sonarGroupId > 0)
      {
        // Appends with "|" when a title already exists, otherwise with ":"; for example, ""
        // becomes ":sonar-group=5" and "name=x" becomes "name=x|sonar-group=5".
        extraTitleInfo = $"{extraTitleInfo}{(!string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":")}sonar-group={sonarGroupId}";
        valuesWhereFunction = (sonarNetworkDevice) => sonarNetworkDevice.SonarGroupId == sonarGroupId;
      }
      else if (parameters.TryGetValue(MonitorParameterDivisionId, out parameterValueString) && int.TryParse(parameterValueString, out divisionId) && divisionId > 0)
      {
        extraTitleInfo = $"{extraTitleInfo}{(!string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":")}division={divisionId}";
        valuesWhereFunction = (sonarNetworkDevice) => sonarNetworkDevice.DivisionId == divisionId;
      }

      if (valuesWhereFunction != null)
      {
        if (listItems == null)
          listItems = new List<FeederGlimpseSonarNetworkDevice>();

        var listItemsCount = listItems.Count;

        // An empty result list is filled from the whole dictionary under its lock; a non-empty one
        // (for example, from an id or name search) is narrowed instead.
        if (listItemsCount == 0)
        {
          lock (_lockDictionary)
          {
            listItems.AddRange(_dictionary.Values.Where(valuesWhereFunction));
          }
        }
        else
          listItems = listItems.Where(valuesWhereFunction).ToList();
      }
    }

    /// <summary>
    /// Retrieves the ip-address rows of every active sonar network device held in the current list
    /// (matched on the column 'glimpse_sonar_network_device_id') and adds them to that network device.
    /// </summary>
    private void DoQuerySonarNetworkDeviceIpAddress()
    {
      // Counts every IP address attached, for the timer's log line.
      LoggerTimer logTimer = new LoggerTimer(this.Log);

      int sonarNetworkDeviceId = 0;
      int dataErrorCount = 0, listCount = _list.Count, listIndex = 0;

      FeederGlimpseSonarNetworkDevice sonarNetworkDevice;

      IHawkDataContext hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(this.Connection, 20);

      var query = hawkDataContext.GlimpseSonarNetworkDeviceIpAddress;
      // The query is built once; because it captures the variable sonarNetworkDeviceId, each
      // enumeration below runs with the value it holds at that moment.
      var filteredQuery = query.Where(c => c.GlimpseSonarNetworkDeviceId == sonarNetworkDeviceId);
      while (listIndex < listCount)
      {
        sonarNetworkDevice = _list[listIndex++];

        // IP addresses are loaded only for active devices.
        if (!sonarNetworkDevice.IsActive)
          continue;

        sonarNetworkDeviceId = sonarNetworkDevice.Id;

        FeederGlimpseSonarNetworkDeviceIpAddress ipAddressFeeder;

        foreach (var ipAddress in filteredQuery)
        {          
          try
          {
              ipAddressFeeder = new FeederGlimpseSonarNetworkDeviceIpAddress(ipAddress);              
          }
          catch (Exception)
          {
            // A row that fails conversion is counted as a data error and skipped, so the remaining
            // addresses are still processed.
            dataErrorCount++;
            continue;
          }
          if (sonarNetworkDevice.AddFeederGlimpseSonarNetworkDeviceIpAddress(ipAddressFeeder))
            logTimer.Counter++;
          else
          {
            // When the device refuses an address, its remaining addresses are not read.
            break;
          }
        }
      }

      // Any conversion failure raises the log level to Error and reports the count, for example
      // "invalid=3".
      if (dataErrorCount > 0)
      {
        logTimer.Suffix = $"invalid={dataErrorCount}";
        logTimer.Level = LoggerLevel.Error;
      }

      logTimer.Stop();
    }

    private void UpdateSonarNetworkDeviceDictionary()
    {
      int existingDictionaryCount;
      lock (_lockDictionaryGroupToNetworkDevices)
      {
        existingDictionaryCount = _dictionaryGroupToNetworkDevices?.Count ?? 0;
      }
      // Built on a local dictionary so readers keep the previous index until the swap below.
      Dictionary<int, List<FeederGlimpseSonarNetworkDevice>> update = new Dictionary<int, List<FeederGlimpseSonarNetworkDevice>>(Math.Min(DictionaryGroupToNetworkDevicesMinSize, existingDictionaryCount));

      foreach (FeederGlimpseSonarNetworkDevice sonarNetworkDevice in _dictionary.Values)
      {
        List<FeederGlimpseSonarNetworkDevice> listNetworkDevices;

        var sonarGroupId = sonarNetworkDevice.SonarGroupId;

        var key = sonarGroupId;
        if (!update.TryGetValue(key, out listNetworkDevices))
        {
          listNetworkDevices = new List<FeederGlimpseSonarNetworkDevice>(ListNetworkDeviceInitialSize);
          update[key] = listNetworkDevices;
        }

        listNetworkDevices.Add(sonarNetworkDevice);
      }
      foreach (var listNetworkDevices in update.Values)
      {
        // Sorting uses the device type's own comparison; GetMatchingNetworkDevice returns the
        // first match in this order.
        listNetworkDevices.Sort();
      }

      lock (_lockDictionaryGroupToNetworkDevices)
      {
        // The only place the index is published, as a single reference swap under the lock.
        _dictionaryGroupToNetworkDevices = update;
      }
    }

    private void UpdateLastFeedUtc(bool isDelta)
    {
      // Stores the current feed time in the delta or full parameter, matching the kind of run.
      if (isDelta)
        _parameters[ParameterLastDeltaFeedUtc].Value = this.CurrentFeedTimeUtc;
      else
        _parameters[ParameterLastFullFeedUtc].Value = this.CurrentFeedTimeUtc;
    }

    private void UpdateMaxChangeDatePrevUtc(DateTime value)
    {
      // Updates both the instance and the configuration parameter, so the next delta window starts
      // from this value.
      this.MaxChangeDatePrevUtc = value;
      _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
    }

  }

}
