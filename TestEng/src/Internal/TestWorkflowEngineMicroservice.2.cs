/*
 * Hosts the test workflow engine as a microservice, resolving its cancellation token and model
 * from the global scope, then staying alive until cancellation is signaled.
 */
using System.Threading.Tasks;
using Autofac;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Internal;

internal class TestWorkflowEngineMicroservice : Microservice
{
    protected override async Task RunServiceAsync(ILifetimeScope globalScope)
    {
        var cancellationToken = globalScope.Resolve<ICancellationToken>();
        var testEngModel = globalScope.Resolve<ITestEngModel>();

        while (true)
        {
            // Blocks the calling thread until cancellation is requested.
            var cancelSignal = cancellationToken.Token.WaitHandle.WaitOne();
            break;
        }

        await Task.CompletedTask;
    }
}
