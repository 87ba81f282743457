/*
 * Extends a workflow element with a typed next step and a Process method.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    public interface IWorkflowStep<T> : IWorkflowElement
    {
        IWorkflowStep<T> NextStep { get; }
        void Process(T value);
    }
}
