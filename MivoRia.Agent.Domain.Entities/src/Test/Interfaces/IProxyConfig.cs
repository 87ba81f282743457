using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that supports the ability to Proxy Configuration data, intended for any <see cref="AvailableTestType" /> <see cref="ITest" />.
/// </summary>
/// <remarks>
///     Source: <see cref="IFeederProxyConfig" />
/// </remarks>
[SourceEntityMapping(typeof(IFeederProxyConfig))]
public interface IProxyConfig
{
    #region Instance Properties

    /// <remarks>
    ///   Source: <see cref="ISyntheticNodeTest.ListAuthentications" />
    /// </remarks>
    [SourceEntityMapping(typeof(IFeederProxyConfig), PropertyName = nameof(IFeederProxyConfig.ListAuthentications), ManualImplementation = true)]
    IReadOnlyList<(TestUserName UserName, TestPassword Password)> AuthenticationCredentials { get; }

    /// <remarks>
    ///   Source: <see cref="ISyntheticNodeTest.ProxyBypassUrl" />
    /// </remarks>
    [SourceEntityMapping(typeof(IFeederProxyConfig), PropertyName = nameof(IFeederProxyConfig.ProxyBypassUrl), ManualImplementation = true)]
    IReadOnlyList<String> BypassList { get; }

    /// <remarks>
    ///   Source: <see cref="IFeederProxyConfig.ProxyType" />
    /// </remarks>
    [SourceEntityMapping(typeof(IFeederProxyConfig), PropertyName = nameof(IFeederProxyConfig.ProxyType))]
    AvailableProxyConfigType ProxyConfigType { get; }

    /// <summary>
    /// Null when the feed supplies no proxy URL. This is flagged ManualImplementation, so the
    /// implementation parses the feed string into a Uri.
    /// </summary>
    [SourceEntityMapping(typeof(IFeederProxyConfig), PropertyName = nameof(IFeederProxyConfig.ProxyUrl), ManualImplementation = true)]
    // ReSharper disable once UnusedMemberInSuper.Global
    Uri? ProxyUrl { get; }

    #endregion
}

/// <summary>
/// The writable side uses IList so credentials and bypass entries can be added one at a time. The
/// read-only side exposes them as IReadOnlyList.
/// </summary>
public interface IProxyConfigMutable
{
    #region Instance Properties

    /// <remarks>
    ///   Source: <see cref="ISyntheticNodeTest.ListAuthentications" />
    /// </remarks>
    IList<(TestUserName UserName, TestPassword Password)> AuthenticationCredentials { get; set; }

    /// <remarks>
    ///   Source: <see cref="ISyntheticNodeTest.ProxyBypassUrl" />
    /// </remarks>
    IList<String> BypassList { get; set; }

    /// <remarks>
    ///   Source: <see cref="IFeederProxyConfig.ProxyType" />
    /// </remarks>
    AvailableProxyConfigType ProxyConfigType { get; set; }

    /// <remarks>
    ///   Source: <see cref="ISyntheticNodeTest.ProxyUrl" />
    /// </remarks>
    Uri? ProxyUrl { get; set; }

    #endregion
}
