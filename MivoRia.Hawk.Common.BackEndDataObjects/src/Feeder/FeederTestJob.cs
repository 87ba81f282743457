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
    /// Feeds the full test definitions (test table plus its shared request data) as full and delta
    /// feeds. T is FeederTest on the feeder and back-end servers, ScheduleServerFeederTest on the
    /// schedule server, whose job derives from this one and reacts in DoPostWork to new data.
    /// </summary>
    public class FeederTestJob<T> : DictionaryDeltaFullFeederJob<long, T>
        where T : FeederTest, new()
    {
        public const string ClassName = "FeederTestJob";

        private const string FeederJobType = "Test";
        private const string FeederFileName = "feeder_test.dat.gz";

        /// <summary>
        /// Each parameter name embeds FeederJobType, e.g. "LastDeltaFeedTestUtc". Changing the type
        /// or the format changes the keys the saved values are stored under.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        /// <summary>
        /// Guards the singleton; derived singleton jobs (the schedule server's) lock on it too.
        /// </summary>
        protected static readonly object _lockTest = new object();
        protected static FeederTestJob<T> _instance;

        private static ConfigParameterContainer _parameters;
        private static AvailableApplicationType _applicationTypeStatic;
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        /// <summary>
        /// These three are set only by the OnSetValue handlers registered in AddParameters. On a
        /// host those parameters are not registered, so the fields stay DateTime.MinValue.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        protected FeederTestJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
            // AppType is read from the static set by AddParameters. AddParameters must therefore
            // run before Init, or AppType keeps the static's default.
            AppType = _applicationTypeStatic;
        }

        public static FeederTestJob<T> Instance => _instance;

        /// <summary>
        /// The application this job runs in.
        /// </summary>
        public AvailableApplicationType AppType { get; protected set; }

        /// <summary>
        /// True when the last read replaced the dictionary with newly fed data.
        /// </summary>
        public bool HasNewData { get; private set; }

        public override string MonitorName => "test";

        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information via the parameter 'id'; search by name via the parameter 'name'.", FeederJobType);

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            AddParameters(parameters, true, AvailableApplicationType.None);
        }

        public static void AddParameters(ConfigParameterContainer parameters, bool isHost, AvailableApplicationType applicationType)
        {
            // The container is kept so DoWorkWritingQuery can save the feed times back. While it
            // is null, those saves are skipped.
            _parameters = parameters;
            _applicationTypeStatic = applicationType;
            ConfigParameter configParameter;
            // Only a non-host registers the three feed-time parameters. A host registers just the
            // cache limit.
            if (!isHost)
            {
                configParameter = new ConfigParameter(ParameterLastDeltaFeedUtc, "Most recent time (utc) of the delta feed of the tests.", DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                configParameter.OnSetValue += (sender, args) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
                configParameter = new ConfigParameter(ParameterLastFullFeedUtc, "Most recent time (utc) of the full feed of the tests.", DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                configParameter.OnSetValue += (sender, args) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
                configParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, "Maximum change date (utc) of the last test feed; delta feeds resume from it.", DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                configParameter.OnSetValue += (sender, args) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
            }
            configParameter = new ConfigParameter(ParameterMaxCachedMetrics, "Max number of cached test feeder metrics.", MaxCachedMetricLimits);
            configParameter.OnSetValue += (sender, args) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(configParameter);
        }

        public static FeederTestJob<T> Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockTest)
            {
                // A second Init throws instead of replacing the instance already registered with
                // the monitor.
                if (_instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
                _instance = new FeederTestJob<T>(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        /// <summary>
        /// The URLs of a bulk test's URL file: one per line, trimmed, blank lines dropped.
        /// </summary>
        public static List<string> ParseBulkUrlsFile(string urls)
        {
            // Null or empty input gives null, not an empty list. Input made only of blank lines
            // gives an empty list.
            if (string.IsNullOrEmpty(urls))
            {
                return null;
            }
            // Splitting on both CR and LF with RemoveEmptyEntries treats CRLF, LF and CR endings
            // alike, and Trim plus the length check drops whitespace-only lines. For example, "a",
            // a blank line and " b " give ["a", "b"].
            return urls.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(url => url.Trim())
                .Where(url => url.Length != 0)
                .ToList();
        }

        /// <summary>The file as stored (the table's bytes): text, UTF-8 unless a byte order mark says otherwise.</summary>
        public static List<string> ParseBulkUrlsFile(byte[] urls) => urls == null ? null : ParseBulkUrlsFile(new System.IO.StreamReader(new System.IO.MemoryStream(urls)).ReadToEnd());

        /// <summary>
        /// True when the test is fed, active and runs a BGP monitor.
        /// </summary>
        public bool IsBgpPullTestActive(long testId)
        {
            T test = this[testId];
            // A null entry counts as not active.
            return test != null && test.IsActive && test.IsEnabledForBgp;
        }

        /// <summary>
        /// Runs on the reading side after each feed cycle; utcNowOverride is for unit tests.
        /// </summary>
        public virtual void DoPostWork(DateTime? utcNowOverride)
        {
        }

        public override bool DoWork()
        {
            bool result = base.DoWork();
            // Post work runs only on the reading side, without a database connection. The job that
            // queries the database skips it.
            if (!UseConnection)
            {
                DoPostWork(null);
            }
            return result;
        }

        protected virtual T CreateFeederTest(Test data, TestRequestData requestData)
        {
            // Activator needs T to have public constructors taking (Test, TestRequestData) and
            // (long). The new() constraint guarantees only a parameterless one, so a missing
            // constructor fails at run time. requestData is null for a test without a request row.
            return (T)Activator.CreateInstance(typeof(T), data, requestData);
        }

        protected virtual T CreateFeederTest(long id)
        {
            return (T)Activator.CreateInstance(typeof(T), id);
        }

        protected override void Initialize()
        {
            // The configured values are copied before base.Initialize runs, and each date goes
            // through ChangeDateLimits.Validate first.
            MaxCachedMetrics = _maxCachedMetricsStatic;
            LastDeltaFeedUtc = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
            LastFullFeedUtc = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
            MaxChangeDatePrevUtc = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader((byte)FeederJobDataVersion.Test);
        }

        protected override bool DoWorkReading()
        {
            // This is captured before the read. A read that loads data leaves a different
            // dictionary instance, so reference inequality marks new data; a failed read never
            // sets HasNewData.
            Dictionary<long, T> before = _dictionary;
            bool result = base.DoWorkReading();
            HasNewData = result && !ReferenceEquals(before, _dictionary);
            return result;
        }

        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance))
                return false;
            bool success = base.DoWorkWriting();
            if (success && FeederMachineJob.Instance != null)
                FeederMachineJob.Instance.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            return success;
        }

        protected override void DoWorkWritingQuery()
        {
            bool isDelta = CurrentIsDelta;
            ILogger logger = Log;
            var timer = new LoggerTimer(logger, "(" + (isDelta ? "delta" : "full") + ")");
            var connection = Connection;
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            DateTime utcStartTime = timer.UtcStartTime;
            // The delta window is [MaxChangeDatePrev - backwards buffer, start + future buffer).
            // Example: previous max 10:00:00, backwards buffer 60 s, start 10:05:00, future buffer
            // 30 s give [09:59:00, 10:05:30), so rows near the previous boundary are read again.
            DateTime utcQueryEnd = utcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime maxChangeDatePrevUtcPlusBuffer = MaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
            DateTime utcMaxChangeDate = DateTime.MinValue;
            DateTime utcMaxSecondaryChangeDate = DateTime.MinValue;
            bool isNewDataFound = false;

            // A full feed takes only tests with StatusTypeId 0. A delta takes every changed row,
            // whatever its status.
            IQueryable<Test> query = isDelta
                ? context.Test.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd)
                : context.Test.Where(c => c.StatusTypeId == 0);
            List<Test> tests = query.ToList();
            List<long> testIds = tests.Select(t => t.Id).ToList();
            // Request rows for all fetched tests come back in one query. When a test has several
            // rows, the first returned is kept, since no order is applied; a test with none gets
            // null.
            Dictionary<long, TestRequestData> requestData = context.TestRequestData
                .Where(r => testIds.Contains(r.TestId))
                .AsEnumerable()
                .GroupBy(r => r.TestId)
                .ToDictionary(g => g.Key, g => g.First());
            foreach (Test record in tests)
            {
                isNewDataFound = true;
                requestData.TryGetValue(record.Id, out TestRequestData data);
                Add(CreateFeederTest(record, data));
                if (record.ChangeDate > utcMaxChangeDate)
                    utcMaxChangeDate = record.ChangeDate;
            }

            if (isDelta)
            {
                // Deletions logged in the same window are added as id-only items.
                List<long> deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.Test, connection, logger, ref utcMaxSecondaryChangeDate, true);
                deletedIds?.ForEach(id => Add(CreateFeederTest(id)));
            }

            // A full feed saves its times whenever it produced items. A delta saves them only when
            // at least one changed test row was read, so deletions alone do not advance the saved
            // times.
            if (0 < CountList && (!isDelta || isNewDataFound))
            {
                if (!utcMaxChangeDate.Equals(DateTime.MinValue))
                {
                    // This is capped at the start time, so a future change date cannot move the
                    // next window's start past now. Example: start 10:05 and newest change 10:07
                    // give 10:05.
                    MaxChangeDatePrevUtc = DateTimeUtility.Min(utcStartTime, utcMaxChangeDate);
                    if (_parameters != null) _parameters[ParameterMaxChangeDatePrevUtc].Value = MaxChangeDatePrevUtc;
                }
                // The feed time is stored as the last delta or the last full time, depending on
                // the kind of feed.
                if (_parameters != null) _parameters[isDelta ? ParameterLastDeltaFeedUtc : ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
                timer.Counter = CountList;
            }
            timer.Stop();
        }

        protected override DateTime GetChangeDate(T value)
        {
            return value.ChangeDate;
        }

        protected override object GetMonitorItem(long id)
        {
            return this[id];
        }
    }
}
