using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.ResultsProcessing.Library.Enums;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Policies;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

/// <summary>
/// This is a workflow step that is used to process the test results workflow.
/// </summary>
/// <seealso cref="AbstractWorkflowStep{ITestEnvelope}" />
internal class WfTestResultsProcessChildTestResults : AbstractWorkflowStep<ITestEnvelope>
{
    private IMessageDispatcher MessageDispatcher { get; }
    private ITestEnvelopeDataShelf TestEnvelopeDataShelf { get; }
    private ITestEnvelopeTracker TestEnvelopeTracker { get; }
    private ITransactionResultAvailableMessageFactory TransactionResultAvailableMessageFactory { get; }
    private IWfTestResultsProcessChildTestResultsPolicy WfTestResultsProcessChildTestResultsPolicy { get; }

    public WfTestResultsProcessChildTestResults(
        IWorkflowStep<ITestEnvelope> workflowStep,
        ICancellationToken cancellationToken,
        IMessageDispatcher messageDispatcher,
        ITestEnvelopeTracker testEnvelopeTracker,
        ITestEnvelopeDataShelf testEnvelopeDataShelf,
        ITransactionResultAvailableMessageFactory transactionResultAvailableMessageFactory,
        IWfTestResultsProcessChildTestResultsPolicy wfTestResultsProcessChildTestResultsPolicy)
        : base(workflowStep, cancellationToken)
    {
        MessageDispatcher = messageDispatcher;
        TestEnvelopeDataShelf = testEnvelopeDataShelf;
        TestEnvelopeTracker = testEnvelopeTracker;
        TransactionResultAvailableMessageFactory = transactionResultAvailableMessageFactory;
        WfTestResultsProcessChildTestResultsPolicy = wfTestResultsProcessChildTestResultsPolicy;
    }

