/*
 * Feeds push-API endpoint records from the database into a compressed feeder file, then reads that
 * file back into per-division lookup tables. A single instance is created through Init and
 * registered for monitor queries. Configuration values arrive through AddParameters handlers into
 * static fields, and Initialize copies them onto the job. A writing run queries changed rows
 * (delta) or all active rows (full), attaches request headers and certificate data, stores the
 * resume timestamp and ships the file to servers. A reading run rebuilds the division tables that
 * the monitor 'd' parameter and the Find methods use.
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
  /// <summary>
  /// Dictionary-backed delta/full feeder keyed by endpoint id, adding two derived tables: up to ten
  /// alert-email endpoints per division, and one data-feed endpoint per division.
  /// </summary>
  public class FeederPushApiEndpointJob : DictionaryDeltaFullFeederJob<int, FeederPushApiEndpoint> {
    //
    public const string ClassName = "FeederPushApiEndpointJob";
    //
    private const string FeederJobType = "PushApiEndpoint";
    /// <summary>
    /// The .gz suffix matches IsCompressed being set in the constructor.
    /// </summary>
    private const string FeederFileName = "feeder_push_api_endpoint.dat.gz";
    //
    private const int MaxEndpointsPerDivision = 10;
    /// <summary>
    /// Smallest capacity for a new division table; larger tables get room for twice the previous
    /// entry count.
    /// </summary>
    private const int EndpointDictionarySizeDefault = 101;
    //
    private const string MonitorParameterDivisionId = "d";
    //
    private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
    //
    private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.",
                                                                                        FeederJobType);
    //
    private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
    //
    private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.",
                                                                                        FeederJobType);
    //
    private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
    //
    private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.",
                                                                                        FeederJobType);
    //
    private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
    //
    private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.",
                                                                                        FeederJobType);
    //
    private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
    //
    private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.",
                                                                                        FeederJobType);
    //
    private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
    //
    private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.",
                                                                                        FeederJobType);
    //
    private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
    //
    private static ConfigParameterContainer _parameters;
    //
    private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
    //
    private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
    //
    private static DateTime _lastDeltaFeedUtcStatic;
    //
    private static DateTime _lastFullFeedUtcStatic;
    //
    private static DateTime _maxChangeDatePrevUtcStatic;
    //
    private static object _lockPushApiEndpoint = new object();
    //
    protected static FeederPushApiEndpointJob _instance;
    //
    private volatile Dictionary<int, List<FeederPushApiEndpoint>> _dictionaryAlertEndpointsByDivision;
    //
    private volatile Dictionary<int, FeederPushApiEndpoint> _dictionaryDataEndpointsByDivision;

    /// <summary>
    /// Set from FeederMachineJob.Instance in Initialize; it may be null, and DoWorkWriting then
    /// skips sending the file.
    /// </summary>
    private FeederMachineJob _feederMachineJob;


    /// <summary>
    /// Protected so that creation goes through Init, which enforces a single instance.
    /// </summary>
    protected FeederPushApiEndpointJob(bool useConnection, bool useConnectionWithDictionary) :
      base(useConnection, useConnectionWithDictionary, FeederFileName) {
      IsCompressed = true;
    }


    public static FeederPushApiEndpointJob Instance {
      get { return _instance; }
    } //Instance


    private Dictionary<int, List<FeederPushApiEndpoint>> DictionaryAlertEndpointsByDivision {
      get { return _dictionaryAlertEndpointsByDivision; }
    } //DictionaryAlertEndpointsByDivision

    private Dictionary<int, FeederPushApiEndpoint> DictionaryDataEndpointsByDivision {
      get { return _dictionaryDataEndpointsByDivision; }
    } //DictionaryDataEndpointsByDivision


    /// <summary>
    /// Both counts return 0 before the first table rebuild, while the fields are still null.
    /// </summary>
    public int CountAlertEndpointsByDivision {
      get { return DictionaryAlertEndpointsByDivision?.Count ?? 0; }
    } //CountAlertEndpointsByDivision

    public int CountDataEndpointsByDivision {
      get { return DictionaryDataEndpointsByDivision?.Count ?? 0; }
    } //CountDataEndpointsByDivision


    public override string MonitorName {
      get { return "push-api-endpoint"; }
    } //MonitorName

    /// <summary>
    /// The hint for the 'd' parameter is added only when this process builds the division tables,
    /// which is the same condition GetMonitorContentKeyValueRecords uses to show their counts.
    /// </summary>
    public override string MonitorDescription {
      get {
        var description = string.Format(CultureInfo.InvariantCulture,
                                         "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                                         FeederJobType);
        if (!UseConnection || UseConnectionWithDictionary) description += "\nUse the parameter 'd' to query for endpoints by division.";
        return description;
      }
    } //MonitorDescription


    public static FeederPushApiEndpointJob Init(bool useConnection) {
      return Init(useConnection, false);
    } //Init

    /// <summary>
    /// The instance is created and added to the monitor registry inside the lock; a second call
    /// throws instead of returning the existing instance.
    /// </summary>
    public static FeederPushApiEndpointJob Init(bool useConnection, bool useConnectionWithDictionary) {
      lock (_lockPushApiEndpoint) {
        if (_instance == null) {
          _instance = new FeederPushApiEndpointJob(useConnection, useConnectionWithDictionary);
          MonitorQuerySingleton.Instance.Add(_instance);
        } else
          throw new SingletonAlreadyInitializedException(ClassName);
      } //lock
      return _instance;
    } //Init


    /// <summary>
    /// Stores the container for later writes by UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc.
    /// Run frequencies and feed timestamps are registered only when isHost is false; the
    /// cached-metric limit is always registered. Each OnSetValue handler copies the new value into
    /// its static field.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true) {
      _parameters = parameters;
      ConfigParameter parameter;
      if (!isHost) {
        parameter                    =  new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
        parameter.OnSetValue         += (sender, e) => _runFreqSecDeltaStatic =  ((ConfigParameter) sender).ValueInt;
        parameters.Add(parameter);
        parameter                    =  new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
        parameter.OnSetValue         += (sender, e) => _runFreqSecFullStatic =  ((ConfigParameter) sender).ValueInt;
        parameters.Add(parameter);
        parameter                    =  new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
        parameter.OnSetValue         += (sender, e) => _lastDeltaFeedUtcStatic =  ((ConfigParameter) sender).ValueDateTime;
        parameters.Add(parameter);
        parameter                    =  new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
        parameter.OnSetValue         += (sender, e) => _lastFullFeedUtcStatic =  ((ConfigParameter) sender).ValueDateTime;
        parameters.Add(parameter);
        parameter                    =  new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
        parameter.OnSetValue         += (sender, e) => _maxChangeDatePrevUtcStatic =  ((ConfigParameter) sender).ValueDateTime;
        parameters.Add(parameter);
      }
      parameter                    =  new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
      parameter.OnSetValue         += (sender, e) => _maxCachedMetricsStatic =  ((ConfigParameter) sender).ValueInt;
      parameters.Add(parameter);
    } //AddParameters


    /// <summary>
    /// A new data context is created on every call; one writing run opens several of them: main
    /// query, request headers and certificate data.
    /// </summary>
    public virtual IHawkDataContext GetHawkDataContext() => FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

    /// <summary>
    /// When a connection is used, the stored timestamps are passed through
    /// ChangeDateLimits.Validate before they become the job's resume point and last-run times.
    /// Without a connection only the metric limit and the machine job are set.
    /// </summary>
    protected override void Initialize() {
      MaxCachedMetrics = _maxCachedMetricsStatic;
      if (UseConnection) {
        _lastDeltaFeedUtcStatic  = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
        _lastFullFeedUtcStatic   = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
        _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
  
        LastDeltaFeedUtc         = _lastDeltaFeedUtcStatic;
        LastFullFeedUtc          = _lastFullFeedUtcStatic;
        MaxChangeDatePrevUtc     = _maxChangeDatePrevUtcStatic;

        RunFreqSecDelta          = _runFreqSecDeltaStatic;
        RunFreqSecFull           = _runFreqSecFullStatic;
      }
      _feederMachineJob          = FeederMachineJob.Instance;
      base.Initialize();
    } //Initialize

    protected override IBinaryReaderWriter CreateHeader() {
      return new DeltaFullFeederFileHeader((byte) 9);
    } //CreateHeader

    /// <summary>
    /// Stops early if the machine-job check fails. The file is sent to the flagged server groups
    /// only when the base write reports success and a machine job is present.
    /// </summary>
    protected override bool DoWorkWriting() {
      if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob)) return false;
      var status = base.DoWorkWriting();
      if (status && _feederMachineJob != null) {
        _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
                                                                     FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                                                                     FeederMachineJob.SendToMachineFlags.LogServersRealUser |
                                                                     FeederMachineJob.SendToMachineFlags.LogServersBgp |
                                                                     FeederMachineJob.SendToMachineFlags.ScheduleServersWpt |
                                                                     FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
      }
      return status;
    } //DoWorkWriting

    /// <summary>
    /// Delta runs read rows changed since the previous resume point, and full runs read active rows
    /// only. The later steps run only when the list is non-empty and either the run is full or the
    /// delta change query returned at least one row.
    /// </summary>
    protected override void DoWorkWritingQuery() {
      var isDelta = CurrentIsDelta;
      var log     = Log;
      var timer   = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");
      var connection                   = Connection;
      var utcQueryBegin                = timer.UtcStartTime;
      // Rows changed slightly after the run starts still fall inside the window because of the
      // future buffer added to the end time.
      var utcQueryEnd                  = utcQueryBegin.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec); //add future buffer to work-around the limitation of the sql datetime's precision
      var maxChangeDate                = DateTime.MinValue;
      var maxChangeDatePrev            = MaxChangeDatePrevUtc;
      var maxChangeDateDeleted         = DateTime.MinValue;
      List<long> listDeletedIds        = null;
      var foundAtLeastOnePrevious      = false;
      // The window begins a buffer earlier than the stored resume point, so rows near the boundary
      // are read again rather than missed.
      var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

      var hawkDataContext = GetHawkDataContext();

      var query                        = hawkDataContext.PushApiEndpoint;
      var queryWhere                   = isDelta ? query.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer &&
                                                                    c.ChangeDate <  utcQueryEnd)
                                                 : query.Where(c => c.StatusTypeId == StatusType.Active);

      foreach (PushApiEndpoint item in queryWhere) {
        // Set only by rows from the change query; ids added below from the deletion log do not set
        // it.
        if (isDelta) foundAtLeastOnePrevious = true;
        var pushApiEndpoint = new FeederPushApiEndpoint(item);
        Add(pushApiEndpoint);
        // Tracks the newest change date seen; it becomes the next resume point.
        if (pushApiEndpoint.ChangeDate > maxChangeDate) maxChangeDate = pushApiEndpoint.ChangeDate;
      } //foreach PushApi

      if (isDelta) {      
        // Each deleted id is added as an id-only endpoint so that readers of the delta file learn
        // of the removal.
        listDeletedIds                   = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.PushApiEndpoint,
                                                                                          connection, log, out maxChangeDateDeleted);
        if (listDeletedIds != null)
          foreach (var id in listDeletedIds) {
            var pushApiEndpoint      = new FeederPushApiEndpoint((int) id);
            Add(pushApiEndpoint);
          } //foreach listDeletedIds
      } //if isDelta
      if (0 < CountList && (!isDelta || foundAtLeastOnePrevious)) { //found items or deletes -- note: could still be deletes if delta
        DoQueryAssociatedRequestHeaders();
        // Certificate rows are matched by endpoint id. Type 0 fills CertificateData and type 1
        // fills CertificateAuthorityData; the null checks keep the first row of each type and
        // ignore later ones.
        FeederUtilityEF.DoQueryAssociatedCertificateData(GetHawkDataContext(),
                                                         _list,
                                                         AvailableObjectType.PushApiEndpoint,
                                                         item => item.Id,
                                                         (item, data) => {
                                                           if (data.CertificateTypeId == 0 && item.CertificateData == null) item.CertificateData = data.BinaryData;
                                                           if (data.CertificateTypeId == 1 && item.CertificateAuthorityData == null) item.CertificateAuthorityData = data.BinaryData;
                                                         },
                                                         log);
        // Taking the minimum keeps the resume point at or before the query start. For example,
        // with the query starting at 12:00:00 and a row stamped 12:00:01 inside the future buffer,
        // 12:00:00 is stored. Nothing is stored when no changed row was read.
        if (!maxChangeDate.Equals(DateTime.MinValue)) UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryBegin, maxChangeDate)); //subtract the buffer that we add to keep the time relative to the system clock
        UpdateLastFeedUtc(isDelta);
        timer.Counter = CountList;
      } //if
      timer.Stop();
    } //DoWorkWritingQuery

    /// <summary>
    /// The division tables are rebuilt only after a successful read, so a failed read leaves the
    /// previous tables in place.
    /// </summary>
    protected override bool DoWorkReading() {
      var status = base.DoWorkReading();
      if (status) UpdateAlertEndpointsByDivision();
      return status;
    } //DoWorkReading


    protected override DateTime GetChangeDate(FeederPushApiEndpoint value) {
      return value.ChangeDate;
    } //ChangeDate


    protected override string GetMonitorContentKeyValueRecords(MonitorFormat format) {
      var contentKeyValue = base.GetMonitorContentKeyValueRecords(format);
      // Processes that query with a connection but keep no dictionary have no division tables, so
      // the base content is returned unchanged.
      if (UseConnection && !UseConnectionWithDictionary) return contentKeyValue;
      var sb                           = new HtmlWriter();
      sb.Append(contentKeyValue);
      sb.TableKeyValueRecord("Count-Alert-Endpoints-By-Division", CountAlertEndpointsByDivision);
      sb.TableKeyValueRecord("Count-Data-Endpoints-By-Division", CountDataEndpointsByDivision);
      return sb.ToString();
    } //GetMonitorContentKeyValueRecords

    /// <summary>
    /// A positive integer 'd' value replaces the result list with that division's alert endpoints
    /// plus its data endpoint. Missing, non-numeric or non-positive values leave the list
    /// untouched.
    /// </summary>
    protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederPushApiEndpoint> listItems, ref string extraTitleInfo) {
      if (parameters == null) return;
      if (parameters.TryGetValue(MonitorParameterDivisionId, out var value) &&
          int.TryParse(value, out var divisionId) &&
          0 < divisionId) {
        listItems                      = FindAlertEndpointsByDivisionId(divisionId);
        var dataEndpoint               = FindDataEndpointByDivisionId(divisionId);
        if (dataEndpoint != null) {
          // The list from FindAlertEndpointsByDivisionId is the one held in the division table, so
          // it is copied before the data endpoint is added.
          if (listItems == null)       listItems = new List<FeederPushApiEndpoint>(1) {dataEndpoint};
          else                         listItems = new List<FeederPushApiEndpoint>(listItems) {dataEndpoint};
        }
        // The title gets a ':' before the division when it was empty and a '|' otherwise. For
        // example, "" becomes ":division=5" and "x" becomes "x|division=5".
        if (listItems != null) {
          extraTitleInfo               = string.Format(CultureInfo.InvariantCulture, "{0}{1}division={2}", extraTitleInfo, !string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":", divisionId);
        }
      } //if MonitorParameterDivisionId
    } //GetCustomMonitorResults

    /// <summary>
    /// The dictionary is indexed by int, so the monitor's long id is cast down before lookup.
    /// </summary>
    protected override object GetMonitorItem(long id) {
      return this[(int) id];
    } //GetMonitorItem

    protected override string CreateAdditionalTableRecordsForSearchOnClick() {
      return MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterDivisionId, "Division-ID");
    } //CreateAdditionalTableRecordsForSearchOnClick


    /// <summary>
    /// Returns null when the tables are not built yet or the division has no entry. The returned
    /// list is the table's own instance.
    /// </summary>
    public List<FeederPushApiEndpoint> FindAlertEndpointsByDivisionId(int divisionId) {
      List<FeederPushApiEndpoint> list = null;
      DictionaryAlertEndpointsByDivision?.TryGetValue(divisionId, out list);
      return list;
    } //FindAlertEndpointsByDivisionId

    public FeederPushApiEndpoint FindDataEndpointByDivisionId(int divisionId) {
      FeederPushApiEndpoint item = null;
      DictionaryDataEndpointsByDivision?.TryGetValue(divisionId, out item);
      return item;
    } //FindDataEndpointByDivisionId

    /// <summary>
    /// The query is built once, and its filter captures the local pushApiEndpointId variable. Each
    /// foreach re-runs it with the id assigned just before, so every active endpoint gets its own
    /// headers. Inactive items, such as id-only deletions, are skipped. Adding stops for an
    /// endpoint at the first header AddRequestHeader rejects, and the timer counts accepted
    /// headers.
    /// </summary>
    private void DoQueryAssociatedRequestHeaders() {
      var timer = new LoggerTimer(Log);
      var pushApiEndpointId = 0;
      var count        = _list.Count;
      var counter      = 0;
      FeederPushApiEndpoint item;
      var hawkDataContext = GetHawkDataContext();
      var query        = hawkDataContext.AssociatedRequestHeader;
      var queryWhere   = query.Where(c => c.ObjectTypeId == AvailableObjectType.PushApiEndpoint &&
                                          c.ObjectId == pushApiEndpointId);
      while (counter < count) {
        item = _list[counter++];
        if (!item.IsActive) continue;
        pushApiEndpointId = item.Id;
        foreach (var data in queryWhere) {
          if (item.AddRequestHeader(new FeederAssociatedRequestHeaderFlyweight(data))) timer.Counter++;
          else break;
        }
      } //while
      timer.Stop();
    } //DoQueryAssociatedRequestHeaders

    /// <summary>
    /// Writes through the config container, which relies on AddParameters having registered this
    /// name; the parameter's OnSetValue handler then updates the matching static field as well.
    /// </summary>
    private void UpdateLastFeedUtc(bool isDelta) {
      if (isDelta)                     _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
      else                             _parameters[ParameterLastFullFeedUtc].Value  = CurrentFeedTimeUtc;
    } //UpdateLastFeedUtc

    /// <summary>
    /// Updates both the live resume point and the stored parameter, so a later Initialize resumes
    /// from the same time.
    /// </summary>
    private void UpdateMaxChangeDatePrevUtc(DateTime value) {
      MaxChangeDatePrevUtc             = value;
      _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
    } //UpdateMaxChangeDatePreUtc


    /// <summary>
    /// Each rebuild sizes the new table from the old count and then swaps the reference.
    /// </summary>
    public void UpdateAlertEndpointsByDivision() {
      _dictionaryAlertEndpointsByDivision = GetUpdateEndpointsByDivision(AvailableApiPushTemplateType.AlertEmail, CountAlertEndpointsByDivision);
      _dictionaryDataEndpointsByDivision  = GetDataEndpointByDivision(CountDataEndpointsByDivision);
    } //UpdateAlertEndpointsByDivision

    /// <summary>
    /// Walks the main dictionary under its lock and groups division-level endpoints of the given
    /// type by division. For example, a previousCount of 80 gives a capacity of max(101, 161) =
    /// 161. With twelve matches in one division, only the first ten met in dictionary order are
    /// kept.
    /// </summary>
    private Dictionary<int, List<FeederPushApiEndpoint>> GetUpdateEndpointsByDivision(AvailableApiPushTemplateType filter, int previousCount) {
      var count                        = CountDictionary;
      var list                         = new Dictionary<int, List<FeederPushApiEndpoint>>(Math.Max(EndpointDictionarySizeDefault, 2 * previousCount + 1));
      if (0 < count) {
        FeederPushApiEndpoint item;
        List<FeederPushApiEndpoint> listTmp;
        var divisionId                 = 0;
        lock (_lockDictionary) {
          foreach (var entry in _dictionary) {
            item                         = entry.Value;
            divisionId                   = item.DivisionId;
            if (item.EndpointType != filter || !item.DoDivisionLevel) continue;
            if (!list.TryGetValue(divisionId, out listTmp)) {
              listTmp                    = new List<FeederPushApiEndpoint>();
              list.Add(divisionId, listTmp);
            }
            if (listTmp.Count < MaxEndpointsPerDivision) listTmp.Add(item);
          } //foreach entry
        } //lock
      } //if
      return list;
    } //GetUpdateEndpointsByDivision

    /// <summary>
    /// Keeps one division-level data-feed endpoint per division. The ContainsKey check means the
    /// first one met while enumerating the dictionary wins, and later ones in the same division are
    /// ignored.
    /// </summary>
    private Dictionary<int, FeederPushApiEndpoint> GetDataEndpointByDivision(int previousCount) {
      var count                        = CountDictionary;
      var list                         = new Dictionary<int, FeederPushApiEndpoint>(Math.Max(EndpointDictionarySizeDefault, 2 * previousCount + 1));
      if (0 < count) {
        lock (_lockDictionary) {
          foreach (var entry in _dictionary) {
            var pushApiEndpoint     = entry.Value;
            var divisionId          = pushApiEndpoint.DivisionId;
            if (pushApiEndpoint.DoDivisionLevel && pushApiEndpoint.EndpointType == AvailableApiPushTemplateType.DataFeed && !list.ContainsKey(divisionId))
              list.Add(divisionId, pushApiEndpoint);
          } //foreach key
        } //lock
      } //if
      return list;
    } //GetDataEndpointByDivision

  } //FeederPushApiEndpointJob
} //MivoRia.Hawk.Common.BackEndDataObjects.Feeder
