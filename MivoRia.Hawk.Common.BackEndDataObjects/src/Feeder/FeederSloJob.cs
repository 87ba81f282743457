/*
 * Keeps a single cache of FeederSlo records keyed by slo id and refills it from the Slo table
 * through Entity Framework. A full feed loads every active slo plus inactive ones changed within a
 * configured number of days; a delta feed loads rows changed since the saved change date and adds
 * the ids of deleted slos taken from the change log. AddParameters must run before Init: it binds
 * configuration values into static fields, which Initialize then copies onto the instance. After a
 * successful write the output file is sent to other machines, and after a successful read
 * associated slos are linked again. Feed times and the highest change date are written back into
 * the shared parameter container so the next run resumes from them.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /// <summary>
  /// Cache entries are FeederSlo objects keyed by their int Id, and each is built from one EF Slo
  /// row.
  /// </summary>
  public  class FeederSloJob : DictionaryDeltaFullFeederJob<int, FeederSlo>
  {   
    public new const string ClassName = "FeederSloJob";

    private const string FeederJobType = "Slo";
    private const string FeederFileName = "feeder_slo.dat.gz";
    
    /// <summary>
    /// Every parameter name and description is formatted with FeederJobType, so for example
    /// "LastDeltaFeed{0}Utc" becomes "LastDeltaFeedSloUtc".
    /// </summary>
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
 
    /// <summary>
    /// These statics are set by the callbacks registered in AddParameters before any instance
    /// exists. They keep their initializers, or DateTime.MinValue for the dates, when the matching
    /// parameter is never registered.
    /// </summary>
    private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
    private static DateTime _lastDeltaFeedUtcStatic;
    private static DateTime _lastFullFeedUtcStatic;
    private static DateTime _maxChangeDatePrevUtcStatic;
    private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
    private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;    

    private static readonly string ParameterMaxInactiveChangeDateAgeInDays = string.Format(CultureInfo.InvariantCulture, "{0}MaxInactiveChangeDateAgeInDays", FeederJobType);
    private static readonly string ParameterMaxInactiveChangeDateAgeInDaysDescription = @"Specifies the max-#-of-days old to keep inactive slos cached, based on the max-#-of-days that have elapsed since the slo's last change-date.";
    private static readonly ConfigParameterIntegerLimits ParameterMaxInactiveChangeDateAgeInDaysLimits = new ConfigParameterIntegerLimits(434L, 30L, 750L);
    /// <summary>
    /// This value is read only in the constructor, so a change made after the instance is built
    /// does not alter the age window used by the full-feed query.
    /// </summary>
    private static int _maxInactiveChangeDateAgeInDays = ParameterMaxInactiveChangeDateAgeInDaysLimits.DefaultInt;
    //Stores whether or not the instance has been initialized.
    private static FeederSloJob _instance = null;
    /// <summary>
    /// Kept so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write progress back by
    /// parameter name; it is null until AddParameters has been called.
    /// </summary>
    private static ConfigParameterContainer _parameters;

    public static FeederSloJob Instance
    {
      get { return _instance; }
    }

    ///<inheritdoc/>
    public override string MonitorDescription
    {
      get { return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType); }
    }

    ///<inheritdoc/>
    public override string MonitorName { get { return FeederJobType.ToLower(CultureInfo.InvariantCulture); } }  

    #region Constructor(s)
    /// <summary>
    /// Use the Create method to create this job.
    /// </summary>      
    protected FeederSloJob(bool useConnection, bool useConnectionWithDictionary)
      : base(useConnection, useConnectionWithDictionary, FeederFileName)
    {
      // The window is fixed once here, so a value of 30 gives a span of 30 days that is subtracted
      // from each query start time.
      _spanMaxInactiveChangeDateAgeInDays = new TimeSpan(_maxInactiveChangeDateAgeInDays, 0, 0, 0);
    }
    #endregion Constructor(s)

    #region StaticMethods
    /// <summary>
    /// Will add the proper configuration parameters from this class to the host.
    /// </summary>
    /// <param name="parameters">A hash of configuration parameters</param>
    public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
    {
      _parameters = parameters;

      // A host registers only the cache-size and inactive-age parameters. The run frequencies and
      // feed-time parameters are registered only when isHost is false.
      if (!isHost)
      {
        parameters.Add(new IntConfigParameter(
          ParameterRunFreqSecDelta,
          ParameterRunFreqSecDeltaDescription,
          DeltaFullFeederJob.RunFreqSecDeltaLimits,
          value => _runFreqSecDeltaStatic = value));
        parameters.Add(new IntConfigParameter(
          ParameterRunFreqSecFull,
          ParameterRunFreqSecFullDescription,
          DeltaFullFeederJob.RunFreqSecFullLimits,
          value => _runFreqSecFullStatic = value));
        // The three date parameters are read-only inputs, and the job updates them itself after
        // each feed.
        parameters.Add(new DateTimeConfigParameter(
          ParameterLastDeltaFeedUtc,
          ParameterLastDeltaFeedUtcDescription,
          DateTime.MinValue,
          ConfigParameter.InputTypes.ReadOnly,
          value => _lastDeltaFeedUtcStatic = value));
        parameters.Add(new DateTimeConfigParameter(
          ParameterLastFullFeedUtc,
          ParameterLastFullFeedUtcDescription,
          DateTime.MinValue,
          ConfigParameter.InputTypes.ReadOnly,
          value => _lastFullFeedUtcStatic = value));
        parameters.Add(new DateTimeConfigParameter(
          ParameterMaxChangeDatePrevUtc,
          ParameterMaxChangeDatePrevUtcDescription,
          DateTime.MinValue,
          ConfigParameter.InputTypes.ReadOnly,
          value => _maxChangeDatePrevUtcStatic = value));
      }

      parameters.Add(new IntConfigParameter(
        ParameterMaxCachedMetrics,
        ParameterMaxCachedMetricsDescription,
        FeederJob.MaxCachedMetricLimits,
        value => _maxCachedMetricsStatic = value));
      parameters.Add(new IntConfigParameter(
        ParameterMaxInactiveChangeDateAgeInDays,
        ParameterMaxInactiveChangeDateAgeInDaysDescription,
        ParameterMaxInactiveChangeDateAgeInDaysLimits,
        value => _maxInactiveChangeDateAgeInDays = value));  
    }

    /// <summary>
    /// Initializes the job. Should be called before any other calls to this class.
    /// </summary>         
    public static FeederSloJob Init(bool useConnection)
    {
      return FeederSloJob.Init(useConnection, false);
    }
    public static FeederSloJob Init(bool useConnection, bool useConnectionWithDictionary)
    {
      // The check and the creation share one lock, so concurrent callers cannot create two
      // instances. Every call after the first throws instead of returning the existing instance.
      lock (_lock)
      {
        if (_instance == null)
        {
          _instance = new FeederSloJob(useConnection, useConnectionWithDictionary);
          // Registering with the monitor lets the instance answer monitor queries under
          // MonitorName.
          MonitorQuerySingleton.Instance.Add(_instance);
        }
        else
        {
          throw new SingletonAlreadyInitializedException(ClassName);
        }
      }
      return _instance;
    }    
    #endregion StaticMethods

    #region Public methods
    protected override void Initialize()
    {
      // Instance values are copied from the statics here, after configuration has filled them in.
      MaxCachedMetrics = _maxCachedMetricsStatic;

      // Without a connection the feed dates and run frequencies are not copied and stay at
      // whatever the base class holds.
      if (UseConnection)
      {
        // Validate and save initial change date and run frequency values read from configuration
        _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
        _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
        _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

        // Set initial change dates and run frequency values read from configuration
        LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
        LastFullFeedUtc = _lastFullFeedUtcStatic;
        MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
        RunFreqSecDelta = _runFreqSecDeltaStatic;
        RunFreqSecFull = _runFreqSecFullStatic;
      }

      // This may be null; DoWorkWriting checks for null before sending a file.
      _feederMachineJob = FeederMachineJob.Instance;

      // Called last so the copied values are already in place when the base initialization runs.
      base.Initialize();
    }   
    #endregion Public methods 

    ///<inheritdoc/>
    protected override IBinaryReaderWriter CreateHeader()
    {
      return new DeltaFullFeederFileHeader(FeederSlo.CurrentVersionValue);
    }

    ///<inheritdoc/>
    protected override bool DoWorkWriting()
    {
      // When validation against the machine job fails, nothing is written and the method returns
      // false.
      if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
        return false;

      bool success = base.DoWorkWriting();
      if (success && _feederMachineJob != null)
      {
        // The written file is sent only after a successful write and only when a machine job
        // exists.
        _feederMachineJob.SendFileToServers(this.DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic);        
      }
      return success;
    }

    ///<inheritdoc/>
    protected override void DoWorkWritingQuery()
    {
      bool isDelta = CurrentIsDelta;
      ILogger log = Log;
      // The timer label is "(delta)" or "(full)", depending on the kind of run.
      LoggerTimer timer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");

      //Query EntityFramework for Object of this type
      var connection = Connection;
      IHawkDataContext hawkDataContextEf = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
      var sloQuery = hawkDataContextEf.Slo;

      FeederSlo feederObject = null;

      var utcQueryStart = timer.UtcStartTime;
      // The delta window reaches slightly into the future: with a start of 12:00:00 and a
      // 60-second buffer, rows whose change date is before 12:01:00 are included.
      var utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);
      var maxChangeDateCur = DateTime.MinValue;

      var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
      var minChangeDatePrevUtc = DateTime.MinValue;
      List<long> deletedObjectIdList = null;
      bool anyNewSlos = false;

      //Apply DeltaFeedBackwardsBufferSec
      var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

      // For example, a start on day 100 with a 30-day span gives day 70, so inactive slos last
      // changed before day 70 are dropped from a full feed.
      var minInactiveChangeDate = utcQueryStart - _spanMaxInactiveChangeDateAgeInDays;

      // Delta: change date in [saved max change date minus backward buffer, utcQueryEnd). Full:
      // active status, or a change date on or after minInactiveChangeDate.
      var query = isDelta
        ? sloQuery.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd)
        : sloQuery.Where(c => c.StatusTypeId == (byte)AvailableStatusType.Active || c.ChangeDate >= minInactiveChangeDate);

      foreach (var dataObjectEF in query)
      {
        if (isDelta)
        {
          // Only rows found by the delta query set this flag; deletions added below do not.
          anyNewSlos = true;
        }

        feederObject = new FeederSlo(dataObjectEF);
        Add(feederObject);

        // Tracks the highest change date among loaded rows, and it stays DateTime.MinValue when no
        // row is loaded.
        if (feederObject.ChangeDate > maxChangeDateCur)
          maxChangeDateCur = feederObject.ChangeDate;
      }

      if (isDelta)
      {
        // Deleted slo ids are looked up over the same window as the delta query.
        deletedObjectIdList = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd,
          AvailableObjectType.Slo, connection, log, ref minChangeDatePrevUtc, true);

        if (deletedObjectIdList != null)
        {
          foreach (long deletedId in deletedObjectIdList)
          {
            // A deleted slo is added with only its Id set, so every other field, including
            // IsActiveActual, keeps its default value. The long id is cast to int.
            feederObject = new FeederSlo((int)deletedId);
            Add(feederObject);
          }
        }
      }

      // Progress is saved only when the cache holds entries and, for a delta run, at least one
      // changed row was found. A delta run that finds only deletions leaves the saved dates
      // unchanged.
      if (0 < CountList && (!isDelta || anyNewSlos))
      {
        if (!maxChangeDateCur.Equals(DateTime.MinValue))
        {
          //Use utcQueryStart instead of maxChangeDateCur for the values to save to the registry, since it is possible
          //that there is an entry in the database table that has a change date less than
          //utcQueryEnd which is greater than the highest change date retrieved from
          //the database (meaning that an object which was created in the future (relatively to this process running
          //on the server) after the last time this process was run, but prior to the start of this run
          //wouldn't be loaded the next time the process ran if the actual highest change date was used here).
          UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDateCur));
        }
        // Saves CurrentFeedTimeUtc under the delta or the full parameter, matching the kind of
        // run.
        UpdateLastFeedUtc(isDelta);
        timer.Counter = CountList;
      }
      // The timer is stopped whether or not progress was saved.
      timer.Stop();
    }

    ///<inheritdoc/>
    protected override bool DoWorkReading()
    {
      bool result = base.DoWorkReading();
      if (result)
      {        
        // After a successful read, associated slos are linked again against the refreshed cache;
        // this is skipped when that job has no instance.
        FeederAssociatedSloJob.Instance?.AssociateSlos();
      }
      return result;
    }

    ///<inheritdoc/>
    protected override DateTime GetChangeDate(FeederSlo value)
    {
      // The base class receives each entry's change date from here.
      return value.ChangeDate;
    }

    ///<inheritdoc/>
    protected override object GetMonitorItem(long id)
    {
      // Monitor ids arrive as long and are cast to int to index the cache.
      return this[(int)id];
    }   

    private void UpdateLastFeedUtc(bool isDelta)
    {
      if (isDelta)
      {
        // Writing through the container also runs the registered callback, which updates the
        // matching static field.
        _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
      }
      else
      {
        _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
      }
    }

    /// <summary>
    /// The instance value is used by the next delta query, and the parameter copy carries the value
    /// to later runs.
    /// </summary>
    private void UpdateMaxChangeDatePrevUtc(DateTime value)
    {      
      MaxChangeDatePrevUtc = value;
      //We are updating both the static parameter and the instance parameter for this value.
      _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
    }

    private FeederMachineJob _feederMachineJob;

    /// <summary>
    /// Set only in the constructor from _maxInactiveChangeDateAgeInDays.
    /// </summary>
    private TimeSpan _spanMaxInactiveChangeDateAgeInDays;
    /// <summary>
    /// Shared lock for Init, so it guards the single instance across all callers.
    /// </summary>
    private static object _lock = new object();
  }
}
