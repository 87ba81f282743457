/*
 * Exposes a test's run settings as read-only properties, most tied by SourceEntityMapping to a
 * named property on ISyntheticNodeTest. Collections are read-only views, and ITestSettingsMutable
 * declares the same members with setters and mutable collections. Members that set
 * ManualImplementation or name a RelatedProperty1 stand apart from the plain one-to-one mappings.
 */
#region Using Directives

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.ValueTypes.Tests;

#endregion

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface ITestSettings
{
    /// <summary>
    /// Mapped from AuthenticationPassword with AuthenticationPasswordKey as related property, so
    /// two source properties are involved.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "AuthenticationPassword", RelatedProperty1 = "AuthenticationPasswordKey", ManualImplementation = true)]
    string? AuthenticationPassword { get; }
    
    /// <summary>
    /// Each key pairs with a user name and password tuple, taken from the source's
    /// DictionaryAuthentication.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "DictionaryAuthentication", ManualImplementation = true)]
    IReadOnlyDictionary<string, (TestUserName username, TestPassword password)> AuthenticationCredentials { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "AuthenticationUserNameEncrypted", ManualImplementation = true)]
    string? AuthenticationUserName { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "DictionaryAuthenticationTokens", ManualImplementation = true)]
    IReadOnlyDictionary<string, TestToken> AuthenticationTokens { get; }

    /// <summary>
    /// Keys are integers, taken from the source's DictionaryFileData.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "DictionaryFileData")]
    IReadOnlyDictionary<int, IFileReference> FileReferences { get; }

    /// <summary>
    /// HtmlContent, MonitorState and TransactionScript carry no mapping attribute, unlike the other
    /// members of this interface.
    /// </summary>
    string? HtmlContent { get; }

    /// <summary>
    /// Carries a byte unit tag, whereas PingBufferSize, also of type Bytes, has none.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "MaxDownloadBytes")]
    [CpUnit(Unit = GeneralUnits.Bytes)]
    Bytes MaxDownloadBytes { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "MaxStepRuntimeSecOverride", ManualImplementation = true)]
    [CpUnit(Unit = TimeUnits.Seconds)]
    Seconds? MaxStepRuntime { get; }

    string? MonitorState { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "PingAttempts")]
    short PingAttempts { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "PingBufferSize", ManualImplementation = true)]
    Bytes? PingBufferSize { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "PingOverride")]
    string? PingOverride { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ListProxyConfig")]
    IReadOnlyList<IProxyConfig> ProxyConfigs { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ListRequestHeaders")]
    IReadOnlyList<IRequestHeader> RequestHeaders { get; }

    /// <summary>
    /// Built from RequestPostData with RequestPostDataFormatType as related property; null is
    /// allowed and is distinct from an empty list.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "RequestPostData", RelatedProperty1 = "RequestPostDataFormatType", ManualImplementation = true)]
    IReadOnlyList<byte>? RequestSendData { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "TestBitFlags")]
    AvailableTestFlag TestBitFlags { get; }

    /// <summary>
    /// Drawn from TestId with InstantaneousId as related property, and marked with CpGroup.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "TestId", RelatedProperty1 = "InstantaneousId")]
    [CpGroup]
    [CpValueType(null)]
    TestId TestId { get; }

    string? TransactionScript { get; }

    /// <summary>
    /// Built from Url with MonitorTypeBitFlags as related property, so the list can depend on both
    /// source values.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "Url", RelatedProperty1 = "MonitorTypeBitFlags", ManualImplementation = true)]
    IReadOnlyList<Uri> Urls { get; }
}
