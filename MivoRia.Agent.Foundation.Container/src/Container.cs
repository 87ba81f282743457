using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autofac;
using Autofac.Configuration;
using Module = Autofac.Module;
using Microsoft.Extensions.Configuration;
using MivoRia.Agent.Foundation.Object;

namespace MivoRia.Agent.Foundation.Container
{
    /// <summary>
    /// Manages a dependency injection container.
    /// </summary>
    /// <remarks>
    /// Manages a dependency injection container, initialising the container based on JSON configuration
    /// files, automatic registration for <see cref="AutoRegisterModule" />s and manual registration of
    /// modules.
    /// </remarks>
    public sealed class Container
    {
        /// <summary>
        /// Creates an initialised instance of the type, based on a JSON configuration file.
        /// </summary>
        /// <param name="appConfigJsonFile"></param>
        /// <returns>an initialised instance of the type</returns>
        public static Container Initialize(string appConfigJsonFile)
        {
            // Validates here so a bad single file is reported under its own argument name rather
            // than as element zero of an array.
            ValidateConfigFileArgument(appConfigJsonFile, "appConfigJsonFile");

            return Initialize(new string[]
            {
                appConfigJsonFile
            });
        }

        /// <summary>
        /// Creates an initialised instance of the type, based on JSON configuration files.
        /// </summary>
        /// <param name="appConfigJsonFiles"></param>
        /// <returns>an initialised instance of the type</returns>
        public static Container Initialize(string[] appConfigJsonFiles)
        {
            return new Container(appConfigJsonFiles);
        }

        /// <summary>
        /// Creates an initialised instance of the type, registering the specified Autofac module.
        /// </summary>
        /// <param name="configModule"></param>
        /// <returns>an initialised instance of the type</returns>
        public static Container Initialize(Module configModule)
        {
            ValidateConfigModuleArgument(configModule, "configModule");

            return new Container(new Module[]
            {
                configModule
            });
        }

        /// <summary>
        /// Creates an initialised instance of the type, registering the specified Autofac modules.
        /// </summary>
        /// <param name="configModules"></param>
        /// <returns>an initialised instance of the type</returns>
        public static Container Initialize(IEnumerable<Module> configModules)
        {
            return new Container(configModules);
        }

        /// <summary>
        /// Manage a lifetime scope with container.
        /// </summary>
        /// <param name="fnScopeOperations">
        /// A delegate representing the operations to be performed within the lifetime scope.
        /// </param>
        public void DoLifetime(Action<ILifetimeScope> fnScopeOperations)
        {
            if (fnScopeOperations == null)
                throw new ArgumentNullException(nameof(fnScopeOperations));

            // The scope is tagged with the global name so registrations matching that tag resolve
            // within it.
            using (var scope = _container.BeginLifetimeScope(_GlobalScopeName))
            {
                // Resolving the provider here binds it to this scope, since the provider is per
                // lifetime scope and receives the scope itself as "globalScope". The result is not
                // used directly; resolving it is enough.
                var containerScopeProvider = scope.Resolve<IContainerScopeProvider>(
                    new NamedParameter("globalScope", scope));

                // The scope is disposed after the delegate returns or throws, so nothing resolved
                // in it should be kept beyond this call.
                fnScopeOperations(scope);
            }
        }

        /// <summary>
        /// Manage a lifetime scope with container and return a result.
        /// </summary>
        /// <param name="fnScopeOperations">
        /// A delegate representing the operations (and a return value) to be performed within the lifetime 
        /// scope.
        /// </param>
        /// <returns>the result of f</returns>
        public T DoLifetime<T>(Func<ILifetimeScope, T> fnScopeOperations)
        {
            if (fnScopeOperations == null)
                throw new ArgumentNullException(nameof(fnScopeOperations));

            // Stays at the default if the delegate throws; the exception propagates and this value
            // is never returned.
            T retVal = default(T);

            using (var scope = _container.BeginLifetimeScope(_GlobalScopeName))
            {
                var containerScopeProvider = scope.Resolve<IContainerScopeProvider>(
                    new NamedParameter("globalScope", scope));

                retVal = fnScopeOperations(scope);
            }

            return retVal;
        }

        private Container(string[] appConfigJsonFiles)
        {
            ValidateConstructorArguments(appConfigJsonFiles);

            // Internal types and auto register modules are registered before configuration, so
            // later registrations of the same service from configuration take precedence.
            var builder = CreateContainerBuilderAndRegisterAutomaticTypes();

            LoadConfigFilesAndRegisterTypes(builder, appConfigJsonFiles);

            _container = builder.Build();
        }

