/*
 * Declares a link in a singly linked chain of workflow elements.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    public interface IWorkflowElement
    {
        IWorkflowElement NextElement { get; }
    }
}
