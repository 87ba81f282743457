/*
 * Adds a lookup to the workflow chain coordinator. TryGetWorkflowStep returns whether the workflow
 * id is known and outputs that id paired with its workflow step.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {

    public interface ITestWorkFlowChainCoordinator2 : ITestWorkFlowChainCoordinator {

        bool TryGetWorkflowStep(string workflowId, out KeyValuePair<string, IWorkflowStep<ITestEnvelope>> workflowPair);
    }
}
