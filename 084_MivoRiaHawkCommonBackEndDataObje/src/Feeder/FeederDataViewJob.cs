/*
 * Loads DataView records from the database into a dictionary keyed by integer id, writes them
 * through the base delta/full feeder as a compressed file, and sends that file to other servers.
 * AddParameters registers configuration parameters whose change handlers copy values into static
 * fields. Init creates the single instance and registers it for monitoring, and Initialize then
 * copies those static values onto the instance before the base initialization runs. Each query
 * pass reads either all active views (full) or views changed inside a buffered time window plus
 * recently deleted ids (delta). It then attaches dimensions and metrics to active views and saves
 * the new resume date and feed time back into the parameters.
 */
using System;
using System.Collections.Generic;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Feeder job whose dictionary maps a DataView id to its FeederDataView, with change dates read
    /// through GetChangeDate.
    /// </summary>
    public class FeederDataViewJob : DictionaryDeltaFullFeederJob<int, FeederDataView>
    {
        #region Variable

        /// <summary>
        /// Inserted into every parameter name and description below, so for example
        /// ParameterLastDeltaFeedUtc becomes "LastDeltaFeedDataViewUtc".
        /// </summary>
        private const string FeederJobType = "DataView";

        /// <summary>
        /// Output file name handed to the base constructor; its ".gz" suffix matches IsCompressed
        /// being set in the constructor.
        /// </summary>
        private const string FeederFileName = "feeder_data_view.dat.gz";

        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        /// <summary>
        /// Static holders receive parameter values from the OnSetValue handlers before any instance
        /// exists; Initialize later copies them onto the instance.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;

        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        /// <summary>
        /// This value is the starting point of the next delta window, after the backwards buffer is
        /// subtracted.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;

        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        #endregion

        #region Property

        public const string ClassName = "FeederDataViewJob";

        private const string MonitorParameterClientId = "c";

        /// <summary>
        /// Set by AddParameters; UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index into it by
        /// name, so those writes rely on AddParameters having run with isHost false, which is the
        /// only path that registers those entries.
        /// </summary>
        private static ConfigParameterContainer _parameters = null;
        private static DateTime _lastDeltaFeedUtcStatic = DateTime.MinValue;
        private static DateTime _lastFullFeedUtcStatic = DateTime.MinValue;
        private static DateTime _maxChangeDatePrevUtcStatic = DateTime.MinValue;

        /// <summary>
        /// Guards Init so that two concurrent callers cannot both create and register an instance.
        /// </summary>
        private static object _lockDataView = new object();
        private static FeederDataViewJob _instance = null;

        public static FeederDataViewJob Instance
        {
            get { return _instance; }
        }

        public override string MonitorDescription
        {
            get { return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType); }
        }

        public override string MonitorName
        {
            get { return "data-view"; }
        }

        #endregion

        #region Method: Core: public

        /// <summary>
        /// Protected so that instances come only from Init, which enforces the single instance.
        /// </summary>
        protected FeederDataViewJob(
            bool useConnection
            , bool useConnectionWithDictionary
            ) : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        /// <summary>
        /// Each registered parameter's OnSetValue handler copies the new value into the matching
        /// static field. When isHost is true, only MaxCachedMetrics is registered, so the run
        /// frequencies and feed dates keep their defaults.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter param;

            if (!isHost)
            {
                // only run feeds on feeder servers and if the host not is running on the same process
                #region RunFreqSecDelta

                param = new ConfigParameter(
                    ParameterRunFreqSecDelta
                    , ParameterRunFreqSecDeltaDescription
                    , DeltaFullFeederJob.RunFreqSecDeltaLimits
                    );
                // The sender is the parameter itself, so ValueInt is read from the parameter that
                // changed.
                param.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(param);
                #endregion RunFreqSecDelta

                #region RunFreqSecFull

                param = new ConfigParameter(
                    ParameterRunFreqSecFull
                    , ParameterRunFreqSecFullDescription
                    , DeltaFullFeederJob.RunFreqSecFullLimits
                    );
                param.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(param);
                #endregion RunFreqSecFull

                #region LastDeltaFeedUtc

                // Date parameters default to DateTime.MinValue; Initialize later passes them
                // through ChangeDateLimits.Validate.
                param = new ConfigParameter(
                    ParameterLastDeltaFeedUtc
                    , ParameterLastDeltaFeedUtcDescription
                    , DateTime.MinValue
                    , ConfigParameter.InputTypes.Kind
                    );
                param.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(param);
                #endregion LastDeltaFeedUtc

                #region LastFullFeedUtc

                param = new ConfigParameter(
                    ParameterLastFullFeedUtc
                    , ParameterLastFullFeedUtcDescription
                    , DateTime.MinValue
                    , ConfigParameter.InputTypes.Kind
                    );
                param.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(param);
                #endregion LastFullFeedUtc

                #region MaxChangeDatePrevUtc

                param = new ConfigParameter(
                    ParameterMaxChangeDatePrevUtc
                    , ParameterMaxChangeDatePrevUtcDescription
                    , DateTime.MinValue
                    , ConfigParameter.InputTypes.Kind
                    );
                param.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(param);
                #endregion MaxChangeDatePrevUtc
            }
            #region MaxCachedMetrics

            // Registered for hosts and feeders alike, because Initialize always applies
            // MaxCachedMetrics.
            param = new ConfigParameter(
                ParameterMaxCachedMetrics
                , ParameterMaxCachedMetricsDescription
                , FeederJob.MaxCachedMetricLimits
                );
            param.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(param);
            #endregion MaxCachedMetrics
        }

        /// <summary>
        /// A second call throws SingletonAlreadyInitializedException instead of returning the
        /// existing instance, so callers must call Init exactly once and use Instance afterwards.
        /// </summary>
        public static FeederDataViewJob Init(
            bool useConnection
            , bool useConnectionWithDictionary = false
            )
        {
            lock (_lockDataView)
            {
                if (_instance == null)
                {
                    _instance = new FeederDataViewJob(useConnection, useConnectionWithDictionary);

                    // Registration happens inside the lock and only on creation, so the monitor
                    // never holds two copies of this job.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }
        #endregion Method: Core: public

        #region Method: Core: protected

        /// <summary>
        /// Copies configured statics onto the instance. Feed dates and frequencies are applied only
        /// when UseConnection is set, which means a job without a connection keeps the base
        /// defaults.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                // Validated values are written back to the statics as well, so later reads of the
                // statics see the clamped dates.
                _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            // Captured here, before base.Initialize; a null machine job means DoWorkWriting never
            // sends the output file.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            // Version4 is also the version given to the placeholder items created for deleted ids
            // in DoWorkWritingQuery.
            return new DeltaFullFeederFileHeader((byte)SerializationVersionMinor.Version4);
        }
        #endregion Method: Core: protected

        #region Method: Core: DoWork

        private FeederMachineJob _feederMachineJob;
        /// <summary>
        /// Output files go to both log servers and partition updater services.
        /// </summary>
        private FeederMachineJob.SendToMachineFlags _sendToMachineFlags
            = FeederMachineJob.SendToMachineFlags.LogServersRealUser
                | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser
                ;

        protected override bool DoWorkWriting()
        {
            // A failed validation returns false before the base writing step runs.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob)) return false;

            bool ret = base.DoWorkWriting();

            // The file is sent only after a successful write.
            if (ret && _feederMachineJob != null) _feederMachineJob.SendFileToServers(DirectoryOutputFileName, _sendToMachineFlags);

            return ret;
        }

        /// <summary>
        /// Builds this pass's items from the database, choosing the delta or full query from
        /// CurrentIsDelta.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            // query
            bool isDelta = CurrentIsDelta;
            ILogger log = Log;
            LoggerTimer logTimer = new LoggerTimer(log, string.Concat("(", isDelta ? "delta" : "full", ")"));
            System.Data.IDbConnection connection = Connection;

            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(connection);
            IQueryable<MivoRia.Hawk.Common.DataObjectsEF.DataView> results = context.DataView;

            FeederDataView item;

            // Upper bound of the delta window: if the run started at 10:00:00 and the future
            // buffer were 30 seconds, rows with change dates before 10:00:30 are included.
            DateTime utcQueryEnd = logTimer.UtcStartTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            DateTime maxChangeDate = DateTime.MinValue;

            DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            // Lower bound reaches back before the previous resume point: with a previous value of
            // 09:59:00 and a 120-second backwards buffer, the window starts at 09:57:00, so rows
            // near the old boundary are read again.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

            DateTime maxChangeDatePrevDeleted = DateTime.MinValue;
            List<long> deletedObjectIds = null;

            // Stays null for full feeds. For delta feeds it becomes false and turns true once any
            // changed row is read, and the check before the dimension and metric queries depends
            // on it.
            bool? resultDeltaActivity = null;

            if (isDelta)
            {
                // The window is half-open, including the lower bound and excluding utcQueryEnd.
                results = results.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);

                resultDeltaActivity = false;
            }
            else
            {
                // A full feed has no date filter and keeps only rows whose status is Active.
                results = results.Where(c => c.StatusTypeId == (int)MivoRia.Hawk.Backend.Objects.API.StatusType.Active);
            }
            
            foreach (MivoRia.Hawk.Common.DataObjectsEF.DataView result in results)
            {
                if (isDelta)
                {
                    resultDeltaActivity = true;
                }

                item = new FeederDataView(result);
                base.Add(item);
                // Tracks the newest change date among the rows read, which becomes the next resume
                // point.
                if (item.ChangeDate > maxChangeDate) maxChangeDate = item.ChangeDate;
            }

            if (isDelta)
            {
                // Take care of deleted objects as well
                deletedObjectIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer
                    , utcQueryEnd
                    , AvailableObjectType.DataView
                    , connection
                    , log
                    , out maxChangeDatePrevDeleted
                    , true);

                if (deletedObjectIds != null)
                {
                    foreach (long deletedObjectId in deletedObjectIds)
                    {
                        // A deleted id becomes an item built only from its id and the
                        // serialization version, so consumers receive the deletion as an entry.
                        item = new FeederDataView((int)deletedObjectId, (byte)SerializationVersionMinor.Version4);
                        base.Add(item);
                    }
                }
            }

            // Follow-up queries and bookkeeping run only when items exist and the feed is full or
            // saw changed rows; the cast on resultDeltaActivity is reached only for delta feeds,
            // where it already holds false or true.
            if ((0 < CountList) && (!isDelta || (bool)resultDeltaActivity))
            {
                DoDimensionQuery();
                DoMetricQuery();

                // The resume point is capped at the run's start: if a row's change date is
                // 10:00:20 but the run began at 10:00:00, 10:00:00 is stored, so the next delta
                // window still covers rows in the future buffer.
                if (!maxChangeDate.Equals(DateTime.MinValue)) UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(logTimer.UtcStartTime, maxChangeDate));
                UpdateLastFeedUtc(isDelta);

                // Only a pass that did work records its item count in the timer log.
                logTimer.Counter = CountList;
            }
            logTimer.Stop();
        }

        /// <summary>
        /// Supplies the base class with each item's change date.
        /// </summary>
        protected override DateTime GetChangeDate(FeederDataView value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Monitor ids come in as long and are narrowed to the dictionary's int key.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }
        #endregion Method: Core: DoWork

        #region Method: Private

        /// <summary>
        /// Issues one dimension query per active item in _list. The count is read once, so only
        /// items present at entry are visited.
        /// </summary>
        private void DoDimensionQuery()
        {
            LoggerTimer logTimer = new LoggerTimer(Log);
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection);
            IQueryable<DataViewDimension> results = context.DataViewDimension;

            int count = _list.Count;
            int ixList = 0;

            FeederDataView item;
            int dataViewId = 0;

            while (ixList < count)
            {
                item = _list[ixList++];

                // Inactive items get no dimension rows.
                if (!item.IsActive)
                {
                    continue;
                }

                dataViewId = item.Id;

                // The lambda captures dataViewId. The foreach enumerates the query right away, so
                // it filters by the current item's id before the variable is reassigned on the
                // next pass.
                IQueryable<DataViewDimension> resultsForDataView = results.Where(c => c.DataViewId == dataViewId);
                foreach (DataViewDimension result in resultsForDataView)
                {
                    // The counter counts only the rows that AddDimension reports as added.
                    if (item.AddDimension(result)) logTimer.Counter++;
                }
            }
            logTimer.Stop();
        }

        /// <summary>
        /// Same per-item pattern as DoDimensionQuery, but for metric rows, with one query per
        /// active item.
        /// </summary>
        private void DoMetricQuery()
        {
            LoggerTimer logTimer = new LoggerTimer(Log);
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection);
            IQueryable<DataViewMetric> results = context.DataViewMetric;

            int count = _list.Count;
            int ixList = 0;

            FeederDataView item;
            int dataViewId = 0;

            while (ixList < count)
            {
                item = _list[ixList++];

                if (!item.IsActive)
                {
                    continue;
                }

                dataViewId = item.Id;

                IQueryable<DataViewMetric> resultsForDataViewId = results.Where(c => c.DataViewId == dataViewId);
                foreach (DataViewMetric result in resultsForDataViewId)
                {
                    if (item.AddMetric(result)) logTimer.Counter++;
                }
            }
            logTimer.Stop();
        }

        /// <summary>
        /// Records CurrentFeedTimeUtc in the parameter that matches the feed kind, so a delta run
        /// never changes the full-feed timestamp.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            // Update DB
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Updates the instance property used by the next delta window and the stored parameter.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
        #endregion Method: Private
    }
}
