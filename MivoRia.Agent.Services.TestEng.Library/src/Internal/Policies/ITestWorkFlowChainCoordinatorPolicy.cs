/*
 * Two settings for the workflow chain coordinator: a blocking-collection timeout in milliseconds
 * and an overcommit switch.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies {
    public interface ITestWorkFlowChainCoordinatorPolicy {

        int BlockingCollectionOperationTimeoutMSec { get; }

        bool OvercommitEnabled { get; }
    }
}
