/*
 * Holds back a parent test result until its child tests finish. An envelope is shelved when it is
 * non-instant and non-child, has dispatched add-on or debug-on-error children, still has pending
 * entries and carries no Tracker-Expired marker. It is then stored on the data shelf and in the
 * tracker under its KeyID, and it is not passed on. After each store, the envelope's Child-Keys
 * list is checked, and any listed key found in the tracker is taken off the shelf and reposted to
 * this service as a transaction-result-available message. Envelopes that are not eligible go
 * straight to the next step.
 */
using System;
using System.IO;
using System.Linq;

using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
    //Workflow steps are _internal_ implementation of logic that can only be accessed by the WorkflowManager.
    //It's vital that no workflow step be marked as "public", so that modules external to the TestEngLib - such as DomHandlers - cannot access them.
    internal class WfTestResultsHandleTestShelving : AbstractWorkflowStep<ITestEnvelope>
    {
        /// <summary>
        /// Separates the identifiers in the Child-Keys context value; for example, "A,B" yields A
        /// and B.
        /// </summary>
        private const char CommaSeparator = ',';

        public WfTestResultsHandleTestShelving(
            IWorkflowStep<ITestEnvelope> workflowStep,
            ICancellationToken cancellationToken,
            IMessageDispatcher messageDispatcher,
            ITestEnvelopeDataShelf testEnvelopeDataShelf,
            ITestEnvelopeTracker testEnvelopeTracker,
            ITransactionResultAvailableMessageFactory transactionResultAvailableMessageFactory
        )
            : base(workflowStep, cancellationToken)
        {
            MessageDispatcher = messageDispatcher;
            TestEnvelopeDataShelf = testEnvelopeDataShelf;
            TestEnvelopeTracker = testEnvelopeTracker;
            TransactionResultAvailableMessageFactory = transactionResultAvailableMessageFactory;
        }

        private IMessageDispatcher MessageDispatcher { get; }
        private ITestEnvelopeDataShelf TestEnvelopeDataShelf { get; }
        private ITestEnvelopeTracker TestEnvelopeTracker { get; }
        private ITransactionResultAvailableMessageFactory TransactionResultAvailableMessageFactory { get; }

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

            // A non-child envelope that carries the re-entrant marker is treated as an integrity
            // failure. Re-entrant child envelopes pass this check.
            if (IsReEntrantPrimaryTest(testEnvelope))
            {
                throw new InvalidOperationException($"INTERNAL INTEGRITY FAILURE!{Environment.NewLine}Re-Entrant test should be handled by the {nameof(WfTestResultsHandleReEntrantTests)}" +
                    $"This indicates a programming error!");
            }

            // Shelving needs both KeyID and Child-Keys. If an eligible envelope lacks either, it
            // is an integrity failure and nothing is stored.
            if (IsEligibleForShelving(testEnvelope))
            {
                //Get the primary key identifier. Use the primary test identifier as a key to save the primary test result.
                if (!TryGetContextKeyPrimaryTestIdentifier(testEnvelope, out string keyId))
                {
                    throw new NotSupportedException("INTERNAL INTEGRITY FAILURE!" + Environment.NewLine +
                        "KeyID was not found in the primary test result's context dictionary. This indicates a programming error!");
                }

                //Get the child key identifier. Use the child test identifiers to lookup to complete saving the values.
                if (!TryGetContextKeyChildTestIdentifier(testEnvelope, out string childTestIdentifier))
                {
                    throw new NotSupportedException("INTERNAL INTEGRITY FAILURE!" + Environment.NewLine +
                        "Child KeyIds was not found in the primary test result's context dictionary. This indicates a programming error!");
                }

                // The shelf entry is stored before the tracker entry, so every tracked key has an
                // envelope ready to Take. Both use KeyID.
                TestEnvelopeDataShelf.Put(keyId, testEnvelope);
                TestEnvelopeTracker.Put(keyId);

                //Check whether the additional tests are done. Only than we can process the test envelopes in the data shelf.
                CheckAndProcessChildTestsInDataShelf(childTestIdentifier);
                // The shelved envelope is not passed on here. It comes back only if a later check
                // finds its key in the tracker and posts it.
                return;
            }

            NextStep.Process(testEnvelope);
        }

        private void CheckAndProcessChildTestsInDataShelf(string childTestIdentifier)
        {
            // A null or empty Child-Keys value posts nothing.
            if (!string.IsNullOrEmpty(childTestIdentifier))
            {
                // Split does no trimming, so identifiers must match tracker keys exactly; "A, B"
                // looks up " B".
                var listChildTestIdentifier = childTestIdentifier.Split(CommaSeparator).ToList();
                foreach (var identifier in listChildTestIdentifier)
                {
                    // Only tracked keys are acted on. For example, with "A,B" and only A tracked,
                    // A's envelope is taken off the shelf, untracked and posted, while B is left
                    // for a later call.
                    if (TestEnvelopeTracker.ContainsKey(identifier))
                    {
                        var primaryTestEnvelope = TestEnvelopeDataShelf.Take(identifier);
                        // Removing the tracker entry right after Take keeps a later check from
                        // posting the same key twice.
                        TestEnvelopeTracker.Remove(identifier);
                        PostTestResultAvailableMessageToSelf(primaryTestEnvelope);
                    }
                }
            }
        }

        private bool HasDispatchedChildTests(ITestEnvelope value)
        {
            return value.ContextSettings.ContainsKey("Has-Dispatched-Add-On-Tests") || value.ContextSettings.ContainsKey("Has-Dispatched-Debug-on-Error-Tests");
        }

        private bool HasPendingChildTests(ITestEnvelope value)
        {
            //Does not handle re-entrant and avoids double processing of tests.
            if (!IsChildTest(value))
            {
                // An entry counts as pending when its key starts with M99999 and its value is the
                // string "False". With none left, the parent is not shelved and goes on to the
                // next step.
                return value.ContextSettings.Any(kvp => kvp.Key.StartsWith("M99999") && kvp.Value == false.ToString());
            }
            // Child envelopes never count as pending, so they are never shelved themselves.
            return false;
        }

        private bool IsChildTest(ITestEnvelope value)
        {
            return value.ContextSettings.ContainsKey("Is-Child-Test");
        }

        private bool IsEligibleForShelving(ITestEnvelope value)
        {
            // All five conditions must hold. For example, a Tracker-Expired marker alone sends the
            // envelope on to the next step.
            return !IsInstantTest(value) && !IsChildTest(value) && !IsTrackerExpired(value) && HasDispatchedChildTests(value) && HasPendingChildTests(value);
        }

        private bool IsInstantTest(ITestEnvelope value)
        {
            return value.Test.Test.TestId.IdType == MivoRia.Agent.Domain.ValueTypes.Tests.TestIdType.Instant;
        }

        private bool IsReEntrantPrimaryTest(ITestEnvelope value)
        {
            return IsReEntrantTest(value) && !IsChildTest(value);
        }

        private bool IsReEntrantTest(ITestEnvelope value)
        {
            return value.ContextSettings.ContainsKey("Is-Re-entrant-Test");
        }

        private bool IsTrackerExpired(ITestEnvelope value)
        {
            return value.ContextSettings.ContainsKey("Tracker-Expired");
        }

        private bool TryGetContextKeyChildTestIdentifier(ITestEnvelope value, out string childTestIdentifier)
        {
            return value.ContextSettings.TryGetValue("Child-Keys", out childTestIdentifier);
        }

        private bool TryGetContextKeyPrimaryTestIdentifier(ITestEnvelope value, out string testIdentifier)
        {
            return value.ContextSettings.TryGetValue("KeyID", out testIdentifier);
        }

        /// <summary>
        /// The message goes to this service's own address. The method is virtual so a derived step
        /// can replace the delivery.
        /// </summary>
        protected virtual void PostTestResultAvailableMessageToSelf(ITestEnvelope testEnvelope)
        {
            //Call the factory method when explicitly instantiating messages. Inside PostMessage, it will do some validations.
            var transactionResultAvailableMessage = TransactionResultAvailableMessageFactory.Create(Messages.MicroserviceAddress.Self, testEnvelope, null);
            MessageDispatcher.DeliverMessage(transactionResultAvailableMessage);
        }
    }
}
