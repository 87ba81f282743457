/*
 * Loads AssociatedApplicationVersion rows from the Hawk database into a compressed feeder file,
 * either in full or as a delta by change date plus the ids the change log reports as deleted.
 * After a write or read it rebuilds three string-keyed version lookups (system-wide, per machine,
 * per synthetic location), which GetVersion searches from most specific to least. AddParameters
 * registers configuration parameters whose handlers fill static fields. Init creates the one
 * instance, and Initialize copies those statics into it. Query runs write the feed times and
 * change-date watermark back through the stored parameter container, so AddParameters must have
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Shared;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  // By convention, a Feeder's naming convention must conform to the format:
  // "Feeder" + ObjectName + "Job".
  public class FeederAssociatedApplicationVersionJob : DictionaryDeltaFullFeederJob<int, FeederAssociatedApplicationVersion>
  {
    #region Constants

    /// <summary>
    /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
    /// </summary>
    public const string ClassName = "FeederAssociatedApplicationVersionJob";
    /// <summary>
    /// Substituted into every parameter name and description below, so each parameter name is
    /// unique to this job.
    /// </summary>
    private const string FeederJobType = "AssociatedApplicationVersion";
    /// <summary>
    /// Handed to the base constructor as the output file name; the constructor also marks the
    /// output as compressed, in line with the .gz suffix.
    /// </summary>
    private const string FeederFileName = "feeder_associated_application_version.dat.gz";

    #endregion // Constants

    #region Delegates

    delegate OutputKey KeyConversionDelegate<OutputKey, InputKey>(InputKey key, FeederAssociatedApplicationVersion value);

    #endregion // Delegates

    #region Fields

    /// <summary>
    /// Built once with the invariant culture; for example this yields
    /// "LastDeltaFeedAssociatedApplicationVersionUtc".
    /// </summary>
    static readonly string ParameterLastDeltaFeedUtc = String.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
    static readonly string ParameterLastDeltaFeedUtcDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

    static readonly string ParameterLastFullFeedUtc = String.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
    static readonly string ParameterLastFullFeedUtcDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

    static readonly string ParameterMaxCachedMetrics = String.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
    static readonly string ParameterMaxCachedMetricsDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

    static readonly string ParameterMaxChangeDatePrevUtc = String.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
    static readonly string ParameterMaxChangeDatePrevUtcDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

    static readonly string ParameterRunFreqSecDelta = String.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
    static readonly string ParameterRunFreqSecDeltaDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

    static readonly string ParameterRunFreqSecFull = String.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
    static readonly string ParameterRunFreqSecFullDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

    /// <summary>
    /// Statics hold configured values from the OnSetValue handlers in AddParameters until
    /// Initialize copies them onto the instance; until set they keep the base-class defaults.
    /// </summary>
    static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;

    static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
    static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

    /// <summary>
    /// Kept so that UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write new timestamps back
    /// into the configuration.
    /// </summary>
    static ConfigParameterContainer _parameters;

    static DateTime _lastDeltaFeedUtcStatic;
    static DateTime _lastFullFeedUtcStatic;

    /// <summary>
    /// Delta watermark: the next delta query starts a backwards buffer before this value.
    /// </summary>
    static DateTime _maxChangeDatePrevUtcStatic;

    static FeederAssociatedApplicationVersionJob _instance;
    /// <summary>
    /// Taken from FeederMachineJob.Instance in Initialize; it validates the job before writing and
    /// ships the finished file.
    /// </summary>
    FeederMachineJob _feederMachineJob;

    /// <summary>
    /// Keys come from GetKey: system entries use the application type byte ("3"), while machine and
    /// node entries use "type.id" ("3.42"). Machine and node keys share one format, so separate
    /// dictionaries keep them from colliding.
    /// </summary>
    IDictionary<string, FeederAssociatedApplicationVersion> _dictionarySystemVersion;
    IDictionary<string, FeederAssociatedApplicationVersion> _dictionaryMachineVersion;
    IDictionary<string, FeederAssociatedApplicationVersion> _dictionaryNodeVersion;


    // Prevents a default instance of the <see cref="FeederAssociatedApplicationVersionJob"/> class from being created.
    protected FeederAssociatedApplicationVersionJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName)
    {
      this.IsCompressed = true;
    }

    /// <summary>
    /// Guards only singleton creation in Init; the lookup dictionaries use _lockDictionary instead.
    /// </summary>
    static object _lock = new object();

    #endregion // Fields

    #region Properties

    public static FeederAssociatedApplicationVersionJob Instance
    {
      get { return _instance; }
    }

    public override string MonitorDescription
    {
      get
      {
        return String.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
          " via the parameter 'id', provided that the process is not a feeder process." +
          "\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface." +
          "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
          FeederJobType);
      }
    }

    public override string MonitorName
    {
      get
      {
        return "associated-application-version";
      }
    }

    #endregion // Properties

    #region Public

    /// <summary>
    /// When isHost is true, only the max-cached-metrics parameter is registered, and run
    /// frequencies and feed timestamps keep their static defaults. Each handler copies the
    /// parameter's new value into the matching static field. The three date parameters default to
    /// DateTime.MinValue.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
    {
      _parameters = parameters;

      ConfigParameter configParameter;

      if (!isHost)
      {
        configParameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits);
        configParameter.OnSetValue += (object sender, EventArgs e) => _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
        parameters.Add(configParameter);

        configParameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
        configParameter.OnSetValue += (object sender, EventArgs e) => _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
        parameters.Add(configParameter);

        configParameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
        configParameter.OnSetValue += (object sender, EventArgs e) => _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
        parameters.Add(configParameter);

        configParameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
        configParameter.OnSetValue += (object sender, EventArgs e) => _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
        parameters.Add(configParameter);

        configParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
        configParameter.OnSetValue += (object sender, EventArgs e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
        parameters.Add(configParameter);
      }

      configParameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
      configParameter.OnSetValue += (object sender, EventArgs e) => _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
      parameters.Add(configParameter);
    }

    public static FeederAssociatedApplicationVersionJob Init(bool useConnection)
    {
      // Defaults useConnectionWithDictionary to false, so DoWorkWriting will not rebuild the
      // lookups after writing.
      return Init(useConnection, false);
    }

    public static FeederAssociatedApplicationVersionJob Init(bool useConnection, bool useConnectionWithDictionary)
    {
      // Creation and the null check happen under one lock, so concurrent callers cannot both build
      // an instance. Any later call throws, whatever its arguments.
      lock (_lock)
      {
        if (_instance == null)
        {
          _instance = new FeederAssociatedApplicationVersionJob(useConnection, useConnectionWithDictionary);
          // Registers the new instance with the monitor query service, which uses MonitorName and
          // GetMonitorItem.
          MonitorQuerySingleton.Instance.Add(_instance);
        }
        else
          throw new SingletonAlreadyInitializedException(ClassName);
      }
      return _instance;
    }

    /// <summary>
    /// Key format for stored rows. With no ObjectTypeId the key is just the type byte, for example
    /// "3". Otherwise it is "type.ObjectId", for example "3.42", and a null ObjectId gives "3.0".
    /// It must match GetSystemKey, GetMachineKey and GetNodeKey so that GetVersion finds what
    /// MergeDictionaries stored.
    /// </summary>
    static string GetKey(FeederAssociatedApplicationVersion associationApplicationVersion)
    {
      if (associationApplicationVersion.ObjectTypeId == null)
        return ((byte)associationApplicationVersion.ApplicationTypeId).ToString();
      else
        return String.Format("{0}.{1}", (byte)associationApplicationVersion.ApplicationTypeId, associationApplicationVersion.ObjectId ?? 0);
    }

    static string GetSystemKey(AvailableApplicationType appType)
    {
      return ((byte)appType).ToString();
    }

    static string GetMachineKey(AvailableApplicationType appType, int machineId)
    {
      return String.Format("{0}.{1}", (byte)appType, machineId);
    }

    static string GetNodeKey(AvailableApplicationType appType, int syntheticLocationId)
    {
      return String.Format("{0}.{1}", (byte)appType, syntheticLocationId);
    }

    /// <summary>
    /// The most specific match wins: node first, then machine, then system. An id of zero or below
    /// skips that level, and null is returned when nothing matches. For example, type byte 3 with
    /// machineId 42 and syntheticLocationId 0 tries "3.42" in the machine lookup, then "3" in the
    /// system lookup.
    /// </summary>
    public FeederAssociatedApplicationVersion GetVersion(AvailableApplicationType applicationType, int machineId, int syntheticLocationId)
    {
      FeederAssociatedApplicationVersion version = null;

      // Same lock MergeDictionaries holds, so a lookup never sees a half-rebuilt dictionary.
      lock (_lockDictionary)
      {
        if (syntheticLocationId > 0 && _dictionaryNodeVersion != null)
          _dictionaryNodeVersion.TryGetValue(GetNodeKey(applicationType, syntheticLocationId), out version);

        if (version == null && machineId > 0 && _dictionaryMachineVersion != null)
          _dictionaryMachineVersion.TryGetValue(GetMachineKey(applicationType, machineId), out version);

        if (version == null && _dictionarySystemVersion != null)
          _dictionarySystemVersion.TryGetValue(GetSystemKey(applicationType), out version);
      }

      return version;
    }

    /// <summary>
    /// Uses a dictionary for quick, unit testing, queries and a much greater speed up to the data compression/decompression process.
    /// </summary>
    /// <param name="dictionary">The dictionary.</param>
    public override void SetDictionaryForUnitTest(Dictionary<int, FeederAssociatedApplicationVersion> dictionary)
    {
      base.SetDictionaryForUnitTest(dictionary);
      // Rebuilds the three lookups from the newly set dictionary's values, as after a normal read.
      MergeDictionaries(false);
    }

    #endregion // Public

    #region Protected

    protected override void Initialize()
    {
      // Statics are copied before base.Initialize runs, so the base class starts with the
      // configured values.
      this.MaxCachedMetrics = _maxCachedMetricsStatic;

      if (this.UseConnection)
      {
        // Timestamps are passed through ChangeDateLimits.Validate before use, including the
        // DateTime.MinValue defaults; this happens only for connected jobs, which run the database
        // queries.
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

      base.Initialize();
    }

    /// <summary>
    /// Creates the file header.
    /// </summary>
    /// <returns>IBinaryReaderWriter - the created file header</returns>
    protected override IBinaryReaderWriter CreateHeader()
    {
      return new DeltaFullFeederFileHeader((byte)2);
    }

    /// <summary>
    /// Writes the feeder file and sends it to the servers.
    /// </summary>
    /// <returns>true when the file was written</returns>
    protected override bool DoWorkWriting()
    {
      // First test to see if we have machines
      if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
        return false;

      // The base writes the file, which runs DoWorkWritingQuery; the lookup refresh and sending
      // happen only if that write succeeded.
      bool doWorkWriting = base.DoWorkWriting();

      // Only jobs created with useConnectionWithDictionary refresh their lookups here; other
      // writers rely on DoWorkReading.
      if (doWorkWriting && this.UseConnectionWithDictionary)
        MergeDictionaries(false);

      if (doWorkWriting && _feederMachineJob != null)
        _feederMachineJob.SendFileToServers(this.DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly | FeederMachineJob.SendToMachineFlags.AutoInstallPublishingServers | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);

      return doWorkWriting;
    }

    /// <summary>
    /// Does the work writing query.
    /// </summary>
    protected override void DoWorkWritingQuery()
    {
      var isDelta = this.CurrentIsDelta;
      var log = this.Log;

      LoggerTimer loggerTimer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");

      var connection = this.Connection;
      var ctx = FeederUtilityEF.GetHawkDataContextEF(connection, 300);

      var queryAssociatedApplicationVersionSet = ctx.AssociatedApplicationVersion;

      // The query window ends a forward buffer past the run's start time.
      var utcQueryEnd = loggerTimer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
      var maxChangeDateEfUtc = DateTime.MinValue;
      var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
      var mostRecentObjectDeletedAll = DateTime.MinValue;
      List<long> deletedObjectList = null;
      bool atLeastOneFeeded = false;

      // The delta window begins DeltaFeedBackwardsBufferSec before the stored watermark, so rows
      // near the previous boundary are read again. With a 60-second buffer, the window starts one
      // minute before the watermark.
      var dateTimeDeltaQuery = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

      IQueryable<DataObjectsEF.AssociatedApplicationVersion> query;

      // The delta range is half-open, so a row at exactly utcQueryEnd falls into the next run. A
      // full run reads every row.
      if (isDelta)
        query = queryAssociatedApplicationVersionSet.Where(c => c.ChangeDate >= dateTimeDeltaQuery && c.ChangeDate < utcQueryEnd);
      else
        query = queryAssociatedApplicationVersionSet.Select(c => c);

      foreach (var cachedMetric in query)
      {
        // Only changed rows set this flag. Deletions found below do not, so a delta that finds
        // only deletions leaves the watermark and last-delta time unchanged.
        if (isDelta)
          atLeastOneFeeded = true;

        var feederObject = new FeederAssociatedApplicationVersion(cachedMetric);
        this.Add(feederObject);

        // Tracks the newest ChangeDate seen, which becomes the next watermark.
        if (feederObject.ChangeDate > maxChangeDateEfUtc)
          maxChangeDateEfUtc = feederObject.ChangeDate;
      }

      if (isDelta)
      {
        // Deleted ids come from the change log over the same window as the row query, and each
        // becomes an object built from its id alone.
        deletedObjectList = ChangeLogUtilityEF.GetMostRecentDeletedObjects(dateTimeDeltaQuery, utcQueryEnd, AvailableObjectType.AssociatedApplicationVersion, connection, log, ref mostRecentObjectDeletedAll, true);

        if (deletedObjectList != null)
        {
          foreach (int id in deletedObjectList)
          {
            var feederObject = new FeederAssociatedApplicationVersion(id);
            this.Add(feederObject);
          }
        }
      }

      // Bookkeeping needs a non-empty list and either a full run or a delta that returned changed
      // rows.
      if (this.CountList > 0 && (!isDelta || atLeastOneFeeded))
      {
        // The watermark is capped at the run's start time, so rows stamped in the future buffer
        // are read again next time. For example, a 10:00:05 start with a newest row at 10:00:07
        // stores 10:00:05. If no rows were read, the MinValue check keeps the old watermark.
        if (!maxChangeDateEfUtc.Equals(DateTime.MinValue))
          UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(loggerTimer.UtcStartTime, maxChangeDateEfUtc));

        UpdateLastFeedUtc(isDelta);

        loggerTimer.Counter = this.CountList;
      }

      loggerTimer.Stop();
    }

    /// <summary>
    /// Reads the data and refreshes the version lookups.
    /// </summary>
    protected override bool DoWorkReading()
    {
      // A successful read from the base class refreshes the version lookups from the loaded
      // dictionary.
      var success = base.DoWorkReading();

      if (success)
        MergeDictionaries(false);

      return success;
    }

    protected override DateTime GetChangeDate(FeederAssociatedApplicationVersion value)
    {
      return value.ChangeDate;
    }

    protected override object GetMonitorItem(long id)
    {
      // The monitor passes a long id, which is narrowed to the int dictionary key.
      return this[(int)id];
    }

    #endregion // Protected

    #region Private

    private void UpdateLastFeedUtc(bool isDelta)
    {
      // Writes the current feed time into the configuration; the parameters used here are
      // registered only when AddParameters ran with isHost false.
      if (isDelta)
        _parameters[ParameterLastDeltaFeedUtc].Value = this.CurrentFeedTimeUtc;
      else
        _parameters[ParameterLastFullFeedUtc].Value = this.CurrentFeedTimeUtc;
    }

    private void UpdateMaxChangeDatePrevUtc(DateTime value)
    {
      // Updates both the instance value, which the next delta window uses, and the stored
      // parameter.
      this.MaxChangeDatePrevUtc = value;
      _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
    }

    /// <summary>
    /// Mark-and-sweep rebuild: every existing key starts as unseen, each source value marks its key
    /// and overwrites the entry, and unseen keys are then removed. The lookups end up matching the
    /// source without being replaced. Duplicate keys keep the last value. An empty or null source
    /// removes every entry.
    /// </summary>
    void MergeDictionaries(bool mergeFromList = true)
    {
      IDictionary<string, bool> seenSystemVersion = new Dictionary<string, bool>();
      IDictionary<string, bool> seenMachineVersion = new Dictionary<string, bool>();
      IDictionary<string, bool> seenNodeVersion = new Dictionary<string, bool>();

      IEnumerable<FeederAssociatedApplicationVersion> values;

      // The list source skips inactive rows, while the dictionary source, used by every call
      // shown, takes all values.
      if (mergeFromList)
        values = _list;
      else
        values = _dictionary?.Values ?? Enumerable.Empty<FeederAssociatedApplicationVersion>();

      lock (_lockDictionary)
      {
        if (_dictionarySystemVersion != null)
          foreach (var kvp in _dictionarySystemVersion)
            seenSystemVersion.Add(kvp.Key, false);

        if (_dictionaryMachineVersion != null)
          foreach (var kvp in _dictionaryMachineVersion)
            seenMachineVersion.Add(kvp.Key, false);

        if (_dictionaryNodeVersion != null)
          foreach (var kvp in _dictionaryNodeVersion)
            seenNodeVersion.Add(kvp.Key, false);

        foreach (var value in values)
        {
          if (mergeFromList && !value.IsActive)
            continue;

          var key = GetKey(value);

          // Only system-wide, Machine and SyntheticLocation rows are stored; rows of any other
          // object type are ignored.
          if (!value.ObjectTypeId.HasValue)
          {
            seenSystemVersion[key] = true;

            // Lookups are created lazily, so a level with no rows stays null, and GetVersion then
            // skips it.
            if (_dictionarySystemVersion == null)
              _dictionarySystemVersion = new Dictionary<string, FeederAssociatedApplicationVersion>();

            _dictionarySystemVersion[key] = value;
          }
          else if (value.ObjectTypeId == AvailableObjectType.Machine)
          {
            seenMachineVersion[key] = true;

            if (_dictionaryMachineVersion == null)
              _dictionaryMachineVersion = new Dictionary<string, FeederAssociatedApplicationVersion>();

            _dictionaryMachineVersion[key] = value;
          }
          else if (value.ObjectTypeId == AvailableObjectType.SyntheticLocation)
          {
            seenNodeVersion[key] = true;

            if (_dictionaryNodeVersion == null)
              _dictionaryNodeVersion = new Dictionary<string, FeederAssociatedApplicationVersion>();

            _dictionaryNodeVersion[key] = value;
          }
        }

        // Sweep: remove keys that existed before this merge but were not seen in the current
        // source.
        if (_dictionarySystemVersion != null)
          foreach (var kvp in seenSystemVersion)
            if (!kvp.Value)
              _dictionarySystemVersion.Remove(kvp.Key);

        if (_dictionaryMachineVersion != null)
          foreach (var kvp in seenMachineVersion)
            if (!kvp.Value)
              _dictionaryMachineVersion.Remove(kvp.Key);

        if (_dictionaryNodeVersion != null)
          foreach (var kvp in seenNodeVersion)
            if (!kvp.Value)
              _dictionaryNodeVersion.Remove(kvp.Key);
      }
    }

    #endregion // Private
  }
}
