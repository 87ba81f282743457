using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities
{
    /// <summary>
    /// Result of the connection
    /// </summary>
    /// <seealso cref="MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities.FtpData" />
    internal class FtpConnectResult : FtpData
    {
        /// <summary>
        /// Creates an instance of <see cref="FtpConnectResult"/>.
        /// </summary>
        /// <returns>The instance of <see cref="FtpConnectResult"/>.</returns>
        public static FtpConnectResult Create() => new FtpConnectResult();

        /// <summary>
        /// Gets the connect timing.
        /// </summary>
        /// <value>The connect timing.</value>
        public TimeFrame ConnectTiming { get; private set; }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public string? ErrorCode { get; private set; }

        /// <summary>
        /// Gets the ssl timing.
        /// </summary>
        /// <value>The ssl timing.</value>
        public TimeFrame SslTiming { get; private set; }

        /// <summary>
        /// Sets up the instance of <see cref="FtpConnectResult"/> with the values provided.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="connectTiming">The connect timing.</param>
        /// <param name="sslTiming">The ssl timing.</param>
        /// <returns>The same instance of <see cref="FtpConnectResult"/></returns>
        public FtpConnectResult With(string? errorCode = null, TimeFrame? connectTiming = null, TimeFrame? sslTiming = null)
        {
            // A null argument keeps the current value, so callers can fill fields step by step
            // across several calls. This also means a set error code cannot be cleared back to
            // null through this method.
            this.ErrorCode = errorCode ?? this.ErrorCode;
            this.ConnectTiming = connectTiming ?? this.ConnectTiming;
            // Chains with the other setters; returning this lets a failure path update the result
            // and pass it straight into an exception.
            this.SslTiming = sslTiming ?? this.SslTiming;
            return this;
        }
    }
}
