/*
 * Loads data-view records, with their dimensions and metrics, from the database into a compressed
 * feeder file and sends that file on to other machines. One instance is created through Init,
 * after AddParameters has registered config parameters whose change handlers fill static fields;
 * Initialize copies those statics onto the base job's properties when the job holds its own
 * connection. Each writing run loads either every row with status 0 (full) or the rows changed
 * inside a buffered time window plus recently deleted ids (delta), then fills each active view's
 * dimensions and metrics. A run that gets through the final block stores the feed time and a
 * lagged maximum change date back into the parameter container, so the next delta resumes from
 * there.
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
using System.Data;
using System.Globalization;
using System.Linq;
using DataView = MivoRia.Hawk.Common.DataObjectsEF.DataView;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Records are keyed by data-view id; the base class owns the list (_list, CountList) that the
    /// query methods fill and then walk by index.
    /// </summary>
    public class FeederDataViewJob : DictionaryDeltaFullFeederJob<int, FeederDataView>
    {
        public const string ClassName = "FeederDataViewJob";
        private const string FeederJobType = "DataView";
        private const string FeederFileName = "feeder_data_view.dat.gz";
        /// <summary>
        /// Written into the file header by CreateHeader and also passed into every deletion record
        /// built in DoWorkWritingQuery, so both carry the same version.
        /// </summary>
        private const byte ConfigVersion = 4;
        /// <summary>
        /// Each parameter name embeds the job type, so this one becomes "LastDeltaFeedDataViewUtc"
        /// and the run-frequency one "RunFreqSecDeltaDataView".
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture,
            "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.",
            FeederJobType);
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture,
            "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.",
            FeederJobType);
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture,
            "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture,
            "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used" +
            " for delta-feeds to resume from the last time processing occurred.", FeederJobType);
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture,
            "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture,
            "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// Static mirrors of config values, set by the OnSetValue handlers in AddParameters and
        /// read in Initialize; until a handler fires they hold the base limits' defaults.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Kept by AddParameters so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write
        /// results back; it stays null until AddParameters runs.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        /// <summary>
        /// These default to DateTime.MinValue until a parameter value arrives, and Initialize
        /// passes them through ChangeDateLimits.Validate before use.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        /// <summary>
        /// Guards singleton creation in Init.
        /// </summary>
        private static object _lockDataView = new object();
        private const string MonitorParameterClientId = "c";

        private static FeederDataViewJob _instance;
        /// <summary>
        /// Taken from FeederMachineJob.Instance in Initialize; DoWorkWriting checks it for null
        /// before sending the file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        public static FeederDataViewJob Instance
        {
            get
            {
                return _instance;
            }
        }

        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "Displays either the {0} totals or a specific {0}'s detailed information " +
                    " via the parameter 'id', provided that the process is not a feeder process."+
                    "\nAlternatively, you can also search by name via the case-insensitive, regular-expression " +
                    "parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                    "Use the format parameter 'fmt' to return the matched results in another format besides HTML, " +
					"such as: json, csv, binary, binarygzip",
                    FeederJobType);
            }
        }

        public override string MonitorName
        {
            get
            {
                return "data-view";
            }
        }

        /// <summary>
        /// Flag combination telling SendFileToServers to deliver the finished file to both the log
        /// servers and the partition-updater services.
        /// </summary>
        private FeederMachineJob.SendToMachineFlags _sendToMachineFlags = FeederMachineJob.SendToMachineFlags.LogServersRealUser |
            FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser;

        /// <summary>
        /// Protected so instances come only through Init; IsCompressed matches the ".gz" output
        /// file name.
        /// </summary>
        protected FeederDataViewJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection,
            useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        /// <summary>
        /// The max-cached-metrics parameter is registered in every case, while run frequencies, the
        /// two last-feed times and the previous max change date are registered only when isHost is
        /// false; the three date parameters are read-only and start at DateTime.MinValue. Each
        /// handler copies the new value into its static, and Initialize reads those statics once,
        /// so this must run before Initialize for configured values to reach the instance.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;
            ConfigParameter parameterTemp;
            if (!isHost)
            {
                parameterTemp = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
                    DeltaFullFeederJob.RunFreqSecDeltaLimits);
                parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameterTemp);
                parameterTemp = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
                    DeltaFullFeederJob.RunFreqSecFullLimits);
                parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameterTemp);
                parameterTemp = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue, isReadOnly: true);
                parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameterTemp);
                parameterTemp = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue, isReadOnly: true);
                parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameterTemp);
                parameterTemp = new ConfigParameter(ParameterMaxChangeDatePrevUtc,
                    ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, isReadOnly: true);
                parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameterTemp);
            }
            parameterTemp = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
                FeederJob.MaxCachedMetricLimits);
            parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
            {
                _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameterTemp);
        }

        /// <summary>
        /// Creates the one instance under _lockDataView and registers it with the monitor query
        /// singleton; a second call throws SingletonAlreadyInitializedException rather than
        /// returning the existing instance.
        /// </summary>
        public static FeederDataViewJob Init(bool useConnection, bool useConnectionWithDictionary = false)
        {
            lock (_lockDataView)
            {
                if (_instance == null)
                {
                    _instance = new FeederDataViewJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        /// <summary>
        /// MaxCachedMetrics is applied in every case, but feed times, change date and run
        /// frequencies are copied onto the base properties only when this object uses its own
        /// connection.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;
            if (UseConnection)
            {
                // Iff (If and Only If) we are running as an independent feeder and actually connect to the SQL Server
                // using this dedicated feeder job object...
                _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
                // The validated dates are also stored back into the statics, so both copies agree
                // after this point.
                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            _feederMachineJob = FeederMachineJob.Instance;
            // Runs after the fields above are set so the base initialisation sees the configured
            // values and the machine job.
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(ConfigVersion);
        }

        /// <summary>
        /// Returns false without querying when MachineJobUtility rejects the job; the file is sent
        /// only after the base write reports success and a machine job exists.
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
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, _sendToMachineFlags);
            }
            return isSuccessful;
        }

        protected override void DoWorkWritingQuery()
        {
            // Captured once so the filter choice, the deletion lookup and the final update all
            // agree on the mode for this run.
            bool isDelta = CurrentIsDelta;
            var log = Log;
            LoggerTimer timerDataView = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");
            IDbConnection connection = Connection;
            IHawkDataContext hawkEf = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            IQueryable<DataView> dataViewsQueryEf = hawkEf.DataView;
            FeederDataView newObject;
            IQueryable<DataView> dataViewsEf;
            DateTime utcStartTime = timerDataView.UtcStartTime;
            // Upper edge of the delta window: the timer's start time moved forward by
            // DeltaFeedFutureBufferSec.
            DateTime utcQueryEnd = utcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime maxChangeDate = DateTime.MinValue;
            DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            DateTime utcCutoff = DateTime.MinValue;
            List<long> mostRecentDeletedObjects = null;
            bool isDeltaService = false;
            // Lower edge of the delta window, moved back by DeltaFeedBackwardsBufferSec to overlap
            // the previous run; e.g. with a previous max of 10:00:00 and a 60-second buffer the
            // window opens at 09:59:00.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
            if (isDelta)
            {
                // Half-open window: rows changed exactly at utcQueryEnd are left for the next run,
                // and rows in the overlap are read again.
                dataViewsEf = dataViewsQueryEf.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else
            {
                // A full feed ignores change dates and takes every row whose StatusTypeId is 0.
                dataViewsEf = dataViewsQueryEf.Where(c => c.StatusTypeId == 0);
            }
            foreach (DataView data in dataViewsEf)
            {
                if (isDelta)
                {
                    // Becomes true only when the delta query returned at least one row; deletions
                    // found later do not set it.
                    isDeltaService = true;
                }
                newObject = new FeederDataView(data);
                Add(newObject);
                // Tracks the newest ChangeDate seen, which later becomes the resume point for the
                // next delta.
                if (newObject.ChangeDate > maxChangeDate)
                {
                    maxChangeDate = newObject.ChangeDate;
                }
            }
            if (isDelta)
            {
                // Deleted ids are looked up over the same buffered window as the changed rows.
                mostRecentDeletedObjects = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.DataView, connection, log,
					ref utcCutoff);
                if (mostRecentDeletedObjects != null)
                {
                    foreach (long id in mostRecentDeletedObjects)
                    {
                        // Each deleted id becomes a record built from just the id (narrowed from
                        // long to int) and ConfigVersion, and is added to the same list as changed
                        // rows.
                        newObject = new FeederDataView((int)id, ConfigVersion);
                        Add(newObject);
                    }
                }
            }
            // Dimensions, metrics and timestamps are processed only when the list is non-empty and
            // either this is a full feed or the delta query itself returned rows; a delta holding
            // only deletions skips this block. The non-short-circuit "|" evaluates both operands,
            // which has no side effect here.
            if (0 < CountList && (!isDelta | isDeltaService))
            {
                DoDimensionQuery();
                DoMetricQuery();
                // Stays at MinValue when no rows were read, in which case the stored resume point
                // is left unchanged.
                if (!maxChangeDate.Equals(DateTime.MinValue))
                {
                    // Need to lag maxChangeDate for the next feed, because ChangeDate means "the time in which a
                    // data-model has been changed on the database", by using DateTimeUtility.Min().
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcStartTime, maxChangeDate));
                }
                // Records CurrentFeedTimeUtc under the delta or full parameter matching this run's
                // mode.
                UpdateLastFeedUtc(isDelta);
                timerDataView.Counter = CountList;
            }
            // Stopped on every path, so the timer also logs runs that found nothing; its counter
            // is set only inside the block above.
            timerDataView.Stop();
        }

        protected override DateTime GetChangeDate(FeederDataView value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// The monitor passes a long id, which is narrowed to int to match the dictionary key.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }

        /// <summary>
        /// Walks the list in index order and, for each active view, reruns one parameterised query
        /// to attach its dimension rows; the timer counts only rows AddDimension accepted.
        /// </summary>
        private void DoDimensionQuery()
        {
            LoggerTimer timerDimension = new LoggerTimer(Log);
            IHawkDataContext hawkEf = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            IQueryable<DataViewDimension> dataViewDimensionsQueryEf = hawkEf.DataViewDimension;
            // The count is read once, so the loop covers exactly the records present when the
            // query started.
            int count = _list.Count;
            int i = 0;
            int id = 0; // Id of each data view
            FeederDataView feederDataView;
            // The lambda captures the local id, so every foreach below re-executes the query with
            // whatever id holds at that moment rather than the 0 it held when the query was built.
            IQueryable<DataViewDimension> dataViewDimensionsEf = dataViewDimensionsQueryEf.Where(c => c.DataViewId == id);
            while (i < count)
            {
                feederDataView = _list[i++];
                // Inactive records get no dimension query.
                if (feederDataView.IsActive)
                {
                    id = feederDataView.Id;
                    foreach (DataViewDimension data in dataViewDimensionsEf)
                    {
                        if (feederDataView.AddDimension(data))
                        {
                            timerDimension.Counter++;
                        }
                    }
                }
            }
            timerDimension.Stop();
        }

        /// <summary>
        /// Mirrors DoDimensionQuery for metric rows, with the timer counting only rows AddMetric
        /// accepted.
        /// </summary>
        private void DoMetricQuery()
        {
            LoggerTimer timerMetric = new LoggerTimer(Log);
            IHawkDataContext hawkEf = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            IQueryable<DataViewMetric> dataViewMetricsQueryEf = hawkEf.DataViewMetric;
            int count = _list.Count;
            int i = 0;
            int id = 0; // Id of each data view
            FeederDataView feederDataView;

            // In this case we utilize the same query, with the parameter being the id of each entry.
            IQueryable<DataViewMetric> dataViewMetricsEf = dataViewMetricsQueryEf.Where(c => c.DataViewId == id);
            while (i < count)
            {
                feederDataView = _list[i++];
                if (feederDataView.IsActive)
                {
                    id = feederDataView.Id;
                    foreach (DataViewMetric data in dataViewMetricsEf)
                    {
                        if (feederDataView.AddMetric(data))
                        {
                            timerMetric.Counter++;
                        }
                    }
                }
            }
            timerMetric.Stop();
        }

        /// <summary>
        /// Writing Value on the parameter fires its OnSetValue handler from AddParameters, which
        /// also refreshes the matching static.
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
        /// Sets both the instance property used by the next delta's window and the stored
        /// parameter, so a restart resumes from the same point.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
    }
}
