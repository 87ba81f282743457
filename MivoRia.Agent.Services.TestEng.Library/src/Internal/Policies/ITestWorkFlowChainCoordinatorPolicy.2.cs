/*
 * Coordinator settings: a timeout in milliseconds for blocking-collection operations, and an
 * overcommit flag.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    public interface ITestWorkFlowChainCoordinatorPolicy
    {
        int BlockingCollectionOperationTimeoutMSec { get;}
        bool OvercommitEnabled { get; }
    }
}
