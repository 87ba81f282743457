/*
 * Internal coordinator that adds a Shutdown call to the workflow-step lookup interface.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows {
    internal interface ITestWorkFlowChainCoordinator3 : MivoRia.Agent.Services.TestEng.Library.Interfaces.ITestWorkFlowChainCoordinator2 {

        void Shutdown();
    }
}
