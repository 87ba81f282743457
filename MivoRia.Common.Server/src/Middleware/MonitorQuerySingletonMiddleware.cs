/*
 * Ends the pipeline by choosing a monitor query by the "name" query-string value, or by the
 * singleton's MonitorName when that value is missing or empty. It then parses the "parameters"
 * value and passes everything to MonitorQueryRequestRouter. When no query matches the name, the
 * client is redirected to the same base path with the default name instead.
 */
using System;
using System.Threading.Tasks;
using MivoRia.Common.Core.Monitor;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.Middleware
{
    public class MonitorQuerySingletonMiddleware
    {
        private const string NameParam = @"name";
        private const string ParametersParam = @"parameters";

        /// <summary>
        /// The query middleware ends the pipeline, so next is not kept.
        /// </summary>
        public MonitorQuerySingletonMiddleware(RequestDelegate next)
        {
        }
        
        public async Task InvokeAsync(HttpContext context, MonitorQuerySingleton monitorQuerySingleton)
        {
            var request = context.Request;
            var queryParams = request.Query;
            string name = queryParams[NameParam];
            if (string.IsNullOrEmpty(name)) name = monitorQuerySingleton.MonitorName;
            var response = context.Response;

            // The lookup goes through the static Instance rather than the injected object, and a
            // null Instance is treated the same as an unknown name.
            var monitorQuery = MonitorQuerySingleton.Instance?[name];
            if (monitorQuery == null)
            {
                RedirectNotFound(request, response, monitorQuerySingleton);
                return;
            }

            var parameters = MonitorQuerySingleton.ParseParameters(queryParams[ParametersParam]);

            await MonitorQueryRequestRouter.RouteRequestAsync(monitorQuery, parameters, request, response);
        }

        private static void RedirectNotFound(HttpRequest request, HttpResponse response, MonitorQuerySingleton monitorQuerySingleton)
        {
            var host = request.Host;
            var optionalPort = host.Port.HasValue ? $@":{host.Port}" : string.Empty;
            var scheme = request.IsHttps ? @"https" : @"http";

            var url = $@"{scheme}://{host.Host}{optionalPort}{request.PathBase}?name={monitorQuerySingleton.MonitorName}";
            response.Redirect(url);
        }
    }
}
