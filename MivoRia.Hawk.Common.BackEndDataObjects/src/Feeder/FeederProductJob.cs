/*
 * Holds one shared job that keeps product records in memory, keyed by int id, fills them from the
 * database in delta or full runs, writes them to a compressed feed file and answers monitor
 * queries over them. AddParameters registers configuration parameters whose change handlers copy
 * values into static fields. Initialize then copies those statics into the instance, so the values
 * present at that moment are the ones the job starts with. DoWorkWritingQuery loads changed or
 * active products plus deletions, attaches their associated data and stores the new change-date
 * mark and feed time back into the shared parameters. DoWorkWriting checks the job against the
 * machine job first and sends the written file to several server groups once the write succeeds.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Globalization;
  using System.Linq;
  using MivoRia.Common.Core.Configuration;
  using MivoRia.Common.Core.Log;
  using MivoRia.Common.Core.Monitor;
  using MivoRia.Common.Core.Utility;
  using MivoRia.Common.Interfaces.Core;
  using MivoRia.Common.Server.Feeder;
  using DataObjectsEF;
  using Interfaces.DataObjects;

  /// <summary>
  /// Keyed by int product id and holding FeederProduct values. It also serves as a synthetic test
  /// job through the explicit interface members below.
  /// </summary>
  public class FeederProductJob : DictionaryDeltaFullFeederJob<int, FeederProduct>, IFeederSyntheticTestJob<FeederProduct>
  {
    #region Constants
    /// <summary>
    /// Used as the name in SingletonAlreadyInitializedException when Init is called a second time.
    /// </summary>
    public const string ClassName = "FeederProductJob";

    /// <summary>
    /// Inserted into every parameter name and description below, so the parameter keys follow the
    /// product type.
    /// </summary>
    private const string FeederJobType = "Product";
    private const string FeederFileName = "feeder_product.dat.gz";
    /// <summary>
    /// Query-string key the monitor reads a division filter from, as in "?d=5".
    /// </summary>
    private const string MonitorParameterDivisionId = "d";

    /// <summary>
    /// Formats to "LastDeltaFeedProductUtc". UpdateLastFeedUtc uses this key to look the parameter
    /// up in _parameters.
    /// </summary>
    private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
    private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
    private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
    private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
    private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
    private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
    /// <summary>
    /// The watermark that delta feeds resume from. UpdateMaxChangeDatePrevUtc writes it back after
    /// each run that found changes.
    /// </summary>
    private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
    private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
    private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
    private static readonly string ParameterRunFreqSecRead = string.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecReadDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.", FeederJobType);
    private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);
    #endregion

    #region Static Fields
    /// <summary>
    /// Each static starts at its limit's default and keeps it until the matching parameter's
    /// OnSetValue handler fires.
    /// </summary>
    private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
    private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority.DefaultInt;
    private static int _runFreqSecReadStatic = DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority.DefaultInt;
    private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

    /// <summary>
    /// Set by AddParameters. UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index into it, so
    /// AddParameters must run before any writing query.
    /// </summary>
    private static ConfigParameterContainer _parameters;
    private static DateTime _lastDeltaFeedUtcStatic;
    private static DateTime _lastFullFeedUtcStatic;
    private static DateTime _maxChangeDatePrevUtcStatic;
    #endregion

    #region Static Lock Fields
    /// <summary>
    /// Guards creation of _instance so that concurrent Init calls create at most one job.
    /// </summary>
    private static object _lockProduct = new object();
    #endregion

    #region Static Readonly's
    private static readonly string _monitorDescription = string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip\nFurthermore, you can also search by division via the 'd' parameter.", FeederJobType);
    #endregion

    #region Static Fields With Properties
    private static FeederProductJob _instance;

    /// <summary>
    /// Stays null until Init succeeds.
    /// </summary>
    public static FeederProductJob Instance => _instance;
    #endregion

    #region Fields
    /// <summary>
    /// Taken from FeederMachineJob.Instance in Initialize. It may be null, which DoWorkWriting
    /// checks before sending files.
    /// </summary>
    private FeederMachineJob _feederMachineJob;
    /// <summary>
    /// Only stored and returned by the LoadSyntheticLocationData property; no other member in this
    /// class reads it.
    /// </summary>
    private bool _loadSyntheticLocationData;
    #endregion

    #region Constructors
    /// <summary>
    /// Protected so that instances come from Init, which keeps the single-instance rule.
    /// </summary>
    protected FeederProductJob(bool useConnection, bool useConnectionWithDictionary)
      : base(useConnection, useConnectionWithDictionary, FeederFileName)
    {
      // The feed file name ends in .gz, and this flag marks the output as compressed to match.
      IsCompressed = true;
    }
    #endregion

    #region Static Methods
    /// <summary>
    /// A writing process (isHost false) gets the delta and full frequencies and the three date
    /// parameters. A host gets only the read frequency. Both get the metrics cap. Each handler
    /// casts its sender back to ConfigParameter and copies the typed value into its static field.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
    {
      // Kept so that later runs can write feed dates back by parameter key.
      _parameters = parameters;

      ConfigParameter parameter;

      // The date parameters exist only in this branch. UpdateLastFeedUtc and
      // UpdateMaxChangeDatePrevUtc therefore rely on AddParameters having been called with isHost
      // false.
      if (!isHost)
      {
        parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority);
        parameter.OnSetValue += new EventHandler((sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; });
        parameters.Add(parameter);

        parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
        parameter.OnSetValue += new EventHandler((sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; });
        parameters.Add(parameter);

        // The three date parameters default to DateTime.MinValue. Initialize passes them through
        // ChangeDateLimits.Validate before using them.
        parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.TextableDate);
        parameter.OnSetValue += new EventHandler((sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; });
        parameters.Add(parameter);

        parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.TextableDate);
        parameter.OnSetValue += new EventHandler((sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; });
        parameters.Add(parameter);

        parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.TextableDate);
        parameter.OnSetValue += new EventHandler((sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; });
        parameters.Add(parameter);
      }
      else
      {
        parameter = new ConfigParameter(ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription, DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority);
        parameter.OnSetValue += new EventHandler((sender, e) => { _runFreqSecReadStatic = ((ConfigParameter)sender).ValueInt; });
        parameters.Add(parameter);
      }

      // Registered for both hosts and writers, because Initialize sets MaxCachedMetrics in either
      // mode.
      parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
      parameter.OnSetValue += new EventHandler((sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; });
      parameters.Add(parameter);
    }

    /// <summary>
    /// Shortcut for Init with useConnectionWithDictionary set to false.
    /// </summary>
    public static FeederProductJob Init(bool useConnection)
    {
      return Init(useConnection, false);
    }

    /// <summary>
    /// Creates the single instance under _lockProduct and registers it with the monitor query
    /// singleton. A second call throws instead of returning the existing job.
    /// </summary>
    public static FeederProductJob Init(bool useConnection, bool useConnectionWithDictionary)
    {
      lock (_lockProduct)
      {
        if (_instance == null)
        {
          _instance = new FeederProductJob(useConnection, useConnectionWithDictionary);

          // Registration happens only on first creation, so the monitor never sees two product
          // jobs.
          MonitorQuerySingleton.Instance.Add(_instance);
        }
        else
        {
          throw new SingletonAlreadyInitializedException(ClassName);
        }
      }

      return _instance;
    }
    #endregion

    #region Properties
    public bool LoadSyntheticLocationData
    {
      get { return _loadSyntheticLocationData; }
      set { _loadSyntheticLocationData = value; }
    }

    /// <summary>
    /// The type id used to filter association tables, after a cast to byte, and the deleted-object
    /// change log.
    /// </summary>
    public AvailableObjectType ObjectType => AvailableObjectType.Product;

    /// <summary>
    /// Explicit interface members expose the base class's ListItemsToBeFed and Log through
    /// IFeederSyntheticTestJob.
    /// </summary>
    List<FeederProduct> IFeederSyntheticTestJob<FeederProduct>.ListItemsToBeFed => ListItemsToBeFed;

    ILogger IFeederSyntheticTestJob<FeederProduct>.Log => Log;
    #endregion

    /// <summary>
    /// Uses a fixed 300-second timeout; the overload below takes a caller-chosen timeout.
    /// </summary>
    public virtual IHawkDataContext GetHawkDataContext()
    {
      return FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
    }

    public virtual IHawkDataContext GetHawkDataContext(int timeoutSec)
    {
      return FeederUtilityEF.GetHawkDataContextEF(Connection, timeoutSec);
    }

    #region Overrides
    #region ABaseJob methods
    /// <summary>
    /// Copies the static parameter values into instance properties before base.Initialize runs.
    /// UseConnection picks the mode: with a connection the job writes and uses the delta and full
    /// frequencies and dates; without one it only reads, at the read frequency.
    /// </summary>
    protected override void Initialize()
    {
      MaxCachedMetrics = _maxCachedMetricsStatic;

      if (UseConnection)
      {
        // Each stored date goes through ChangeDateLimits.Validate before the instance uses it. The
        // validated value is written back to the static field as well.
        _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
        _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
        _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

        LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
        LastFullFeedUtc = _lastFullFeedUtcStatic;
        MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

        RunFreqSecDelta = _runFreqSecDeltaStatic;
        RunFreqSecFull = _runFreqSecFullStatic;
      }
      else
      {
        RunFrequencySec = _runFreqSecReadStatic;
      }

      // Fetched here, not in the constructor, so the machine job singleton only has to exist by
      // the time initialization runs.
      _feederMachineJob = FeederMachineJob.Instance;

      base.Initialize();
    }

    /// <summary>
    /// Adds the 'd' division parameter to the monitor's search parameters. Returning null adds no
    /// extra table records.
    /// </summary>
    protected override string CreateAdditionalTableRecordsForSearchOnClick()
    {
      // Define additional parameters.
      ApplyAdditionalMonitorParameterToDefaultMonitorParameters(
        new MonitorParameter(MonitorParameterDivisionId, "Division-ID"));

      return null;
    }

    public override string MonitorDescription => _monitorDescription;

    public override string MonitorName => "product";
    #endregion

    #region ABaseQuery methods
    /// <summary>
    /// Narrows the monitor results to one division when 'd' holds a positive integer. A missing,
    /// non-numeric or zero value leaves divisionId at 0, and no filtering happens.
    /// </summary>
    protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederProduct> listItems, ref string extraTitleInfo)
    {
      // Handle special parameters for this class.
      string parameterValue;
      var divisionId = 0;

      if (parameters.TryGetValue(MonitorParameterDivisionId, out parameterValue))
      {
        // On a failed parse TryParse sets divisionId to 0, so a value such as "abc" turns the
        // filter off.
        int.TryParse(parameterValue, out divisionId);
      }

      // See if we should add 'div' info in our title.
      if (0 < divisionId)
      {
        // Adds to any existing title info. An empty title becomes ":division=5", and "id=3"
        // becomes "id=3|division=5".
        extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "{0}{1}division={2}", extraTitleInfo, String.IsNullOrEmpty(extraTitleInfo) ? ":" : "|", divisionId);

        // See if we need to initialize the result list in case all objects were requested.
        if (listItems == null)
        {
          listItems = new List<FeederProduct>();
        }

        FeederProduct item;
        var count = listItems.Count;

        // An empty list, whether null on entry or left empty by earlier filters, is filled from
        // the whole dictionary under _lockDictionary. That lock keeps the feeder from changing the
        // dictionary during the scan.
        if (count == 0)
        {
          lock (_lockDictionary)
          {
            foreach (var pair in _dictionary)
            {
              item = pair.Value;

              if (divisionId == item.DivisionId)
              {
                listItems.Add(item);
              }
            }
          }
        }
        else
        {
          // Update our results.
          for (var i = 0; i < count; i++)
          {
            item = listItems[i];

            if (divisionId != item.DivisionId)
            {
              // Decrementing i and count keeps the loop aligned after a removal. For [A(d5),
              // B(d7), C(d5)] with d=5, B at index 1 is removed, i steps back to 0 and then
              // forward to 1, where C now sits, so C is still checked.
              listItems.RemoveAt(i--);
              count--;
            }
          }
        }
      }
    }
    #endregion

    #region DeltaFullFeederJob methods
    protected override IBinaryReaderWriter CreateHeader()
    {
      return new DeltaFullFeederFileHeader(17);
    }

    /// <summary>
    /// Stops before writing when MachineJobUtility rejects the job. Otherwise the base write runs,
    /// and its result decides whether the file is sent on.
    /// </summary>
    protected override bool DoWorkWriting()
    {
      if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
      {
        return false;
      }

      var value = base.DoWorkWriting();

      // The file goes out only after a successful write and only when a machine job exists. The
      // flags select the synthetic, BGP and WPT log, schedule and capture servers plus the
      // synthetic partition updater services.
      if (value && (_feederMachineJob != null))
      {
        _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
          FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly |
          FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
          FeederMachineJob.SendToMachineFlags.CaptureServersBgp |
          FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
          FeederMachineJob.SendToMachineFlags.LogServersBgp |
          FeederMachineJob.SendToMachineFlags.LogServersWpt |
          FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);
      }

      return value;
    }

    /// <summary>
    /// Loads products into the job's list through Add, either rows changed in a time window (delta)
    /// or every active row (full). A delta run also adds records for deleted ids. When there is
    /// something to process, it attaches associated data, moves the change-date mark forward and
    /// records the feed time.
    /// </summary>
    protected override void DoWorkWritingQuery()
    {
      var deltaFeed = CurrentIsDelta;
      var log = Log;
      var timer = new LoggerTimer(log, string.Format("({0})", deltaFeed ? "delta" : "full"));
      FeederProduct metric;
      var connection = Connection;

      var dataContext = GetHawkDataContext();
      var products = dataContext.Product;

      IQueryable<Product> itemsIQueryable;
      
      // The window's upper bound lies DeltaFeedFutureBufferSec past this run's start time, so rows
      // stamped slightly ahead of the clock are still picked up.
      DateTime utcQueryEnd = timer.UtcStartTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
      DateTime currentMaxChangeDate = DateTime.MinValue;
      DateTime maxChangeDatePrev = this.MaxChangeDatePrevUtc;
      DateTime mostRecentTimeUtc = DateTime.MinValue;
      List<long> deletedObjectIds = null;
      bool deltaUpdatesExist = false;

      // Moves the lower bound back by DeltaFeedBackwardsBufferSec so that rows committed late with
      // older change dates are read again. With a 30-second buffer, a previous mark of 10:00:00
      // would re-read from 09:59:30.
      var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

      // Set our timeout for the query.
      dataContext.CommandTimeout = 300;
      // The query is only built here. ToArray below runs it once and pulls all matching rows into
      // memory before any of them is processed.
      if (deltaFeed)
      {
        // load all data that has changed or been added since last delta run
        itemsIQueryable = products.Where(x => x.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && x.ChangeDate < utcQueryEnd);
      }
      else
      {
        // load all data with status of active (0).
        // for now this full refresh is just to guard against missed records.
        // delete operations can be missed so there's really no point in
        // loading deleted records here.
        itemsIQueryable = products.Where(x => x.StatusTypeId == 0);
      }

      // Load objects from db query directly to memory.
      var items = itemsIQueryable.ToArray();

      // Process our query.
      foreach (var item in items)
      {
        if (deltaFeed)
        {
          // Any row returned in delta mode counts as an update. A delta run that returns only
          // deletions leaves this false and skips the processing block below.
          deltaUpdatesExist = true;
        }

        metric = new FeederProduct(item);

        // Add new metric to our collection.
        Add(metric);

        // Keep track of max date.
        if (metric.ChangeDate > currentMaxChangeDate)
        {
          currentMaxChangeDate = metric.ChangeDate;
        }
      }

      //Add any deleted items that have occurred:
      if (deltaFeed)
      {
        // Uses the same buffered window as the product query, so deletions and updates cover the
        // same time range.
        deletedObjectIds =
          ChangeLogUtilityEF.GetMostRecentDeletedObjects(
            maxChangeDatePrevUtcPlusBuffer,
            utcQueryEnd,
            this.ObjectType,
            connection,
            log, ref mostRecentTimeUtc, true);

        if (deletedObjectIds != null)
        {
          foreach (var deletedObjectId in deletedObjectIds)
          {
            // Each deleted id is narrowed from long to int and added as a FeederProduct built from
            // that id alone.
            metric = new FeederProduct((int)deletedObjectId);

            Add(metric);
          }
        }
      }
      // Process the results.
      var listCount = CountList;

      // Processing runs for a full feed with any rows, or for a delta feed that loaded at least
      // one changed row.
      if ((listCount > 0) && (!deltaFeed || deltaUpdatesExist))
      {
        // ProcessList can shrink the count, and the associated-data step below is skipped when it
        // reaches zero.
        if (AssociatedObjectsOptimizedQueryEnabled)
        {
          listCount = ProcessList(listCount, deltaFeed);
        }

        if (listCount > 0)
        {
          // Grab associated data.
          if (AssociatedObjectsOptimizedQueryEnabled)
          {
            //update any associated objects.
            FeederUtilityEF.DoOptimizedQueryFolderProductOrTestAssociatedObjects(Log, dataContext, _list, this.ObjectType, MaxItemsForFullScan);
          }
          else
          {
            // update any dependent advanced settings
            DoQueryAssociatedAdvancedSettings();

            // update any dependent regular expressions
            DoQueryAssociatedRegularExpression();

            // update any dependent request headers
            DoQueryAssociatedRequestHeaders();

            // update any dependent custom test data elements
            DoQueryAssociatedCustomTestDataElements();

            // update any dependent synthetic location groups
            DoQueryAssociatedSyntheticLocationGroups();

            // update any dependent synthetic locations
            DoQueryAssociatedSyntheticLocations();
          }

          //update any certificate data
          FeederUtilityEF.DoQueryAssociatedCertificateData(this);

          // update any dependent authentications.
          FeederAuthenticationJob.DoQueryAssociatedAuthentications(this);

          // update any dependent proxy configs.
          FeederProxyConfigJob.DoQueryAssociatedProxyConfigs(this);
        }

        // Set our last max change date value.
        if (!currentMaxChangeDate.Equals(DateTime.MinValue))
        {
          // Caps the mark at the run's start time. If the run starts at 10:05 and the newest row
          // says 10:07, the stored mark is 10:05.
          UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, currentMaxChangeDate));
        }

        // Update our last feed date.
        UpdateLastFeedUtc(deltaFeed);

        // Update our counter.
        timer.Counter = CountList;
      }
      // Stop our timer for logging.
      timer.Stop();
    }

    protected override DateTime GetChangeDate(FeederProduct value)
    {
      return value.ChangeDate;
    }

    /// <summary>
    /// The monitor passes a long id, which is narrowed to int for the dictionary indexer.
    /// </summary>
    protected override object GetMonitorItem(long id)
    {
      return this[(int)id];
    }
    #endregion

    #region Query Private methods
    /// <summary>
    /// The filter's lambda captures the local productId, and the query is built once. Each foreach
    /// runs it again with whatever productId holds at that moment, which means one database round
    /// trip per active product. Inactive items are skipped.
    /// </summary>
    private void DoQueryAssociatedRequestHeaders()
    {      
      var timer = new LoggerTimer(Log);
      var productId = 0;
      var count = _list.Count;
      var i = 0;
      FeederProduct item;

      var dataContext = GetHawkDataContext();
      var heads = dataContext.AssociatedRequestHeader;
      dataContext.CommandTimeout = 60;
      var headsIQueryable = heads.Where(c => c.ObjectTypeId == (byte) ObjectType && c.ObjectId == productId);
      while (i < count)
      {
        item = _list[i++];

        if (!item.IsActive)
        {
          continue;
        }
        productId = item.Id;

        // query all matching items
        foreach (var test in headsIQueryable)
        {
          // A false return from AddRequestHeader stops reading further rows for this product. The
          // timer counts only the headers that were accepted.
          if (!item.AddRequestHeader(new FeederAssociatedRequestHeaderFlyweight(test)))
          {
            break;
          }
          timer.Counter++;
        }
      }
      timer.Stop();
    }

    /// <summary>
    /// Uses the same captured-productId pattern: one query per active product, stopping early when
    /// AddSyntheticLocationId returns false.
    /// </summary>
    private void DoQueryAssociatedSyntheticLocations()
    {     
      var timer = new LoggerTimer(Log);
      var productId = 0;
      var count = _list.Count;
      var i = 0;
      FeederProduct item;
      var productsTable = GetHawkDataContext();
      var assocs = productsTable.AssociatedSyntheticLocation;
      productsTable.CommandTimeout = 60;
      var assocsAsQuerable = assocs.Where(c => c.ObjectTypeId == (byte) ObjectType && c.ObjectId == productId);
      while (i < count)
      {
        item = _list[i++];

        if (!item.IsActive)
        {
          continue;
        }
        productId = item.Id;

        // query all matching items
        
        foreach (var assoc in assocsAsQuerable)
        {
          if (!item.AddSyntheticLocationId(assoc.SyntheticLocationId))
          {
            break;
          }
          timer.Counter++;
        }
      }
      timer.Stop();
    }

    /// <summary>
    /// Uses the same captured-productId pattern for group ids, stopping a product's rows when
    /// AddSyntheticLocationGroupId returns false.
    /// </summary>
    private void DoQueryAssociatedSyntheticLocationGroups()
    {     
      var timer = new LoggerTimer(Log);
      var productId = 0;
      var count = _list.Count;
      var i = 0;
      FeederProduct item;

      var productsTable = GetHawkDataContext();
      var assocs = productsTable.AssociatedSyntheticLocationGroup;
      productsTable.CommandTimeout = 60;
      var assocsAsQuerable = assocs.Where(c => c.ObjectTypeId == (byte)ObjectType && c.ObjectId == productId);
      while (i < count)
      {
        item = _list[i++];

        if (!item.IsActive)
        {
          continue;
        }
        productId = item.Id;

        // query all matching items
        
        foreach (var assoc in assocsAsQuerable)
        {
          if (!item.AddSyntheticLocationGroupId(assoc.SyntheticLocationGroupId))
          {
            break;
          }
          timer.Counter++;
        }
      }
      timer.Stop();
    }

    /// <summary>
    /// productId is a long here, matching the comparison against ObjectId in this association
    /// table. Otherwise it follows the same per-product query loop.
    /// </summary>
    private void DoQueryAssociatedCustomTestDataElements()
    {
      var timer = new LoggerTimer(Log);
      var productId = 0L;
      var count = _list.Count;
      var i = 0;
      FeederProduct item;

      var dataContext = GetHawkDataContext();

      var assocs = dataContext.CustomTestDataElementAssociation;
      dataContext.CommandTimeout = 60;
      var assocsAsQueryable =
        assocs.Where(c => c.ObjectTypeId == (byte) ObjectType && c.ObjectId == productId);

      while (i < count)
      {
        item = _list[i++];

        if (!item.IsActive)
        {
          continue;
        }
        productId = item.Id;

        // query all matching items
        
        foreach (var assoc in assocsAsQueryable)
        {
          if (!item.AddCustomTestDataElementId(assoc.CustomTestDataElementId))
          {
            break;
          }
          timer.Counter++;
        }
      }
      timer.Stop();
    }

    /// <summary>
    /// Fetches at most one settings row per active product with FirstOrDefault, again by
    /// reassigning the captured productId. Products without a row keep their existing
    /// AssociatedAdvancedSettings.
    /// </summary>
    private void DoQueryAssociatedAdvancedSettings()
    {      
      var timer = new LoggerTimer(Log);
      var productId = 0;

      var dataContext = GetHawkDataContext();

      dataContext.CommandTimeout = 20;
      var setsBase = FeederUtilityEF.BuildAssociatedAdvancedSettingsQuery(dataContext, ObjectType);
      var setsAsQueryable = setsBase.Where(x => x.ObjectId == productId);

      foreach (var item in _list.Where(x => x.IsActive))
      {
        productId = item.Id;

        var settings = setsAsQueryable.FirstOrDefault();
        
        if (settings != null)
        {
          item.AssociatedAdvancedSettings = new FeederAssociatedAdvancedSettings(settings);
          timer.Counter++;
        }
      }
      timer.Stop();
    }

    /// <summary>
    /// Queries only products whose advanced settings carry the ContainsHtmlRegularExpression flag.
    /// The first matching expression is attached to those settings.
    /// </summary>
    private void DoQueryAssociatedRegularExpression()
    {     
      var timer = new LoggerTimer(Log);
      var productId = 0L;

      var dataContext = GetHawkDataContext();
      var setsBase = FeederUtilityEF.BuildAssociatedRegularExpressionQuery(dataContext, ObjectType);
 
      var setsAsQueryable = setsBase.Where(x => x.ObjectId == productId);

      foreach (var item in _list.Where(x => x.IsActive))
      {
        productId = item.Id;
        var settings = item.AssociatedAdvancedSettings;

        if ((settings != null) && settings.HasTestFlag(AvailableTestFlag.ContainsHtmlRegularExpression))
        {
          var expression = setsAsQueryable.FirstOrDefault();
          
          if (expression != null)
          {
            settings.AssignRegexAssociation(expression);
            timer.Counter++;
          }
        }
      }
      timer.Stop();
    }
    #endregion
    #endregion

    #region Private methods
    /// <summary>
    /// Writes the current feed time into the shared parameter for the delta or full feed, chosen by
    /// isDelta. The key exists only if AddParameters ran with isHost false.
    /// </summary>
    private void UpdateLastFeedUtc(bool isDelta)
    {
      if (isDelta)
      {
        _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
      }
      else
      {
        _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
      }
    }

    /// <summary>
    /// Updates both the instance property used by the next delta query and the shared parameter, so
    /// the two hold the same mark.
    /// </summary>
    private void UpdateMaxChangeDatePrevUtc(DateTime value)
    {
      MaxChangeDatePrevUtc = value;
      _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
    }

    private HashSet<short> GetSyntheticPopulationIds(FeederProduct product)
    {
      var feederSyntheticLocationJob = FeederSyntheticLocationJob.Instance;
      var dictionarySyntheticLocationIds = product.DictionarySyntheticLocationIds;
      var listSyntheticLocationGroupIds = product.ListSyntheticLocationGroupIds;

      var dictionaryToExtractPopulations = FeederSyntheticLocationGroupJob.Instance?.MergeNodeGroupsToNodeDictionary(listSyntheticLocationGroupIds, dictionarySyntheticLocationIds) ?? dictionarySyntheticLocationIds;

      if (ObjectUtility.SafeCount(dictionaryToExtractPopulations) == 0)
      {
        return null;
      }

      var syntheticPopulationIds = new HashSet<short>();

      foreach (var pair in dictionaryToExtractPopulations)
      {
        var syntheticlocation = feederSyntheticLocationJob[pair.Key];

        if ((syntheticlocation != null) && syntheticlocation.IsActive)
        {
          syntheticPopulationIds.Add(syntheticlocation.SyntheticPopulationId);
        }
      }

      return syntheticPopulationIds;
    }
    #endregion

    #region Reader and writer agnostic methods
    /// <summary>
    /// Creates new feeder light record based on the product information
    /// </summary>
    /// <param name="original">Original product.</param>
    /// <returns>Light record.</returns>
    private FeederProduct CreateLightRecord(FeederProduct original)
    {
      return new FeederProduct
      {
        DivisionId = original.DivisionId,
        Id = original.Id,
        IsActive = original.IsActive,
        Name = "*****",
        Version = original.Version,
        ChangeDate = original.ChangeDate
      };
    }
    #endregion

  }
}
