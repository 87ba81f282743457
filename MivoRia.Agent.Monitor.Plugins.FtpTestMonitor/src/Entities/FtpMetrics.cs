using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using System;
using System.Collections.Generic;
using System.Net;
using DS = MivoRia.Agent.Monitor.Sdk.Entities.DnsResult;
using MI = MivoRia.Agent.Monitor.Sdk.Entities.MetricItem;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities
{
    /// <summary>
    /// FTP metrics
    /// </summary>
    /// <seealso cref="MivoRia.Agent.Monitor.Sdk.Entities.MetricItem" />
    internal class FtpMetrics : MI
    {
        private FtpMetrics()
        {
        }

        /// <summary>
        /// Gets the delete timing.
        /// </summary>
        /// <value>The delete timing.</value>
        public TimeFrame DeleteTiming { get; private set; }

        /// <summary>
        /// Gets the download size.
        /// </summary>
        /// <value>The download size.</value>
        public long? DownloadSize { get; private set; }

        /// <summary>
        /// Gets the download timing.
        /// </summary>
        /// <value>The download timing.</value>
        public TimeFrame DownloadTiming { get; private set; }

        /// <summary>
        /// Gets the size of the file.
        /// </summary>
        /// <value>The size of the download file.</value>
        public long? GetFileSize { get; private set; } = 0;

        /// <summary>
        /// Gets the get file size timing.
        /// </summary>
        /// <value>The get file size timing.</value>
        public TimeFrame GetFileSizeTiming { get; private set; }
        /// <summary>
        /// Gets the size of the upload file.
        /// </summary>
        /// <value>The size of the upload file.</value>
        public long? UploadSize { get; private set; } = 0;

        /// <summary>
        /// Gets the upload timing.
        /// </summary>
        /// <value>The upload timing.</value>
        public TimeFrame UploadTiming { get; private set; }

        /// <summary>
        /// Gets the ftp transaction data.
        /// </summary>
        /// <value>The ftp transaction data.</value>
        public string? FtpTransactionData { get; private set; }

        /// <summary>
        /// Accepts the specified dns result.
        /// </summary>
        /// <param name="dnsResult">The DNS result.</param>
        /// <returns>The same instance of <see cref="FtpMetrics"/>.</returns>
        public FtpMetrics Accept(DS dnsResult)
        {
            // The host name is kept when DNS reported no error, or when an error still came with a
            // valid timing and a resolved address; otherwise it is dropped.
            var hostname = string.IsNullOrEmpty(dnsResult.ErrorCode) || (!dnsResult.DnsTiming.IsInvalid && dnsResult.Address != null) ? dnsResult.HostName : null;
            // An empty error code is turned into null so With keeps any earlier error code instead
            // of overwriting it with an empty string.
            return this.With(
                address: dnsResult.Address,
                dnsTiming: dnsResult.DnsTiming,
                errorCode: string.IsNullOrEmpty(dnsResult.ErrorCode) ? null : dnsResult.ErrorCode,
                hostName: hostname);
        }

        /// <summary>
        /// Accepts the specified get result.
        /// </summary>
        /// <param name="getResult">The get result.</param>
        /// <returns>The same instance of <see cref="FtpMetrics"/></returns>
        public FtpMetrics Accept(FtpResult getResult) => this.With(
                connectTiming: getResult.ConnectTiming,
                deleteTiming: getResult.DeleteTiming,
                downloadSize: getResult.DownloadSize,
                downloadTiming: getResult.DownloadTiming,
                errorCode: string.IsNullOrEmpty(getResult.ErrorCode) ? null : getResult.ErrorCode,
                getFileSize: getResult.GetFileSize,
                getFileSizeTiming: getResult.GetFileSizeTiming,
                sslTiming: getResult.SslTiming,
                uploadSize: getResult.UploadSize,
                uploadTiming: getResult.UploadTiming,
                ftpTransactionData: getResult.FtpTransactionData.ToString()
            );

        /// <summary>
        /// The cached metric data.
        /// </summary>
        private IReadOnlyDictionary<string, object>? _results;

        /// <summary>
        /// Gets the metric data populated with all results.
        /// </summary>
        /// <value>The results.</value>
        public override IReadOnlyDictionary<string, object> MetricData
            => _results ??= FillMetricsDictionary(base.MetricData, base.MetricsStore);

        /// <summary>
        /// Fills the store with the <see cref="FtpMetrics"/> values.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="store">The store.</param>
        /// <returns>The collection of <see cref="FtpMetrics" /> members.</returns>
        private IReadOnlyDictionary<string, object> FillMetricsDictionary(IReadOnlyDictionary<string, object> input, IDictionary<string, object> store)
        {
            // Invalid timings are left out so only steps that actually ran appear as metrics.
            if (!base.ConnectTiming.IsInvalid)
            {
                store["cp-ftp.results.metrics.timeframe.connection"] = base.ConnectTiming;
            }
            if (!DeleteTiming.IsInvalid)
            {
                store["cp-ftp.results.metrics.timeframe.delete"] = DeleteTiming;
            }
            // GetFileSize and UploadSize start at 0 rather than null, so they are always reported,
            // while DownloadSize is omitted until set.
            if (DownloadSize != null)
            {
                store["cp-ftp.results.metrics.download-size"] = DownloadSize;
            }
            if (!DownloadTiming.IsInvalid)
            {
                store["cp-ftp.results.metrics.timeframe.download"] = DownloadTiming;
            }
            if (GetFileSize != null)
            {
                store["cp-ftp.results.metrics.get-file-size"] = GetFileSize;
            }
            if (!GetFileSizeTiming.IsInvalid)
            {
                store["cp-ftp.results.metrics.timeframe.files-size"] = GetFileSizeTiming;
            }
            if (UploadSize != null)
            {
                store["cp-ftp.results.metrics.upload-size"] = UploadSize;
            }
            if (!UploadTiming.IsInvalid)
            {
                store["cp-ftp.results.metrics.timeframe.upload"] = UploadTiming;
            }

            // The transcript key is written only when text was captured; an empty string is
            // skipped like null.
            if (!string.IsNullOrEmpty(FtpTransactionData))
            {
                store["cp-ftp.results.metrics.transaction-data"] = FtpTransactionData;
            }

            // Returns the base view rather than the store, relying on the base MetricData
            // reflecting entries written to MetricsStore. The result is cached, so later With
            // calls do not change already-read metric data.
            return input;
        }

        /// <summary>
        /// Creates an instance of <see cref="FtpMetrics"/>.
        /// </summary>
        /// <returns>The instance of <see cref="FtpMetrics"/>.</returns>
        public static FtpMetrics Create()
            => new FtpMetrics();

        /// <summary>
        /// Sets up the instance of <see cref="FtpMetrics"/> with the provided values.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="connectTiming">The connect timing.</param>
        /// <param name="deleteTiming">The delete timing.</param>
        /// <param name="dnsTiming">The DNS timing.</param>
        /// <param name="downloadSize">The download size.</param>
        /// <param name="downloadTiming">The download timing.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="getFileSize">The size of the download file.</param>
        /// <param name="getFileSizeTiming">The get file size timing.</param>
        /// <param name="hostName">The host name.</param>
        /// <param name="port">The port.</param>
        /// <param name="sslTiming">The SSL timing.</param>
        /// <param name="uploadSize">The size of the upload file.</param>
        /// <param name="uploadTiming">The upload timing.</param>
        /// <param name="url">The url.</param>
        /// <param name="ftpTransactionData">The ftp transaction data.</param>
        /// <returns>The same instance of <see cref="FtpMetrics"/>.</returns>
        public FtpMetrics With(
            IPAddress? address = null,
            TimeFrame? connectTiming = null,
            TimeFrame? deleteTiming = null,
            TimeFrame? dnsTiming = null,
            long? downloadSize = null,
            TimeFrame? downloadTiming = null,
            string? errorCode = null,
            long? getFileSize = null,
            TimeFrame? getFileSizeTiming = null,
            string? hostName = null,
            InternetPort? port = null,
            TimeFrame? sslTiming = null,
            long? uploadSize = null,
            TimeFrame? uploadTiming = null,
            Uri? url = null,
            string? ftpTransactionData = null
            )
        {
            // A null argument keeps the current value, so DNS and session results can be merged in
            // any order without erasing each other; no field can be reset to null here.
            this.Address = address ?? this.Address;
            this.ConnectTiming = connectTiming ?? this.ConnectTiming;
            this.DeleteTiming = deleteTiming ?? this.DeleteTiming;
            this.DnsTiming = dnsTiming ?? this.DnsTiming;
            this.DownloadSize = downloadSize ?? this.DownloadSize;
            this.DownloadTiming = downloadTiming ?? this.DownloadTiming;
            this.ErrorCode = errorCode ?? this.ErrorCode;
            this.GetFileSize = getFileSize ?? this.GetFileSize;
            this.GetFileSizeTiming = getFileSizeTiming ?? this.GetFileSizeTiming;
            this.HostName = hostName ?? this.HostName;
            this.Port = port ?? this.Port;
            this.SslTiming = sslTiming ?? this.SslTiming;
            this.UploadSize = uploadSize ?? this.UploadSize;
            this.UploadTiming = uploadTiming ?? this.UploadTiming;
            this.Url = url ?? this.Url;
            // Overwrites the transcript with the given snapshot rather than appending to it.
            this.FtpTransactionData = ftpTransactionData ?? this.FtpTransactionData;
            return this;
        }
    }
}
