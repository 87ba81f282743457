/*
 * Applies a capability dictionary to a PortMonitorTestSessionPolicy. Create builds a fresh policy
 * and applies the desired capabilities. SetOption wraps one name/value pair in a one-entry
 * dictionary and sends it through the same SetCapabilities routine. For each recognised key, a
 * null value resets the property to its default, a value of the expected type is assigned, and a
 * value of any other type is ignored. Absent keys and unrecognised keys leave the policy
 * unchanged.
 */
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities
{
    internal partial class PortMonitorTestSessionPolicy
    {
        public static PortMonitorTestSessionPolicy Create(Sdk.Interfaces.ITestMonitorCapabilities desiredCapabilities)
        {
            var policy = new PortMonitorTestSessionPolicy();
            // The explicit cast requires Capabilities to implement IReadOnlyDictionary<String,
            // Object>; if it does not, the cast throws InvalidCastException.
            SetCapabilities(policy, (IReadOnlyDictionary<String, Object>) desiredCapabilities.Capabilities);
            return policy;
        }

        public void SetOption(String optionName, Object optionValue, MivoRia.Common.Shared.SafeRegex.Regex regEx = null)
        {
            // A null optionValue is allowed here, and SetCapabilities treats it as a request to
            // reset that option to its default.
            if (String.IsNullOrWhiteSpace(optionName)) {
                throw new Sdk.Support.InvalidArgumentException("Mivoria TCP/IP Port-TCP/Port-UDP Test Monitor", new[] { "Option name may not be null, empty, or whitespace." });
            }

            var capabilities = new Dictionary<String, Object> 
            { 
                { optionName, optionValue }
            };

            SetCapabilities(this, capabilities);
        }

        private static void SetCapabilities(PortMonitorTestSessionPolicy policy, IReadOnlyDictionary<String, Object> capabilities) {
            Object value;

            // A null value yields an empty collection rather than null, so HasCertificates reports
            // false. A non-null value that is not an X509Certificate2Collection leaves the current
            // certificates in place.
            if (capabilities.TryGetValue("common.test.auth-certificates", out value)) {
                if (value == null) {
                    policy.Certificates = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection();
                } else {
                    var certificates = value as System.Security.Cryptography.X509Certificates.X509Certificate2Collection;
                    if (certificates != null) {
                        policy.Certificates = certificates;
                    }
                }
            }

            // A null value restores First, the same value as DefaultDnsAddressSelectionStrategy.
            if (capabilities.TryGetValue("common.test.dns-addr-select-strategy", out value)) {
                if (value == null) {
                    policy.DnsAddressSelectionStrategy = DnsAddressSelectionStrategy.First;
                } else if (value is Sdk.DataTypes.DnsAddressSelectionStrategy) {
                    policy.DnsAddressSelectionStrategy = (Sdk.DataTypes.DnsAddressSelectionStrategy) value;
                }
            }

            // A null value marks the session with TestId.Invalid instead of leaving the previous
            // id.
            if (capabilities.TryGetValue("common.test.test-id", out value)) {
                if (value == null) {
                    policy.TestId = TestId.Invalid;
                } else if (value is TestId) {
                    policy.TestId = (TestId) value;
                }
            }

            if (capabilities.TryGetValue("common.test.flag.ignore-ssl-errors", out value)) {
                if (value == null) {
                    policy.IgnoreSslErrors = DefaultIgnoreSslErrorsSetting;
                } else if (value is Boolean) {
                    policy.IgnoreSslErrors = (Boolean) value;
                }
            }

            if (capabilities.TryGetValue("common.test.max-step-time", out value)) {
                if (value == null) {
                    policy.MaxStepTime = DefaultMaxStepTime;
                } else if (value is Seconds) {
                    policy.MaxStepTime = (Seconds) value;
                }
            }

            if (capabilities.TryGetValue("common.test.network-check-cert-revocation", out value)) {
                if (value == null) {
                    policy.SecureCheckCertificateRevocation = DefaultSecureCheckCertificateRevocationSetting;
                } else if (value is Boolean) {
                    policy.SecureCheckCertificateRevocation = (Boolean) value;
                }
            }

            if (capabilities.TryGetValue("common.test.network-encryption-policy", out value)) {
                if (value == null) {
                    policy.EncryptionPolicy = DefaultEncryptionPolicySetting;
                } else if (value is System.Net.Security.EncryptionPolicy) {
                    policy.EncryptionPolicy = (System.Net.Security.EncryptionPolicy) value;
                }
            }

            // For example, a null value for "common.test.network-port" sets DefaultPort back to
            // InternetPort.Http. A plain integer such as 8080 is not an InternetPort, so it is
            // ignored.
            if (capabilities.TryGetValue("common.test.network-port", out value)) {
                if (value == null) {
                    policy.DefaultPort = DefaultPortSetting;
                } else if (value is InternetPort) {
                    policy.DefaultPort = (InternetPort) value;
                }
            }

            // The `is Int32` test matches only a boxed Int32; a boxed Int64 or Int16 such as 8192L
            // is silently ignored.
            if (capabilities.TryGetValue("common.test.network-read-buffer-size", out value)) {
                if (value == null) {
                    policy.ReadBufferSize = DefaultReadBufferSize;
                } else if (value is Int32) {
                    policy.ReadBufferSize = (Int32) value;
                }
            }

            if (capabilities.TryGetValue("common.test.network-secure-port", out value)) {
                if (value == null) {
                    policy.SecurePort = DefaultSecurePortSetting;
                } else if (value is InternetPort) {
                    policy.SecurePort = (InternetPort) value;
                }
            }

            if (capabilities.TryGetValue("common.test.network-secure-protocols", out value)) {
                if (value == null) {
                    policy.SecureProtocols = DefaultSecureProtocolsSetting;
                } else if (value is SslProtocols) {
                    policy.SecureProtocols = (SslProtocols) value;
                }
            }

            // Only a Milliseconds value matches here; a raw number like 5000 does not change the
            // timeout.
            if (capabilities.TryGetValue("common.test.network-send-recv-timeout", out value)) {
                if (value == null) {
                    policy.SendAndReceiveTimeout = DefaultSendAndReceiveTimeout;
                } else if (value is Milliseconds) {
                    policy.SendAndReceiveTimeout = (Milliseconds) value;
                }
            }

            // A null value clears SendData. The return only exits SetCapabilities, and this is the
            // last key checked, so no other key is skipped.
            if (capabilities.TryGetValue("common.test.send-data-bytes", out value)) {
                if (value == null) {
                    policy.SendData = null;
                    return;
                }
				
				var data = value as Byte[];
				if (data != null) {
					policy.SendData = data;
				}
                
            }
        }
    }
}
