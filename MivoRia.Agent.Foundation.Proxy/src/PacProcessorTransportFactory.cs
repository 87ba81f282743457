/*
 * Picks the PAC transport for the running platform by resolving it from Autofac, keyed by the
 * operating system's TypeId.
 */
using Autofac;
using MivoRia.Agent.Foundation.Proxy.Interfaces;
using MivoRia.Agent.Foundation.Platform;

namespace MivoRia.Agent.Foundation.Proxy
{
    public interface IPacProcessorTransportFactory
    {
        IPacProcessorTransport Create();
    }

    public class PacProcessorTransportFactory : IPacProcessorTransportFactory
    {
        protected ILifetimeScope Scope { get; }
        protected  IOperatingSystemInfo OsInfo { get; }

        public PacProcessorTransportFactory(ILifetimeScope globalScope, IOperatingSystemInfo osInfo)
        {
            Scope = globalScope;
            OsInfo = osInfo;
        }

        public IPacProcessorTransport Create()
        {
            // Resolves again on each call, and a TypeId with no keyed registration makes Autofac
            // throw.
            return Scope.ResolveKeyed<IPacProcessorTransport>(OsInfo.TypeId);
        }
    }
}
