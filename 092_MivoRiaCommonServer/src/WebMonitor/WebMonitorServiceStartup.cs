/*
 * Sets up the monitoring web host's request pipeline: status-code pages, then exception handling,
 * whitelist filtering, insight, and query middleware, in that order.
 */
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Middleware;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging;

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
