/*
 * Chains workflow elements by links, where typed steps consume a value and point to the next step.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflow
{
    public interface IWorkflowElement
    {
        IWorkflowElement NextElement { get; }
    }
    public interface IWorkflowStep<T> : IWorkflowElement
    {
        void Process(T value);
        IWorkflowStep<T> NextStep { get; }
    }
}
