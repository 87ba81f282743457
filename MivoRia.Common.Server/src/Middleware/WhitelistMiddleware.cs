/*
 * Gates the rest of the pipeline on the client's remote IP address. Only addresses accepted by
 * IWhitelistConfiguration reach the next delegate. Every other request ends here with a 403
 * plain-text message naming the address.
 */
using Microsoft.AspNetCore.Http;
using System.Net;
using System.Threading.Tasks;

namespace MivoRia.Common.Server.Middleware
{
    public class WhitelistMiddleware
    {
        private readonly RequestDelegate _next;
        public WhitelistMiddleware(RequestDelegate next)
        {
            _next = next;
        }
        public async Task InvokeAsync(HttpContext context, IWhitelistConfiguration whitelistConfiguration)
        {
            // RemoteIpAddress can be null, for example under an in-process test server; it is
            // passed through unchanged, so the configuration decides how a missing address is
            // treated.
            IPAddress remoteIp = context.Connection.RemoteIpAddress;

            bool isWhitelisted = whitelistConfiguration.IsWhitelisted(remoteIp);
            if (isWhitelisted)
            {
                await _next.Invoke(context);
            }
            else
            {
                HttpResponse response = context.Response;
                response.StatusCode = 403;
                response.ContentType = @"text/plain";
                await response.WriteAsync($"Status Code: 403; Requests from {remoteIp} are forbidden.");
            }
        }
    }
}
