/*
 * Loads a plugin assembly into its own AssemblyLoadContext and finds its managed and native
 * dependencies through an AssemblyDependencyResolver built from the plugin's path. Because Load
 * returns null, managed requests fall back to the default context first, and only names it can't
 * find reach OnResolving. LoadPlugin must run before any dependency lookup, since it creates the
 * resolver that OnResolving and LoadUnmanagedDll read, and each call replaces it. Dispose detaches
 * the Resolving handler added in the constructor.
 */
using System;
using MivoRia.Agent.Foundation.String;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using MivoRia.Agent.Monitor.Hosting.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
	internal class PluginLoader : AssemblyLoadContext, IPluginLoader
	{
		private AssemblyDependencyResolver _resolver;

		protected IPluginLoaderPolicy Policy { get; }

		public PluginLoader(IPluginLoaderPolicy policy)
		{
			Policy = policy ?? throw new ArgumentNullException(nameof(policy));
			Resolving += OnResolving;
		}

		/// <summary>
		/// Loads the plugin assembly
		/// </summary>
		/// <param name="pluginFilePath">The full path and file name of the assembly to load</param>
		public Assembly LoadPlugin(string pluginFilePath)
		{
			try
			{
				_resolver = new AssemblyDependencyResolver(pluginFilePath);
				return LoadFromAssemblyPath(pluginFilePath);

			}
			catch (InvalidOperationException)
			{
				// The resolver constructor reports failure with InvalidOperationException; these
				// checks turn the likely causes into argument or file errors, and any other cause
				// yields null.
				if (pluginFilePath.IsEmptyOrWhiteSpace())
					throw new ArgumentException("Plugin path " + pluginFilePath + " can't be empty.");
				if (!Path.IsPathFullyQualified(pluginFilePath))
					throw new ArgumentException("Plugin path " + pluginFilePath + " must be a fully qualified path");
				if (!File.Exists(pluginFilePath))
					throw new FileNotFoundException(pluginFilePath + " couldn't be found");
				return null;
			}
		}

		public virtual void Dispose()
		{
			Resolving -= OnResolving;
		}

		protected override Assembly? Load(AssemblyName assemblyName)
		{
			return null;
		}

		protected override IntPtr LoadUnmanagedDll(String unmanagedDllName)
		{
			string libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);

			if (libraryPath != null)
			{
				return LoadUnmanagedDllFromPath(libraryPath);
			}

			// Returning IntPtr.Zero lets the runtime fall back to its usual native library
			// probing.
			return IntPtr.Zero;
		}

		protected virtual Assembly? OnResolving(AssemblyLoadContext sender, AssemblyName assemblyName)
		{
			string assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
			if (assemblyPath != null)
			{
				return sender.LoadFromAssemblyPath(assemblyPath);
			}

			return null;
		}
	}
}
