/*
 * Exposes the test's authentication method as a System.Net AuthenticationSchemes value. Its
 * mapping from ISyntheticNodeTest is flagged ManualImplementation.
 */
using System.Net;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[CpAddon]
[SourceEntityMapping( typeof( ISyntheticNodeTest ) )]
public interface IAuthenticationMethodTypeIdFeature
{
    /// <summary>
    /// AuthenticationSchemes is a flags enum, so one value can combine several schemes.
    /// </summary>
    [SourceEntityMapping( typeof( ISyntheticNodeTest ), PropertyName = "AuthenticationMethodTypeId", ManualImplementation = true )]
    AuthenticationSchemes AuthenticationMethodTypeId { get; }
}
