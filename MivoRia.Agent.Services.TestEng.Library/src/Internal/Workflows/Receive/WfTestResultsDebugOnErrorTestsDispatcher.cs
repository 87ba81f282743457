/*
 * Dispatches debug-on-error tests as a receive-workflow step. For a non-instant, non-child test
 * that has the DebugOnError flag set and has not dispatched them yet, each envelope the processor
 * returns is marked as a debug-on-error test and posted to this service as an execute-test
 * message. The parent is then flagged as having dispatched, and it goes to the next step whether
 * or not anything was sent. Unlike the add-on step, this one does not check the re-entrant marker.
 */
using System.Collections.Generic;
using System.IO;

using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;

using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
    internal class WfTestResultsDebugOnErrorTestsDispatcher : AbstractWorkflowStep<ITestEnvelope>
    {
        public WfTestResultsDebugOnErrorTestsDispatcher(
            IWorkflowStep<ITestEnvelope> nextStep,
            ICancellationToken cancellationToken,
            IDebugOnErrorProcessor debugOnErrorProcessor,
            IExecuteTestMessageFactory executeTestMessageFactory,
            IMessageDispatcher messageDispatcher
        )
            : base(nextStep, cancellationToken)
        {
            DebugOnErrorProcessor = debugOnErrorProcessor;
            ExecuteTestMessageFactory = executeTestMessageFactory;
            MessageDispatcher = messageDispatcher;
        }

        protected IDebugOnErrorProcessor DebugOnErrorProcessor { get; }
        protected IExecuteTestMessageFactory ExecuteTestMessageFactory { get; }
        protected IMessageDispatcher MessageDispatcher { get; }

        public override void Process(ITestEnvelope value)
        {
            if (value == null)
            {
                throw new InvalidDataException("ITestEnvelope value cannot be null.");
            }

            if (value.TestResults == null)
            {
                throw new InvalidDataException("value.TestResults cannot be null.");
            }

            //When the standard test with debug-on-error tests is executed, it stacks up and adds the debug-on-error tests result with the parent results before returning it to the client.
            //Hence, this if is not applicable for the standard test with debug-on-error tests.
            if (!IsInstantTest(value) &&
                !IsChildTest(value) &&
                !HasDispatchedDebugOnErrorTests(value) &&
                IsDebugOnErrorEnabled(value)
            )
            {
                // The processor returns the child envelopes for the parent. An empty list skips
                // both the posting and the parent flag, so a later pass may try again.
                IList<ITestEnvelope> debugOnErrorTestEnvelopes = DebugOnErrorProcessor.GetDebugOnErrorTests(value);
                if (debugOnErrorTestEnvelopes.Count > 0)
                {
                    foreach (ITestEnvelope testEnvelope in debugOnErrorTestEnvelopes)
                    {
                        //BEWARE: Mutables should not be used outside of Workflows.
                        ((ITestEnvelopeMutable)testEnvelope).ContextSettings["Is-Debug-on-Error-Test"] = (true).ToString();
                        // The Is-Debug-on-Error-Test marker is written just before this call, so
                        // it is already in the child's context when the factory builds the
                        // message.
                        PostExecuteTestMessageToSelf(testEnvelope);
                    }

                    //BEWARE: Mutables should not be used outside of Workflows.
                    ((ITestEnvelopeMutable)value).ContextSettings["Has-Dispatched-Debug-on-Error-Tests"] = (true).ToString();
                }
            }

            // The parent continues in every non-throwing case. Its dispatched flag is what keeps a
            // second pass through this step from sending the same tests again.
            NextStep.Process(value);
        }

        /// <summary>
        /// The message goes to this service's own address as an execute-test request. The method is
        /// virtual so a derived step can change how it is delivered.
        /// </summary>
        protected virtual void PostExecuteTestMessageToSelf(ITestEnvelope testEnvelope)
        {
            //Call the factory method when explicitly instantiating messages. Inside PostMessage, it will do some validations.
            var executeTestMessage = ExecuteTestMessageFactory.Create(Messages.MicroserviceAddress.Self, testEnvelope);
            MessageDispatcher.DeliverMessage(executeTestMessage);
        }

        protected virtual void ThrowTestProcessingCompletedException(TestId testId, string message)
        {
            throw new WorkflowStepCancelledException(testId, nameof(WfTestResultsAddOnTestsDispatcher), message);
        }

        private bool IsChildTest(ITestEnvelope value)
        {
            return value.ContextSettings.ContainsKey("Is-Child-Test");
        }

        private bool IsDebugOnErrorEnabled(ITestEnvelope value)
        {
            // The result is decided by the test's bit flags rather than by context settings, so it
            // stays true on every pass. Only the dispatched flag stops repeats.
            return Foundation.String.EnumUtility.HasTestFlag(value.Test.Test.TestBitFlags, Domain.Entities.Hawk.Enumerations.AvailableTestFlag.DebugOnError);
        }

        private bool IsInstantTest(ITestEnvelope value)
        {
            return value.Test.Test.TestId.IdType == MivoRia.Agent.Domain.ValueTypes.Tests.TestIdType.Instant;
        }

        /// <summary>
        /// Only the key's presence counts. The shelving step also reads this key when it decides
        /// whether a parent waits for its children.
        /// </summary>
        private bool HasDispatchedDebugOnErrorTests(ITestEnvelope value)
        {
            return value.ContextSettings.ContainsKey("Has-Dispatched-Debug-on-Error-Tests");
        }
    }
}
