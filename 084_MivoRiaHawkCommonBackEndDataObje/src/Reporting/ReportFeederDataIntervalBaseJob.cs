/*
 * Keeps a cache of report feeder items keyed by integer id, filled from a database query (delta or
 * full) or from a feeder file, and publishes a snapshot of it as a date-bounded invalid-data
 * container for monitoring and reporting. A run resets the per-iteration flags, lets the base
 * feeder job read or query, then copies the dictionary outside its lock, populates a fresh
 * container and swaps it in under a static lock. Configuration parameter names are derived from
 * the data object type's name. The parameter handlers write static fields, and Initialize copies
 * them into the job's properties, so parameters must be registered and set before initialization.
 * Delta queries resume from a persisted maximum change date widened by buffers, and deletions come
 * from the change log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;

using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    /// <summary>
    /// Static members of a generic class exist once per closed type, so each TDataObject/TFeeder
    /// pairing has its own parameter names, statics and container lock, shared by every instance of
    /// that pairing.
    /// </summary>
    public abstract class ReportFeederDataIntervalBaseJob<TDataObject, TFeeder> : DictionaryDeltaFullFeederJob<int, TFeeder>
        where TDataObject : Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate
        where TFeeder : ReportFeederDataIntervalBase, new()
    {
        #region Members

        public const string ClassName = nameof(ReportFeederDataIntervalBaseJob<TDataObject, TFeeder>);

        /**
         * Main State.
         * This object is protected by a lock.
         * So multiple thread accessor can utilize the release of new data after cleaning up old data.
         */
        protected static object _lockInvalidTestReportDataInterval;

        /// <summary>
        /// The published container that monitor queries and the count property read; it is replaced
        /// only as a whole reference, under the static lock.
        /// </summary>
        protected InvalidTestReportDataIntervalDateContainerBase<TFeeder> _invalidDataContainer;
        /// <summary>
        /// Built fresh at the start of every DoWork from that iteration's time and the current max
        /// days, and published only if the iteration completes with new data.
        /// </summary>
        protected InvalidTestReportDataIntervalDateContainerBase<TFeeder> _invalidDataContainerNew;

        /// <summary>
        /// The TDataObject type name; the static constructor builds every configuration parameter
        /// name and description from it.
        /// </summary>
        private static string FeederJobType;
        private static string ParameterLastDeltaFeedUtc;
        private static string ParameterLastDeltaFeedUtcDescription;
        private static string ParameterLastFullFeedUtc;
        private static string ParameterLastFullFeedUtcDescription;
        private static string ParameterMaxCachedMetrics;
        private static string ParameterMaxCachedMetricsDescription;
        private static string ParameterMaxChangeDatePrevUtc;
        private static string ParameterMaxChangeDatePrevUtcDescription;
        private static string ParameterRunFreqSecDelta;
        private static string ParameterRunFreqSecDeltaDescription;
        private static string ParameterRunFreqSecFull;
        private static string ParameterRunFreqSecFullDescription;

        /// <summary>
        /// Name of the setting that bounds how many days of data the invalid-data container keeps;
        /// it is passed to the container's constructor in DoWork.
        /// </summary>
        private static string ParameterMaxDays;
        private const string ParameterMaxDaysDescription = "Specifies the max-#-of-days to cache invalid-test-report-data-interval data for report processing.";

        /// <summary>
        /// Monitor query keys for the lower and upper bound of a date-range search.
        /// </summary>
        private const string MonitorParameterInvalidDataByDateMin = "dmin";
        private const string MonitorParameterInvalidDataByDateMax = "dmax";
        private static readonly List<MonitorParameter> ListMonitorParameters;

        /// <summary>
        /// Stored by AddParametersInternal so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can
        /// write values back to the same parameters later.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        /// <summary>
        /// Static copies filled by the parameter handlers; Initialize validates them and copies
        /// them into the job's instance properties.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        private static int _maxCachedMetricsStatic;
        /// <summary>
        /// Shared by all instances of this closed type: each constructor overwrites it with its
        /// default, and the max-days parameter handler replaces it whenever that value is set.
        /// </summary>
        private static int _maxDays;
        private static int _runFreqSecDeltaStatic;
        private static int _runFreqSecFullStatic;

        /// <summary>
        /// Fixed at construction and only exposed through IsUpdaterService.
        /// </summary>
        private bool _isUpdaterService;
        /// <summary>
        /// Reset at the start of DoWork and set by DoWorkReading or DoWorkWritingQuery; it decides
        /// whether the container is rebuilt.
        /// </summary>
        private bool _hasNewData;

        /// <summary>
        /// Time captured at the start of DoWork; the new container is built with it.
        /// </summary>
        private DateTime _utcNow;
        private FeederMachineJob _feederMachineJob;

        #endregion Members

        #region Public Properties

        protected abstract MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableObjectType ObjectType { get; }

        public bool IsUpdaterService => _isUpdaterService;
        /// <summary>
        /// Reads the published container under the lock and returns 0 until a container has been
        /// published.
        /// </summary>
        public int CountInvalidDataContainer
        {
            get
            {
                lock (_lockInvalidTestReportDataInterval)
                {
                    return _invalidDataContainer != null ? _invalidDataContainer.TotalCount : 0;
                }
            }
        }

        public abstract string MonitorRecordName { get; }

        /// <summary>
        /// Extends the base description with the dmin/dmax date-range search that
        /// GetMonitorContentWithParameters handles.
        /// </summary>
        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType) + "\n" +
                                                     $"Use the '{MonitorParameterInvalidDataByDateMin}' and '{MonitorParameterInvalidDataByDateMax}' to search for a set of {MonitorRecordName} records by a specific range of dates.";
        #endregion Public Properties

        #region Construction

        /// <summary>
        /// Turns compression on for the feeder file and records whether this process is an updater
        /// service.
        /// </summary>
        protected ReportFeederDataIntervalBaseJob(bool useConnection, bool useConnectionWithDictionary, bool isUpdaterService, string feederFileName, int defaultMaxDays)
            : base(useConnection, useConnectionWithDictionary, feederFileName)
        {
            IsCompressed = true;
            _isUpdaterService = isUpdaterService;

            _maxDays = defaultMaxDays;
        }

        /// <summary>
        /// Registers this job's settings in the container. Each OnSetValue handler copies the new
        /// value into a static field that Initialize reads later.
        /// </summary>
        protected static void AddParametersInternal(ConfigParameterContainer parameters, bool isHost, ConfigParameterIntegerLimits maxDayLimits)
        {
            _parameters = parameters;

            ConfigParameter parameter;

            // Hosts skip the run-frequency, last-feed and max-change-date settings, so for them
            // those statics keep their static-constructor defaults or DateTime.MinValue.
            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
                parameter.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                parameter.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.None);
                parameter.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.None);
                parameter.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.None);
                parameter.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);
            }

            // Every process registers the cache size and max days settings.
            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            parameter.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterMaxDays, ParameterMaxDaysDescription, maxDayLimits);
            parameter.OnSetValue += (sender, e) => { _maxDays = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);
        }

        #endregion Construction

        #region Overrides - Feeder Job

        /// <summary>
        /// Makes the first completed run build a container even when no new data was found, so the
        /// monitor has a container from startup on.
        /// </summary>
        private bool _isFirstSuccessfulIteration = true;
        public override bool DoWork()
        {
            _utcNow = DateTime.UtcNow;
            _hasNewData = false;
            // A new container is created on each run, but it replaces the published one only when
            // the condition below holds.
            _invalidDataContainerNew = new InvalidTestReportDataIntervalDateContainerBase<TFeeder>(_utcNow, _maxDays);

            // While this runs, the reading and query overrides below may set _hasNewData.
            bool complete = base.DoWork();
            
            if (complete && (_hasNewData || _isFirstSuccessfulIteration))
            {
                if (_isFirstSuccessfulIteration) _isFirstSuccessfulIteration = false;

                // Values are copied under the dictionary lock and then processed outside it, so
                // Populate never holds _lockDictionary. The extra 1 keeps the capacity positive
                // when the dictionary is empty.
                var list = new List<TFeeder>(1 + CountDictionary);
                lock (_lockDictionary)
                {
                    if (_dictionary != null)
                    {
                        foreach (var kvp in _dictionary)
                        {
                            list.Add(kvp.Value);
                        }
                    }
                }

                _invalidDataContainerNew.Populate(Log, list);

                // Readers that take this lock see either the old or the fully populated new
                // container, never a partly filled one.
                lock (_lockInvalidTestReportDataInterval)
                {
                    _invalidDataContainer = _invalidDataContainerNew;
                }
            }

            return complete;
        }

        /// <summary>
        /// Serves a date-range subset of the invalid-data container when dmin or dmax is supplied;
        /// otherwise it falls back to the base monitor content.
        /// </summary>
        public override string GetMonitorContentWithParameters(MonitorFormat format, IDictionary<string, string> parameters, ref string extraTitleInfo)
        {
            #region Parameter Range Dates

            var utcDateStart = DateTime.MinValue;
            var utcDateEnd = DateTime.MinValue;

            if (parameters != null)
            {
                if (parameters.TryGetValue(MonitorParameterInvalidDataByDateMin, out var param))
                    utcDateStart = DateTimeUtility.ConvertStringToDateTimeUtc(param);

                if (parameters.TryGetValue(MonitorParameterInvalidDataByDateMax, out param))
                    utcDateEnd = DateTimeUtility.ConvertStringToDateTimeUtc(param);

                // A single bound gives a one-point range: if only dmax is given, dmin takes the
                // same value, and if only dmin is given, dmax takes it.
                if (utcDateEnd.Equals(DateTime.MinValue) && !utcDateStart.Equals(DateTime.MinValue))
                    utcDateEnd = utcDateStart;

                else if (!utcDateEnd.Equals(DateTime.MinValue) && utcDateStart.Equals(DateTime.MinValue))
                    utcDateStart = utcDateEnd;
            }

            #endregion Parameter Range Dates

            // With no usable start date, or no container published yet, the subset is null and the
            // normal monitor page is returned.
            var container = !utcDateStart.Equals(DateTime.MinValue) ? CreateInvalidDataContainerSubsetByDateRange(utcDateStart, utcDateEnd) : null;
            if (container == null)
                return GetMonitorContent(format);

            // Adds the effective range to the page title as "min:<start>|max:<end>".
            extraTitleInfo = $"min:{DateTimeUtility.GetString(utcDateStart, DateTimeUtility.Format.SqlNoMilliseconds)}" + 
                             $"|max:{DateTimeUtility.GetString(utcDateEnd, DateTimeUtility.Format.SqlNoMilliseconds)}";

            var htmlWriter = new HtmlWriter(8 * 1024);
            htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, container));

            return htmlWriter.ToString();
        }

        /// <summary>
        /// Copies the static configuration into the instance and fetches the machine-job singleton
        /// before the base initialization runs.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            // The persisted dates are passed through ChangeDateLimits.Validate before they seed
            // the feed properties.
            _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
            _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
            _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

            LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
            LastFullFeedUtc = _lastFullFeedUtcStatic;
            MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

            RunFreqSecDelta = _runFreqSecDeltaStatic;
            RunFreqSecFull = _runFreqSecFullStatic;

            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(3);
        }

        /// <summary>
        /// Once the base read has loaded the dictionary, it counts the data as new if any item's
        /// ChangeDate is later than the saved MaxChangeDatePrevUtc, and it moves that mark forward
        /// to the latest such date.
        /// </summary>
        protected override bool DoWorkReading()
        {
            // Captured before the base read, so the comparison uses the mark from before this
            // read.
            var maxChangeDate = MaxChangeDatePrevUtc;

            bool complete = base.DoWorkReading();
            lock (_lockDictionary)
            {
                if (0 < CountDictionary)
                {
                    foreach (var kvp in _dictionary)
                    {
                        var item = kvp.Value;
                        if (item.ChangeDate > maxChangeDate)
                        {
                            _hasNewData = true;
                            maxChangeDate = item.ChangeDate;
                        }
                    }
                }
            }
            MaxChangeDatePrevUtc = maxChangeDate;
            // A full read always counts as new data, even if no change date moved forward.
            if (!_hasNewData && !CurrentIsDelta) _hasNewData = true;

            return complete;
        }

        /// <summary>
        /// Writes the feeder file and sends it to the servers. Returns false without writing when
        /// the machine-job check fails.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            var complete = base.DoWorkWriting();
            
            if (complete && _feederMachineJob != null)
            {
                // The file goes out only after a complete write, and only when a machine-job
                // instance is available.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic);
            }

            return complete;
        }
        /// <summary>
        /// Queries the database for records changed inside a buffered time window, turns them into
        /// feeder items, and in delta mode also adds change-log deletions. Then it decides whether
        /// new data exists and advances the persisted marks.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            bool isDelta = CurrentIsDelta;

            var logger = Log;
            var timer = new LoggerTimer(logger, $"({(isDelta ? "delta" : "full")})");

            TFeeder feeder;
            var utcNow = timer.UtcStartTime;
            // The window ends DeltaFeedFutureBufferSec seconds past the timer's start time.
            var utcDateEnd = utcNow.AddSeconds(DeltaFeedFutureBufferSec);
            var maxChangeDate = DateTime.MinValue;
            var maxChangeDatePrev = MaxChangeDatePrevUtc;

            var totalDeleted = DateTime.MinValue;
            List<long> listIdDeleted = null;

            var conn = Connection;
            bool hasSomeRealData = false;

            // The window starts DeltaFeedBackwardsBufferSec before the last saved change date, so
            // records committed late with slightly older dates are still picked up. With a saved
            // mark of 10:00:00 and a 30 second buffer, it starts at 09:59:30.
            var utcDateBegin = maxChangeDatePrev.AddSeconds(-DeltaFeedBackwardsBufferSec);
            IQueryable<TDataObject> query = GetQuery(conn, isDelta, utcDateBegin, utcDateEnd);

            foreach (var item in query)
            {
                // Only delta runs track this flag, so in delta mode deletions alone do not count
                // as new data.
                if (isDelta)
                {
                    hasSomeRealData = true;
                }

                feeder = CreateFeederDataInterval(item);
                Add(feeder);
                if (item.ChangeDate > maxChangeDate)
                    maxChangeDate = item.ChangeDate;
            }

            if (isDelta)
            {
                // Deleted ids from the same window are added as id-only feeder items.
                listIdDeleted = ChangeLogUtilityEF.GetMostRecentDeletedObjects(utcDateBegin, utcDateEnd, ObjectType, conn, logger, ref totalDeleted, true);
                if (listIdDeleted != null)
                {
                    foreach (var id in listIdDeleted)
                    {
                        feeder = CreateFeederDataInterval((int)id);
                        Add(feeder);
                    }
                }
            }

            // New data means the list is not empty and, for a delta run, at least one queried
            // record was found. A full run with any items counts, but a delta run with only
            // deletions does not.
            _hasNewData = 0 < CountList && (!isDelta || hasSomeRealData);
            if (_hasNewData)
            {
                LoadAssociatedData();

                if (!maxChangeDate.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcNow, maxChangeDate));
                UpdateLastFeedUtc(isDelta);

                timer.Counter = CountList;
            }
            timer.Stop();
        }

        protected override DateTime GetChangeDate(TFeeder value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Monitor ids arrive as long and are cast to the dictionary's int key.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            int key = (int)id;

            return this[key];
        }

        /// <summary>
        /// Adds a "Date-Range" search row with the dmin and dmax inputs to the monitor page.
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParameters, "Date-Range", false);
        }

        /// <summary>
        /// Adds the current invalid-data container count to the base key/value records.
        /// </summary>
        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            htmlWriter.Append(base.GetMonitorContentKeyValueRecords(format));
            htmlWriter.TableKeyValueRecord("Invalid-Data-Container-Count", CountInvalidDataContainer);

            return htmlWriter.ToString();
        }

        protected abstract TFeeder CreateFeederDataInterval(TDataObject item);
        protected abstract TFeeder CreateFeederDataInterval(int id);
        protected abstract IQueryable<TDataObject> GetQuery(IDbConnection conn, bool isDelta, DateTime maxChangeDatePrevUtc, DateTime utcNow);
        #endregion Overrides - Feeder Job

        #region Functions

        /// <summary>
        /// Hook called after a query with new data, before the change-date marks are updated; the
        /// base version does nothing.
        /// </summary>
        protected virtual void LoadAssociatedData()
        {
        }

        /// <summary>
        /// Takes the container reference under the lock, then builds the subset outside it. Returns
        /// null when no container has been published.
        /// </summary>
        public InvalidTestReportDataIntervalDateContainerBase<TFeeder> CreateInvalidDataContainerSubsetByDateRange(DateTime utcDateStart, DateTime utcDateEnd)
        {
            InvalidTestReportDataIntervalDateContainerBase<TFeeder> container;

            lock (_lockInvalidTestReportDataInterval)
            {
                container = _invalidDataContainer;
            }

            return container?.CreateSubsetByDateRange(utcDateStart, utcDateEnd);
        }

        /// <summary>
        /// Replaces both the container and the dictionary with the given list. A null list clears
        /// both. Duplicate Ids keep the last item in the dictionary, while the container receives
        /// the full list.
        /// </summary>
        public void PopulateForUnitTest(List<TFeeder> listData, DateTime utcDate, int maxDays)
        {
            Dictionary<int, TFeeder> dict = null;

            lock (_lockInvalidTestReportDataInterval)
            {
                if (listData == null)
                {
                    _invalidDataContainer = null;
                }
                else
                {
                    dict = new Dictionary<int, TFeeder>(1 + listData.Count);

                    foreach (var item in listData)
                    {
                        dict[item.Id] = item;
                    }

                    _invalidDataContainer = new InvalidTestReportDataIntervalDateContainerBase<TFeeder>(utcDate, maxDays);
                    _invalidDataContainer.Populate(null, listData);
                }
            }

            // Taken after the container lock has been released, so the two locks are never held
            // together.
            lock (_lockDictionary)
            {
                _dictionary = dict;
            }
        }

        /// <summary>
        /// Stores the current feed time in the delta or full last-feed parameter, depending on
        /// which feed ran.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Sets the property used by later delta runs and writes the same value to the matching
        /// configuration parameter.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;

            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        #endregion Functions

        #region Static Constructor

        /// <summary>
        /// Builds this closed type's parameter names from the TDataObject name. For a type named
        /// Foo, they include "LastDeltaFeedFooUtc", "RunFreqSecFullFoo" and "FooMaxDays".
        /// </summary>
        static ReportFeederDataIntervalBaseJob()
        {
            FeederJobType = typeof(TDataObject).Name;

            ParameterLastDeltaFeedUtc = $"LastDeltaFeed{FeederJobType}Utc";
            ParameterLastDeltaFeedUtcDescription = $"Specifies the most recent time (utc) in which the delta feed ran for the '{FeederJobType}' job.";

            ParameterLastFullFeedUtc = $"LastFullFeed{FeederJobType}Utc";
            ParameterLastFullFeedUtcDescription = $"Specifies the most recent time (utc) in which the full feed ran for the '{FeederJobType}' job.";

            ParameterMaxCachedMetrics = $"MaxCachedFeederMetrics{FeederJobType}";
            ParameterMaxCachedMetricsDescription = $"Specifies the max-#-of-cached {FeederJobType} feeder-metric items.";

            ParameterMaxChangeDatePrevUtc = $"MaxChangeDatePrev{FeederJobType}Utc";
            ParameterMaxChangeDatePrevUtcDescription = $"Specifies the maximum previous change-date (utc) of the data held by the last '{FeederJobType}' job run, which is used for delta-feeds to resume from the last time processing occurred.";

            ParameterRunFreqSecDelta = $"RunFreqSecDelta{FeederJobType}";
            ParameterRunFreqSecDeltaDescription = $"Specifies the frequency for running the delta feed for the {FeederJobType}.";

            ParameterRunFreqSecFull = $"RunFreqSecFull{FeederJobType}";
            ParameterRunFreqSecFullDescription = $"Specifies the frequency for running the full feed for the {FeederJobType}.";

            ParameterMaxDays = $"{FeederJobType}MaxDays";

            ListMonitorParameters = new List<MonitorParameter>(2)
            {
                new MonitorParameter(MonitorParameterInvalidDataByDateMin, "Min") {Width = 100},
                new MonitorParameter(MonitorParameterInvalidDataByDateMax, "Max") {Width = 100},
            };

            // Defaults come from the shared limits and stay in effect until a parameter handler
            // overwrites them.
            _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
            _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
            _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

            // One lock per closed generic type, shared by every instance of that type.
            _lockInvalidTestReportDataInterval = new object();
        }

        #endregion Static Constructor
    }
}
