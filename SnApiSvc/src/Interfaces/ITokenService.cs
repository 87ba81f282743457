/*
 * Creates a token for a client id, reports problems to the given error accumulator and returns
 * expiresIn as an out value. It also deletes and validates bearer tokens.
 */
namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface ITokenService
    {
        string CreateToken(IErrorAccumulator errorAccumulator, string clientId, out int expiresIn);

        void DeleteToken(string bearerToken);

        bool ValidateToken(string bearerToken);
    }
}
