using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {

    /// <summary>
    /// This interface is for the business logic component of the TestEng microservice responsible for obtaining and releasing the "chains" of workflows that cover all the work to be performed to submit a test for execution and process its results.
    /// </summary>
    public interface ITestWorkFlowChainCoordinator {

        /// <summary>
        /// Returns the workflow for executing the specified test monitor set.  A workflow that is obtained should be returned when done with it.
        /// </summary>
        KeyValuePair<string, IWorkflowStep<ITestEnvelope>> ObtainWorkflowForMonitorSet(MonitorSetId monitorSet, ITestEnvelope testEnvelope);

        /// <summary>
        /// This releases the workflow back to its workflow pool for the specified monitor set.
        /// </summary>
        void ReleaseWorkflowForMonitorSet(string workflowId, ITestEnvelope testEnvelope);
    }
}
