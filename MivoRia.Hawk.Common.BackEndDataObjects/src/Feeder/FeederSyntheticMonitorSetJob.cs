using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /// <summary>
  ///   Job for the feeder that reads and writes synthetic monitor set(s).
  /// </summary>
  /// <remarks>
  ///   This is a singleton object.
  ///   One needs to call <c>Init</c> first.
  /// </remarks>
  public class FeederSyntheticMonitorSetJob : DictionaryFeederJob<int, FeederSyntheticMonitorSet>
  {
    /// <summary>
    ///   Class name
    /// </summary>
    public const string ClassName = "FeederSyntheticMonitorSetJob";

    /// <summary>
    ///   Synthetic Monitor set for the Cloud Only.
    /// </summary>
    public const byte MonitorSetIdBrowser = 0;

    /// <summary>
    ///   Synthetic Monitor set for Enterprise only (that are not for the Cloud Only).
    /// </summary>
    public const byte MonitorSetIdTraceRouteEnterprise = 1;

    /// <summary>
    ///   Synthetic Monitor set for Single Object
    /// </summary>
    public const byte MonitorSetIdSingleObject = 2;

    /// <summary>
    ///   Synthetic Monitor set for Emulated URL
    /// </summary>
    public const byte MonitorSetIdEmulated = 3;

    /// <summary>
    ///   First synthetic monitor set id beyond the default sets.
    /// </summary>
    public const byte MonitorSetIdStartBeyondDefaultSets = 4;

    /// <summary>
    ///   Default Synthetic Montitor set for both the Cloud and Enterprise
    /// </summary>
    public const byte MonitorSetIdTraceRouteDefault = 9;

    /// <summary>
    ///   The feeder file name that will be stored and loaded in each folder.
    /// </summary>
    private const string FeederFileName = "feeder_synthetic_monitor_set.dat.gz";

    /// <summary>
    ///   The single instance of the feeder job.
    /// </summary>
    private static FeederSyntheticMonitorSetJob _instance = null;

    /// <summary>
    ///   The lock object for Init and Instance.
    /// </summary>
    private static object _lockFeeder = new object();

    /// <summary>
    ///   The index for enterprise (public facing).
    /// </summary>
    private const int IndexEnterprise = 0;

    /// <summary>
    ///   The index for internal
    /// </summary>
    private const int IndexInternal = 1;

    /// <summary>
    ///   Count of the number of default synthetic monitor sets.
    /// </summary>
    private const int CountDefaultSyntheticMonitorSets = 4;

    /// <summary>
    ///   List of default synthetic monitor sets that are used for test machines.
    /// </summary>
    private static readonly FeederSyntheticMonitorSet[] DefaultSyntheticMonitorSets = new FeederSyntheticMonitorSet[CountDefaultSyntheticMonitorSets];

    /// <summary>
    ///   Default synthetic montitor set for browser.
    /// </summary>
    private static readonly FeederSyntheticMonitorSet DefaultSyntheticMonitorSetBrowser =
        new FeederSyntheticMonitorSet(MonitorSetIdBrowser,
                                      SyntheticUtility.MonitorTypeQueueBitFlagsBrowser,
                                      AvailableSyntheticMonitorSetFlags.IsHeavy, MaxJobsPerCoreBrowser);

    /// <summary>
    ///   Default synthetic montitor set for single object.
    /// </summary>
    private static readonly FeederSyntheticMonitorSet DefaultSyntheticMonitorSingleObject =
        new FeederSyntheticMonitorSet(MonitorSetIdSingleObject,
                                      SyntheticUtility.MonitorTypeQueueBitFlagsSingleObject,
                                      AvailableSyntheticMonitorSetFlags.None, MaxJobsPerCoreSingleObject);

    /// <summary>
    ///   Default synthetic montitor set for Emulated URLs
    /// </summary>
    private static readonly FeederSyntheticMonitorSet DefaultSyntheticMonitorSetEmulated =
        new FeederSyntheticMonitorSet(MonitorSetIdEmulated,
                                      SyntheticUtility.MonitorTypeQueueBitFlagsEmulated,
                                      AvailableSyntheticMonitorSetFlags.None, MaxJobsPerCoreEmulated);

    /// <summary>
    ///   Default synthetic montitor set for traceroutes
    /// </summary>
    private static readonly FeederSyntheticMonitorSet DefaultSyntheticMonitorSetOther =
        new FeederSyntheticMonitorSet(MonitorSetIdTraceRouteDefault,
                                      SyntheticUtility.MonitorTypeQueueBitFlagsTraceRoute |
                                      SyntheticUtility.MonitorTypeQueueBitFlagsDnsTrace,
                                      AvailableSyntheticMonitorSetFlags.None, MaxJobsPerCoreTraceRouteWithDns);

    /// <summary>
    ///   The maximum number of jobs per core for browsers.
    /// </summary>
    private const byte MaxJobsPerCoreBrowser = 1;

    /// <summary>
    ///   The maximum number of jobs per core for emulated URLs.
    /// </summary>
    private const byte MaxJobsPerCoreEmulated = 2;

    /// <summary>
    ///   The maximum number of jobs per core for traceroute with dns.
    /// </summary>
    private const byte MaxJobsPerCoreTraceRouteWithDns = 3;

    /// <summary>
    ///   The maximum number of jobs per core for single object.
    /// </summary>
    private const byte MaxJobsPerCoreSingleObject = 4;

    /// <summary>
    ///   The default count for the dictionary size that maps internal & enterprise monitor set flags to the actual feeder synthetic monitor set.
    /// </summary>
    private const int DefaultDictionarySize = 53;

    /// <summary>
    ///   Fills the list of default synthetic monitor sets.
    /// </summary>
    static FeederSyntheticMonitorSetJob()
    {
      // The order of this array is the order in which test machines receive the default sets.
      DefaultSyntheticMonitorSets[0] = DefaultSyntheticMonitorSetBrowser;
      DefaultSyntheticMonitorSets[1] = DefaultSyntheticMonitorSingleObject;
      DefaultSyntheticMonitorSets[2] = DefaultSyntheticMonitorSetEmulated;
      DefaultSyntheticMonitorSets[3] = DefaultSyntheticMonitorSetOther;
    }//static constructor

    /// <summary>
    ///   Reference to the feeder machine job.
    /// </summary>
    private FeederMachineJob _feederMachineJob;

    /// <summary>
    ///   Reference to the feeder machine package job.
    /// </summary>
    private FeederSyntheticMonitorPackageJob _feederSyntheticMonitorPackageJob;

    /// <summary>
    ///   The dictionary that maps internal & enterprise monitor set flags to the actual feeder synthetic monitor set.
    /// </summary>
    private Dictionary<(AvailableMonitorType monitorType, bool isEnterprise), FeederSyntheticMonitorSet> _dictionarySyntheticMonitorSets = new Dictionary<(AvailableMonitorType monitorType, bool isEnterprise), FeederSyntheticMonitorSet>();

    /// <summary>
    /// Constructor for the class.
    /// </summary>
    /// <param name="useConnection"> True to use connection; false otherwise (default). </param>
    /// <param name="useConnectionWithDictionary"> True to use connection with dictionary; false otherwise (default). </param>
    protected FeederSyntheticMonitorSetJob(bool useConnection, bool useConnectionWithDictionary)
        :
        base(useConnection, useConnectionWithDictionary, FeederFileName)
    {
      IsCompressed = true;
      // The job runs hourly. Old files must be at least twelve hours old before they are deleted.
      RunFrequencySec = 3600;
      MinHoursOldToDelete = 12;
    }//FeederSyntheticMonitorSetJob

    /// <summary>
    ///   The single instance of the feeder synthetic monitor set job.
    /// </summary>
    public static FeederSyntheticMonitorSetJob Instance
    {
      get { return _instance; }
    }//Instance

    /// <summary>
    ///   Initializes the singleton.
    /// </summary>
    /// <param name="useConnection"> true to use connection. </param>
    /// <returns>
    ///   The FeederSyntheticMonitorSetJob.
    /// </returns>
    public static FeederSyntheticMonitorSetJob Init(bool useConnection)
    {
      return Init(useConnection, false);
    }//Init

    /// <summary>
    ///   Initializes the singleton.
    /// </summary>
    /// <param name="useConnection"> true to use connection. </param>
    /// <param name="useConnectionWithDictionary"> True to use connection with dictionary; false otherwise (default). </param>
    /// <returns>
    ///   The FeederSyntheticMonitorSetJob.
    /// </returns>
    public static FeederSyntheticMonitorSetJob Init(bool useConnection, bool useConnectionWithDictionary)
    {
      // Init may succeed only once. A second call throws even when it is given the same arguments.
      lock (_lockFeeder)
      {
        if (_instance == null)
        {
          _instance = new FeederSyntheticMonitorSetJob(useConnection, useConnectionWithDictionary);

          //register it with the monitor query singleton.
          MonitorQuerySingleton.Instance.Add(_instance);
        }//if not initialized
        else
        {
          throw new SingletonAlreadyInitializedException(ClassName);
        }//else already have a value
      }//lock

      return _instance;
    }//Init

    /// <summary>
    ///   Name of the monitor.
    /// </summary>
    public override string MonitorName
    {
      get { return "synthetic-monitor-set"; }
    }//MonitorName

    /// <summary>
    ///   Description of the monitor.
    /// </summary>
    public override string MonitorDescription
    {
      get
      {
        return string.Format(CultureInfo.InvariantCulture,
                             "Displays either the {0} totals or a specific {0}'s detailed information " +
                             " via the parameter 'id', provided that the process is not a " +
                             "feeder process.\n" +
                             "Alternatively, you can also search by name via the case-insensitive, regular-expression " +
                             "parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                             "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: " +
                             "json, csv, binary, binarygzip",
                             "SyntheticMonitorSet");
      }//get
    }//MonitorDescription

    /// <summary>
    ///   Initializes the job.
    /// </summary>
    protected override void Initialize()
    {
      //need to get the connection splitter first
      _feederMachineJob = FeederMachineJob.Instance;

      //Now, go ahead with the rest of the initialization.
      _feederSyntheticMonitorPackageJob = FeederSyntheticMonitorPackageJob.Instance;

      base.Initialize();
    }//Initialize

    /// <summary>
    ///   Creates the header for the file.
    /// </summary>
    /// <returns>
    ///   The header for the file.
    /// </returns>
    protected override IBinaryReaderWriter CreateHeader()
    {
      // Files written with a different header version will not match this header.
      return new BaseFileHeader(3);
    }//CreateHeader

    /// <summary>
    ///   See if any files should be written.
    /// </summary>
    /// <returns>
    ///   True if the job writes a file; false otherwise.
    /// </returns>
    protected override bool DoWorkWriting()
    {
      // The job writes nothing when the machine job check fails, and then nothing is sent.
      if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
      {
        return false;
      }//if not time yet to run job

      var result = base.DoWorkWriting();

      //if writing to the file is successful and we have been initialized, send the file to other servers.
      if (result && _feederMachineJob != null)
      {
        _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                                            FileName,
                                            FeederMachineJob.SendToMachineFlags.ScheduleServers);
      }//if writing the file was successful

      return result;
    }//DoWorkWriting

    /// <summary>
    ///   Performs writing the file with Query information.
    /// </summary>
    protected override void DoWorkWritingQuery()
    {
      LoggerTimer logTimer = new LoggerTimer(Log);

      //Get everything from the database.
      FeederSyntheticMonitorSet feederSyntheticMonitorSet;

      IHawkDataContext dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
      IQueryable<SyntheticMonitorSet> listRaw = dataContext.SyntheticMonitorSet;
      IQueryable<SyntheticMonitorSet> listSyntheticMonitorSet;

      // A full feed also runs when the dictionary-backed connection has nothing loaded yet, so the
      // first run always fills the dictionary.
      var isTimeToDoFullFeed = IsTimeToDoFullFeed() || UseConnectionWithDictionary && CountDictionary == 0;   //Initial full feed
      // This starts at the minimum so that any loaded row raises it.
      DateTime maxChangeDateUtc = DateTime.MinValue;

      if (!isTimeToDoFullFeed)
      {
        // With no change date recorded, there is nothing to compare against. Only the scheduled
        // full feed can then load data.
        if (MaxChangeDateUtc != DateTime.MinValue)
        {
          listSyntheticMonitorSet =
              listRaw.Where(x => x.ChangeDate > MaxChangeDateUtc);

          // Any row changed since the last feed causes a complete reload of all active rows rather
          // than an incremental merge.
          isTimeToDoFullFeed = listSyntheticMonitorSet.Count() > 0;
        }//Max change date
      }//Not time to do full feed

      if (isTimeToDoFullFeed)
      {
        listSyntheticMonitorSet =
            listRaw.Where(x => x.StatusTypeId == 0);

        foreach (var syntheticMonitorSet in listSyntheticMonitorSet)
        {
          // The newest change date becomes the mark for the next change check. If no rows load,
          // the mark falls back to the minimum date, which turns the check off.
          if (syntheticMonitorSet.ChangeDate > maxChangeDateUtc)
          {
            maxChangeDateUtc = syntheticMonitorSet.ChangeDate;
          }//update the maximum last changed date for later calculations.

          feederSyntheticMonitorSet = new FeederSyntheticMonitorSet(syntheticMonitorSet);
          Add(feederSyntheticMonitorSet);
        }//foreach

        MaxChangeDateUtc = maxChangeDateUtc;
        logTimer.Counter = CountList;
      }//full feed

      logTimer.Stop();
    }//DoWorkWritingQuery

    /// <summary>
    ///   For jobs to write to the dictionary.
    /// </summary>
    /// <returns>
    ///   True if it reads and does some more work.
    /// </returns>
    protected override bool DoWorkReading()
    {
      var result = base.DoWorkReading();
      if (result)
      {
        // The type-to-set map is rebuilt only after the dictionary actually reloads. Otherwise the
        // previous map stays in use.
        UpdateSyntheticMonitorSets();
      }//if write to dictionary

      return result;
    }//DoWorkReading

    /// <summary>
    ///   For Unit Testing, set the dictionary to have a desired generic dictionary.
    /// </summary>
    /// <param name="dictionary"> Mapping with (key, value). </param>
    public override void SetDictionaryForUnitTest(Dictionary<int, FeederSyntheticMonitorSet> dictionary)
    {
      base.SetDictionaryForUnitTest(dictionary);

      // The map is rebuilt here so that tests see lookups that match the dictionary they inject.
      UpdateSyntheticMonitorSets();
    }//SetDictionaryForUnitTest

    /// <summary>
    /// Gets the monitor type item given the id.
    /// </summary>
    /// <param name="id"> Monitor type id. </param>
    /// <returns>
    ///   The monitor object;
    ///   Null if the monitor type does not exist.
    /// </returns>
    protected override object GetMonitorItem(long id)
    {
      // The id is narrowed to int to match the dictionary key, so ids outside the int range wrap
      // around.
      return this[(int)id];
    }//GetMonitorItem

    /// <summary>
    /// Gets the synthethic monitor sets for a given job machine type.
    /// </summary>
    /// <param name="node"> The synthetic location. </param>
    /// <returns>
    /// An array of feeder synthetic monitor sets.
    /// </returns>
    public FeederSyntheticMonitorSet[] FindSyntheticMonitorSets(FeederSyntheticLocation node)
    {
      FeederSyntheticMonitorSet[] result = null;
      var machineTypeId = node?.SyntheticMonitorPackageId;
      if(machineTypeId.HasValue)
      {
        if(_feederSyntheticMonitorPackageJob != null)
        {
          var machineType = _feederSyntheticMonitorPackageJob[machineTypeId.Value];
          if (machineType != null)
          {
            var list = machineType.ListMonitorSetIds;
            var count = list?.Count ?? 0;
            var monitorTypeBitFlagsOther = machineType.MonitorTypeBitFlagsOther;

            if (0 < count || monitorTypeBitFlagsOther.HasValue)
            {
              // The capacity allows one slot per listed set plus one for the extras set.
              List<FeederSyntheticMonitorSet> listResultsTemporary = new List<FeederSyntheticMonitorSet>(count + (monitorTypeBitFlagsOther.HasValue ? 1 : 0));
              FeederSyntheticMonitorSet resultSyntheticMonitorSet;
              FeederSyntheticMonitorSet resultSingleObject = null;   // please ensure the compiler will only set these sets one time
              FeederSyntheticMonitorSet resultBrowserOrEmulated = null;
              FeederSyntheticMonitorSet resultEmulated = null;
              FeederSyntheticMonitorSet resultTraceRoute = null;
              //get the default monitor type set flags of the job machine
              list?.Sort(); //sort them in ascending order

              byte otherId = MonitorSetIdStartBeyondDefaultSets;
              long monitorTypeBitFlags;
              long combinedDefaultMonitorTypeBitFlags = 0;
              long monitorTypeTraceRoutes;
              //get the feeder monitor sets flags for both enterprise and internal
              for (int i = 0; i < count; i++)
              {
                resultSyntheticMonitorSet = this[list[i]];
                if (resultSyntheticMonitorSet != null)
                {
                  // A copy is made so that the group number, heavy flag and merged flags set below
                  // never change the shared instance held in the dictionary.
                  resultSyntheticMonitorSet = new FeederSyntheticMonitorSet(resultSyntheticMonitorSet);
                  monitorTypeBitFlags = resultSyntheticMonitorSet.MonitorTypeBitFlags;
                  // A set counts as heavy either through its flag or through any browser queue
                  // type, and all such sets fold into one group.
                  if (resultSyntheticMonitorSet.IsHeavy ||
                      SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags,
                                                                         SyntheticUtility.MonitorTypeQueueBitFlagsBrowser))
                  {
                    if (resultBrowserOrEmulated != null)
                    {
                      // Later heavy sets only add their flags to the first one. The continue skips
                      // adding them to the list and leaves them out of the combined flags used for
                      // the extras.
                      resultBrowserOrEmulated.MonitorTypeBitFlags |= resultSyntheticMonitorSet.MonitorTypeBitFlags;
                      continue;
                    }//if merging two synthetic monitor sets
                    else
                    {
                      resultBrowserOrEmulated = resultSyntheticMonitorSet;
                      // The merged group is forced heavy even when its first member only matched
                      // by browser type.
                      resultBrowserOrEmulated.IsHeavy = true;
                      resultBrowserOrEmulated.GroupNumber = MonitorSetIdBrowser;
                    }//else doing it for the first time.
                  }//if we have at least one Synthetic browser
                  else if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags,
                                                                              SyntheticUtility.MonitorTypeQueueBitFlagsEmulated) &&
                           resultEmulated == null)
                  {
                    resultEmulated = resultSyntheticMonitorSet;
                    resultEmulated.GroupNumber = MonitorSetIdEmulated;
                  }
                  else if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags,
                                                                              SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute) &&
                           resultTraceRoute == null)
                  {
                    resultTraceRoute = resultSyntheticMonitorSet;
                    resultTraceRoute.GroupNumber = MonitorSetIdTraceRouteEnterprise;
                  }//else if we have at least one Traceroute
                  else if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags,
                                                                              SyntheticUtility.MonitorTypeQueueBitFlagsSingleObjectMinusAdditionalMonitorTypes) &&
                           resultSingleObject == null)
                  {
                    resultSingleObject = resultSyntheticMonitorSet;
                    resultSingleObject.GroupNumber = MonitorSetIdSingleObject;
                  }//else if we have at least one Synthetic precision/mojo
                  else
                  {
                    // A set that matches no fixed group, or whose fixed group is taken, gets a
                    // number starting at four.
                    resultSyntheticMonitorSet.GroupNumber = otherId++;
                  }//else other
                  listResultsTemporary.Add(resultSyntheticMonitorSet);
                  combinedDefaultMonitorTypeBitFlags |= monitorTypeBitFlags;
                }//if
              }//foreach

              if (monitorTypeBitFlagsOther.HasValue)
              {
                // Only the extra types not already covered by an earlier set go into the extra
                // set. For example, extra flags 0b1110 with combined flags 0b0110 leave 0b1000.
                monitorTypeTraceRoutes = monitorTypeBitFlagsOther.Value & ~combinedDefaultMonitorTypeBitFlags;
                if (monitorTypeTraceRoutes > 0)
                {
                  // Browser or streaming types left among the extras join the existing browser
                  // group when there is one, so that all heavy work stays in one group.
                  var monitorTypeHttp = monitorTypeTraceRoutes & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserOrStreaming;
                  if (monitorTypeHttp > 0 && resultBrowserOrEmulated != null)
                  {
                    resultBrowserOrEmulated.MonitorTypeBitFlags |= monitorTypeHttp;
                    monitorTypeTraceRoutes &= ~monitorTypeHttp;
                    // Clearing this means the extra set is marked heavy only when no browser group
                    // was there to absorb the browser or streaming types.
                    monitorTypeHttp = 0;
                  }//if have http(s)

                  if (monitorTypeTraceRoutes > 0)
                  {
                    // The extra set takes the next id after any ids already handed out in the
                    // loop, so the ids of the non-default groups stay unique and ascending from
                    // four.
                    resultSyntheticMonitorSet = new FeederSyntheticMonitorSet(otherId++,
                                                                              monitorTypeTraceRoutes,
                                                                              AvailableSyntheticMonitorSetFlags.None,
                                                                              machineType.JobsPerCoreOther)
                    {
                      IsHeavy = monitorTypeHttp > 0
                    };
                    listResultsTemporary.Add(resultSyntheticMonitorSet);
                  }
                }//if we have any other types.
              }//if we can get other synthetic monitor sets

              // When no set was built, nothing is returned and the result stays null.
              if (0 < listResultsTemporary.Count)
              {
                result = listResultsTemporary.ToArray();
              }//if we have any results
            }//if we have something found.
          }//if we have a valid machine type.
        }//if we have a packaging object.
      }//if has a feeder synthetic location node for which we are determining it's synthetic monitor set.
      else
      {
        // A location without a package id is treated as a test machine and gets the shared default
        // array. Callers receive that same array instance each time.
        result = DefaultSyntheticMonitorSets;
      }//else a test machine.

      return result;
    }//FindSyntheticMonitorSets

    /// <summary>
    /// Gets the synthetic monitor set Id given the node and the monitor type.
    /// </summary>
    /// <param name="node"> The synthetic location node. </param>
    /// <param name="monitorType"> The monitor type. </param>
    /// <returns>
    /// The corresponding feeder synthetic monitor set Id; Zero if not found.
    /// </returns>
    // ReSharper disable once UnusedMember.Global
    internal int GetMonitorSetId(FeederSyntheticLocation node, AvailableMonitorType monitorType)
    {
      // A location counts as enterprise only when it has a package id. A null node maps to the
      // internal sets.
      var isEnterprise = node?.SyntheticMonitorPackageId != null;
      return GetMonitorSetId(monitorType, isEnterprise);
    }//GetMonitorSetId

    /// <summary>
    /// Gets the synthetic monitor set Id given the monitor type.
    /// </summary>
    /// <param name="monitorType"> The monitor type. </param>
    /// <param name="isEnterprise"> True if it is an enterprise synthetic monitor set. </param>
    /// <returns>
    /// The corresponding feeder synthetic monitor set Id; Zero if not found.
    /// </returns>
    public int GetMonitorSetId(AvailableMonitorType monitorType, bool isEnterprise)
    {
      // A missing key leaves the value null, so the method returns zero. Zero is also the browser
      // set id, so callers cannot tell the two apart.
      _dictionarySyntheticMonitorSets.TryGetValue((monitorType, isEnterprise), out var value);
      return value?.Id ?? 0;
    }//GetMonitorSetId

    /// <summary>
    /// Updates the mapping between internal & enterprise monitor set flags to the actual feeder synthetic monitor set.
    /// </summary>
    private void UpdateSyntheticMonitorSets()
    {
      // The new dictionary is sized from the current map, falling back to the default size.
      var initialSize = _dictionarySyntheticMonitorSets?.Count ?? DefaultDictionarySize;
      var dictionarySyntheticMonitorSets = new Dictionary<(AvailableMonitorType monitorType, bool isEnterprise), FeederSyntheticMonitorSet>(initialSize);
      var monitorTypes = Enum.GetValues(typeof(AvailableMonitorType)).Cast<AvailableMonitorType>().ToArray();
      // The map is built from the feeder dictionary under its lock and then swapped in whole.
      // Readers of GetMonitorSetId therefore never see a map that is only partly built.
      lock (_lockDictionary)
      {
        foreach (var value in _dictionary.Values)
        {
          foreach (var monitorType in monitorTypes)
          {
            if (SyntheticUtility.HasMonitorType(value.MonitorTypeBitFlags, monitorType))
            {
              // The key uses the inverse of IsInternal as its enterprise flag. When two sets with
              // the same internal flag both carry a type, the one enumerated later overwrites the
              // earlier one.
              dictionarySyntheticMonitorSets[(monitorType, !value.IsInternal)] = value;
            }
          }
        }//foreach
      }//lock

      _dictionarySyntheticMonitorSets = dictionarySyntheticMonitorSets;
    }//UpdateSyntheticMonitorSets

    /// <summary>
    /// Sets the internal flag, that the first feed is completed, for unit test.
    /// </summary>
    public void SetFirstFeedCompleteForUnitTest()
    {
      // Setting this lets tests skip waiting for a real first feed.
      IsFirstFeedComplete = true;
    }//SetFirstFeedCompleteForUnitTest

    /// <summary>
    /// Creates default synthetic monitor set objects for unit tests.
    /// </summary>
    /// <returns> The dictionary. </returns>
    public Dictionary<int, FeederSyntheticMonitorSet> CreateDefaultMonitorSetsForUnitTest()
    {
      var dictionary = new Dictionary<int, FeederSyntheticMonitorSet>(10)
      {
        [1] = new FeederSyntheticMonitorSet(1, 84148225L, 1, "Browser", 1),
        [2] = new FeederSyntheticMonitorSet(2, 1572872L, 1, "Emulated", 0),
        [3] = new FeederSyntheticMonitorSet(3, 1107296260L, 4, "HTTP", 0),
        [4] = new FeederSyntheticMonitorSet(4, 6994067424L, 4, "Network", 0),
        [5] = new FeederSyntheticMonitorSet(5, 8858435584L, 4, "FTP/SSH", 0),
        [6] = new FeederSyntheticMonitorSet(6, 1L, 1, "IE-Internal", 3),
        [7] = new FeederSyntheticMonitorSet(7, 84148224L, 1, "Browser-Internal", 3),
        [8] = new FeederSyntheticMonitorSet(8, 12618116L, 4, "SingleObject-Internal", 2),
        [9] = new FeederSyntheticMonitorSet(9, 1108869128L, 2, "Emulated-Internal", 2),
        [10] = new FeederSyntheticMonitorSet(10, 13826618976L, 3, "TraceRouteDns-Internal", 2)
      };

      // The test sets go through the same path as production, so the type map is rebuilt from
      // them.
      SetDictionaryForUnitTest(dictionary);

      return dictionary;
    }//CreateDefaultMonitorSetsForUnitTest

  }//FeederSyntheticMonitorSetJob
}//MivoRia.Hawk.Common.BackEndDataObjects.Feeder
