using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
  /// <summary>
  /// A workflow that determines whether test result should be kept and saved in MDB
  /// </summary>
  [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "UnusedParameter.Local", Justification = "The parameter testResultsWorkflowPolicy unused")]
  internal class WfTestResultsCaptureFilter : AbstractFilterWorkflowStep<ITestEnvelope>
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WfTestResultsCaptureFilter"/> class.
    /// </summary>
    /// <param name="nextStep">The next step in the workflow where the message will be passed on due to a successful condition.</param>
    /// <param name="testResultsWorkflowPolicy">An instance of <see cref="ITestResultsWorkflowPolicy"/>/.</param>
    /// <param name="cancellationToken">The cancellation token for the operation.</param>
    public WfTestResultsCaptureFilter(IWorkflowStep<ITestEnvelope> nextStep, ITestResultsWorkflowPolicy testResultsWorkflowPolicy, ICancellationToken cancellationToken)
        : base(nextStep, cancellationToken)
    {
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Examines the <see cref="ITestEnvelope"/> value to determine whether the workflow step should allow subsequent workflow steps to be executed for this specific instance.
    /// </summary>
    /// <param name="value">The <see cref="ITestEnvelope"/> to examine.</param>
    /// <returns>True if the value is allowed to process; false otherwise.</returns>
    protected override bool IsAllowed(ITestEnvelope value)
    {
      // The base Process has already thrown on null, so this check always returns true and the
      // filter never refuses an envelope.
      return value != null;
    }

    #endregion Methods
  }
}
