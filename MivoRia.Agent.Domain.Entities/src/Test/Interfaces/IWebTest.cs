/*
 * Extends IBaseTest with HTTP-level settings read from ISyntheticNodeTest: bandwidth throttling,
 * certificate bytes and passphrase, HTTP test settings and the post data format.
 */
#region Using Directives

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

#endregion

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IWebTest : IBaseTest, IAuthenticationMethodTypeIdFeature
{
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "BandwidthThrottleSettings")]
    IBandwidthThrottleSettings BandwidthThrottleSettings { get; }

    /// <summary>
    /// CertificateData and CertificatePassphrase are both mapped from the source's CertificateData,
    /// each with ManualImplementation set.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "CertificateData", ManualImplementation = true)]
    IReadOnlyList<byte>? CertificateData { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "CertificateData", ManualImplementation = true)]
    TestPassword CertificatePassphrase { get; }

    /// <summary>
    /// Exposed as an AvailableHttpTestSettings value though mapped from HttpSettingsId.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "HttpSettingsId", ManualImplementation = true)]
    AvailableHttpTestSettings HttpTestSettings { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "RequestPostDataFormatType")]
    AvailableTextFormatType RequestPostDataFormatType { get; }
}
