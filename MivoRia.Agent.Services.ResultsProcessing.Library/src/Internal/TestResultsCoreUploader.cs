/*
 * Sends one serialized results payload to Core and returns the parsed outcome. Upload picks the
 * endpoint from the payload's test type and builds a single request with form-urlencoded and
 * CommEng-CoreRequest headers and the payload bytes as body. It hands the request to the messaging
 * gateway, then blocks the calling thread until a response arrives, the policy timeout passes or
 * the shared cancellation token fires. The response parser turns the reply into the result and the
 * detail text.
 */
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.ResultsProcessing.Library.Enums;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal;

internal sealed class TestResultsCoreUploader : ITestResultsCoreUploader
{
	private readonly IRequestContentMessageFactory _requestFactory;
	private readonly IDynamicResponseMessagingGateway _gateway;
	private readonly ICoreServersPolicy _coreServers;
	private readonly ITestResultsCoreUploadPolicy _policy;
	private readonly ICancellationToken _cancellationToken;
	private readonly ICoreUploadResponseParser _responseParser;

	public TestResultsCoreUploader(IRequestContentMessageFactory requestFactory, IDynamicResponseMessagingGateway gateway, ICoreServersPolicy coreServers, ITestResultsCoreUploadPolicy policy, ICancellationToken cancellationToken, ICoreUploadResponseParser responseParser)
	{
		_requestFactory = requestFactory ?? throw new ArgumentNullException(nameof(requestFactory));
		_gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
		_coreServers = coreServers ?? throw new ArgumentNullException(nameof(coreServers));
		_policy = policy ?? throw new ArgumentNullException(nameof(policy));
		_cancellationToken = cancellationToken ?? throw new ArgumentNullException(nameof(cancellationToken));
		_responseParser = responseParser ?? throw new ArgumentNullException(nameof(responseParser));
	}

	public CoreUploadResult Upload(SerializedResultsPayload payload, out string? details)
	{
		ArgumentNullException.ThrowIfNull(payload, nameof(payload));

		Uri endpoint = GetEndpoint(payload);
		// Each array argument holds a single entry, because exactly one request is sent to one
		// endpoint.
		IRequestContentMessage request = _requestFactory.Create(new[] { endpoint }, new[]
					{
						new[]
						{
							new System.Collections.Generic.KeyValuePair<string,string>("Content-Type", "application/x-www-form-urlencoded"),
							new System.Collections.Generic.KeyValuePair<string,string>("CommEng-CoreRequest", "1")
						}
					}, new[] { payload.Data });

		IContentAvailableMessage response = WaitForResponse(request, endpoint);

		return _responseParser.Parse(response, out details);
	}

	private IContentAvailableMessage WaitForResponse(IRequestContentMessage request, Uri endpoint)
	{
		// RunContinuationsAsynchronously keeps continuations of this task from running inline on
		// the gateway's callback thread when the callback completes it.
		var responseSource = new TaskCompletionSource<IContentAvailableMessage>(TaskCreationOptions.RunContinuationsAsynchronously);

		// A null response faults the task instead of completing it. TrySet calls ignore any later
		// completion, so a repeated or late callback has no effect.
		_gateway.DeliverMessage<IContentAvailableMessage>(request, response =>
		{
			if (response == null)
			{
				responseSource.TrySetException(new InvalidOperationException("CommEng returned an empty response."));
				return;
			}

			responseSource.TrySetResult(response);
		});

		// A cancelled token ends the delay early. Cancellation is checked before the timeout test,
		// so it surfaces as OperationCanceledException rather than TimeoutException, even when a
		// response had already arrived.
		Task completed = Task.WhenAny(responseSource.Task, Task.Delay(_policy.CoreUploadResponseTimeoutMilliseconds, _cancellationToken.Token)).GetAwaiter().GetResult();
		_cancellationToken.Token.ThrowIfCancellationRequested();

		if (completed != responseSource.Task)
		{
			throw new TimeoutException($"Timed out waiting for Core acknowledgement at endpoint '{endpoint}'.");
		}

		// The task has already finished here, so this returns at once with the response or
		// rethrows the empty-response exception.
		return responseSource.Task.GetAwaiter().GetResult();
	}
	private Uri GetEndpoint(SerializedResultsPayload payload)
	{
		Uri endpoint;

		// Scheduled uses the base URL unchanged. Instantaneous adds test ID, division and monitor
		// query parameters. Any other type throws NotSupportedException.
		switch (payload.TestType)
		{
			case TestIdType.Scheduled:
                    endpoint = _coreServers.ScheduledTestResultsEndpointBaseUrl;
				break;

			case TestIdType.Instantaneous:
				endpoint = AddInstantaneousQuery(_coreServers.ScheduledTestResultsEndpointBaseUrl, payload);
				break;

			default:
				throw new NotSupportedException($"Test ID type {payload.TestType} is not supported for Core results upload.");
		}

		// A null URL reaches this check only on the scheduled path; on the instantaneous path a
		// null URL has already thrown ArgumentNullException.
		return endpoint ?? throw new InvalidOperationException("The Core results upload endpoint is not configured.");
	}

	private static Uri AddInstantaneousQuery(Uri? baseUri, SerializedResultsPayload payload)
	{
		if (baseUri == null)
		{
			throw new ArgumentNullException(nameof(baseUri));
		}

		var builder = new UriBuilder(baseUri);
		// UriBuilder.Query includes the leading '?', which is stripped, and '&' is appended to
		// keep existing parameters. Example: query '?x=1', TestId 5, DivisionId 2 and a monitor
		// byte value of 3 give 'x=1&i=5&d=2&m=3'.
		string existingQuery = string.IsNullOrEmpty(builder.Query) ? string.Empty : builder.Query.TrimStart('?') + "&";
		builder.Query = existingQuery +
						$"i={payload.TestId}&" +
						$"d={payload.DivisionId}&" +
						$"m={((byte)payload.MonitorType)}";

		return builder.Uri;
	}
}
