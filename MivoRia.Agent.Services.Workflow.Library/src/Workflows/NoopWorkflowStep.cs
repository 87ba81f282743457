/*
 * A terminal workflow step: Process ignores the value, and NextStep is never assigned, so it stays
 * null and nothing follows.
 */
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.Workflow.Library.Workflows
{
    public class NoopWorkflowStep<T>: IWorkflowStep<T>
    {
        public IWorkflowStep<T> NextStep { get; private set; }
        public IWorkflowElement NextElement => NextStep;
        public void Process(T value)
        {
            // nothing to do - its all noop.

        }
    }
}
