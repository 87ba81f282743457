using System.IO;
using System.Linq;

using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;

using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
    //Workflow steps are _internal_ implementation of logic that can only be accessed by the WorkflowManager.
    //It's vital that no workflow step be marked as "public", so that modules external to the TestEngLib - such as DomHandlers - cannot access them.
    internal class WfTestResultsHandleReEntrantTests : AbstractWorkflowStep<ITestEnvelope>
    {
        public WfTestResultsHandleReEntrantTests(
            IExecuteTestMessageFactory executeTestMessageFactory,
            IMessageDispatcher messageDispatcher,
            ITestResultsFactory testResultsFactory,
            IWorkflowStep<ITestEnvelope> workflowStep,
            ICancellationToken cancellationToken
        )
            : base(workflowStep, cancellationToken)
        {
            ExecuteTestMessageFactory = executeTestMessageFactory;
            MessageDispatcher = messageDispatcher;
            TestResultsFactory = testResultsFactory;
        }

        protected IExecuteTestMessageFactory ExecuteTestMessageFactory { get; }
        protected IMessageDispatcher MessageDispatcher { get; }
        protected ITestResultsFactory TestResultsFactory { get; }

        public override void Process(ITestEnvelope testEnvelope)
        {
            if (testEnvelope == null)
            {
                throw new InvalidDataException("ITestEnvelope testEnvelope cannot be null.");
            }

            if (testEnvelope.TestResults == null)
            {
                throw new InvalidDataException("testEnvelope.TestResults cannot be null.");
            }

            // Both conditions are needed: the re-entrant marker, and a monitor state in the last
            // monitor result; with no monitor results the envelope goes to the next step.
            if (testEnvelope.ContextSettings.ContainsKey("Is-Re-entrant-Test") && testEnvelope.TestResults.MonitorResults.Any() && testEnvelope.TestResults.MonitorResults.Last().OtherData.TryGetValue("common.results.monitor.state", out string newMonitorState))
            {
                ((ITestSettingsMutable)testEnvelope.Test.Test).MonitorState = newMonitorState;
                ((ITestEnvelopeMutable)testEnvelope).TestResults = TestResultsFactory.Create();
                // The same envelope, with its context settings, is posted back to this service to
                // be executed again.
                PostExecuteTestMessageToSelf(testEnvelope);

                HandleTestProcessingCompletion(testEnvelope.Test.Test.TestId,
                    message: $"Test: {testEnvelope.Test.Test.TestId} submitted for re-execution by workflow step {nameof(WfTestResultsHandleReEntrantTests)}.");
                // The workflow stops here, so later steps never see the first run's result for a
                // re-entrant test.
                return;
            }

            NextStep.Process(testEnvelope);
        }

        protected virtual void PostExecuteTestMessageToSelf(ITestEnvelope testEnvelope)
        {
            //Call the factory method when explicitly instantiating messages. Inside PostMessage, it will do some validations.
            var executeTestMessage = ExecuteTestMessageFactory.Create(Messages.MicroserviceAddress.Self, testEnvelope);
            MessageDispatcher.DeliverMessage(executeTestMessage);
        }

        /// <summary>
        /// Hook that does nothing here; derived classes can override it to end processing once the
        /// re-run is sent.
        /// </summary>
        protected virtual void HandleTestProcessingCompletion(MivoRia.Agent.Domain.ValueTypes.Tests.TestId testId, string message)
        {
        }
    }
}
