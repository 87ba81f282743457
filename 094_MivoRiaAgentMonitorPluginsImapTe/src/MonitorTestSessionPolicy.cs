/*
 * Reads the settings for one IMAP test session from the capabilities dictionary the framework
 * passes in. Each known key is copied to its property only when it is present and holds the
 * expected type. Otherwise the property keeps its default, so missing or mistyped entries raise no
 * error.
 */
using MivoRia.Agent.Domain.ValueTypes.Exceptions;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    internal class MonitorTestSessionPolicy
    {
        private const Sdk.DataTypes.DnsAddressSelectionStrategy DefaultDnsAddressSelectionStrategy = default(Sdk.DataTypes.DnsAddressSelectionStrategy);
        private static readonly Milliseconds DefaultSendAndReceiveTimeout = new Milliseconds(30 * 1000);
        private static readonly Seconds DefaultMaxStepTime = new Seconds(30);
        private const string DefaultSentFolder = "Sent Items";
        public DnsAddressSelectionStrategy DnsAddressSelectionStrategy { get; private set; }

        public TestId TestId { get; private set; }

        public TestUserName UserName { get; private set; }

        public TestPassword Password { get; private set; }

        public RequestPostData RequestPostData { get; private set; }

        /// <summary>
        /// Starts at 30,000 ms. The constructor reads no capability key for it, so it keeps that
        /// value.
        /// </summary>
        public Milliseconds SendAndReceiveTimeout { get; private set; } = DefaultSendAndReceiveTimeout;
        /// <summary>
        /// Defaults to "Sent Items" unless the capabilities supply a string under the sent-folder
        /// key.
        /// </summary>
        public string SentFolder { get; private set; } = DefaultSentFolder;

        /// <summary>
        /// desiredCapabilities must be non-null, since its Capabilities dictionary is read without
        /// a check. TestSessionBase.Initialize guards the null case before calling here.
        /// </summary>
        public MonitorTestSessionPolicy(ITestMonitorCapabilities desiredCapabilities)
        {
            var desiredCapabilitiesDictionary = desiredCapabilities.Capabilities;

            object value;

            // The type pattern both checks and unwraps the value, so a key whose value has another
            // type is ignored rather than failing.
            if (desiredCapabilitiesDictionary.TryGetValue("common.test.dns-addr-select-strategy", out value) &&
                value is DnsAddressSelectionStrategy dnsSelectionStategy)
            {
                DnsAddressSelectionStrategy = dnsSelectionStategy;
            }

            if (desiredCapabilitiesDictionary.TryGetValue("common.test.test-id", out value) && value is TestId testId)
            {
                TestId = testId;
            }

            if (desiredCapabilitiesDictionary.TryGetValue("common.test.auth-username", out value) && value is TestUserName userName)
            {
                UserName = userName;
            }

            if (desiredCapabilitiesDictionary.TryGetValue("common.test.auth-password", out value) && value is TestPassword password)
            {
                Password = password;
            }

            if (desiredCapabilitiesDictionary.TryGetValue("common.test.request-post-data", out value) &&
                value is RequestPostData requestPostData)
            {
                RequestPostData = requestPostData;
            }

            if (desiredCapabilitiesDictionary.TryGetValue("cp-mqtt.sent-folder", out value) && value is string folder)
            {
                SentFolder = folder;
            }
        }
    }
}
