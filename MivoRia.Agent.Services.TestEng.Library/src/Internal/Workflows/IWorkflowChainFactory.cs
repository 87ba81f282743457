/*
 * Builds a workflow step over test envelopes for the given workflow name.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows {
    internal interface IWorkflowChainFactory {

        IWorkflowStep<ITestEnvelope> Create(string workflowName);
    }
}
