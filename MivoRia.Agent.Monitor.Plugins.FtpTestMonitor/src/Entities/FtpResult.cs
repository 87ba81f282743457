/*
 * Accumulates the outcome of one FTP test run across its steps. Each Accept overload takes one
 * step's result and appends that step's transaction and log text to the shared builders through
 * WithData. It then copies the step's timings, sizes and error code through With, which changes
 * only the fields given non-null values. Every call changes and returns this same instance, so
 * calls can be chained.
 */
using System.Text;

using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities
{
    internal class FtpResult
    {
        /// <summary>
        /// Only ever appended to, so text from earlier Accept calls stays ahead of text from later
        /// ones.
        /// </summary>
        public StringBuilder FtpTransactionData { get; private set; } = new StringBuilder();

        public StringBuilder FtpLogData { get; private set; } = new StringBuilder();

        public TimeFrame ConnectTiming { get; private set; }

        public TimeFrame DeleteTiming { get; private set; }

        public long DownloadSize { get; private set; }

        public TimeFrame DownloadTiming { get; private set; }

        /// <summary>
        /// Each Accept passes its step's code to With. A later step with a null code leaves an
        /// earlier code in place, while a later non-null code replaces it.
        /// </summary>
        public string ErrorCode { get; private set; }

        /// <summary>
        /// Size returned by the file-size step, kept apart from DownloadSize and UploadSize.
        /// </summary>
        public long GetFileSize { get; private set; }

        public TimeFrame GetFileSizeTiming { get; private set; }

        public TimeFrame SslTiming { get; private set; }

        public long UploadSize { get; private set; }

        public TimeFrame UploadTiming { get; private set; }

        /// <summary>
        /// Connect is the only step that also sets SslTiming.
        /// </summary>
        public FtpResult Accept(FtpConnectResult ftpConnectResult)
        {
            WithData(ftpConnectResult);

            return With(
                connectTiming: ftpConnectResult.ConnectTiming,
                sslTiming: ftpConnectResult.SslTiming,
                errorCode: ftpConnectResult.ErrorCode);
        }

        public FtpResult Accept(FtpDeleteResult ftpDeleteResult)
        {
            WithData(ftpDeleteResult);

            return With(
                deleteTiming: ftpDeleteResult.DeleteTiming,
                errorCode: ftpDeleteResult.ErrorCode);
        }

        public FtpResult Accept(FtpDownloadResult ftpDownloadResult)
        {
            WithData(ftpDownloadResult);

            return With(
                downloadSize: ftpDownloadResult.Size,
                downloadTiming: ftpDownloadResult.DownloadTiming,
                errorCode: ftpDownloadResult.ErrorCode);
        }

        public FtpResult Accept(FtpFileSizeResult ftpFileSizeResult)
        {
            WithData(ftpFileSizeResult);

            return With(
                errorCode: ftpFileSizeResult.ErrorCode,
                getFileSize: ftpFileSizeResult.Size,
                getFileSizeTiming: ftpFileSizeResult.FileSizeTiming);
        }

        public FtpResult Accept(FtpUploadResult ftpUploadResult)
        {
            WithData(ftpUploadResult);

            return With(
                errorCode: ftpUploadResult.ErrorCode,
                uploadSize: ftpUploadResult.Size,
                uploadTiming: ftpUploadResult.UploadTiming);
        }

        public static FtpResult Create()
        {
            return new FtpResult();
        }

        /// <summary>
        /// A null or omitted argument keeps the current value, so ErrorCode cannot be reset to null
        /// here. Zero is not null, so With(downloadSize: 0) does set DownloadSize to 0.
        /// </summary>
        public FtpResult With(
            TimeFrame? connectTiming = default,
            TimeFrame? deleteTiming = default,
            long? downloadSize = default,
            TimeFrame? downloadTiming = default,
            string errorCode = default,
            long? getFileSize = default,
            TimeFrame? getFileSizeTiming = default,
            TimeFrame? sslTiming = default,
            long? uploadSize = default,
            TimeFrame? uploadTiming = default)
        {
            ConnectTiming = connectTiming ?? ConnectTiming;
            DeleteTiming = deleteTiming ?? DeleteTiming;
            DownloadSize = downloadSize ?? DownloadSize;
            DownloadTiming = downloadTiming ?? DownloadTiming;
            ErrorCode = errorCode ?? ErrorCode;
            GetFileSize = getFileSize ?? GetFileSize;
            GetFileSizeTiming = getFileSizeTiming ?? GetFileSizeTiming;
            SslTiming = sslTiming ?? SslTiming;
            UploadSize = uploadSize ?? UploadSize;
            UploadTiming = uploadTiming ?? UploadTiming;

            return this;
        }

        /// <summary>
        /// Appends with no separator, so each step's text is joined exactly as that step produced
        /// it.
        /// </summary>
        private void WithData(FtpData ftpData)
        {
            FtpTransactionData.Append(ftpData.FtpTransactionData);
            FtpLogData.Append(ftpData.FtpLogData);
        }
    }
}
