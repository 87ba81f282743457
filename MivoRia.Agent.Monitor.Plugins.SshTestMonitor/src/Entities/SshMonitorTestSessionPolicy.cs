/*
 * Builds the settings for one SSH test from a capability dictionary; properties without a
 * capability keep the defaults declared here. SetCapabilities handles each known key the same way.
 * A null value resets the setting to its default, or to the type's Invalid value. A value of the
 * expected type replaces the setting. A value of any other type is ignored and the current setting
 * stays. Create applies the full dictionary to a fresh policy, and SetOption later applies a
 * single pair through the same path.
 */
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Enums;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Common.Shared.SafeRegex;
using System.Text;
using RequestPostData = MivoRia.Agent.Monitor.Domain.DataTypes.RequestPostData;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;

internal class SshMonitorTestSessionPolicy : ISessionPolicy
{
    private static readonly AuthenticationType DefaultAuthenticationType =
        AuthenticationType.PasswordAuthentication;

    /// <summary>
    /// 30000 milliseconds, which is 30 seconds.
    /// </summary>
    private static readonly Milliseconds DefaultCommandTimeout = new Milliseconds(30000);
    /// <summary>
    /// The default connect timeout is 60 seconds.
    /// </summary>
    private static readonly Milliseconds DefaultConnectTimeout = new Milliseconds(60000);
    private static readonly DnsAddressSelectionStrategy DefaultDnsAddressSelectionStrategy = DnsAddressSelectionStrategy.UseFirstAddress;
    private static readonly Encoding DefaultEncoding = Encoding.UTF8;
    private static readonly int DefaultMaximumAllowedCommandLength = 1000;
    private static readonly Seconds DefaultMaximumStepTimeout = new Seconds(30);
    private static readonly InternetPort DefaultPortSetting = InternetPort.Ssh;

    /// <summary>
    /// No capability key sets AuthenticationType, EncodingType or MaximumAllowedCommandLength, so
    /// these keep their defaults.
    /// </summary>
    public AuthenticationType AuthenticationType { get; private set; } = DefaultAuthenticationType;
    /// <summary>
    /// Password, RequestPostData, TestId and UserName have no initializer, so they keep their
    /// type's default until a capability supplies them.
    /// </summary>
    public TestPassword Password { get; private set; }
    public Milliseconds ConnectTimeout { get; private set; } = DefaultConnectTimeout;
    public DnsAddressSelectionStrategy DnsAddressSelectionStrategy { get; private set; } = DefaultDnsAddressSelectionStrategy;
    public Encoding EncodingType { get; private set; } = DefaultEncoding;
    public int MaximumAllowedCommandLength { get; private set; } = DefaultMaximumAllowedCommandLength;
    public Seconds MaximumStepTime { get; private set; } = DefaultMaximumStepTimeout;
    public RequestPostData RequestPostData { get; private set; }
    public InternetPort Port { get; private set; } = DefaultPortSetting;
    public TestId TestId { get; private set; }
    public TestUserName UserName { get; private set; }


    public static SshMonitorTestSessionPolicy Create(ITestMonitorCapabilities desiredCapabilities)
    {
        var policy = new SshMonitorTestSessionPolicy();

        SetCapabilities(policy, desiredCapabilities.Capabilities);

        return policy;
    }

    public void SetOption(string optionName, object optionValue, Regex regEx = null)
    {
        // Blank option names are rejected. A name that matches no known key passes this check but
        // changes nothing.
        if (string.IsNullOrWhiteSpace(optionName))
        {
            throw new InvalidArgumentException("Mivoria Secure Shell Protocol (SSH) Test Monitor",
                "Option name may not be null, empty, or whitespace.");
        }

        // A single pair is wrapped in a one-entry dictionary, so it follows exactly the same null,
        // type-match and ignore rules as Create.
        SetCapabilities(this, new Dictionary<string, object> { { optionName, optionValue } });
    }

    private static void SetCapabilities(SshMonitorTestSessionPolicy policy, IReadOnlyDictionary<string, object> capabilities)
    {
        // A key that is absent leaves the setting untouched. Null is the only value that actively
        // resets a setting.
        if (capabilities.TryGetValue("common.test.dns-addr-select-strategy", out var tempObject))
        {
            if (tempObject == null)
            {
                policy.DnsAddressSelectionStrategy = DefaultDnsAddressSelectionStrategy;
            }
            else if (tempObject is DnsAddressSelectionStrategy newDnsAddressSelectionStrategy)
            {
                policy.DnsAddressSelectionStrategy = newDnsAddressSelectionStrategy;
            }
        }

        if (capabilities.TryGetValue("common.test.test-id", out tempObject))
        {
            if (tempObject == null)
            {
                policy.TestId = TestId.Invalid;
            }
            else if (tempObject is TestId newTestId)
            {
                policy.TestId = newTestId;
            }
        }

        if (capabilities.TryGetValue("common.test.network-port", out tempObject))
        {
            if (tempObject == null)
            {
                // For example, a null port value resets Port to the SSH default. A plain int such
                // as 22 is not an InternetPort, so it is ignored and Port keeps its previous
                // value.
                policy.Port = DefaultPortSetting;
            }
            else if (tempObject is InternetPort newPort)
            {
                policy.Port = newPort;
            }
        }

        if (capabilities.TryGetValue("common.test.auth-username", out tempObject))
        {
            if (tempObject == null)
            {
                policy.UserName = TestUserName.Invalid;
            }
            else if (tempObject is TestUserName newUserName)
            {
                policy.UserName = newUserName;
            }
        }

        if (capabilities.TryGetValue("common.test.auth-password", out tempObject))
        {
            if (tempObject == null)
            {
                policy.Password = TestPassword.Invalid;
            }
            else if (tempObject is TestPassword newPassword)
            {
                policy.Password = newPassword;
            }
        }

        if (capabilities.TryGetValue("common.test.send-data-bytes", out tempObject))
        {
            if (tempObject == null)
            {
                policy.RequestPostData = RequestPostData.Invalid;
            }
            else if (tempObject is byte[] byteContents)
            {
                // The bytes are always decoded as UTF-8, whatever EncodingType holds.
                policy.RequestPostData = new RequestPostData(Encoding.UTF8.GetString(byteContents));
            }
        }

        if (capabilities.TryGetValue("common.test.max-step-time", out tempObject))
        {
            if (tempObject == null)
            {
                policy.MaximumStepTime = DefaultMaximumStepTimeout;
            }
            else if (tempObject is Seconds newMaximumStepTime)
            {
                policy.MaximumStepTime = newMaximumStepTime;
            }
        }

        if (capabilities.TryGetValue("cp-ssh.connect-timeout", out tempObject))
        {
            if (tempObject == null)
            {
                // A null connect timeout goes back to 60000 milliseconds; only a Milliseconds
                // value replaces it.
                policy.ConnectTimeout = DefaultConnectTimeout;
            }
            else if (tempObject is Milliseconds newConnectTimeout)
            {
                policy.ConnectTimeout = newConnectTimeout;
            }
        }
    }
}
