/*
 * Settable counterpart of IWebTest on IBaseTestMutable, with the same five members and no
 * attributes.
 */
#region Using Directives

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;

#endregion

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

public interface IWebTestMutable : IBaseTestMutable, IAuthenticationMethodTypeIdFeatureMutable
{
    IBandwidthThrottleSettings BandwidthThrottleSettings { get; set; }
    /// <summary>
    /// Still a read-only list, so the certificate bytes can be replaced whole but not edited
    /// through this property.
    /// </summary>
    IReadOnlyList<byte>? CertificateData { get; set; }
    TestPassword CertificatePassphrase { get; set; }
    AvailableHttpTestSettings HttpTestSettings { get; set; }
    AvailableTextFormatType RequestPostDataFormatType { get; set; }
}
