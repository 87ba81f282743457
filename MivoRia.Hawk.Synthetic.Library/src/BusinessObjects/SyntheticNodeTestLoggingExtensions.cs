/*
 * Writes TEST-START and TEST-END log lines for synthetic node tests. At test end it also records
 * time-interval metrics and a test-run statistic. LogTestStart stores the UTC start time in a
 * shared concurrent dictionary, keyed by the test key followed by the monitor type id. LogTestEnd
 * removes that entry to measure the real elapsed time, and falls back to the results' own
 * transaction time when no start was recorded. LogTestEnd reads nested result views: the emulated
 * view is only used when single-object results exist, and the HTML content view only when emulated
 * results exist. It appends log fields and adds metrics for each level that is present.
 */
using System;
using System.Collections.Concurrent;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.Utility;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    public static class SyntheticNodeTestLoggingExtensions
    {
        /// <summary>
        /// Test start timestamps. The key is the concatenation of the test key and monitor type ID, and the value is the test start timestamp.
        /// </summary>
        private static readonly ConcurrentDictionary<string, DateTime>
            _testStartDateTimes = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// Gets a string that represents a test's unique identifier based on a combination of the test key and monitor type ID.
        /// </summary>
        /// <param name="test">Instance of the <see cref="SyntheticNodeTest"/>.</param>
        /// <returns>String containing the test's test key and monitor type ID.</returns>
        private static string GetUniqueIdentifierForTest(SyntheticNodeTest test)
        {
            // The two values are concatenated with no separator. For example, test key 42 and
            // monitor type 7 give the key "427".
            return $"{test.TestKey}{test.MonitorTypeId}";
        }

        /// <summary>
        /// Get string containing common information common for logging synthetic test messages.
        /// </summary>
        /// <param name="test">The <see cref="SyntheticNodeTest"/> instance.</param>
        /// <param name="monitorTypeIdOverride">Optional monitor type id override.</param>
        /// <returns>The string containing test information.</returns>
        public static string GetCommonInfo(this SyntheticNodeTest test, byte? monitorTypeIdOverride = null)
        {
            // Example: a manual HTML content test with key 42, group 3 and no emulated user agent
            // gives "test_id=42, manual, html, g=3".
            var sb = new StringBuilder();

            sb.AppendFormat(CultureInfo.InvariantCulture, "test_id={0}, ", test.TestKey); // i/o monitor reporting expects this to always be first.

            if (test.IsManualTest)
                sb.Append("manual, ");

            // An HTML content test is labelled only "html", even if it is also transactional.
            if (test.IsHtmlContentTest)
                sb.Append("html, ");
            else if (test.IsTransactionalTest)
                sb.Append("transaction, ");

            // An override replaces the group field. With override 5 the string ends in "m=5"
            // instead of "g=3".
            if (null == monitorTypeIdOverride)
                sb.AppendFormat(CultureInfo.InvariantCulture, "g={0}", test.GroupNumber);
            else
                sb.AppendFormat(CultureInfo.InvariantCulture, "m={0}", monitorTypeIdOverride);

            // The user agent is appended only when one is emulated, and always after the g= or m=
            // field.
            if (AvailableUserAgentType.None != test.EmulatedPlusUserAgentType)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", ua={0}", test.EmulatedPlusUserAgentType);

            return sb.ToString();
        }

        /// <summary>
        /// Log a message when a test starts.
        /// </summary>
        /// <param name="test">The <see cref="SyntheticNodeTest"/> instance.</param>
        /// <param name="log">The <see cref="ILogger"/> implementation.</param>
        /// <param name="extraInfo">Extra info like work item ID.</param>
        /// <param name="monitorTypeIdOverride">Optional monitor type id override.</param>
        public static void LogTestStart(this SyntheticNodeTest test, ILogger log, string extraInfo = null,
            byte? monitorTypeIdOverride = null)
        {
            // The start time is recorded before anything is logged, and even when log is null.
            // Starting the same test key again overwrites the earlier time.
            _testStartDateTimes[GetUniqueIdentifierForTest(test)] = DateTime.UtcNow;

            var sb = new System.Text.StringBuilder();

            // extraInfo is appended directly after the test text with no separator, so any spacing
            // must come from the caller.
            sb.AppendFormat(CultureInfo.InvariantCulture,
                "TEST-START:  {0}{1}", test.ToStringOverride(monitorTypeIdOverride), extraInfo ?? string.Empty);

            // Details go on their own line, and only when the global ShowDetails flag is set and
            // the details are not empty.
            if (MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility.ShowDetails)
            {
                var testDetail = test.GetDetails() ?? string.Empty;

                if (0 < testDetail.Length)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}", testDetail);
            }

            log?.Info(sb.ToString());
        }

        /// <summary>
        /// Log a message when a test concludes.
        /// </summary>
        /// <param name="test">The <see cref="SyntheticNodeTest"/> instance.</param>
        /// <param name="log">The <see cref="ILogger"/> implementation.</param>
        /// <param name="results">The <see cref="Results"/> class instance derived from the test results.</param>
        /// <param name="timeIntervalMetricJob">The <see cref="TimeIntervalMetricJob"/> implementation for persisting metrics.</param>
        /// <param name="timeIntervalMetricPrefix">The prefix for the metrics.</param>
        /// <param name="monitorTypeIdOverride">Optional monitor type id override.</param>
        public static void LogTestEnd(this SyntheticNodeTest test, ILogger log, Results results,
            TimeIntervalMetricJob timeIntervalMetricJob, string timeIntervalMetricPrefix,
            byte? monitorTypeIdOverride = null)
        {
            // Without primary results the method returns at once: nothing is logged, and no metric
            // or test-run statistic is recorded.
            var testResults = results.PrimaryBaseSyntheticNodeTestResults;

            if (testResults == null)
                return;

            // Get the transaction execution time from when the test starts to when results are back
            // while taking the new synthetic agent's concurrency (running multi tests at the same time (excluding browser tests)) in account
            int realTotalExecutionTimeMs;
            var totalExecutionTimeMsOldStyle = testResults.TotalTimeMSecTransaction;

            // TryRemove pairs each recorded start with a single end. Example: a start at
            // 12:00:00.000 and an end at 12:00:02.500 give 2500 ms. A second end for the same key
            // finds no entry and uses the fallback.
            if (_testStartDateTimes.TryRemove(GetUniqueIdentifierForTest(test), out var testStartedAt))
            {
                // The int cast drops any fractional milliseconds.
                realTotalExecutionTimeMs = (int) (DateTime.UtcNow - testStartedAt).TotalMilliseconds;
            }
            else
            {
                // Use the old-style method for calculating total time run if there is no real total time available.
                realTotalExecutionTimeMs = totalExecutionTimeMsOldStyle;

                log?.From().Debug($"Monitor Stats: Failed to get test time for test id={test.TestKey}. Using old style TotalTime as fallback");
            }

            var hasSecondaryResult = (null != results.ResultsDataSecondary);
            var singleObjectTestResultData = results.SyntheticNodeSingleObjectTestResults;
            // The emulated view is read only when single-object data exists, and the HTML content
            // view only when emulated data exists. Each null therefore hides everything below it.
            var emulatedTestResultData = (null != singleObjectTestResultData) ? results.SyntheticNodeEmulatedTestResults : null;
            var htmlContentTestResultData = (null != emulatedTestResultData) ? results.SyntheticNodeTestResults : null;
            // pingData is set only when the primary results implement IPingData.
            var pingData = (testResults as IPingData)?.Ping;

            var isTestRunSuccessful = true;
            var isTestRunWithError = false;

            var totalNumberOfTriggeredAlertGroupItems = testResults.CountTriggeredAlertGroupItemsTransaction;
            int countDomains = 0, countUrls = 0, countScriptErrors = 0;
            List<GlobalVariableData> globalVariables = null;
            int globalVariableCount;
            var isError = (null != singleObjectTestResultData && singleObjectTestResultData.PageMetric.IsErrorAny) ? 1 : 0;
            int time;
            int clientTime;
            // A missing byte total counts as 0.
            long countTotalBytes = (null != singleObjectTestResultData) ? (singleObjectTestResultData.ByteLengthTotalPageTransaction ?? 0) : 0;

            // A test timestamp
            var testTimestamp = results.Timestamp;
            var sb = new StringBuilder();

            var httpRequestStatData = (null != emulatedTestResultData) ? emulatedTestResultData.RequestStatsDataTransaction : null;

            sb.Append("TEST-END:    ");

            sb.Append(test.GetCommonInfo(monitorTypeIdOverride));

            if (hasSecondaryResult)
                sb.Append(", verify-on-error");

            // total-sec always uses the results' own transaction time, not the measured one.
            // Example: 2345 ms is printed as 2.345.
            sb.AppendFormat(CultureInfo.InvariantCulture, ", total-sec={0:f3}", Math.Round(totalExecutionTimeMsOldStyle / 1000.0, 3));

            if (null != singleObjectTestResultData)
            {
                // Wire and client times are read only when single-object data exists, so they are
                // only logged in that case.
                clientTime = singleObjectTestResultData.ClientTimeMSecTransaction;
                time = singleObjectTestResultData.WireTimeMSecTransaction;

                if (null != emulatedTestResultData)
                {
                    // These counts stay 0 unless emulated data exists, and then they feed both the
                    // log line and the domain and URL metrics.
                    countUrls = emulatedTestResultData.GetUrlCountTransaction();
                    isError = emulatedTestResultData.GetUrlErrorCountTransaction();
                    countDomains = emulatedTestResultData.GetDomainCountTransaction();

                    if (null != htmlContentTestResultData)
                    {
                        // Each millisecond value is divided by 1000 and rounded to three decimals.
                        // For example, a DOM time of 1500 ms gives dom-sec=1.500.
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", dom-sec={0:f3}, render-sec={1:f3}, doc-complete-sec={2:f3}, title-sec={3:f3}",
                                        Math.Round(htmlContentTestResultData.DomTimeMSecTransaction / 1000.0, 3),
                                        Math.Round(htmlContentTestResultData.StartRenderingTimeMSecTransaction / 1000.0, 3), Math.Round(
                                            htmlContentTestResultData.DocumentCompleteTimeMSecTransaction / 1000.0, 3),
                                        Math.Round(htmlContentTestResultData.TitleTimeMSecTransaction / 1000.0, 3));

                        // Each browser timing below is appended only when it has a value, so
                        // absent measurements leave no field at all.
                        if (htmlContentTestResultData.AverageFramesPerSecond.HasValue)
                            sb.Append($", fps={htmlContentTestResultData.AverageFramesPerSecond}");

                        if (htmlContentTestResultData.FirstContentfulPaintTimeMSec.HasValue)
                            sb.Append($", fcp={htmlContentTestResultData.FirstContentfulPaintTimeMSec}");

                        if (htmlContentTestResultData.FirstPaintTimeMSec.HasValue)
                            sb.Append($", fp={htmlContentTestResultData.FirstPaintTimeMSec}");

                        if (htmlContentTestResultData.TimeToInteractiveMSec.HasValue)
                            sb.Append($", tti={htmlContentTestResultData.TimeToInteractiveMSec}");

                        if (htmlContentTestResultData.VisuallyCompleteTimeMSec.HasValue)
                            sb.Append($", vct={htmlContentTestResultData.VisuallyCompleteTimeMSec}");

                        if (htmlContentTestResultData.LargestContentfulPaintTimeMSec.HasValue)
                            sb.Append($", lcp={htmlContentTestResultData.LargestContentfulPaintTimeMSec}");

                        // Layout shift is formatted with four decimals, for example 0.1 gives
                        // 0.1000.
                        if (htmlContentTestResultData.CumulativeLayoutShift.HasValue)
                            sb.Append($", cls={htmlContentTestResultData.CumulativeLayoutShift?.ToString("f4")}");

                        if (htmlContentTestResultData.TotalBlockingTimeMSec.HasValue)
                            sb.Append($", tbt={htmlContentTestResultData.TotalBlockingTimeMSec}");
                    }

                    // Domain, URL and byte counts are logged only when emulated data exists.
                    // Without it, total bytes are still used for the ObjectSize metric.
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", domains={0}, urls={1}, total-bytes={2}",
                                    countDomains, countUrls, countTotalBytes);

                    // URL errors and alert counts are printed only when positive, to keep the line
                    // short for clean runs.
                    if (0 < isError)
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", url-errors={0}", isError);

                    if (0 < totalNumberOfTriggeredAlertGroupItems)
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", alerts={0}", totalNumberOfTriggeredAlertGroupItems);

                    if (null != htmlContentTestResultData)
                    {
                        // Script errors are counted only for HTML content tests.
                        countScriptErrors = htmlContentTestResultData.CountScriptErrorsTransaction;

                        if (0 < countScriptErrors)
                            sb.AppendFormat(CultureInfo.InvariantCulture, ", script-errors={0}", countScriptErrors);
                    }

                    globalVariables = emulatedTestResultData.ListGlobalVariables;
                    globalVariableCount = emulatedTestResultData.CountGlobalVariables;

                    // Global variables are added here only when the emulated results report at
                    // least one.
                    if (0 < globalVariableCount)
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", global-vars={0}",
                            LoggingUtilities.SerializedGlobalVariableData(globalVariables));
                }

                // Wire and client times of 0 or less are left out of the line.
                if (0 < time)
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", wire-sec={0:f3}", Math.Round(time / 1000.0, 3));

                if (0 < clientTime)
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", client-sec={0:f3}", Math.Round(clientTime / 1000.0, 3));
            }

            if (null != testResults)
            {
                var actualRuntime = testResults.ActualRuntime;

                // DateTime.MinValue means the actual runtime was not set. The expected runtime is
                // printed only when an actual runtime is, and only if it is also set.
                if (!actualRuntime.Equals(DateTime.MinValue))
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", act-rt={0}",
                                    DateTimeUtility.GetString(actualRuntime, DateTimeUtility.Format.ShortDateAndMilliseconds));

                    var expectedRuntime = testResults.ExpectedRuntime;

                    if (expectedRuntime != null && !expectedRuntime.Equals(DateTime.MinValue))
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", exp-rt={0}",
                                        DateTimeUtility.GetString(expectedRuntime.Value, DateTimeUtility.Format.ShortDateAndMilliseconds));
                }

                if (null != httpRequestStatData)
                {
                    var httpRequestStats = httpRequestStatData.ToString();

                    // The request statistics text is appended as-is, so it should already be in
                    // comma-separated key=value form.
                    if (false == string.IsNullOrEmpty(httpRequestStats))
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", {0}", httpRequestStats);
                }

                // This flag is appended last among the result fields, after the timing and request
                // data.
                if (testResults.DidInsightTimeoutTransaction)
                    sb.Append(", insight_timeout");
            }

            sb.AppendFormat(CultureInfo.InvariantCulture, ", global-vars={0}",
                LoggingUtilities.SerializedGlobalVariableData(globalVariables));

            // The line is logged before any metric is written, so a failure while adding metrics
            // does not suppress the log.
            log?.Info(sb.ToString());

            // Metrics are written only when a metric job is supplied. The test-run statistic at
            // the end is recorded either way.
            if (null != timeIntervalMetricJob)
            {
                if (null != singleObjectTestResultData)
                {
                    // The domain and URL metrics are added only when at least one domain was
                    // counted. This needs emulated data, because without it countDomains stays 0.
                    if (0 < countDomains)
                    {
                        timeIntervalMetricJob.AddMetric($"{timeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.Domains}",
                                                        testTimestamp, 0, true,
                                                        countDomains, false);

                        timeIntervalMetricJob.AddMetric($"{timeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.Urls}",
                                                        testTimestamp, 0, true,
                                                        countUrls, false);
                    }

                    timeIntervalMetricJob.AddMetric($"{timeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.UrlErrorCount}",
                                                    testTimestamp, 0, true,
                                                    isError, false);

                    timeIntervalMetricJob.AddMetric($"{timeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.ObjectSize}",
                                                    testTimestamp, 0, true,
                                                    countTotalBytes, true);

                    // With single-object data, success means no URL or page errors. isError is
                    // either the page flag (0 or 1) or the URL error count.
                    isTestRunSuccessful = (0 == isError);

                    if (0 < totalNumberOfTriggeredAlertGroupItems)
                    {
                        // Each triggered alert group item is recorded under its dictionary key,
                        // with its trigger value cast to long.
                        var triggeredAlertGroupItemDictionary = testResults.DictionaryTriggeredAlertGroupItems;

                        if (null != triggeredAlertGroupItemDictionary)
                        {
                            foreach (var keyValuePair in triggeredAlertGroupItemDictionary)
                            {
                                timeIntervalMetricJob
                                    .AddMetric($"{timeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.TriggerValue}",
                                               testTimestamp, keyValuePair.Key, true,
                                               (long)keyValuePair.Value.TriggerValue, false);
                            }
                        }

                        if (null != emulatedTestResultData)
                        {
                            // Walks every following step and adds the trigger values from that
                            // step's own dictionary.
                            for (var nextStep = emulatedTestResultData.NextStep; null != nextStep; nextStep = nextStep.NextStep)
                            {
                                triggeredAlertGroupItemDictionary = nextStep.DictionaryTriggeredAlertGroupItems;

                                if (null != triggeredAlertGroupItemDictionary)
                                {
                                    foreach (var keyValuePair in triggeredAlertGroupItemDictionary)
                                    {
                                        timeIntervalMetricJob
                                            .AddMetric($"{timeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.TriggerValue}",
                                                       testTimestamp, keyValuePair.Key, true,
                                                       (long)keyValuePair.Value.TriggerValue, false);
                                    }
                                }
                            }
                        }
                    }

                    // A positive page error code marks the run as having an error. The code itself
                    // is stored as the metric's key with a value of 0.
                    if (0 < singleObjectTestResultData.PageMetric.ErrorCode)
                    {
                        isTestRunWithError = true;

                        timeIntervalMetricJob
                            .AddMetric(
                                $"{timeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.OperationCodeEmulatedOverall}",
                                testTimestamp, singleObjectTestResultData.PageMetric.ErrorCode, true, 0, false);
                    }

                    // Per-object error codes are recorded when there is more than one URL error,
                    // or exactly one while the emulated page metric has error code 0.
                    if (null != emulatedTestResultData &&
                        (1 < isError ||
                              (1 == isError && 0 == emulatedTestResultData.PageMetric.ErrorCode)))
                    {
                        // Each error code in the list becomes its own metric entry, with the code
                        // as the key and a value of 0.
                        var objectErrorList = emulatedTestResultData.GetObjectErrorList();
                        var countErrors = objectErrorList.Count;

                        for (var index = 0; index < countErrors; index++)
                        {
                            timeIntervalMetricJob
                                .AddMetric(
                                    $"{timeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.OperationCodeEmulatedObject}",
                                    testTimestamp, objectErrorList[index], true, 0, false);
                        }
                    }
                }
                else
                {
                    // Without single-object data, success depends on the monitor type. The results
                    // must be of the matching type and report no error, and any type not listed
                    // counts as a failure.
                    switch (results.MonitorTypeValue)
                    {
                        case AvailableMonitorType.Synthetic:
                        case AvailableMonitorType.TransactionalSynthetic:
                        case AvailableMonitorType.GetHtml:
                        {
                            // The three page-style monitor types share the DNS-trace result type
                            // for this check.
                            var castObject = testResults as SyntheticNodeDnsTraceTestResultsData;
                            isTestRunSuccessful = (null != castObject) && !castObject.HasError;
                            break;
                        }

                        case AvailableMonitorType.Ping:
                        {
                            var castObject = testResults as SyntheticNodePingTestResultsData;
                            // Clearing pingData here means the round-trip metric below is not
                            // written for ping monitors in this branch.
                            pingData = null;
                            isTestRunSuccessful = (null != castObject) && !castObject.HasError;
                            break;
                        }

                        case AvailableMonitorType.Traceroute:
                        {
                            var castObject = testResults as SyntheticNodeTraceRouteTestResultsData;
                            isTestRunSuccessful = (null != castObject) && !castObject.HasError;
                            break;
                        }

                        case AvailableMonitorType.Ftp:
                        {
                            var castObject = testResults as SyntheticNodeFtpTestResultsData;
                            isTestRunSuccessful = (null != castObject) && !castObject.HasError;
                            break;
                        }

                        case AvailableMonitorType.PortTcp:
                        {
                            var castObject = testResults as SyntheticNodePortTcpTestResultsData;
                            isTestRunSuccessful = (null != castObject) && !castObject.HasError;
                            break;
                        }

                        case AvailableMonitorType.Websocket:
                        {
                            var castObject = testResults as SyntheticNodeWebSocketTestResultsData;
                            isTestRunSuccessful = (null != castObject) && !castObject.HasError;
                            break;
                        }

                        case AvailableMonitorType.Ntp:
                        {
                            var castObject = testResults as SyntheticNodeNtpTestResultsData;
                            isTestRunSuccessful = (null != castObject) && !castObject.HasError;
                            break;
                        }

                        case AvailableMonitorType.Wifi:
                        {
                            var castObject = testResults as SyntheticNodeWifiTestResultsData;
                            // A Wifi run also needs Wifi data to count as successful.
                            isTestRunSuccessful = (null != castObject) && (null != castObject.Wifi) && !castObject.HasError;
                            break;
                        }

                        default:
                            isTestRunSuccessful = false;
                            break;
                    }
                }

                // Both time metrics use the same success flag. This one stores the results' own
                // transaction time.
                timeIntervalMetricJob.AddMetric($"{timeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.Time}",
                                                testTimestamp, 0,
                                                isTestRunSuccessful, totalExecutionTimeMsOldStyle, false);

                // The same key with a "NewTestTime" suffix stores the measured time, or the
                // fallback when no start time was found.
                timeIntervalMetricJob.AddMetric($"{timeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.Time}NewTestTime",
                                                testTimestamp, 0,
                                                isTestRunSuccessful, realTotalExecutionTimeMs, false);

                // Round-trip time is recorded only when ping data remains, and counts as
                // successful when the ping reported no error.
                if (null != pingData)
                {
                    timeIntervalMetricJob.AddMetric($"{timeIntervalMetricPrefix}{AvailableSyntheticNodeTimeIntervalKey.RoundTripTime}",
                                                    testTimestamp, 0,
                                                    !pingData.HasError, pingData.SpanMSec, false);
                }
            }

            // This is recorded whenever primary results exist, even with no logger or metric job,
            // and it uses the measured (or fallback) time.
            MonitorStatsCollector.AddTestRunMetric(results.MonitorTypeValue, isTestRunSuccessful, isTestRunWithError, realTotalExecutionTimeMs);
        }
    }
}
