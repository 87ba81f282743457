// ==============================================================================
// MonitorTestSessionPolicy.cs: 
//
//  This file contains the definition for monitor test session policies.
// ==============================================================================

using System;
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Domain.ValueTypes.Time;
using Nmqtt;

namespace MivoRia.Agent.Monitor.Plugins.MqttTestMonitor
{
    /// <summary>
    /// implementation of a monitor test session policy
    /// </summary>
    internal class MonitorTestSessionPolicy
    {
        #region Properties
        private static readonly Milliseconds DefaultSendAndReceiveTimeout = new Milliseconds(3000);

        private static readonly Milliseconds DefaultSubscribeTimeout = new Milliseconds(1500);

        private static readonly Seconds DefaultMaxStepTime = new Seconds(30);

        private const System.Net.Security.EncryptionPolicy DefaultEncryptionPolicySetting = System.Net.Security.EncryptionPolicy.RequireEncryption;
        private const bool DefaultSecureCheckCertificateRevocationSetting = false;
        private const bool DefaultIgnoreSslErrorsSetting = false;
        private const System.Security.Authentication.SslProtocols DefaultSecureProtocolsSetting =
            System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12;
        private const DnsAddressSelectionStrategy DefaultDnsAddressSelectionStrategy = default(DnsAddressSelectionStrategy);

        /// <summary>
        /// Gets the client certificates
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate2Collection ClientCertificates
        {
            get; private set;
        }

        /// <summary>
        /// Gets the encryption policy
        /// </summary>
        public System.Net.Security.EncryptionPolicy DefaultEncryptionPolicy { get; private set; } = DefaultEncryptionPolicySetting;

        /// <summary>
        /// Gets the default secure protocols
        /// </summary>
        public System.Security.Authentication.SslProtocols DefaultSecureProtocols { get; private set; } = DefaultSecureProtocolsSetting;

        /// <summary>
        /// Gets the regular secure certificate revocation option
        /// </summary>
        public bool DefaultSecureCheckCertificateRevocation
        {
            get; private set;
        }

        /// <summary>
        /// Gets the selection strategy for selecting a DNS address
        /// </summary>
        public DnsAddressSelectionStrategy DnsAddressSelectionStrategy
        {
            get; private set;
        } = DefaultDnsAddressSelectionStrategy;

        /// <summary>
        /// Gets the flag indicating SSL errors should be ignored
        /// </summary>
        public bool IgnoreSslErrors
        {
            get; private set;
        }

        /// <summary>
        /// Gets the maximum step time in seconds for the monitor session
        /// </summary>
        public Seconds MaxStepTime
        {
            get; private set;
        } = DefaultMaxStepTime;

        /// <summary>
        /// Gets the mqtt test ID
        /// </summary>
        public TestId TestId { get; private set; }

        /// <summary>
        /// Gets the ClientID value (MQTT client identifier)
        /// </summary>
        public ClientIdentifier ClientId { get; private set; }

        /// <summary>
        /// Gets the QoS (quality of service) value
        /// </summary>
        public MqttQos QoS { get; private set; }

        /// <summary>
        /// Gets the Username (authentication name) value
        /// </summary>
        public TestUserName UserName { get; private set; }

        /// <summary>
        /// Gets the Password (user credential) value
        /// </summary>
        public TestPassword Password { get; private set; }

        /// <summary>
        /// Gets the request post data
        /// </summary>
        public RequestPostData RequestPostData { get; private set; }

        /// <summary>
        /// Gets the send and receive timeout in milliseconds value
        /// </summary>
        public Milliseconds SendAndReceiveTimeoutMsec { get; private set; } = DefaultSendAndReceiveTimeout;

        /// <summary>
        /// Gets the subscribe timeout in milliseconds value
        /// </summary>
        public Milliseconds SubscribeTimeoutMSec { get; private set; } = DefaultSubscribeTimeout;

        #endregion

