using System;
using System.IO;

using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive;

#region Class WfTestResultsCheckForReEntrantTests

/// <summary>
/// Work flow Step for determining if test is re-entrant.
/// </summary>
/// <seealso cref="AbstractWorkflowStep{T}" />
internal class WfTestResultsCheckForReEntrantTests : AbstractWorkflowStep<ITestEnvelope>
{
    #region ..Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="WfTestResultsCheckForReEntrantTests"/> class.
    /// </summary>
    /// <param name="workflowStep">Instance of next WorkflowStep to handle.</param>
    /// <param name="cancellationToken">Instance of cancellation token for cancelling task.</param>
    public WfTestResultsCheckForReEntrantTests(IWorkflowStep<ITestEnvelope> workflowStep, ICancellationToken cancellationToken)
        : base(workflowStep, cancellationToken)
    { }
    #endregion

    #region ..Methods
    /// <summary>
    /// Checks if particular test is a re-entered test and 
    /// determines whether to forward it to next workflow step or not.
    /// </summary>
    /// <param name="value">TestEnvelope to be processed.</param>
    /// <exception cref="System.IO.InvalidDataException">
    /// Thrown when <paramref name="value"/> is null or when <paramref name="value"/>.TestResults is null.
    /// </exception>
    /// <exception cref="WorkflowStepCancelledException"> Thrown if it is a re-entrant Test.</exception>
    /// <remarks>
    /// If a re-entered test has exceeded its maximum re-entry,
    /// WorkflowStepCancelledException is thrown so that its results are dropped.
    /// </remarks>
    public override void Process(ITestEnvelope value)
    {
        // Validate incoming envelope.
        if (value == null) throw new InvalidDataException("ITestEnvelope value cannot be null.");
        if (value.GetTestResults() == null) throw new InvalidDataException($"{nameof(value)}.TestResults cannot be null.");

        // A test counts as re-entered when it is a primary (non-child) test that already has
        // monitor state.
        bool isReEnteredTest = value.IsChildTest() == false && value.HasTestMonitorState();
        if (isReEnteredTest)
        {
            // Exceeding the re-entry limit throws WorkflowStepCancelledException, so the results
            // are dropped and neither the marker nor the next step is reached.
            if (value.IsReEntrantTest())
                ThrowMaximumReEntryExceededException(value.GetTestId(), $"This is an expected behaviour in the workflow step {nameof(WfTestResultsCheckForReEntrantTests)}, " +
                    $"Max re-entry exceeded for a test. The results for the TestId: {value.GetTestId().ToString()} will be dropped.");

            // Flags the envelope so later steps can tell a re-entered test; the cast assumes the
            // envelope is mutable.
            var envelopeMutable = (ITestEnvelopeMutable)value;
            envelopeMutable.ContextSettings["Is-Re-entrant-Test"] = true.ToString();
        }
        // Retest should not have this attribute, so clearing
        else if (value.IsReEntrantPrimaryTest())
        {
            var envelopeMutable = (ITestEnvelopeMutable)value;
            // Remove does nothing if the key is absent, so clearing is safe on an envelope that
            // was never marked.
            envelopeMutable.ContextSettings.Remove("Is-Re-entrant-Test");
        }

        NextStep.Process(value);
    }

    /// <summary>
    /// Throws MaximumReEntryExceededException.
    /// </summary>
    /// <param name="testId">TestId of the re-entered test.</param>
    /// <param name="message">Message to be passed.</param>
    /// <exception cref="WorkflowStepCancelledException">Thrown always. This is an exception scenario.</exception>
    protected virtual void ThrowMaximumReEntryExceededException(TestId testId, String message)
        => throw new WorkflowStepCancelledException(testId, nameof(WfTestResultsCheckForReEntrantTests), message);
    #endregion

}
#endregion
