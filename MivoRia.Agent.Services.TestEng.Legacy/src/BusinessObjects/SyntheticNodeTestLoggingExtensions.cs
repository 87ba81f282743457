/*
 * Writes start and end log lines for synthetic node tests and records end-of-test time-interval
 * metrics. LogTestStart stamps the current UTC time in a static concurrent map keyed by test key
 * plus monitor type. LogTestEnd removes that entry to measure wall-clock duration, so each end
 * should follow a start for the same key; otherwise it falls back to the total time the results
 * report. LogTestEnd builds one TEST-END line from whichever result layers are present. When given
 * a metric job, it then adds counts, error codes, alert triggers, a validity flag and two
 * test-time metrics. GetCommonInfo supplies the shared identifying prefix.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;

using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Hawk.Synthetic.Library;

namespace MivoRia.Agent.Services.TestEng.Legacy.BusinessObjects
{
    public static class SyntheticNodeTestLoggingExtensions
    {
        // This map is used to find the time used to finish a test so we can output it as a metricjob thing.
        private static ConcurrentDictionary<string, DateTime> _testStartDateTimes = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// The two parts are joined with no separator, so TestKey 12 with type 3 and TestKey 1 with
        /// type 23 both give "123". A second run under the same key also shares one map entry.
        /// </summary>
        private static string GetUniqueIdentifierForTest(SyntheticNodeTest test)
        {
            return $"{test.TestKey}{test.MonitorTypeId}";
        }

        /// <summary>
        /// Produces text such as "test_id=42, manual, html, g=3, ua=2". Html and transaction labels
        /// are exclusive, with html taking precedence. When an override is passed, "m=" with that
        /// value replaces the group number.
        /// </summary>
        public static string GetCommonInfo( this SyntheticNodeTest test, byte? monitorTypeIdOverride = null )
        {
            var msgBuilder = new StringBuilder();
            msgBuilder.AppendFormat(CultureInfo.InvariantCulture, "test_id={0}, ", test.TestKey);
            if (test.IsManualTest) msgBuilder.Append("manual, ");
            if (test.IsHtmlContentTest) msgBuilder.Append("html, ");
            else if (test.IsTransactionalTest) msgBuilder.Append("transaction, ");
            if (!monitorTypeIdOverride.HasValue) { msgBuilder.AppendFormat(CultureInfo.InvariantCulture, "g={0}", test.GroupNumber); } else { msgBuilder.AppendFormat(CultureInfo.InvariantCulture, "m={0}", monitorTypeIdOverride.Value); }
            if (test.EmulatedPlusUserAgentType is not 0) msgBuilder.AppendFormat(CultureInfo.InvariantCulture, ", ua={0}", test.EmulatedPlusUserAgentType);
            return msgBuilder.ToString();
        }

        /// <summary>
        /// Records the start time before anything else, so the timer is set even when log is null.
        /// A repeated start for the same key overwrites the earlier time and restarts the
        /// measurement.
        /// </summary>
        public static void LogTestStart(this SyntheticNodeTest test, ILogger log, string extraInfo = null, byte? monitorTypeIdOverride = null)
        {
            _testStartDateTimes[GetUniqueIdentifierForTest(test)] = DateTime.UtcNow;
            var msgBuilder = new StringBuilder();
            msgBuilder.AppendFormat(CultureInfo.InvariantCulture, "TEST-START:  {0}{1}", test.ToStringOverride(monitorTypeIdOverride), extraInfo ?? string.Empty);
            // Details go on a following line only when the global flag is on and the details text
            // is non-empty.
            if (MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility.ShowDetails)
            {
                string details = test.GetDetails() ?? string.Empty;
                if (0 < details.Length) msgBuilder.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}", details);
            }
            log?.Info(msgBuilder.ToString());
        }

        /// <summary>
        /// Assumes LogTestStart ran earlier for the same test key and monitor type; that pairing is
        /// what gives the measured duration used in the NewTestTime metric.
        /// </summary>
        public static void LogTestEnd(
            this SyntheticNodeTest test,
            ILogger log,
            Results results,
            TimeIntervalMetricJob timeIntervalMetricJob,
            string timeIntervalMetricPrefix,
            byte? monitorTypeIdOverride = null )
        {
            PrimaryBaseSyntheticNodeTestResultsData primaryResults = results.PrimaryBaseSyntheticNodeTestResults;
            // Leaving here skips logging and metrics entirely, and the start time recorded for
            // this test stays in the map because TryRemove has not run yet.
            if (primaryResults is null) { return; }
            // This reported total drives the total-sec log field and the TestTime metric; only the
            // NewTestTime metric uses the measured duration.
            int wrongTotalTimeMSecTransaction = primaryResults.TotalTimeMSecTransaction;

            // start the new Metrics logic (getting the absolute time by subtracting the logged start time from now)

            int totalTimeMSecTransaction;
            // TryRemove consumes the entry, so a second end without a new start takes the
            // fallback. Example: start at 10:00:00.000 and end at 10:00:02.750 give 2750 ms, with
            // fractions of a millisecond truncated by the int cast.
            if (_testStartDateTimes.TryRemove(GetUniqueIdentifierForTest(test), out DateTime start))
            {
                totalTimeMSecTransaction = (int)(DateTime.UtcNow - start).TotalMilliseconds;
            }
            else
            {
                totalTimeMSecTransaction = wrongTotalTimeMSecTransaction;
                log?.From().Debug($"Monitor Stats: Failed to get test time for test id={test.TestKey}. Using old style TotalTime as fallback");
            }

            // end the new Metrics logic

            bool hasVerifyOnError = results.ResultsDataSecondary is not null;
            SyntheticNodeSingleObjectTestResultsData singleObjectResults = results.SyntheticNodeSingleObjectTestResults;
            // The result layers are gated in a chain: emulated results are read only when
            // single-object results exist, and web results only when emulated results exist. Later
            // checks on the inner layers therefore imply the outer ones.
            SyntheticNodeEmulatedTestResultsData emulatedResults = singleObjectResults is null ? null : results.SyntheticNodeEmulatedTestResults;
            SyntheticNodeTestResultsData webResults = emulatedResults is null ? null : results.SyntheticNodeTestResults;
            // Ping data is taken from any primary result type that implements IPingData; the ping
            // monitor branch below clears it again.
            IPingData pingData = primaryResults as IPingData;
            PingData pingSpanData = pingData?.Ping;
            bool configIsValid = false;

            int countTriggeredAlertGroupItems = primaryResults.CountTriggeredAlertGroupItemsTransaction;
            int countDomains = 0;
            int countGlobalVariables = 0;
            int countUrls = 0;
            List<GlobalVariableData> listGlobalVariables = null;
            int countScriptErrors;
            // Starts as 1 when the page metric reports any error, else 0; the emulated layer's own
            // count replaces it when present.
            int countUrlErrors = singleObjectResults is null ? 0 : (singleObjectResults.PageMetric.IsErrorAny ? 1 : 0);
            int wireTimeMSecTransaction;
            // A missing byte length counts as 0 bytes.
            long byteLengthTotalPageTransaction = singleObjectResults is null ? 0L : singleObjectResults.ByteLengthTotalPageTransaction.GetValueOrDefault();
            DateTime recordTime = results.Timestamp;
            StringBuilder msg = new StringBuilder();

            HttpRequestStatsData requestStats = emulatedResults is null ? null : emulatedResults.RequestStatsDataTransaction;

            msg.Append("TEST-END:    ");
            msg.Append(test.GetCommonInfo(monitorTypeIdOverride));
            if (hasVerifyOnError) msg.Append(", verify-on-error");
            // Milliseconds become seconds with three decimals, e.g. 2345 ms prints as
            // "total-sec=2.345".
            msg.AppendFormat(CultureInfo.InvariantCulture, ", total-sec={0:f3}", Math.Round(wrongTotalTimeMSecTransaction / 1000.0, 3));
            if (singleObjectResults is not null)
            {
                int clientTimeMSecTransaction = singleObjectResults.ClientTimeMSecTransaction;
                wireTimeMSecTransaction = singleObjectResults.WireTimeMSecTransaction;
                if (emulatedResults is not null)
                {
                    countUrls = emulatedResults.GetUrlCountTransaction();
                    countUrlErrors = emulatedResults.GetUrlErrorCountTransaction();
                    countDomains = emulatedResults.GetDomainCountTransaction();

                    if (webResults is not null)
                    {
                        msg.AppendFormat(CultureInfo.InvariantCulture,
                            ", dom-sec={0:f3}, render-sec={1:f3}, doc-complete-sec={2:f3}, title-sec={3:f3}",
                            Math.Round(webResults.DomTimeMSecTransaction / 1000.0, 3),
                            Math.Round(webResults.StartRenderingTimeMSecTransaction / 1000.0, 3),
                            Math.Round(webResults.DocumentCompleteTimeMSecTransaction / 1000.0, 3),
                            Math.Round(webResults.TitleTimeMSecTransaction / 1000.0, 3) );
                        // These optional browser timings are appended only when measured. They use
                        // string interpolation, so unlike the surrounding fields they follow the
                        // current culture, and cls is printed with four decimals.
                        if (webResults.AverageFramesPerSecond.HasValue) msg.Append($", fps={webResults.AverageFramesPerSecond}");
                        if (webResults.FirstContentfulPaintTimeMSec.HasValue) msg.Append($", fcp={webResults.FirstContentfulPaintTimeMSec}");
                        if (webResults.FirstPaintTimeMSec.HasValue) msg.Append($", fp={webResults.FirstPaintTimeMSec}");
                        if (webResults.TimeToInteractiveMSec.HasValue) msg.Append($", tti={webResults.TimeToInteractiveMSec}");
                        if (webResults.VisuallyCompleteTimeMSec.HasValue) msg.Append($", vct={webResults.VisuallyCompleteTimeMSec}");
                        if (webResults.LargestContentfulPaintTimeMSec.HasValue) msg.Append($", lcp={webResults.LargestContentfulPaintTimeMSec}");
                        if (webResults.CumulativeLayoutShift.HasValue) msg.Append($", cls={webResults.CumulativeLayoutShift:f4}");
                        if (webResults.TotalBlockingTimeMSec.HasValue) msg.Append($", tbt={webResults.TotalBlockingTimeMSec}");
                    }
                    msg.AppendFormat(CultureInfo.InvariantCulture, ", domains={0}, urls={1}, total-bytes={2}",
                        countDomains, countUrls, byteLengthTotalPageTransaction);
                    // Error, alert and script-error fields are omitted when zero, keeping the line
                    // short for clean runs.
                    if (0 < countUrlErrors) msg.AppendFormat(CultureInfo.InvariantCulture, ", url-errors={0}", countUrlErrors);
                    if (0 < countTriggeredAlertGroupItems) msg.AppendFormat(CultureInfo.InvariantCulture, ", alerts={0}", countTriggeredAlertGroupItems);
                    if (webResults is not null)
                    {
                        countScriptErrors = webResults.CountScriptErrorsTransaction;
                        if (0 < countScriptErrors) msg.AppendFormat(CultureInfo.InvariantCulture, ", script-errors={0}", countScriptErrors);
                    }

                    // The variable list is captured only here. The listing further down relies on
                    // a positive count implying that this assignment ran.
                    listGlobalVariables = emulatedResults.ListGlobalVariables;
                    countGlobalVariables = emulatedResults.CountGlobalVariables;

                    if (0 < countGlobalVariables)
                    {
                        msg.AppendFormat(CultureInfo.InvariantCulture, ", global-vars={0}", countGlobalVariables);
                    }
                }
                // wireTimeMSecTransaction is assigned only inside this single-object block, which
                // is why its use stays inside it as well.
                if (0 < wireTimeMSecTransaction) msg.AppendFormat(CultureInfo.InvariantCulture, ", wire-sec={0:f3}", Math.Round(wireTimeMSecTransaction / 1000.0, 3));
                if (0 < clientTimeMSecTransaction) msg.AppendFormat(CultureInfo.InvariantCulture, ", client-sec={0:f3}", Math.Round(clientTimeMSecTransaction / 1000.0, 3));
            }

            if (primaryResults is not null)
            {
                DateTime actualRuntime = primaryResults.ActualRuntime;
                // DateTime.MinValue marks an unset runtime. The expected runtime is printed only
                // alongside a set actual runtime, and only when it too is set.
                if (!actualRuntime.Equals(DateTime.MinValue))
                {
                    msg.AppendFormat(CultureInfo.InvariantCulture,
                        ", act-rt={0}",
                        DateTimeUtility.GetString(actualRuntime, DateTimeUtility.Format.LocalYmdHmsAmpmZoneAbbr));

                    DateTime? expectedRuntime = primaryResults.ExpectedRuntime;
                    if (expectedRuntime.HasValue && !expectedRuntime.Equals(DateTime.MinValue))
                    {
                        msg.AppendFormat(CultureInfo.InvariantCulture,
                            ", exp-rt={0}",
                            DateTimeUtility.GetString(expectedRuntime.Value, DateTimeUtility.Format.LocalYmdHmsAmpmZoneAbbr));
                    }
                }
                if (requestStats is not null)
                {
                    string requestStatsString = requestStats.ToString();
                    if (!string.IsNullOrEmpty(requestStatsString)) msg.AppendFormat(CultureInfo.InvariantCulture, ", {0}", requestStatsString);
                }
                if (primaryResults.DidInsightTimeoutTransaction) msg.Append(", insight_timeout");
            }

            if (countGlobalVariables > 0)
            {
                // No newline precedes this header, so it continues the summary line. Each variable
                // then follows on its own indented line, e.g. "    > token="abc"".
                msg.AppendLine("  Global variables set:");
                listGlobalVariables.ForEach(g_ => msg.AppendLine($"    > {g_.KeyName}=\"{g_.Value}\"".ToString(CultureInfo.InvariantCulture)));
            }

            log?.Info(msg.ToString());

            // Add all of the time-interval metrics
            if (timeIntervalMetricJob is not null)
            {
                // Only single-object results produce count, byte and error-code metrics. Other
                // monitor types only decide the validity flag, from their type-specific result
                // class.
                if (singleObjectResults is not null)
                {
                    if (0 < countDomains)
                    {
                        // The URL count metric is written only together with a positive domain
                        // count. The URL error and byte metrics are always written for
                        // single-object results.
                        timeIntervalMetricJob.AddMetric(timeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.Domains.ToString(), recordTime, 0, true, countDomains);
                        timeIntervalMetricJob.AddMetric(timeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.Urls.ToString(), recordTime, 0, true, countUrls);
                    }
                    timeIntervalMetricJob.AddMetric(timeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.UrlErrors.ToString(), recordTime, 0, true, countUrlErrors);
                    timeIntervalMetricJob.AddMetric(timeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.TotalBytesDownloaded.ToString(), recordTime, 0, true, byteLengthTotalPageTransaction, true);

                    // For web-style tests, the run counts as a valid configuration exactly when no
                    // URL errors were found.
                    configIsValid = (countUrlErrors == 0);

                    if (0 < countTriggeredAlertGroupItems)
                    {
                        IDictionary<int, SyntheticNodeTriggeredAlertGroupItemData> insightTriggers = primaryResults.DictionaryTriggeredAlertGroupItems;
                        if (insightTriggers is not null)
                        {
                            foreach (var pair in insightTriggers)
                            {
                                // One metric per triggered alert group item, with the dictionary
                                // key as object id and the trigger value cast to long.
                                timeIntervalMetricJob.AddMetric(timeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.InsightTriggersByObjectId.ToString(),
                                    recordTime, pair.Key, true, (long)pair.Value.TriggerValue);
                            }
                        }
                        if (emulatedResults is not null)
                        {
                            // The walk starts at emulatedResults.NextStep, so the emulated result
                            // object itself is not visited here; each later step contributes its
                            // own triggers.
                            for (SyntheticNodeEmulatedTestResultsData step = emulatedResults.NextStep; step is not null; step = step.NextStep)
                            {
                                insightTriggers = step.DictionaryTriggeredAlertGroupItems;
                                if (insightTriggers is not null)
                                {
                                    foreach (var pair in insightTriggers)
                                    {
                                        timeIntervalMetricJob.AddMetric(timeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.InsightTriggersByObjectId.ToString(),
                                            recordTime, pair.Key, true, (long)pair.Value.TriggerValue);
                                    }
                                }
                            }
                        }
                    }

                    // The page error code is passed as the object id with a metric value of 0, so
                    // each distinct code forms its own series.
                    if (0 < singleObjectResults.PageMetric.ErrorCode)
                    {
                        timeIntervalMetricJob.AddMetric(timeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.PrimaryErrorCodesByObjectId.ToString(),
                            recordTime, singleObjectResults.PageMetric.ErrorCode, true, 0 );
                    }

                    if (emulatedResults is not null)
                    {
                        // Secondary URL errors are recorded when there are several errors, or
                        // exactly one while the page itself has no error code. With one error and
                        // a non-zero page code, that error is the page's, already recorded above.
                        if (1 < countUrlErrors || (1 == countUrlErrors && emulatedResults.PageMetric.ErrorCode is 0))
                        {
                            IList<int> urlErrorList = emulatedResults.GetObjectErrorList();
                            for (int i = 0, n = urlErrorList.Count; i < n; i++)
                            {
                                timeIntervalMetricJob.AddMetric(timeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.SecondaryErrorCodesByUrlIndex.ToString(),
                                    recordTime, urlErrorList[i], true, 0 );
                            }
                        }
                    }
                }
                else if (results.MonitorTypeValue is AvailableMonitorType.DnsTrace or AvailableMonitorType.TracertDns or AvailableMonitorType.DnsEnum)
                {
                    SyntheticNodeDnsTraceTestResultsData dnsTraceData = primaryResults as SyntheticNodeDnsTraceTestResultsData;
                    configIsValid = dnsTraceData is not null && !dnsTraceData.HasError;
                }
                else if (results.MonitorTypeValue is AvailableMonitorType.PingMs or AvailableMonitorType.PingRange)
                {
                    // Clearing the span keeps the WirePing metric from being written for ping
                    // monitors.
                    SyntheticNodePingTestResultsData pingData2 = primaryResults as SyntheticNodePingTestResultsData;
                    pingSpanData = null;
                    configIsValid = pingData2 is not null && !pingData2.HasError;
                }
                else if (results.MonitorTypeValue is AvailableMonitorType.TraceRoute)
                {
                    SyntheticNodeTraceRouteTestResultsData traceRouteData = primaryResults as SyntheticNodeTraceRouteTestResultsData;
                    configIsValid = traceRouteData is not null && !traceRouteData.HasError;
                }
                else if (results.MonitorTypeValue is AvailableMonitorType.FtpDownload or AvailableMonitorType.FtpUpload)
                {
                    SyntheticNodeFtpTestResultsData ftpData = primaryResults as SyntheticNodeFtpTestResultsData;
                    configIsValid = ftpData is not null && !ftpData.HasError;
                }
                else if (results.MonitorTypeValue is AvailableMonitorType.PortTcp)
                {
                    SyntheticNodePortTcpTestResultsData portTcpData = primaryResults as SyntheticNodePortTcpTestResultsData;
                    configIsValid = portTcpData is not null && !portTcpData.HasError;
                }
                else if (results.MonitorTypeValue is AvailableMonitorType.PortWebSocket)
                {
                    SyntheticNodeWebSocketTestResultsData websocketPortData = primaryResults as SyntheticNodeWebSocketTestResultsData;
                    configIsValid = websocketPortData is not null && !websocketPortData.HasError;
                }
                else if (results.MonitorTypeValue is AvailableMonitorType.NtpTime)
                {
                    SyntheticNodeNtpTestResultsData ntpTimeResults = primaryResults as SyntheticNodeNtpTestResultsData;
                    configIsValid = ntpTimeResults is not null && !ntpTimeResults.HasError;
                }
                else if (results.MonitorTypeValue is AvailableMonitorType.Wifi)
                {
                    SyntheticNodeWifiTestResultsData wifiData = primaryResults as SyntheticNodeWifiTestResultsData;
                    // A Wifi result needs its Wifi payload present, as well as no error, to count
                    // as valid.
                    configIsValid = wifiData is not null && wifiData?.Wifi is not null && !wifiData.HasError;
                }

                // Monitor types not matched above leave configIsValid false. This metric carries
                // the reported total, while the NewTestTime metric that follows carries the
                // measured start-to-end duration under the same validity flag.
                timeIntervalMetricJob.AddMetric(timeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.TestTime.ToString(),
                    recordTime, 0, configIsValid, wrongTotalTimeMSecTransaction);

                // New test duration metric (start to finish)
                timeIntervalMetricJob.AddMetric(timeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.TestTime.ToString() + "NewTestTime",
                    recordTime, 0, configIsValid, totalTimeMSecTransaction);

                // The WirePing metric is marked valid when the ping span has no error, and carries
                // the span's milliseconds.
                if (pingSpanData is not null) timeIntervalMetricJob.AddMetric(timeIntervalMetricPrefix + AvailableSyntheticNodeTimeIntervalKey.WirePing.ToString(),
                    recordTime, 0, !pingSpanData.HasError, pingSpanData.SpanMSec);
            }
        }

    }
}
