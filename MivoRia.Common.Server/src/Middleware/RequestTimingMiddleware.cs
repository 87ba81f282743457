/*
 * Measures how long the rest of the pipeline takes for requests whose path matches a configured
 * route. Each duration is recorded in milliseconds under "request-span-" plus the route name in
 * TimeIntervalMetricJob.Instance. Requests that do not match go straight to the next delegate.
 * TimedRouteConfiguration stores each trimmed path segment with a route name, an exact segment
 * count and a flag that says whether the segment must be the last or the first one in the path.
 */
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace MivoRia.Common.Server.Middleware
{
    public class RequestTimingMiddleware
    {
        private RequestDelegate _next;
        public RequestTimingMiddleware(RequestDelegate next)
        {
            _next = next;
        }
        public async Task InvokeAsync(HttpContext context, ITimedRouteConfiguration config)
        {
            if (config.IsRouteTimed(context.Request.Path, out string routeName))
                await InvokeTimedAsync(context, routeName);
            else
                await _next.Invoke(context);
        }
        /// <summary>
        /// The measured span covers all later middleware; if the next delegate throws, the
        /// exception passes through and no metric is recorded.
        /// </summary>
        private async Task InvokeTimedAsync(HttpContext context, string routeName)
        {
            var sw = new StopWatch(true);
            await _next.Invoke(context);
            long requestSpanMillis = (long)sw.Stop(true);
            // When Instance is null the measurement is silently discarded.
            TimeIntervalMetricJob.Instance?.AddMetric(
                $"request-span-{routeName}",
                DateTime.UtcNow, 0, true, requestSpanMillis, false, null, null,
                $"Success-Count indicates the number of /{routeName} requests. Average indicates average duration (ms) of /{routeName} requests.");
        }
        public class TimedRouteConfiguration : ITimedRouteConfiguration
        {
            private ConcurrentDictionary<string, (string RouteName, int SegmentCount, bool MatchOnLastSegment)> _timedRoutes =
                new ConcurrentDictionary<string, (string RouteName, int SegmentCount, bool MatchOnLastSegment)>();
            /// <summary>
            /// The defaults mean the path must be exactly one segment equal to the key; for
            /// example, Add("health", "/health/") stores key "health", which matches "/health" but
            /// not "/api/health".
            /// </summary>
            public void Add(string routeName, params string[] routes) => Add(routeName, 1, true, routes);
            public void Add(string routeName, int countSegments, bool matchOnLastSegment, params string[] routes)
            {
                if (routes.SafeCount() > 0)
                {
                    foreach (string route in routes)
                    {
                        string key = route.Trim('/');
                        // A later Add with the same trimmed key replaces the earlier entry.
                        _timedRoutes[key] = (routeName, countSegments, matchOnLastSegment);
                    }
                }
            }
            /// <summary>
            /// The last segment is tried first, then the first segment, each under its own flag.
            /// For "/api/orders", a key "orders" with count 2 and last-segment matching succeeds on
            /// the first test; a key "api" with count 2 and first-segment matching succeeds on the
            /// second. Lookups are case-sensitive, and "/" yields no segments, so it returns false.
            /// </summary>
            public bool IsRouteTimed(string route, out string routeName)
            {
                string[] pathParts = route.Split('/', StringSplitOptions.RemoveEmptyEntries);
                int segmentCount = pathParts.SafeCount();
                if (segmentCount > 0)
                {
                    string lastPathPart = pathParts.Last();
                    if (_timedRoutes.TryGetValue(lastPathPart, out var value) &&
                        segmentCount == value.SegmentCount &&
                        value.MatchOnLastSegment == true)
                    {
                        routeName = value.RouteName;
                        return true;
                    }
                    string firstPathPart = pathParts[0];
                    if (_timedRoutes.TryGetValue(firstPathPart, out value) &&
                        segmentCount == value.SegmentCount &&
                        value.MatchOnLastSegment == false)
                    {
                        routeName = value.RouteName;
                        return true;
                    }
                }
                routeName = null;
                return false;
            }

        }

        public interface ITimedRouteConfiguration
        {
            bool IsRouteTimed(string route, out string routeName);
        }

    }
}
