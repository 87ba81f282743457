using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using Newtonsoft.Json;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    // TokenModel class receives the token service, which handles the token operations,
    // through its constructor.
    // This class handles the logic
    public class TokenModel : ITokenModel
    {
        //
        // Token service is injected by the factory via the constructor
        //
        private ITokenService _TokenService
        {
            get;
            set;
        }
        private IErrorAccumulator _ErrorAccumulator
        {
            get;
            set;
        }
        private ILoggerWrapper _Logger
        {
            get;
            set;
        }
        //
        // The factory injects the token service, which handles the token operations.
        //
        public TokenModel(ITokenService tokenService,
            IErrorAccumulator errorAccumulator, ILoggerWrapper loggerWrapper)
        {
            _TokenService = tokenService;
            _ErrorAccumulator = errorAccumulator;
            _Logger = loggerWrapper;
        }

        //
        // Creates a new API token to be used during the communications process.
        //
        //  POST /token
        //
        public string NewApiTokenAccessRequest(string clientId)
        {
            _Logger.Info(() => { return "POST /token clientId=" + clientId; });

            // Set by CreateToken and used only when a token is returned.
            int expiration;
            // Create a new API token
            string token = _TokenService.CreateToken( _ErrorAccumulator, clientId, out expiration );
            string result = null;

            // A null or empty token means creation failed; the reply is then the serialized error
            // list rather than a token object.
            if( string.IsNullOrEmpty(token) )
            {
                // If been not created, return the errors acumulated
                result = JsonConvert.SerializeObject( _ErrorAccumulator.GetErrors() );
            }
            else
            {
                // Build the json string
                result = "{\"access_token\": \"" + token + "\", \"token_type\": \"bearer\", \"expires_in\": \"" + expiration.ToString() + "\"}";
            }

            // The token itself is never written to the log; only its lifetime is logged.
            _Logger.Info(() => { return string.IsNullOrEmpty( token ) ? result : "access token issued, expires_in " + expiration.ToString(); });
            return result;
      }

        //
        // Validate a new API token that is used during the communications process.
        //
        public IResults GetApiTokenStatus(string bearerToken)
        {
            _Logger.Info(() => { return "GET /token"; });
            //
            // Check if the bearer token is valid
            // 
            _TokenService.ValidateToken( bearerToken );
            // Return the accumulated errors to controller
            return new Results()
            {
                results = null,
                errors = _ErrorAccumulator.GetErrors()
            };
        }
        
        //
        // Delete an API token used during the communications process.
        //
        public IResults DeleteApiToken( string bearerToken )
        {
            _Logger.Info(() => { return "DELETE /token"; });
            //
            // Destroy the bearer token
            // 
            _TokenService.DeleteToken( bearerToken );
            // Return the accumulated errors to controller
            return new Results()
            {
                results = null,
                errors = _ErrorAccumulator.GetErrors()
            };
        }
    }
}
