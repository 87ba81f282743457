/*
 * Exposes a lifetime scope, which Container's provider sets to the scope DoLifetime opened.
 */
using Autofac;

namespace MivoRia.Hawk.Agent.Foundation.Container
{
	public interface IContainerScopeProvider
	{
		ILifetimeScope GlobalScope { get; }

	}
}
