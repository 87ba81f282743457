using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities
{
    /// <summary>
    /// Result of the file size request
    /// </summary>
    /// <seealso cref="MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities.FtpData" />
    internal class FtpFileSizeResult : FtpData
    {
        /// <summary>
        /// Creates an instance of <see cref="FtpFileSizeResult"/>.
        /// </summary>
        /// <returns>The instance of <see cref="FtpFileSizeResult"/>.</returns>
        public static FtpFileSizeResult Create() => new FtpFileSizeResult();

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public string? ErrorCode { get; private set; }

        /// <summary>
        /// Gets the file size timing.
        /// </summary>
        /// <value>The file size timing.</value>
        public TimeFrame FileSizeTiming { get; private set; }

        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <value>The size.</value>
        public long Size { get; private set; }

        /// <summary>
        /// Sets up the instance of <see cref="FtpFileSizeResult"/> with the values provided.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="fileSizeTiming">The file size timing.</param>
        public FtpFileSizeResult With(long? size = null, string? errorCode = null, TimeFrame? fileSizeTiming = null)
        {
            // Null keeps the earlier size, so an error update after a successful size query leaves
            // the reported size intact.
            this.Size = size ?? this.Size;
            this.ErrorCode = errorCode ?? this.ErrorCode;
            // Same merge rule: only a non-null timing replaces the stored frame, and the instance
            // itself is returned.
            this.FileSizeTiming = fileSizeTiming ?? this.FileSizeTiming;
            return this;
        }
    }
}
