/*
 * Settable AuthenticationSchemes counterpart, declared without any source mapping attribute.
 */
using System.Net;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[CpAddon]
public interface IAuthenticationMethodTypeIdFeatureMutable
{
    AuthenticationSchemes AuthenticationMethodTypeId { get; set; }
}
