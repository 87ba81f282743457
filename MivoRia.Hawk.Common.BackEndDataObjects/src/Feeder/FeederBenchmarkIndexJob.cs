/*
 * Keeps an in-memory dictionary of benchmark-index records keyed by id, fills it from the Hawk EF
 * data context in full or delta runs, and writes it to a compressed feeder file that is then sent
 * to other machines. AddParameters registers configuration parameters whose OnSetValue handlers
 * copy values into static fields. Init creates the single instance and registers it with the
 * monitor, and Initialize copies the static values into the base job's properties.
 * DoWorkWritingQuery adds queried rows plus id-only records for deletions, then writes the new
 * resume point and last-feed time back into the shared parameter container. AddParameters must
 * therefore run before Init and before any feed, because Initialize reads the statics and the
 * update helpers index _parameters.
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
    /// Keys are record ids. Add, the indexer, CountList and the dictionary lock all come from the
    /// generic base feeder.
    /// </summary>
    public class FeederBenchmarkIndexJob : DictionaryDeltaFullFeederJob<int, FeederBenchmarkIndex>
    {
        #region Constants

        public const string ClassName = "FeederBenchmarkIndexJob";

        /// <summary>
        /// Forms the configuration parameter names below; for example the last-delta parameter
        /// becomes "LastDeltaFeedBenchmarkIndexUtc".
        /// </summary>
        private const string FeederJobType = "BenchmarkIndex";
        /// <summary>
        /// Passed to the base as the output file; the .gz name matches IsCompressed being set in
        /// the constructor.
        /// </summary>
        private const string FeederFileName = "feeder_benchmark_index.dat.gz";

        /// <summary>
        /// Initial capacity of the list built by FindByDivisionId, which is only allocated on the
        /// first match.
        /// </summary>
        private const int CapacityFindByDivision = 64;

        #endregion

        #region Members

        // Static

        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture,
            "LastDeltaFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(
            CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture,
            "LastFullFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(
            CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture,
            "MaxCachedFeederMetrics{0}", FeederJobType);

        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(
            CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture,
            "MaxChangeDatePrev{0}Utc", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(
            CultureInfo.InvariantCulture,
            "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.",
            FeederJobType);

        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture,
            "RunFreqSecDelta{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture,
            "RunFreqSecFull{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// The static fields below receive configuration values before any instance exists;
        /// Initialize copies them into the instance.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

        // Lock instances

        private static object _lockBenchmarkIndex = new object();

        // Static props

        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Saved by AddParameters and written back by UpdateLastFeedUtc and
        /// UpdateMaxChangeDatePrevUtc, so it must be set before a feed completes.
        /// </summary>
        private static ConfigParameterContainer _parameters = null;
        private static DateTime _lastDeltaFeedUtcStatic = DateTime.MinValue;
        private static DateTime _lastFullFeedUtcStatic = DateTime.MinValue;
        /// <summary>
        /// Delta runs resume from this change date, minus the backward buffer.
        /// </summary>
        private static DateTime _maxChangeDatePrevUtcStatic = DateTime.MinValue;

        /// <summary>
        /// Set once by Init and returned by Instance; it stays null until Init runs.
        /// </summary>
        private static FeederBenchmarkIndexJob _instance = null;

        // Member objects

        private FeederMachineJob _feederMachineJob = null;

        #endregion

        #region Construction & Destructor

        /// <summary>
        /// Protected, so instances are made only through Init.
        /// </summary>
        protected FeederBenchmarkIndexJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        #endregion

        #region Getters & Setters

        public static FeederBenchmarkIndexJob Instance
        {
            get { return _instance; }
        }

        public override string MonitorName
        {
            get { return "benchmark-index"; }
        }

        public override string MonitorDescription
        {
            get
            {
                return
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Displays either the {0} totals or a specific {0}'s detailed information " +
                        " via the parameter 'id', provided that the process is not a feeder process.\n" +
                        "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                        "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                        FeederJobType);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// With isHost true, only the cached-metrics parameter is registered. With false, the two
        /// run frequencies and the three UTC timestamps are registered too. The update helpers read
        /// those timestamp keys back from the container, so a feeding process must call this with
        /// isHost false.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            // Delta and Full

            ConfigParameter parameter;

            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
                    RunFreqSecDeltaLimits);
                // Each handler runs whenever its parameter is set and copies the new value into
                // the matching static field.
                parameter.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
                    RunFreqSecFullLimits);
                parameter.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
                parameter.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
                parameter.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc,
                    ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue,
                    ConfigParameter.InputTypes.DateTimeUtc);
                parameter.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);
            }

            // Cached feeder metrics

            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
                MaxCachedMetricLimits);
            parameter.OnSetValue += delegate (object sender, EventArgs e)
            {
                _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameter);
        }

        public static FeederBenchmarkIndexJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// The lock makes creation atomic across threads. A second call throws
        /// SingletonAlreadyInitializedException instead of returning the existing instance.
        /// </summary>
        public static FeederBenchmarkIndexJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockBenchmarkIndex)
            {
                if (_instance == null)
                {
                    _instance = new FeederBenchmarkIndexJob(useConnection, useConnectionWithDictionary);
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
        /// Without a connection, only MaxCachedMetrics is applied. With one, the three timestamps
        /// are checked against ChangeDateLimits before they reach the base properties.
        /// base.Initialize runs last, so it sees all of these values.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic =
                    DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            // May be null; DoWorkWriting then skips sending the file to other servers.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            // Header version 2 for the feeder file.
            return new DeltaFullFeederFileHeader(2);
        }

        /// <summary>
        /// Writing is skipped, returning false, when the machine-job validation fails. After a
        /// successful base write, the output file is sent to the servers named by the flag.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            var result = base.DoWorkWriting();
            if (result)
            {
                if (_feederMachineJob != null)
                {
                    _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                        FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic);
                }
            }

            return result;
        }

        protected override void DoWorkWritingQuery()
        {
            // Read once so that the query, the deletion lookup and the timestamp updates all use
            // the same mode.
            var isDelta = CurrentIsDelta;
            var log = Log;
            var timer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");
            var connection = Connection;
            var dataContext = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            var benchmarkIndexes = dataContext.BenchmarkIndex;

            FeederBenchmarkIndex newData;
            IQueryable<global::MivoRia.Hawk.Common.DataObjectsEF.BenchmarkIndex> queryResults;

            // The timer's start time is the feed time. The query end adds a forward buffer so rows
            // stamped slightly ahead of this clock are still included.
            var currentFeedUtc = timer.UtcStartTime;
            var utcQueryEnd = currentFeedUtc.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            var maxChangeDate = DateTime.MinValue;

            // Delta-only vars
            var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            var utcQueryBegin = DateTime.MinValue;
            var deletedIds = default(List<long>);
            var hasAddedData = false;
            // The delta window starts before the previous maximum change date, so rows whose
            // stamps fall just before it are read again. For example, if the previous maximum is
            // 12:00:00 and the buffer is 30 seconds, the window starts at 11:59:30.
            var maxChangeDatePrevUtcPlusBuffer =
                (maxChangeDatePrevUtc).AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

            if (isDelta)
            {
                // Delta takes every row changed in the window, inactive ones included. The
                // FeederBenchmarkIndex constructor turns StatusTypeId into IsActive, so
                // deactivated rows arrive as inactive records.
                queryResults = from item in benchmarkIndexes
                               where
                                 (item.ChangeDate >= maxChangeDatePrevUtcPlusBuffer) &&
                                 (item.ChangeDate < utcQueryEnd)
                               select item;
            }
            else
            {
                // A full feed loads only active rows.
                queryResults = from item in benchmarkIndexes
                               where
                                 item.StatusTypeId == (int)AvailableStatusType.Active
                               select item;
            }

            foreach (var item in queryResults)
            {
                if (isDelta)
                {
                    // Only query rows set this flag; deleted ids found later do not.
                    hasAddedData = true;
                }
                newData = new FeederBenchmarkIndex(item);
                Add(newData);
                if (newData.ChangeDate > maxChangeDate)
                {
                    maxChangeDate = newData.ChangeDate;
                }
            }

            if (isDelta)
            {
                // Deletions are looked up over the same window as the row query.
                deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer,
                    utcQueryEnd, AvailableObjectType.BenchmarkIndex, connection, log, ref utcQueryBegin, true);

                if (deletedIds != null)
                {
                    foreach (var benchmarkIndexId in deletedIds)
                    {
                        // A deleted id becomes a record with only Id set; IsActive stays false, so
                        // IsDataValid accepts it with just a positive id.
                        newData = new FeederBenchmarkIndex((int)benchmarkIndexId);
                        Add(newData);
                    }
                }
            }

            var count = CountList;
            // Timestamps move forward only after a full feed with any records, or after a delta
            // feed that returned at least one row. A delta feed that found only deletions leaves
            // the resume point unchanged.
            if ((0 < count) && ((!isDelta) || hasAddedData))
            {
                if (!maxChangeDate.Equals(DateTime.MinValue))
                {
                    // Caps the resume point at the feed start. For example, if the feed starts at
                    // 10:00:00 and the newest row, taken in through the forward buffer, has
                    // 10:00:05, then 10:00:00 is stored.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(currentFeedUtc, maxChangeDate));
                }

                // Uses the base job's CurrentFeedTimeUtc, not the timer start time.
                UpdateLastFeedUtc(isDelta);

                timer.Counter = CountList;
            }

            timer.Stop();
        }

        protected override DateTime GetChangeDate(FeederBenchmarkIndex value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// The id is narrowed to int. Deleted records stay in the dictionary as id-only entries, so
        /// they can still be looked up here.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            // To allow for deleted items to be displayed
            return this[(int)id];
        }

        /// <summary>
        ///   Finds a list of benchmark-index records which have the specified division-id. A null list is returned when there are no findings.
        /// </summary>
        /// <param name="divisionId"> The division-id which is used to find corresponding benchmark-index records. </param>
        /// <returns> A list with 0 or more benchmark-index records or <c>null</c> in the event there are no items. </returns>
        public List<FeederBenchmarkIndex> FindByDivisionId(int divisionId)
        {
            // Ids of zero or less return null at once. Id-only deletion records have DivisionId 0,
            // so they never match a positive id.
            if (0 >= divisionId)
            {
                return null;
            }

            List<FeederBenchmarkIndex> results = null;
            // Scans under the base dictionary lock so the dictionary cannot change while it is
            // enumerated.
            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    foreach (var item in _dictionary)
                    {
                        var current = item.Value;
                        if (current.DivisionId == divisionId)
                        {
                            if (results == null)
                            {
                                // Created lazily, so no match returns null rather than an empty
                                // list.
                                results = new List<FeederBenchmarkIndex>(CapacityFindByDivision);
                            }
                            results.Add(current);
                        }
                    }
                }
            }

            return results;
        }

        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                // Indexes the container by name, so it relies on the timestamp parameters having
                // been registered.
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // Updates the base property used by the next delta run in this process, and also
            // stores the value in the shared parameter container.
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        #endregion
    }
}
