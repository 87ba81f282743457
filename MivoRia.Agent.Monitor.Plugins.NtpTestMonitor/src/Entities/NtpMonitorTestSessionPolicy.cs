/*
 * Holds the settings that drive an NTP test session and fills them from a capability dictionary:
 * DNS address selection strategy, maximum step time, test id and network send/receive timeout.
 * Create applies the desired capabilities once. SetOption later applies a single name and value
 * through the same SetCapabilities path, so both follow the same rules.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRiaAgentDomainValueTypesTestsTestId=MivoRia.Agent.Domain.ValueTypes.Tests.TestId;
using SafeRegex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;

internal class NtpMonitorTestSessionPolicy : INtpMonitorTestSessionPolicy, ISessionPolicy
{
    private const DnsAddressSelectionStrategy DefaultDnsAddressSelectionStrategy =
        DnsAddressSelectionStrategy.OriginalOrder;

    /// <summary>
    /// Used when no timeout capability is given or it is given as null: 3000 ms for each
    /// send/receive.
    /// </summary>
    private static readonly Milliseconds DefaultSendAndReceiveTimeout = new(3000);
    private static readonly Seconds DefaultMaxStepTime = new(30);

    public DnsAddressSelectionStrategy DnsAddressSelectionStrategy { get; private set; }
    public Seconds MaxStepTime { get; private set; } = DefaultMaxStepTime;

    public Milliseconds SendAndReceiveTimeout { get; private set; } = DefaultSendAndReceiveTimeout;

    public MivoRiaAgentDomainValueTypesTestsTestId TestId { get; private set; }

    public static NtpMonitorTestSessionPolicy
        Create(ITestMonitorCapabilities desiredCapabilities)
    {
        var policy = new NtpMonitorTestSessionPolicy();
        SetCapabilities(policy, desiredCapabilities.Capabilities);
        return policy;
    }

    /// <summary>
    /// Throws for a null, empty or whitespace name. The value is wrapped as a one-entry capability
    /// dictionary, so an unrecognised name changes nothing and raises no error.
    /// </summary>
    public void SetOption(string optionName, object optionValue, SafeRegex regEx = null)
    {
        if (string.IsNullOrWhiteSpace(optionName))
            throw new Sdk.Support.InvalidArgumentException("Mivoria Network Time Protocol (NTP) Text Monitor",
                "Option name may not be null, empty, or whitespace.");
        var capabilities = new Dictionary<string, object>
        {
            {optionName, optionValue}
        };

        SetCapabilities(this, capabilities);
    }

    /// <summary>
    /// Each of the four known keys is handled the same way. A null value resets the setting to its
    /// default (TestId.Invalid for the test id). A value of the expected type replaces the setting,
    /// and a value of any other type leaves it unchanged. For example, common.test.max-step-time
    /// with new Seconds(10) sets MaxStepTime to 10 s, while the int 10 is ignored and the previous
    /// value stays. Absent keys leave their setting untouched.
    /// </summary>
    private static void SetCapabilities(NtpMonitorTestSessionPolicy policy,
        IReadOnlyDictionary<string, object> capabilities)
    {
        if (capabilities.TryGetValue("common.test.dns-addr-select-strategy", out var obj))
            if (obj == null)
            {
                policy.DnsAddressSelectionStrategy = DefaultDnsAddressSelectionStrategy;
            }
            else if (obj is DnsAddressSelectionStrategy)
            {
                var dnsAddressSelectionStrategy = (DnsAddressSelectionStrategy) obj;
                policy.DnsAddressSelectionStrategy = dnsAddressSelectionStrategy;
            }

        if (capabilities.TryGetValue("common.test.max-step-time", out obj))
            if (obj == null)
            {
                policy.MaxStepTime = DefaultMaxStepTime;
            }
            else if (obj is Seconds)
            {
                var maxStepTime = (Seconds) obj;
                policy.MaxStepTime = maxStepTime;
            }

        if (capabilities.TryGetValue("common.test.test-id", out obj))
            if (obj == null)
            {
                policy.TestId = MivoRiaAgentDomainValueTypesTestsTestId.Invalid;
            }
            else if (obj is MivoRiaAgentDomainValueTypesTestsTestId)
            {
                var testId = (MivoRiaAgentDomainValueTypesTestsTestId) obj;
                policy.TestId = testId;
            }

        if (capabilities.TryGetValue("common.test.network-send-recv-timeout", out obj))
            if (obj == null)
            {
                policy.SendAndReceiveTimeout = DefaultSendAndReceiveTimeout;
            }
            else if (obj is Milliseconds)
            {
                var sendAndReceiveTimeout = (Milliseconds) obj;
                policy.SendAndReceiveTimeout = sendAndReceiveTimeout;
            }
    }
}
