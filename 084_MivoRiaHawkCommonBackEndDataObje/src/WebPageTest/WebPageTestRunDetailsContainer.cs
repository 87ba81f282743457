/*
 * Holds one test result (first-view runs, optional repeat-view runs, a Lighthouse record and the
 * test identifiers) and converts it to and from the JSON result document. Read walks data.runs in
 * sorted key order. It builds one record per view per run through ReadRecord or
 * ReadTransactionSteps, and a shared path stack feeds the error messages. It then assembles the
 * container from the first run's identifiers. Assigning either run list recomputes the median
 * index, the IsMedianRun flags, HasSteps and TotalRuns. Write emits the same JSON shape back, and
 * Randomize creates test data whose records share one url, waterfall id and error code.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    /// <summary>
    /// The run-list setters derive state from the records they receive, so records should be
    /// complete before they are assigned to FirstViewRuns or RepeatViewRuns.
    /// </summary>
    public class WebPageTestRunDetailsContainer : BaseVersionedDataAutoMember
    {
        /// <summary>
        /// Returned by the CurrentVersion override below.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = nameof(WebPageTestRunDetailsContainer);
        /// <summary>
        /// These keys are built from ClassName and name the default parameters below; Randomize
        /// passes those parameter objects, together with the caller's dictionary, to
        /// RandomizeUtility.
        /// </summary>
        public const string RandomizeDevicePlatformTypeIdKey = ClassName + ".DevicePlatformTypeId";
        public const string RandomizeDeviceTypeIdKey = ClassName + ".DeviceTypeId";
        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
        public const string RandomizeHasErrorCodeKey = ClassName + ".HasErrorCode";
        public const string RandomizeHasLighthouseKey = ClassName + ".HasLighthouseRun";
        public const string RandomizeHasRepeatViewKey = ClassName + ".HasRepeatView";
        public const string RandomizeHasRequestsKey = ClassName + ".HasRequests";
        public const string RandomizeHasWaterfallKey = ClassName + ".HasWaterfall";
        public const string RandomizeIpAddressKey = ClassName + ".IpAddress";
        public const string RandomizeRunNumberKey = ClassName + ".RunNumberKey";
        /// <summary>
        /// FindMedianRun sorts runs by this metric, and it throws when any run, or the median step
        /// of a run with steps, has no value for it.
        /// </summary>
        public const AvailablePartitionTestReportMetricType MedianMetric = AvailablePartitionTestReportMetricType.LastVisualChange;
        public const bool MedianMetricHigherValueIsBetter = false;
        /// <summary>
        /// Property names of the result document; Read parses them and Write emits the subset it
        /// needs. Some names share a value: KeyTestUrl and KeyTestRequestUrlPath are both "url",
        /// and KeyResponseCode equals KeyTestRequestResponseCode.
        /// </summary>
        public const string KeyId = "id";
        public const string KeyCompleted = "completed";
        public const string KeyErrorCode = "errorCode";
        public const string KeyStatusCode = "statusCode";
        public const string KeyInstantDivisionId = "instant_division_id";
        public const string KeyInstantTestId = "instant_test_id";
        public const string KeySaasTestId = "saas_test_id";
        public const string KeySaasDeviceTypeId = "saas_device_type_id";
        public const string KeySaasReportWindowStart = "saas_report_window_start";
        public const string KeyData = "data";
        public const string KeyRuns = "runs";
        public const string KeyRun = "run";
        public const string KeySteps = "steps";
        public const string KeyLighthouse = "lighthouse";
        public const string KeyLighthouseCategories = "categories";
        public const string KeyLighthouseFetchTime = "fetchTime";
        public const string KeyLighthousePerformance = "performance";
        public const string KeyLighthouseAccessiblity = "accessibility";
        public const string KeyLighthouseBestPractices = "best-practices";
        public const string KeyLighthouseSeo = "seo";
        public const string KeyLighthousePwa = "pwa";
        public const string KeyLighthouseScore = "score";
        public const string KeyFirstView = "firstView";
        public const string KeyRepeatView = "repeatView";
        public const string KeyStartEpoch = "date";
        public const string KeyResult = "result";
        public const string KeyUrl = "URL";
        public const string KeyTestUrl = "url";
        public const string KeyTestRequestHost = "host";
        public const string KeyTestRequestIsSecure = "is_secure";
        public const string KeyTestDocumentUrl = "documentURL";
        public const string KeyTestRequestFullUrl = "full_url";
        public const string KeyTestRequestUrlPath = "url";
        public const string KeyTestRequestResponseCode = "responseCode";
        public const string KeyTestRequestType = "request_type";
        public const string KeyRequestLongJsTasksMs = "blockingTime";
        public const string KeyResponseCode = "responseCode";
        public const string KeyRequests = "requests";
        public const string KeyLongTasks = "longTasks";
        public const string KeyDomains = "domains";
        public const string KeyHeaders = "headers";
        public const string KeyIpAddr = "ip_addr";
        public const string KeyRequest = "request";
        public const string KeyResponse = "response";
        public const string KeyBytesIn = "bytesIn";
        public const string KeyCpuTime = "cpuTime";
        public const string KeyDownloadMs = "download_ms";
        public const string KeyAllMs = "all_ms";
        public const string RequestType = "request_type";
        public const string KeyDnsMs = "dns_ms";
        public const string ConnectMs = "connect_ms";
        public const string TtfbMs = "ttfb_ms";
        public const string DownloadMs = "download_ms";
        public const string RequestHeaderReferer = "referer:";
        public const string ResponseHeaderEntryPrefixContentLength = "content-length:";
        public const string ResponseHeaderEntryPrefixContentType = "content-type:";
        /// <summary>
        /// Default randomize parameters; each Randomize step hands one of these to RandomizeUtility
        /// along with the caller's dictionary.
        /// </summary>
        public static readonly RandomizeParameter RandomizeDeviceTypeId = new RandomizeParameter(RandomizeDeviceTypeIdKey, 1, 100);
        public static readonly RandomizeParameter RandomizeDevicePlatformTypeId = new RandomizeParameter(RandomizeDevicePlatformTypeIdKey,
            (int)SaasDevicePlatformType.Windows, (int)SaasDevicePlatformType.Mac, (int)SaasDevicePlatformType.Android, (int)SaasDevicePlatformType.Ios);
        public static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, new long[] { 500L, 550L });
        public static readonly RandomizeParameter RandomizeHasErrorCode = new BooleanRandomizeParameter(RandomizeHasErrorCodeKey, 10);
        public static readonly RandomizeParameter RandomizeHasLighthouse = new BooleanRandomizeParameter(RandomizeHasLighthouseKey, 100);
        public static readonly RandomizeParameter RandomizeHasRepeatView = new BooleanRandomizeParameter(RandomizeHasRepeatViewKey, 100);
        public static readonly RandomizeParameter RandomizeHasWaterfall = new BooleanRandomizeParameter(RandomizeHasWaterfallKey, 50);
        public static readonly RandomizeParameter RandomizeRunNumber = new RandomizeParameter(RandomizeRunNumberKey, 1, 3, 5, 7, 9);

        /// <summary>
        /// Top-level properties removed from the raw document before Read keeps it as Waterfall,
        /// and only when waterfall storage is active.
        /// </summary>
        private static readonly List<string> ListKeysToRemoveFromWaterfall =
            new List<string> { "average", "median", "standardDeviation" };

        /// <summary>
        /// Backing fields for the run-list properties; UpdateAllRuns reads both directly so it can
        /// total the runs across the two views.
        /// </summary>
        private List<WebPageTestRunDetailsRecord> _listFirstViewRuns;
        private List<WebPageTestRunDetailsRecord> _listRepeatViewRuns;

        public WebPageTestRunDetailsContainer()
        {
        }

        /// <summary>
        /// Excluded from auto randomization because Randomize builds it explicitly, so that it
        /// shares url, waterfall id and error code with the runs.
        /// </summary>
        [AutoMember(DoRandomize = false)]
        [DataMember]
        public WebPageTestRunDetailsLighthouseRecord LighthouseRun { get; set; } = null;

        [AutoMember]
        [DataMember]
        public int InstantDivisionId { get; set; } = 0;

        [AutoMember]
        [DataMember]
        public long InstantTestId { get; set; } = 0L;

        /// <summary>
        /// True only for results identified by an instant test id alone. For example, TestId 0 with
        /// InstantTestId 42 gives true, while any nonzero TestId gives false.
        /// </summary>
        public bool IsInstantTest => 0L == TestId && 0L != InstantTestId;

        [AutoMember]
        [DataMember]
        public long TestId { get; set; } = 0L;

        [AutoMember]
        [DataMember]
        public int DeviceTypeId { get; set; } = 0;

        [AutoMember]
        [DataMember]
        public int DevicePlatformTypeId { get; set; } = 0;

        [AutoMember]
        [DataMember]
        public ushort ErrorCode { get; set; } = 0;

        /// <summary>
        /// ErrorCode is unsigned, so any nonzero value counts; Write emits errorCode only when this
        /// is true.
        /// </summary>
        public bool HasErrorCode => 0 < ErrorCode;

        /// <summary>
        /// A zero-based position within FirstViewRuns as returned by FindMedianRun, not the
        /// record's RunNumber; the FirstViewRuns setter recomputes it whenever that list has
        /// entries.
        /// </summary>
        [AutoMember(DoRandomize = false)]
        [DataMember]
        public byte FirstViewMedianRunNumber { get; set; } = 0;

        [AutoMember(DoRandomize = false)]
        [DataMember]
        public byte RepeatViewMedianRunNumber { get; set; } = 0;

        /// <summary>
        /// When the assigned list has entries, the setter stores it and then, in this order, picks
        /// the median index, flags IsMedianRun and sets HasSteps, and stamps TotalRuns on both
        /// views' records. For a list without entries only the field changes, and the median index
        /// and HasSteps keep their previous values.
        /// </summary>
        [AutoMember(DoRandomize = false)]
        [DataMember]
        public List<WebPageTestRunDetailsRecord> FirstViewRuns
        {
            get => _listFirstViewRuns;

            set
            {
                _listFirstViewRuns = value;
                if (value.SafeCount() > 0)
                {
                    // The field is already replaced at this point, so if FindMedianRun throws for
                    // a run without the median metric, the new list stays stored without its
                    // median, flag or total updates.
                    FirstViewMedianRunNumber = FindMedianRun(value);
                    UpdateRuns(value, FirstViewMedianRunNumber);
                    // Runs after the per-list update so TotalRuns also counts the other view's
                    // current list.
                    UpdateAllRuns();
                }
            }
        }

        [AutoMember(DoRandomize = false)]
        [DataMember]
        public List<WebPageTestRunDetailsRecord> RepeatViewRuns
        {
            get => _listRepeatViewRuns;
            set
            {
                // Mirrors the FirstViewRuns setter; the median index here is a position within
                // RepeatViewRuns.
                _listRepeatViewRuns = value;
                if (value.SafeCount() > 0)
                {
                    RepeatViewMedianRunNumber = FindMedianRun(value);
                    UpdateRuns(value, RepeatViewMedianRunNumber);
                    UpdateAllRuns();
                }
            }
        }

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// UpdateRuns overwrites this from one list alone, so it reflects whichever list with
        /// entries was assigned last: true when any of that list's runs has transaction steps.
        /// </summary>
        [DataMember]
        public bool HasSteps { get; set; } = false;

        /// <summary>
        /// Counts first-view runs only, leaves repeat-view runs out, and truncates the count to a
        /// byte.
        /// </summary>
        public byte RunsNumber => (byte)FirstViewRuns.SafeCount();

        /// <summary>
        /// Read fills it with the trimmed raw document when waterfall storage is on, and Randomize
        /// with the output of Write; otherwise it stays null.
        /// </summary>
        [AutoMember(DoRandomize = false)]
        public JsonObject Waterfall { get; set; }

        /// <summary>
        /// Read sets it to a minute-truncated start time. Write emits it as data.completed in epoch
        /// seconds and passes it to every record's WriteDetails.
        /// </summary>
        [AutoMember]
        [DataMember]
        public DateTime ReportWindowTimeUtc { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Read takes it from the first run, or from that run's first step when the run has steps.
        /// </summary>
        [AutoMember]
        [DataMember]
        public DateTime TestStartTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Builds a random container whose records agree with each other. The url, waterfallId and
        /// errorCode values are passed by ref through the Lighthouse record, the first-view runs
        /// and the repeat-view runs, so the first record that supplies a value fixes it for all
        /// later records. The Lighthouse record is built first, so when present it seeds those
        /// values.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The base call runs first, so the explicit assignments below take precedence over
            // anything it sets on these members.
            base.Randomize(parameters);
            // Shared values start unset: a null url, a null waterfallId and a zero errorCode each
            // mean no record has supplied one yet.
            string url = null;
            string waterfallId = null;
            int errorCode = 0;
            // One run count is drawn for both views, so a repeat view, when present, has as many
            // runs as the first view.
            byte runsNumber = RandomizeUtility.RandomByte(parameters, RandomizeRunNumber);
            DeviceTypeId = RandomizeUtility.RandomInt(parameters, RandomizeDeviceTypeId);
            DevicePlatformTypeId = RandomizeUtility.RandomInt(parameters, RandomizeDevicePlatformTypeId);
            // The container's error code is drawn on its own and doesn't come from the records'
            // error codes.
            ErrorCode = RandomizeUtility.RandomBoolean(parameters, RandomizeHasErrorCode) ? RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode) : (ushort)0;
            LighthouseRun = RandomizeUtility.RandomBoolean(parameters, RandomizeHasLighthouse) ? RandomizeHasLighthouseRun(parameters, DeviceTypeId, ref url, ref waterfallId, ref errorCode) : null;
            // Assigning through the properties triggers median selection and TotalRuns updates.
            // The repeat view is assigned second, so its HasSteps result wins when it has runs.
            FirstViewRuns = RandomizeRuns(isFirstView: true, runsNumber, parameters, DeviceTypeId, ref url, ref waterfallId, ref errorCode);
            RepeatViewRuns = RandomizeUtility.RandomBoolean(parameters, RandomizeHasRepeatView) ? RandomizeRuns(isFirstView: false, runsNumber, parameters, DeviceTypeId, ref url, ref waterfallId, ref errorCode) : null;
            // The ids come from the first first-view run, which matches how Read derives them from
            // parsed data.
            if (0 < (FirstViewRuns?.Count ?? 0))
            {
                WebPageTestRunDetailsRecord firstRun = FirstViewRuns[0];
                InstantTestId = firstRun.InstantTestId;
                InstantDivisionId = firstRun.InstantDivisionId;
                TestId = firstRun.TestId;
            }
            // Write runs last so the emitted JSON holds the final ids. It also copies those ids
            // back into the run records as it writes them.
            Waterfall = RandomizeUtility.RandomBoolean(parameters, RandomizeHasWaterfall) ? Write(this) : null;
        }

        /// <summary>
        /// Returns the zero-based index of the median run by MedianMetric. A run with transaction
        /// steps is represented by its median step, found by a recursive call on the step list.
        /// With an even count the lower middle value wins. For example, metrics 300, 100, 400, 200
        /// sort to 100 (index 1), 200 (index 3), 300 (index 0), 400 (index 2). The middle pair is
        /// then sorted positions 1 and 2, and the method returns index 3.
        /// </summary>
        public byte FindMedianRun<T>(List<T> runList) where T : WebPageTestRunDetailsRecord
        {
            // An empty list throws rather than returning a default, so callers check for entries
            // before calling.
            int listSize = runList.SafeCount();
            if (0 == listSize)
            {
                throw new InvalidOperationException($"Invalid data. No runs");
            }

            // A single run is its own median, so no metric value is needed for it.
            if (1 == listSize)
            {
                return 0;
            }

            List<(double, byte)> metricRunNumberAr = new List<(double, byte)>(runList.Count);
            for (byte runNumber = 0; runNumber < runList.Count; runNumber++)
            {
                WebPageTestRunDetailsRecord runRecord = runList[runNumber];
                // The recursion follows the same rules, so a run with exactly one step simply uses
                // step 0.
                if (0 < runRecord.CountTransactionSteps)
                {
                    int medianStep = FindMedianRun(runRecord.ListSteps);
                    runRecord = runRecord.ListSteps[medianStep];
                }

                // Item2 of the returned tuple holds the optional metric value.
                double? metricValue = runRecord.GetRunMetricValue(MedianMetric).Item2;
                if (!metricValue.HasValue)
                {
                    throw new InvalidOperationException($"Not all runs have a value for metric: {MedianMetric}");
                }

                metricRunNumberAr.Add(new(metricValue.Value, runNumber));
            }

            // Ascending by metric value. List.Sort is not stable, so the relative order of runs
            // with equal values is not guaranteed.
            metricRunNumberAr.Sort((a, b) => a.Item1.CompareTo(b.Item1));
            // For an even count the two middle sorted positions are listSize / 2 - 1 and listSize
            // / 2; for 4 runs these are 1 and 2.
            if (0 == (listSize % 2))
            {
                int index = (listSize / 2) - 1;
                int indexNext = index + 1;
                (double metricValue, byte runNumber) = metricRunNumberAr[index];
                (double metricValueNext, byte runNumberNext) = metricRunNumberAr[indexNext];
                // After the ascending sort the first value can't exceed the second, so this
                // returns the lower-middle run, also when the two values tie.
                return (metricValue > metricValueNext) ? runNumberNext : runNumber;
            }

            (_, byte runNumber2) = metricRunNumberAr[(listSize - 1) / 2];
            // For an odd count the single middle entry is used; 5 runs pick sorted position (5 -
            // 1) / 2 = 2.
            return runNumber2;
        }

        /// <summary>
        /// Sets IsMedianRun on the record at position medianRunNumber and clears it on every other
        /// record, with positions counted from zero as FindMedianRun returns them. It also records
        /// whether any run in this list has steps.
        /// </summary>
        private void UpdateRuns(List<WebPageTestRunDetailsRecord> value, byte medianRunNumber)
        {
            if (value.SafeCount() == 0)
            {
                return;
            }

            bool hasSteps = false;
            byte runNumber = 0;
            foreach (WebPageTestRunDetailsRecord record in value)
            {
                record.IsMedianRun = (runNumber == medianRunNumber);
                runNumber++;
                if ((!hasSteps) && record.CountTransactionSteps > 0)
                {
                    hasSteps = true;
                }
            }

            // Overwrites HasSteps using this list only, whatever the other view's list holds.
            HasSteps = hasSteps;
        }

        /// <summary>
        /// Stamps every record in both lists with the combined count; 3 first-view runs plus 3
        /// repeat-view runs give TotalRuns 6 on all six records.
        /// </summary>
        private void UpdateAllRuns()
        {
            // The sum is cast to byte, so totals above 255 wrap around.
            byte totalRuns = (byte)(_listFirstViewRuns.SafeCount() + _listRepeatViewRuns.SafeCount());

            void UpdateRunList(List<WebPageTestRunDetailsRecord> runs)
            {
                // Checked here because either view's list may be unset when the other is assigned.
                if (null != runs)
                {
                    foreach (WebPageTestRunDetailsRecord runRecord in runs)
                    {
                        runRecord.TotalRuns = totalRuns;
                    }
                }
            }

            UpdateRunList(_listFirstViewRuns);
            UpdateRunList(_listRepeatViewRuns);
        }

        /// <summary>
        /// Builds runsNumber randomized records numbered from 1 and stamped with the device type
        /// and view type. The first record to supply an error code, waterfall id or url fixes that
        /// value in the ref arguments, and each later record is overwritten with it.
        /// </summary>
        private List<WebPageTestRunDetailsRecord> RandomizeRuns(bool isFirstView, int runsNumber, IDictionary<string, RandomizeParameter> parameters, int deviceTypeId, 
            ref string url, ref string waterfallId, ref int errorCode)
        {
            List<WebPageTestRunDetailsRecord> listRuns = new List<WebPageTestRunDetailsRecord>(runsNumber);
            for (byte runNum = 1; runNum <= runsNumber; runNum++)
            {
                var runRecord = new WebPageTestRunDetailsRecord();
                runRecord.Randomize(parameters);
                runRecord.DeviceTypeId = deviceTypeId;
                runRecord.RunType = isFirstView ? AvailableWptRunType.FirstView : AvailableWptRunType.RepeatView;
                runRecord.RunNumber = runNum;
                // Once errorCode is nonzero, every later record takes it. A record with code zero
                // leaves the shared value unset, so a later record can still supply one.
                if (0 == errorCode)
                {
                    if (0 != runRecord.ErrorCode)
                    {
                        errorCode = runRecord.ErrorCode;
                    }
                }
                else
                {
                    runRecord.ErrorCode = errorCode;
                }
                // An empty waterfall id counts as unset here, so a record with an empty id doesn't
                // fix the shared value.
                if (string.IsNullOrEmpty(waterfallId))
                {
                    waterfallId = runRecord.WaterfallId;
                }
                else
                {
                    runRecord.WaterfallId = waterfallId;
                }
                // Unlike waterfallId, the url is fixed on first sight even when empty, because
                // only null means unset.
                if (null == url)
                {
                    url = runRecord.Url;
                }
                else
                {
                    runRecord.Url = url;
                }
                listRuns.Add(runRecord);
            }
            return listRuns;
        }

        /// <summary>
        /// Applies the same sharing rules as RandomizeRuns to a single Lighthouse record with run
        /// number 0. It is created before any runs, so its values seed theirs.
        /// </summary>
        private WebPageTestRunDetailsLighthouseRecord RandomizeHasLighthouseRun(IDictionary<string, RandomizeParameter> parameters,
            int deviceTypeId, ref string url, ref string waterfallId, ref int errorCode)
        {
            var runRecord = new WebPageTestRunDetailsLighthouseRecord();
            runRecord.Randomize(parameters);
            runRecord.DeviceTypeId = deviceTypeId;
            runRecord.RunType = AvailableWptRunType.Lighthouse;
            runRecord.RunNumber = 0;
            if (0 == errorCode)
            {
                if (0 != runRecord.ErrorCode)
                {
                    errorCode = runRecord.ErrorCode;
                }
            }
            else
            {
                runRecord.ErrorCode = errorCode;
            }
            if (null == url)
            {
                url = runRecord.Url;
            }
            else
            {
                runRecord.Url = url;
            }
            if (string.IsNullOrEmpty(waterfallId))
            {
                waterfallId = runRecord.WaterfallId;
            }
            else
            {
                runRecord.WaterfallId = waterfallId;
            }
            return runRecord;
        }

        /// <summary>
        /// Parses one run or step object into a record. isTransactionStep selects the step record
        /// type, which lets ReadTransactionSteps cast the result. ReadDetails receives
        /// reportWindowTimeUtc by ref, so its value can carry across calls.
        /// </summary>
        public static WebPageTestRunDetailsRecord ReadRecord(bool isTransactionStep, JsonObject reader,
            Stack<object> jsonPath, ref DateTime reportWindowTimeUtc)
        {
            // A missing or empty dictionary fails here, and the message includes the current JSON
            // path.
            if ((null == reader?.DictionaryObject) || ((reader.DictionaryObject.SafeCount() == 0)))
            {
                throw new InvalidDataException($"No metrics found. Path = {ToJsonPathDotNotation(jsonPath)}");
            }
            IDictionary<string, JsonObject> runDictionary = reader.DictionaryObject;
            WebPageTestRunDetailsRecord runRecord = (isTransactionStep) ? new WebPageTestRunDetailsStepRecord() : new WebPageTestRunDetailsRecord();
            runRecord.ReadDetails(runDictionary, readRequests: true, jsonPath, ref reportWindowTimeUtc);
            return runRecord;
        }

        /// <summary>
        /// Reads a non-empty steps array into step records numbered from 1 and wraps them in a
        /// plain record that has only ListSteps set. FindMedianRun, Read and WriteRunDetails all
        /// look through that wrapper to its steps.
        /// </summary>
        public static WebPageTestRunDetailsRecord ReadTransactionSteps(JsonObject reader, Stack<object> jsonPath, ref DateTime reportWindowTimeUtc)
        {
            if ((null == reader) || !reader.IsArray)
            {
                throw new InvalidDataException($"Steps section is invalid. Path = {ToJsonPathDotNotation(jsonPath)}");
            }

            if (reader.ArrayObject.Count == 0)
            {
                throw new InvalidDataException($"No steps found. Path = {ToJsonPathDotNotation(jsonPath)}");
            }

            // Step numbers start at 1 and are pushed as ushort values, so error paths show them in
            // brackets, as in [1] and [2].
            ushort stepNameIndex = 1;
            List<WebPageTestRunDetailsStepRecord> listSteps = new List<WebPageTestRunDetailsStepRecord>(reader.ArrayObject.Count);
            foreach (JsonObject arrayItem in reader.ArrayObject)
            {
                try
                {
                    jsonPath.Push(stepNameIndex);
                    WebPageTestRunDetailsStepRecord transactionRecord = (WebPageTestRunDetailsStepRecord)ReadRecord(isTransactionStep: true, arrayItem, jsonPath, reportWindowTimeUtc: ref reportWindowTimeUtc);
                    transactionRecord.StepNameIndex = stepNameIndex;
                    listSteps.Add(transactionRecord);
                    stepNameIndex++;
                }
                finally
                {
                    // Popping in finally keeps the shared path stack balanced when a step throws,
                    // so the caller's own pops still match its pushes.
                    jsonPath.Pop();
                }
            }

            return new WebPageTestRunDetailsRecord { ListSteps = listSteps };
        }

        /// <summary>
        /// Renders the stack as a path rooted at $. A Stack enumerates newest first, so each item
        /// is prepended to restore push order. Strings become .name and any other value becomes
        /// [n]. Pushing "data", "runs", "2", "firstView", "steps" and then step 3 gives
        /// $.data.runs.2.firstView.steps[3].
        /// </summary>
        public static object ToJsonPathDotNotation(Stack<object> jsonPath)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("$");
            LinkedList<object> listPath = new LinkedList<object>();
            foreach (object pathItem in jsonPath.ToArray())
            {
                listPath.AddFirst(pathItem);
            }
            foreach (object obj in listPath)
            {
                builder.Append((obj is string) ? $".{obj}" : $"[{obj}]");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Parses a full result document. It requires statusCode 200, a valid data.url,
        /// data.completed and a non-empty data.runs, and every run must have a firstView. Each run
        /// key, in sorted order, adds one entry to the first-view list and, when present, one to
        /// the repeat-view list. Runs with steps add a wrapper that holds the steps.
        /// </summary>
        public static WebPageTestRunDetailsContainer Read(JsonObject reader)
        {
            reader.ValidateDictionary();
            IDictionary<string, JsonObject> rootDictionary = reader.DictionaryObject;
            if (!rootDictionary.TryGetValue(KeyStatusCode, out JsonObject valueKeyStatusCode))
            {
                throw new ArgumentException("Missing statusCode");
            }

            ushort errorCode = 0;
            // The status code is cast to short and anything other than 200 throws. The optional
            // errorCode is read only after that check passes, reusing the same out variable.
            short statusCode = (short)valueKeyStatusCode.IntegerObject;
            if (statusCode != 200)
            {
                throw new ArgumentException($"Invalid status code {statusCode}");
            }
            else
            {
                if (rootDictionary.TryGetValue(KeyErrorCode, out valueKeyStatusCode))
                {
                    errorCode = (ushort)valueKeyStatusCode.IntegerObject;
                }
            }

            // Path stack for error messages; each push below is paired with a pop in a finally
            // block.
            Stack<object> jsonPath = new Stack<object>();
            List<WebPageTestRunDetailsRecord> firstViewRuns = new List<WebPageTestRunDetailsRecord>();
            List<WebPageTestRunDetailsRecord> repeatViewRuns = new List<WebPageTestRunDetailsRecord>();
            string url = null;
            DateTime timeStartTest = DateTime.MinValue;
            DateTime timeReportWindow = DateTime.MinValue;
            LighthouseMetricsHolder lighthouseMetricsHolder = null;
            DateTime timeLighthouse = DateTime.MinValue;
            // Without a data section nothing is read, and the empty-runs check further down
            // throws.
            if ((null != rootDictionary) && rootDictionary.TryGetValue(KeyData, out JsonObject valueKeyData))
            {
                jsonPath.Push(KeyData);
                IDictionary<string, JsonObject> dataDictionary = valueKeyData.DictionaryObject;
                if (null == dataDictionary)
                {
                    throw new InvalidDataException($"Cannot find the data section. Path = {ToJsonPathDotNotation(jsonPath)}");
                }
                if (false == dataDictionary.TryGetValue(KeyTestUrl, out JsonObject keyUrlValue))
                {
                    throw new InvalidDataException($"Cannot determine test url. Path = {ToJsonPathDotNotation(jsonPath)}");
                }
                // The url is normalised through UrlCompact, and its FullUrl is what the Lighthouse
                // record receives.
                var urlCompact = new UrlCompact(keyUrlValue.StringObject);
                if (false == urlCompact.IsValidUrl)
                {
                    throw new InvalidDataException($"Invalid test url {keyUrlValue.StringObject}. Path = {ToJsonPathDotNotation(jsonPath)}");
                }
                url = urlCompact.FullUrl;
                // completed holds Unix seconds, converted here to UTC. When it is absent the value
                // stays at MinValue and the next check throws.
                if (dataDictionary.TryGetValue(KeyCompleted, out JsonObject keyCompletedValue))
                {
                    var dateOffset = DateTimeOffset.FromUnixTimeSeconds(keyCompletedValue.IntegerObject);
                    timeReportWindow = dateOffset.UtcDateTime;
                }
                if (DateTime.MinValue == timeReportWindow)
                {
                    throw new InvalidDataException($"Cannot determine test complete time. Path = {ToJsonPathDotNotation(jsonPath)}");
                }
                // Lighthouse metrics are optional; null comes back when the section, its fetch
                // time or its categories are missing.
                lighthouseMetricsHolder = ReadLightHouseMetrics(dataDictionary, jsonPath, out timeLighthouse);
                if (!dataDictionary.TryGetValue(KeyRuns, out JsonObject keyRunsDictionary))
                {
                    throw new InvalidDataException("Missing runs section");
                }
                try
                {
                    jsonPath.Push(KeyRuns);
                    IDictionary<string, JsonObject> runs = keyRunsDictionary.DictionaryObject;
                    if (null == runs ||
                        (runs.Count < 1))
                    {
                        throw new InvalidDataException($"Runs section is invalid. Path = {ToJsonPathDotNotation(jsonPath)}");
                    }
                    // Run keys are sorted as strings, so keys 1, 2 and 10 come out as 1, 10, 2.
                    // List positions, and therefore the median indices, follow this order.
                    List<string> listRunId = new List<string>(runs.Keys);
                    listRunId.Sort();
                    foreach (string runId in listRunId)
                    {
                        try
                        {
                            jsonPath.Push(runId);
                            // A run with no dictionary content or no entries is rejected by the
                            // else branch below.
                            IDictionary<string, JsonObject> runContainer = runs[runId]?.DictionaryObject;
                            if ((null != runContainer) &&
                                (runContainer.Count > 0))
                            {
                                // firstView is required in every run and must contain a run
                                // property, even though the steps or metrics are read separately.
                                if (!runContainer.TryGetValue(KeyFirstView, out JsonObject valueRunType))
                                {
                                    throw new InvalidDataException($"Unable to find metrics for {KeyFirstView}. Path = {ToJsonPathDotNotation(jsonPath)}");
                                }
                                if (!valueRunType.DictionaryObject.TryGetValue(KeyRun, out JsonObject runNumObject))
                                {
                                    throw new InvalidDataException($"Unable to find {KeyRun}. Path = {ToJsonPathDotNotation(jsonPath)}");
                                }
                                int runNum = runNumObject.IntegerObject;
                                try
                                {
                                    jsonPath.Push(KeyFirstView);
                                    // A steps array takes priority over the view's own metrics:
                                    // with steps, ReadTransactionSteps returns a wrapper, and
                                    // otherwise ReadRecord parses the view object itself.
                                    // ReadRecord returns a record or throws, so the final else is
                                    // reached only on a null result.
                                    if (valueRunType.DictionaryObject.TryGetValue(KeySteps, out JsonObject valueRunSteps))
                                    {
                                        try
                                        {
                                            jsonPath.Push(KeySteps);
                                            // timeStartTest is shared by ref across all runs and
                                            // steps, and its value after the last call feeds the
                                            // report window below.
                                            WebPageTestRunDetailsRecord transactionRecord = ReadTransactionSteps(valueRunSteps, jsonPath, ref timeStartTest);
                                            firstViewRuns.Add(transactionRecord);
                                        }
                                        finally
                                        {
                                            jsonPath.Pop();
                                        }
                                    }
                                    else if (ReadRecord(false, reader: valueRunType, jsonPath, ref timeStartTest) is WebPageTestRunDetailsRecord runRecord)
                                    {
                                        firstViewRuns.Add(runRecord);
                                    }
                                    else
                                    {
                                        throw new InvalidDataException($"Unable to find metrics for {KeyFirstView}. Path = {ToJsonPathDotNotation(jsonPath)}");
                                    }
                                }
                                finally
                                {
                                    jsonPath.Pop();
                                }
                                // repeatView is optional and is read with the same steps-or-record
                                // logic under its own path segment.
                                if (runContainer.TryGetValue(KeyRepeatView, out valueRunType))
                                {
                                    try
                                    {
                                        jsonPath.Push(KeyRepeatView);
                                        if (valueRunType.DictionaryObject.TryGetValue(KeySteps, out JsonObject valueRunSteps))
                                        {
                                            try
                                            {
                                                jsonPath.Push(KeySteps);
                                                WebPageTestRunDetailsRecord transactionRecord = ReadTransactionSteps(valueRunSteps, jsonPath, ref timeStartTest);
                                                repeatViewRuns.Add(transactionRecord);
                                            }
                                            finally
                                            {
                                                jsonPath.Pop();
                                            }
                                        }
                                        else if (ReadRecord(false, reader: valueRunType, jsonPath, ref timeStartTest) is WebPageTestRunDetailsRecord runRecord)
                                        {
                                            repeatViewRuns.Add(runRecord);
                                        }
                                        else
                                        {
                                            throw new InvalidDataException($"Unable to find metrics for {KeyFirstView}. Path = {ToJsonPathDotNotation(jsonPath)}");
                                        }
                                    }
                                    finally
                                    {
                                        jsonPath.Pop();
                                    }
                                }
                            }
                            else
                            {
                                throw new InvalidDataException($"Invalid structure for run : {runId}. Path = {ToJsonPathDotNotation(jsonPath)}");
                            }
                        }
                        finally
                        {
                            jsonPath.Pop();
                        }
                    }
                }
                finally
                {
                    jsonPath.Pop();
                }
            }

            // Both lists are empty only when there was no data section, because a runs section
            // with no entries already throws above.
            if ((0 == firstViewRuns.Count) && (0 == repeatViewRuns.Count))
            {
                throw new InvalidDataException($"No runs data found");
            }

            // The ids and start time come from the first run in sorted key order, or from its
            // first step when the run has steps, because the wrapper itself holds only ListSteps.
            WebPageTestRunDetailsRecord firstRun = firstViewRuns[0];
            if (firstRun.CountTransactionSteps > 0)
            {
                firstRun = firstRun.ListSteps[0];
            }
            long testId = firstRun.TestId;
            long instantTestId = firstRun.InstantTestId;
            int deviceTypeId = firstRun.DeviceTypeId;
            int instantDivisionId = firstRun.InstantDivisionId;
            DateTime timeStart = firstRun.TestStartTime;
            // A start time set through ReadDetails takes precedence over the first run's
            // TestStartTime, and the chosen value then goes through TruncateToMinute.
            DateTime reportWindowTimeUtc = ((!timeStartTest.Equals(DateTime.MinValue)) ? timeStartTest : timeStart).TruncateToMinute();
            // LighthouseRun is created even when lighthouseMetricsHolder is null and
            // timeLighthouse is MinValue. FirstViewRuns comes before RepeatViewRuns in the
            // initializer, so its setter runs first and a non-empty repeat view decides HasSteps.
            // Empty lists are passed as null so the setters skip their updates.
            WebPageTestRunDetailsContainer record = new WebPageTestRunDetailsContainer {
                InstantDivisionId = instantDivisionId,
                InstantTestId = instantTestId,
                TestId = testId,
                DeviceTypeId = deviceTypeId,
                LighthouseRun = new WebPageTestRunDetailsLighthouseRecord {
                    Url = url,
                    LighthouseMetrics = lighthouseMetricsHolder,
                    RunNumber = 0,
                    InstantDivisionId = instantDivisionId,
                    InstantTestId = instantTestId,
                    TestId = testId,
                    DeviceTypeId = deviceTypeId,
                    TestStartTime = timeLighthouse
                },
                ReportWindowTimeUtc = reportWindowTimeUtc,
                TestStartTime = timeStart,
                FirstViewRuns = firstViewRuns.Count > 0 ? firstViewRuns : null,
                RepeatViewRuns = repeatViewRuns.Count > 0 ? repeatViewRuns : null,
                ErrorCode = errorCode
            };
            // With waterfall storage on, the caller's own document is kept: the summary keys are
            // removed from its root in place, and the same object becomes Waterfall.
            if (WebPageTestUtility.ActivateWaterfallStorage)
            {
                foreach (string keyToRemove in ListKeysToRemoveFromWaterfall)
                {
                    rootDictionary.Remove(keyToRemove);
                }

                record.Waterfall = reader;
            }
            return record;
        }

        /// <summary>
        /// Builds a document in the shape Read parses. It has statusCode 200, errorCode only when
        /// nonzero, and data.completed from ReportWindowTimeUtc. data.url and data.lighthouse
        /// appear only when LighthouseRun is set. data.runs is keyed "1", "2" and so on, with the
        /// firstView and repeatView entries of a run under the same key.
        /// </summary>
        public static JsonObject Write(WebPageTestRunDetailsContainer container)
        {
            var rootDictionary = new Dictionary<string, JsonObject>();
            var writer = new JsonObject(rootDictionary);

            rootDictionary[KeyStatusCode] = new JsonObject(200L);
            if (container.HasErrorCode)
            {
                rootDictionary[KeyErrorCode] = new JsonObject((long)container.ErrorCode);
            }
            var dataDictionary = new Dictionary<string, JsonObject>();
            rootDictionary[KeyData] = new JsonObject(dataDictionary);
            // ReportWindowTimeUtc is written as epoch seconds from GetEpochTime, cast to int and
            // then to long.
            dataDictionary[KeyCompleted] = new JsonObject((long)(int)container.ReportWindowTimeUtc.GetEpochTime());

            if (container.LighthouseRun is WebPageTestRunDetailsLighthouseRecord lightHouseRecord)
            {
                dataDictionary[KeyTestUrl] = new JsonObject(lightHouseRecord.Url);
                WriteLightHouseMetrics(dataDictionary, lightHouseRecord);
            }

            var runDictionary = new Dictionary<string, JsonObject>();
            dataDictionary[KeyRuns] = new JsonObject(runDictionary);
            // The first view is written before the repeat view, so each run key already exists
            // when the repeat pass adds its entry beside firstView.
            WriteRunDetails(container, runDictionary, container.FirstViewRuns, isFirstView: true);
            WriteRunDetails(container, runDictionary, container.RepeatViewRuns, isFirstView: false);

            return writer;
        }

        /// <summary>
        /// Writes run n of the list under key n, counting from 1 by list position rather than by
        /// each record's RunNumber. A run with steps is written as an array of step objects. The
        /// method also overwrites ids on the run records themselves: the instant ids when the
        /// container's InstantTestId is positive, and TestId otherwise.
        /// </summary>
        private static void WriteRunDetails(WebPageTestRunDetailsContainer container, Dictionary<string, JsonObject> runsDictionary, List<WebPageTestRunDetailsRecord> runs, bool isFirstView)
        {
            int runsCount = runs?.Count ?? 0;
            if (0 == runsCount)
            {
                return;
            }

            DateTime reportWindowTimeUtc = container.ReportWindowTimeUtc;
            long instantTestId = container.InstantTestId;
            int instantDivisionId = container.InstantDivisionId;
            long testId = container.TestId;
            // Counting from 1 produces the keys Read expects, and runs[runNumber - 1] picks the
            // matching record.
            for (int runNumber = 1; runNumber <= runsCount; runNumber++)
            {
                string runNumberKey = $"{runNumber}";
                IDictionary<string, JsonObject> runDictionary;
                // A missing key gets a new run object. An existing one, created during the
                // first-view pass, receives the repeat view beside its firstView.
                var valueKeyRunNumber = runsDictionary.TryGetValue(runNumberKey, out var valueKeyRun);
                if (valueKeyRunNumber == false)
                {
                    runDictionary = new Dictionary<string, JsonObject>();
                    runsDictionary[runNumberKey] = new JsonObject(runDictionary);
                }
                else
                {
                    runDictionary = valueKeyRun.DictionaryObject;
                }
                Dictionary<string, JsonObject> curRunViewDictionary = new Dictionary<string, JsonObject>();
                runDictionary[(isFirstView) ? KeyFirstView : KeyRepeatView] = new JsonObject(curRunViewDictionary);
                curRunViewDictionary[KeyRun] = new JsonObject((long)runNumber);
                WebPageTestRunDetailsRecord runRecord = runs[runNumber - 1];
                if (0L < instantTestId)
                {
                    runRecord.InstantTestId = instantTestId;
                    runRecord.InstantDivisionId = instantDivisionId;
                }
                else
                {
                    runRecord.TestId = testId;
                }
                // For a run with steps only the steps are written and continue skips the wrapper's
                // own details, which matches how Read builds the wrapper.
                int countSteps = runRecord.CountTransactionSteps;
                if (0 < countSteps)
                {
                    List<JsonObject> listSteps = new List<JsonObject>(countSteps);
                    curRunViewDictionary[KeySteps] = new JsonObject(listSteps);
                    List<WebPageTestRunDetailsStepRecord> curRunSteps = runRecord.ListSteps;
                    for (int stepIndex = 0; stepIndex < countSteps; stepIndex++)
                    {
                        WebPageTestRunDetailsStepRecord transactionRecord = curRunSteps[stepIndex];
                        Dictionary<string, JsonObject> stepDictionary = new Dictionary<string, JsonObject>();
                        listSteps.Add(new JsonObject(stepDictionary));
                        transactionRecord.WriteDetails(stepDictionary, reportWindowTimeUtc);
                    }
                    continue;
                }
                runRecord.WriteDetails(curRunViewDictionary, reportWindowTimeUtc);
            }
        }

        /// <summary>
        /// Reads data.lighthouse. fetchTime must be a string that DateTime.TryParse accepts, or the
        /// whole section is ignored and fetchTimeUtc stays MinValue. When categories is present, a
        /// holder is returned even if none of the five known categories appear, and a categories
        /// value that isn't an object also yields an empty holder.
        /// </summary>
        private static LighthouseMetricsHolder ReadLightHouseMetrics(IDictionary<string, JsonObject> dataDictionary,
            Stack<object> jsonPath, out DateTime fetchTimeUtc)
        {
            LighthouseMetricsHolder lighthouseMetricsHolder = null;
            fetchTimeUtc = DateTime.MinValue;
            if (dataDictionary.TryGetValue(KeyLighthouse, out JsonObject valueKeyLighthouse))
            {
                jsonPath.Push(KeyLighthouse);
                try
                {
                    JsonObject tmp = null;
                    if (valueKeyLighthouse.DictionaryObject?.TryGetValue(KeyLighthouseFetchTime, out tmp) != true ||
                        !tmp.IsString ||
                        (!DateTime.TryParse(tmp.StringObject, out fetchTimeUtc)))
                    {
                        return null;
                    }
                    // TryParse yields local time for strings that carry an offset, so this
                    // conversion restores UTC; strings without an offset are treated as local.
                    fetchTimeUtc = fetchTimeUtc.ToUniversalTime();
                    // A valid fetchTime without categories still returns null, although
                    // fetchTimeUtc keeps the parsed time.
                    if (valueKeyLighthouse.DictionaryObject?.TryGetValue(KeyLighthouseCategories, out tmp) == true)
                    {
                        lighthouseMetricsHolder = new LighthouseMetricsHolder();
                        jsonPath.Push(KeyLighthouseCategories);
                        try
                        {
                            if (tmp.IsDictionary)
                            {
                                IDictionary<string, JsonObject> keyScoreDictionary = tmp.DictionaryObject;
                                if (keyScoreDictionary.TryGetValue(KeyLighthousePerformance, out tmp))
                                {
                                    // Each score is read as a number and scaled by ConvertToScore,
                                    // so 0.87 becomes 87. A category without a numeric score
                                    // leaves its property null.
                                    lighthouseMetricsHolder.PerformanceScore = ConvertToScore(ReadMetric(tmp, KeyLighthouseScore));
                                }

                                if (keyScoreDictionary.TryGetValue(KeyLighthouseAccessiblity, out tmp))
                                {
                                    lighthouseMetricsHolder.AccessiblityScore = ConvertToScore(ReadMetric(tmp, KeyLighthouseScore));
                                }

                                if (keyScoreDictionary.TryGetValue(KeyLighthouseBestPractices, out tmp))
                                {
                                    lighthouseMetricsHolder.BestPracticesScore = ConvertToScore(ReadMetric(tmp, KeyLighthouseScore));
                                }

                                if (keyScoreDictionary.TryGetValue(KeyLighthouseSeo, out tmp))
                                {
                                    lighthouseMetricsHolder.SeoScore = ConvertToScore(ReadMetric(tmp, KeyLighthouseScore));
                                }

                                if (keyScoreDictionary.TryGetValue(KeyLighthousePwa, out tmp))
                                {
                                    lighthouseMetricsHolder.PwaScore = ConvertToScore(ReadMetric(tmp, KeyLighthouseScore));
                                }
                            }
                        }
                        finally
                        {
                            jsonPath.Pop();
                        }
                    }
                }
                finally
                {
                    jsonPath.Pop();
                }
            }
            return lighthouseMetricsHolder;
        }

        /// <summary>
        /// Always writes a lighthouse object with fetchTime and a categories object, then fills
        /// categories only with the scores that have values.
        /// </summary>
        private static void WriteLightHouseMetrics(IDictionary<string, JsonObject> dataDictionary, WebPageTestRunDetailsLighthouseRecord record)
        {
            var lightHouseDictionary = new Dictionary<string, JsonObject>();
            dataDictionary[KeyLighthouse] = new JsonObject(lightHouseDictionary);
            // DateTime.ToString uses the current culture's format, and Read later parses the value
            // back with DateTime.TryParse.
            lightHouseDictionary[KeyLighthouseFetchTime] = new JsonObject(record.TestStartTime.ToString());
            var categoriesDictionary = new Dictionary<string, JsonObject>();
            lightHouseDictionary[KeyLighthouseCategories] = new JsonObject(categoriesDictionary);
            LighthouseMetricsHolder metrics = record.LighthouseMetrics;
            if (null == metrics)
            {
                return;
            }
            WriteMetric(categoriesDictionary, metrics.PerformanceScore, KeyLighthousePerformance);
            WriteMetric(categoriesDictionary, metrics.AccessiblityScore, KeyLighthouseAccessiblity);
            WriteMetric(categoriesDictionary, metrics.BestPracticesScore, KeyLighthouseBestPractices);
            WriteMetric(categoriesDictionary, metrics.SeoScore, KeyLighthouseSeo);
            WriteMetric(categoriesDictionary, metrics.PwaScore, KeyLighthousePwa);
        }

        /// <summary>
        /// Null passes through unchanged; any value is multiplied by 100.
        /// </summary>
        private static double? ConvertToScore(double? v)
        {
            if (!v.HasValue)
            {
                return v;
            }

            return v.Value * 100.0;
        }

        /// <summary>
        /// Returns the number under key when the input is an object. Both floats and integers are
        /// accepted, while any other type, a missing key or a non-object input gives null.
        /// </summary>
        private static double? ReadMetric(JsonObject tmp, string key)
        {
            double? value = null;
            if (tmp?.IsDictionary != true)
            {
                return value;
            }

            if (tmp.DictionaryObject.TryGetValue(key, out JsonObject val))
            {
                if (val.IsFloat)
                {
                    value = val.FloatObject;
                }
                else if (val.IsInteger)
                {
                    value = val.IntegerObject;
                }
            }
            return value;
        }

        /// <summary>
        /// Writes a {key: {score: value}} entry only when the score has a value, so missing
        /// categories are left out entirely.
        /// </summary>
        private static void WriteMetric(Dictionary<string, JsonObject> dictionary, double? score, string key)
        {
            if (!score.HasValue)
            {
                return;
            }

            var valueDictionary = new Dictionary<string, JsonObject>();
            dictionary[key] = new JsonObject(valueDictionary);
            valueDictionary[KeyLighthouseScore] = new JsonObject(score.Value);
        }

        /// <summary>
        /// Holds five optional category scores in two serialized forms: a binary layout written
        /// field by field after the base data, and a compact JSON object with short keys. Equality
        /// compares auto members through ObjectUtility.AutoMemberEquals.
        /// </summary>
        [DataContract]
        [Serializable]
        public class LighthouseMetricsHolder : BaseVersionedDataAutoMember, IEquatable<LighthouseMetricsHolder>, IRandomize, IJsonReaderWriter
        {
            public const string ClassName = WebPageTestRunDetailsContainer.ClassName + "." + nameof(LighthouseMetricsHolder);
            public const byte CurrentVersionValue = 1;

            /// <summary>
            /// These short keys belong only to the holder's own JSON form and differ from the
            /// category names in the result document.
            /// </summary>
            private const string JsonKeyPerformanceScore = "PerfScore";
            private const string JsonKeyPwaScore = "PwaScore";
            private const string JsonKeyAccessiblityScore = "AccScore";
            private const string JsonKeyBestPracticesScore = "BestPracticesScore";
            private const string JsonKeySeoScore = "SeoScore";

            /// <summary>
            /// The AutoMember bounds of 0 and 100 match the range ConvertToScore produces from
            /// scores between 0 and 1.
            /// </summary>
            [AutoMember(RndMinValue = 0L, RndMaxValue = 100L)]
            [DataMember]
            public double? PerformanceScore { get; set; } = null;

            [AutoMember(RndMinValue = 0L, RndMaxValue = 100L)]
            [DataMember]
            public double? PwaScore { get; set; } = null;

            [AutoMember(RndMinValue = 0L, RndMaxValue = 100L)]
            [DataMember]
            public double? AccessiblityScore { get; set; } = null;

            [AutoMember(RndMinValue = 0L, RndMaxValue = 100L)]
            [DataMember]
            public double? BestPracticesScore { get; set; } = null;

            [AutoMember(RndMinValue = 0L, RndMaxValue = 100L)]
            [DataMember]
            public double? SeoScore { get; set; } = null;

            public override byte CurrentVersion => CurrentVersionValue;

            public bool Equals(LighthouseMetricsHolder other) => ObjectUtility.AutoMemberEquals(this, other);

            /// <summary>
            /// The field order must match Write(BinaryWriter): base data, then Performance, Pwa,
            /// Accessibility, BestPractices and Seo, then the end-of-record marker.
            /// </summary>
            public override void Read(BinaryReader reader)
            {
                base.Read(reader);
                reader.ReadNullable(out double? score);
                PerformanceScore = score;
                reader.ReadNullable(out score);
                PwaScore = score;
                reader.ReadNullable(out score);
                AccessiblityScore = score;
                reader.ReadNullable(out score);
                BestPracticesScore = score;
                reader.ReadNullable(out score);
                SeoScore = score;
                reader.ReadEndOfRecord();
            }

            /// <summary>
            /// Only keys that are present overwrite properties. Absent keys leave the current
            /// values, so reading into a used instance can mix old and new scores.
            /// </summary>
            public void Read(JsonObject reader)
            {
                var dictionary = reader.DictionaryObject;
                if (dictionary.TryGetValue(JsonKeyPerformanceScore, out JsonObject val))
                {
                    PerformanceScore = val.FloatObject;
                }
                if (dictionary.TryGetValue(JsonKeyPwaScore, out val))
                {
                    PwaScore = val.FloatObject;
                }
                if (dictionary.TryGetValue(JsonKeyAccessiblityScore, out val))
                {
                    AccessiblityScore = val.FloatObject;
                }
                if (dictionary.TryGetValue(JsonKeyBestPracticesScore, out val))
                {
                    BestPracticesScore = val.FloatObject;
                }
                if (dictionary.TryGetValue(JsonKeySeoScore, out val))
                {
                    SeoScore = val.FloatObject;
                }
            }

            /// <summary>
            /// Null scores are left out, so calling Read(JsonObject) on the result leaves those
            /// properties untouched.
            /// </summary>
            public void Write(out JsonObject writer)
            {
                Dictionary<string, JsonObject> valuesDictionary = new Dictionary<string, JsonObject>(12);
                if (PerformanceScore.HasValue)
                {
                    valuesDictionary[JsonKeyPerformanceScore] = new JsonObject(PerformanceScore);
                }
                if (PwaScore.HasValue)
                {
                    valuesDictionary[JsonKeyPwaScore] = new JsonObject(PwaScore);
                }
                if (AccessiblityScore.HasValue)
                {
                    valuesDictionary[JsonKeyAccessiblityScore] = new JsonObject(AccessiblityScore);
                }
                if (BestPracticesScore.HasValue)
                {
                    valuesDictionary[JsonKeyBestPracticesScore] = new JsonObject(BestPracticesScore);
                }
                if (SeoScore.HasValue)
                {
                    valuesDictionary[JsonKeySeoScore] = new JsonObject(SeoScore);
                }
                writer = new JsonObject(valuesDictionary);
            }

            /// <summary>
            /// Writes the nullable fields in the order Read(BinaryReader) consumes them; changing
            /// one method requires the same change in the other.
            /// </summary>
            public override void Write(BinaryWriter writer)
            {
                base.Write(writer);
                writer.WriteNullable(PerformanceScore);
                writer.WriteNullable(PwaScore);
                writer.WriteNullable(AccessiblityScore);
                writer.WriteNullable(BestPracticesScore);
                writer.WriteNullable(SeoScore);
                writer.WriteEndOfRecord();
            }

            /// <summary>
            /// Delegates to RandomizeUtility with this class's version number and a version key
            /// built from ClassName.
            /// </summary>
            public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            {
                return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, $"{ClassName}.Version");
            }
        }
    }
}
