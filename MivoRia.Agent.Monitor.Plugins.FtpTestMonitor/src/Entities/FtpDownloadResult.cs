using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities
{
    /// <summary>
    /// Result of the download
    /// </summary>
    /// <seealso cref="MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities.FtpData" />
    internal class FtpDownloadResult : FtpData
    {
        /// <summary>
        /// Creates an instance of <see cref="FtpDownloadResult"/>.
        /// </summary>
        /// <returns>The instance of <see cref="FtpDownloadResult"/>.</returns>
        public static FtpDownloadResult Create() => new FtpDownloadResult();

        /// <summary>
        /// Gets the download timing.
        /// </summary>
        /// <value>The download timing.</value>
        public TimeFrame DownloadTiming { get; private set; }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public string? ErrorCode { get; private set; }

        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <value>The size.</value>
        public long Size { get; private set; }

        /// <summary>
        /// Sets up the instance of <see cref="FtpDownloadResult"/> with the values provided.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="downloadTiming">The download timing.</param>
        public FtpDownloadResult With(long? size = null, string? errorCode = null, TimeFrame? downloadTiming = null)
        {
            // Null keeps the previous size; passing 0 explicitly overwrites it, so zero and "not
            // measured" are only distinguishable by the caller.
            this.Size = size ?? this.Size;
            this.ErrorCode = errorCode ?? this.ErrorCode;
            // Same merge rule for timing: only a non-null argument replaces the stored frame.
            this.DownloadTiming = downloadTiming ?? this.DownloadTiming;
            return this;
        }
    }
}
