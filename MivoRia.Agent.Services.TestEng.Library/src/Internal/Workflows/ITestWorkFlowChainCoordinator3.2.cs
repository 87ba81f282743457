/*
 * Declares two internal contracts: a chain coordinator that adds a shutdown call to
 * ITestWorkFlowChainCoordinator2, and a factory that builds a workflow step over test envelopes
 * from a workflow name.
 */
using MivoRia.Agent.Domain.ValueTypes;
using MivoRia.Agent.Services.Configurator.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.Scheduler.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.Workflow;
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

interface ITestWorkFlowChainCoordinator3 : ITestWorkFlowChainCoordinator2
{
    /// <summary>
    /// Returns nothing, so callers get no result or completion value from it.
    /// </summary>
    void Shutdown();
}

interface IWorkflowChainFactory
{
    IWorkflowStep<ITestEnvelope> Create(string workflowName);
}
