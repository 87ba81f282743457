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

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <inheritdoc />
    public class ApiRealTimeSummaryJob : BaseServerWebRequestJob
    {
        #region Public Properties

        /// <summary>
        /// Event provides an event that can be listened to for results.  Mainly used for UT.
        ///
        /// VERY IMPORTANT: ApiRealTimeSummaryJob is a static, shared class amongst a number
        /// of Agent instances.  Unless you need to function for only one account, this object
        /// should not be used for managing UT events.
        /// </summary>
        public static void WaitForEventTestModeQueueEmpty()
        { _eventTestModeQueueEmpty.WaitOne(); }

        #endregion Public Properties


        #region Public Constructors

        /// <inheritdoc />
        public ApiRealTimeSummaryJob() : base(
            AvailableSyntheticNodeTimeIntervalKey.ApiRealTimeSummary.ToString(), null)
        {
            // A separate metric key is derived from the job's interval key so data sizes are
            // recorded apart from timings.
            _timeIntervalKeyDataLength = TimeIntervalKey + "-DataLength";

            // The cast yields null if Log is not a Logger, and later calls through _log would then
            // fail.
            _log = Log as Logger;
        }

        #endregion Public Constructors


        #region Public Methods

        /// <inheritdoc />
        public override bool DoWork()
        {
            // _activeJobs is static, so the count covers every instance of this job, not only this
            // one.
            Interlocked.Increment(ref _activeJobs);

            var result = base.DoWork();

            // The test-mode event is signalled only when the last running job finishes and the
            // queue is empty, so waiters are not released while other jobs may still add results.
            if (Interlocked.Decrement(ref _activeJobs) == 0 &&
                IsInTestMode && IsTestModeQueueEmpty())
                SetEventTestModeQueueEmpty();

            return result;
        }

        #endregion Public Methods


        #region Private Properties

        private static void SetEventTestModeQueueEmpty()
        {
            _eventTestModeQueueEmpty.Set();
        }

        #endregion Private Properties


        #region Protected Methods

        /// <inheritdoc />
        protected override byte[]? AcquirePostData()
        {
            // The text is kept so ValidateResponseData can log it and report its length; that
            // length is in characters, not UTF-8 bytes.
            _postDataText = _nextResult.GetPostData();

            byte[]? postData = _postDataText != null ? System.Text.Encoding.UTF8.GetBytes(_postDataText) : null;

            return postData;
        }

        /// <inheritdoc/>
        protected override bool DoWebRequest()
        {
            var url = GetNextWebRequestUrl();
            string? headers;

            try
            {
                // Clear runs before the headers and post data are built so nothing from the
                // previous request carries over.
                Clear();

                headers = GetNextWebRequestHeaders();

                PostData = AcquirePostData();

                if (RequestOverride == null)
                {
                    using var uploader = new HttpUploader(_log);
                    uploader.IgnoreSslFailures = IgnoreSslFailures;
                    // Both timeouts come from static pool settings and so are the same for every
                    // job.
                    uploader.ConnectTimeout = ApiRealTimeSummaryQueueJobPool.MaxConnectionPhaseDurationSec;
                    uploader.Timeout = ApiRealTimeSummaryQueueJobPool.MaxTransferDurationSec;

                    var wereDataUploaded = uploader.Upload(url, headers, PostData);
                    // _uploadResults must be set before ValidateResponseData or HandleException,
                    // since GetWaterfallMetrics reads it.
                    _uploadResults = uploader.Results;
                    if (wereDataUploaded)
                    {
                        return ValidateResponseData(uploader.ResponseDataDecompressed);
                    }
                    // A failed upload becomes a WebException so the handler below records the
                    // metrics and the failed status.
                    throw new WebException(
                        string.Format(CultureInfo.InvariantCulture,
                                      $"HttpUploader - error={uploader.ErrorCode}"));
                }

                // With a request override the response is neither validated nor measured, and the
                // method reports success.
                var responseData = RequestOverride(url, headers, "POST", PostData);
                return true;
            }
            catch (WebException ex)
            {
                _log.Warn(
                    "{0}.DoWebRequest - WebException - {1}url=\"{2}\", message=\"{3}\"",
                    GetType().Name, GetJobDetails(), url, ex.Message);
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

        /// <inheritdoc/>
        protected override string GetNextWebRequestHeaders()
        {
            var headers =
                BaseApiDataObserver.GetFinalizedRequestHeaders(
                    _nextResult.PostFormatType,
                    _nextResult.GenerateApiRealTimeRequestHeader());

            // An empty header string becomes null instead of an empty string.
            return !string.IsNullOrEmpty(headers) ? headers.Trim() : null;
        }

        /// <inheritdoc />
        protected override string GetNextWebRequestUrl() => _nextResult.Url;

        /// <inheritdoc/>
        protected override string GetJobDetails()
        {
            if (!_nextResult.HasApiData) return "NA";

            return string.Format(
                CultureInfo.InvariantCulture,
                "div_id={0}, {1}",
                _nextResult.ApiDataDivisionId,
                GetJobDetails(
                    _nextResult.ApiDataTestId,
                    _nextResult.ApiDataMonitorType,
                    _nextResult.ApiDataReportWindow,
                    true));
        }

        /// <inheritdoc/>
        protected override void HandleException(Exception ex)
        {
            base.HandleException(ex);

            // Only WebException updates the pool status; other exceptions leave the dequeued
            // result without a status update.
            if (ex is WebException)
            {
                // After an upload failure _uploadResults holds that failed upload's results.
                _nextResult.ApiMetric = GetWaterfallMetrics();
                _apiRealTimeSummaryQueueJobPool.UpdateStatus(_nextResult, false);
            }
        }

        /// <inheritdoc/>
        protected override bool HasMoreWebRequests()
        {
            if (_apiRealTimeSummaryQueueJobPool != null && _apiRealTimeSummaryQueueJobPool.IsInitialized)
            {
                // Each call dequeues a new result and replaces _nextResult, so the methods that
                // read it act on the current request only.
                _nextResult = _apiRealTimeSummaryQueueJobPool.Dequeue();
            }
            else
            {
                _nextResult = null;
            }

            return _nextResult != null;
        }

        /// <inheritdoc/>
        protected override void Initialize()
        {
            // The pool singleton must exist before Initialize runs; otherwise the job fails at
            // once instead of when it first dequeues.
            _apiRealTimeSummaryQueueJobPool = ApiRealTimeSummaryQueueJobPool.Instance ??
                                              throw new InvalidOperationException(
                                                  "The 'ApiRealTimeSummaryQueueJobPool' has not been " +
                                                  "instantiated.");

            base.Initialize();
        }

        /// <inheritdoc/>
        protected override bool ValidateResponseData(byte[] data)
        {
            // The start time is captured first so the timing metric and the data-size metric share
            // one timestamp.
            var startRequestDateTimeUtc = StartRequestTimeUtc;

            var metric      = GetWaterfallMetrics();
            // Success is judged by the uploader error code being zero; the response bytes are
            // never inspected.
            var isValidCode = metric.ErrorCode == 0;
            var monitorType = _nextResult.HasApiData ? _nextResult.ApiDataMonitorType : default(AvailableMonitorType);

            var dataLength = _postDataText != null ? _postDataText.Length : 0;
            if (ApiRealTimeSummaryQueueJobPool.ShowApi && 0 < dataLength)
            {
                ApiRealTimeSummaryQueueJobPool.LogApiPostData(_log, _postDataText);
            }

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

            // The timing is truncated to whole milliseconds, for example 1234.9 becomes 1234.
            AddMetric(startRequestDateTimeUtc, isValidCode, (int)CurrentRequestTimeSpanMSec);

            // Log the bytes as part of this job's disk usage
            TimeIntervalMetricJobObject?.AddMetric(_timeIntervalKeyDataLength, startRequestDateTimeUtc,
                                                   (byte)monitorType, isValidCode, dataLength);

            _nextResult.ApiMetric = metric;
            _apiRealTimeSummaryQueueJobPool.UpdateStatus(_nextResult, isValidCode);

            // It always returns true; the real outcome is passed to the pool through UpdateStatus.
            return true;
        }

        #endregion Protected Methods


        #region Private Methods

        /// <summary>
        /// Aquire the SyntheticNodeWaterfallMetric from the underlying HttpUploader and add it into
        /// the job results.
        /// </summary>
        /// <returns>A waterfall metric for this api request.</returns>
        private SyntheticNodeWaterfallMetric GetWaterfallMetrics()
        {
            var metric = new SyntheticNodeWaterfallMetric(_uploadResults.Url);

            // The error code is checked before narrowing to ushort so a value outside 0 to 65535
            // fails instead of wrapping.
            var rawError = (int)_uploadResults.ErrorCode;
            if ((rawError < 0) || (rawError > ushort.MaxValue))
            {
                throw new InvalidOperationException(
                    $"HttpUploader returned an out-of-range value: {rawError} for request to URL: " +
                    $"{_uploadResults.Url}");
            }
            metric.ErrorCode = (ushort)_uploadResults.ErrorCode;

            // Every phase is relative to the start of the request, so the start itself is zero.
            metric.StartTimeMSec = 0;
            metric.DnsTimeMSec = SanitizeMetricValue(
                nameof(_uploadResults.NameLookupTime), _uploadResults.NameLookupTime);
            metric.ConnectTimeMSec = SanitizeMetricValue(
                nameof(_uploadResults.ConnectTime), _uploadResults.ConnectTime);
            metric.SslTimeMSec = SanitizeMetricValue(
                nameof(_uploadResults.AppConnectTime), _uploadResults.AppConnectTime);

            // Wait time is the time from the completion of the connect negotation to the first byte in the response.
            metric.WaitTimeMSec = SanitizeMetricValue(
                nameof(_uploadResults.StartTransferTime), _uploadResults.StartTransferTime - _uploadResults.PreTransferTime);

            // Receive time is the time from the first byte in the response to the last
            metric.ReceiveTimeMSec =
                SanitizeMetricValue(nameof(_uploadResults.TotalTime),
                                    _uploadResults.TotalTime -
                                    _uploadResults.StartTransferTime);

            return metric;
        }

        /// <summary>
        /// The metric value as passed by HttpUploader can be inf, nan, or other wierd doubles
        /// that are out of the range of an int.  Verify that the value is within range and
        /// truncate it to an int for transport back to the server in the request message.
        /// </summary>
        /// <param name="name">The parameter name for messaging/debugging</param>
        /// <param name="value">The double representation of an Int metric value</param>
        /// <returns>The caller's original initial value as an int</returns>
        /// <exception cref="InvalidOperationException">Thrown if the specified value veries the range of an Int.</exception>
        private int SanitizeMetricValue(string name, double value)
        {
            // NaN fails both comparisons and so passes through, and the int cast of NaN is
            // undefined in C#. Infinity and negative values throw. A value of 12.7 is truncated to
            // 12.
            if ((value < 0) || (value > int.MaxValue))
            {
                throw new InvalidOperationException(
                    $"{name} metric is out of range. Got: {value} for URL: {_uploadResults.Url}");
            }
            return (int)value;
        }

        #endregion Private Methods


        #region Private Members

        private static int _activeJobs;

        private ApiRealTimeSummaryQueueJobPool _apiRealTimeSummaryQueueJobPool;
        private string _timeIntervalKeyDataLength;
        private string _postDataText;

        private static AutoResetEvent _eventTestModeQueueEmpty = new AutoResetEvent(false);

        /// <summary> The next enqueued result to process. </summary>
        private SyntheticNodeRealTimeApiDataObserver _nextResult = null;

        /// <summary> The upload results from the last GetWebData request.</summary>
        private HttpUploaderResults _uploadResults = null;

        /// <summary>
        /// Reference to the logger instance for write operations, as handed to the underlying
        /// class HTTPUploader, etc.
        /// </summary>
        private Logger _log;

        #endregion Private Members
    }
}
