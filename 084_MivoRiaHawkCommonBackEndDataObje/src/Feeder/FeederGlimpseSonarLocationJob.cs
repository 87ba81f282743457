/*
 * Loads sonar location rows from the database through delta or full feeds, writes them to a
 * compressed feeder file, and builds per-sonar-group lookups for matching an IP address to a
 * location. Static configuration values are filled in through config-parameter setters in
 * AddParameters. Initialize copies them into the single instance created by Init. Each writing or
 * reading pass ends by rebuilding two maps: non-default locations per group, and one default
 * location per group. Readers take a map reference under a lock and then work on it. Each rebuild
 * publishes new maps and lists and does not change the ones already published.
 */
#region Using Directives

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
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;

#endregion Using Directives

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /// <summary>
  /// Handles feeding the data associated with the class <see cref="FeederGlimpseSonarLocation"/> into memory through a delta or full feed.
  /// This class is hosted by the class <see cref="DeltaFullFeederProcess{T}"/>.<para />
  ///
  /// This class/feed doesn't delete data from the database; the only way it removes data is via a change to the data and the flag 'IsDeleted' is set to true.
  /// </summary>
  public class FeederGlimpseSonarLocationJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSonarLocation>
  {
    #region Constants

    /// <summary>
    /// Class name of this job for logging purposes.
    /// </summary>
    public const string ClassName = "FeederGlimpseSonarLocationJob";

    /// <summary>
    /// Name of the job used in many different ways.
    /// </summary>
    private const string FeederJobType = "GlimpseSonarLocation";

    /// <summary>
    /// Parameter names and descriptions are filled in by the static constructor from FeederJobType,
    /// so each name carries the job type, for example "LastDeltaFeedGlimpseSonarLocationUtc".
    /// </summary>
    private static readonly string ParameterLastDeltaFeedUtc;
    private static readonly string ParameterLastDeltaFeedUtcDescription;
    private static readonly string ParameterLastFullFeedUtc;
    private static readonly string ParameterLastFullFeedUtcDescription;

    private static readonly string ParameterMaxCachedMetrics;
    private static readonly string ParameterMaxCachedMetricsDescription;

    private static readonly string ParameterMaxChangeDatePrevUtc;
    private static readonly string ParameterMaxChangeDatePrevUtcDescription;

    private static readonly string ParameterRunFreqSecDelta;
    private static readonly string ParameterRunFreqSecDeltaDescription;

    private static readonly string ParameterRunFreqSecFull;
    private static readonly string ParameterRunFreqSecFullDescription;

    /// <summary>
    /// The file name of the feeder file.
    /// </summary>
    private const string FeederFileName = "feeder_glimpse_sonar_location.dat.gz";

    /// <summary>
    /// Upper bound for the starting capacity of the two lookup maps built in
    /// UpdateSonarLocationDictionary.
    /// </summary>
    private const int DictionaryGroupToLocationsMinSize = 20;

    /// <summary>
    /// Starting capacity of each per-group list of non-default locations.
    /// </summary>
    private const int ListLocationInitialSize = 20;

    /// <summary>
    /// Monitor query keys: GetCustomMonitorResults reads "d" to filter by division and "sg" to
    /// filter by sonar group.
    /// </summary>
    private const string MonitorParameterDivisionId = "d";
    private const string MonitorParameterSonarGroupId = "sg";

    /// <summary>
    /// Holds the two optional integer monitor parameters, which
    /// CreateAdditionalTableRecordsForSearchOnClick adds to the default monitor parameters.
    /// </summary>
    private static readonly List<MonitorParameter> ListMonitorParameters;
    #endregion Constants

    #region Variables

    /// <summary>
    /// Kept by AddParameters so that UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write the
    /// new timestamps back into the same container by name.
    /// </summary>
    private static ConfigParameterContainer _parameters;

    /// <summary>
    /// These statics are written by the setter delegates registered in AddParameters, and
    /// Initialize copies them onto the instance.
    /// </summary>
    private static DateTime _lastDeltaFeedUtcStatic;
    private static DateTime _lastFullFeedUtcStatic;

    private static DateTime _maxChangeDatePrevUtcStatic;

    /// <summary>
    /// The singleton instance.
    /// </summary>
    private static FeederGlimpseSonarLocationJob _instance;

    private static int _maxCachedMetricsStatic;

    private static int _runFreqSecDeltaStatic;

    private static int _runFreqSecFullStatic;

    /// <summary>
    /// Guards Init so that only one instance is ever created and registered, even if two threads
    /// call it at once.
    /// </summary>
    private static object _lock;
    #endregion Variables

    #region Properties

    /// <summary>
    /// Gets the singleton instance of <see cref="FeederGlimpseSonarLocationJob"/>.
    /// </summary>
    /// <value>The read-only instance.</value>
    public static FeederGlimpseSonarLocationJob Instance => _instance;

    #endregion Properties

    #region Public functions

    /// <summary>
    /// Builds every parameter name and description from FeederJobType and sets the defaults. These
    /// values hold until a config setter from AddParameters overwrites them.
    /// </summary>
    static FeederGlimpseSonarLocationJob()
    {
      ParameterLastDeltaFeedUtc = $"LastDeltaFeed{FeederJobType}Utc";
      ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
      ParameterLastFullFeedUtc = $"LastFullFeed{FeederJobType}Utc";
      ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
      ParameterMaxCachedMetrics = $"MaxCachedFeederMetrics{FeederJobType}";
      ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
      ParameterMaxChangeDatePrevUtc = $"MaxChangeDatePrev{FeederJobType}Utc";
      ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
      ParameterRunFreqSecDelta = $"RunFreqSecDelta{FeederJobType}";
      ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
      ParameterRunFreqSecFull = $"RunFreqSecFull{FeederJobType}";
      ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

      ListMonitorParameters = new List<MonitorParameter>(2)
      {
        new MonitorParameter(MonitorParameterDivisionId, "Division-ID", MonitorParameter.DataType.Int) { IsRequired = false },
        new MonitorParameter(MonitorParameterSonarGroupId, "Sonar-Group-ID", MonitorParameter.DataType.Int) { IsRequired = false },
      };

      // Until config supplies values, the cached-metric limit and both run frequencies use the
      // defaults from the shared limit definitions.
      _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;

      _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
      _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

      _lock = new object();
    }

    /// <summary>
    /// Adds parameters to the passed container.
    /// </summary>
    /// <param name="parameters">The config parameters.</param>
    /// <param name="isHost">if set to <c>true</c> [is host].</param>
    public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
    {
      // Kept whether or not this is a host, because the write-back methods index into this
      // container.
      _parameters = parameters;

      // The run frequencies and the three timestamp parameters are registered only when isHost is
      // false. The timestamp parameters are read-only text boxes that default to
      // DateTime.MinValue.
      if (!isHost)
      {
        parameters.Add(new IntConfigParameter(ParameterRunFreqSecDelta,
                                              ParameterRunFreqSecDeltaDescription,
                                              DeltaFullFeederJob.RunFreqSecDeltaLimits,
                                              x => _runFreqSecDeltaStatic = x));

        parameters.Add(new IntConfigParameter(ParameterRunFreqSecFull,
                                              ParameterRunFreqSecFullDescription,
                                              DeltaFullFeederJob.RunFreqSecFullLimits,
                                              x => _runFreqSecFullStatic = x));

        parameters.Add(new DateTimeConfigParameter(ParameterLastDeltaFeedUtc,
                                                   ParameterLastDeltaFeedUtcDescription,
                                                   DateTime.MinValue,
                                                   ConfigParameter.InputTypes.TextBox | ConfigParameter.InputTypes.ReadOnly,
                                                   x => _lastDeltaFeedUtcStatic = x));

        parameters.Add(new DateTimeConfigParameter(ParameterLastFullFeedUtc,
                                                   ParameterLastFullFeedUtcDescription,
                                                   DateTime.MinValue,
                                                   ConfigParameter.InputTypes.TextBox | ConfigParameter.InputTypes.ReadOnly,
                                                   x => _lastFullFeedUtcStatic = x));

        parameters.Add(new DateTimeConfigParameter(ParameterMaxChangeDatePrevUtc,
                                                   ParameterMaxChangeDatePrevUtcDescription,
                                                   DateTime.MinValue,
                                                   ConfigParameter.InputTypes.TextBox | ConfigParameter.InputTypes.ReadOnly,
                                                   x => _maxChangeDatePrevUtcStatic = x));
      }

      // The cached-metrics limit is registered in both cases.
      parameters.Add(new IntConfigParameter(ParameterMaxCachedMetrics,
                                            ParameterMaxCachedMetricsDescription,
                                            FeederJob.MaxCachedMetricLimits,
                                            x => _maxCachedMetricsStatic = x));
    }

    /// <summary>
    /// Initializes the singleton instance of <see cref="FeederGlimpseSonarLocationJob"/>.
    /// </summary>
    /// <param name="useConnection">If set to <c>true</c>, use the setting value 'EnableFeederDBConnection' for enabling the database feed, otherwise no database feed.</param>
    /// <returns>The singleton instance.</returns>
    /// <exception cref="SingletonAlreadyInitializedException"></exception>
    public static FeederGlimpseSonarLocationJob Init(bool useConnection)
    {
      // Same as the two-argument overload with useConnectionWithDictionary false.
      return Init(useConnection, false);
    }

    /// <summary>
    /// Initializes the specified use connection.
    /// </summary>
    /// <param name="useConnection">If set to <c>true</c>, use the setting value 'EnableFeederDBConnection' for enabling the database feed, otherwise no database feed.</param>
    /// <param name="useConnectionWithDictionary">If true, the dictionary will load data from the database instead of from the FTP server.</param>
    /// <returns>FeederGlimpseSonarLocationJob.</returns>
    /// <exception cref="MivoRia.Common.Core.Utility.SingletonAlreadyInitializedException"></exception>
    public static FeederGlimpseSonarLocationJob Init(bool useConnection, bool useConnectionWithDictionary)
    {
      // The check and the creation happen inside one lock. A second call throws
      // SingletonAlreadyInitializedException instead of replacing the instance, and the new
      // instance is added to the monitor query list exactly once.
      lock (_lock)
      {
        if (_instance == null)
        {
          _instance = new(useConnection, useConnectionWithDictionary);
          MonitorQuerySingleton.Instance.Add(_instance);
        }
        else
        {
          throw new SingletonAlreadyInitializedException(ClassName);
        }
      }

      return _instance;
    }
    #endregion Public functions

    #region Variables
    /// <summary>
    /// Guards _dictionaryGroupToLocations and _dictionaryGroupToDefaultLocation. It is held only
    /// long enough to read or swap a reference, never while iterating a list.
    /// </summary>
    private readonly object _lockDictionaryGroupToLocations = new();
    /// <summary>
    /// Set in Initialize and used by DoWorkWriting to validate the job and to send the output file
    /// to other machines.
    /// </summary>
    private FeederMachineJob _feederMachineJob;

    /// <summary>
    /// The dictionary group to locations
    /// </summary>
    private Dictionary<int, List<FeederGlimpseSonarLocation>> _dictionaryGroupToLocations;
    /// <summary>
    /// For each sonar group, the default location with the lowest Id. GetDefaultLocation and the
    /// fallbacks in GetMatchingLocation use it.
    /// </summary>
    private Dictionary<int, FeederGlimpseSonarLocation> _dictionaryGroupToDefaultLocation;
    #endregion Variables

    #region Constructors/Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="FeederGlimpseSonarLocationJob" /> class.
    /// </summary>
    /// <param name="useConnection">If set to <c>true</c>, use the setting value 'EnableFeederDBConnection' for enabling the database feed, otherwise no database feed.</param>
    /// <param name="useConnectionWithDictionary">If true, the dictionary will load data from the database instead of from the FTP server.</param>
    protected FeederGlimpseSonarLocationJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName)
    {
      // Matches the gzip file name passed to the base constructor.
      IsCompressed = true;
    }

    /// <summary>
    /// Help text for the monitor page. The "d" and "sg" parameters it mentions are handled in
    /// GetCustomMonitorResults.
    /// </summary>
    public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  " +
                                                               "via the parameter 'id', provided that the process is not a feeder process.\n" +
                                                               "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter " +
                                                               "'name', provided the class type possesses an 'IName' interface.\n" +
                                                               "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip\n" +
                                                               "Furthermore, you can also search by division via the 'd' parameter or sonar group via the 'sg parameter.",
                                                               FeederJobType);
    public override string MonitorName => "glimpse-sonar-location";
    #endregion Constructors/Destructors

    #region Public static functions

    /// <summary>
    /// Packs the group id into the low 32 bits and the device type into the high 32 bits. For
    /// example, group 5 with a device type of value 2 gives (2 &lt;&lt; 32) | 5 = 8589934597.
    /// </summary>
    private static long GetGroupNetworkDeviceTypeKey(int sonarGroupId, AvailableGlimpseSonarNetworkDeviceType networkDeviceType)
    {
      return sonarGroupId | ((long)(uint)networkDeviceType << 32);
    }
    #endregion Public static functions

    #region Public functions

    /// <summary>
    /// Returns the first location in the group's sorted list that matches the address. It falls
    /// back to the group's default location, which can be null when the group has no default.
    /// </summary>
    public FeederGlimpseSonarLocation GetMatchingLocation(int sonarGroupId, IPAddress ipAddress, IPAddress internalIpAddress = null)
    {
      // With no address to match, there is nothing to test, so the default location is returned
      // straight away.
      if (ipAddress == null)
        return GetDefaultLocation(sonarGroupId);

      List<FeederGlimpseSonarLocation> locations = null;
      lock (_lockDictionaryGroupToLocations)
      {
        // Covers both a map that has not been built yet (the ?. gives null) and a group missing
        // from the map (false).
        if (_dictionaryGroupToLocations?.TryGetValue(sonarGroupId, out locations) != true)
          return GetDefaultLocation(sonarGroupId);
      }

      // The list is iterated outside the lock. This holds up because a rebuild publishes new lists
      // and does not change one that is already published.
      FeederGlimpseSonarLocation location = null;
      int count = locations.Count;
      for (int i = 0; i < count; i++)
      {
        FeederGlimpseSonarLocation currentLocation = locations[i];
        if (currentLocation.IsIpAddressMatch(ipAddress, internalIpAddress))
        {
          location = currentLocation;
          break;
        }
      }

      // Reached when no location in the list matches.
      location ??= GetDefaultLocation(sonarGroupId);

      return location;
    }

    /// <summary>
    /// Returns 0 when the map has not been built or the group has no non-default locations. Default
    /// locations are not counted.
    /// </summary>
    public int GetCountLocations(int sonarGroupId)
    {
      List<FeederGlimpseSonarLocation> locations = null;
      lock (_lockDictionaryGroupToLocations)
      {
        _dictionaryGroupToLocations?.TryGetValue(sonarGroupId, out locations);
      }

      return locations?.Count ?? 0;
    }

    /// <summary>
    /// Returns null before the first rebuild or when the group has no location flagged as default.
    /// </summary>
    public FeederGlimpseSonarLocation GetDefaultLocation(int sonarGroupId)
    {
      FeederGlimpseSonarLocation location = null;
      lock (_lockDictionaryGroupToLocations)
      {
        _dictionaryGroupToDefaultLocation?.TryGetValue(sonarGroupId, out location);
      }

      return location;
    }

    /// <summary>
    /// Gives 0 when there is no default location.
    /// </summary>
    public int GetDefaultLocationId(int sonarGroupId) => GetDefaultLocation(sonarGroupId)?.Id ?? 0;
    #endregion Public functions

    #region Non-public functions

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    protected override void Initialize()
    {
      // Copies the config-driven statics onto the instance before base.Initialize runs, so the
      // base code starts with these values already set.
      MaxCachedMetrics = _maxCachedMetricsStatic;

      // Feed timestamps and run frequencies apply only when a database connection is used. Each
      // date is passed through ChangeDateLimits.Validate before it is used.
      if (UseConnection)
      {
        _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
        _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);

        _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

        LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
        LastFullFeedUtc = _lastFullFeedUtcStatic;

        MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

        RunFreqSecDelta = _runFreqSecDeltaStatic;
        RunFreqSecFull = _runFreqSecFullStatic;
      }

      // Captured here and used later by DoWorkWriting.
      _feederMachineJob = FeederMachineJob.Instance;

      base.Initialize();
    }

    protected override IBinaryReaderWriter CreateHeader() => new DeltaFullFeederFileHeader(4);

    /// <summary>
    /// Stops before any work if the machine-job validation fails. After a successful write, it
    /// rebuilds the lookups when the dictionary is loaded from the database, then sends the output
    /// file to log servers and partition-updater services.
    /// </summary>
    protected override bool DoWorkWriting()
    {
      if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
        return false;

      bool result = base.DoWorkWriting();

      if (result && UseConnectionWithDictionary)
        UpdateSonarLocationDictionary();

      if (result && _feederMachineJob != null)
      {
        _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
          FeederMachineJob.SendToMachineFlags.LogServersRealUser |
          FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
      }

      return result;
    }

    /// <summary>
    /// After reading the feeder file successfully, rebuilds the per-group lookups so that lookups
    /// reflect the new data.
    /// </summary>
    protected override bool DoWorkReading()
    {
      bool result = base.DoWorkReading();

      if (result)
        UpdateSonarLocationDictionary();

      return result;
    }

    /// <summary>
    /// Queries changed rows (delta) or active rows (full), adds them and any deleted ids to the
    /// pending list, loads their IP addresses, and moves the stored watermarks forward.
    /// </summary>
    protected override void DoWorkWritingQuery()
    {
      bool isDelta = CurrentIsDelta;
      ILogger log = Log;
      LoggerTimer logTimer = new(log, $"FeederGlimpseSonarLocationJob.DoWorkWritingQuery ({(isDelta ? "delta" : "full")})");

      IDbConnection connection = Connection;

      IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

      IQueryable<GlimpseSonarLocation> query = context.GlimpseSonarLocation;

      FeederGlimpseSonarLocation feeder;
      IQueryable<GlimpseSonarLocation> queryFiltered;
      // The window end lies slightly in the future. The start is moved back by
      // DeltaFeedBackwardsBufferSec, so rows changed just before the last stored watermark are
      // read again.
      DateTime utcQueryEnd = logTimer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
      DateTime maxChangeDatePrev = DateTime.MinValue;
      DateTime maxChangeDatePrevUtcPlusBuffer = MaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
      DateTime mostRecentChangeDatePrevDeletedOut = DateTime.MinValue;
      List<long> listMostRecentDeleted = null;
      bool hasValidData = false;

      // Delta selects ChangeDate in [watermark minus buffer, start plus buffer). Full selects only
      // rows with StatusTypeId 0.
      if (isDelta)
        queryFiltered = query.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
      else
        queryFiltered = query.Where(c => c.StatusTypeId == 0);

      foreach (GlimpseSonarLocation row in queryFiltered)
      {
        // Only rows from the main query mark a delta run as having data. Deleted ids found later
        // do not.
        if (isDelta)
          hasValidData = true;

        feeder = new FeederGlimpseSonarLocation(row);
        Add(feeder);

        // Tracks the newest ChangeDate seen, which becomes the next watermark.
        if (feeder.ChangeDate > maxChangeDatePrev)
          maxChangeDatePrev = feeder.ChangeDate;
      }

      if (isDelta)
      {
        // Deleted objects are looked up in the same time window as changed rows.
        listMostRecentDeleted = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd,
          AvailableObjectType.GLIMPSE_SONAR_LOCATION, connection, log, ref mostRecentChangeDatePrevDeletedOut, true);

        if (listMostRecentDeleted != null)
        {
          foreach (long id in listMostRecentDeleted)
          {
            // A deleted object is added as an entry built only from its id, with the long id cast
            // to int.
            feeder = new((int)id);
            Add(feeder);
          }
        }
      }

      // A delta run whose only results are deleted ids does not load IP addresses or move the
      // watermarks. A full run needs at least one row.
      if (CountList > 0 && (!isDelta || hasValidData))
      {
        // Runs after the rows are added, because it walks the pending list.
        DoQuerySonarLocationIpAddress();

        // The watermark is capped at the run's start time. For example, with a start of 10:00:00
        // and a newest change of 10:00:05 (inside the future buffer), 10:00:00 is stored, so the
        // 10:00:05 row is read again next time.
        if (!maxChangeDatePrev.Equals(DateTime.MinValue))
          UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(logTimer.UtcStartTime, maxChangeDatePrev));

        UpdateLastFeedUtc(isDelta);

        logTimer.Counter = CountList;
      }

      // Stopped whether or not any update happened.
      logTimer.Stop();
    }

    protected override DateTime GetChangeDate(FeederGlimpseSonarLocation value) => value.ChangeDate;

    /// <summary>
    /// Monitor ids arrive as long and are cast to the int dictionary key.
    /// </summary>
    protected override object GetMonitorItem(long id) => this[(int)id];

    /// <summary>
    /// Adds the "d" and "sg" parameters to the monitor's default parameters. No extra table markup
    /// is returned.
    /// </summary>
    protected override string CreateAdditionalTableRecordsForSearchOnClick()
    {
      foreach (MonitorParameter monitorParameter in ListMonitorParameters)
        ApplyAdditionalMonitorParameterToDefaultMonitorParameters(monitorParameter);

      return null;
    }

    /// <summary>
    /// Rebuilds the lookup maps so that GetMatchingLocation and GetDefaultLocation see the test
    /// data.
    /// </summary>
    public override void SetDictionaryForUnitTest(Dictionary<int, FeederGlimpseSonarLocation> dictionary)
    {
      base.SetDictionaryForUnitTest(dictionary);
      UpdateSonarLocationDictionary();
    }

    /// <summary>
    /// "sg" takes precedence: "d" is checked only when "sg" is missing, not an integer, or not
    /// positive. An empty incoming list is filled from the whole dictionary, and a non-empty list
    /// is narrowed by the filter.
    /// </summary>
    protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederGlimpseSonarLocation> listItems, ref string extraTitleInfo)
    {
      int divisionId = 0;
      int sonarGroupId = 0;
      string valueString;
      Func<FeederGlimpseSonarLocation, bool> predicate = null;

      if (parameters.TryGetValue(MonitorParameterSonarGroupId, out valueString) && int.TryParse(valueString, out sonarGroupId) && sonarGroupId > 0)
      {
        // Adds ":" for the first title part and "|" after that. For example, an empty title with
        // sg=12 becomes ":sonar-group=12".
        extraTitleInfo += $"{(!string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":")}sonar-group={sonarGroupId}";
        predicate = sonarLocation => sonarLocation.SonarGroupId == sonarGroupId;
      }
      else if (parameters.TryGetValue(MonitorParameterDivisionId, out valueString) && int.TryParse(valueString, out divisionId) && divisionId > 0)
      {
        extraTitleInfo += $"{(!string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":")}division={divisionId}";
        predicate = sonarLocation => sonarLocation.DivisionId == divisionId;
      }

      if (predicate != null)
      {
        listItems ??= new List<FeederGlimpseSonarLocation>();
        int count = listItems.Count;
        if (count == 0)
        {
          // The main dictionary is read under its own lock while the filter runs over its values.
          lock (_lockDictionary)
          {
            if (0 < CountDictionary)
              listItems.AddRange(_dictionary.Values.Where(predicate));
          }
        }
        else
        {
          listItems = listItems.Where(predicate).ToList();
        }
      }
    }

    /// <summary>
    /// Loads the IP-address rows of every active pending location and counts rows that cannot be
    /// converted.
    /// </summary>
    private void DoQuerySonarLocationIpAddress()
    {
      LoggerTimer logTimer = new(Log);

      int sonarLocationId = 0;

      // Counts over the pending list as it stands after DoWorkWritingQuery has added everything.
      int count = _list.Count;

      int invalidIPAddressCount = 0;
      int idx = 0;
      FeederGlimpseSonarLocation sonarLocation;

      IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection);
      // The query captures the sonarLocationId variable, not its value. Each foreach over it later
      // runs with whatever id was assigned just before.
      IQueryable<GlimpseSonarLocationIpAddress> query = context.GlimpseSonarLocationIpAddress.Where(c => c.GlimpseSonarLocationId == sonarLocationId);

      while (idx < count)
      {
        sonarLocation = _list[idx++];

        // Inactive locations get no IP addresses.
        if (!sonarLocation.IsActive)
          continue;

        sonarLocationId = sonarLocation.Id;

        foreach (GlimpseSonarLocationIpAddress row in query)
        {
          FeederGlimpseSonarLocationIpAddress feeder;

          try
          {
            // A row whose conversion throws is counted as invalid and skipped, and the other rows
            // are still processed.
            feeder = new(row);
          }
          catch (Exception)
          {
            invalidIPAddressCount++;
            continue;
          }

          // Once the location does not accept an address, its remaining rows are not read.
          if (!sonarLocation.AddFeederGlimpseSonarLocationIpAddress(feeder))
            break;

          logTimer.Counter++;
        }
      }

      // Any invalid rows raise the log entry to warning level and add the invalid count.
      if (0 < invalidIPAddressCount)
      {
        logTimer.Suffix = $"invalid={invalidIPAddressCount}";
        logTimer.Level = LoggerLevel.Warning;
      }

      logTimer.Stop();
    }

    /// <summary>
    /// Builds the two per-group maps from the main dictionary, sorts each location list, and swaps
    /// both maps in under the lock in one step.
    /// </summary>
    private void UpdateSonarLocationDictionary()
    {
      int dictionaryGroupToLocationsSize;
      lock (_lockDictionaryGroupToLocations)
      {
        dictionaryGroupToLocationsSize = _dictionaryGroupToLocations?.Count ?? 0;
      }

      // Starting capacity is the smaller of the previous map size and 20. For example, 5 previous
      // groups give 5, and 100 give 20.
      int maxSize = Math.Min(DictionaryGroupToLocationsMinSize, dictionaryGroupToLocationsSize);
      Dictionary<int, List<FeederGlimpseSonarLocation>> dictionaryGroupToLocations = new(maxSize);
      Dictionary<int, FeederGlimpseSonarLocation> dictionaryGroupToDefaultLocation = new(maxSize);

      // With no main dictionary, nothing is swapped in and the previous maps stay in place.
      if (_dictionary != null)
      {
        foreach (FeederGlimpseSonarLocation sonarLocation in _dictionary.Values)
        {
          List<FeederGlimpseSonarLocation> locations;
          int sonarGroupId = sonarLocation.SonarGroupId;
          int key = sonarGroupId;

          // Non-default locations go into the group's match list. Default locations compete for
          // the single default slot.
          if (!sonarLocation.IsDefault)
          {
            if (!dictionaryGroupToLocations.TryGetValue(key, out locations))
            {
              locations = new List<FeederGlimpseSonarLocation>(ListLocationInitialSize);
              dictionaryGroupToLocations[key] = locations;
            }
            locations.Add(sonarLocation);
          }
          else
          {
            // The default location with the lowest Id wins. For example, default locations with
            // Ids 7 and 3 in one group leave 3.
            if (!dictionaryGroupToDefaultLocation.TryGetValue(key, out FeederGlimpseSonarLocation defaultLocation) || (sonarLocation.Id < defaultLocation.Id))
            {
              dictionaryGroupToDefaultLocation[key] = sonarLocation;
            }
          }
        }

        foreach (List<FeederGlimpseSonarLocation> locations in dictionaryGroupToLocations.Values)
        {
          // Sorting uses the location type's own ordering, which decides which location
          // GetMatchingLocation finds first.
          locations.Sort();
        }

        // Both maps are published under the same lock, so a reader never sees a new location map
        // with an old default map.
        lock (_lockDictionaryGroupToLocations)
        {
          _dictionaryGroupToLocations = dictionaryGroupToLocations;
          _dictionaryGroupToDefaultLocation = dictionaryGroupToDefaultLocation;
        }
      }
    }

    /// <summary>
    /// Stores the current feed time under the delta or the full timestamp parameter, depending on
    /// the run type.
    /// </summary>
    private void UpdateLastFeedUtc(bool isDelta)
    {
      if (isDelta)
        _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
      else
        _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
    }

    /// <summary>
    /// Updates the instance watermark used by the next delta query and the stored parameter
    /// together.
    /// </summary>
    private void UpdateMaxChangeDatePrevUtc(DateTime value)
    {
      MaxChangeDatePrevUtc = value;
      _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
    }
    #endregion Non-public functions
  }
}
