/*
 * Results-processing capacity of TestEng, held in a byte, so it can be at most 255.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface ITestResultsWorkflowPolicy
    {
        [PolicyDescription("The maximum capacity of TestEng, when comes to results processing")]
        byte WorkflowsCount { get; }
    }
}