        private Container(IEnumerable<Module> configModules)
        {
            ValidateConstructorArguments(configModules);

            var builder = CreateContainerBuilderAndRegisterAutomaticTypes();

            // Supplied modules are registered after the automatic ones, so they override the same
            // service when resolved singly.
            RegisterModules(builder, configModules);

            _container = builder.Build();
        }

        private static void ValidateConfigFileArgument(string configFile, string argName)
        {
            if (configFile == null)
                throw new ArgumentNullException(argName);

            // Null is checked first so it surfaces as ArgumentNullException rather than
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(configFile))
                throw new ArgumentException("JSON configuration filename cannot be empty or whitespace string", 
                    argName);

            // Existence is checked up front, but the file may still change before it is read.
            if (!File.Exists(configFile))
                throw new FileNotFoundException($"{argName}: JSON configuration file does not exist - " +
                    $"\"{configFile}\"");
        }

        private static void ValidateConfigModuleArgument(Module configModule, string argName)
        {
            if (configModule == null)
                throw new ArgumentNullException(argName);
        }

        private ContainerBuilder CreateContainerBuilderAndRegisterAutomaticTypes()
        {
            var builder = new ContainerBuilder();

            RegisterInternalTypes(builder);

            RegisterAutoRegisterModules(builder);

            return builder;
        }

        private void LoadConfigFilesAndRegisterTypes(ContainerBuilder builder, string[] appConfigJsonFiles)
        {
            IConfigurationRoot aConfig;

            try
            {
                var aConfigBuilder = new ConfigurationBuilder();

                foreach (var aFile in appConfigJsonFiles)
                    aConfigBuilder = (ConfigurationBuilder)aConfigBuilder.AddJsonFile(aFile);

                aConfig = aConfigBuilder.Build();
            }
            catch (Exception aEx)
            {
                // Any failure while reading or parsing is wrapped as FormatException, including
                // I/O errors, so callers see one exception type.
                throw new FormatException("format of one or more JSON configuration files is invalid", aEx);
            }

            var aConfigModule = new ConfigurationModule(aConfig);

            builder.RegisterModule(aConfigModule);
        }

        private void RegisterAutoRegisterModules(ContainerBuilder builder)
        {
            // Scans every dependency of the entry assembly, so shared projects' modules register
            // without being named here.
            var dependentAssemblies = ReflectionUtility.GetEntryAssemblyDependentAssemblies();

            foreach (var dependentAssembly in dependentAssemblies)
            {
                builder.RegisterAssemblyModules<AutoRegisterModule>(dependentAssembly);
            }
        }

        private void RegisterInternalTypes(ContainerBuilder builder)
        {
            builder.RegisterType<GlobalContainerScopeProvider>()
                .As<IContainerScopeProvider>()
                .InstancePerLifetimeScope();
        }

        private void RegisterModules(ContainerBuilder builder, IEnumerable<Module> configModules)
        {
            foreach (var aModule in configModules)
            {
                builder.RegisterModule(aModule);
            }
        }

        private void ValidateConstructorArguments(string[] appConfigJsonFiles)
        {
            if (appConfigJsonFiles == null)
                throw new ArgumentNullException(nameof(appConfigJsonFiles));

            if (appConfigJsonFiles.Length == 0)
                throw new ArgumentException("array of JSON configuration files cannot be empty",
                    nameof(appConfigJsonFiles));

            for (var aFileIndex = 0; aFileIndex < appConfigJsonFiles.Length; ++aFileIndex)
            {
                var aFile = appConfigJsonFiles[aFileIndex];
                // The argument name carries the index, for example "appConfigJsonFiles[2]", to
                // point at the failing entry.
                ValidateConfigFileArgument(aFile, $"{nameof(appConfigJsonFiles)}[{aFileIndex}]");
            }
        }

        private void ValidateConstructorArguments(IEnumerable<Module> configModules)
        {
            if (configModules == null)
                throw new ArgumentNullException(nameof(configModules));

            int aModuleCounter = 0;

            foreach (var aModule in configModules)
            {
                // The counter is raised after use, so the first module is reported as
                // "configModules[0]".
                ValidateConfigModuleArgument(aModule, $"{nameof(configModules)}[{aModuleCounter++}]");
            }
        }

        private IContainer _container;

        private const string _GlobalScopeName = "GlobalScope";
    }
}
