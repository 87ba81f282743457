/*
 * Periodically probes the health endpoints of the four Core servers, but only once the activation
 * token holder reports a valid machine ID. Start either launches the repeating task with
 * CheckServersHealthAsync at the policy frequency, or, when the ID is invalid, sets NotRunning and
 * arranges for Start to run again after a delay. Each pass builds one request per endpoint and
 * hands it to the dynamic response gateway, which calls back with the response. State moves from
 * Starting to Running, NotRunning or Cancelled, and global cancellation ends both the retry loop
 * and the task.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Foundation.Tasks.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Handling;
using MivoRia.Agent.Services.MicroserviceProcess.Handling.EventArgs;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using DomainTime = MivoRia.Agent.Domain.ValueTypes.Time;

using MivoRia.Agent.Business.GlobalPolicies;
using MivoRia.Agent.Business.GlobalPolicies.ValueTypes;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    internal class CoreServerHealthCheckWorker
        : ICoreServerHealthCheckWorker
    {
        /// <summary>
        /// Delay before Start is retried while the machine ID is still invalid.
        /// </summary>
        static readonly MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds StartRetryDelayInterval = 
            new MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds(5000L);

        public IRepeatingTask HealthCheckTask { get; private set; }

        public WorkerState State { get; private set; }
        
        /// <summary>
        /// Linked to the global token, so a global cancel also cancels the running health-check
        /// task.
        /// </summary>
        private CancellationTokenSource HealthCheckTaskTokenSource { get; set; }

        /// <summary>
        /// Exists only while a retry is pending; its cancellation is what triggers the next Start.
        /// </summary>
        private CancellationTokenSource StartRetryTokenSource { get; set; }

        private CancellationTokenRegistration StartRetryCallback { get; set; }

        private IActivationTokenHolder2 ActivationTokenHolder { get; }

        private ICancellationToken GlobalCancellationToken { get; }

        private ICoreServerHealthCheckWorkerPolicy WorkerPolicy { get; }

        private ICoreServersPolicy2 ServersPolicy { get; }

        private IDynamicResponseMessagingGateway DynamicResponseMessagingGateway { get; }

        private IRequestContentMessageFactory RequestContentMessageFactory { get; }

        /// <summary>
        /// The worker waits for this before doing any health checks.
        /// </summary>
        private bool HasValidMachineId => 
            (ActivationTokenHolder.MachineId != MachineId.Invalid);

        public CoreServerHealthCheckWorker(
            ICancellationToken globalCancellationToken,
            ICoreServerHealthCheckWorkerPolicy workerPolicy,
            ICoreServersPolicy2 serversPolicy,
            IDynamicResponseMessagingGateway dynamicResponseMessagingGateway,
            IRepeatingTask healthCheckTask,
            IRequestContentMessageFactory requestContentMessageFactory,
            IActivationTokenHolder2 activationTokenHolder)
        {
            GlobalCancellationToken = globalCancellationToken;
            WorkerPolicy = workerPolicy;
            ServersPolicy = serversPolicy;
            DynamicResponseMessagingGateway = dynamicResponseMessagingGateway;
            HealthCheckTask = healthCheckTask;
            RequestContentMessageFactory = requestContentMessageFactory;
            ActivationTokenHolder = activationTokenHolder;
        }

        public void Start()
        {
            try
            {
                // If the global token is already cancelled, this throws into the catch below,
                // which sets State to Cancelled.
                GlobalCancellationToken.Token.ThrowIfCancellationRequested();

                State = WorkerState.Starting;

                // When Start is re-entered from the retry callback, the previous retry source and
                // registration are released first.
                if (StartRetryTokenSource != null)
                {
                    StartRetryTokenSource.Dispose();
                    StartRetryTokenSource = null;

                    StartRetryCallback.Dispose();
                    StartRetryCallback = default(CancellationTokenRegistration);
                }

                if (HasValidMachineId)
                {
                    // Sets State to Cancelled when the global token fires, even if no pass of the
                    // task is currently running.
                    GlobalCancellationToken.Token.Register(() => HandleCanceled(null));

                    HealthCheckTaskTokenSource = CancellationTokenSource.CreateLinkedTokenSource(GlobalCancellationToken.Token);

                    // The policy Frequency is cast to int and passed as the repeat interval for
                    // CheckServersHealthAsync.
                    HealthCheckTask.StartAsync(CheckServersHealthAsync, (int)WorkerPolicy.Frequency, HealthCheckTaskTokenSource.Token);
                }
                else
                {
                    State = WorkerState.NotRunning;

                    // The retry source is linked to the global token so that a global cancel also
                    // fires the retry.
                    StartRetryTokenSource = CancellationTokenSource.CreateLinkedTokenSource(GlobalCancellationToken.Token);

                    // Start runs again when this source is cancelled. Example: after 5000 ms
                    // CancelAfter cancels it and Start re-checks the machine ID. If the global
                    // token is cancelled first, Start instead throws at its first check and ends
                    // in HandleCanceled.
                    StartRetryCallback = StartRetryTokenSource.Token.Register(Start);

                    StartRetryTokenSource.CancelAfter((int)StartRetryDelayInterval);

                    HandleNotStarted("Health check worker not yet started.  MachineId invalid.");
                }
            }
            catch (OperationCanceledException exception)
            {
                HandleCanceled(exception);
            }
        }

        private async Task CheckServersHealthAsync(CancellationToken token)
        {
            try
            {
                // Honours the task token before any requests are sent.
                token.ThrowIfCancellationRequested();

                State = WorkerState.Running;

                // Probes the scheduler, logger, capture and data center capture endpoints, one
                // request each.
                var healthEndpoints = new List<Uri>
                {
                    ServersPolicy.SchedulerHealthCheckEndpointBaseUrl,
                    ServersPolicy.LoggerHealthCheckEndpointBaseUrl,
                    ServersPolicy.CaptureServerHealthCheckEndpointBaseUrl,
                    ServersPolicy.DataCenterCaptureServerHealthCheckEndpointBaseUrl
                };

                foreach (var uri in healthEndpoints)
                {
                    // Each request targets a single endpoint and passes no headers or send data.
                    var message = 
                        RequestContentMessageFactory.Create(new Uri[] { uri },
                        null, null);

                    // The response callback forwards the content, status message and metadata to
                    // DoHealthStatusAvailable.
                    DynamicResponseMessagingGateway.DeliverMessage<IContentAvailableMessage>(
                        message,
                        arg_ => DoHealthStatusAvailable(arg_.Content, arg_.StatusMessage, arg_.Metadata));
                }
            }
            catch (OperationCanceledException exception)
            {
                HandleCanceled(exception);

                // Rethrown so the repeating task also sees the cancellation, after State has been
                // set to Cancelled.
                throw;
            }

            // The method awaits nothing real; awaiting a completed task only keeps its async
            // signature.
            await Task.CompletedTask;
        }

        /// <summary>
        /// The exception is not inspected; the global-token registration passes null.
        /// </summary>
        private void HandleCanceled(OperationCanceledException exception)
        {
            State = WorkerState.Cancelled;
        }

        private void HandleNotStarted(string status)
        {
        }

        private void HandleServerCommunicationsError(string status, byte[] content)
        {
        }

        private void DoHealthStatusAvailable(byte[] content, string status, IReadOnlyList<KeyValuePair<string, string>> responseHeaders)
        {
            // Only a non-null status message is routed to the error handler; a null status is
            // treated as a normal response.
            if (status != null)
            {
                HandleServerCommunicationsError(status, content);
            }
        }
    }
}
