/*
 * Sends queued test results to the schedule server in batches. HasMoreWebRequests drains up to 64
 * results from the shared ScheduleServerResponseQueueJobPool into _listResults, and
 * GetNextWebRequestUrl, AcquirePostData, GetJobDetails, ValidateResponseData and HandleException
 * all read that list as the current batch. The first entry of the batch supplies the query values.
 * The body is a MiniHar byte buffer for an emulated result, or a packed array when several normal
 * results go together. A response body that parses to a positive integer counts as success, and a
 * WebException puts the whole batch back on the queue for a later attempt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Har;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using MivoRia.Hawk.Synthetic.Library.Utility;
using SyntheticNodeUtility = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class ScheduleServerResponseJob : BaseServerWebRequestJob
    {
        /// <summary>
        /// Metric key made of the Schedule interval key plus a suffix; ValidateResponseData records
        /// the batch size under it.
        /// </summary>
        private static readonly string TimeIntervalKeyResultsCount = AvailableSyntheticNodeTimeIntervalKey.Schedule + "-ResultsCount";
        private ScheduleServerResponseQueueJobPool _scheduleServerResponseQueueJobPool;
        /// <summary>
        /// The current batch, rebuilt by each HasMoreWebRequests call and never larger than 64, so
        /// the capacity is preallocated to that size.
        /// </summary>
        private readonly List<Results> _listResults = new List<Results>(64);
        /// <summary>
        /// Composite format with eight placeholders, built once in Initialize and filled for each
        /// request in GetNextWebRequestUrl.
        /// </summary>
        private string _urlFormat;
        private TimeIntervalMetricJob _timeIntervalMetricJob;

        public ScheduleServerResponseJob()
            : base(
                AvailableSyntheticNodeTimeIntervalKey.Schedule.ToString(),
                SyntheticNodeUtility.ScheduleServerUrl)
        {
        }

        protected override void Initialize()
        {
            // The pool is a singleton that has to be created through
            // ScheduleServerResponseQueueJobPool.Init before this job initializes; without it the
            // job stops here with an exception.
            _scheduleServerResponseQueueJobPool = ScheduleServerResponseQueueJobPool.Instance;
            if (_scheduleServerResponseQueueJobPool == null)
            {
                throw new InvalidOperationException(
                    "The 'ScheduleServerResponseQueueJobPool' has not been instantiated.");
            }

            // May be null, in which case ValidateResponseData records no metrics.
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;

            // Two-stage format: doubled braces come out of this call as placeholders while the
            // single-brace ones take the literal parameter names, giving
            // "{0}?a=s&t={1}&mg={2}&w={3}&i={4}&n={5}&e={6}&g={7}", where {0} later becomes the
            // server URL and {1} to {7} the per-request values.
            _urlFormat = string.Format(CultureInfo.InvariantCulture, @"{{0}}?{0}={1}&{2}={{1}}&{3}={{2}}&{4}={{3}}&{5}={{4}}&{6}={{5}}&{7}={{6}}&{8}={{7}}",
                                       "a",
                                       "s",
                                       "t",
                                       "mg",
                                       "w",
                                       "i",
                                       "n",
                                       "e",
                                       "g");

            base.Initialize();
        }

        protected override bool HasMoreWebRequests()
        {
            // Clearing first means a batch left over from the previous request is never sent again
            // from here, whether it succeeded or failed with an exception other than WebException.
            _listResults.Clear();
            // When the pool is missing or not yet initialized, nothing is dequeued and the job
            // reports no work.
            if (_scheduleServerResponseQueueJobPool != null && _scheduleServerResponseQueueJobPool.IsInitialized)
            {
                const int maxWebRequestSize = 64;
                // Normal results are batched up to 64 per request; for example, 100 queued normal
                // results go out as 64 and then 36.
                while (_listResults.Count < maxWebRequestSize)
                {
                    var results = _scheduleServerResponseQueueJobPool.Dequeue();
                    if (results == null)
                    {
                        break;
                    }
                    else
                    {
                        var isNextEmulatedResults = GetEmulatedPlusFlag(results);
                        if (!isNextEmulatedResults
                            || _listResults.Count == 0) //< if it's an emulated-results, be sure to only add it if it's the first results in the list. Emulated-results are a POST call with a single result per POST. I.e. POST is not pooled like schedule responses are.
                        {
                            _listResults.Add(results);
                            if (isNextEmulatedResults)
                            {
                                // An emulated result taken as the first entry is sent alone, so
                                // dequeuing stops at once.
                                break;
                            }
                        }
                        else
                        {
                            // An emulated result met after normal ones cannot join this batch, so
                            // it goes back to the pool and the loop stops, leaving it for a later
                            // request where it can be first.
                            _scheduleServerResponseQueueJobPool.Enqueue(results);
                            break;
                        }
                    }
                }
            }

            return 0 < _listResults.Count;
        }

        protected override string GetNextWebRequestUrl()
        {
            var sb = new StringBuilder();

            // Every dequeued result is counted, so a batch of 5 normal results reports 5 in the
            // query, while an emulated batch reports 1.
            var estimatedNormalTestCountInWebRequest = _listResults.Count;
            // Only the first result's identifiers, timestamp and group go into the query; the
            // other batch entries travel in the POST body built by AcquirePostData.
            var testResults = _listResults[0];

            var isEmulatedTestResults = GetEmulatedPlusFlag(testResults);
            var primBaseSynTestResults = testResults.PrimaryBaseSyntheticNodeTestResults;
            // When the result carries no group, the monitor-type queue number cast to a byte is
            // used instead.
            var groupNumber = primBaseSynTestResults.GroupNumber ?? 
                              (byte)SyntheticNodeUtility.GetMonitorTypeQueue(testResults.MonitorTypeValue);

            var emulatedTestResultsData = testResults.SyntheticNodeEmulatedTestResults;
            var listGlobalVariableData = emulatedTestResultsData != null
                                            ? emulatedTestResultsData.ListGlobalVariables
                                            : null;

            // Global variables are present only on emulated results that carry them; they are
            // logged before upload and then sent as URL-encoded JSON in the last query value.
            if (listGlobalVariableData != null)
            {
                ILogger log = Log;
                if (log != null)
                {
                    var msg = new StringBuilder();
                    msg.AppendFormat(CultureInfo.InvariantCulture, "ScheduleServerResponseJob.GetNextWebRequestUrl: {0} Uploading ", GetJobDetails());
                    msg.Append(LoggingUtilities.SerializedGlobalVariableData(listGlobalVariableData));
                    log.Info(msg.ToString());
                }
            }

            // Argument order follows the template: URL, test id, group, report timestamp,
            // instantaneous id, batch count, emulated flag as 1 or 0, and the global-variable JSON
            // or an empty string.
            sb.AppendFormat(CultureInfo.InvariantCulture,
                            _urlFormat,
                            SyntheticNodeUtility.ScheduleServerUrl,
                            testResults.TestId,
                            groupNumber,
                            DateTimeUtility.GetString(testResults.ReportTimestamp, DateTimeUtility.Format.DateTime),
                            testResults.InstantaneousId,
                            estimatedNormalTestCountInWebRequest,
                            isEmulatedTestResults ? 1 : 0,
                            listGlobalVariableData != null ? HttpUtility.UrlEncode(MivoRia.Common.Core.IO.JsonObject.ConvertListToJsonObject(listGlobalVariableData).ToString()) : string.Empty);

            return sb.ToString();
        }

        protected override byte[] AcquirePostData()
        {
            // Stays null for a single normal result, whose data then goes only in the query
            // string, and also for an emulated result whose MiniHar log cannot be created.
            byte[] buf = null;
            var countTestResults = _listResults.Count;
            var testResults = _listResults[0];

            // If it's an emulated-test-result, create MiniHar bytecoded buffer 
            var isEmulatedTestResults = GetEmulatedPlusFlag(testResults);
            MiniHarLog miniHarLog = isEmulatedTestResults
                                        ? MiniHarUtility.Create(testResults.SyntheticNodeEmulatedTestResults)
                                        : null;
            if (miniHarLog != null)
            {
                // The MiniHar log built from the emulated result's data replaces the batch
                // encoding entirely.
                miniHarLog.Optimize();
                buf = miniHarLog.ConvertToByteArray();
            }
            else if (1 < countTestResults)
            {
                // Two or more normal results are packed together into one buffer.
                buf = ScheduleServerResponseData.ConvertToByteArray(_listResults);
            }

            return buf;
        }

        protected override string GetJobDetails()
        {
            var totalResults = _listResults.Count;
            // Details come from the first result only, with a null entry passed when the batch is
            // empty.
            return BaseServerWebRequestJob.GetJobDetails(0 < totalResults ? _listResults[0] : null, true);
        }

        protected override bool ValidateResponseData(byte[] responseData)
        {
            // The time is taken before logging, so the metrics show when the response arrived
            // rather than when logging finished.
            var responseEndUtc = DateTime.UtcNow;

            // The body is read as a decimal integer. A null, empty or non-numeric body leaves the
            // count at 0, and 0 or a negative count means failure; for example, the body "3" gives
            // success with count=3.
            var responseString = responseData != null ? Encoding.UTF8.GetString(responseData) : null;
            var slotsRequestedInt = 0;
            if (!string.IsNullOrEmpty(responseString))
                int.TryParse(responseString, out slotsRequestedInt);

            var isSuccessfulResponse = 0 < slotsRequestedInt;

            var log = Log;
            var currentRequestTimeSpanMSec = CurrentRequestTimeSpanMSec;
            var totalResults = _listResults.Count;
            if (log != null)
            {
                var msg = new StringBuilder();
                if (isSuccessfulResponse)
                {
                    msg.AppendFormat(CultureInfo.InvariantCulture, "ScheduleServerResponseJob.ValidateResponseData:  {0}span={1:f3}, len={2}, success (count={3})",
                                    GetJobDetails(),
                                    currentRequestTimeSpanMSec/1000.0,
                                    PostDataLength,
                                    slotsRequestedInt);
                }
                else
                {
                    msg.AppendFormat(CultureInfo.InvariantCulture, "ScheduleServerResponseJob.ValidateResponseData:  {0}span={1:f3}, len={2}, failure",
                                    GetJobDetails(),
                                    currentRequestTimeSpanMSec/1000.0,
                                    PostDataLength);
                }

                // Entries after the first are appended one per line, because GetJobDetails
                // describes only the first.
                if (1 < totalResults)
                {
                    for (var resultsIndex = 1; resultsIndex < totalResults; resultsIndex++)
                    {
                        msg.AppendFormat(CultureInfo.InvariantCulture, "\r\n\t> {0}",
                                            BaseServerWebRequestJob.GetJobDetails(_listResults[resultsIndex], false));
                    }
                }

                if (isSuccessfulResponse)
                {
                    log.Info(msg.ToString());
                }
                else
                {
                    log.Warn(msg.ToString());
                }
            }

            if (_syntheticNodeConfigurationJob != null)
            {
                // Activity is reported as true once any response arrives, even when the body marks
                // failure; HandleException reports false.
                _syntheticNodeConfigurationJob.IncrementScheduleServerActivity(true);
            }

            if (_timeIntervalMetricJob != null)
            {
                AddMetric(responseEndUtc, isSuccessfulResponse, (int)currentRequestTimeSpanMSec);
                // Records the batch size under the result-count key, passing 1 as the value
                // argument on success and 2 otherwise.
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeyResultsCount, responseEndUtc, isSuccessfulResponse ? 1 : 2, isSuccessfulResponse, totalResults);
            }

            // Always returns true, so a failure body is logged and counted here rather than
            // rejected.
            return true;
        }

        protected override void HandleException(Exception ex)
        {
            if (_syntheticNodeConfigurationJob != null)
            {
                _syntheticNodeConfigurationJob.IncrementScheduleServerActivity(false);
            }

            // The failed activity is counted first, and the base handling runs before any requeue.
            base.HandleException(ex);

            if (ex is System.Net.WebException)
            {
                // Only a WebException requeues the batch. Clearing right away drops this job's
                // references to results that the queue owns again.
                _scheduleServerResponseQueueJobPool.Enqueue(_listResults);
                _listResults.Clear();
            }
        }
    }
}
