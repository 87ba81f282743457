/*
 * Merges child test results into the envelope of the primary test they belong to, and passes every
 * non-child envelope straight to the next workflow step. A child finds its primary through context
 * settings, checks the tracker to see whether that primary is still awaited, and takes the
 * primary's envelope from the data shelf. When the primary envelope cannot be taken, the child is
 * re-posted to this service with a growing retry count until the policy limit is reached. Once
 * every prefixed child key on the primary reads True, the primary itself is re-posted as a
 * result-available message. Protected virtual hooks receive the retry and completion notices.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Policies;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow
{
    /// <summary>
    /// Represents a workflow step for processing child test results.
    /// </summary>
    internal class WfTestResultsProcessChildTestResults : AbstractWorkflowStep<ITestEnvelope>
    {
        /// <summary>
        /// Delivers the result-available messages that re-post envelopes to this same service.
        /// </summary>
        private IMessageDispatcher MessageDispatcher { get; }

        /// <summary>
        /// Keyed store of envelopes: primaries are taken by KeyID to merge into and put back while
        /// children are outstanding, and early parallel children are stored under their
        /// Child-KeyID.
        /// </summary>
        private ITestEnvelopeDataShelf TestEnvelopeDataShelf { get; }

        /// <summary>
        /// Whether it holds the primary KeyID decides if a child is merged, or treated as early or
        /// late; early parallel children are added to it with the policy timeout.
        /// </summary>
        private ITestEnvelopeTracker TestEnvelopeTracker { get; }

        private ITransactionResultAvailableMessageFactory TransactionResultAvailableMessageFactory { get; }

        /// <summary>
        /// Supplies the retry limit for a missing primary envelope and the tracker timeout for
        /// early children.
        /// </summary>
        private IWfTestResultsProcessChildTestResultsPolicy WfTestResultsProcessChildTestResultsPolicy { get; }

        public WfTestResultsProcessChildTestResults(IWorkflowStep<ITestEnvelope> workflowStep,
            ICancellationToken cancellationToken,
            IMessageDispatcher messageDispatcher,
            ITestEnvelopeTracker testEnvelopeTracker,
            ITestEnvelopeDataShelf testEnvelopeDataShelf,
            ITransactionResultAvailableMessageFactory transactionResultAvailableMessageFactory,
            IWfTestResultsProcessChildTestResultsPolicy wfTestResultsProcessChildTestResultsPolicy) :
            base(workflowStep, cancellationToken)
        {
            MessageDispatcher = messageDispatcher;
            TestEnvelopeDataShelf = testEnvelopeDataShelf;
            TestEnvelopeTracker = testEnvelopeTracker;
            TransactionResultAvailableMessageFactory = transactionResultAvailableMessageFactory;
            WfTestResultsProcessChildTestResultsPolicy = wfTestResultsProcessChildTestResultsPolicy;
        }

        /// <summary>
        /// Child envelopes never reach the next step here; each one is merged, re-posted for retry,
        /// shelved as an early parallel child, dropped, or ends in an exception.
        /// </summary>
        public override void Process(ITestEnvelope value)
        {
            // Both checks run before any branch, so any envelope without results throws
            // InvalidDataException instead of reaching the next step.
            _ = value
                ?? throw new InvalidDataException("ITestEnvelope value cannot be null.");
            _ = TestEnvelopeUtility.GetTestResults(value)
                ?? throw new InvalidDataException("value.TestResults cannot be null.");

            // Null when the envelope does not implement ILoggableTestEnvelope, in which case the
            // logging calls below do nothing.
            var logger = (value as ILoggableTestEnvelope)?.Logger;

            if (TestEnvelopeUtility.IsChildTest(value))
            {
                TestId childTestId = TestEnvelopeUtility.GetTestId(value);
                // A child without the KeyID or Primary-TestID setting throws
                // NotSupportedException; both are required even though the primary test id only
                // appears in messages.
                if (!TryGetContextKeyPrimaryTestKeyId(value, out string primaryKeyId))
                    throw new NotSupportedException("INTERNAL INTEGRITY FAILURE! KeyID was not found in the add-on test result's context dictionary. This indicates a programming error!");
                if (!TryGetContextKeyPrimaryTestId(value, out string primaryTestId))
                    throw new NotSupportedException("INTERNAL INTEGRITY FAILURE! Primary TestID was not found in the add-on test result's context dictionary. This indicates a programming error!");
                // Primary still tracked, so try to merge into it; otherwise the child is either an
                // early parallel child or one arriving after the primary's tracker entry has gone.
                if (TestEnvelopeTracker.ContainsKey(primaryKeyId))
                {
                    
                    // Cast before the Take so the retry path can write its count; an envelope that
                    // is not ITestEnvelopeMutable throws InvalidCastException here.
                    var childTestEnvelopeMutable = (ITestEnvelopeMutable)value;
                    ITestEnvelope primaryTestEnvelope = null;

                    try
                    {
                        // A KeyNotFoundException means the primary is tracked but cannot be taken
                        // from the shelf right now, so the child is retried instead of dropped.
                        primaryTestEnvelope = TestEnvelopeDataShelf.Take(primaryKeyId);
                    }
                    catch (KeyNotFoundException)
                    {
                        if (TestEnvelopeUtility.TryGetContextSetting(value, "Child-Test-Retry-Count", out string currentChildTestRetryCount))
                        {
                            int maxRetryCount = WfTestResultsProcessChildTestResultsPolicy.MaxRetryCount;
                            // The count is held as a string; a value int.Parse cannot read throws
                            // FormatException out of this catch block.
                            int retryCount = int.Parse(currentChildTestRetryCount);
                            // With the default limit 10, the first miss sets 1, misses at counts 1
                            // to 9 raise it to 2 to 10 and re-post, and a miss at count 10 drops
                            // the child, so it is re-posted at most ten times.
                            if (retryCount < maxRetryCount)
                            {
                                retryCount = retryCount + 1;
                                childTestEnvelopeMutable
                                    .ContextSettings["Child-Test-Retry-Count"] = $"{retryCount}";
                            }
                            else
                            {
                                // The default implementation throws
                                // WorkflowStepCancelledException; an override that returns instead
                                // falls through to another re-post below.
                                ThrowTestProcessingCompletedException(childTestId,
                                    $"This is an expected behaviour in the workflow step {nameof(WfTestResultsProcessChildTestResults)}, Max retry exceeded. " +
                                    $"The child test: {childTestId} results for the TestId: {primaryTestId} will be dropped.");
                            }
                        }
                        else
                        {
                            currentChildTestRetryCount = "1";
                            childTestEnvelopeMutable
                                .ContextSettings["Child-Test-Retry-Count"] = currentChildTestRetryCount;
                        }
                        // Re-posting the child, not the primary, lets a later pass try the Take
                        // again; the hook message carries the count as read before this increment.
                        PostTestResultAvailableMessageToSelf(value);
                        HandleChildTestRetry(childTestId,
                            $"This is an expected behaviour in the workflow step {nameof(WfTestResultsProcessChildTestResults)}," +
                            "This starts/continues the child test results retry cycle." +
                            $" The current child  test: {childTestId} result tagging retry count is {currentChildTestRetryCount} for TestId: {primaryTestId}.");
                        return;
                    }
                    
                    // From here this step holds the primary envelope, and every path below either
                    // puts it back on the shelf or re-posts it.
                    var primaryTestEnvelopeMutable = (ITestEnvelopeMutable)primaryTestEnvelope;
                    // The primary's results must implement ITestResultsMutable so child monitor
                    // results can be appended to them.
                    var primaryTestResultsMutable = (ITestResultsMutable)TestEnvelopeUtility.GetTestResults(primaryTestEnvelope);

                    //Merging the child test results- header, errors, eventlogs etc.
                    foreach (var childMonitorTestResult in TestEnvelopeUtility.GetTestResults(value).MonitorResults)
                    {
                        // Flags are written on the child's own result objects before they are
                        // added, so the primary's list holds those same flagged objects.
                        if (IsDebugOnErrorTest(value))
                        {
                            logger?.Info("Is Debug-On-Error.");
                            ((IMonitorTestResultsMutable)childMonitorTestResult).OtherData["Is-Debug-on-Error-Test"] = true;
                        }

                        if (IsDebugOnErrorChildTest(value))
                        {
                            logger?.Info("Is child Debug-On-Error.");
                            ((IMonitorTestResultsMutable)childMonitorTestResult).OtherData["Is-Debug-on-Error-Child-Test"] = true;
                        }

                        ((IMonitorTestResultsMutable)childMonitorTestResult).OtherData["Child-Test-Type"] = TestEnvelopeUtility.GetMonitorTypeBitFlags(value);
                        
                        // Every child merged into the same primary appends its results here, so
                        // the primary accumulates results from all its children.
                        primaryTestResultsMutable.MonitorResults.Add(childMonitorTestResult);
                    }

                    //Tagging child test id to the primary test in the context dictionary
                    primaryTestEnvelopeMutable.ContextSettings[childTestId.ToString()] = bool.TrueString;


                    // The tag written just above counts this child as received; the primary is
                    // complete only when every key with the prefix reads True.
                    bool hasAllChildTests = HasReceivedAllChildTests(primaryTestEnvelope);
                    // Incomplete: put the updated primary back under the same KeyID so the next
                    // child merges into it, and stop without re-posting.
                    if (!hasAllChildTests)
                    {
                        TestEnvelopeDataShelf.Put(primaryKeyId, primaryTestEnvelope);
                        HandleTestProcessingCompletion(childTestId,
                            $"This is an expected behaviour in workflow step {nameof(WfTestResultsProcessChildTestResults)}, " +
                            $"Child test: {childTestId} results are tagged to primary test results with TestId: {primaryTestId}. Exiting the workflow.");
                        return;
                    }
                    // Complete: remove the tracker entry, and re-post the primary whether or not
                    // that entry was still there.
                    try
                    {
                        /* Remove the primary test envelope from the tracker and thus the timer will expire and finally will let us know about the timeout. */
                        TestEnvelopeTracker.Remove(primaryKeyId);
                    }
                    catch (KeyNotFoundException)
                    {
                        // Remove failing with KeyNotFoundException is not treated as an error; the
                        // finally block still posts the primary.
                        HandleTestProcessingCompletion(childTestId,
                            $"This is an expected behaviour in workflow step {nameof(WfTestResultsProcessChildTestResults)}, " +
                            $"Child test: {childTestId} timeout period has expired right before we remove it from the tracker. " +
                            $"Nonetheless we are posting the test results for TestId: {primaryTestId}.");
                    }
                    finally
                    {
                        PostTestResultAvailableMessageToSelf(primaryTestEnvelope); //Tell ourselves to take the top test envelope and send it to the registered result processing directives.
                    }
                    return;
                }

                // Primary not tracked: a re-entrant child is treated as arriving before its
                // primary, and any other child is dropped as late.
                if (IsParallelChildTest(value))
                {
                    /* When child test results are coming in parallel and are received
                     * before their respective primary test result. */
                    var childTestEnvelopeMutable = (ITestEnvelopeMutable)value;
                    // Starting the count at 1 here means a later miss on the shelf increments it
                    // rather than starting fresh.
                    string childTestRetryCount = "1"; //To track the child test retry attempts which has been asked for retry.
                    childTestEnvelopeMutable
                        .ContextSettings["Child-Test-Retry-Count"] = childTestRetryCount;
                    // Child-KeyID must be present, or NotSupportedException is thrown before
                    // anything is stored.
                    if (!TryGetContextKeyChildTestKeyId(value, out string childKeyId))
                        throw new NotSupportedException("INTERNAL INTEGRITY FAILURE! Child KeyID was not found in the child test result'scontext dictionary. This indicates a programming error!");
                    TestEnvelopeDataShelf.Put(childKeyId, value);
                    // The policy timeout is cast to int; the default of 70 * 1000 gives 70000.
                    TestEnvelopeTracker.Put(childKeyId,
                        (int)WfTestResultsProcessChildTestResultsPolicy.ChildTestTrackerTimeout);
                    return;
                }
                // A late child is neither merged nor re-posted, only reported to the completion
                // hook.
                HandleTestProcessingCompletion(childTestId,
                    $"This is an expected behaviour in workflow step {nameof(WfTestResultsProcessChildTestResults)}," +
                    $" Child timeout period has expired for the TestId: {primaryTestId}. " +
                    $"Dropping the child test result and exiting the workflow.");

                return;
            }
            // Only non-child envelopes get here.
            NextStep.Process(value);
        }

        /// <summary>
        /// Determines whether all child tests have been received.
        /// </summary>
        private bool HasReceivedAllChildTests(ITestEnvelope testEnvelope)
        {
            // Checks only keys starting with that prefix; if no key has it, All returns true on
            // the empty set and the primary counts as complete.
            return TestEnvelopeUtility.GetContextSettings(testEnvelope)
                .Where(kvp => kvp.Key.StartsWith("M99999")).All(kvp => kvp.Value == bool.TrueString);
        }

        private bool IsDebugOnErrorTest(ITestEnvelope value)
            => TestEnvelopeUtility.IsDebugOnErrorTest(value);

        private bool IsDebugOnErrorChildTest(ITestEnvelope value)
            => TestEnvelopeUtility.IsDebugOnErrorChildTest(value);
        /// <summary>
        /// Re-entrant child tests are the ones handled as possibly arriving before their primary.
        /// </summary>
        private bool IsParallelChildTest(ITestEnvelope value) =>
            TestEnvelopeUtility.IsChildTest(value) && TestEnvelopeUtility.IsReEntrantTest(value);

        /// <summary> Try to get the Primary KeyId from the test envelope. </summary>
        private bool TryGetContextKeyPrimaryTestKeyId(ITestEnvelope testEnvelope, out string testIdentifier)
        {
            // KeyID is the shelf and tracker key of the primary envelope.
            return TestEnvelopeUtility.TryGetContextSetting(testEnvelope, "KeyID", out testIdentifier);
        }

        /// <summary> Try to get the KeyId of the child test. </summary>
        private bool TryGetContextKeyChildTestKeyId(ITestEnvelope testEnvelope, out string childTestIdentifier)
        {
            // Child-KeyID is the key under which an early child is shelved and tracked.
            return TestEnvelopeUtility.TryGetContextSetting(testEnvelope, "Child-KeyID", out childTestIdentifier);
        }

        /// <summary> Try to get the Primary TestId from the test envelope. </summary>
        private bool TryGetContextKeyPrimaryTestId(ITestEnvelope testEnvelope, out string testId)
        {
            // The primary test id read here appears only in hook and exception messages.
            return TestEnvelopeUtility.TryGetContextSetting(testEnvelope, "Primary-TestID", out testId);
        }

        /// <summary> Taking child test retry count, externalized for test.</summary>
        protected virtual void HandleChildTestRetry(TestId testId, string message)
        {
        }

        /// <summary>
        /// Empty by default; called when a merged child leaves the primary incomplete, when the
        /// tracker entry is already gone, and when a late child is dropped.
        /// </summary>
        protected virtual void HandleTestProcessingCompletion(TestId testId, string message)
        {
        }

        /// <summary>
        /// Wraps the envelope in a result-available message addressed to this same service, the
        /// route used both for child retries and for finished primaries.
        /// </summary>
        protected virtual void PostTestResultAvailableMessageToSelf(ITestEnvelope testEnvelope)
        {
            ITransactionResultAvailableMessage transactionResultAvailableMessage = TransactionResultAvailableMessageFactory
                .Create(MicroserviceAddress.Self, testEnvelope, null);
            MessageDispatcher.DeliverMessage(transactionResultAvailableMessage);
        }

        /// <summary>
        /// Ends the child's processing once the retry limit is reached.
        /// </summary>
        protected virtual void ThrowTestProcessingCompletedException(TestId testId, string message) => throw new WorkflowStepCancelledException(testId, nameof(WfTestResultsProcessChildTestResults), message);
    }
}
