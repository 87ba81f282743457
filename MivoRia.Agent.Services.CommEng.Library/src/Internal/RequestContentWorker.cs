using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects;
using MivoRia.Agent.Services.CommEng.Library.Internal.Policies;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Performs one request-content request over HTTP(S): the endpoints are tried in order (POST
    /// with the endpoint's data, GET without) until one answers, and a single IContentAvailableMessage
    /// goes back to the reply address with the response body, headers and status. A transport
    /// failure or an error status is reported in StatusMessage. Every Core server answer is counted
    /// by the servers tracker, whose failure threshold moves a server family to its next server.
    /// </summary>
    internal class RequestContentWorker : IRequestContentWorker
    {
        /// <summary>
        /// Redirects are not followed: a 3xx answer comes back as it is, with its Location in the
        /// metadata. Cookies are not kept, so requests sharing the client share no cookie state.
        /// </summary>
        private static readonly HttpClient SharedClient = new(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false })
        {
            // A timeout surfaces as TaskCanceledException and is handled like a transport failure.
            Timeout = TimeSpan.FromSeconds(60)
        };

        protected ICancellationToken CancellationToken { get; }
        protected IRequestContentWorkerPolicy Policy { get; }
        protected IContentAvailableMessageFactory ContentAvailableMessageFactory { get; }
        protected IMessageDispatcher MessageDispatcher { get; }
        protected ICoreServersTracker CoreServersTracker { get; }
        protected IAgentLogger Logger { get; }

        public WorkerState State { get; private set; }

        public RequestContentWorker(ICancellationToken cancellationToken, IRequestContentWorkerPolicy policy,
            IContentAvailableMessageFactory contentAvailableMessageFactory, IMessageDispatcher messageDispatcher,
            ICoreServersTracker coreServersTracker, IAgentLoggerFactory loggerFactory)
        {
            CancellationToken = cancellationToken;
            Policy = policy;
            ContentAvailableMessageFactory = contentAvailableMessageFactory;
            MessageDispatcher = messageDispatcher;
            CoreServersTracker = coreServersTracker;
            Logger = loggerFactory.CreateLogger<RequestContentWorker>();
        }

        public void Start(MicroserviceAddress replyAddress, UniqueMessageId senderId, IEnumerable<Uri> endpoints, KeyValuePair<string, string>[][] endpointHeaders, IReadOnlyList<IReadOnlyList<byte>> endpointSendData, CoreServerRequestContext requestContext = null)
        {
            if (endpoints == null) throw new ArgumentNullException(nameof(endpoints));
            // A worker handles one request only. A second Start on the same instance throws.
            if (State != WorkerState.NotRunning) throw new ArgumentException("The worker has already been started.");
            // Copied once, so the endpoints are enumerated a single time and can be indexed.
            var endpointList = endpoints.ToList();
            // One header set or buffer serves every endpoint (075 IRequestContentMessage); otherwise one per endpoint.
            if (endpointHeaders != null && endpointHeaders.Length > 1 && endpointHeaders.Length != endpointList.Count)
                throw new ArgumentException("One header set per endpoint is required.", nameof(endpointHeaders));
            if (endpointSendData != null && endpointSendData.Count > 1 && endpointSendData.Count != endpointList.Count)
                throw new ArgumentException("One data buffer per endpoint is required.", nameof(endpointSendData));

            State = WorkerState.Running;
            IContentAvailableMessage reply = null;
            // Endpoints are tried in order. Cancellation stops the loop before the next endpoint
            // is tried.
            for (var index = 0; index < endpointList.Count && !CancellationToken.Token.IsCancellationRequested; index++)
            {
                // Math.Min makes a single entry serve every endpoint. With 3 endpoints and 1
                // header set, all three use set 0; with 3 sets, endpoint 2 uses set 2. An empty
                // array means no headers.
                var headers = endpointHeaders != null && endpointHeaders.Length > 0 ? endpointHeaders[Math.Min(index, endpointHeaders.Length - 1)] : null;
                var data = endpointSendData != null && endpointSendData.Count > 0 ? endpointSendData[Math.Min(index, endpointSendData.Count - 1)] : null;
                reply = Request(replyAddress, senderId, endpointList[index], headers, data, requestContext);
                // Stops at the first answer without a status message; otherwise the last failure
                // is the reply.
                if (reply.StatusMessage == null) break;
            }

            // With no endpoints, or when cancellation comes before the first, a reply is still
            // sent, so the sender always gets exactly one.
            reply ??= ContentAvailableMessageFactory.Create(replyAddress, senderId, [], null, DateTime.UtcNow, "No endpoint was requested.", null);
            MessageDispatcher.DeliverMessage(reply);
            State = CancellationToken.Token.IsCancellationRequested ? WorkerState.Cancelled : WorkerState.Completed;
        }

        protected virtual IContentAvailableMessage Request(MicroserviceAddress replyAddress, UniqueMessageId senderId, Uri endpoint,
            KeyValuePair<string, string>[] headers, IReadOnlyList<byte> data, CoreServerRequestContext requestContext)
        {
            // Falls back to the endpoint path when no context names the operation.
            var operation = requestContext?.OperationName ?? endpoint.AbsolutePath;
            try
            {
                using var request = CreateRequest(endpoint, headers, data);
                // Synchronous send; ResponseContentRead buffers the whole body before returning.
                using var response = SharedClient.Send(request, HttpCompletionOption.ResponseContentRead, CancellationToken.Token);
                var content = response.Content.ReadAsByteArrayAsync(CancellationToken.Token).GetAwaiter().GetResult();
                // Response and content headers are merged, and a header with several values is
                // joined with commas.
                var metadata = response.Headers.Concat(response.Content.Headers)
                    .Select(header => new KeyValuePair<string, string>(header.Key, string.Join(",", header.Value)))
                    .ToList();
                // Only 4xx and 5xx count as failures; 2xx and 3xx answers go back without a status
                // message.
                var failed = (int)response.StatusCode >= 400;
                var status = failed ? $"{(int)response.StatusCode} {response.ReasonPhrase}" : null;

                // Only 5xx answers count against the server in the tracker; a 4xx still shows that
                // the server answered.
                if ((int)response.StatusCode >= 500)
                    CoreServersTracker.TrackRequestFailed(endpoint, status, null);
                else
                    CoreServersTracker.TrackRequestSucceeded(endpoint, operation);

                if (failed)
                    Logger.Warning("{Operation} to {Endpoint} failed: {Status}", operation, endpoint, status);

                // FileNameStar, the encoded form, is preferred; the plain FileName has its quotes
                // trimmed.
                var fileName = response.Content.Headers.ContentDisposition?.FileNameStar ?? response.Content.Headers.ContentDisposition?.FileName?.Trim('"');
                var timestamp = response.Content.Headers.LastModified?.UtcDateTime ?? DateTime.UtcNow;
                return ContentAvailableMessageFactory.Create(replyAddress, senderId, content, fileName, timestamp, status, metadata, endpoint, response.StatusCode);
            }
            catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or IOException)
            {
                // When cancelled, the exception goes up and no reply is sent. DoRequestContent
                // does not log it, because TaskCanceledException is an OperationCanceledException.
                if (CancellationToken.Token.IsCancellationRequested) throw;

                CoreServersTracker.TrackRequestFailed(endpoint, operation, exception);
                Logger.Warning("{Operation} to {Endpoint} failed: {Error}", operation, endpoint, exception.Message);
                // A transport failure replies with an empty body and the exception message as the
                // status.
                return ContentAvailableMessageFactory.Create(replyAddress, senderId, [], null, DateTime.UtcNow, exception.Message, null, endpoint);
            }
        }

        protected virtual HttpRequestMessage CreateRequest(Uri endpoint, KeyValuePair<string, string>[] headers, IReadOnlyList<byte> data)
        {
            // POST only when there is at least one byte to send; an empty buffer gives a GET.
            var hasData = data != null && data.Count > 0;
            var request = new HttpRequestMessage(hasData ? HttpMethod.Post : HttpMethod.Get, endpoint);
            if (hasData)
                request.Content = new ByteArrayContent(data as byte[] ?? data.ToArray());

            var userAgent = MakeUserAgent();
            if (!string.IsNullOrEmpty(userAgent))
                request.Headers.TryAddWithoutValidation("User-Agent", userAgent);

            foreach (var header in headers ?? [])
            {
                // Headers refused on the request, such as Content-Type, are content headers. A GET
                // gets an empty body to carry them, and Remove makes the given value replace any
                // existing one.
                if (request.Headers.TryAddWithoutValidation(header.Key, header.Value)) continue;
                request.Content ??= new ByteArrayContent([]);
                request.Content.Headers.Remove(header.Key);
                request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            return request;
        }

        protected virtual string MakeUserAgent()
        {
            // An empty format means no User-Agent header is sent.
            if (string.IsNullOrEmpty(Policy.UserAgentHeaderValueFormat)) return null;
            var appName = string.IsNullOrEmpty(Policy.SecondaryUserAgentAppName)
                ? Policy.PrimaryUserAgentAppName
                : $"{Policy.PrimaryUserAgentAppName}; {Policy.SecondaryUserAgentAppName}";
            // {0} receives the application name; primary "Agent" and secondary "Probe" give
            // "Agent; Probe".
            return string.Format(Policy.UserAgentHeaderValueFormat, appName);
        }
    }
}