    /// <summary>
    /// Runs this workflow step with passed in value.
    /// </summary>
    /// <param name="value">The value to process.</param>
    public override void Process(ITestEnvelope value)
    {
        // Both checks run before the child test branch, so even a non-child envelope with no
        // results fails here with InvalidDataException.
        if (value == null)
            throw new System.IO.InvalidDataException("ITestEnvelope value cannot be null.");

        if (value.GetTestResults() == null)
            throw new System.IO.InvalidDataException("value.TestResults cannot be null.");

        // Logger is null when the envelope is not loggable, so the log calls below use ?. for that
        // case.
        var logger = (value as ILoggableTestEnvelope)?.Logger;

        if (value.IsChildTest())
        {
            var testId = value.GetTestId();

            // A child must carry KeyID and Primary-TestID in its context. If either is missing it
            // throws before any shelf or tracker access.
            if (!TryGetContextKeyPrimaryTestKeyId(value, out var primaryTestKeyId))
                throw new NotSupportedException(
                    "INTERNAL INTEGRITY FAILURE! KeyID was not found in the add-on test result's context dictionary. This indicates a programming error!");

            if (!TryGetContextKeyPrimaryTestId(value, out var primaryTestId))
                throw new NotSupportedException(
                    "INTERNAL INTEGRITY FAILURE! Primary TestID was not found in the add-on test result's context dictionary. This indicates a programming error!");

            //
            // If you see "Add-on test encountered I/O exception while attempting to send test results to 
            // parent test process" then it means we have already processed this child  test associated with
            // the parent test. If the parent and child test arrive at the same time (parallel child tests), then only one can be processed. 
            // The rest are dropped. The child api is used by third party apps that don't have control over if 
            // the parent is already complete.
            //
            bool hasParentTestEnvelope = TestEnvelopeTracker.ContainsKey(primaryTestKeyId);
            // The tracker decides the branch. A tracked primary means merge, a parallel child is
            // parked, and any other child is dropped.
            if (hasParentTestEnvelope)
            {
                // The cast is needed to write the retry count back into the child's own context. A
                // non-mutable envelope throws InvalidCastException here.
                var dequeuedTestEnvelope = (ITestEnvelopeMutable)value;
                ITestEnvelope primaryTestEnvelope = null;
                // Take is paired with the Put further down. A KeyNotFoundException means the
                // primary is not on the shelf right now, so the child is re-posted instead of
                // dropped.
                try
                {
                    //
                    // Get access to the primary test envelope to which this child envelope belongs.
                    //
                    primaryTestEnvelope = TestEnvelopeDataShelf.Take(primaryTestKeyId);
                }
                catch (KeyNotFoundException)
                {
                    //
                    // Retry if the primary test envelope is not available.
                    //
                    if (value.TryGetContextSetting("Child-Test-Retry-Count", out var retryCount))
                    {
                        // Test has been retried.
                        var retries = int.Parse(retryCount);
                        // With MaxRetryCount 10, the first miss stores 1 and misses two to ten
                        // raise it to 10. The eleventh miss drops the child. A non-numeric count
                        // makes int.Parse throw FormatException.
                        if (retries < WfTestResultsProcessChildTestResultsPolicy.MaxRetryCount)
                        {
                            retries++;
                            dequeuedTestEnvelope.ContextSettings["Child-Test-Retry-Count"] = $"{retries}";
                        }
                        else
                        {
                            ThrowTestProcessingCompletedException(
                                testId,
                                $"This is an expected behaviour in the workflow step {nameof(WfTestResultsProcessChildTestResults)}, Max retry exceeded. " +
                                $"The child test: {testId} results for the TestId: {primaryTestId} will be dropped.");
                        }
                    }
                    else
                    {
                        // Start retry logic count early.
                        retryCount = "1";
                        // The counter lives in the child's context, so it travels with the
                        // re-posted envelope.
                        dequeuedTestEnvelope.ContextSettings["Child-Test-Retry-Count"] = retryCount;
                    }

                    // Queue the message again until we hit max 
                    PostTestResultAvailableMessageToSelf(value);
                    // The child is posted to self before the retry hook runs, and the method
                    // returns without touching the primary.
                    HandleChildTestRetry(
                        testId,
                        $"This is an expected behaviour in the workflow step {nameof(WfTestResultsProcessChildTestResults)}," +
                        "This starts/continues the child test results retry cycle." +
                        $" The current child  test: {testId} result tagging retry count is {retryCount}" +
                        $" for TestId: {primaryTestId}.");

                    return;
                }

                var testEnvelope = (ITestEnvelopeMutable)primaryTestEnvelope;
                // The primary's results are cast to the mutable form so child results can be
                // appended to it.
                var dillyDillyTestResults = (ITestResultsMutable)primaryTestEnvelope.GetTestResults();

                // Each child monitor result is tagged with debug flags and the child's monitor
                // type before it joins the parent.
                foreach (var monitorTestResult in value.GetTestResults().MonitorResults)
                {
                    if (IsDebugOnErrorTest(value))
                    {
                        logger?.Info("Is Debug-On-Error.");
                        ((IMonitorTestResultsMutable)monitorTestResult).OtherData["Is-Debug-on-Error-Test"] = true;
                    }

                    if (IsDebugOnErrorChildTest(value))
                    {
                        logger?.Info("Is child Debug-On-Error.");
                        ((IMonitorTestResultsMutable)monitorTestResult).OtherData["Is-Debug-on-Error-Child-Test"] =
                            true;
                    }

                    ((IMonitorTestResultsMutable)monitorTestResult).OtherData["Child-Test-Type"] =
                        value.GetMonitorTypeBitFlags();

                    // The same result objects are added to the parent, so the OtherData tags set
                    // above travel with them.
                    dillyDillyTestResults.MonitorResults.Add(monitorTestResult);
                }

                //
                // After we have updated the parent test results add a new context key for the child test results
                // this key-value will be used to clear the ContextSetting when all Child  tests
                // are tagged.
                //
                testEnvelope.ContextSettings[testId.ToString()] = bool.TrueString;
                // This child's key was set to True just before, so it counts as received in this
                // check.
                bool hasReceivedAllChildTests = HasReceivedAllChildTests(primaryTestEnvelope);

                // If not complete, the primary goes back on the shelf for the next child and
                // nothing is posted.
                if (!hasReceivedAllChildTests)
                {
                    //Wait for test results that haven't arrived yet, put  
                    //it in to data shelf to collect remaining child tests.
                    TestEnvelopeDataShelf.Put(primaryTestKeyId, primaryTestEnvelope);
                    //End processing for this child test.
                    HandleTestProcessingCompletion(
                        testId,
                        $"This is an expected behaviour in workflow step {nameof(WfTestResultsProcessChildTestResults)}, " +
                        $"Child test: {testId} results are tagged to primary test results with TestId: {primaryTestId}. Exiting the workflow.");
                }
                else
                {
                    // The primary is posted in finally, so it goes out even if the tracker no
                    // longer holds it or the completion hook throws.
                    try
                    {
                        // A KeyNotFoundException here means the entry was already gone from the
                        // tracker. It is reported as a completion and the primary is still posted.
                        try
                        {
                            //
                            // This could be an expensive operation. Hopefully the timeout thread doesn't have 
                            // attention at the exact moment we are trying to remove the envelope from the tracker
                            TestEnvelopeTracker.Remove(primaryTestKeyId);
                        }
                        catch (KeyNotFoundException)
                        {
                            //End processing for this child test, don't queue message for sending to core component.
                            HandleTestProcessingCompletion(
                                testId,
                                $"This is an expected behaviour in workflow step {nameof(WfTestResultsProcessChildTestResults)}, " +
                                $"Child test: {testId} timeout period has expired right before we remove it from the tracker. " +
                                "Nonetheless we are posting the test results for TestId: " + primaryTestId + ".");
                        }
                    }
                    finally
                    {
                        // Queue the primary test results for further processing.
                        PostTestResultAvailableMessageToSelf(primaryTestEnvelope);
                    }
                }
            }
            else if (IsParallelChildTest(value))
            {
                // If a parallel test is sent to us, we will retry it until we hit a timeout. 
                // The timeout for parallel tests is the scheduled sub-run time period.
                var dillyDillyTestResults = (ITestEnvelopeMutable)value;
                // Parallel children start at retry count 1, so a later miss in the retry branch
                // increments from there.
                var testRetryCount = "1";
                dillyDillyTestResults.ContextSettings["Child-Test-Retry-Count"] = testRetryCount;

                // Child-KeyID is required to park the envelope, and missing it throws.
                if (!TryGetContextKeyChildTestKeyId(value, out var childTestKeyId))
                    throw new NotSupportedException(
                        "INTERNAL INTEGRITY FAILURE! Child KeyID was not found in the child test result'scontext dictionary. This indicates a programming error!");

                // The envelope is stored under the child's own key, not the primary's, and tracked
                // with the policy timeout cast to int (70000 by default).
                TestEnvelopeDataShelf.Put(childTestKeyId, value);
                TestEnvelopeTracker.Put(childTestKeyId, (int)WfTestResultsProcessChildTestResultsPolicy.ChildTestTrackerTimeout);
            }
            else
            {
                // If the feeder sends a child test, but doesn't send a primary test, this will be hit in production when
                // the timeout thread removes the test. This test should not show up on our live systems, unless there is
                // and issue with our synthetic monitoring feeding into our UI.
                HandleTestProcessingCompletion(
                    testId,
                    $"This is an expected behaviour in workflow step {nameof(WfTestResultsProcessChildTestResults)}," +
                    $" Child timeout period has expired for the TestId: {primaryTestId}. " +
                    $"Dropping the child test result and exiting the workflow.");
            }
        }
        else  // This is a not a child test.
        {
            // Non-child envelopes pass straight to the next step unchanged.
            NextStep.Process(value);
        }
    }

