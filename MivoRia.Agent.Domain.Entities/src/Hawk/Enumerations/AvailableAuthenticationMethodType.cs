/*
 * Lists authentication methods from None at 0 to Negotiate at 7, in declaration order.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableAuthenticationMethodType {
		None,
		Basic,
		Digest,
		Ntlm,
		Plain,
		Login,
		Cram_MD5,
		Negotiate
	}
}
