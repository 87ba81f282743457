/*
 * Registers the DNS resolver types with Autofac: the lookup client and factory are shared within
 * each lifetime scope, while resolvers are not.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Monitor.Hosting.DnsResolver.Factories;
using MivoRia.Agent.Monitor.Hosting.DnsResolver.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.DnsResolver.Internal
{
    internal class DnsResolverAutoModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // No lifetime is set, so Autofac's default gives each resolution, and so each
            // ResolverFactory.Create call, a new ResolverWrapper.
            builder.RegisterType<ResolverWrapper>().As<IResolver>();
            builder.RegisterType<LookupClient>().As<ILookupClient>().InstancePerLifetimeScope();
            builder.RegisterType<ResolverFactory>().As<IResolverFactory>().InstancePerLifetimeScope();
        }
    }
}
