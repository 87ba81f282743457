/*
 * Serves as both the client and the server factory, resolving each instance from the global scope;
 * whether each instance is new or shared depends on its container registration.
 */
using Autofac;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.NamedPipes
{
    internal class NamedPipeObjectFactory : INamedPipeClientFactory, INamedPipeServerFactory
    {
        public NamedPipeObjectFactory(ILifetimeScope globalScope)
        {
            Scope = globalScope;
        }

        protected ILifetimeScope Scope { get; }

        INamedPipeClient INamedPipeClientFactory.Create() =>
            Scope.Resolve<INamedPipeClient>();

        INamedPipeServer INamedPipeServerFactory.Create() =>
            Scope.Resolve<INamedPipeServer>();
    }
}
