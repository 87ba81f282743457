/*
 * Holds the lifetime scope it was built with and exposes it as
 * IContainerScopeProvider.GlobalScope.
 */
using System;
using Autofac;

namespace MivoRia.Agent.Foundation.Container
{
    internal class GlobalContainerScopeProvider : IContainerScopeProvider
    {
        public ILifetimeScope GlobalScope
        {
            get;
            private set;
        }

        /// <summary>
        /// Container resolves this with a NamedParameter called globalScope, so renaming this
        /// parameter breaks that resolution.
        /// </summary>
        public GlobalContainerScopeProvider(ILifetimeScope globalScope)
        {
            if (globalScope == null)
                throw new ArgumentNullException(nameof(globalScope));

            GlobalScope = globalScope;
        }
    }
}
