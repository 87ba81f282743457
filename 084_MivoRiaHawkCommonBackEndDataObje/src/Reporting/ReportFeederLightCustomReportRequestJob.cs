using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    /// <summary>
    /// Represents the feeder job of report-feeder-light-custom-report-request objects.
    /// </summary>
    public class ReportFeederLightCustomReportRequestJob : DictionaryDeltaFullFeederJob<long, ReportFeederLightCustomReportRequestBase>
    {
        #region Fields (Public)

        /// <summary>The class name</summary>
        public const string ClassName = "ReportFeederLightCustomReportRequestJob";

        /// <summary>Specifies the min-#-of-light-custom-files to keep around after retention has been evaluated.</summary>
        public const int MinCustomLightFilesToKeep = 10;

        #endregion

        #region Fields (Private)

        /// <summary>
        /// Suffix used to build the per-job config parameter names below. Changing it renames those
        /// stored settings.
        /// </summary>
        private const string FeederJobType = "ReportLightCustomReportRequest";

        private const string ParameterCustomReportGenerationRunFreqSec = "ReportLightCustomReportRequestGenerationRunFreqSec";

        private static readonly string ParameterCustomReportGenerationRunFreqSecDescription = $"Specifies the frequency in seconds that the '{nameof(ReportFeederLightCustomReportRequestJob)}' should wait between generating reports automatically for Sonar-Groups and Divisions.";

        /// <summary>
        /// Limits in (default, min, max) order, as the DefaultInt usage implies, for example a
        /// default of 3600 seconds.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterCustomReportGenerationRunFreqSecLimits = new ConfigParameterIntegerLimits(3600, 600, 86400);

        private static readonly string ParameterLastDeltaFeedUtc = $"LastDeltaFeed{FeederJobType}Utc";

        private static readonly string ParameterLastDeltaFeedUtcDescription = $"Specifies the most recent time (utc) in which the delta feed ran for the '{FeederJobType}' job.";

        private static readonly string ParameterLastFullFeedUtc = $"LastFullFeed{FeederJobType}Utc";

        private static readonly string ParameterLastFullFeedUtcDescription = $"Specifies the most recent time (utc) in which the full feed ran for the '{FeederJobType}' job.";

        private static readonly string ParameterMaxCachedMetrics = $"MaxCachedFeederMetrics{FeederJobType}";

        private static readonly string ParameterMaxCachedMetricsDescription = $"Specifies the max-#-of-cached {FeederJobType} feeder-metric items.";

        private static readonly string ParameterMaxChangeDatePrevUtc = $"MaxChangeDatePrev{FeederJobType}Utc";

        private static readonly string ParameterMaxChangeDatePrevUtcDescription = $"Specifies the maximum previous change-date (utc) of the data held by the last '{FeederJobType}' job run, which is used for delta-feeds to resume from the last time processing occurred.";

        private static readonly string ParameterRunFreqSecDelta = $"RunFreqSecDelta{FeederJobType}";

        private static readonly string ParameterRunFreqSecDeltaDescription = $"Specifies the frequency for running the delta feed for the {FeederJobType}.";

        private static readonly string ParameterRunFreqSecFull = $"RunFreqSecFull{FeederJobType}";

        private static readonly string ParameterRunFreqSecFullDescription = $"Specifies the frequency for running the full feed for the {FeederJobType}.";

        private static readonly string ParameterMaxInactiveChangeDateAgeInDays = $"{FeederJobType}MaxInactiveChangeDateAgeInDays";

        private const string ParameterMaxInactiveChangeDateAgeInDaysDescription = "Specifies the max-#-of-days old to keep inactive light-custom-report-requests cached, based on the max-#-of-days that have elapsed since the object's last change-date.";

        private static readonly ConfigParameterIntegerLimits ParameterMaxInactiveChangeDateAgeInDaysLimits = new ConfigParameterIntegerLimits(365, 30, 750);

        private const string ParameterMaxDaysToReprocessDataView = "MaxDaysToReprocessSyntheticDataView";

        private const string ParameterMaxDaysToReprocessDataViewDescription = "Specifies the maximum number of days that a custom report with the data view flag can be reprocessed.";

        private static readonly ConfigParameterIntegerLimits ParameterMaxDaysToReprocessDataViewLimits = new ConfigParameterIntegerLimits(180, 7, 1100);

        private const string ParameterMaxHoursOldToSetDataViewCheckpoint = "MaxHoursOldToSetDataViewCheckpoint";

        /// <summary>
        /// Per this description, 24 hours are added to the configured value and the result is
        /// truncated to the start of the UTC day where the value is consumed.
        /// </summary>
        private const string ParameterMaxHoursOldToSetDataViewCheckpointDescription = "Specifies the maximum hours old to set the checkpoint for a new data-view custom-report.\r\nThis should match the MR cache hours ('MostRecentReportDataMaxIntervalsHighPriority') setting for Orchestra, therefore if the value in Orchestra ever changes, so should this value as well.\r\nWe will automatically tack on an additional 24 hours to this value to make sure we get at least this amount of historical data produced, since the MR cache is a minimum (and thus sometimes we do have up to 24 hours more than that amount), and truncate it to the start of the UTC date therein.";

        private static readonly ConfigParameterIntegerLimits ParameterMaxHoursOldToSetDataViewCheckpointLimits = new ConfigParameterIntegerLimits(240, 120, 720);

        private const string FeederFileName = "report_feeder_light_custom_report_request.dat.gz";

        private const string MonitorParameterParentReportRequestId = "pid";

        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;

        private static int _maxDaysToReprocessDataView = ParameterMaxDaysToReprocessDataViewLimits.DefaultInt;

        private static int _maxInactiveChangeDateAgeInDays = ParameterMaxInactiveChangeDateAgeInDaysLimits.DefaultInt;

        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;

        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        private static object _lockTest = new object();

        private static ConfigParameterContainer _parameters;

        private static DateTime _lastDeltaFeedUtcStatic;

        private static DateTime _lastFullFeedUtcStatic;

        private static DateTime _maxChangeDatePrevUtcStatic;

        private static ReportFeederLightCustomReportRequestJob _instance;

        private bool _allowInactiveRequests;

        private bool _ignoreRunOnceCompleted;

        private DateTime _lastCustomReportGenerationTimestamp;

        private Dictionary<long, (TimeSpan?, ReportFeederLightCustomReportRequestBase)[]> _dictionaryNestedReports;

        private FeederMachineJob _feederMachineJob = null;

        private TimeSpan _spanMaxInactiveChangeDateAgeInDays;

        private Dictionary<long, long> _cacheSonarGroupToBillingReport;
        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportFeederLightCustomReportRequestJob"/> class.
        /// </summary>
        /// <param name="useConnection">if set to <c>true</c> [use connection].</param>
        /// <param name="useConnectionWithDictionary">if set to <c>true</c> [use connection with dictionary].</param>
        protected ReportFeederLightCustomReportRequestJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;

            // Captured once at construction, so a later change to the configured age does not
            // affect an instance that already exists.
            _spanMaxInactiveChangeDateAgeInDays = new TimeSpan(_maxInactiveChangeDateAgeInDays, 0, 0, 0);
        }

        #endregion

        #region Properties (Public)

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static ReportFeederLightCustomReportRequestJob Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>Gets or sets the current 'ReportLightCustomReportRequestGenerationRunFreqSec' value.</summary>
        public static int CustomReportGenerationRunFreqSec { get; set; } = ParameterCustomReportGenerationRunFreqSecLimits.DefaultInt;

        /// <summary>Specifies whether or not the light-custom-report-requests should contain inactive requests. Defaults to false, where only active light-custom-report-requests are used.</summary>
        /// <value>
        ///   <c>true</c> if [allow inactive objects]; otherwise, <c>false</c>.</value>
        public bool AllowInactiveRequests
        {
            get
            {
                return _allowInactiveRequests;
            }
            set
            {
                _allowInactiveRequests = value;
            }
        }

        /// <summary>Specifies whether or not to ignore the LastGenerationTypeId value for processing 'Once' type reports that already were generated before a restart/crash occurred.</summary>
        public bool IgnoreRunOnceCompleted
        {
            get
            {
                return _ignoreRunOnceCompleted;
            }
            set
            {
                _ignoreRunOnceCompleted = value;
            }
        }

        /// <summary>Gets or sets the maximum hours old to set the checkpoint for a new data-view custom-report.</summary>
        /// <remarks>This should match the MR cache hours ('MostRecentReportDataMaxIntervalsHighPriority') setting for Orchestra,
        ///          therefore if the value in Orchestra ever changes, so should this value as well.
        ///          We will automatically tack on an additional 24 hours to this value to make sure we get at least this amount of historical data produced,
        ///          since the MR cache is a minimum (and thus sometimes we do have up to 24 hours more than that amount), and truncate it to the start of the UTC date therein.
        /// </remarks>
        public static int MaxHoursOldToSetDataViewCheckpoint { get; set; } = ParameterMaxHoursOldToSetDataViewCheckpointLimits.DefaultInt;

        /// <summary>Gets the max days to reprocess data view.</summary>
        public static int MaxDaysToReprocessDataView { get { return _maxDaysToReprocessDataView; } }

        #endregion

        #region Properties (Public Override)

        /// <summary>
        /// Return a description of the query parameters that are supported for this method.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive," +
                    " regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip\nFurthermore, you can also search by parent report via the 'pid' parameter.", FeederJobType);
            }
        }

        /// <summary>Gets the monitor name.</summary>
        public override string MonitorName => "report-light-custom-report-request";

        #endregion

        #region Methods (Public)

        /// <summary>Adds the parameters.</summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="isHost">if set to<see langword="true" /> [is host].</param>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // The container is kept so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write
            // values back. Those methods need AddParameters to have run with isHost false, since
            // only then are those parameters added.
            _parameters = parameters;

            ConfigParameter param;
            // Feed timing and state parameters are registered only for non-host processes. Both
            // kinds of process register the cached-metrics and reprocess-days settings.
            if (!isHost)
            {
                parameters.Add(new IntConfigParameter(ParameterCustomReportGenerationRunFreqSec, ParameterCustomReportGenerationRunFreqSecDescription, ParameterCustomReportGenerationRunFreqSecLimits, (int x) => CustomReportGenerationRunFreqSec = x));

                param = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits);
                param.OnSetValue += (object sender, EventArgs e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(param);

                param = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
                param.OnSetValue += (object sender, EventArgs e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(param);

                param = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                param.OnSetValue += (object sender, EventArgs e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(param);

                param = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                param.OnSetValue += (object sender, EventArgs e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(param);

                param = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                param.OnSetValue += (object sender, EventArgs e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(param);

                parameters.Add(new IntConfigParameter(ParameterMaxInactiveChangeDateAgeInDays, ParameterMaxInactiveChangeDateAgeInDaysDescription, ParameterMaxInactiveChangeDateAgeInDaysLimits, x => _maxInactiveChangeDateAgeInDays = x));

                parameters.Add(new IntConfigParameter(ParameterMaxHoursOldToSetDataViewCheckpoint, ParameterMaxHoursOldToSetDataViewCheckpointDescription, ParameterMaxHoursOldToSetDataViewCheckpointLimits, (int x) => MaxHoursOldToSetDataViewCheckpoint = x));
            }

            param = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
            param.OnSetValue += (object sender, EventArgs e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(param);

            param = new ConfigParameter(ParameterMaxDaysToReprocessDataView, ParameterMaxDaysToReprocessDataViewDescription, ParameterMaxDaysToReprocessDataViewLimits);
            param.OnSetValue += (object sender, EventArgs e) => { _maxDaysToReprocessDataView = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(param);
        }
        #endregion

        #region Methods (Public Static)

        /// <summary>Created an instance of the <see cref="Instance"/> and keeps a database connection alive.</summary>
        /// <returns>The instance.</returns>
        /// <exception cref="SingletonAlreadyInitializedException"></exception>
        public static ReportFeederLightCustomReportRequestJob Init()
        {
            return Init(true, true);
        }

        /// <summary>Created an instance of the <see cref="Instance" /> and specifies whether or not to maintain a database connection.</summary>
        /// <param name="useConnection">if set to <see langword="true" /> [use connection].</param>
        /// <returns>The instance.</returns>
        /// <exception cref="SingletonAlreadyInitializedException"></exception>
        public static ReportFeederLightCustomReportRequestJob Init(bool useConnection)
        {
            return Init(useConnection, useConnection);
        }

        /// <summary>Created an instance of the <see cref="Instance" /> and specifies whether or not to maintain a database connection.</summary>
        /// <param name="useConnection">if set to <see langword="true" /> [use connection].</param>
        /// <param name="useConnectionWithDictionary">if set to <see langword="true" /> [use connection with dictionary].</param>
        /// <returns>The instance.</returns>
        /// <exception cref="SingletonAlreadyInitializedException"></exception>
        public static ReportFeederLightCustomReportRequestJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // Only one instance may exist. A second Init call throws instead of replacing the
            // instance that is already registered with the monitor.
            lock (_lockTest)
            {
                if (_instance == null)
                {
                    _instance = new ReportFeederLightCustomReportRequestJob(useConnection, useConnectionWithDictionary);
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
        #region Methods (Private Static)
        /// <summary>
        /// Picks the later of the default checkpoint and now minus the parent's retention-override
        /// days, so an override can only shorten history. For example, with a default of 180 days
        /// ago and an override of 30, the result is 30 days ago.
        /// </summary>
        private static DateTime GetCheckpointToUse(DateTime checkpointDefault, DateTime utcNowDate, LightCustomReportRequest parentRequest)
        {
            DateTime minCheckPoint = checkpointDefault;
            if (parentRequest.RetentionDaysOverride.HasValue)
            {
                DateTime retentionDaysOverride = utcNowDate.AddDays(-parentRequest.RetentionDaysOverride.Value);
                if (retentionDaysOverride > minCheckPoint)
                    minCheckPoint = retentionDaysOverride;
            }
            return minCheckPoint;
        }

        /// <summary>
        /// Copies the system-level settings onto the request, mutating and returning the same
        /// instance. A null system-level request returns the request untouched.
        /// </summary>
        private static LightCustomReportRequest ResolveInheritance(LightCustomReportRequest request, LightCustomReportRequest systemLevelRequest)
        {
            if (systemLevelRequest == null)
                return request;

            request.ApdexThresholdOverride = systemLevelRequest.ApdexThresholdOverride;
            request.CacheHours = systemLevelRequest.CacheHours;
            request.DateAggregationTypeId = systemLevelRequest.DateAggregationTypeId;
            request.EmailContent = systemLevelRequest.EmailContent;
            request.FilterDayOfWeekBitFlags = systemLevelRequest.FilterDayOfWeekBitFlags;
            request.FilterHourOfDayBitFlags = systemLevelRequest.FilterHourOfDayBitFlags;
            request.IntervalTypeId = systemLevelRequest.IntervalTypeId;
            request.LookbackIntervalMaxAmount = systemLevelRequest.LookbackIntervalMaxAmount;
            request.RequestBitFlags = systemLevelRequest.RequestBitFlags;
            request.TemplateId = systemLevelRequest.TemplateId;
            request.TopErrors = systemLevelRequest.TopErrors;
            request.TrimTimingFieldIndex = systemLevelRequest.TrimTimingFieldIndex;
            request.TrimTimingMax = systemLevelRequest.TrimTimingMax;
            request.TrimTimingMin = systemLevelRequest.TrimTimingMin;
            request.ObjectTypeId = systemLevelRequest.ObjectTypeId;
            request.RetentionDaysOverride = systemLevelRequest.RetentionDaysOverride;
            request.DelayMinutes = systemLevelRequest.DelayMinutes;

            // When no test ids are set, the division id (as a string) stands in as the only
            // denormalized test id.
            if (string.IsNullOrEmpty(request.DenormalizedTestIds))
                request.DenormalizedTestIds = request.DivisionId.ToString();

            return request;
        }
        #endregion
        #region Methods (Protected Override)

        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            var sb = new HtmlWriter(2048);
            sb.Append(base.GetMonitorContentKeyValueRecords(format));
            sb.TableKeyValueRecord("Allow-Inactive-Requests", _allowInactiveRequests);
            sb.TableKeyValueRecord("Ignore-Run-Once-Completed", _ignoreRunOnceCompleted);
            return sb.ToString();
        }

        /// <summary>Return a search result with rows from the data in the monitor query object dependent on the specified list of parameters.</summary>
        /// <param name="format">The format of the output.</param>
        /// <param name="parameters">KeyValue pairs of parameters and their values that are passed in from the query string.</param>
        /// <param name="extraTitleInfo">A string that will appear to the right of the object.monitor-name in the title for this monitoring request.</param>
        /// <returns>A html string that represents a table filled with rows of object values.</returns>
        public override string GetMonitorContentWithParameters(MonitorFormat format, IDictionary<string, string> parameters, ref string extraTitleInfo)
        {
            // The parent-id filter only applies when the process holds the dictionary: either no
            // connection, or a connection together with the dictionary. An id of zero or one that
            // fails to parse falls back to the base content.
            long parentReportRequestId = 0;
            bool useDefaultContent = true;
            if (!UseConnection || UseConnectionWithDictionary)
                if (parameters != null && parameters.TryGetValue(MonitorParameterParentReportRequestId, out string rawParentReportRequestId) && long.TryParse(rawParentReportRequestId, out parentReportRequestId))
                    useDefaultContent = parentReportRequestId == 0;

            if (useDefaultContent)
                return base.GetMonitorContentWithParameters(format, parameters, ref extraTitleInfo);

            extraTitleInfo = $"parent:{parentReportRequestId}";

            var sb = new HtmlWriter();
            var rows = new List<ReportFeederLightCustomReportRequestBase>();

            // Rows are copied under the lock so that rendering happens without holding it.
            lock (_lockDictionary)
            {
                foreach (var item in _dictionary.Values)
                {
                    if (item.ParentReportRequestId == parentReportRequestId)
                        rows.Add(item);
                }
            }

            sb.Append(GetMonitorContent(format, rows));
            return sb.ToString();
        }

        /// <summary>Sets the dictionary directly for unit-testing without a connection to the database.</summary>
        /// <param name="dictionary">The dictionary.</param>
        public override void SetDictionaryForUnitTest(Dictionary<long, ReportFeederLightCustomReportRequestBase> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            // Rebuilds the derived lookups so that unit tests see the same nesting and billing
            // maps as a file read would give.
            DoWorkReadingProcessRecords();
        }

        /// <summary>
        /// Returns the ascending-span ordering of sibling data-view reports that share one
        /// (division, group, template) key, or null when the id has no nesting entry. The same
        /// array instance is stored under every sibling's id, so filling and sorting it here once
        /// serves all of them.
        /// </summary>
        public (TimeSpan?, ReportFeederLightCustomReportRequestBase)[] GetNestedReports(long requestId, Func<AvailableDateAggregationType, TimeSpan> spanFunc)
        {
            // Read the field once into a local so a rebuild swapping in a new dictionary mid-call
            // cannot mix old and new data.
            var cacheNestedReports = _dictionaryNestedReports;
            if (!(cacheNestedReports?.TryGetValue(requestId, out (TimeSpan?, ReportFeederLightCustomReportRequestBase)[] childTuples) ?? false))
                return null;

            int childTuplesCount = childTuples?.Length ?? 0;
            // Arrays are only stored with two or more entries, so a shorter array is returned as
            // is.
            if (childTuplesCount >= 2)
            {
                //if we have nested reports, and the first TimeSpan is NULL, we have never retrieved the values,
                //so this is the first time execution has come across them
                //therefore we need to retrieve the values and sort everything by ascending date aggregation span for reporting execution order
                if (!childTuples[0].Item1.HasValue)
                {
                    // Spans are filled from spanFunc on first use because the rebuild has no span
                    // function and stores null spans.
                    for (int i = 0; i < childTuplesCount; i++)
                    {
                        var nestedReport = childTuples[i].Item2;
                        childTuples[i].Item1 = spanFunc(nestedReport.DateAggregationType);
                    }
                    // The array is sorted in place by span, shortest first. Equal spans fall back
                    // to the higher Id first, because the comparison is reversed (y against x).
                    Array.Sort(childTuples, (x, y) =>
                    {
                        var result = x.Item1.GetValueOrDefault().CompareTo(y.Item1.GetValueOrDefault());
                        if (result == 0)
                            result = y.Item2.Id.CompareTo(x.Item2.Id);
                        return result;
                    });
                }
            }
            return childTuples;
        }
        #endregion
        #region Methods (Protected Override)

        /// <summary>Initializes this instance.</summary>
        protected override void Initialize()
        {
            // Copies the statics set by config callbacks into the instance before base
            // initialization, which may depend on them.
            MaxCachedMetrics = _maxCachedMetricsStatic;

            //data has a lower bound of zero since some of these are set as 'default'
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

        /// <summary>When overridden in a derived class, this method creates the default binary header for this set of serialized data.</summary>
        /// <returns>A BinaryReaderWriter object that contains the default binary header for this set of serialized data.</returns>
        protected override IBinaryReaderWriter CreateHeader()
        {
            // Header version for the feed file. Readers and writers have to agree on it.
            return new DeltaFullFeederFileHeader(12);
        }

        /// <summary>When overridden in a derived class, this method reads objects from a file when instructed to.</summary>
        /// <returns>True when reading was successfully performed, false otherwise.</returns>
        protected override bool DoWorkReading()
        {
            var timer = new LoggerTimer(Log, null);

            bool success = base.DoWorkReading();

            // Runs even when the base read fails, so the lookups always match whatever the
            // dictionary now holds.
            DoWorkReadingProcessRecords();

            timer.Counter = CountDictionary;
            timer.Stop();

            return success;
        }

        /// <summary>
        /// Rebuilds the derived lookups from the current dictionary: the group-to-billing-report
        /// map, the nested data-view groups, and the highest change date seen. New collections are
        /// built and then assigned, so readers holding the old references keep a consistent
        /// snapshot.
        /// </summary>
        private void DoWorkReadingProcessRecords()
        {
            // Starts from the stored value so the maximum never moves backwards. An empty
            // dictionary leaves it unchanged.
            var maximumChangeDatePreviousUtc = MaxChangeDatePrevUtc;

            Dictionary<(int divisionId, long testId, long templateId), List<ReportFeederLightCustomReportRequestBase>> listDataViews = new Dictionary<(int divisionId, long testId, long templateId), List<ReportFeederLightCustomReportRequestBase>>();
            Dictionary<long, (TimeSpan?, ReportFeederLightCustomReportRequestBase)[]> dictionaryNestedReports;
            var cacheSonarGroupToBillingReport = new Dictionary<long, long>();
            lock (_lockDictionary)
            {
                // Sized from the previous build's counts only as a capacity hint. Zero is used
                // when there was no previous build.
                cacheSonarGroupToBillingReport = new Dictionary<long, long>(_cacheSonarGroupToBillingReport?.Count ?? 0);
                dictionaryNestedReports = new Dictionary<long, (TimeSpan?, ReportFeederLightCustomReportRequestBase)[]>(_dictionaryNestedReports?.Count ?? 0);
                if (0 < CountDictionary)
                {
                    foreach (var item in _dictionary)
                    {
                        var record = item.Value;
                        var itemChangeDate = record.ChangeDate;
                        // Every record, inactive ones included, can raise the maximum change date.
                        // The activity check comes after this on purpose.
                        if (itemChangeDate > maximumChangeDatePreviousUtc)
                            maximumChangeDatePreviousUtc = itemChangeDate;

                        if (!record.IsActiveActual)
                            continue;

                        //add specific record to cache mapping
                        if (record.DataViewDisplayTypeId == (int)AvailableDataViewDisplayType.EndpointDeviceBilling
                            && record.ListObjectIds?.Count == 1)
                        {
                            cacheSonarGroupToBillingReport[record.ListObjectIds[0]] = item.Key;
                        }

                        //only use data-view records for nesting when the SonarGroup is specified
                        if (record.TreatAsDataView == true && record.ListObjectIds?.Count == 1)
                        {
                            // Nesting key: division, the single object id (the group) and the
                            // template. Records with none or several object ids are never nested.
                            var key = (record.DivisionId, record.ListObjectIds[0], record.TemplateId);
                            if (!listDataViews.TryGetValue(key, out List<ReportFeederLightCustomReportRequestBase> list))
                            {
                                list = new List<ReportFeederLightCustomReportRequestBase>();
                                listDataViews[key] = list;
                            }
                            list.Add(record);
                        }
                    }
                }

            }
            foreach (var list in listDataViews.Values)
            {
                // A key with a single data view has nothing to nest with, so it gets no entry and
                // GetNestedReports returns null for it.
                if (list.Count >= 2)
                {
                    // One shared array per group. Its null spans mark it as not yet ordered for
                    // GetNestedReports.
                    var nestedRecords = list.Select(r => (new TimeSpan?(), r)).ToArray();
                    foreach (var childRecord in list)
                        dictionaryNestedReports[childRecord.Id] = nestedRecords;
                }
            }
            // The assignments happen outside the lock. Each field is swapped as a whole reference,
            // and readers copy it to a local before use.
            _cacheSonarGroupToBillingReport = cacheSonarGroupToBillingReport;
            _dictionaryNestedReports = dictionaryNestedReports;
            MaxChangeDatePrevUtc = maximumChangeDatePreviousUtc;
        }

        /// <summary>When overridden in a derived class, this method writes the serialized results to file.</summary>
        /// <returns>True when writing was successfully performed, false otherwise.</returns>
        protected override bool DoWorkWriting()
        {
            // No file is written when the machine-job check fails.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            var result = base.DoWorkWriting();

            // The file is only sent to the partition updater services after a successful write.
            if (result && _feederMachineJob != null)
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            }

            return result;
        }

        /// <summary>
        /// Reads the report requests: a delta takes the rows changed in the buffered window plus the
        /// deleted ids from the change log, a full feed the live rows (every row when inactive
        /// requests are allowed), as the template job does.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var isDelta = CurrentIsDelta;
            var timer = new LoggerTimer(Log, isDelta ? "(delta)" : "(full)");
            var connection = Connection;
            IQueryable<LightCustomReportRequest> query = FeederUtilityEF.GetHawkDataContextEF(connection, 300).LightCustomReportRequest;
            var utcQueryEnd = timer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            var windowStartUtc = MaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
            query = isDelta ? query.Where(c => c.ChangeDate >= windowStartUtc && c.ChangeDate < utcQueryEnd)
                : AllowInactiveRequests ? query : query.Where(c => c.StatusTypeId == 0);
            var maxChangeDateUtc = DateTime.MinValue;
            foreach (var row in query)
            {
                Add(new ReportFeederLightCustomReportRequestBase(row));
                if (maxChangeDateUtc < row.ChangeDate) maxChangeDateUtc = row.ChangeDate;
            }
            if (isDelta)
            {
                var maxDeletedDateUtc = DateTime.MinValue;
                foreach (var id in ChangeLogUtilityEF.GetMostRecentDeletedObjects(windowStartUtc, utcQueryEnd, AvailableObjectType.LightCustomReportRequest, connection, Log, ref maxDeletedDateUtc, true) ?? new List<long>())
                    Add(new ReportFeederLightCustomReportRequestBase(id));
            }
            if (0 < CountList)
            {
                if (maxChangeDateUtc != DateTime.MinValue) UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, maxChangeDateUtc));
                UpdateLastFeedUtc(isDelta);
                timer.Counter = CountList;
            }
            timer.Stop();
        }

        /// <summary>When overridden in a derived class, this method returns the change date for the specified value.</summary>
        /// <param name="value">The value.</param>
        /// <returns>The change date for the specified value.</returns>
        protected override DateTime GetChangeDate(ReportFeederLightCustomReportRequestBase value)
        {
            return value.ChangeDate;
        }

        /// <summary>When overridden in a derived class, this method returns an individual monitor object given its unique identifier.</summary>
        /// <param name="id">A unique identifier.</param>
        /// <returns>An object that contains the monitor data.</returns>
        protected override object GetMonitorItem(long id)
        {
            return base[id];
        }

        /// <summary>When overridden in a derived class, adds additional onclick parameters for searching.</summary>
        /// <returns></returns>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterParentReportRequestId, "Parent-Request-ID", MonitorParameter.DataType.Int);
        }
        #endregion
        #region Methods (Private)

        /// <summary>
        /// Attaches filter rows to each active item, keyed by the parent request id when there is
        /// one, otherwise by the item's own id. For example, a child with ParentReportRequestId 500
        /// gets the filters of request 500.
        /// </summary>
        private void DoQueryLightCustomReportRequestFilters()
        {
            var timer = new LoggerTimer(Log, null);

            long lightCustomReportRequestId = 0;
            int count = _list.Count;
            int index = 0;
            ReportFeederLightCustomReportRequestBase item;

            var connection = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);

            var query = connection.LightCustomReportRequestFilter;
            // The query is built once but is deferred and captures lightCustomReportRequestId.
            // Each foreach below runs it again with the id assigned just before, so one query
            // serves every item.
            var filters = query.Where(c => c.RequestId == lightCustomReportRequestId);
            while (index < count)
            {
                item = _list[index++];
                if (!item.IsActive)
                    continue;

                lightCustomReportRequestId = item.ParentReportRequestId;
                if (lightCustomReportRequestId == 0)
                    lightCustomReportRequestId = item.Id;

                foreach (var filter in filters)
                {
                    // Stops reading this item's filters as soon as AddFilter returns false. Only
                    // accepted filters are counted.
                    if (item.AddFilter(filter))
                        timer.Counter++;
                    else
                        break;
                }
            }
            timer.Stop();
        }

        /// <summary>
        /// Attaches push-API endpoint ids to active requests from the association rows for this
        /// object type.
        /// </summary>
        private void DoQueryPushApiEndpoints()
        {
            var timer = new LoggerTimer(Log, $"{nameof(ReportFeederLightCustomReportRequestJob)}.{nameof(DoQueryPushApiEndpoints)}");
            int count = _list.Count;

            var connection = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);

            var query = connection.PushApiEndpointAssociation;
            var endpoints = query.Where(a => a.ObjectTypeId == (int)AvailableObjectType.LightCustomReportRequest);

            //faster to just dump all to memory
            var dictionary = _list
                .Where(item => item.IsActive)
                .GroupBy(item => item.Id)
                .ToDictionary(item => item.Key,
                              item => item.Last());
            // Small lists restrict the query to the known ids. Above MaxItemsForFullScan, every
            // row of this object type is read, and rows for unknown ids are skipped below.
            if (count <= FeederJob.MaxItemsForFullScan)
                endpoints = endpoints.Where(record => dictionary.Keys.Contains(record.ObjectId));

            foreach (var endpoint in endpoints)
            {
                if (!dictionary.TryGetValue(endpoint.ObjectId, out ReportFeederLightCustomReportRequestBase value))
                    continue;

                if (value.AddEndpoint(endpoint.PushApiEndpointId))
                    timer.Counter++;
            }
            timer.Stop();
        }

        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            // Keeps the in-memory value and the persisted parameter in step, so a restart resumes
            // delta feeds from here.
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
        /// <summary>
        /// Returns the billing-report request id for a group, or null when there is no cache yet or
        /// no mapping for the group.
        /// </summary>
        public long? GetEndpointDeviceBillingReport(long sonarGroupId)
        {
            var cache = _cacheSonarGroupToBillingReport;
            long? requestId = null;
            if (cache?.TryGetValue(sonarGroupId, out long dictionaryRequestId) == true)
                requestId = dictionaryRequestId;
            return requestId;
        }
        #endregion
    }
}
