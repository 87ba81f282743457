/*
 * Exposes a test's authentication method as System.Net.AuthenticationSchemes, mapped from
 * ISyntheticNodeTest.AuthenticationMethodTypeId.
 */
using System.Net;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
	[CpAddon]
	[SourceEntityMapping(typeof(ISyntheticNodeTest))]
	public interface IAuthenticationMethodTypeIdFeature
	{
		/// <summary>
		/// The source property is an AvailableAuthenticationMethodType enum, so a conversion is
		/// needed.
		/// </summary>
		[SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "AuthenticationMethodTypeId", ManualImplementation = true)]
		AuthenticationSchemes AuthenticationMethodTypeId { get; }
	}
}
