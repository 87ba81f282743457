using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    /// <summary>
    /// Provides supporting methods for working with test execution workflows
    /// </summary>
    public interface ITestWorkFlowChainCoordinator
    {
        /// <summary>
        /// Obtains a free workflow to use to process a test execution request. If no workflows are available, this method will wait until one becomes available.
        /// </summary>
        /// <param name="testEnvelope"></param>
        /// <returns>Returns a free workflow context that can be used to process a test, null if error</returns>
        KeyValuePair<string, IWorkflowStep<ITestEnvelope>> ObtainWorkflowForMonitorSet(
            MonitorSetId monitorSet, ITestEnvelope testEnvelope);

        /// <summary>
        /// Releases the passed in test workflow so that it can be reused
        /// </summary>
        /// <param name="workflowId">Identifies the workflow to release</param>
        /// <param name="testEnvelope"></param>
        void ReleaseWorkflowForMonitorSet(string workflowId, ITestEnvelope testEnvelope);
    }

    /// <summary>
    /// Extends ITestWorkFlowChainCoordinator with additional support so that TestEngModel can explicitly obtain the designated workflow to be used.
    /// Note that if TryGetWorkflow returns true, the workflow is already obtained so you do not need to call ObtainWorkflowForMonitorSet();
    /// </summary>
    public interface ITestWorkFlowChainCoordinator2 : ITestWorkFlowChainCoordinator
    {
        /// <summary>
        /// Finds a workflow by its id. When this returns true the workflow is already obtained, so
        /// ObtainWorkflowForMonitorSet must not be called as well, or a second slot is taken.
        /// </summary>
        bool TryGetWorkflowStep(string workflowId, out KeyValuePair<string, IWorkflowStep<ITestEnvelope>> workflowPair);
    }
}
