/*
 * Keeps an in-memory cache of light custom report templates, keyed by id, fills it from the Hawk
 * database through Entity Framework, and writes it to a compressed feeder file that is sent to
 * partition updater services. Settings live in static fields: AddParameters registers config
 * parameters whose OnSetValue handlers update those fields, and Initialize copies them onto the
 * instance. Init must create the single instance once, and AddParameters must run first so that
 * _parameters is set. On writing, DoWorkWritingQuery either loads rows inside a change-date window
 * (delta) or loads all active rows (full), then attaches non-date keys and fields to each active
 * template. On reading, the latest loaded change date becomes the new resume point.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Resources;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data.Query;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Data;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    /// <summary>
    /// Provides a List object of ReportFeederLightCustomReportTemplate objects for FeederUtility's MonitorQuery.
    /// </summary>
    public class ReportFeederLightCustomReportTemplateJob : DictionaryDeltaFullFeederJob<long, ReportFeederLightCustomReportTemplate>
    {
        /// <summary>
        /// Gets the string name of this class.
        /// </summary>
        public const string ClassName = "ReportFeederLightCustomReportTemplateJob";

        #region Static Variables and Parameters

        /// <summary>
        /// Each parameter name embeds FeederJobType, so this one becomes
        /// "LastDeltaFeedReportLightCustomReportTemplateUtc". The const can be used here even
        /// though it is declared further down.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        /// <summary>
        /// Resolves to "MaxCachedFeederMetricsReportLightCustomReportTemplate". It is the only
        /// parameter that AddParameters registers on the host feeder.
        /// </summary>
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        /// <summary>
        /// This parameter keeps the delta resume point across runs. UpdateMaxChangeDatePrevUtc
        /// writes it, and delta queries start from it, less the backwards buffer.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        /// <summary>
        /// Delta and full run frequencies are registered only when AddParameters is called with
        /// isHost false.
        /// </summary>
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture,
            "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// Gets the cached instance of the singleton.
        /// </summary>
        public static ReportFeederLightCustomReportTemplateJob Instance
        {
            // Stays null until Init succeeds.
            get { return _instance; }
        }

        #endregion

        #region Member Structures/Variables

        /// <summary>
        /// The .gz name matches the IsCompressed flag set in the constructor.
        /// </summary>
        private const string FeederFileName = "report_feeder_light_custom_report_template.dat.gz";
        /// <summary>
        /// Feeds every parameter name and description above, and the monitor description.
        /// </summary>
        private const string FeederJobType = "ReportLightCustomReportTemplate";

        /// <summary>
        /// These statics start at the limit defaults and follow their config parameters through
        /// OnSetValue handlers. The instance sees a change only when Initialize copies the statics
        /// again.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        /// <summary>
        /// Set by AddParameters. UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index into it by
        /// name, so it must hold the date parameters, which are added only when isHost is false.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
        /// <summary>
        /// The three date statics stay DateTime.MinValue until a parameter sets them. Initialize
        /// passes each one through ChangeDateLimits.Validate.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        private static ReportFeederLightCustomReportTemplateJob _instance;
        /// <summary>
        /// Taken from FeederMachineJob.Instance in Initialize. DoWorkWriting checks it for null
        /// before sending files.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        /// <summary>
        /// Makes the null check and the creation in Init one atomic step across threads.
        /// </summary>
        private static object _lockTest = new object();

        #endregion Member Structures/Variables

        /// <summary>
        /// Gets the name of this monitor.
        /// </summary>
        public override string MonitorName { get { return "report-light-custom-report-template"; } }

        /// <summary>
        /// Gets the description of this monitor.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                // Both {0} placeholders become FeederJobType.
                return string.Format(CultureInfo.InvariantCulture,
                    "Displays either the {0} totals or a specific {0}'s detailed information " +
                    " via the parameter 'id', provided that the process is not a feeder process.\n" +
                    "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', " +
                    "provided the class type possesses an 'IName' interface.\n" +
                    "Use the format parameter 'fmt' to return the matched results in another format " +
                    "besides HTML, such as: json, csv, binary, binarygzip", FeederJobType);
            }
        }

        /// <summary>
        /// Creates the job with a compressed feeder file.
        /// </summary>
        /// <param name="useConnection">Whether or not to create a database connection.</param>
        /// <param name="useConnectionWithDictionary">Whether or not to create a database connection with
        /// the ability to filter calls by a dictionary.</param>
        protected ReportFeederLightCustomReportTemplateJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Marks the feeder file as compressed, matching the .gz file name.
            IsCompressed = true;
        }

        /// <summary>
        /// Add configuration parameters to the specified parameters collection.
        /// </summary>
        /// <param name="parameters">The parameters collection to add to.</param>
        /// <param name="isHost">specifies this is the host-feeder</param>
        public static new void AddParameters(ConfigParameterContainer parameters,
            bool isHost = true)
        {
            // Stored before any parameter is added, so the later update methods can find the
            // container.
            _parameters = parameters;

            var parameter = default(ConfigParameter);

            // The host registers only max-cached-metrics. Run frequencies and the three feed dates
            // exist only on a non-host feeder.
            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
                    RunFreqSecDeltaLimits);
                // Each handler reads the new value back from the sender parameter into the
                // matching static.
                parameter.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
                    RunFreqSecFullLimits);
                parameter.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                // The three date parameters default to DateTime.MinValue and use the Date input
                // type.
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.Date);
                parameter.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.Date);
                parameter.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.Date);
                parameter.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);
            }

            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
                FeederJob.MaxCachedMetricLimits);
            parameter.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);
        }

        /// <summary>
        /// Instantiates the singleton instance, and specifies which database connection to use.
        /// </summary>
        /// <returns>Returns the static singleton instance of this class.</returns>
        public static ReportFeederLightCustomReportTemplateJob Init()
        {
            // Asks for both a plain connection and a dictionary-filtered connection.
            return Init(true, true);
        }

        /// <summary>
        /// Instantiates the singleton instance, and specifies which database connection to use.
        /// </summary>
        /// <param name="useConnection">Whether or not to create a database connection.</param>
        /// <returns>Returns the static singleton instance of this class.</returns>
        public static ReportFeederLightCustomReportTemplateJob Init(bool useConnection)
        {
            // Uses the same flag for both connection kinds.
            return Init(useConnection, useConnection);
        }

        /// <summary>
        /// Instantiates the singleton instance, and specifies which database connection to use.
        /// </summary>
        /// <param name="useConnection">Whether or not to create a database connection.</param>
        /// <param name="useConnectionWithDictionary">Whether or not to create a database connection with
        /// the ability to filter calls by a dictionary.</param>
        /// <returns>Returns the static singleton instance of this class.</returns>
        public static ReportFeederLightCustomReportTemplateJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // A second call throws SingletonAlreadyInitializedException instead of returning the
            // existing instance. Callers should read Instance after the first Init.
            lock (_lockTest)
            {
                if (null == _instance)
                {
                    _instance = new ReportFeederLightCustomReportTemplateJob(useConnection, useConnectionWithDictionary);
                    // Registers the new job with MonitorQuerySingleton so its cache can be queried
                    // through the monitor.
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
        /// Initialize any values before execution.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            // The validated dates are written back to the statics, so the corrected values remain
            // for later runs.
            _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
            _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
            _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

            LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
            LastFullFeedUtc = _lastFullFeedUtcStatic;
            MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
            RunFreqSecDelta = _runFreqSecDeltaStatic;
            RunFreqSecFull = _runFreqSecFullStatic;

            // Cached before base.Initialize so the writing path can validate and send through it.
            _feederMachineJob = FeederMachineJob.Instance;

            // Called last so the base sees the instance properties already filled from the
            // statics.
            base.Initialize();
        }

        /// <summary>
        /// Defines and creates a new header binary-I/O object for file data.
        /// </summary>
        /// <returns>The created header.</returns>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(7);
        }

        /// <summary>
        /// Executes the logic inside the delegate block.
        /// </summary>
        /// <returns>Whether or not work was done.</returns>
        protected override bool DoWorkReading()
        {
            // The current resume point is captured before the base reads the file, so it acts as
            // the floor of the new maximum.
            var timer = new LoggerTimer(Log);
            var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            // The base read runs first, so the scan below sees the freshly loaded dictionary.
            var b = base.DoWorkReading();

            // The dictionary is read under its lock, and the loop keeps the largest ChangeDate.
            // With a prior value of 10:00 and items at 09:30 and 10:15, the result is 10:15. The
            // value never moves backward.
            lock (_lockDictionary)
            {
                timer.Counter = CountDictionary;

                // An empty dictionary leaves the captured resume point unchanged.
                if (0 < timer.Counter)
                {
                    foreach (var kvp in _dictionary)
                    {
                        var r = kvp.Value;
                        var cd = r.ChangeDate;

                        if (cd > maxChangeDatePrevUtc)
                            maxChangeDatePrevUtc = cd;
                    }
                }
            }

            // Set outside the lock, once the scan has finished.
            MaxChangeDatePrevUtc = maxChangeDatePrevUtc;
            timer.Stop();
            return b;
        }

        /// <summary>
        /// Executes the logic inside the delegate block.
        /// </summary>
        /// <returns>Whether or not work was done.</returns>
        protected override bool DoWorkWriting()
        {
            // If validation fails, the job reports no work and writes nothing.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            var b = base.DoWorkWriting();

            if (b && null != _feederMachineJob)
            {
                // Runs only after a successful write and only when a machine job is available. The
                // written file goes to partition updater services.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            }

            return b;
        }

        /// <summary>
        /// Fills the list from the database for one feed run. A delta selects rows whose ChangeDate
        /// falls in [MaxChangeDatePrevUtc − backwards buffer, run start + future buffer), then adds
        /// deleted ids. A full feed selects every active row. The resume point and the last-feed
        /// time advance only when child objects are queried.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var currentIsDelta = CurrentIsDelta;

            var l = Log;
            var timer = new LoggerTimer(l, "(" + (currentIsDelta ? "delta" : "full") + ")");

            var lightCustomReportTemplate = (ReportFeederLightCustomReportTemplate)null;

            var conn = Connection;

            var context = FeederUtilityEF.GetHawkDataContextEF(conn, 300);
            var tableQuery = context.LightCustomReportTemplate;
            var query = (IQueryable<LightCustomReportTemplate>)null;

            // The upper bound is exclusive. For example, a run starting at 10:05:00 with a future
            // buffer of 0 seconds stops at 10:05:00.
            var utcQueryEnd = timer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);

            var maxChangeDate = DateTime.MinValue;

            var maxPrevChangeDatePrevUtcPlusBuffer = MaxChangeDatePrevUtc;

            var deletedBeyondBufferDateRetVal = DateTime.MinValue;
            var deletedIds = (List<long>)null;
            var hasDeltaRows = false;

            // The lower bound moves back from the previous resume point so rows near it are read
            // again. A resume point of 10:00:00 with a 60-second buffer starts at 09:59:00.
            var maxChangeDatePrevUtcPlusBuffer = maxPrevChangeDatePrevUtcPlusBuffer.AddSeconds(-DeltaFeedBackwardsBufferSec);

            // for delta feed - only get the newer changes from the last updated date
            if (currentIsDelta)
            {
                // Half-open window: a row at exactly the lower bound is included, and a row at
                // utcQueryEnd is not.
                query = tableQuery
                    .Where(c => (c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer) &&
                        (c.ChangeDate < utcQueryEnd));
            }
            // for a full feed - only get data that is active (doesn't query by ChangeDate range)
            else
            {
                // A full feed ignores ChangeDate and takes only rows whose status is Active.
                query = tableQuery
                    .Where(c => (c.StatusTypeId == (int)LightCustomReportTemplateStatusType.Active));
            }

            // get the data first for the query
            foreach (var row in query)
            {
                // Records that the delta matched at least one real row. Deleted ids alone do not
                // set this flag.
                if (currentIsDelta)
                {
                    hasDeltaRows = true;
                }

                lightCustomReportTemplate = new ReportFeederLightCustomReportTemplate(row);
                Add(lightCustomReportTemplate);

                // The maximum comes only from queried rows, so deletions never move the resume
                // point.
                if (row.ChangeDate > maxChangeDate)
                    maxChangeDate = row.ChangeDate;
            }

            if (currentIsDelta)
            {
                // Deleted object ids are fetched from the change log for the same window as the
                // row query.
                deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer, utcQueryEnd,
                    AvailableObjectType.LightCustomReportTemplate,
                    conn, l, ref deletedBeyondBufferDateRetVal, true);

                // add any missing entries in the list not inside this new delta
                if (null != deletedIds)
                {
                    foreach (var id in deletedIds)
                    {
                        // Each deleted id is added as an entry built from the id alone, so the
                        // delta also carries removals.
                        lightCustomReportTemplate = new ReportFeederLightCustomReportTemplate(id);
                        Add(lightCustomReportTemplate);
                    }
                }
            }

            // query child objects using parent's id
            if (0 < CountList && (!currentIsDelta | hasDeltaRows))
            {
                // Child data is queried when the list is non-empty and the feed is full, or when a
                // delta found real rows. After that, MaxChangeDatePrevUtc becomes the earlier of
                // the run start and the newest row date (run start 10:05 and row 10:06 give
                // 10:05), and the last-feed time is recorded.
                DoQueryLightCustomReportTemplateNonDateKeys();
                DoQueryLightCustomReportTemplateFields();

                // update for the next feed iteration
                if (!maxChangeDate.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, maxChangeDate));

                // Update the [last feed time] parameter to now
                UpdateLastFeedUtc(currentIsDelta);

                // The timer logs the list size only when the child queries ran.
                timer.Counter = CountList;
            }

            timer.Stop();
        }

        /// <summary>
        /// Returns the change-date string value for the specified value.
        /// </summary>
        /// <param name="value">The value to retrieve the change date for.</param>
        /// <returns>The change date parsed from the value.</returns>
        protected override DateTime GetChangeDate(ReportFeederLightCustomReportTemplate value)
        {
            // Lets the base class read each value's change date.
            return value.ChangeDate;
        }

        /// <summary>
        /// Returns the most recent item written to the cache.
        /// </summary>
        /// <param name="id">The item ID if available.</param>
        /// <returns>The item that was written last to the cache.</returns>
        protected override object GetMonitorItem(long id)
        {
            // Looks up the cached item by its id through the class indexer.
            return this[id];
        }

        /// <summary>
        /// For each active template in _list, loads its non-date key rows, keeps those with a
        /// positive FilterTypeId, and sorts the keys.
        /// </summary>
        private void DoQueryLightCustomReportTemplateNonDateKeys()
        {
            var timer = new LoggerTimer(Log);
            long lightCustomReportTemplateId = 0;

            // The count is read once before the loop, so only the entries present now are visited.
            var listCount = _list.Count;
            var i = 0;

            var lightCustomReportTemplate = (ReportFeederLightCustomReportTemplate)null;

            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var tableQuery = context.LightCustomReportTemplateNonDateKey;
            // The lambda captures the local lightCustomReportTemplateId. The query is translated
            // again each time it is enumerated, so setting the local before each foreach points
            // the query at that template.
            var query = tableQuery.Where(c => (c.TemplateId == lightCustomReportTemplateId));

            while (i < listCount)
            {
                lightCustomReportTemplate = _list[i++];

                // Inactive entries get no child rows.
                if (!lightCustomReportTemplate.IsActive)
                    continue;

                lightCustomReportTemplateId = lightCustomReportTemplate.Id;

                foreach (var row in query)
                {
                    var filterTypeId = row.FilterTypeId;
                    
                    // Rows with FilterTypeId zero or below are skipped. The counter counts only
                    // rows that AddNonDateKey accepts.
                    if (0 < filterTypeId && lightCustomReportTemplate.AddNonDateKey(row))
                        timer.Counter++;
                }

                // Sorting is skipped for zero or one key.
                if (1 < lightCustomReportTemplate.CountNonDateKeys)
                    lightCustomReportTemplate.ListNonDateKeys.Sort();
            }

            timer.Stop();
        }

        /// <summary>
        /// Same per-template pattern as the non-date keys, but for field rows and with no
        /// filter-type check. Each accepted AddField raises the counter.
        /// </summary>
        private void DoQueryLightCustomReportTemplateFields()
        {
            var timer = new LoggerTimer(Log);
            long lightCustomReportTemplateId = 0;

            var listCount = _list.Count;
            var i = 0;

            var lightCustomReportTemplate = (ReportFeederLightCustomReportTemplate)null;

            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var tableQuery = context.LightCustomReportTemplateField;
            // The captured id is reassigned for each template below, so enumerating query again
            // targets the next template.
            var query = tableQuery.Where(c => (c.TemplateId == lightCustomReportTemplateId));

            while (i < listCount)
            {
                lightCustomReportTemplate = _list[i++];

                if (!lightCustomReportTemplate.IsActive)
                    continue;

                lightCustomReportTemplateId = lightCustomReportTemplate.Id;

                foreach (var row in query)
                {
                    if (lightCustomReportTemplate.AddField(row))
                        timer.Counter++;
                }

                // Fields are sorted only when there are two or more.
                if (1 < lightCustomReportTemplate.CountFields)
                    lightCustomReportTemplate.ListFields.Sort();
            }

            timer.Stop();
        }

        /// <summary>
        /// Writes CurrentFeedTimeUtc into the delta or full parameter, depending on the kind of run
        /// that just finished.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Updates the live instance value and the stored parameter together, so the next delta run
        /// resumes from this value.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

    }
}
