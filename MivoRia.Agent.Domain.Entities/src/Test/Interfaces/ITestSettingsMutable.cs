/*
 * Declares the settable counterpart of ITestSettings: the same nineteen members, with IList and
 * IDictionary in place of read-only views and no SourceEntityMapping attributes. Unit, group and
 * value-type tags stay on MaxDownloadBytes, MaxStepRuntime and TestId.
 */
#region Using Directives

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.ValueTypes.Tests;

#endregion

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

public interface ITestSettingsMutable
{
    /// <summary>
    /// The whole dictionary can be replaced here, and entries can be added or removed through it,
    /// which the read-only view does not expose.
    /// </summary>
    IDictionary<string, (TestUserName username, TestPassword password)> AuthenticationCredentials { get; set; }
    string? AuthenticationPassword { get; set; }
    IDictionary<string, TestToken> AuthenticationTokens { get; set; }
    string? AuthenticationUserName { get; set; }
    IDictionary<int, IFileReference> FileReferences { get; set; }
    string? HtmlContent { get; set; }

    [CpUnit(Unit = GeneralUnits.Bytes)]
    Bytes MaxDownloadBytes { get; set; }

    [CpUnit(Unit = TimeUnits.Seconds)]
    Seconds? MaxStepRuntime { get; set; }

    string? MonitorState { get; set; }
    short PingAttempts { get; set; }
    Bytes? PingBufferSize { get; set; }
    string? PingOverride { get; set; }
    IList<IProxyConfig> ProxyConfigs { get; set; }
    IList<IRequestHeader> RequestHeaders { get; set; }
    IList<byte>? RequestSendData { get; set; }
    AvailableTestFlag TestBitFlags { get; set; }

    [CpGroup]
    [CpValueType(null)]
    TestId TestId { get; set; }

    string? TransactionScript { get; set; }
    IList<Uri> Urls { get; set; }
}
