namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities {
    using System;
    using MivoRia.Agent.Domain.ValueTypes.Net;
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Monitor.Sdk.Interfaces;
    using MivoRia.Agent.Monitor.Sdk.Support;
    using MivoRia.Agent.Domain.ValueTypes.Tests;
    using System.Net.Security;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using Sdk.DataTypes;

    /// <inheritdoc />                   
    internal partial class PortMonitorTestSessionPolicy : ISessionPolicy {
        /// <summary>
        /// These constants are the values used when a capability is supplied as null.
        /// </summary>
        private const DnsAddressSelectionStrategy DefaultDnsAddressSelectionStrategy = DnsAddressSelectionStrategy.First;
        private const EncryptionPolicy DefaultEncryptionPolicySetting = EncryptionPolicy.RequireEncryption;
        private const Boolean DefaultIgnoreSslErrorsSetting = false;
        private const Int32 DefaultReadBufferSize = 4096;
        private const Boolean DefaultSecureCheckCertificateRevocationSetting = true;
        /// <summary>
        /// Allows TLS 1.1 and 1.2.
        /// </summary>
        private const SslProtocols DefaultSecureProtocolsSetting = SslProtocols.Tls11 | SslProtocols.Tls12;
        
        /// <summary>
        ///     A collection of certificates to use for authentication when SSL is used and a certificate is required.
        /// </summary>
        public X509Certificate2Collection Certificates { get; set; }

        /// <summary>
        /// Identifies the desired <see cref="System.Net.Security.EncryptionPolicy" />.
        /// </summary>
        public EncryptionPolicy EncryptionPolicy { get; set; }

        /// <summary>
        ///     When multiple IP addresses are available, identifies the desired <see cref="DnsAddressSelectionStrategy" />.
        ///     Defaults to <see cref="DnsAddressSelectionStrategy.First" />.
        /// </summary>
        public DnsAddressSelectionStrategy DnsAddressSelectionStrategy { get; set; }

        /// <summary>
        ///     Indicates whether the <see cref="Certificates" /> collection is populated.
        /// </summary>
        public Boolean HasCertificates => Certificates != null && Certificates.Count > 0;

        /// <summary>
        ///     Gets or sets bool value indicating whether or not to ignore SSL errors.
        /// </summary>
        public Boolean IgnoreSslErrors { get; set; }

        /// <summary>
        ///     The test id associated with the session.
        /// </summary>
        public TestId TestId { get; set; }
        /// <summary>
        /// The data to send to the test host after the test session is successfully opened.
        /// </summary>
        public Byte[] SendData { get; set; }
    }
}
