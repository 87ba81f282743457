/*
 * Lets a step decide, through IsAllowed, whether a value goes on down the chain. Process first
 * rejects null. Once cancellation is requested it throws OperationCanceledException without
 * calling IsAllowed. A refused value ends the workflow with InvalidOperationException instead of
 * being dropped silently.
 */
using MivoRia.Agent.Services.MicroserviceProcess;
using System;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
  internal abstract class AbstractFilterWorkflowStep<T> : AbstractWorkflowStep<T>
  {
    #region Methods

    protected abstract bool IsAllowed(T value);

    #endregion Methods

    #region Constructors

    public AbstractFilterWorkflowStep(IWorkflowStep<T> nextStep, ICancellationToken cancellationToken) : base(nextStep, cancellationToken) { }

    #endregion Constructors

    #region Methods

    public override void Process(T value)
    {
      if (value == null)
      {
        throw new ArgumentNullException(nameof(value));
      }

      if (CancellationToken.Token.IsCancellationRequested)
      {
        ThrowCancelledException();
      }
      else if (IsAllowed(value))
      {
        NextStep.Process(value);
      }
      else
      {
        ThrowFailedProcessingException("filter step does not allow processing to continue since IsAllowed returned false.");
      }
    }

    #endregion Methods
  }
}
