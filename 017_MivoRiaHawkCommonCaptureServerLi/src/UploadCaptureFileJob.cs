/*
 * Runs as a periodic job that drains the shared UploadCaptureFileJobPool queue and sends each
 * capture file to the capture server in binary format. DoWork dequeues until the queue is empty,
 * skips items older than the pool's report window, and records each upload outcome with the pool
 * and with TimeIntervalMetricJob. A failed upload that may be repeated counts toward an attempt
 * limit and, while under it, is written back to disk, which ends the pass. Initialize must run
 * first, since it fetches both singletons that DoWork and DoUpload use.
 */
using System;
using System.Globalization;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
	/// <summary>
	///     1) Dequeue from the worker-queue and perform uploads only if the capture-date is within the report window
	///     2) Re-enqueue a failed upload result to disk while upload attempts remain
	/// </summary>
	public class UploadCaptureFileJob : Job
	{
		private const string TimeIntervalKeyUpload = "upload-capture";
		private const string TimeIntervalKeyUploadDescription = "This measures the #-of-bytes-uploaded of capture-data to the capture-server.<br/>Success/failure counts are attributed to the success status of the uploads.";
		private const string HeaderOverridePlaceholder = "CPID: AddCoreCpidHeaders\nRALNEDOR: AddCoreRalnedorHeaders\n";
		private UploadCaptureFileJobPool _uploadCaptureJobPool;
		private TimeIntervalMetricJob _timeIntervalMetricJob;
		private CaptureFileData _data;
		/// <summary>
		/// DoWork sets _data and _utcNow for each item and DoUpload reads them, so DoUpload only
		/// works inside that loop.
		/// </summary>
		private DateTime _utcNow;
		private TimeSpan _span;

		public UploadCaptureFileJob()
		{
			RunFrequencySec = 60; // One-minute
		}

		public override bool DoWork()
		{
			bool continueJob = true;
			ILogger log = Log;
			try
			{
				while (true)
				{
					_data = _uploadCaptureJobPool.Dequeue();
					if (_data != null)
					{
						_utcNow = DateTime.UtcNow;
						_span = _utcNow - _data.CreateDateUtc;
						if (_span.TotalSeconds < UploadCaptureFileJobPool.MaxReportWindowUtcAgeSec)
						{
							bool ret = DoUpload(out bool allowRepeat);
							// The value passed is true for a success and also for a failure that
							// may not be retried, and false only for a retryable failure; stale
							// items are not counted here.
							_uploadCaptureJobPool.IncrementUploadStatus(ret || !allowRepeat);
							if (!ret)
							{
								// The pre-increment counts this failure first, so if
								// MaxUploadAttempts were 3, failures one and two go back to disk
								// and the third is given up.
								if (allowRepeat && ++_data.UploadAttempts < UploadCaptureFileJobPool.MaxUploadAttempts)
								{
									log?.From().Warn($"Enqueueing to disk because upload was unsuccessful for data: {_data}");
									_uploadCaptureJobPool.EnqueueToDisk(_data);
									break;
								}
								log?.From().Warn($"No longer retrying capture file upload after {_data.UploadAttempts} unsuccessful attempts for data: {_data}");
							}
						}
						else
						{
							log?.From().Warn(
								$"Skipping capture upload for test data due to time elapsed: {_span.TotalSeconds} seconds. Data: {_data}");
						}
					}
					else
					{
						break;
					}
				}
			}
			catch (Exception x)
			{
				// Any exception ends the pass and makes DoWork return false as its continue flag.
				continueJob = false;
				log?.Exception(x);
			}
			return continueJob;
		}

		protected override void Initialize()
		{
			_timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
			_uploadCaptureJobPool = UploadCaptureFileJobPool.Instance;
			if (_uploadCaptureJobPool == null) throw new SingletonNotInitializedException("UploadCaptureFileJobPool");
			base.Initialize();
		}

		private bool DoUpload(out bool allowRepeat)
		{
			ILogger log = Log;
			var requestStart = DateTime.UtcNow;
			ushort callbackError = 0;
			var ret = CaptureServerUtility.Upload(_data, UploadCaptureFileJobPool.UseCompression, ref callbackError, out allowRepeat, log, HeaderOverridePlaceholder, CaptureServerUtility.SerializationFormat.Binary);
			var span = DateTime.UtcNow - requestStart;
			if (log != null) log.Info($"{nameof(UploadCaptureFileJob)}.{nameof(DoUpload)} - ret={(ret ? 1 : 0)}{(callbackError != 0 ? string.Format(CultureInfo.InvariantCulture, " (error={0})", callbackError) : string.Empty)}, span={span.TotalSeconds:f3}, {_data.ToStringLight()}");
			// The metric is stamped with the dequeue time _utcNow rather than requestStart, and
			// its size is the capture's TotalDataLength.
			_timeIntervalMetricJob?.AddMetric(TimeIntervalKeyUpload, _utcNow, 0, ret, _data.TotalDataLength, false, description: TimeIntervalKeyUploadDescription);
			return ret;
		}
	}
}
