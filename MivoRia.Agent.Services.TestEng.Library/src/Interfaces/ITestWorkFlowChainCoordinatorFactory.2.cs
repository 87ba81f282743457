using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    /// <summary>
    /// Factory interface for creating ITestWorkFlowChainCoordinator instances.
    /// </summary>
    internal interface ITestWorkFlowChainCoordinatorFactory
    {
        /// <summary>
        /// Creates a new ITestWorkFlowChainCoordinator instance with the specified parameters.
        /// </summary>
        /// <param name="capacityManager">The capacity manager to use for monitor set processing.</param>
        /// <param name="workflowName">The name identifier for this workflow set.</param>
        /// <param name="useCapacityManagement">Whether to enable capacity management.</param>
        /// <returns>A new ITestWorkFlowChainCoordinator instance.</returns>
        ITestWorkFlowChainCoordinator3 Create(ICapacityManager capacityManager, string workflowName, bool useCapacityManagement);
    }
}
