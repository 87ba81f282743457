/*
 * Settable counterpart that exposes the authentication method as AuthenticationSchemes.
 */
using System.Net;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
	[CpAddon]
	public interface IAuthenticationMethodTypeIdFeatureMutable
	{
		AuthenticationSchemes AuthenticationMethodTypeId { get; set; }
	}
}
