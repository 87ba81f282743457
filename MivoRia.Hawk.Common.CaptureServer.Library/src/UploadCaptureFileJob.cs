/*
 * A periodic job drains the UploadCaptureFileJobPool queue and uploads each CaptureFileData to the
 * capture server in binary format. Items older than the pool's report window are skipped. A failed
 * upload that allows a retry is re-queued to disk until the pool's attempt limit is reached.
 * Initialize must run first to obtain the pool and metric singletons. The item being handled and
 * its dequeue time sit in fields that DoUpload reads.
 */
using System;
using System.Globalization;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
    public class UploadCaptureFileJob : Job
    {
        private UploadCaptureFileJobPool _uploadCaptureJobPool;
        private TimeIntervalMetricJob _timeIntervalMetricJob;
        private const string TimeIntervalKeyUpload = "upload-capture";
        private const string CURRENT_SOURCE_FILE = "/src/Hawk/Common/CaptureServer/Library/UploadCaptureFileJob.cs";

        private const string TimeIntervalKeyUploadDescription =
            "This measures the #-of-bytes-uploaded of capture-data to the capture-server.<br/>Success/failure counts are attributed to the success status of the uploads.";

        private const string HeaderOverridePlaceholder = "CPID: AddCoreCpidHeaders\nCPM: AddCoreCpmHeaders\n"; 
        private CaptureFileData _data;
        private DateTime _utcNow;
        private TimeSpan _span;

        public UploadCaptureFileJob()
        {
            // The job is scheduled to run every 60 seconds.
            RunFrequencySec = 60;
        }

        public override bool DoWork()
        {
            var retVal = true;
            bool allowRepeat;
            var log = Log;

            try
            {
                // Loops until Dequeue returns null, or until an item is re-queued to disk.
                while (true)
                {
                    _data = _uploadCaptureJobPool.Dequeue();
                    if (_data != null)
                    {
                        _utcNow = DateTime.UtcNow;
                        _span = _utcNow - _data.CreateDateUtc;

                        // Age is measured from the item's creation time to the dequeue time, not
                        // to the upload time.
                        if (_span.TotalSeconds < UploadCaptureFileJobPool.MaxReportWindowUtcAgeSec)
                        {
                            var ret = DoUpload(out allowRepeat);

                            // Passes true when the upload succeeded or when the failure cannot be
                            // retried, so only retryable failures are counted as false.
                            _uploadCaptureJobPool.IncrementUploadStatus((ret || !allowRepeat));

                            if (!ret)
                            {
                                if (allowRepeat)
                                {
                                    // check to see if we have exceeded the number of attempts, 
                                    int x = ++_data.UploadAttempts;
                                    // The count is raised before the comparison. For example, with
                                    // a limit of 3, the first and second failures re-queue the
                                    // item and the third gives up.
                                    if (x < UploadCaptureFileJobPool.MaxUploadAttempts)
                                    {
                                        log?.From(CURRENT_SOURCE_FILE, nameof(DoWork), 65).Warn($"Enqueueing to disk because upload was unsuccessful for data: {_data}");

                                        _uploadCaptureJobPool.EnqueueToDisk(_data);

                                        // Ends the whole pass, so any items still queued wait for
                                        // the next run.
                                        break;
                                    }
                                }

                                // Reached for a failure that cannot be retried, or when the
                                // attempt limit is hit; the item is dropped.
                                log?.From(CURRENT_SOURCE_FILE, nameof(DoWork), 71).Warn($"No longer retrying capture file upload after {_data.UploadAttempts} unsuccessful attempts for data: {_data}");
                            }
                        }
                        else
                        {
                            log?.From(CURRENT_SOURCE_FILE, nameof(DoWork), 77).Warn($"Skipping capture upload for test data due to time elapsed: {_span.TotalSeconds} seconds. Data: {_data}");
                        }
                    }
                    else
                        // get out of the loop
                    {
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception ends the pass, and the current item is neither re-queued nor
                // counted.
                retVal = false;
                log?.Exception(exception);
            }

            return retVal;
        }

        protected override void Initialize()
        {
            // May be null; DoUpload only calls it through a null-conditional.
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;

            _uploadCaptureJobPool = UploadCaptureFileJobPool.Instance;
            if (_uploadCaptureJobPool == null)
            {
                throw new SingletonNotInitializedException(nameof(UploadCaptureFileJobPool));
            }

            base.Initialize();
        }

        private bool DoUpload(out bool allowRepeat)
        {
            var log = Log;

            var start = DateTime.UtcNow;

            ushort error = 0;

            // error receives the server's error code, and allowRepeat tells DoWork whether to
            // retry.
            var retVal = CaptureServerUtility.Upload(_data, UploadCaptureFileJobPool.UseCompression, ref error, out allowRepeat, log, null, CaptureServerUtility.SerializationFormat.Binary);

            var span = DateTime.UtcNow - start;

            log?.Info("UploadCaptureFileJob.DoUpload - ret={0}{1}, span={2:f3}, {3}", retVal ? 1 : 0, error != 0 ? string.Format(CultureInfo.InvariantCulture, " (error={0})", error) : string.Empty, span.TotalSeconds, _data.ToStringLight());

            // The metric is stamped with the dequeue time stored in _utcNow, not with the upload
            // start time.
            _timeIntervalMetricJob?.AddMetric(TimeIntervalKeyUpload, _utcNow, 0, retVal, _data.TotalDataLength, false, null, null, TimeIntervalKeyUploadDescription);

            return retVal;
        }
    }
}
