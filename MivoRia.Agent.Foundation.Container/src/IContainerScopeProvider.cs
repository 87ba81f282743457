/*
 * Gives read-only access to the lifetime scope treated as global.
 */
using Autofac;

namespace MivoRia.Agent.Foundation.Container
{
    public interface IContainerScopeProvider
    {
        ILifetimeScope GlobalScope
        {
            get;
        }
    }
}
