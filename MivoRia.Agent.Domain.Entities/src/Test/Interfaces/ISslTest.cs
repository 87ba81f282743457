using MivoRia.Agent.Domain.Entities.Hawk;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that supports the ability to execute a <see cref="StorageFeatureType.SSL" /> <see cref="ITest" />.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface ISslTest : IBaseTest
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The value of the <see cref="SslTest" />'s associated Certificate Thumbprint, restricted to <see cref="String.IsNullOrEmpty(String?)" />
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.CertificateThumbprint), ManualImplementation = true)]
    // ReSharper disable once InconsistentNaming
    string CertificateThumbprint { get; }

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The value of the <see cref="SslTest" />'s associated Public Key Thumbprint, restricted to <see cref="String.IsNullOrEmpty(String?)" />
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.PublicKeyThumbprint), ManualImplementation = true)]
    // ReSharper disable once InconsistentNaming
    string PublicKeyThumbprint { get; }

    #endregion
}

/// <summary>
/// Unlike ISslTest, both thumbprints are declared nullable here, so readers of the read-only side
/// must be prepared for null or empty.
/// </summary>
public interface ISslTestMutable : IBaseTestMutable
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The value of the <see cref="SslTest" />'s associated Certificate Thumbprint, restricted to <see cref="String.IsNullOrEmpty(String?)" />
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    string? CertificateThumbprint { get; set; }

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The value of the <see cref="SslTest" />'s associated PublicKey Thumbprint, restricted to <see cref="String.IsNullOrEmpty(String?)" />
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    string? PublicKeyThumbprint { get; set; }

    #endregion
}
