/*
 * Base class for a step in a singly linked workflow chain: Process handles a value and may pass it
 * on to NextStep. A missing next step is replaced by a NoopWorkflowStep, so subclasses can call
 * NextStep.Process without a null check and the chain ends there.
 */
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using System;

namespace MivoRia.Agent.Services.Workflow.Library.Workflows
{
    public abstract class AbstractWorkflowStep<T> : IWorkflowStep<T>
    {
        public AbstractWorkflowStep(IWorkflowStep<T> nextStep, ICancellationToken cancellationToken)
        {
            if (nextStep == null)
            {
                // Where there is no real next step, a no operation step is used as a placeholder.
                nextStep = new NoopWorkflowStep<T>();
            }
            NextStep = nextStep;
            // The cancellation token is required; subclasses read it to stop processing early.
            CancellationToken = cancellationToken ?? throw new ArgumentNullException(nameof(cancellationToken));
        }

        public abstract void Process(T value);

        public virtual IWorkflowStep<T> NextStep { get; private set; }

        public virtual IWorkflowElement NextElement => NextStep;

        protected virtual ICancellationToken CancellationToken { get; }

        /// <summary>
        /// Both helpers put the concrete step's runtime type name into the exception message.
        /// </summary>
        protected virtual void ThrowCancelledException() =>
            throw new OperationCanceledException("Workflow step " + GetType().Name + " cancelled.");

        protected virtual void ThrowFailedProcessingException(string message) =>
            throw new InvalidOperationException("Workflow step " + GetType().Name + " encountered an error condition and terminated the workflow: " + message);
    }
}
