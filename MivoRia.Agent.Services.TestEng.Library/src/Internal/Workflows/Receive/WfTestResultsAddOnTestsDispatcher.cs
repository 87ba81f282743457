/*
 * Fans out add-on tests as a step of the receive workflow. When the envelope qualifies, each
 * add-on envelope that the processor returns is posted back to this same service as an
 * execute-test message, and the parent is flagged so it will not fan out again. Every call that
 * does not throw hands the parent on to the next step, whether or not anything was dispatched. The
 * checks read only the envelope's context settings, its URL count and its test id type, so the
 * flag written here is what later steps and later passes see.
 */
using System.IO;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;

using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
    internal class WfTestResultsAddOnTestsDispatcher : AbstractWorkflowStep<ITestEnvelope>
    {
        public WfTestResultsAddOnTestsDispatcher(
            IWorkflowStep<ITestEnvelope> nextStep,
            ICancellationToken cancellationToken,
            IAddOnTestProcessor addOnTestProcessor,
            IExecuteTestMessageFactory executeTestMessageFactory,
            IMessageDispatcher messageDispatcher
        )
            : base(nextStep, cancellationToken)
        {
            AddOnTestProcessor = addOnTestProcessor;
            ExecuteTestMessageFactory = executeTestMessageFactory;
            MessageDispatcher = messageDispatcher;
        }

        protected IAddOnTestProcessor AddOnTestProcessor { get; }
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

            //When the instant test with add-on tests is executed, it processes the add-on tests first and then takes the parent results and returns it back with the add-on test results.
            //Hence, these ifs are not applicable for the instant test with add-on tests.
            if (
                !IsInstantTest(value) &&
                !IsChildTest(value) &&
                !HasDispatchedAddonTests(value) &&
                !IsReEntrantTest(value) &&
                HasAddonTests(value)
            )
            {
                var childTestEnvelopes = AddOnTestProcessor.GetAddonTests(value);
                // The dispatched flag is set only when at least one envelope was posted, so an
                // empty list leaves the parent eligible to fan out on a later pass.
                if (childTestEnvelopes.Count > 0)
                {
                    foreach (var testEnvelope in childTestEnvelopes)
                    {
                        PostExecuteTestMessageToSelf(testEnvelope);
                    }

                    //BEWARE: Mutables should not be used outside of Workflows.
                    ((ITestEnvelopeMutable)value).ContextSettings["Has-Dispatched-Add-On-Tests"] = (true).ToString();
                }
            }
            // Reached whether or not add-ons were dispatched, so the parent result continues down
            // the workflow alongside its posted children.
            NextStep.Process(value);
        }

        /// <summary>
        /// True only with two or more URLs: 2 URLs gives true and 1 gives false. A null Urls list
        /// makes the lifted comparison false.
        /// </summary>
        private bool HasAddonTests(ITestEnvelope value)
        {
            var test = value.Test.Test;
            return test.Urls?.Count > 1;
        }

        /// <summary>
        /// Only the key's presence counts. Process stores the string "True" under it, and the
        /// shelving step reads the same key.
        /// </summary>
        private bool HasDispatchedAddonTests(ITestEnvelope value)
        {
            return value.ContextSettings.ContainsKey("Has-Dispatched-Add-On-Tests");
        }

        private bool IsChildTest(ITestEnvelope value)
        {
            return value.ContextSettings.ContainsKey("Is-Child-Test");
        }

        private bool IsInstantTest(ITestEnvelope value)
        {
            return value.Test.Test.TestId.IdType == MivoRia.Agent.Domain.ValueTypes.Tests.TestIdType.Instant;
        }

        private bool IsReEntrantTest(ITestEnvelope value)
        {
            return value.ContextSettings.ContainsKey("Is-Re-entrant-Test");
        }

        /// <summary>
        /// The message is addressed to Self, so each child comes back to this service's own
        /// handling as an execute-test request. The method is virtual so a derived step can replace
        /// the delivery.
        /// </summary>
        protected virtual void PostExecuteTestMessageToSelf(ITestEnvelope testEnvelope)
        {
            //Call the factory method when explicitly instantiating messages. Inside PostMessage, it will do some validations.
            var executeTestMessage = ExecuteTestMessageFactory.Create(Messages.MicroserviceAddress.Self, testEnvelope);
            MessageDispatcher.DeliverMessage(executeTestMessage);
        }
    }
}
