/*
 * Creates transport clients and servers by resolving them from the container scope under the
 * operating system's TypeId value, so the registration for the running platform decides which
 * implementation each Create returns.
 */
using Autofac;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Channels;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels
{
    internal class TransportObjectFactory : ITransportClientFactory, ITransportServerFactory
    {
        protected ILifetimeScope Scope { get; }
        protected IOperatingSystemInfo OsInfo { get; }

        public TransportObjectFactory(ILifetimeScope globalScope, IOperatingSystemInfo osInfo)
        {
            Scope = globalScope;
            OsInfo = osInfo;
        }

        ITransportClient ITransportClientFactory.Create() => Scope.ResolveKeyed<ITransportClient>(OsInfo.TypeId);
        ITransportServer ITransportServerFactory.Create() => Scope.ResolveKeyed<ITransportServer>(OsInfo.TypeId);
    }
}
