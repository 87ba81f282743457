/*
 * Registers request handling on an ASP.NET Core pipeline: an insight middleware when insight is
 * active, a robots.txt branch, and four monitor query paths, each with an optional whitelist
 * middleware ahead of the query middleware.
 */
using MivoRia.Common.Server.Insight;
using Microsoft.AspNetCore.Builder;

namespace MivoRia.Common.Server.Middleware
{
	public static class MiddlewareExtensions
	{
		/// <summary>
		/// Active is read once, at the moment this is called, so turning insight on later does not
		/// add the middleware.
		/// </summary>
		public static void UseInsightMiddleware(this IApplicationBuilder app)
		{
			// don't add InsightMiddleware if Insight is disabled:
			if (!InsightUtility.Active)
				return;
			
			app.UseMiddleware<InsightMiddleware>();
		}

		public static void UseRobotsTxtMiddleware(this IApplicationBuilder app)
		{
			// Map branches the pipeline, so requests under this path run only the robots
			// middleware and none of the later registrations.
			app.Map("/robots.txt", path => path.UseMiddleware<RobotsTxtMiddleware>());
		}

		public static void UseMonitorQuerySingletonMiddleware(this IApplicationBuilder app, bool addWhitelistMiddleware)
		{
			// add the paths for the soap/rest requests and the web request paths
			app.Map("/monitorservice/web/query", path => ConfigureMonitorQuerySingletonMiddleware(path, addWhitelistMiddleware));
			app.Map("/monitorservice.svc/web/query", path => ConfigureMonitorQuerySingletonMiddleware(path, addWhitelistMiddleware));
			app.Map("/monitorservice/webs/query", path => ConfigureMonitorQuerySingletonMiddleware(path, addWhitelistMiddleware));
			app.Map("/monitorservice.svc/webs/query", path => ConfigureMonitorQuerySingletonMiddleware(path, addWhitelistMiddleware));
		}

		private static void ConfigureMonitorQuerySingletonMiddleware(IApplicationBuilder path, bool addWhitelistMiddleware)
		{
			// Registered first, so on each query branch the whitelist middleware runs before the
			// query middleware.
			if (addWhitelistMiddleware)
				path.UseMiddleware<WhitelistMiddleware>();

			path.UseMiddleware<MonitorQuerySingletonMiddleware>();
		}
	}
}
