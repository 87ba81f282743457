namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities {
    using System;
    using MivoRia.Agent.Domain.ValueTypes.Net;
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using Monitor.Sdk.Interfaces;
    using System.Security.Authentication;

    /// <inheritdoc />                   
    internal partial class PortMonitorTestSessionPolicy {
        /// <summary>
        /// Defaults for the value-type settings; a null capability resets to these values.
        /// </summary>
        private static readonly Milliseconds DefaultSendAndReceiveTimeout = new Milliseconds(3000);
        private static readonly Seconds DefaultMaxStepTime = new Seconds(30);
        private static readonly InternetPort DefaultPortSetting = InternetPort.Http;
        private static readonly InternetPort DefaultSecurePortSetting = InternetPort.Https;

        /// <summary>
        /// The default port for monitoring.
        /// </summary>
        public InternetPort DefaultPort { get; set; } = DefaultPortSetting;

        /// <summary>
        /// A value indicating whether or not SSL certificate revocation checks are enforced.
        /// </summary>
        public Boolean SecureCheckCertificateRevocation { get; set; } = true;

        /// <summary>
        /// The port for SSL/TLS monitoring.
        /// </summary>
        public InternetPort SecurePort { get; set; } = DefaultSecurePortSetting;

        /// <summary>
        /// The preferred SSL/TLS protocol for negotiation during the SSL/TLS handshake.
        /// </summary>
        public SslProtocols SecureProtocols { get; set; } = DefaultSecureProtocolsSetting;

        /// <summary>
        ///     The maximum amount of time to allot per each step. Defaults to 30 seconds.
        /// </summary>
        public Seconds MaxStepTime { get; set; } = DefaultMaxStepTime;

        /// <summary>
        ///     The size of the read buffer. Defaults to 4096 bytes.
        /// </summary>
        public Int32 ReadBufferSize { get; set; } = DefaultReadBufferSize;

        /// <summary>
        /// The number of milliseconds to allow for a send or read operation.
        /// </summary>
        public Milliseconds SendAndReceiveTimeout { get; set; } = DefaultSendAndReceiveTimeout;
    }
}
