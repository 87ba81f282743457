/*
 * Autofac module that registers the engine tool under the IMicroservice service type with
 * singleton scope.
 */
using Autofac;

using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Logging;
using MivoRia.Agent.Services.MicroserviceProcess;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.Tools.EngTool.Internal;

internal class EngineToolAutoModule : AutoRegisterModule
{
  protected override void Load(ContainerBuilder builder)
  {
    this.RegisterEntities(builder);
  }

  private void RegisterEntities(ContainerBuilder builder)
  {
    // The singleton scope means every resolution of the registration returns the same EngineTool
    // instance.
    builder.RegisterModule(RegisterTypeModule.CreateInstance(
      typeof(EngineTool),
      new List<Type>() { typeof(IMicroservice) },
      RegisterTypeModule.InstanceScope.Singleton));
  }
}
