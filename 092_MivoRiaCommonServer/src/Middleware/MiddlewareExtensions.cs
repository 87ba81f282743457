/*
 * Registers this server's middleware on an ASP.NET Core pipeline: insight header handling, a
 * robots.txt branch and the monitor-query endpoints, each added only when its extension method is
 * called.
 */
using MivoRia.Common.Server.Insight;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.Middleware
{
    public static class MiddlewareExtensions
    {
        public static void UseInsightMiddleware(this IApplicationBuilder app)
        {
            // InsightUtility.Active is read once at registration, so changing it later neither
            // adds nor removes the middleware.
            if (InsightUtility.Active)
            {
                app.UseMiddleware<InsightMiddleware>();
            }
        }

        public static void UseRobotsTxtMiddleware(this IApplicationBuilder app)
        {
            app.Map("/robots.txt", path => path.UseMiddleware<RobotsTxtMiddleware>());
        }

        public static void UseMonitorQuerySingletonMiddleware(this IApplicationBuilder app, bool addWhitelistMiddleware)
        {
            // Four paths, with and without ".svc" and under "web" or "webs", each get their own
            // branch built by the same helper; Map moves the matched prefix into PathBase for that
            // branch.
            app.Map("/monitorservice/web/query" ,  path => ConfigureMonitorQuerySingletonMiddleware(path, addWhitelistMiddleware));
            app.Map("/monitorservice.svc/web/query", path => ConfigureMonitorQuerySingletonMiddleware(path, addWhitelistMiddleware));

            app.Map("/monitorservice/webs/query", path => ConfigureMonitorQuerySingletonMiddleware(path, addWhitelistMiddleware));
            app.Map("/monitorservice.svc/webs/query", path => ConfigureMonitorQuerySingletonMiddleware(path, addWhitelistMiddleware));
        }

        private static void ConfigureMonitorQuerySingletonMiddleware(IApplicationBuilder path, bool addWhitelistMiddleware)
        {
            // Whitelist is added first so it runs ahead of the query middleware inside the branch.
            if (addWhitelistMiddleware)
            {
                path.UseMiddleware<WhitelistMiddleware>();
            }

            path.UseMiddleware<MonitorQuerySingletonMiddleware>();
        }
    }
}
