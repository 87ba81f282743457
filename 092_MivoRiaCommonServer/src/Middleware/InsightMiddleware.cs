using System.Threading.Tasks;
using MivoRia.Common.Server.Insight;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.Middleware
{
    /// <summary>
    /// InsightMiddleware class
    /// </summary>
    public class InsightMiddleware
    {
        private readonly RequestDelegate _next;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="next">The next RequestDelegate</param>
        public InsightMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// This method is called from the ASP.NET pipeline to do the work of this middleware
        /// </summary>
        /// <param name="context">The current HttpContext</param>
        /// <returns>Task</returns>
        public async Task InvokeAsync(HttpContext context)
        {
            // A request carrying a CPIQ header that parses gets a CPIR response header; otherwise
            // nothing is added.
            if (context.Request.Headers.TryGetValue("CPIQ", out var rqdatastr))
            {
                var requestData = new InsightRequestData();
                if (requestData.Parse(rqdatastr))
                {
                    var moduleData = new InsightModuleData(requestData);
                    var responseData = new InsightResponseData(moduleData);
                    // The header is set before calling the next middleware, while the response has
                    // not yet started.
                    context.Response.Headers["CPIR"] = responseData.ResponseHeader;
                }
            }

            // Call the next delegate/middleware in the pipeline
            await _next.Invoke(context);
        }
    }
}
