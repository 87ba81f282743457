/*
 * Exposes token issue, status and removal on the "token" path, passing each to ITokenModel. POST
 * reads the client_id form field, unescapes it and returns the model's string as plain text. GET
 * and DELETE strip the scheme word from the Authorization header themselves and return the model's
 * result as JSON with status 200.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using Nancy;
using System;

namespace MivoRia.Hawk.Agent.Service.Api.NancyModules
{
    public class TokenNancyModule : BaseNancyModule, ITokenNancyModule
    {
        private ITokenModel _TokenModel { get; set; }

        public TokenNancyModule(
            ITestMediator testModerator
            ,ITokenService tokenService
            ,ILoggerWrapper loggerWrapper
            ,ITokenModel tokenModel
            ) : base(testModerator, tokenService, loggerWrapper)
        {
            _TokenModel = tokenModel;

            //Requests a new token - request has form param: client_id 
            Post("token", _ =>
            {                
                // The form field is URL-unescaped before use, so a value such as "a%20b" reaches
                // the model as "a b".
                string clientId = (string)Request.Form["client_id"];
                string responseJson = _TokenModel.NewApiTokenAccessRequest(Uri.UnescapeDataString(clientId));
                return Response.AsText(responseJson);
            });
            Get("token", _ =>
            {
                string requestBearer = String.Join(" ", Context.Request.Headers["Authorization"]);
                // The length check avoids Substring on short values. "bearer" alone or an empty
                // header gives "", and "bearer abc" gives "abc".
                string responseBearer = requestBearer.Length > "bearer".Length ? requestBearer.Substring("bearer".Length + 1) : "";
                return Response.AsJson(_TokenModel.GetApiTokenStatus(responseBearer), HttpStatusCode.OK);
            });
            Delete("token", _ => {

                //See https://github.com/NancyFx/Nancy/issues/2347
                string requestBearer = String.Join(" ", Context.Request.Headers["Authorization"]);
                // Uses the same token extraction and guard as GET.
                string responseBearer = requestBearer.Length > "bearer".Length ? requestBearer.Substring("bearer".Length + 1) : "";

                return Response.AsJson(_TokenModel.DeleteApiToken(responseBearer), HttpStatusCode.OK);
            });
        }
    }
}
