/*
 * Builds one Autofac container and runs caller work inside short-lived child scopes of it. The
 * container combines three sources of registrations: internal types, every AutoRegisterModule
 * subclass found in DLLs beside this assembly, and the JSON configuration files. Initialize checks
 * the single-file argument, and the private constructor checks every path again before building.
 * Each DoLifetime call opens a scope and resolves IContainerScopeProvider with that scope as its
 * globalScope. It then runs the callback and disposes the scope.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Configuration;
using Microsoft.Extensions.Configuration;


namespace MivoRia.Hawk.Agent.Foundation.Container
{
	public sealed class Container
	{
		public static Container Initialize(string appConfigJsonFile)
		{
			ValidateConfigFileArgument(appConfigJsonFile, nameof(appConfigJsonFile));

			return Initialize(new string[] { appConfigJsonFile });
		}

		public static Container Initialize(string[] appConfigJsonFiles)
		{
			return new Container(appConfigJsonFiles);
		}

		public void DoLifetime(Action<ILifetimeScope> fnScopeOperations)
		{
			if (fnScopeOperations == null) throw new ArgumentNullException(nameof(fnScopeOperations));
			
			// Each call gets its own scope, so instances resolved per scope are not shared between
			// calls.
			ILifetimeScope scope = _container.BeginLifetimeScope();
			// Because the provider is registered per lifetime scope, this first resolve caches an
			// instance bound to this scope, and later resolves inside the callback reuse it
			// without passing the parameter.
			scope.Resolve<IContainerScopeProvider>(new NamedParameter("globalScope", scope));
			using (scope)
			{
				fnScopeOperations(scope);
			}
		}

		public T DoLifetime<T>(Func<ILifetimeScope, T> fnScopeOperations)
		{
			if (fnScopeOperations == null) throw new ArgumentNullException(nameof(fnScopeOperations));

			ILifetimeScope scope = _container.BeginLifetimeScope();
			scope.Resolve<IContainerScopeProvider>(new NamedParameter("globalScope", scope));
			// The result is returned before disposal, so anything it holds that was resolved from
			// this scope is already disposed when the caller receives it.
			using (scope)
			{
				return fnScopeOperations(scope);
			}
		}

		private Container(string[] appConfigJsonFiles)
		{
			ValidateConstructorArguments(appConfigJsonFiles);

			ContainerBuilder builder = new ContainerBuilder();

			// Internal types are registered first; Autofac's last registration wins by default, so
			// modules or JSON config registered later can replace the default provider.
			RegisterInternalTypes(builder);
			RegisterAutoRegisterModules(builder);
			LoadConfigFilesAndRegisterTypes(builder, appConfigJsonFiles);

			_container = builder.Build();
		}

		private void RegisterAutoRegisterModules(ContainerBuilder builder)
		{
			// Scans the folder containing this assembly's file for *.dll files.
			foreach (Assembly modAssy in GetAssembliesInAssemblyDirectory(GetType().GetTypeInfo().Assembly))
			{
				builder.RegisterAssemblyModules<AutoRegisterModule>(modAssy);
			}
		}

		private static IEnumerable<Assembly> GetAssembliesInAssemblyDirectory(Assembly assy)
		{
			// Files are loaded by base name rather than path, and the sequence is lazy, so loading
			// happens as the caller's foreach enumerates it.
			return Directory
				.EnumerateFiles(Path.GetDirectoryName(assy.Location), "*.dll")
				.Select(moduleFileName => new { moduleFileName, baseFileName = Path.GetFileNameWithoutExtension(moduleFileName) })
				.Select(r => new { r, moduleAssy = SafeLoadAssembly(r.baseFileName) })
				.Where(r => r.moduleAssy != null)
				.Select(r => r.moduleAssy)
				;
		}

		private static Assembly SafeLoadAssembly(string assyBaseName)
		{
			Assembly assy = null;
			try
			{
				// Any failure, such as a native DLL or a name mismatch, yields null, which the
				// query filters out.
				assy = Assembly.Load(new AssemblyName(assyBaseName));
			}
			catch { }
			return assy;
		}

		private static void LoadConfigFilesAndRegisterTypes(ContainerBuilder builder, string[] appConfigJsonFiles)
		{
			IConfigurationRoot config;

			try
			{
				ConfigurationBuilder configBuilder = new ConfigurationBuilder();
				foreach (string appConfigJsonFile in appConfigJsonFiles)
				{
					// Files are required, and keys in later files override earlier ones.
					configBuilder.AddJsonFile(appConfigJsonFile);
				}

				config = configBuilder.Build();
			}
			catch (Exception ex)
			{
				// A missing file or malformed JSON surfaces as a FormatException that wraps the
				// original error.
				throw new FormatException("format of one or more JSON configuration files is invalid", ex);
			}

			var module = new ConfigurationModule(config);
			builder.RegisterModule(module);
		}

		private static void RegisterInternalTypes(ContainerBuilder builder)
		{
			builder.RegisterType<GlobalContainerScopeProvider>()
				.As<IContainerScopeProvider>()
				.InstancePerLifetimeScope();
		}

		private static void ValidateConstructorArguments(string[] appConfigJsonFiles)
		{
			if (appConfigJsonFiles == null) throw new ArgumentNullException(nameof(appConfigJsonFiles));
			// An empty array is rejected, so at least one configuration file is always loaded.
			if (appConfigJsonFiles.Length == 0) throw new ArgumentException("array of JSON configuration files cannot be empty", nameof(appConfigJsonFiles));

			for (int i = 0; i < appConfigJsonFiles.Length; ++i)
			{
				// Names the bad entry, for example "appConfigJsonFiles[2]", in the thrown
				// exception.
				ValidateConfigFileArgument(appConfigJsonFiles[i], $"{nameof(appConfigJsonFiles)}[{i}]");
			}
		}

		private static void ValidateConfigFileArgument(string configFile, string argName)
		{
			if (configFile == null) throw new ArgumentNullException(argName);
			if (string.IsNullOrWhiteSpace(configFile)) throw new ArgumentException("JSON configuration filename cannot be empty or whitespace string", argName);
			// Relative paths are checked against the current working directory.
			if (!File.Exists(configFile)) throw new FileNotFoundException($"{argName}: JSON configuration file does not exist - " + $"\"{configFile}\"");
		}

		/// <summary>
		/// Built once in the constructor and shared by every DoLifetime call.
		/// </summary>
		private IContainer _container;
	}
}
