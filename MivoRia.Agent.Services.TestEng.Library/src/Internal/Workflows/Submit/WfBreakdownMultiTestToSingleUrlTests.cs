/*
 * Expands a multi-node test into one child test per node entry, schedules heartbeat tests, and
 * passes every other test unchanged to the next step. For a multi-node test the input is validated
 * first, and then NodeToNodeTestProcessor builds each child envelope. A policy flag decides
 * whether each child runs through the rest of the chain at once or is posted back to this
 * microservice as an execute-test message. The multi-node and heartbeat branches both end by
 * throwing WorkflowStepCancelledException with the parent test id, so the parent envelope never
 * reaches the next step from this step.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Submit
{
    internal class WfBreakdownMultiTestToSingleUrlTests : AbstractWorkflowStep<ITestEnvelope>
    {
        protected IExecuteTestMessageFactory ExecuteTestMessageFactory { get; }
        protected IHeartbeatTestProcessor HeartbeatTestProcessor { get; }
        protected IMessageDispatcher MessageDispatcher { get; }
        protected INodeToNodeTestProcessor NodeToNodeTestProcessor { get; }
        /// <summary>
        /// When true, children run inline through NextStep; when false, they are queued as
        /// messages. DirectExecuteTestWithNextStep checks this same flag again.
        /// </summary>
        protected IWfBreakdownMultiTestToSingleUrlTestsPolicy Policy { get; }
        
        public WfBreakdownMultiTestToSingleUrlTests(
            IExecuteTestMessageFactory executeTestMessageFactory,
            IHeartbeatTestProcessor heartbeatTestProcessor,
            IMessageDispatcher messageDispatcher,
            INodeToNodeTestProcessor nodeToNodeTestProcessor,
            IWfBreakdownMultiTestToSingleUrlTestsPolicy policy,
            IWorkflowStep<ITestEnvelope> nextStep,
            ICancellationToken cancellationToken) : base(nextStep, cancellationToken)
        {
            ExecuteTestMessageFactory = executeTestMessageFactory ?? throw new ArgumentNullException(nameof(executeTestMessageFactory));
            HeartbeatTestProcessor = heartbeatTestProcessor ?? throw new ArgumentNullException(nameof(heartbeatTestProcessor));
            MessageDispatcher = messageDispatcher ?? throw new ArgumentNullException(nameof(messageDispatcher));
            NodeToNodeTestProcessor = nodeToNodeTestProcessor ?? throw new ArgumentNullException(nameof(nodeToNodeTestProcessor));
            Policy = policy ?? throw new ArgumentNullException(nameof(policy));
        }

        public override void Process(ITestEnvelope testEnvelope)
        {
            // Cancellation is checked before the null check, so a cancelled token wins even when
            // the envelope is null.
            this.CancellationToken.Token.ThrowIfCancellationRequested();
            if (testEnvelope == null) throw new InvalidDataException("ITestEnvelope testEnvelope cannot be null.");

            if (testEnvelope.IsMultiTest())
            {
                ValidateTestInput(testEnvelope);

                // Validation has made sure the list is non-empty and that at least one entry has
                // both a non-blank address and a valid node id. Entries that fail those checks
                // still reach the breakdown call.
                foreach (IMultiTestType multiTest in testEnvelope.Test.TestManagement.MultiTestInfo)
                {
                    var childTestEnvelope = NodeToNodeTestProcessor.BreakdownNodeToNodeTestToSingleUrlTest(testEnvelope, multiTest);
                    // A null child means the processor produced no test for this entry, so the
                    // entry is skipped and the loop moves on to the rest.
                    if (childTestEnvelope == null) continue;

                    if (Policy.InternalAllowDirectChildTestExecution)
                        this.DirectExecuteTestWithNextStep(childTestEnvelope);
                    else
                        this.PostExecuteTestMessageToSelf(childTestEnvelope);
                }
                // Reached only after every child was executed or posted. An exception from a child
                // run inline leaves the loop before this point.
                this.ThrowTestProcessingCompletedException(testEnvelope.GetTestId());
            }
            else if (testEnvelope.IsHeartbeatTest())
            {
                // Once scheduling is handed off, this envelope stops here just like a multi-node
                // parent.
                this.HeartbeatTestProcessor.ScheduleHeartbeatTest(testEnvelope);
                this.ThrowTestProcessingCompletedException(testEnvelope.GetTestId());
            }
            else
            {
                this.NextStep.Process(testEnvelope);
            }
        }

        private void ValidateTestInput(ITestEnvelope value)
        {
            ITestManagement testMgmt = value.Test.TestManagement;
            // Both checks report through ThrowTestFailureException, which throws
            // InvalidOperationException. The second check enumerates MultiTestInfo, so it relies
            // on the first check having thrown for a null list.
            if (testMgmt.MultiTestInfo == null || !testMgmt.MultiTestInfo.Any())
            {
                this.ThrowTestFailureException(value.GetTestId(), "value.Test.TestManagement.MultiTestInfo is null or empty, hence dropping this NodeToNode test.");
            }

            // An entry fails when it is null, when its address is empty or whitespace, or when its
            // node id is NodeId.Invalid. With two entries, one with a blank address and one with
            // an invalid node id, every entry fails and the test is dropped. If either entry had
            // both values valid, validation would pass.
            if (testMgmt.MultiTestInfo.All(multiTest => string.IsNullOrWhiteSpace(multiTest?.Address) || multiTest.NodeId == NodeId.Invalid))
            {
                this.ThrowTestFailureException(value.GetTestId(), "All the nodes in NodeToNode test have either invalid Address or NodeId, hence dropping this test.");
            }

        }

        protected virtual void DirectExecuteTestWithNextStep(ITestEnvelope childTestEnvelope)
        {
            // Guards against a call, for example from an override, while the policy routes
            // children through messages instead.
            if (!Policy.InternalAllowDirectChildTestExecution)
                throw new InvalidOperationException("INTERNAL INTEGRITY FAILURE! This method must not be called unless enabled by policy setting. This error indicated a design flaw or programming error.");

            this.NextStep.Process(childTestEnvelope);
        }

        protected virtual void PostExecuteTestMessageToSelf(ITestEnvelope testEnvelope)
        {
            // Addressing the message to MicroserviceAddress.Self hands the child to this same
            // microservice as a separate execute-test message instead of running it in the current
            // call.
            var message = this.ExecuteTestMessageFactory.Create(MicroserviceAddress.Self, testEnvelope);
            this.MessageDispatcher.DeliverMessage(message);
        }
        
        protected virtual void ThrowTestFailureException (TestId testId, string testFailureMessage)
        {
            // Only the message text goes into the exception.
            throw new InvalidOperationException(testFailureMessage);
        }

        protected virtual void ThrowTestProcessingCompletedException(TestId testId)
        {
            // Used by both the multi-node and heartbeat branches to end the parent's run through
            // the chain; the exception carries the test id and this step's name.
            throw new Services.Workflow.Library.Workflows.WorkflowStepCancelledException(testId, nameof(WfBreakdownMultiTestToSingleUrlTests));
        }


    }
}
