/*
 * Middleware runs in registration order, so a request meets status-code pages and exception
 * handling first, then the IP whitelist check, before the insight and monitor-query middleware.
 */
using MivoRia.Common.Server.Middleware;
using Microsoft.AspNetCore.Builder;

namespace MivoRia.Common.Server.WebMonitor
{
    class WebMonitorServiceStartup
    {
        public void Configure(IApplicationBuilder app)
        {
            app.UseStatusCodePages();
            app.UseMiddleware<ExceptionMiddleware>();
            app.UseMiddleware<WhitelistMiddleware>();
            app.UseInsightMiddleware();
            app.UseMonitorQuerySingletonMiddleware(false);
        }
    }
}
