/*
 * Loads custom test data elements from the database into an int-keyed feeder dictionary, writes
 * them to a gzip-compressed feeder file and pushes that file to several server groups.
 * AddParameters registers config parameters whose change handlers fill static fields. Initialize
 * later copies those fields into the instance, so parameter values must be in place before the job
 * initializes. A delta run reads rows changed since the stored watermark, minus a backwards
 * buffer, plus deleted ids from the change log. A full run reads every enabled row. After a run
 * that yields data, the watermark and last-feed time are written back into the parameter
 * container.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
  /// <summary>
  /// Singleton job keyed by the element's int id; the only instance is created through Init and
  /// registered with the monitor query singleton.
  /// </summary>
  public class FeederCustomTestDataElementJob : DictionaryDeltaFullFeederJob<int, FeederCustomTestDataElement> {
    #region Constants

    public const string ClassName = "FeederCustomTestDataElementJob";
    private const string FeederJobType = "CustomTestDataElement";

    #endregion Constants


    #region Member Variables

    /// <summary>
    /// Parameter names embed FeederJobType, so this one becomes
    /// "LastDeltaFeedCustomTestDataElementUtc", which keeps the keys of each job type apart in a
    /// shared container.
    /// </summary>
    private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
    private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

    private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
    private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

    /// <summary>
    /// Resolves to "MaxCachedFeederMetricsCustomTestDataElement"; the OnSetValue handler registered
    /// for it in AddParameters updates _maxCachedMetricsStatic.
    /// </summary>
    private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
    private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

    private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
    private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

    private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

    private static readonly string ParameterRunFreqSecRead = string.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecReadDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.", FeederJobType);

    private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

    // FeederJob Parameters
    private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
    // DeltaFullFeederJob Parameters
    private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority.DefaultInt;
    /// <summary>
    /// These static defaults hold until a registered parameter's OnSetValue handler overwrites
    /// them; Initialize reads whatever value is current at that moment.
    /// </summary>
    private static int _runFreqSecReadStatic = DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority.DefaultInt;
    private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
    // DictionaryDeltaFullFeederJob Parameters
    private static ConfigParameterContainer _parameters;
    /// <summary>
    /// These start as DateTime.MinValue unless a parameter value is set, and Initialize passes each
    /// one through ChangeDateLimits.Validate before the instance uses it.
    /// </summary>
    private static DateTime _lastDeltaFeedUtcStatic;
    private static DateTime _lastFullFeedUtcStatic;
    private static DateTime _maxChangeDatePrevUtcStatic;
    // FeederCustomTestDataElementJob Parameters
    private static object _lockCustomTestDataElement = new object();

    /// <summary>
    /// Passed to the base constructor as the output file name; the constructor also sets
    /// IsCompressed so the content matches the .gz suffix.
    /// </summary>
    private const string FeederFileName = "feeder_custom_test_data_element.dat.gz"; //.gz means compress using gzip.
    /// <summary>
    /// Assigned once inside Init under _lockCustomTestDataElement and never cleared in this class.
    /// </summary>
    private static FeederCustomTestDataElementJob _instance;

    /// <summary>
    /// Captured in Initialize from FeederMachineJob.Instance; DoWorkWriting checks it for null
    /// before sending the file.
    /// </summary>
    private FeederMachineJob _feederMachineJob;

    #endregion Member Variables


    #region Properties

    /// <summary>
    /// Returns null until Init has run.
    /// </summary>
    public static FeederCustomTestDataElementJob Instance {
      get { return _instance; }
    }

    /// <summary>
    /// Name under which the monitor query singleton exposes this job, since Init registers the
    /// instance there.
    /// </summary>
    public override string MonitorName {
      get {
        return ("custom-test-data-element");
      }
    }

    public override string MonitorDescription {
      get {
        return (string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
                              " via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via " +
                              "the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface." +
                              "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                               FeederJobType));
      }
    }

    #endregion Properties


    #region Constructors

    /// <summary>
    /// Protected so that instances come only from Init, which enforces the single instance.
    /// </summary>
    protected FeederCustomTestDataElementJob(bool useConnection, bool useConnectionWithDictionary)
                     : base(useConnection, useConnectionWithDictionary, FeederFileName) {
      IsCompressed = true;
    }

    #endregion Constructors


    #region Methods

    /// <summary>
    /// Keeps the container in _parameters, because UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc
    /// write into it later. A non-host process registers the delta and full frequencies plus three
    /// hidden date watermarks. A host process registers only the read frequency. Both register the
    /// max-cached-metrics parameter. The date parameters those update methods write exist only when
    /// isHost is false.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true) {
      _parameters = parameters;
      // DeltaFullFeederJob Parameters
      if (!isHost) {
        ConfigParameter ConfigParameter;

        ConfigParameter = new ConfigParameter(ParameterRunFreqSecDelta,
                                                ParameterRunFreqSecDeltaDescription,
                                                DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority);
        // Each handler only copies the new value into a static field; the instance sees it only
        // when Initialize next copies the statics into its properties.
        ConfigParameter.OnSetValue += delegate (object sender, EventArgs e) {
          _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
        };
        parameters.Add(ConfigParameter);

        ConfigParameter = new ConfigParameter(ParameterRunFreqSecFull,
                                        ParameterRunFreqSecFullDescription,
                                        DeltaFullFeederJob.RunFreqSecFullLimits);
        ConfigParameter.OnSetValue += delegate (object sender, EventArgs e) {
          _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
        };
        parameters.Add(ConfigParameter);

        // DictionaryDeltaFullFeederJob Parameters
        ConfigParameter = new ConfigParameter(ParameterLastDeltaFeedUtc,
                                              ParameterLastDeltaFeedUtcDescription,
                                              DateTime.MinValue,
                                              ConfigParameter.InputTypes.Hidden);
        ConfigParameter.OnSetValue += delegate (object sender, EventArgs e) {
          _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
        };
        parameters.Add(ConfigParameter);

        ConfigParameter = new ConfigParameter(ParameterLastFullFeedUtc,
                                              ParameterLastFullFeedUtcDescription,
                                              DateTime.MinValue,
                                              ConfigParameter.InputTypes.Hidden);
        ConfigParameter.OnSetValue += delegate (object sender, EventArgs e) {
          _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
        };
        parameters.Add(ConfigParameter);

        ConfigParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc,
                                              ParameterMaxChangeDatePrevUtcDescription,
                                              DateTime.MinValue,
                                              ConfigParameter.InputTypes.Hidden);
        ConfigParameter.OnSetValue += delegate (object sender, EventArgs e) {
          _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
        };
        parameters.Add(ConfigParameter);
      } else {
        ConfigParameter ConfigParameter;

        ConfigParameter = new ConfigParameter(ParameterRunFreqSecRead,
                                                ParameterRunFreqSecReadDescription,
                                                DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority);
        ConfigParameter.OnSetValue += delegate (object sender, EventArgs e) {
          _runFreqSecReadStatic = ((ConfigParameter)sender).ValueInt;
        };
        parameters.Add(ConfigParameter);
      }

      // FeederJob Parameters
      ConfigParameter parameter = new ConfigParameter(ParameterMaxCachedMetrics,
                                                      ParameterMaxCachedMetricsDescription,
                                                      FeederJob.MaxCachedMetricLimits);
      parameter.OnSetValue += delegate (object sender, EventArgs e) {
        _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
      };
      parameters.Add(parameter);
    }

    /// <summary>
    /// Shortcut that passes false for useConnectionWithDictionary.
    /// </summary>
    public static FeederCustomTestDataElementJob Init(bool useConnection) {
      return Init(useConnection, false);
    }

    /// <summary>
    /// The lock makes creation and the null check atomic. A second call throws
    /// SingletonAlreadyInitializedException, whatever arguments it passes, so callers must call
    /// Init exactly once.
    /// </summary>
    public static FeederCustomTestDataElementJob Init(bool useConnection, bool useConnectionWithDictionary) {
      lock (_lockCustomTestDataElement) {
        if (_instance is null) {
          _instance = new FeederCustomTestDataElementJob(useConnection, useConnectionWithDictionary);
          MonitorQuerySingleton.Instance.Add(_instance);
        } else {
          throw new SingletonAlreadyInitializedException(ClassName);
        }
      }
      return _instance;
    }

    /// <summary>
    /// With a connection, the job takes the delta/full schedule and the validated watermarks.
    /// Without a connection, it only reads, on the read frequency. MaxCachedMetrics is applied in
    /// both modes.
    /// </summary>
    protected override void Initialize() {
      MaxCachedMetrics = _maxCachedMetricsStatic;
      if (UseConnection) {
        _lastDeltaFeedUtcStatic =
            DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
        _lastFullFeedUtcStatic =
            DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
        _maxChangeDatePrevUtcStatic =
            DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

        LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
        LastFullFeedUtc = _lastFullFeedUtcStatic;
        MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
        RunFreqSecDelta = _runFreqSecDeltaStatic;
        RunFreqSecFull = _runFreqSecFullStatic;
      } else {
        RunFrequencySec = _runFreqSecReadStatic;
      }
      // Fetched before base.Initialize so that it is available by the time the base starts any
      // work.
      _feederMachineJob = FeederMachineJob.Instance;
      base.Initialize();
    }

    protected override IBinaryReaderWriter CreateHeader() {
      return new DeltaFullFeederFileHeader(3);
    }

    /// <summary>
    /// Writes nothing when MachineJobUtility rejects this job for the machine job. The file is sent
    /// only when the base reports that it did work and a machine job exists. The flags combine
    /// synthetic, real-user and WPT server groups in one send.
    /// </summary>
    protected override bool DoWorkWriting() {
      if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
        return false;

      bool dowork = base.DoWorkWriting();
      if (dowork && !(_feederMachineJob is null)) {
        _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                                            FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
                                            FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                                            FeederMachineJob.SendToMachineFlags.LogServersRealUser |
                                            FeederMachineJob.SendToMachineFlags.ScheduleServersWpt |
                                            FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser
                                           );
      }
      return dowork;
    }

    protected override void DoWorkWritingQuery() {
      // Read once so that the query branch, the log label and UpdateLastFeedUtc all agree on the
      // mode even if CurrentIsDelta changes during the run.
      bool isDelta = CurrentIsDelta;
      ILogger log = Log;
      LoggerTimer timer = new LoggerTimer(log, string.Concat("(", isDelta ? "delta" : "full", ")"));
      IDbConnection connection = Connection;
      var dc = FeederUtilityEF.GetHawkDataContextEF(Connection);

      var query = dc.CustomTestDataElement;
      FeederCustomTestDataElement data;

      // Upper bound a little past the timer start: with a 12:00:00 start and a 60-second buffer,
      // delta rows changed before 12:01:00 are included.
      DateTime queryEnd = timer.UtcStartTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
      DateTime maxChangeDate = DateTime.MinValue;
      DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
      DateTime prevMaxChangeLogUpdateDateUtc = DateTime.MinValue;
      List<long> ids = null;
      bool deltaDataChanged = false;

      // Moves the lower bound back by the backwards buffer: a watermark of 11:55:00 with a
      // 30-second buffer queries from 11:54:30, so rows near the previous boundary are read again
      // and none between runs are missed.
      DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

      if (isDelta) {
        // Half-open range [watermark minus buffer, queryEnd); only rows found here set
        // deltaDataChanged and raise maxChangeDate.
        var habUnitsDelta = query.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < queryEnd);
        foreach (var element in habUnitsDelta) {
          deltaDataChanged = true;
          data = new FeederCustomTestDataElement(element);
          Add((FeederCustomTestDataElement)data);
          if (data.ChangeDate > maxChangeDate)
            maxChangeDate = data.ChangeDate;
        }
        // Process change log:
        ids = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, queryEnd, AvailableObjectType.CustomTestDataElement, connection, log,
                                                                                           out prevMaxChangeLogUpdateDateUtc, true);
        if (!(ids is null)) {
          foreach (var deletedId in ids) {
            data = new FeederCustomTestDataElement((int)deletedId);
            Add((FeederCustomTestDataElement)data);
          }
        }
        // Queries the change log again from the unbuffered watermark and adds those ids too.
        // Deletions in either pass do not set deltaDataChanged, so a delta run with only deletions
        // leaves the timestamps untouched.
        ids = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtc, queryEnd, AvailableObjectType.CustomTestDataElement, connection, log,
                                                                                           out prevMaxChangeLogUpdateDateUtc, true);
        if (!(ids is null)) {
          foreach (var deletedId in ids) {
            data = new FeederCustomTestDataElement((int)deletedId);
            Add((FeederCustomTestDataElement)data);
          }
        }
      } else {
        // A full run takes only rows whose status is Enabled and applies no date range.
        var habUnitsFull = query.Where(c => c.StatusTypeId == (int)StatusTypes.Enabled);
        foreach (var element in habUnitsFull) {
          data = new FeederCustomTestDataElement(element);
          Add((FeederCustomTestDataElement)data);
          if (data.ChangeDate > maxChangeDate)
            maxChangeDate = data.ChangeDate;
        }
      }

      // Timestamps advance only when something was added, and for a delta run only when changed
      // rows were read, not deletions alone.
      if (CountList > 0 && (!isDelta || deltaDataChanged)) {
        // Skipped when no row raised maxChangeDate. The Min caps the watermark at queryEnd, which
        // matters in a full run, where a row dated after queryEnd could otherwise push the next
        // delta's start past rows not yet read.
        if (!maxChangeDate.Equals(DateTime.MinValue))
          UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(queryEnd, maxChangeDate));

        UpdateLastFeedUtc(isDelta);
        // Records the number of collected items in the timer's log output.
        timer.Counter = (long)CountList;
      }
      timer.Stop();
    }

    /// <summary>
    /// Supplies the change date that the base class uses for each value.
    /// </summary>
    protected override DateTime GetChangeDate(FeederCustomTestDataElement value) {
      return value.ChangeDate;
    }

    /// <summary>
    /// Monitor lookups arrive as long ids and are narrowed to the int dictionary key.
    /// </summary>
    protected override object GetMonitorItem(long id) {
      return this[(int)id];
    }

    /// <summary>
    /// Stores CurrentFeedTimeUtc in the delta or full parameter, depending on which kind of run
    /// just finished.
    /// </summary>
    private void UpdateLastFeedUtc(bool isDelta) {
      if (isDelta)
        _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
      else
        _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
    }

    /// <summary>
    /// Updates the instance watermark for the next delta run and mirrors it into the hidden
    /// parameter.
    /// </summary>
    private void UpdateMaxChangeDatePrevUtc(DateTime value) {
      MaxChangeDatePrevUtc = value;
      _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
    }

    #endregion Methods
  }
}
