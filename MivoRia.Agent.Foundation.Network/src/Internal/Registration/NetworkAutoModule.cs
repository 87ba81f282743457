using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Network.Interfaces;

namespace MivoRia.Agent.Foundation.Network.Internal.Registration;

/// <summary>
/// Autofac IOC registration module.
/// </summary>
internal class NetworkAutoModule : AutoRegisterModule
{
     /// <summary>
     /// Binds APIs to implementation classes.
     /// </summary>
     /// <param name="builder">Autofac container builder</param>
     protected override void Load(ContainerBuilder builder)
     {
          // One wrapper per lifetime scope; the MAC is not cached, since the property re-reads the
          // adapters on each access.
          builder.RegisterType<NetworkUtilityWrapper>().As<INetworkUtility>().InstancePerLifetimeScope();
     }
}
