using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that supports the ability to execute a <see cref="AvailableTestType.SMTP" /> <see cref="IBaseTest" />.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface ISmtpTest : IBaseTest, IAuthenticationMethodTypeIdFeature, IFtpTestBitFlagsFeature
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The raw data of <see cref="SmtpTest" />'s associated certificate.
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.CertificateData), ManualImplementation = true)]
    IReadOnlyList<byte> CertificateData { get; }

    /// <summary>
    /// This is mapped from the CertificateData field, like the certificate bytes. It is manual, so
    /// the implementation extracts the passphrase itself.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.CertificateData), ManualImplementation = true)]
    TestPassword CertificatePassphrase { get; }

    #endregion
}

/// <summary>
/// Writable mirror of ISmtpTest. It shares the FTP flags feature with IFtpTest.
/// </summary>
public interface ISmtpTestMutable : IBaseTestMutable, IAuthenticationMethodTypeIdFeatureMutable, IFtpTestBitFlagsFeatureMutable
{
    #region Instance Properties

    /// <summary>
    /// The certificate bytes are replaced as a whole, since the list type is read-only.
    /// </summary>
    IReadOnlyList<byte> CertificateData { get; set; }

    /// <summary>
    /// Pairs with CertificateData and has no meaning without it.
    /// </summary>
    TestPassword CertificatePassphrase { get; set; }

    #endregion
}
