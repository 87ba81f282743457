/*
 * Sends a request to the health endpoint of each of the four Core server families at a fixed
 * interval and records each reply in an optional operational status registry. Start waits until
 * the node has a valid machine id. Without one, it schedules itself to run again after five
 * seconds through a cancellation timer. With one, it starts the repeating task at the policy
 * frequency, linked to the global cancellation token. State is NotRunning while waiting, Running
 * once a tick begins and Cancelled after cancellation.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal;

using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Tasks.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using System.Collections.Generic;

internal class CoreServerHealthCheckWorker : ICoreServerHealthCheckWorker
{
	#region Constants

	/// <summary>
	/// This is the wait before Start is retried while the machine id is still invalid.
	/// </summary>
	private static readonly Milliseconds StartRetryDelayInterval = new(5000);

	#endregion

	#region Constructor

	public CoreServerHealthCheckWorker(
		ICancellationToken globalCancellationToken,
		ICoreServerHealthCheckWorkerPolicy workerPolicy,
		ICoreServersPolicy2 serversPolicy,
		IDynamicResponseMessagingGateway dynamicResponseMessagingGateway,
		IRepeatingTask healthCheckTask,
		IRequestContentMessageFactory requestContentMessageFactory,
		INodePolicy3 NodePolicy,
		ICoreServerOperationalStatusRegistry? operationalStatusRegistry = null)
	{
		this.HealthCheckTask = healthCheckTask;
		this.NodePolicy = NodePolicy;
		this.GlobalCancellationToken = globalCancellationToken;
		this.WorkerPolicy = workerPolicy;
		this.ServersPolicy = serversPolicy;
		this.DynamicResponseMessagingGateway = dynamicResponseMessagingGateway;
		this.RequestContentMessageFactory = requestContentMessageFactory;
		this.OperationalStatusRegistry = operationalStatusRegistry;
	}

	#endregion

	#region Properties

	public IRepeatingTask HealthCheckTask { get; private set; }

	public WorkerState State { get; private set; }

	private CancellationTokenSource? HealthCheckTaskTokenSource { get; set; }

	/// <summary>
	/// The timed cancel of this source triggers the Start retry, and StartRetryCallback holds the
	/// registration for that callback.
	/// </summary>
	private CancellationTokenSource? StartRetryTokenSource { get; set; }

	private CancellationTokenRegistration StartRetryCallback { get; set; }

	private INodePolicy3 NodePolicy { get; }

	private ICancellationToken GlobalCancellationToken { get; }

	private ICoreServerHealthCheckWorkerPolicy WorkerPolicy { get; }

	private ICoreServersPolicy2 ServersPolicy { get; }

	private IDynamicResponseMessagingGateway DynamicResponseMessagingGateway { get; }

	private IRequestContentMessageFactory RequestContentMessageFactory { get; }

	private ICoreServerOperationalStatusRegistry? OperationalStatusRegistry { get; }

    private bool HasValidMachineId
    {
        get
        {
            var hasValid = NodePolicy.InstanceId != MivoRia.Agent.Business.GlobalPolicies.ValueTypes.MachineId.Invalid;
            return hasValid;
        }
    }

	#endregion

	#region Interface - IWorker

	public void Start()
	{
		try
		{
			// If the global token is already cancelled, the catch below sets Cancelled and nothing
			// starts.
			this.GlobalCancellationToken.Token.ThrowIfCancellationRequested();

			this.State = WorkerState.Starting;

			// When Start runs again from the retry callback, the previous timer source and its
			// registration are released before the machine id is checked again.
			if (StartRetryTokenSource != null)
			{
				StartRetryTokenSource.Dispose();
				StartRetryTokenSource = null;
				StartRetryCallback.Dispose();
				StartRetryCallback = new CancellationTokenRegistration();
			}

			if (this.HasValidMachineId)
			{
				// State changes to Cancelled once the global token is cancelled while the task is
				// running.
				this.GlobalCancellationToken.Token.Register(new Action(() => this.HandleCanceled(null!)));

				this.HealthCheckTaskTokenSource = CancellationTokenSource.CreateLinkedTokenSource(this.GlobalCancellationToken.Token);

				// Frequency is cast to int milliseconds, which matches its use as a TimeSpan in
				// milliseconds when health checks are recorded.
				HealthCheckTask.StartAsync(this.CheckServersHealthAsync, (int)this.WorkerPolicy.Frequency, this.HealthCheckTaskTokenSource.Token);
			}
			else
			{
				this.State = WorkerState.NotRunning;

				// The source cancels itself after five seconds, which fires the registered
				// callback and calls Start again. If the global token is cancelled first, the
				// callback fires early, and that Start call hits the cancelled check and ends in
				// Cancelled.
				StartRetryTokenSource = CancellationTokenSource.CreateLinkedTokenSource(this.GlobalCancellationToken.Token);
				StartRetryCallback = StartRetryTokenSource.Token.Register(() => this.Start());
				StartRetryTokenSource.CancelAfter((int)StartRetryDelayInterval);

				var notStartedStatus = "Health check worker not yet started.  MachineId invalid.";
				HandleNotStarted(notStartedStatus);
			}
		}
		catch (OperationCanceledException exception)
		{
			this.HandleCanceled(exception);
		}
	}

	#endregion

	#region Private Methods

	private async Task CheckServersHealthAsync(CancellationToken token)
	{
		try
		{
			token.ThrowIfCancellationRequested();

			this.State = WorkerState.Running;

			// Families and endpoints are read from the servers policy on every tick, so policy
			// changes take effect on the next run.
			var healthEndpoints = new List<(CoreServerFamily Family, Uri Endpoint)>
			{
				(this.ServersPolicy.SchedulerHealthCheckEndpointServerFamily, this.ServersPolicy.SchedulerHealthCheckEndpointBaseUrl),
				(this.ServersPolicy.LoggerHealthCheckEndpointServerFamily, this.ServersPolicy.LoggerHealthCheckEndpointBaseUrl),
				(this.ServersPolicy.CaptureServerHealthCheckEndpointServerFamily, this.ServersPolicy.CaptureServerHealthCheckEndpointBaseUrl),
				(this.ServersPolicy.DataCenterCaptureServerHealthCheckEndpointServerFamily, this.ServersPolicy.DataCenterCaptureServerHealthCheckEndpointBaseUrl),
			};

			foreach ((CoreServerFamily family, Uri endpoint) in healthEndpoints)
			{ 
				var message = this.RequestContentMessageFactory.Create([endpoint], null, null);

				// Delivery is not awaited here. Each callback captures the family and endpoint of
				// its own iteration, so every reply is recorded against the server it was sent to.
				this.DynamicResponseMessagingGateway.DeliverMessage<IContentAvailableMessage>(message, (contentAvailableMessage) => this.DoHealthStatusAvailable(family, endpoint, contentAvailableMessage));
			}
		}
		catch (OperationCanceledException exception)
		{
			HandleCanceled(exception);
			// The exception is rethrown after State is set, so the repeating task also sees the
			// cancellation.
			throw;
		}

		await Task.CompletedTask;
	}

	private void HandleCanceled(OperationCanceledException exception)
	{
		this.State = WorkerState.Cancelled;
	}

	private static void HandleNotStarted(string status)
	{
	}

	private static void HandleServerCommunicationsError(string status, byte[] content)
	{
	}

	private void DoHealthStatusAvailable(CoreServerFamily family, Uri requestedEndpoint, IContentAvailableMessage message)
	{
		// Replies with a status message still fall through to the registry, so failures are
		// recorded as health checks too.
		if (message.StatusMessage != null)
		{
			HandleServerCommunicationsError(message.StatusMessage, message.Content);
		}

		// The endpoint echoed in the reply is preferred over the requested one, and nothing is
		// recorded when no registry was injected.
		this.OperationalStatusRegistry?.RecordHealthCheck(
			family,
			message.RequestedEndpoint ?? requestedEndpoint,
			DateTime.UtcNow,
			message.HttpStatusCode,
			message.StatusMessage,
			TimeSpan.FromMilliseconds((int)this.WorkerPolicy.Frequency));
    }

	#endregion
}
