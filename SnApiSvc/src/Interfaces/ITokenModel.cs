/*
 * Requests a new token from an authorization token, and reports the status of, or deletes, a
 * bearer token.
 */
namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
	public interface ITokenModel
	{
        string NewApiTokenAccessRequest(string authorizationToken);

        IResults GetApiTokenStatus(string bearer);

        IResults DeleteApiToken(string bearer);
	}
}
