using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary
{
    /// <summary>
    /// Forwards the requests of legacy Hawk agents to the current Core servers: the first path
    /// segment picks the server family (schedule, log, capture, auto-install publishing), the
    /// request keeps its path, query and body, and only the policy's request headers (CPM, CPID)
    /// go along; the answer comes back with its status, body and the policy's response headers.
    /// Other paths get 404.
    /// </summary>
    internal class SimpleHttpsForwarder : ISimpleHttpsForwarder
    {
        protected IHttpsForwarderPolicy Policy { get; }
        protected ICoreServersPolicy CoreServersPolicy { get; }
        protected HttpClientService HttpClientService { get; }
        protected IAgentLogger Logger { get; }

        public SimpleHttpsForwarder(IHttpsForwarderPolicy policy, ICoreServersPolicy coreServersPolicy, HttpClientService httpClientService, IAgentLoggerFactory loggerFactory)
        {
            Policy = policy;
            CoreServersPolicy = coreServersPolicy;
            HttpClientService = httpClientService;
            Logger = loggerFactory.CreateLogger<SimpleHttpsForwarder>();
        }

        /// <summary>
        /// Every request ends in this delegate; nothing runs after it in the pipeline.
        /// </summary>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env) => app.Run(FilterAndForwardRequestsAsync);

        public async Task FilterAndForwardRequestsAsync(HttpContext context)
        {
            // the legacy Hawk node (099 WaitForCommEngStartup) polls "{gateway}/status" before it sends its core-server traffic here
            if (context.Request.Path.Equals("/status", StringComparison.OrdinalIgnoreCase))
            {
                await context.Response.WriteAsync("OK");
                return;
            }

            var serverBaseUrl = FindServer(context.Request.Path);
            if (serverBaseUrl == null)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }

            // Only the scheme, host and port of the base URL are kept, and the incoming path and
            // query follow them. For example, a base with path /sched/v2 and a request for
            // /sched/run?id=7 go to that host's /sched/run?id=7.
            var target = new Uri(new Uri(serverBaseUrl.GetLeftPart(UriPartial.Authority)), context.Request.Path + context.Request.QueryString);
            using var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), target);
            // A body is attached only when one is announced by a positive length or a transfer
            // encoding, so bodiless requests go out with no content.
            if (context.Request.ContentLength > 0 || context.Request.Headers.TransferEncoding.Count > 0)
            {
                request.Content = new StreamContent(context.Request.Body, Policy.ReadBufferSize);
                if (!string.IsNullOrEmpty(context.Request.ContentType))
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
            }
            // Only the listed headers pass; a name the client did not send is skipped.
            foreach (var name in SplitNames(Policy.ForwardedRequestHeaders))
            {
                if (context.Request.Headers.TryGetValue(name, out var values))
                    request.Headers.TryAddWithoutValidation(name, values.ToArray());
            }

            HttpResponseMessage response;
            try
            {
                // ResponseHeadersRead lets the body stream through instead of being buffered
                // first. An aborted client request cancels the call.
                response = await HttpClientService.Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, context.RequestAborted);
            }
            catch (HttpRequestException exception)
            {
                // Only HttpRequestException becomes 502; a cancellation is not caught here.
                Logger.Warning("Forwarding {Path} to {Target} failed: {Error}", context.Request.Path.Value, target, exception.Message);
                context.Response.StatusCode = StatusCodes.Status502BadGateway;
                return;
            }

            using (response)
            {
                context.Response.StatusCode = (int)response.StatusCode;
                foreach (var name in SplitNames(Policy.ForwardedResponseHeaders))
                {
                    // HttpClient keeps content headers such as Content-Length apart, so both
                    // collections are searched.
                    if (response.Headers.TryGetValues(name, out var values) || response.Content.Headers.TryGetValues(name, out values))
                        context.Response.Headers[name] = values.ToArray();
                }
                // Content-Type is set on its own because it sits on the content, not the response.
                if (response.Content.Headers.ContentType != null)
                    context.Response.ContentType = response.Content.Headers.ContentType.ToString();
                await response.Content.CopyToAsync(context.Response.Body, context.RequestAborted);
            }
        }

        protected virtual Uri FindServer(PathString path)
        {
            var candidates = new[]
            {
                CoreServersPolicy.TestsQueryEndpointBaseUrl,
                CoreServersPolicy.ScheduledTestResultsEndpointBaseUrl,
                CoreServersPolicy.CaptureDataUploadEndpointBaseUrl,
                CoreServersPolicy.LocatorScriptsEndpointBaseUrl,
            };
            // The first candidate in list order wins, and unset URLs are skipped. Matching is on
            // whole segments regardless of case, so "/log" matches "/log/x" but not "/logs".
            return candidates.FirstOrDefault(url => url != null && path.StartsWithSegments(FirstSegment(url), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A base path of "/a/b/" gives "/a".
        /// </summary>
        private static PathString FirstSegment(Uri url) => "/" + url.AbsolutePath.Trim('/').Split('/')[0];

        /// <summary>
        /// A null or empty list yields no names; blanks are dropped and names trimmed.
        /// </summary>
        private static IEnumerable<string> SplitNames(string list)
            => (list ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
}
