/*
 * Holds the lifetime scope passed at construction and exposes it as GlobalScope; Container
 * supplies the scope each DoLifetime call opened.
 */
using System;
using Autofac;

namespace MivoRia.Hawk.Agent.Foundation.Container
{
	internal class GlobalContainerScopeProvider : IContainerScopeProvider
	{
		public GlobalContainerScopeProvider(ILifetimeScope globalScope)
		{
			if (globalScope == null) throw new ArgumentNullException(nameof(globalScope));
			GlobalScope = globalScope;
		}

		public ILifetimeScope GlobalScope { get; private set; }
	}
}
