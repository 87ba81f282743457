/*
 * Picks the platform transport by resolving IPacProcessorTransport from the Autofac scope keyed by
 * the operating system's TypeId; each OS needs a keyed registration, otherwise Autofac throws on
 * resolution.
 */
using Autofac;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy
{
    public class PacProcessorTransportFactory : IPacProcessorTransportFactory
    {
        protected ILifetimeScope Scope { get; }
        protected IOperatingSystemInfo OsInfo { get; }

        public PacProcessorTransportFactory(ILifetimeScope globalScope,
            IOperatingSystemInfo osInfo)
        {
            Scope = globalScope;
            OsInfo = osInfo;
        }

        public IPacProcessorTransport Create()
        {
            return Scope.ResolveKeyed<IPacProcessorTransport>(OsInfo.TypeId);
        }
    }
}
