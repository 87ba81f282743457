/*
 * Creates each IPluginLoader inside a lifetime scope tagged "PluginLoader" through the scope
 * manager, and Cleanup passes a loader back to that manager, so each Create should be paired with
 * a Cleanup once the loader is done.
 */
using System;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Monitor.Hosting.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
	internal class PluginLoaderFactory : IPluginLoaderFactory
	{
		private const string PluginLoaderScopeName = "PluginLoader";

		protected ILifetimeScopeManager LifetimeScopeManager { get; }

		public PluginLoaderFactory(ILifetimeScopeManager lifetimeScopeFactory)
		{
			LifetimeScopeManager = lifetimeScopeFactory ?? throw new ArgumentNullException(nameof(lifetimeScopeFactory));
		}

		public IPluginLoader Create()
		{
			return LifetimeScopeManager.Create<IPluginLoader>(PluginLoaderScopeName);
		}

		public void Cleanup(IPluginLoader pluginLoader)
		{
			LifetimeScopeManager.Cleanup(pluginLoader);
		}
	}
}
