using MivoRia.Agent.Domain.Entities.Hawk;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that supports the ability to execute a <see cref="StorageFeatureType.DNS" /> <see cref="ITest" />.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IDnsTest : IBaseTest
{
    #region Instance Properties

    /// <remarks>
    ///   This property is restricted on <see cref="DnsQueryType" />s that are non-compatible values. <br />
    ///   Example <see cref="String" />: <c>"1.2.3.0/24"</c> <br />
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.AdditionalConfigurationData))]
    string EdnsSubnet { get; }

    /// <summary>
    /// NameServer is read from the RequestPostData field of the feed, not from a dedicated name
    /// server field. Whatever fills that field for a DNS check lands here.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.RequestPostData))]
    string NameServer { get; }

    /// <summary>
    /// Null means the feed gave no attempt count. As a byte it cannot exceed 255.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.DnsQueryAttempts))]
    byte? QueryAttempts { get; }

    /// <summary>
    /// Null means the feed gave no timeout. As a short it cannot exceed 32767.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.DnsQueryTimeout))]
    short? QueryTimeout { get; }

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       This specifies the active <see cref="DnsQueryType" /> for the <see cref="IDnsTest" /> execution <br />
    ///       Restrictions: See the <see cref="DnsQueryType" /> type for details. <br />
    ///     </para>
    ///       </description>
    ///       <description>
    ///     <para>
    ///       By default, or when this value is <c>null</c> or empty: <br />
    ///       The <see cref="IDnsTest" /> will resolve as <see cref="DnsQueryType.A" />
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.DnsQueryTypeId), ManualImplementation = true)]
    string QueryTypeName { get; }

    #endregion

    /// <summary>
    /// These three members carry no source mapping attribute, so feed mapping does not fill them
    /// and they must be set some other way.
    /// </summary>
    bool IsNetworkOutageEnabled { get; }
    int TldServerMinimumFailureCount { get; }
    string TldHostIgnoreList { get; }
}

/// <summary>
/// This mirrors IDnsTest member for member. The source fields are named in remarks instead of in
/// mapping attributes.
/// </summary>
public interface IDnsTestMutable : IBaseTestMutable
{
    #region Instance Properties

    /// <remarks>
    ///   This property is restricted on <see cref="DnsQueryType" />s that are non-compatible values. <br />
    ///   Example <see cref="String" />: <c>"1.2.3.0/24"</c> <br />
    ///   Source: <see cref="ISyntheticNodeTest.AdditionalConfigurationData" />
    /// </remarks>
    string EdnsSubnet { get; set; }

    /// <remarks>
    ///   Source: <see cref="ISyntheticNodeTest.RequestPostData" />
    /// </remarks>
    string NameServer { get; set; }

    /// <remarks>
    ///   Source: <see cref="ISyntheticNodeTest.DnsQueryAttempts" />
    /// </remarks>
    byte? QueryAttempts { get; set; }

    /// <remarks>
    ///   Source: <see cref="ISyntheticNodeTest.DnsQueryTimeout" />
    /// </remarks>
    short? QueryTimeout { get; set; }

    /// <summary>
    ///   This specifies the active <see cref="DnsQueryType" /> for the <see cref="IDnsTest" /> execution <br />
    ///   Restrictions: See the <see cref="DnsQueryType" /> type for details. <br />
    ///   <br />
    ///   By default, or when this value is <c>null</c> or empty: <br />
    ///   The <see cref="IDnsTest" /> will resolve as <see cref="DnsQueryType.A" />
    /// </summary>
    string QueryTypeName { get; set; }

    #endregion

    /// <summary>
    /// These have no source field named, matching the unmapped members on IDnsTest.
    /// </summary>
    bool IsNetworkOutageEnabled { get; set; }
    int TldServerMinimumFailureCount { get; set; }
    string TldHostIgnoreList { get; set; }
}
