/*
 * Sends a test-run acknowledgement ahead of time for continuous ping tests and marks the envelope
 * so later steps can see it was pre-acknowledged. Every envelope then goes on to the next step.
 * The ack is dispatched before the next step runs, so it goes out before the test is processed
 * further.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    internal class WfSchedulerPreAckForContinuousTest : AbstractWorkflowStep<ITestEnvelope>
    {
        protected virtual IAcknowledgeTestRunMessageFactory AcknowledgeTestRunMessageFactory { get; }
        protected virtual IMessageDispatcher MessageDispatcher { get; }

        public WfSchedulerPreAckForContinuousTest(
            IWorkflowStep<ITestEnvelope> nextStep,
            ICancellationToken cancellationToken,
            IAcknowledgeTestRunMessageFactory acknowledgeTestRunMessageFactory,
            IMessageDispatcher messageDispatcher) :
            base(nextStep, cancellationToken)
        {
            this.AcknowledgeTestRunMessageFactory = acknowledgeTestRunMessageFactory;
            this.MessageDispatcher = messageDispatcher;
        }

        public override void Process(ITestEnvelope testEnvelope)
        {
            if (testEnvelope == null) throw new InvalidDataException("ITestEnvelope testEnvelope cannot be null.");

            if (testEnvelope.IsContinuousPingTest())
            {
                var actionItem = (ITestEnvelopeMutable)testEnvelope;
                // bool.ToString yields "True", so code that reads this setting sees that exact
                // string.
                actionItem.ContextSettings["Is-Pre-Acked-For-Continuous-Test"] = true.ToString();

                var ackTestRunMessage = CreateAckTestRunMessage(testEnvelope);
                this.MessageDispatcher.DeliverMessage(ackTestRunMessage);
            }

            this.NextStep.Process(testEnvelope);
        }

        private IAcknowledgeTestRunMessage CreateAckTestRunMessage(ITestEnvelope testEnvelope)
        {
            TestId testId = testEnvelope.GetTestId();
            MonitorSetId monitorSetId = testEnvelope.GetMonitorSetId();
            DateTime windowTime = testEnvelope.GetTestReportWindowTime();
            // The ack carries an empty set of global variables. The test id, monitor set id and
            // report window time come from the envelope.
            GlobalVariables globalVariables = new GlobalVariables(new Dictionary<string, string>());

            IAcknowledgeTestRunMessage ackMsg = this.AcknowledgeTestRunMessageFactory.Create(testId, monitorSetId, windowTime, globalVariables);
            return ackMsg;
        }
    }
}
