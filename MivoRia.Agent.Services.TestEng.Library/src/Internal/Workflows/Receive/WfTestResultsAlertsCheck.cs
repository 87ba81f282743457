using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
  /// <summary>
  /// Passes the message envelope to the next step in the workflow.
  /// </summary>
  internal class WfTestResultsAlertsCheck : AbstractWorkflowStep<ITestEnvelope>
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WfTestResultsAlertsCheck"/> class.
    /// </summary>
    /// <param name="nextStep">The next step in the workflow where the message will be passed on due to a successful condition.</param>
    /// <param name="policy">The policy class that contains the queue worker behavior.</param>
    /// <param name="cancellationToken">The cancellation token for the operation.</param>
    /// <remarks>This workflow step will not consider the <see cref="AbstractWorkflowStep{T}.CancellationToken"/> and will be allowed to run to completion.</remarks>
    [SuppressMessage("ReSharper", "UnusedParameter.Local", Justification = "We don't need the cancellation token.")]
    public WfTestResultsAlertsCheck(IWorkflowStep<ITestEnvelope> nextStep, ITestResultsWorkflowPolicy policy, ICancellationToken cancellationToken)
        : base(nextStep, cancellationToken)
    {
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Cancellation is never checked here either; the envelope always goes on to the next step.
    /// </summary>
    public override void Process(ITestEnvelope value)
    {
      NextStep.Process(value);
    }

    #endregion Methods
  }
}
