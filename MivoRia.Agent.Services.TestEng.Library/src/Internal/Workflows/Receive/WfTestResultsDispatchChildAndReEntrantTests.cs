/*
 * Handles a test's results by fanning out child tests, re-running a re-entrant parent, or parking
 * a parent until its children report. For top-level, non-instant tests, Process collects add-on
 * and debug-on-error child envelopes, flags the parent's context settings, and posts each child to
 * this service. A re-entrant parent gets the monitor state from its last result, fresh results,
 * and is posted again. An eligible parent is shelved and tracked under its KeyID, and its
 * already-tracked children are reposted as result-available messages. Everything else goes on to
 * the next step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using ILoggableTestEnvelope = MivoRia.Agent.Services.Workflow.Library.Interfaces.ILoggableTestEnvelope;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
    internal class WfTestResultsDispatchChildAndReEntrantTests : AbstractWorkflowStep<ITestEnvelope>
    {
        /// <summary>
        /// Separator for the Child-Keys context value; for example "k1,k2" splits into k1 and k2.
        /// </summary>
        private const char CommaSeparator = ',';
        /// <summary>
        /// Lifetime handed to the tracker (45000 ms, i.e. 45 seconds) when at least one dispatched
        /// child is a DNS test; otherwise null is passed.
        /// </summary>
        private const int DefaultDnsChildTestShelfLifeMilliSeconds = 45000;

        protected IAddOnTestProcessor AddOnTestProcessor { get; }
        protected IDebugOnErrorProcessor DebugOnErrorProcessor { get; }
        protected IExecuteTestMessageFactory ExecuteTestMessageFactory { get; }
        protected IMessageDispatcher MessageDispatcher { get; }
        protected ITestEnvelopeDataShelf TestEnvelopeDataShelf { get; }
        protected ITestEnvelopeTracker TestEnvelopeTracker { get; }
        protected ITestResultsFactory TestResultsFactory { get; }
        protected ITransactionResultAvailableMessageFactory TransactionResultAvailableMessageFactory { get; }

        public WfTestResultsDispatchChildAndReEntrantTests(
            IWorkflowStep<ITestEnvelope> nextStep,
            ICancellationToken cancellationToken,
            IAddOnTestProcessor addOnTestProcessor,
            IDebugOnErrorProcessor debugOnErrorProcessor,
            IExecuteTestMessageFactory executeTestMessageFactory,
            IMessageDispatcher messageDispatcher,
            ITestEnvelopeDataShelf testEnvelopeDataShelf,
            ITestEnvelopeTracker testEnvelopeTracker,
            ITestResultsFactory testResultsFactory,
            ITransactionResultAvailableMessageFactory transactionResultAvailableMessageFactory)
            : base(nextStep, cancellationToken)
        {
            AddOnTestProcessor = addOnTestProcessor;
            DebugOnErrorProcessor = debugOnErrorProcessor;
            ExecuteTestMessageFactory = executeTestMessageFactory;
            MessageDispatcher = messageDispatcher;
            TestEnvelopeDataShelf = testEnvelopeDataShelf;
            TestEnvelopeTracker = testEnvelopeTracker;
            TestResultsFactory = testResultsFactory;
            TransactionResultAvailableMessageFactory = transactionResultAvailableMessageFactory;
        }

        public override void Process(ITestEnvelope testEnvelope)
        {
            if (testEnvelope == null) throw new InvalidDataException("ITestEnvelope testEnvelope cannot be null.");
            if (testEnvelope.GetTestResults() == null)
                throw new InvalidDataException("testEnvelope.TestResults cannot be null.");
            // Null when the envelope does not implement ILoggableTestEnvelope, which skips the log
            // calls below.
            var logger = (testEnvelope as ILoggableTestEnvelope)?.Logger;

            //------ Dispatch Child Test Logic--------------------------------------
            if (!testEnvelope.IsInstantTest() && !testEnvelope.IsChildTest())
            {
                var testListToDispatch = new List<ITestEnvelope>();
                // The cast throws InvalidCastException if the envelope is not mutable; it is
                // needed to write the context flags and, for re-entrant tests, the new results.
                var testEnvelopeMutable = (ITestEnvelopeMutable)testEnvelope;
                // Add-on tests are gathered only when not already run, only for tests with more
                // than one URL, and never on a re-entrant pass.
                if (!testEnvelope.DidRunAddOnTests() && HasAddonTests(testEnvelope) &&
                    !testEnvelope.IsReEntrantTest())
                {
                    // Make sure test(s) end up in list of test envelopes needing immediate dispatching
                    var addonTests = AddOnTestProcessor.GetAddonTests(testEnvelope);
                    testListToDispatch.AddRange(addonTests);
                    // The flag is set only when something was produced, so a parent that yields no
                    // add-on tests is not flagged.
                    if (addonTests.Count > 0)
                    {
                        // Add That we need to track Parent Test to child test
                        testEnvelopeMutable.ContextSettings["Has-Dispatched-Add-On-Tests"] = true.ToString();
                    }

                    // AddRange has already copied the references, so clearing the processor's list
                    // leaves testListToDispatch intact.
                    addonTests.Clear();
                }

                // Gathered only when not already run and when the Connection or Response flag is
                // set; these children join the same dispatch list as the add-on tests.
                if (!testEnvelope.DidRunDebugOnErrorTests() && IsDebugOnErrorEnabled(testEnvelope))
                {
                    // Make sure test(s) end up in list of test envelopes needing immediate dispatching
                    var debugOnErrorTests = DebugOnErrorProcessor.GetDebugOnErrorTests(testEnvelope);
                    testListToDispatch.AddRange(debugOnErrorTests);
                    if (debugOnErrorTests.Count > 0)
                    {
                        // Add That we need to track Parent Test to child test
                        testEnvelopeMutable.ContextSettings["Has-Dispatched-Debug-on-Error-Tests"] = true.ToString();
                    }

                    debugOnErrorTests.Clear();
                }

                var hasDnsChildTest = false;

                // Children are posted before the parent is shelved, so they are dispatched even if
                // shelving later throws on a missing key.
                foreach (var testEnvelopeItem in testListToDispatch)
                {
                    if (testEnvelopeItem.Test is IDnsTest) hasDnsChildTest = true;
                    logger?.Info("Child test dispatched.");
                    PostExecuteTestMessageToSelf(testEnvelopeItem);
                }

                // IF this is a re-entrant, then this indicates that we have resumed after processing our child tests. 
                if (testEnvelope.IsReEntrantTest())
                {
                    // Last() throws if there are no monitor results; the state is read from the
                    // last entry only.
                    var childMonitorTestResults =
                        testEnvelope.GetTestResults().MonitorResults.Last(); // should be only one..
                    // A missing or non-string state falls through to the InvalidOperationException
                    // below.
                    if (childMonitorTestResults.OtherData.TryGetValue("common.results.monitor.state", out var propValue)
                        && propValue is string)
                    {
                        var monitorState = (string)propValue;
                        var testMutable = (ITestSettingsMutable)testEnvelope.Test.Test;
                        testMutable.MonitorState = monitorState;
                        // Results are replaced with a new object from the factory, so the envelope
                        // posted next no longer holds this run's results.
                        testEnvelopeMutable.TestResults = TestResultsFactory.Create();
                        PostExecuteTestMessageToSelf(testEnvelope);
                        // The hook is empty here; overrides receive the id and a description of
                        // the resubmission. Returning afterwards skips NextStep for this pass.
                        HandleTestProcessingCompletion(testEnvelope.GetTestId(),
                            $"Test: {testEnvelope.GetTestId()} submitted for re-execution by " +
                            $"workflow step {nameof(WfTestResultsDispatchChildAndReEntrantTests)}.");
                        return;
                    }

                    throw new InvalidOperationException(
                        "INTERNAL INTEGRITY FAILURE! Re-Entrant test should always have Monitor state " +
                        "and should not be shelved. " +
                        "This indicates a programming error!");
                }

                // Requires an unexpired tracker, add-on or debug-on-error tests already run, and
                // pending children; otherwise processing falls through to NextStep.
                if (IsEligibleForShelving(testEnvelope))
                {
                    // Both keys are read before anything is stored, so a missing key throws
                    // NotSupportedException with nothing placed on the shelf or tracker.
                    if (!TryGetContextKeyPrimaryTestIdentifier(testEnvelope, out var testIdentifier))
                        throw new NotSupportedException(
                            "INTERNAL INTEGRITY FAILURE! KeyID was not found in the primary test result's context dictionary. " +
                            "This indicates a programming error!");
                    if (!TryGetContextKeyChildTestIdentifier(testEnvelope, out var childTestIdentifier))
                        throw new NotSupportedException(
                            "INTERNAL INTEGRITY FAILURE! Child KeyIds was not found in the primary test result's context dictionary. " +
                            "This indicates a programming error!");
                    // The shelf and tracker entries share the KeyID, which is the kind of key the
                    // child lookup below matches against.
                    TestEnvelopeDataShelf.Put(testIdentifier, testEnvelope);
                    // Remember this test with tracker for better operating continuous monitoring.
                    if (hasDnsChildTest)
                        TestEnvelopeTracker.Put(testIdentifier, DefaultDnsChildTestShelfLifeMilliSeconds);
                    else TestEnvelopeTracker.Put(testIdentifier, null);


                    // Children that are still tracked are released now; the parent itself is not
                    // passed to NextStep.
                    CheckAndProcessChildTestsInDataShelf(childTestIdentifier);
                    return;
                }
            }

            // Reached for instant and child tests, and for parents that are neither re-entrant nor
            // eligible for shelving.
            NextStep.Process(testEnvelope);
        }

        /// <summary>
        /// IsEligibleForShelving Logic
        /// </summary>
        private bool IsEligibleForShelving(ITestEnvelope value)
            => !value.IsTrackerExpired() &&
               (value.DidRunAddOnTests() || value.DidRunDebugOnErrorTests()) &&
               value.HasPendingChildTests();

        private bool TryGetContextKeyChildTestIdentifier(ITestEnvelope value, out string childTestIdentifier)
            => value.TryGetContextSetting("Child-Keys", out childTestIdentifier);

        private bool TryGetContextKeyPrimaryTestIdentifier(ITestEnvelope value, out string testIdentifier)
            => value.TryGetContextSetting("KeyID", out testIdentifier);

        /// <summary>
        /// Null Urls make the comparison false; for example 3 URLs gives true and 1 URL gives
        /// false.
        /// </summary>
        private bool HasAddonTests(ITestEnvelope value) => value.Test.Test.Urls?.Count > 1;

        private bool IsDebugOnErrorEnabled(ITestEnvelope value)
        {
            return value.HasTestFlag(AvailableTestFlag.Connection) || value.HasTestFlag(AvailableTestFlag.Response);
        }

        private void CheckAndProcessChildTestsInDataShelf(string childTestIdentifier)
        {
            // Null or empty Child-Keys means no children are checked.
            if (!string.IsNullOrEmpty(childTestIdentifier))
            {
                // No trimming is done, so "k1, k2" yields " k2" with a leading space, which must
                // match a tracker key exactly.
                var childTestIdentifierList = childTestIdentifier.Split(CommaSeparator).ToList();

                // Go through all the child tests and check if they are being tracked.
                foreach (var value in childTestIdentifierList)
                {
                    // Children not in the tracker are skipped; a tracked child is taken off the
                    // shelf and untracked before it is reposted.
                    if (TestEnvelopeTracker.ContainsKey(value))
                    {
                        var shelveTestEnvelop = TestEnvelopeDataShelf.Take(value);
                        TestEnvelopeTracker.Remove(value);   // Always remove tracking data
                        var testEnvelopeMutable = (ITestEnvelopeMutable)shelveTestEnvelop;
                        // Flags the envelope as a shelved child before reposting; the cast throws
                        // if the shelved envelope is not mutable.
                        testEnvelopeMutable.ContextSettings["Is-Shelved-Child-Test"] = true.ToString();
                        PostTestResultAvailableMessageToSelf(shelveTestEnvelop);
                    }
                }
            }
        }

        protected virtual void HandleTestProcessingCompletion(TestId testId, string message)
        {
        }

        protected virtual void PostExecuteTestMessageToSelf(ITestEnvelope testEnvelope)
        {
            // Addresses the execute-test message to this same service and delivers it through the
            // dispatcher.
            IExecuteTestMessage message = ExecuteTestMessageFactory.Create(MicroserviceAddress.Self, testEnvelope);
            MessageDispatcher.DeliverMessage(message);
        }

        protected virtual void PostTestResultAvailableMessageToSelf(ITestEnvelope testEnvelope)
        {
            // Uses the same self-addressing, passing null as the factory's third argument.
            ITransactionResultAvailableMessage message =
                TransactionResultAvailableMessageFactory.Create(MicroserviceAddress.Self, testEnvelope, null);
            MessageDispatcher.DeliverMessage(message);
        }
    }
}
