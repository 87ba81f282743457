/*
 * Builds a keyed collection of CustomTestDataElement records from the database and writes it as a
 * compressed feeder file, which is then sent to other servers. Init creates the single instance
 * and registers it with the monitor. AddParameters registers config parameters whose change
 * handlers copy values into static fields, and Initialize later copies those statics into the base
 * job's properties. Each write run is either a delta, which takes rows changed in a buffered time
 * window plus ids from the change log's deletions, or a full run, which takes all active rows.
 * After a run that found data, the new last-feed time and max change date are written back through
 * the stored parameter container.
 */
#region using

using System;
using System.Data;
using System.Globalization;
using System.Linq;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederCustomTestDataElementJob : DictionaryDeltaFullFeederJob<int, FeederCustomTestDataElement>
    {
        #region constants

        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = "FeederCustomTestDataElementJob";

        #endregion

        #region private constants

        private const string FeederJobType = "CustomTestDataElement";
        private const string FeederFileName = "feeder_custom_test_data_element.dat.gz";

        #region Config Properties

        /// <summary>
        /// Every parameter name and description is built from FeederJobType, e.g.
        /// "LastDeltaFeed{0}Utc" becomes "LastDeltaFeedCustomTestDataElementUtc".
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc =
            String.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastDeltaFeedUtcDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterLastFullFeedUtc =
            String.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastFullFeedUtcDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterMaxCachedMetrics =
            String.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        private static readonly string ParameterMaxCachedMetricsDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtc =
            String.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtcDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        private static readonly string ParameterRunFreqSecDelta =
            String.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecDeltaDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecRead =
            String.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecReadDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecFull =
            String.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecFullDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        #endregion

        #endregion

        #region private fields

        /// <summary>
        /// Set only by AddParameters; UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index into
        /// it, so AddParameters must run before any write run that updates them.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        /// <summary>
        /// These statics receive values from the config parameters' OnSetValue handlers, and
        /// Initialize copies them into the instance.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        private static FeederCustomTestDataElementJob _instance;
        /// <summary>
        /// Guards the check-and-create of _instance in Init.
        /// </summary>
        private static object _lockCustomTestDataElement = new object();
        private FeederMachineJob _feederMachineJob;

        /// <summary>
        /// Until a config parameter sets them, these statics hold the DefaultInt of their limits
        /// objects.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimitsHighPriority.DefaultInt;
        private static int _runFreqSecReadStatic = RunFreqSecReadLimitsHighPriority.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

        #endregion

        #region static methods

        /// <summary>
        /// Same as Init(useConnection, false).
        /// </summary>
        public static FeederCustomTestDataElementJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates the singleton once and adds it to MonitorQuerySingleton so monitor queries can
        /// reach it; a second call throws SingletonAlreadyInitializedException, whatever arguments
        /// it is given.
        /// </summary>
        public static FeederCustomTestDataElementJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockCustomTestDataElement)
            {
                if (_instance == null)
                {
                    _instance = new FeederCustomTestDataElementJob(useConnection, useConnectionWithDictionary);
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

        #region constructors

        protected FeederCustomTestDataElementJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // The output file name ends in .gz, matching this flag.
            IsCompressed = true;
        }


        #endregion

    #region overridden methods


    /// <summary>
    /// With isHost false it registers the delta and full frequencies, both last-feed times and the
    /// max previous change date; with isHost true it registers only the read frequency. The
    /// max-cached-metrics parameter is registered in both cases.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
    {
      _parameters = parameters;

      ConfigParameter cp;
      if (!isHost)
      {
        //DeltaFullFeederJob.
        cp = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimitsHighPriority);
        cp.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
        parameters.Add(cp);

        //DeltaFullFeederJob.
        cp = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
        cp.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
        parameters.Add(cp);

        //
        //You need to establish when your last FULL and DELTA feeds were.
        //On each bootup, they will execute at those times.
        //
        cp = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
        cp.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
        parameters.Add(cp);

        cp = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
        cp.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
        parameters.Add(cp);

        //
        //You need to initialize so we don't miss anything.
        //
        cp = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
        cp.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
        parameters.Add(cp);
      }
      else
      {
        //DeltaFullFeederJob.
        cp = new ConfigParameter(ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription, RunFreqSecReadLimitsHighPriority);
        cp.OnSetValue += (sender, e) => _runFreqSecReadStatic = ((ConfigParameter)sender).ValueInt;
        parameters.Add(cp);
      }

      cp = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
      cp.OnSetValue += (sender, e) => _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
      parameters.Add(cp);
    }

    /// <summary>
    /// Copies the static config values into the base job before base.Initialize runs, so the base
    /// sees them.
    /// </summary>
    protected override void Initialize()
    {
      MaxCachedMetrics = _maxCachedMetricsStatic;

      if (UseConnection)
      {
        // Each stored date is passed through ChangeDateLimits.Validate and written back to its
        // static, so the static and the instance property hold the same validated value.
        _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
        _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
        _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
        LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
        LastFullFeedUtc = _lastFullFeedUtcStatic;
        MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
        RunFreqSecDelta = _runFreqSecDeltaStatic;
        RunFreqSecFull = _runFreqSecFullStatic;
      }
      else
      {
        // Without a connection the job only reads, so only the read frequency is applied.
        RunFrequencySec = _runFreqSecReadStatic;
      }

      _feederMachineJob = FeederMachineJob.Instance;

      base.Initialize();
    }

    protected override IBinaryReaderWriter CreateHeader()
    {
      return new DeltaFullFeederFileHeader(3);
    }
    #endregion

    #region instance
    public static FeederCustomTestDataElementJob Instance
    {
      get { return _instance; }
    }
    #endregion

    public override string MonitorName
    {
      get { return "custom-test-data-element"; }
    }

    public override string MonitorDescription
    {
      get
      {
        return String.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType);
      }
    }

    /// <summary>
    /// Returns false without writing when MachineJobUtility.ValidateFeederJob rejects the job. If
    /// the base write succeeds, the output file is sent to the server groups named by the combined
    /// flags. When _feederMachineJob is null, sending is skipped but the result is still true.
    /// </summary>
    protected override bool DoWorkWriting()
    {
      if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
      {
        return false;
      }

      bool isSuccessful = base.DoWorkWriting();
      if (isSuccessful && _feederMachineJob != null)
      {
        _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                                                           FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
                                                           FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                                                           FeederMachineJob.SendToMachineFlags.LogServersRealUser |
                                                           FeederMachineJob.SendToMachineFlags.ScheduleServersWpt |
                                                           FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
      }
      return isSuccessful;
    }


      protected override void DoWorkWritingQuery()
      {
          #region Delta-Full Specific

          // Read once so the query, the deletion lookups and the post-work all use the same mode.
          bool isDelta = CurrentIsDelta;
          var log = Log;
          LoggerTimer monitor = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")", null);

          #endregion

          #region Local Variables

          var connection = Connection;
          var context = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
          var select = context.CustomTestDataElement;
          FeederCustomTestDataElement feederItem;

          DateTime utcQueryStart = monitor.UtcStartTime;
          // The window reaches forward past the start time; with a start of 12:00:00 and a buffer
          // of 60 seconds, rows up to but not including 12:01:00 are read.
          DateTime utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);
          DateTime maxChangeDateActual = DateTime.MinValue;

          //
          //Delta-Only
          //
          DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
          DateTime utcMostRecentDeletedNext = DateTime.MinValue;
          System.Collections.Generic.List<long> deletedIds = null;
          bool deltaHasWork = false;
          // Moves the lower bound back; with a previous max of 12:00:00 and a buffer of 30
          // seconds, rows changed from 11:59:30 onward are read again.
          DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

          #endregion

          #region Data Retrieval

          // Delta takes rows whose ChangeDate lies in the buffered window; full takes only rows
          // with Active status. The query runs when the foreach enumerates it.
          var query = (isDelta
              ? select.Where(o => o.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && o.ChangeDate < utcQueryEnd)
              : select.Where(o => o.StatusTypeId == (int)AvailableStatusType.Active));

          foreach (var databaseItem in query)
          {
              // Only changed rows set this flag; deletion ids added below do not.
              if (isDelta)
                  deltaHasWork = true;

              feederItem = new FeederCustomTestDataElement(databaseItem);
              Add(feederItem);

              if (feederItem.ChangeDate > maxChangeDateActual)
              {
                  maxChangeDateActual = feederItem.ChangeDate;
              }
          }

          #endregion

          #region Deleted

          if (isDelta)
          {
              // Each deleted id becomes an item built from the id alone and is added under that
              // key. The lookup uses the same buffered lower bound as the row query.
              deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.CustomTestDataElement, connection, log, ref utcMostRecentDeletedNext, true);
              if (deletedIds != null)
              {
                  foreach (long id in deletedIds)
                  {
                      feederItem = new FeederCustomTestDataElement((int)id);
                      Add(feederItem);
                  }
              }
          }

          #region Dependents

          if (isDelta)
          {

              // Deletions of Task objects are also turned into items keyed by their ids. This
              // lookup starts at maxChangeDatePrevUtc without the backward buffer.
              deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtc, utcQueryEnd, AvailableObjectType.Task, connection, log, ref utcMostRecentDeletedNext, true);
              if (deletedIds != null)
              {
                  foreach (long id in deletedIds)
                  {
                      feederItem = new FeederCustomTestDataElement((int)id);
                      Add(feederItem);
                  }
              }
          }

          #endregion

          #endregion

          #region Post-Work

          // A delta whose only items came from deletions leaves the stored timestamps unchanged,
          // because deltaHasWork is still false.
          if (CountList > 0
              && (!isDelta || deltaHasWork))
          {
              if (!maxChangeDateActual.Equals(DateTime.MinValue))
              {
                  // The stored max never exceeds the query start; if the latest row changed at
                  // 12:00:40 and the run started at 12:00:00, 12:00:00 is stored.
                  UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDateActual));
              }

              UpdateLastFeedUtc(isDelta);

              monitor.Counter = CountList;
          }

              // Runs whether or not the post-work block ran.
              monitor.Stop();

          #endregion
      }

    /// <summary>
    /// Supplies the change date of each item to the base class.
    /// </summary>
    protected override DateTime GetChangeDate(FeederCustomTestDataElement value)
    {
      return value.ChangeDate;
    }

    protected override object GetMonitorItem(long id)
    {
    // The monitor passes a long id, which is cast to int to match the dictionary key type.
    return this[(int)id];
    }

    #region private methods

    /// <summary>
    /// Writes CurrentFeedTimeUtc into the delta or full parameter, depending on the run type.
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
    /// Sets the instance property for this run and the config parameter, so both hold the new
    /// value.
    /// </summary>
    private void UpdateMaxChangeDatePrevUtc(DateTime value)
    {
      MaxChangeDatePrevUtc = value;
      _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
    }
    #endregion
  }
}
