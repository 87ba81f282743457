// TestEng's LogServerResponseJob for the Legacy.Internal job pool of the same name, after the Hawk node's
// (MivoRia.Hawk.Synthetic.Library.LogServerResponseJob); the pool it serves is TestEng's own, and the
// post goes to the log server through CommEng (BaseServerWebRequestJob2).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using SyntheticNodeUtility = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility;
using MivoRia.Hawk.Synthetic.Library;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal class LogServerResponseJob : BaseServerWebRequestJob2
    {
        /// <summary>
        /// For example "Results-ResultsCount" if Results prints as its name; this key carries the
        /// count of results per post.
        /// </summary>
        private static readonly string TimeIntervalKeyResultsCount = AvailableSyntheticNodeTimeIntervalKey.Results + "-ResultsCount";
        private LogServerResponseQueueJobPool _logServerResponseQueueJobPool;
        private readonly List<Results> _listResults = new List<Results>();
        private TimeIntervalMetricJob _timeIntervalMetricJob;
        private bool _isGzipped;

        public LogServerResponseJob()
            : base(AvailableSyntheticNodeTimeIntervalKey.Results.ToString(), SyntheticNodeUtility.LogServerUrl)
        {
        }

        protected override void Initialize()
        {
            // The pool must exist before this job initializes, or Initialize throws.
            _logServerResponseQueueJobPool = LogServerResponseQueueJobPool.Instance;
            if (_logServerResponseQueueJobPool == null)
            {
                throw new InvalidOperationException("The 'LogServerResponseQueueJobPool' has not been instantiated.");
            }

            // This may be null; metrics are then skipped when responses are validated.
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;

            base.Initialize();
        }

        protected override bool HasMoreWebRequests()
        {
            // Results still held from a failed post that was not re-queued are dropped here.
            _listResults.Clear();
            if (_logServerResponseQueueJobPool != null && _logServerResponseQueueJobPool.IsInitialized)
            {
                // With MaxWaterfalls 10 and 25 results queued, one post takes 10 and 15 wait for
                // later posts.
                int maxResults = LogServerResponseQueueJobPool.AllowMultipleResponses ? LogServerResponseQueueJobPool.MaxWaterfalls : 1;
                Results results;
                while (_listResults.Count < maxResults && null != (results = _logServerResponseQueueJobPool.Dequeue()))
                {
                    _listResults.Add(results);
                }
            }

            return 0 < _listResults.Count;
        }

        protected override string GetNextWebRequestUrl()
        {
            // The URL describes only the first result; n tells the log server how many follow in
            // the body.
            Results results = _listResults[0];

            return string.Format(CultureInfo.InvariantCulture, "{0}?a=l&t={1}&i={2}&n={3}&e={4}&z={5}",
                SyntheticNodeUtility.LogServerUrl,
                results.TestId,
                results.InstantaneousId,
                _listResults.Count,
                DateTimeUtility.GetString(results.ReportTimestamp, DateTimeUtility.Format.DateTime),
                LogServerResponseQueueJobPool.GzipScheduledTestResults ? 1 : 0);
        }

        protected override KeyValuePair<string, string>[] CreateHttpHeaders()
        {
            var headers = base.CreateHttpHeaders();
            // _isGzipped is set in AcquirePostData, so this header matches the body only if that
            // runs first for the same request.
            return _isGzipped ? headers.Append(KeyValuePair.Create("Content-Encoding", "gzip")).ToArray() : headers;
        }

        protected override byte[] AcquirePostData()
        {
            // A single result is sent bare. Several are sent as a list, because n > 1 tells the
            // server to read one.
            byte[] buf = 1 == _listResults.Count
                ? _listResults[0].ConvertToByteArray()
                : MivoRia.Common.Core.IO.BinaryFileUtility.ConvertToByteArray(_listResults, 8192); // count + each Results, as the log server reads a list (n > 1)

            // A null body is not compressed and gets no gzip header.
            _isGzipped = LogServerResponseQueueJobPool.GzipScheduledTestResults && buf != null;
            if (_isGzipped)
            {
                using (var ms = new MemoryStream())
                {
                    // leaveOpen keeps ms usable. The gzip stream must be disposed before ToArray
                    // so its final block is written.
                    using (var gzip = new GZipStream(ms, CompressionLevel.Fastest, true))
                    {
                        gzip.Write(buf, 0, buf.Length);
                    }
                    buf = ms.ToArray();
                }
            }

            return buf;
        }

        protected override string GetJobDetails()
        {
            return BaseServerWebRequestJob2.GetJobDetails(0 < _listResults.Count ? _listResults[0] : null, true);
        }

        protected override bool ValidateResponseData(byte[] responseData)
        {
            DateTime responseEndUtc = DateTime.UtcNow;
            double spanMSec = CurrentRequestTimeSpanMSec;
            int count = _listResults.Count;

            ILogger log = Log;
            if (log != null)
            {
                var msg = new StringBuilder();
                // The span is logged in seconds, so 1234 ms shows as 1.234.
                msg.AppendFormat(CultureInfo.InvariantCulture, "LogServerResponseJob.ValidateResponseData: {0}span={1:f3}, len={2}{3}, count={4}",
                    GetJobDetails(), spanMSec / 1000.0, PostDataLength, _isGzipped ? " (gzip)" : string.Empty, count);
                // Starts at 1 because GetJobDetails already covers the first result.
                for (int index = 1; index < count; index++)
                {
                    msg.AppendFormat(CultureInfo.InvariantCulture, "\r\n\t> {0}", BaseServerWebRequestJob2.GetJobDetails(_listResults[index], false));
                }
                log.Info(msg.ToString());
            }

            if (_timeIntervalMetricJob != null)
            {
                AddMetric(responseEndUtc, true, (int)spanMSec);
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeyResultsCount, responseEndUtc, 1, true, count);
            }

            // Cleared so that a later exception cannot re-queue results already accepted. Any
            // response counts as valid.
            _listResults.Clear();
            return true;
        }

        protected override void HandleException(Exception ex)
        {
            base.HandleException(ex);

            // Only a WebException, or any failure when RetryAllFailures is set, puts the batch
            // back in the pool. Other failures drop it at the next HasMoreWebRequests.
            if (0 < _listResults.Count && (ex is System.Net.WebException || LogServerResponseQueueJobPool.RetryAllFailures))
            {
                _logServerResponseQueueJobPool.Enqueue(_listResults);
                // Cleared so the same results are not queued twice.
                _listResults.Clear();
            }
        }
    }
}
