/*
 * Serves monitor-query requests by picking a monitor named in the "name" query parameter, falling
 * back to the injected singleton's default name, and handing it to MonitorQueryRequestRouter; an
 * unknown name redirects to the same endpoint with the default name.
 */
using System.Threading.Tasks;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.Middleware
{
    // This middleware directly accesses the singleton.
    // The middleware supports multiple monitor instances.
    public class MonitorQuerySingletonMiddleware
    {
        private const string NameParam = "name";
        private const string ParametersParam = "parameters";

        public MonitorQuerySingletonMiddleware()
        {
        }

        /// <summary>
        /// The singleton argument is supplied per request by ASP.NET Core dependency injection,
        /// while the lookup below goes through the static MonitorQuerySingleton.Instance.
        /// </summary>
        public async Task InvokeAsync(HttpContext context, MonitorQuerySingleton monitorQuerySingleton)
        {
            var request = context.Request;
            var queryParameters = request.Query;
            string monitorName = queryParameters[NameParam];
            if (string.IsNullOrEmpty(monitorName))
            {
                monitorName = monitorQuerySingleton.MonitorName;
            }

            var response = context.Response;
            // The null-conditional sends a missing Instance down the same not-found path as an
            // unknown name.
            IMonitorQuery monitorQuery = MonitorQuerySingleton.Instance?[monitorName];
            if (monitorQuery == null)
            {
                RedirectNotFound(request, response, monitorQuerySingleton);
                return;
            }

            await MonitorQueryRequestRouter.RouteRequestAsync(monitorQuery, MonitorQuerySingleton.ParseParameters(queryParameters[ParametersParam]), request, response);
        }

        private static void RedirectNotFound(HttpRequest request, HttpResponse response, MonitorQuerySingleton monitorQuerySingleton)
        {
            var host = request.Host;

            string scheme = request.IsHttps ? "https" : "http";
            string port = host.Port != null ? string.Format(":{0}", host.Port) : string.Empty;
            string redirectUrl = string.Format("{0}://{1}{2}{3}?name={4}", scheme, host.Host, port, request.PathBase, monitorQuerySingleton.MonitorName);

            response.Redirect(redirectUrl);
        }
    }
}
