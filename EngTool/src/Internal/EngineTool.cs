/*
 * Runs the tool as a hosted microservice: when the host starts the service, it resolves the engine
 * model from the global container scope and awaits its ExecuteAsync, so the run ends when that
 * call does.
 */
using Autofac;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Tools.EngTool.Library;

using System;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.Tools.EngTool.Internal
{
    public class EngineTool : Microservice
    {
        public EngineTool(IAgentLoggerFactory loggerFactory)
            : base(loggerFactory)
        { }

        protected override async Task RunServiceAsync(ILifetimeScope globalScope)
        {
            var processtoken = globalScope.Resolve<ICancellationToken>();
            var runner = globalScope.Resolve<IEngToolModel>();
            // An exception from ExecuteAsync propagates out of RunServiceAsync to the Microservice
            // base.
            await runner.ExecuteAsync();
            await Task.CompletedTask;
        }
    }
}
