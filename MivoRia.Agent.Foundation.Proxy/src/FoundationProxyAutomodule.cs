/*
 * Registers the PAC processor pieces with Autofac. Each transport is keyed by platform type so the
 * factory can pick one for the running system: Windows maps to the named pipe transport, and Linux
 * and Docker both map to the Unix socket transport. Transports and the factory live once per
 * lifetime scope. NodeJsPacProcessor is exposed as IPacProcessor with a new instance for each
 * dependency.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Logging;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Proxy.Internal;
using MivoRia.Agent.Foundation.Proxy.Internal.Linux;
using MivoRia.Agent.Foundation.Proxy.Internal.Windows;
using MivoRia.Agent.Foundation.Proxy.Interfaces;
using System;
using MivoRia.Agent.Foundation.Platform;

namespace MivoRia.Agent.Foundation.Proxy
{
    internal class FoundationProxyAutomodule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            RegisterProxyTypes(builder);
        }

        private static void RegisterProxyTypes(ContainerBuilder builder)
        {
            builder.RegisterType<PacProcessorNamedPipeTransport>()
                .Keyed<IPacProcessorTransport>(PlatformType.Windows).InstancePerLifetimeScope();
            builder.RegisterType<PacProcessorSocketTransport>()
                .Keyed<IPacProcessorTransport>(PlatformType.Linux).InstancePerLifetimeScope();
            // Docker needs its own key even though it uses the same socket type, because the
            // factory resolves by exact key and Autofac throws when a key has no registration.
            builder.RegisterType<PacProcessorSocketTransport>()
                .Keyed<IPacProcessorTransport>(PlatformType.Docker).InstancePerLifetimeScope();
            builder.RegisterType<PacProcessorTransportFactory>()
                .AsImplementedInterfaces().InstancePerLifetimeScope();

            // Because it is per dependency, each consumer gets its own processor, and each
            // processor asks the factory for a transport in its constructor.
            builder.RegisterModule(RegisterTypeModule.CreateInstance(typeof(NodeJsPacProcessor),
                new Type[] { typeof(IPacProcessor) }, RegisterTypeModule.InstanceScope.InstancePerDependency, null, false));
        }
    }
}
