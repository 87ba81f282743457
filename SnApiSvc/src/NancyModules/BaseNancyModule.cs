/*
 * Shared base for the API's Nancy modules. Its constructor stores the injected mediator, token
 * service and logger, and registers a catch-all OPTIONS route. GetBearerToken gives derived route
 * handlers the token text from the request's Authorization header.
 */
using System.Linq;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using Nancy;

namespace MivoRia.Hawk.Agent.Service.Api.NancyModules
{
    public abstract class BaseNancyModule : NancyModule
    {
        private ITestMediator _TestMediator { get; set; }

        private ITokenService _TokenService { get; set; }

        protected ILoggerWrapper Logger {get;set;}

        public BaseNancyModule(
            ITestMediator testOrchestrator
            , ITokenService tokenService
            , ILoggerWrapper loggerWrapper)
        {
            _TestMediator = testOrchestrator;
            _TokenService = tokenService;
            Logger = loggerWrapper;

            // Answers OPTIONS on any path with 202 and no body, so every module built on this base
            // registers this route.
            Options("/{catchAll*}", _ => new Response { StatusCode = Nancy.HttpStatusCode.Accepted });
        }

        protected string GetBearerToken(){
            //Note: Nancy removes the realm parameter e.g. ~~Authorization: bearer realm="api_token", ey12345678 -> Authorization: bearer ey12345678
            string responseBearerToken = "";
            // Several header values are joined with spaces. An empty joined value leaves the
            // returned token empty.
            string requestBearer = string.Join(" ", Context.Request.Headers["Authorization"]);
            if (!string.IsNullOrEmpty(requestBearer))
            {
                // Skips the six-letter scheme word plus one space. For example, "bearer ey123"
                // gives "ey123". The letter case of the scheme word is not checked.
                responseBearerToken = requestBearer.Substring("bearer".Length + 1);
            }  
            return responseBearerToken;          
        }
    }
}
