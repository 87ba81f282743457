/*
 * Creates an internal coordinator for a named workflow from a capacity manager and a flag that
 * turns capacity management on or off.
 */
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {
    internal interface ITestWorkFlowChainCoordinatorFactory {

        ITestWorkFlowChainCoordinator3 Create(ICapacityManager capacityManager, string workflowName, bool useCapacityManagement);
    }
}
