/*
 * Runs the engine tool as a microservice: the service body resolves the tool model from the global
 * container scope and awaits its execution, so the service finishes when the model does.
 */
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Tools.EngTool.Library;
using Autofac;
using System;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.Tools.EngTool.Internal;

public class EngineTool : Microservice
{
  protected override async Task RunServiceAsync(ILifetimeScope globalScope)
  {
    globalScope.Resolve<ICancellationToken>();
    var engToolModel = globalScope.Resolve<IEngToolModel>();
    // An exception thrown by ExecuteAsync surfaces through the task this method returns.
    await engToolModel.ExecuteAsync();
    await Task.CompletedTask;
  }
}
