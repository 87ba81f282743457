/*
 * Answers requests for the site root, default.html, index.html and the health paths itself with a
 * plain-text line giving the application name and the caller's IP address, and passes every other
 * request on to the next delegate. When the middleware is built with overrideHealth set, the
 * health paths are passed on as well, so a later component can answer them.
 */
using MivoRia.Common.Core.Utility;
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.Middleware
{
    public class DefaultPageMiddleware
    {
        private string _appType;
        private readonly RequestDelegate _next;

#pragma warning disable S1172
        public DefaultPageMiddleware(RequestDelegate next, bool overrideHealth = false)
        {
            _next = next;
            // Read once at construction, so every response from this instance reports the same
            // name.
            _appType = ProcessUtility.ApplicationName;
            _overrideHealth = overrideHealth;
        }
#pragma warning restore S1172

        public async Task InvokeAsync(HttpContext context)
        {
            var request = context.Request;

            // Matching is exact and case-sensitive, so "/Index.html" or "/health/" go to the next
            // delegate; a null path matches no case and is passed on too.
            switch (context.Request.Path.Value)
            {
                case "/":
                case "/default.html":
                case "/default.html/":
                case "/index.html":
                case "/index.html/":
                    await HandleDefaultPageRequestAsync(request, context.Response);
                    return;
                case "/health":
                case "/health.aspx":
                    if (!_overrideHealth)
                    {
                        await HandleDefaultPageRequestAsync(request, context.Response);
                        return;
                    }
                    break;
            }
            await _next(context);
        }
        private bool _overrideHealth = false;

        private async Task HandleDefaultPageRequestAsync(HttpRequest request, HttpResponse response)
        {
            // Only GET gets a body. Any other method, HEAD included, gets 405 with an empty body,
            // and the request goes no further down the pipeline.
            if (HttpMethods.IsGet(request.Method))
            {
                response.ContentType = "text/plain; charset=utf-8";
                await response.WriteAsync($"{_appType} {request.HttpContext.Connection.RemoteIpAddress}");
            }
            else
            {
                response.StatusCode = (int)HttpStatusCode.MethodNotAllowed;
            }
        }
    }
}
