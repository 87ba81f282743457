/*
 * Loads file-reference rows from the Hawk database through an Entity Framework context and writes
 * them to a compressed feeder file for scheduled servers. A full run takes rows with status 0, and
 * a delta run takes rows changed since the last recorded change date plus ids reported by the
 * change log for the same window. After a successful read of that file, the job rebuilds an index
 * of references per division, keyed by reference name. Settings go from config callbacks into
 * static fields, then into the instance in Initialize, and are written back after each query. Init
 * must be called once to create the singleton; a second call throws.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /// <summary>
  /// Use for feeder server to pass shared file-references.
  /// </summary>
  public class FeederFileReferenceJob : DictionaryDeltaFullFeederJob<int, FeederFileReference>
  {
    /// <summary>
    /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
    /// </summary>
    public const string ClassName = "FeederFileReferenceJob";

    #region Settings Specific to FeederFileReferenceJob

    /// <summary>
    /// Embedded in every parameter name and description below and in MonitorDescription; for
    /// example ParameterLastDeltaFeedUtc becomes "LastDeltaFeedFileReferenceUtc".
    /// </summary>
    private const string FeederJobType = "FileReference";
    private const string FeederFileName = "feeder_file_reference.dat.gz";
    /// <summary>
    /// Query-string key read by GetCustomMonitorResults and registered as a LONG parameter in
    /// CreateAdditionalTableRecordsForSearchOnClick.
    /// </summary>
    private const string MonitorParameterDivisionId = "d";

    /// <summary>
    /// Starting capacities: the divisions map gets at least this many slots (more if the previous
    /// index was large), and each per-division name map starts at DefaultCapacityFileReferences.
    /// </summary>
    private const int DefaultCapacityDivisions = 101;
    private const int DefaultCapacityFileReferences = 17;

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
    /// Kept from AddParameters so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write values
    /// back by name; the parameters they look up are added only when isHost is false.
    /// </summary>
    private static ConfigParameterContainer _parameters = null;

    /// <summary>
    /// Static copies start at the library defaults or MinValue and are replaced by the OnSetValue
    /// callbacks; Initialize copies them into the instance, so values must be set before Initialize
    /// runs to take effect.
    /// </summary>
    private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
    private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
    private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
    private static DateTime _lastDeltaFeedUtcStatic = DateTime.MinValue;
    private static DateTime _lastFullFeedUtcStatic = DateTime.MinValue;
    private static DateTime _maxChangeDatePrevUtcStatic = DateTime.MinValue;

    #endregion - Settings Specific to FeederFileReferenceJob

    /// <summary>
    /// The singleton instance.
    /// </summary>
    private static FeederFileReferenceJob _instance = null;
    /// <summary>
    /// The singleton instance.
    /// </summary>
    public static FeederFileReferenceJob Instance
    {
      get
      {
        return _instance;
      }
    }

    /// <summary>
    /// Static lock that serialises singleton creation in Init.
    /// </summary>
    private static object _lockFileReference = new object();

    /// <summary>
    /// Guards reads and the swap of _dictionaryDivisions; the new map is built completely before
    /// being assigned, so readers under this lock see either the old index or the new one.
    /// </summary>
    private object _lockDivisions = new object();
    /// <summary>
    /// Outer key is the division id, inner key the reference name; stays null until
    /// UpdateFileReferencesByDivision first completes.
    /// </summary>
    private Dictionary<int, Dictionary<string, FeederFileReference>> _dictionaryDivisions;
    /// <summary>
    /// Taken from FeederMachineJob.Instance in Initialize; used to validate the job before writing
    /// and to send the written file out.
    /// </summary>
    private FeederMachineJob _feederMachineJob;

    #region Properties

    /// <summary>
    /// Specifies the # of divisions containing at least 1 file-reference.
    /// <para>
    /// This count is different than the '<see cref="FeederFileReferenceJob.Instance">Instance</see>.Count' property.
    /// </para>
    /// <para>
    /// For example, file-reference 'x' may reside in divisions '0' and '2', which would therefore count as 2 divisions, but count 1 of '<see cref="FeederFileReferenceJob.Instance">Instance</see>.Count'.
    /// </para>
    /// <para>
    /// This counter requires that '<see cref="FeederFileReferenceJob.UpdateFileReferencesByDivision">UpdateFileReferencesByDivision</see>' is called before proceeding.
    /// </para>
    /// </summary>
    public int CountDivisions
    {
      get
      {
        lock (_lockDivisions)
        {
          // Reports 0 before the first index build.
          return (null != _dictionaryDivisions) ? _dictionaryDivisions.Count : 0;
        }
      }
    }

    #endregion - Properties

    #region Monitoring Items

    public override string MonitorDescription
    {
      get
      {
        return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  " +
          "via the parameter 'id', provided that the process is not a feeder process.\n" +
          "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
          "Use the format parameter 'fmt' to return the matched results in another format besides HTML, " +
          "such as: json, csv, binary, binarygzip\n" +
          "Furthermore, you can also search by division via the '" + MonitorParameterDivisionId + "' parameter.",
          FeederJobType);
      }
    }

    public override string MonitorName
    {
      get { return "file-reference"; }
    }

    #endregion - Monitoring Items

    #region Singleton setup

    /// <summary>
    /// Protected so instances come only through Init; IsCompressed makes the output compressed, in
    /// line with the .gz file name.
    /// </summary>
    protected FeederFileReferenceJob(bool useConnection, bool useConnectionWithDictionary)
      : base(useConnection, useConnectionWithDictionary, FeederFileName)
    {
      IsCompressed = true;
    }

    /// <summary>
    /// Registers the run-frequency, last-feed and max-change-date parameters only when isHost is
    /// false, while the cached-metrics limit is added in both cases. Each OnSetValue callback
    /// copies the new value into the matching static field.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
    {
      _parameters = parameters;

      ConfigParameter parameter;

      if (!isHost)
      {
        parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
        parameter.OnSetValue += delegate(object sender, EventArgs e)
        {
          _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
        };
        parameters.Add(parameter);

        parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
        parameter.OnSetValue += delegate(object sender, EventArgs e)
        {
          _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
        };
        parameters.Add(parameter);

        parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
        parameter.OnSetValue += delegate(object sender, EventArgs e)
        {
          _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
        };
        parameters.Add(parameter);

        parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
        parameter.OnSetValue += delegate(object sender, EventArgs e)
        {
          _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
        };
        parameters.Add(parameter);

        parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
        parameter.OnSetValue += delegate(object sender, EventArgs e)
        {
          _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
        };
        parameters.Add(parameter);
      }

      parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
      parameter.OnSetValue += delegate(object sender, EventArgs e)
      {
        _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
      };
      parameters.Add(parameter);
    }

    public static FeederFileReferenceJob Init(bool useConnection)
    {
      return Init(useConnection, false);
    }

    /// <summary>
    /// Creates the instance under _lockFileReference and registers it with MonitorQuerySingleton so
    /// the monitor can query it; any later call throws SingletonAlreadyInitializedException instead
    /// of replacing the instance.
    /// </summary>
    public static FeederFileReferenceJob Init(bool useConnection, bool useConnectionWithDictionary)
    {
      lock (_lockFileReference)
      {
        if (null == _instance)
        {
          _instance = new FeederFileReferenceJob(useConnection, useConnectionWithDictionary);
          MonitorQuerySingleton.Instance.Add(_instance);
        }
        else
        {
          throw new SingletonAlreadyInitializedException(ClassName);
        }
      }

      return _instance;
    }

    #endregion - Singleton setup

    /// <summary>
    /// With a connection, the three stored dates are passed through ChangeDateLimits.Validate
    /// before being copied into the base properties. base.Initialize runs last, after all these
    /// assignments are in place.
    /// </summary>
    protected override void Initialize()
    {
      MaxCachedMetrics = _maxCachedMetricsStatic;

      _feederMachineJob = FeederMachineJob.Instance;

      if (UseConnection)
      {
        _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
        _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
        _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

        // Set the values from the static counters
        LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
        LastFullFeedUtc = _lastFullFeedUtcStatic;
        MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
        RunFreqSecDelta = _runFreqSecDeltaStatic;
        RunFreqSecFull = _runFreqSecFullStatic;
      }

      base.Initialize();
    }

    #region FeederJob Overrides

    protected override IBinaryReaderWriter CreateHeader()
    {
      return new DeltaFullFeederFileHeader(3);
    }

    /// <summary>
    /// Returns false without writing when MachineJobUtility.ValidateFeederJob rejects the job; the
    /// output file is sent to scheduled servers only after a successful base write.
    /// </summary>
    protected override bool DoWorkWriting()
    {
      if (false == MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
        return false;

      bool bRC = base.DoWorkWriting();

      if (bRC && null != _feederMachineJob)
        _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.ScheduleServers);

      return bRC;
    }

    /// <summary>
    /// Rebuilds the division index only after a successful read, so FindFileReferencesByDivision
    /// and CountDivisions reflect the data just loaded.
    /// </summary>
    protected override bool DoWorkReading()
    {
      bool bRC = base.DoWorkReading();

      if (bRC)
        UpdateFileReferencesByDivision();

      return bRC;
    }

    protected override void DoWorkWritingQuery()
    {
      bool isDelta = CurrentIsDelta; // the value is constant within this method
      // The timer label is "(delta)" or "(full)", and its counter is set to CountList only when
      // the run records new dates.
      LoggerTimer logTimer = new LoggerTimer(Log, string.Concat("(", isDelta ? "delta" : "full", ")"));

      IDbConnection connection = Connection;
      var dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection);

      IQueryable<MivoRia.Hawk.Common.DataObjectsEF.FileReference> queryFileReferences = dataContext.FileReference;
      IQueryable<MivoRia.Hawk.Common.DataObjectsEF.FileReference> resultsFileReferences;
      // The delta window is [previous max change date minus the backwards buffer, run start plus
      // the future buffer). For example, with a previous max of 10:00:00 and a 60-second backwards
      // buffer, rows from 09:59:00 onward are read again.
      DateTime utcQueryEnd = logTimer.UtcStartTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
      DateTime maxChangeDate = DateTime.MinValue;

      DateTime maxChangeDatePrev = MaxChangeDatePrevUtc;
      DateTime changeDate = DateTime.MinValue;
      List<long> listIdsMissing = null;
      bool bChanges = false;

      FeederFileReference fileReference;

      // Reaching back before the previous max change date re-reads rows whose change dates fall
      // just before it.
      var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

      // Both queries keep only file-reference object types with a non-null ObjectId; the delta
      // query filters on the change-date window, while the full query filters on StatusTypeId 0
      // with no date limit.
      if (isDelta)
        resultsFileReferences = queryFileReferences.Where(c => (maxChangeDatePrevUtcPlusBuffer <= c.ChangeDate) && (c.ChangeDate < utcQueryEnd) && ((int)FeederFileReferenceBinaryReaderWriter.ObjectType.FileReferenceType == c.ObjectTypeId) && (null != c.ObjectId));
      else
        resultsFileReferences = queryFileReferences.Where(c => (0 == c.StatusTypeId) && ((int)FeederFileReferenceBinaryReaderWriter.ObjectType.FileReferenceType == c.ObjectTypeId) && (null != c.ObjectId));

      foreach (MivoRia.Hawk.Common.DataObjectsEF.FileReference result in resultsFileReferences)
      {
        // Only rows returned by the query set bChanges; ids that come only from the change log do
        // not.
        if (isDelta)
        {
          bChanges = true;
        }

        fileReference = new FeederFileReference(result);

        Add(fileReference);

        // Tracks the newest change date among the rows read; it stays MinValue if no rows came
        // back.
        if (fileReference.ChangeDate > maxChangeDate)
          maxChangeDate = fileReference.ChangeDate;
      }

      if (isDelta)
      {
        // Ids the change log reports for the same window become FeederFileReference objects built
        // from the id alone and are added to the delta output.
        listIdsMissing = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
          maxChangeDatePrevUtcPlusBuffer, utcQueryEnd,
          MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableObjectType.FileReference,
          connection, Log, ref changeDate);

        if (null != listIdsMissing)
        {
          foreach (var fileReferenceId in listIdsMissing)
          {
            fileReference = new FeederFileReference((int)fileReferenceId);

            Add(fileReference);
          }
        }
      }

      // Dates advance only if something was added and the run is not a delta without queried rows;
      // a delta holding only change-log ids leaves them unchanged. The stored resume point is
      // capped at the run start. For example, a start of 12:00:00 and a newest row at 12:00:20
      // store 12:00:00.
      if (0 < CountList && !(isDelta && !bChanges))
      {
        if (!maxChangeDate.Equals(DateTime.MinValue))
          UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(logTimer.UtcStartTime, maxChangeDate));

        // Records CurrentFeedTimeUtc under the delta or full last-feed parameter, matching the
        // kind of run.
        UpdateLastFeedUtc(isDelta);

        logTimer.Counter = CountList;
      }

      logTimer.Stop();
    }

    protected override DateTime GetChangeDate(FeederFileReference value)
    {
      return value.ChangeDate;
    }

    /// <summary>
    /// The monitor's long id is cast to the int dictionary key.
    /// </summary>
    protected override object GetMonitorItem(long id)
    {
      return this[(int)id];
    }

    /// <summary>
    /// Adds the division-id search field to the monitor's defaults; returning null adds no extra
    /// table records.
    /// </summary>
    protected override string CreateAdditionalTableRecordsForSearchOnClick()
    {
      ApplyAdditionalMonitorParameterToDefaultMonitorParameters(
        new MonitorParameter(MonitorParameterDivisionId, "Division-ID", MonitorParameter.DataType.LONG));

      return null;
    }

    /// <summary>
    /// Narrows monitor results to one division. A missing, non-numeric or non-positive "d" leaves
    /// listItems untouched. An empty incoming list is filled by scanning every item under
    /// _lockDictionary, while a non-empty one is filtered in place.
    /// </summary>
    protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederFileReference> listItems, ref string extraTitleInfo)
    {
      // Filter additional into listItems

      int divisionId = 0;
      string divisionIdValue;

      if (parameters.TryGetValue(MonitorParameterDivisionId, out divisionIdValue))
        int.TryParse(divisionIdValue, out divisionId);

      if (0 < divisionId)
      {
        // Appends the division to the title: an empty title gives ":division=5", and "name=x"
        // gives "name=x|division=5".
        extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "{0}{1}division={2}", extraTitleInfo, (string.IsNullOrEmpty(extraTitleInfo) ? ":" : "|"), divisionId);

        if (null == listItems)
          listItems = new List<FeederFileReference>();

        FeederFileReference fileReference;
        int count = listItems.Count;

        if (0 == count)
        {
          lock (_lockDictionary)
          {
            foreach (KeyValuePair<int, FeederFileReference> item in _dictionary)
            {
              fileReference = item.Value;

              if (divisionId == fileReference.DivisionId)
                listItems.Add(fileReference);
            }
          }
        }
        else
        {
          for (int index = 0; index < count; index++)
          {
            fileReference = listItems[index];

            if (divisionId != fileReference.DivisionId)  // remove from list
            {
              // Decrementing index and count keeps the loop on the element that shifts into the
              // removed slot. For example, removing at index 2 from 5 items rechecks index 2 with
              // 4 items left.
              listItems.RemoveAt(index--);
              count--;
            }
          }
        }
      }
    }

    #endregion - FeederJob Overrides

    #region Methods

    /// <summary>
    /// Returns null for a non-positive id, before the first index build, or for an unknown
    /// division; otherwise it returns the inner dictionary held in the index itself, not a copy.
    /// </summary>
    public Dictionary<string, FeederFileReference> FindFileReferencesByDivision(int divisionId)
    {
      Dictionary<string, FeederFileReference> dictionary = null;

      if (0 < divisionId)
      {
        lock (_lockDivisions)
        {
          if (null != _dictionaryDivisions)
            _dictionaryDivisions.TryGetValue(divisionId, out dictionary);
        }
      }

      return dictionary;
    }

    public void UpdateFileReferencesByDivision()
    {
      LoggerTimer logTimer = new LoggerTimer(Log);

      int count = Count;
      int divisionId;
      FeederFileReference fileReference;
      Dictionary<string, FeederFileReference> dictionaryReferencesForDivision;

      // Sizes the map from the previous index. For example, 80 earlier divisions give max(101,
      // 161) = 161 slots. CountDivisions takes _lockDivisions here, before _lockDictionary is
      // taken.
      Dictionary<int, Dictionary<string, FeederFileReference>> dictionaryDivisions = new Dictionary<int, Dictionary<string, FeederFileReference>>(Math.Max(DefaultCapacityDivisions, 1 + (2 * CountDivisions)));

      lock (_lockDictionary)
      {
        string referenceName;

        foreach (KeyValuePair<int, FeederFileReference> item in _dictionary)
        {
          fileReference = item.Value;

          divisionId = fileReference.DivisionId;
          referenceName = fileReference.ReferenceName;

          // References without a name are left out of the index and out of the timer's counter.
          if (string.IsNullOrEmpty(referenceName))
            continue;

          if (!dictionaryDivisions.TryGetValue(divisionId, out dictionaryReferencesForDivision))
          {
            dictionaryReferencesForDivision = new Dictionary<string, FeederFileReference>(DefaultCapacityFileReferences);

            dictionaryDivisions.Add(divisionId, dictionaryReferencesForDivision);
          }

          // When two references in one division share a name, the one enumerated later is kept.
          dictionaryReferencesForDivision[referenceName] = fileReference; // will replace existing pairs of the same key

          logTimer.Counter++;
        }
      }

      // The fully built map replaces the old one in a single assignment under the lock.
      lock (_lockDivisions)
      {
        _dictionaryDivisions = dictionaryDivisions;
      }

      logTimer.Suffix = string.Format(CultureInfo.InvariantCulture, "divisions={0}", dictionaryDivisions.Count);

      logTimer.Stop();
    }

    /// <summary>
    /// Writes the feed time to the parameter that matches the kind of run, so the delta and full
    /// timestamps are tracked separately.
    /// </summary>
    private void UpdateLastFeedUtc(bool isDelta)
    {
      if (isDelta)
        _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
      else
        _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
    }

    /// <summary>
    /// Sets both the instance property used by this job's next delta query and the config parameter
    /// value, whose callback also updates the static copy that Initialize reads.
    /// </summary>
    private void UpdateMaxChangeDatePrevUtc(DateTime value)
    {
      MaxChangeDatePrevUtc = value;
      _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
    }

    #endregion - Methods
  }
}
