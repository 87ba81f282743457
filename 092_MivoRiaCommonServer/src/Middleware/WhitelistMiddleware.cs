using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.Middleware
{
    /// <summary>
    /// Verifies that the client IP address is in a whitelist
    /// </summary>
    public class WhitelistMiddleware
    {
        private readonly RequestDelegate _next;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="next"></param>
        public WhitelistMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// Inspects the IP address sent by the client and determines whether it is whitelisted or not
        /// </summary>
        /// <param name="context"></param>
        /// <param name="whitelistConfiguration"></param>
        /// <returns></returns>
        public async Task InvokeAsync(HttpContext context, IWhitelistConfiguration whitelistConfiguration)
        {
            // RemoteIpAddress can be null, for example on some test or in-process connections; it
            // is passed to IsWhitelisted unchanged.
            var remoteAddress = context.Connection.RemoteIpAddress;
            bool isWhitelisted = whitelistConfiguration.IsWhitelisted(remoteAddress);
            // Only whitelisted requests reach the rest of the pipeline; any other request is
            // answered here.
            if (isWhitelisted)
            {
                await _next.Invoke(context);
            }
            else
            {
                // The status code and content type must be set before the body is written, because
                // writing starts the response.
                context.Response.StatusCode = 403; // Forbidden
                context.Response.ContentType = "text/plain";
                await context.Response.WriteAsync($"Status Code: 403; Requests from {remoteAddress} are forbidden.");
            }
        }

    } // class WhitelistMiddleware
} // namespace MivoRia.Common.Server.Middleware
