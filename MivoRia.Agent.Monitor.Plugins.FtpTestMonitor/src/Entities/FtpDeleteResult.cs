using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities
{
    /// <summary>
    /// Result of Delete
    /// </summary>
    /// <seealso cref="MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities.FtpData" />
    internal class FtpDeleteResult : FtpData
    {
        /// <summary>
        /// Creates an instance of <see cref="FtpDeleteResult"/>.
        /// </summary>
        /// <returns>The instance of <see cref="FtpDeleteResult"/>.</returns>
        public static FtpDeleteResult Create() => new FtpDeleteResult();

        /// <summary>
        /// Gets the delete timing.
        /// </summary>
        /// <value>The delete timing.</value>
        public TimeFrame DeleteTiming { get; private set; }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public string? ErrorCode { get; private set; }

        /// <summary>
        /// Sets up the instance of <see cref="FtpDeleteResult"/> with the values provided.
        /// </summary>
        /// <param name="deleteTiming">The delete timing.</param>
        /// <param name="errorCode">The error code.</param>
        public FtpDeleteResult With(TimeFrame? deleteTiming = null, string? errorCode = null)
        {
            // Null leaves the existing value, so a partial update such as only an error code keeps
            // the earlier timing.
            this.DeleteTiming = deleteTiming ?? this.DeleteTiming;
            this.ErrorCode = errorCode ?? this.ErrorCode;
            // Returns the same mutated instance, not a copy; every holder of the reference sees
            // the change.
            return this;
        }
    }
}