    /// <summary>
    /// Has the received all first level child tests.
    /// Third level child test are not accounted for.
    /// Make sure third level child tests are arrive by the second level child tests.
    /// </summary>
    /// <param name="testEnvelope">The test envelope.</param>
    /// <returns></returns>
    private bool HasReceivedAllChildTests(ITestEnvelope testEnvelope)
    {
        // Only context keys with this fixed prefix count, and each must equal bool.TrueString.
        // With no such keys All returns true, so the primary counts as complete.
        return testEnvelope.GetContextSettings()
                   .Where(kvp => kvp.Key.StartsWith("M99999"))
                   .All(kvp => kvp.Value == bool.TrueString);
    }

    private bool IsDebugOnErrorTest(ITestEnvelope value) => value.IsDebugOnErrorTest();

    private bool IsDebugOnErrorChildTest(ITestEnvelope value) => value.IsDebugOnErrorChildTest();

    /// <summary>
    /// This repeats the IsChildTest check, so inside Process only the re-entrant check decides.
    /// </summary>
    private bool IsParallelChildTest(ITestEnvelope value) => value.IsChildTest() && value.IsReEntrantTest();

    /// <summary>
    /// KeyID is the primary's tracker and shelf key. Primary-TestID is used only in messages.
    /// </summary>
    private bool TryGetContextKeyPrimaryTestKeyId(ITestEnvelope testEnvelope, out string testIdentifier) =>
        testEnvelope.TryGetContextSetting("KeyID", out testIdentifier);

    private bool TryGetContextKeyChildTestKeyId(
        ITestEnvelope testEnvelope,
        out string childTestIdentifier) =>
        testEnvelope.TryGetContextSetting("Child-KeyID", out childTestIdentifier);

    private bool TryGetContextKeyPrimaryTestId(
        ITestEnvelope testEnvelope,
        out string testId)
        => testEnvelope.TryGetContextSetting("Primary-TestID", out testId);

    /// <summary>
    /// Handles the child add-on test retry logic.
    /// </summary>
    /// <param name="testId">The test identifier.</param>
    /// <param name="message">The message.</param>
    protected virtual void HandleChildTestRetry(TestId testId, string message)
    {
        // Override to add logging.
    }

    /// <summary>
    /// This is a hook for logging. The base does nothing, so processing simply ends.
    /// </summary>
    protected virtual void HandleTestProcessingCompletion(TestId testId, string message)
    {
        // Override to add logging.
    }

    /// <summary>
    /// Sends the envelope back into this service's own queue as a result-available message.
    /// </summary>
    protected virtual void PostTestResultAvailableMessageToSelf(ITestEnvelope testEnvelope)
    {
        ITransactionResultAvailableMessage response =
            TransactionResultAvailableMessageFactory.Create(MicroserviceAddress.Self, testEnvelope, null);

        MessageDispatcher.DeliverMessage(response);
    }

    /// <summary>
    /// Throws WorkflowStepCancelledException to stop the workflow once retries run out.
    /// </summary>
    protected virtual void ThrowTestProcessingCompletedException(TestId testId, string message)
    {
        throw new WorkflowStepCancelledException(testId, nameof(WfTestResultsProcessChildTestResults), message);
    }
}
