using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using System;

namespace MivoRia.Agent.Services.Workflow.Library.Workflows
{
    /// <summary>
    /// A filter step passes a value to the next step only when it is not cancelled and IsAllowed
    /// accepts it; otherwise it throws, so later steps never see it.
    /// </summary>
    public abstract class AbstractFilterWorkflowStep<T> : AbstractWorkflowStep<T>
    {
        public AbstractFilterWorkflowStep(IWorkflowStep<T> nextStep, MivoRia.Agent.Services.MicroserviceProcess.ICancellationToken cancellationToken)
            : base(nextStep, cancellationToken)
        {
        }

        public override void Process(T value)
        {
            // A null value is rejected before the cancellation check, so it throws
            // ArgumentNullException even when cancellation was requested.
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // The processing of value is carried out after evaluating the return value of IsAllowed(), only if NOT cancelled.
            if (!CancellationToken.Token.IsCancellationRequested)
            {
                // A rejected value ends the whole chain with InvalidOperationException rather than
                // being silently dropped.
                if (IsAllowed(value))
                    NextStep.Process(value);
                else
                    ThrowFailedProcessingException("filter step does not allow processing to continue since IsAllowed returned false.");
            }
            else
            {
                // Cancel further processing through the workflow.
                ThrowCancelledException();
            }
        }

        // Override this method to control the result of the filter step so as to allow processing to continue.
        protected abstract bool IsAllowed(T value);
    }
}
