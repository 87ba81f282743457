/*
 * Hosts the test engine as a microservice: when run, it resolves the engine model from the global
 * container, then holds the service open until cancellation is signalled.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Internal {
    /// <summary>
    /// The implementation of the microservice for the engine.
    /// </summary>
    internal class TestWorkflowEngineMicroservice : Microservice {
        public TestWorkflowEngineMicroservice(IAgentLoggerFactory loggerFactory) : base(loggerFactory) {

        }

        protected override async Task RunServiceAsync(ILifetimeScope globalScope) {
            ICancellationToken cancellationToken = globalScope.Resolve<ICancellationToken>();
            // Resolving here has Autofac construct the engine model before the wait begins.
            ITestEngModel engineInstance = globalScope.Resolve<ITestEngModel>();

            // Blocks this thread synchronously until the token is cancelled, keeping the service
            // running until then.
            cancellationToken.Token.WaitHandle.WaitOne();

            await Task.CompletedTask;
        }
    }
}
