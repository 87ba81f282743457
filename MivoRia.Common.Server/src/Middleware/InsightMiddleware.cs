/*
 * Checks each request for a CPIQ header and, when its value parses, adds a CPIR response header
 * built from it. The request continues to the next delegate either way.
 */
using MivoRia.Common.Server.Insight;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System.Threading.Tasks;

namespace MivoRia.Common.Server.Middleware
{
    public class InsightMiddleware
    {
        private readonly RequestDelegate _next;

        public InsightMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            if (context.Request.Headers.TryGetValue("CPIQ", out StringValues headerValue))
            {
                var requestData = new InsightRequestData();

                if (requestData.Parse(headerValue))
                {
                    var moduleData = new InsightModuleData(requestData);
                    var responseData = new InsightResponseData(moduleData);
                    // This is set before the next delegate runs, while the response has not
                    // started and its headers can still be changed.
                    context.Response.Headers["CPIR"] = responseData.ResponseHeader;
                }
            }

            await _next(context);
        }
    }
}
