/*
 * Sends legacy mono tests to a separate legacy agent over a transport client when the policy
 * enables it, and passes all other tests to the next step. A legacy test first needs a file at the
 * policy's directory and file name, which is taken as the sign that a legacy agent is listening.
 * The envelope is then wrapped in LegacyTestPayload, serialized to JSON, encoded as UTF-8 and sent
 * to the policy's listener endpoint. A dispatched legacy test does not go on to the next step.
 * Serialization and cancellation errors are reported through ThrowFailedProcessingException, and
 * any other exception propagates as it is.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Text;
using System.Threading;
using MivoRia.Agent.Services.TestEng.Library.Internal.Legacy;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    internal class WfDispatchLegacyMonoTest :  AbstractWorkflowStep<ITestEnvelope>
    {
        private ITransportClient TransportClient { get; }
        protected IWfDispatchLegacyMonoTestPolicy Policy { get; }
        protected IFileSystem FileSystem { get; }

        public WfDispatchLegacyMonoTest(
            IWorkflowStep<ITestEnvelope> nextStep,
            ICancellationToken cancellationToken,
            IWfDispatchLegacyMonoTestPolicy policy,
            ITransportClientFactory transportClientFactory,
            IFileSystem fileSystem) :
            base(nextStep, cancellationToken)
        {
            this.FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            Policy = policy;
            // The transport client is created once here and reused for every envelope this step
            // handles.
            this.TransportClient = transportClientFactory.Create();
        }

        public override void Process(ITestEnvelope envelope)
        {
            this.CancellationToken.Token.ThrowIfCancellationRequested();
            // Both conditions must hold; when the policy is disabled, even a legacy test goes to
            // the next step.
            if (Policy.Enabled &&  envelope.Test is ILegacyMonoTest)
            {
                var loggableTestEnvelope = envelope as ILoggableTestEnvelope;
                // An envelope that is not an ILoggableTestEnvelope gives a null logger, and the
                // log call below is then skipped.
                var logger = loggableTestEnvelope?.Logger;

                var legacyProcessFilePath = Path.Combine(Policy.LegacyProcessFileDirectory, Policy.LegacyProcessFileName);
                // The existence of this file is the only readiness check made before sending.
                if (!FileSystem.File.Exists(legacyProcessFilePath))
                {
                    this.ThrowFailedProcessingException($"{nameof(WfDispatchLegacyMonoTest)} There is no actively listening Legacy Agent. Dropping the tests.");
                }

                var messagePayload = new LegacyTestPayload(envelope);
                string serializedString = string.Empty;
                try
                {
                    
                    serializedString = JsonConvert.SerializeObject(messagePayload);
                    IReadOnlyList<byte> message = Encoding.UTF8.GetBytes(serializedString);

                    // The linked source follows this step's token, so cancelling the workflow
                    // cancels the send. It is disposed when the try block ends.
                    using var cts = CancellationTokenSource.CreateLinkedTokenSource(this.CancellationToken.Token);

                    // This is logged before SendMessage runs, so the line appears even when the
                    // send then fails.
                    logger?.Info($"Legacy test dispatched.");

                    TransportClient.SendMessage(Policy.LegacyDirectTestListenerEndpoint, message, cts.Token);
                }
                catch (JsonSerializationException ex)
                {
                    // Only JsonSerializationException is caught here; other serializer errors
                    // propagate as they are.
                    this.ThrowFailedProcessingException($"{nameof(WfDispatchLegacyMonoTest)} Failed to serialize test payload: " + ex.Message);
                }
                catch (OperationCanceledException ex)
                {
                    this.ThrowFailedProcessingException($"{nameof(WfDispatchLegacyMonoTest)} Operation timed out while trying to post payload to legacy: " + ex.Message);
                }
            }
            else
            {
                this.NextStep.Process(envelope);
            }
        }
    }
}
