/*
 * Autofac module that registers EngineTool as one shared instance under the IMicroservice service
 * type, so the microservice host can resolve it.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Logging;
using MivoRia.Agent.Services.MicroserviceProcess;

using System;

namespace MivoRia.Agent.Services.Tools.EngTool.Internal
{
    internal class EngineToolAutoModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            RegisterEntities(builder);
        }

        private void RegisterEntities(ContainerBuilder builder)
        {
            // The type array names IMicroservice as the exposed service, and Singleton scope
            // shares one instance.
            builder.RegisterModule(RegisterTypeModule.CreateInstance(typeof(EngineTool), new Type[] { typeof(IMicroservice) }, RegisterTypeModule.InstanceScope.Singleton));
        }
    }
}
