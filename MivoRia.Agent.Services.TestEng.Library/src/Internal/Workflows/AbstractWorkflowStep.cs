/*
 * Base for a chain of workflow steps, each of which holds the step after it and a shared
 * cancellation token. Subclasses implement Process and hand the value on through NextStep. A null
 * next step is replaced by a no-op step, so the last step can call NextStep without a null check
 * and the chain simply ends. Both throw helpers build their messages from the concrete step's type
 * name.
 */
using MivoRia.Agent.Services.MicroserviceProcess;
using System;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
  [SuppressMessage("Design", "CC0091:Use static method", Justification = "<Pending>")]
  internal abstract class AbstractWorkflowStep<T> : IWorkflowStep<T>
  {
    #region Properties

    public virtual IWorkflowStep<T> NextStep { get; private set; }

    public virtual IWorkflowElement NextElement => NextStep;

    #endregion Properties

    #region Constructors

    public AbstractWorkflowStep(IWorkflowStep<T> nextStep, ICancellationToken cancellationToken)
    {
      if (nextStep == null)
      {
        nextStep = new NoopWorkflowStep<T>();
      }

      NextStep = nextStep;
      CancellationToken = cancellationToken ?? throw new ArgumentNullException(nameof(cancellationToken));
    }

    #endregion Constructors

    #region Methods

    public abstract void Process(T value);

    protected virtual ICancellationToken CancellationToken { get; }

    /// <summary>
    /// For a WfTestResultsCaptureFilter step the message reads "Workflow step
    /// WfTestResultsCaptureFilter cancelled."
    /// </summary>
    protected virtual void ThrowCancelledException() => throw new OperationCanceledException("Workflow step " + GetType().Name + " cancelled.");

    protected virtual void ThrowFailedProcessingException(string message) => throw new InvalidOperationException("Workflow step " + GetType().Name
                                                                                                                 + " encountered an error condition and terminated the workflow: " + message);

    #endregion Methods
  }
}