        /// <summary>
        /// Initializes an instance of the <see cref="MonitorTestSessionPolicy"/> class
        /// </summary>
        /// <param name="desiredCapabilities">the desired policy capabilities to apply</param>
        public MonitorTestSessionPolicy(ITestMonitorCapabilities desiredCapabilities)
        {
            // Every setting below is optional; a missing key or a value of the wrong runtime type
            // is skipped silently, so the property keeps its initializer default or the default of
            // its type.
            IReadOnlyDictionary<String, Object> capabilities = desiredCapabilities.Capabilities;

            // Certificates are taken only when the value is already an X509Certificate2Collection;
            // a single certificate or any other collection type leaves ClientCertificates null.
            if (capabilities.TryGetValue("common.test.auth-certificates", out Object value) &&
                value is System.Security.Cryptography.X509Certificates.X509Certificate2Collection)
            {
                ClientCertificates = (System.Security.Cryptography.X509Certificates.X509Certificate2Collection)value;
            }

            // Without this key the strategy stays at default(DnsAddressSelectionStrategy), the
            // enum member with value zero.
            if (capabilities.TryGetValue("common.test.dns-addr-select-strategy", out value) &&
                value is DnsAddressSelectionStrategy)
            {
                DnsAddressSelectionStrategy = (DnsAddressSelectionStrategy)value;
            }

            // Revocation checking is off unless this key holds a bool true, because the property
            // has no initializer and bool defaults to false.
            if (capabilities.TryGetValue("common.test.network-check-cert-revocation", out value) &&
                value is bool)
            {
                DefaultSecureCheckCertificateRevocation = (bool)value;
            }

            // When absent, the policy stays RequireEncryption from DefaultEncryptionPolicySetting.
            if (capabilities.TryGetValue("common.test.network-encryption-policy", out value) &&
                value is System.Net.Security.EncryptionPolicy)
            {
                DefaultEncryptionPolicy = (System.Net.Security.EncryptionPolicy)value;
            }

            // A supplied value replaces the whole default flag set (Tls11 | Tls12)
            // rather than being combined with it.
            if (capabilities.TryGetValue("common.test.network-secure-protocols", out value) &&
                value is System.Security.Authentication.SslProtocols)
            {
                DefaultSecureProtocols = (System.Security.Authentication.SslProtocols)value;
            }

            if (capabilities.TryGetValue("common.test.flag.ignore-ssl-errors", out value) &&
                value is bool)
            {
                IgnoreSslErrors = (bool)value;
            }

            // The value must already be a Seconds instance; a plain integer fails the type test
            // and the 30 second default stays.
            if (capabilities.TryGetValue("common.test.max-step-time", out value) &&
                value is Seconds)
            {
                MaxStepTime = (Seconds)value;
            }

            // TestId, UserName, Password, RequestPostData, ClientId and QoS have no initializers,
            // so each keeps its type's default when its key is missing.
            if (capabilities.TryGetValue("common.test-id", out value) &&
                value is TestId)
            {
                TestId = (TestId)value;
            }

            if (capabilities.TryGetValue("common.test.auth-username", out value) &&
                value is TestUserName)
            {
                UserName = (TestUserName)value;
            }

            if (capabilities.TryGetValue("common.test.auth-password", out value) &&
                value is TestPassword)
            {
                Password = (TestPassword)value;
            }

            if (capabilities.TryGetValue("common.test.request-post-data", out value) &&
                value is RequestPostData)
            {
                RequestPostData = (RequestPostData)value;
            }

            // Without this key the send and receive timeout stays at 3000 ms.
            if (capabilities.TryGetValue("common.test.network-send-recv-timeout", out value) &&
                value is Milliseconds)
            {
                SendAndReceiveTimeoutMsec = (Milliseconds)value;
            }

            // Note the key spelling "cp-mqttsubscribe-timeout-msec"; a caller must match it
            // exactly or the 1500 ms default applies.
            if (capabilities.TryGetValue("cp-mqttsubscribe-timeout-msec", out value) &&
                value is Milliseconds)
            {
                SubscribeTimeoutMSec = (Milliseconds)value;
            }

            if (capabilities.TryGetValue("cp-mqtt.client-identifier", out value) &&
                value is ClientIdentifier)
            {
                ClientId = (ClientIdentifier)value;
            }

            // With no valid value, QoS is default(MqttQos), the member with value zero.
            if (capabilities.TryGetValue("cp-mqtt.quality-of-service", out value) &&
                value is MqttQos)
            {
                QoS = (MqttQos)value;
            }

        }
    }
}
