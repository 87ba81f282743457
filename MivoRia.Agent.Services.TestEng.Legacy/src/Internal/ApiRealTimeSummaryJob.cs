// TestEng's ApiRealTimeSummaryJob for the Legacy.Internal job pool of the same name, after the Hawk node's
// (MivoRia.Hawk.Synthetic.Library.ApiRealTimeSummaryJob); the pool it serves is TestEng's own.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Threading;

using MivoRia.Agent.Services.Messages.Serializers.Json;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    /// <summary>
    /// Drains the real-time API queue job pool one result at a time and posts each result's data to
    /// its own URL. Initialize binds the shared pool, and each HasMoreWebRequests call dequeues the
    /// next result into _nextResult, which the URL, header, post-data and job-detail steps then
    /// read. DoWebRequest uploads the UTF-8 post text and keeps the uploader results.
    /// GetWaterfallMetrics turns those results into timing metrics, which are attached to the
    /// result before the pool's status for it is updated. A static counter and event, shared by
    /// every instance, let test-mode callers block until the last running job has found the queue
    /// empty.
    /// </summary>
    internal class ApiRealTimeSummaryJob : MivoRia.Hawk.Synthetic.Library.BaseServerWebRequestJob
    {

        /// <summary>
        /// The event is auto-reset, so each Set releases one waiter and then closes again; a caller
        /// can block here until a later Set.
        /// </summary>
        public static void WaitForEventTestModeQueueEmpty()
        { _eventTestModeQueueEmpty.WaitOne(); }

        public ApiRealTimeSummaryJob() : base(
            AvailableSyntheticNodeTimeIntervalKey.ApiRealTimeSummary.ToString(), null)
        {
            // Appends "-DataLength" to the job's time-interval key so the posted length is
            // recorded as a separate metric.
            _timeIntervalKeyDataLength = TimeIntervalKey + "-DataLength";

            _log = Log as Logger;
        }

        public override bool DoWork()
        {
            // The count spans every running instance, so only the job that brings it back to zero
            // can signal, and only in test mode with an empty queue.
            Interlocked.Increment(ref _activeJobs);

            var result = base.DoWork();

            if (Interlocked.Decrement(ref _activeJobs) == 0 &&
                IsInTestMode && IsTestModeQueueEmpty())
                SetEventTestModeQueueEmpty();

            return result;
        }

        private static void SetEventTestModeQueueEmpty()
        {
            _eventTestModeQueueEmpty.Set();
        }

        protected override byte[]? AcquirePostData()
        {
            // The text is kept in a field because ValidateResponseData later reads its length and
            // may log it.
            _postDataText = _nextResult.GetPostData();

            // No post text means no body is sent.
            byte[]? postData = _postDataText != null ? System.Text.Encoding.UTF8.GetBytes(_postDataText) : null;

            return postData;
        }

        protected override bool DoWebRequest()
        {
            var url = GetNextWebRequestUrl();
            string? headers;

            try
            {
                // Clears the previous request's state before this request's headers and body are
                // built.
                Clear();

                headers = GetNextWebRequestHeaders();

                PostData = AcquirePostData();

                // With RequestOverride set, the delegate's response is not checked, so no metrics
                // are recorded and the pool status is not updated for this result.
                if (RequestOverride == null)
                {
                    using var uploader = new HttpUploader(_log);
                    uploader.IgnoreSslFailures = IgnoreSslFailures;
                    // Both limits come from the Hawk library pool's static settings, not from this
                    // job.
                    uploader.ConnectTimeout = MivoRia.Hawk.Synthetic.Library.ApiRealTimeSummaryQueueJobPool.MaxConnectionPhaseDurationSec;
                    uploader.Timeout = MivoRia.Hawk.Synthetic.Library.ApiRealTimeSummaryQueueJobPool.MaxTransferDurationSec;

                    var wereDataUploaded = uploader.Upload(url, headers, PostData);
                    _uploadResults = uploader.Results;
                    if (wereDataUploaded)
                    {
                        // ValidateResponseData always returns true, so a finished upload counts as
                        // done here; the error code reaches the pool through UpdateStatus instead.
                        return ValidateResponseData(uploader.ResponseDataDecompressed);
                    }
                    // A failed upload is raised as a WebException so that the catch below records
                    // its metrics and a failed status.
                    throw new WebException(
                        string.Format(CultureInfo.InvariantCulture,
                                      $"HttpUploader - error={uploader.ErrorCode}"));
                }

                var responseData = RequestOverride(url, headers, "POST", PostData);
                return true;
            }
            catch (WebException ex)
            {
                _log.Warn(
                    "{0}.DoWebRequest - WebException - {1}url=\"{2}\", message=\"{3}\"",
                    GetType().Name, GetJobDetails(), url, ex.Message);
                // For a WebException, HandleException also attaches the waterfall metrics and
                // marks the result as failed in the pool.
                HandleException(ex);
                return false;
            }
            catch (Exception ex)
            {
                _log.Warn(
                    "{0}.DoWebRequest - {1} - {2}url=\"{3}\", message=\"{4}\"\r\n{5}",
                    GetType().Name, GetJobDetails(), ex.GetType().Name, url, ex.Message,
                    ex.StackTrace);
                HandleException(ex);
                return false;
            }
        }

        protected override string GetNextWebRequestHeaders()
        {
            var headers =
                BaseApiDataObserver.GetFinalizedRequestHeaders(
                    _nextResult.PostFormatType,
                    _nextResult.GenerateApiRealTimeRequestHeader());

            // Whitespace is trimmed, and empty headers become null.
            return !string.IsNullOrEmpty(headers) ? headers.Trim() : null;
        }

        protected override string GetNextWebRequestUrl() => _nextResult.Url;

        protected override string GetJobDetails()
        {
            // "NA" is used when the result carries no API data to describe.
            if (!_nextResult.HasApiData) return "NA";

            return string.Format(
                CultureInfo.InvariantCulture,
                "div_id={0}, {1}",
                _nextResult.ApiDataDivisionId,
                BaseServerWebRequestJob2.GetJobDetails(
                    _nextResult.ApiDataTestId,
                    _nextResult.ApiDataMonitorType,
                    _nextResult.ApiDataReportWindow,
                    true));
        }

        protected override void HandleException(Exception ex)
        {
            base.HandleException(ex);

            if (ex is WebException)
            {
                _nextResult.ApiMetric = GetWaterfallMetrics();
                _apiRealTimeSummaryQueueJobPool.UpdateStatus(_nextResult, false);
            }
        }

        protected override bool HasMoreWebRequests()
        {
            if (_apiRealTimeSummaryQueueJobPool != null && _apiRealTimeSummaryQueueJobPool.IsInitialized)
            {
                // A null dequeue ends the loop; if the pool is missing or not initialized, the
                // loop ends as well.
                _nextResult = _apiRealTimeSummaryQueueJobPool.Dequeue();
            }
            else
            {
                _nextResult = null;
            }

            return _nextResult != null;
        }

        protected override void Initialize()
        {
            // The pool must be created before the job is initialized, or initialization stops with
            // an exception.
            _apiRealTimeSummaryQueueJobPool = ApiRealTimeSummaryQueueJobPool.Instance ??
                                              throw new InvalidOperationException(
                                                  "The 'ApiRealTimeSummaryQueueJobPool' has not been " +
                                                  "instantiated.");

            base.Initialize();
        }

        protected override bool ValidateResponseData(byte[] data)
        {
            // The start time is read first so that both metrics below carry the request's start
            // time.
            var startRequestDateTimeUtc = StartRequestTimeUtc;

            var metric      = GetWaterfallMetrics();
            var isValidCode = metric.ErrorCode == 0;
            var monitorType = _nextResult.HasApiData ? _nextResult.ApiDataMonitorType : default(AvailableMonitorType);

            // This is the length in characters of the post text, not in encoded bytes.
            var dataLength = _postDataText != null ? _postDataText.Length : 0;
            if (ApiRealTimeSummaryQueueJobPool.ShowApi && 0 < dataLength)
            {
                ApiRealTimeSummaryQueueJobPool.LogApiPostData(_log, _postDataText);
            }

            // The span is shown in seconds, so 1234 ms prints as 1.234.
            var responseLine = string.Format(CultureInfo.InvariantCulture,
                "ApiRealTimeSummaryJob.ValidateWebResponse - {0}span={1:f3}, len={2}, retcode={3}, {4}",
                GetJobDetails(), CurrentRequestTimeSpanMSec / 1000d, dataLength, metric.ErrorCode,
                isValidCode ? "success" : "failure");

            if (isValidCode)
            {
                _log.Info(responseLine);
            }
            else
            {
                _log.Warn(responseLine);
            }

            // The request duration goes under the job's own key, while the data length goes under
            // the "-DataLength" key with the monitor type as its object id.
            AddMetric(startRequestDateTimeUtc, isValidCode, (int)CurrentRequestTimeSpanMSec);

            TimeIntervalMetricJobObject?.AddMetric(_timeIntervalKeyDataLength, startRequestDateTimeUtc,
                                                   (byte)monitorType, isValidCode, dataLength);

            // The metric is attached before UpdateStatus so that the pool sees it with the status.
            _nextResult.ApiMetric = metric;
            _apiRealTimeSummaryQueueJobPool.UpdateStatus(_nextResult, isValidCode);

            return true;
        }

        private SyntheticNodeWaterfallMetric GetWaterfallMetrics()
        {
            var metric = new SyntheticNodeWaterfallMetric(_uploadResults.Url);

            // Codes outside 0 to 65535 throw instead of being cut short by the ushort cast.
            var rawError = (int)_uploadResults.ErrorCode;
            if ((rawError < 0) || (rawError > ushort.MaxValue))
            {
                throw new InvalidOperationException(
                    $"HttpUploader returned an out-of-range value: {rawError} for request to URL: " +
                    $"{_uploadResults.Url}");
            }
            metric.ErrorCode = (ushort)_uploadResults.ErrorCode;

            metric.StartTimeMSec = 0;
            metric.DnsTimeMSec = SanitizeMetricValue(
                nameof(_uploadResults.NameLookupTime), _uploadResults.NameLookupTime);
            metric.ConnectTimeMSec = SanitizeMetricValue(
                nameof(_uploadResults.ConnectTime), _uploadResults.ConnectTime);
            metric.SslTimeMSec = SanitizeMetricValue(
                nameof(_uploadResults.AppConnectTime), _uploadResults.AppConnectTime);

            // Each phase is the difference of two cumulative times; a StartTransferTime of 200 and
            // a PreTransferTime of 150 give a wait of 50.
            metric.WaitTimeMSec = SanitizeMetricValue(
                nameof(_uploadResults.StartTransferTime), _uploadResults.StartTransferTime - _uploadResults.PreTransferTime);

            // With a TotalTime of 350 and a StartTransferTime of 200, the receive time is 150.
            metric.ReceiveTimeMSec =
                SanitizeMetricValue(nameof(_uploadResults.TotalTime),
                                    _uploadResults.TotalTime -
                                    _uploadResults.StartTransferTime);

            return metric;
        }

        private int SanitizeMetricValue(string name, double value)
        {
            // Negative values or values above int.MaxValue throw; any other value is cut to a
            // whole number, so 12.9 becomes 12.
            if ((value < 0) || (value > int.MaxValue))
            {
                throw new InvalidOperationException(
                    $"{name} metric is out of range. Got: {value} for URL: {_uploadResults.Url}");
            }
            return (int)value;
        }

        /// <summary>
        /// This field is static, so it counts DoWork calls across every instance.
        /// </summary>
        private static int _activeJobs;

        private ApiRealTimeSummaryQueueJobPool _apiRealTimeSummaryQueueJobPool;
        private string _timeIntervalKeyDataLength;
        private string _postDataText;

        /// <summary>
        /// It starts unsignaled, so a waiter blocks until some job first finds the test-mode queue
        /// empty.
        /// </summary>
        private static AutoResetEvent _eventTestModeQueueEmpty = new AutoResetEvent(false);

        private SyntheticNodeRealTimeApiDataObserver _nextResult = null;

        private HttpUploaderResults _uploadResults = null;

        private Logger _log;
    }
}
