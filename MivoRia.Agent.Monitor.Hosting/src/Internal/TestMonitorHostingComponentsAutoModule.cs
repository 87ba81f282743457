/*
 * Autofac module that fills the container for monitor hosting. Load first runs the base module and
 * then a fixed series of steps: result entities, WebDriver commands and entities found by
 * reflection, WebDriver JSON converters, support types, providers and the plugin loader. Lifetimes
 * differ by service. Some services are single instances, some are per lifetime scope, and some use
 * Autofac's default of a new instance on every resolve. Reflection scans match namespaces exactly,
 * using three static anchor namespaces taken from known types.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Object.ReflectionExtensions;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Dns;
using MivoRia.Agent.Monitor.Hosting.DataTypes;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Hosting.Net;
using MivoRia.Agent.Monitor.Hosting.Support;
using MivoRia.Agent.Monitor.Hosting.Timing;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RegisterTypeModule = MivoRia.Agent.Foundation.Logging.RegisterTypeModule;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
    internal class TestMonitorHostingComponentsAutoModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The base registrations come first. For a service registered both in the base and
            // here, the registrations below are added later, and Autofac resolves a service to its
            // last registration by default.
            base.Load(builder);

            RegisterEntities(builder);

            RegisterWebDriverCommandsAndEntities(builder);
            RegisterWebDriverJsonConverters(builder);

            RegisterSupportTypes(builder);
            RegisterProviderTypes(builder);
            RegisterNetCoreTypes(builder);
        }

        private void RegisterEntities(ContainerBuilder builder)
        {
            // Each result entity uses a lambda that acts as a copy constructor. Resolving with no
            // parameters gives an empty serializable entity. Passing a TypedParameter of the
            // interface type wraps that value instead. For example, resolving IMetricItem with
            // TypedParameter(typeof(IMetricItem), existing) yields new
            // SerializableMetricItem(existing). If the typed value is null, the result is an empty
            // item.
            builder.Register((IComponentContext c_, IEnumerable<Autofac.Core.Parameter> p_) =>
            {
                var mi_ = p_.Any() ? p_.TypedAs<IMetricItem>() : null;
                return mi_ == null ? new SerializableMetricItem() : new SerializableMetricItem(mi_);
            }).As<IMetricItem>();

            builder.Register((IComponentContext c_, IEnumerable<Autofac.Core.Parameter> p_) =>
            {
                var mtr_ = p_.Any() ? p_.TypedAs<IMonitorTestResults>() : null;
                // The copying constructor also needs a factory from the same component context, so
                // nested step results are built as serializable entities as well.
                return mtr_ == null ? new SerializableMonitorTestResults() : new SerializableMonitorTestResults(c_.Resolve<IStepResultsFactory>(), mtr_);
            }).As<IMonitorTestResults>();

            builder.Register((IComponentContext c_, IEnumerable<Autofac.Core.Parameter> p_) =>
            {
                var pr_ = p_.Any() ? p_.TypedAs<IPageResult>() : null;
                return pr_ == null ? new SerializablePageResult() : new SerializablePageResult(pr_);
            }).As<IPageResult>();

            builder.Register((IComponentContext c_, IEnumerable<Autofac.Core.Parameter> p_) =>
            {
                var sr_ = p_.Any() ? p_.TypedAs<IStepResults>() : null;
                // Step results need two factories when copying, one for metric items and one for
                // page results. Both are resolved from the current context.
                return sr_ == null ? new SerializableStepResults() : new SerializableStepResults(c_.Resolve<IMetricItemFactory>(), c_.Resolve<IPageResultFactory>(), sr_);
            }).As<IStepResults>();

            builder.Register((IComponentContext c_, IEnumerable<Autofac.Core.Parameter> p_) =>
            {
                var trs_ = p_.Any() ? p_.TypedAs<ITestResults>() : null;
                return trs_ == null ? new SerializableTestResults() : new SerializableTestResults(c_.Resolve<IMonitorTestResultsFactory>(), trs_);
            }).As<ITestResults>();

            // No lifetime is given, so each resolve creates a new TestMonitorInfo.
            builder.RegisterType<TestMonitorInfo>().As<ITestMonitorInfo>();

            // Registered under every interface ObjectFactory implements, with one shared instance
            // per lifetime scope.
            builder.RegisterType<ObjectFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();

            // One factory for the whole container.
            builder.RegisterType<ScopedDataCacheEntryFactory>().As<IScopedDataCacheEntryFactory>().SingleInstance();
        }

        private void RegisterNetCoreTypes(ContainerBuilder builder)
        {
            // NetCore PluginLoader
            builder.RegisterModule(RegisterTypeModule.CreateInstance(typeof(PluginLoader),
                                                                     new Type[] { typeof(IPluginLoader) },
                                                                     RegisterTypeModule.InstanceScope.InvocationInstance));

            // Hookup factory to produce NetCore PluginLoaders...
            builder.RegisterType<PluginLoaderFactory>().As<IPluginLoaderFactory>().SingleInstance();
        }

        private void RegisterProviderTypes(ContainerBuilder builder)
        {
            builder.RegisterType<LoggerServices>().As<ILoggerServices>().InstancePerLifetimeScope();

            // NetCore subsystem...
            builder.RegisterModule(RegisterTypeModule.CreateInstance(typeof(LogAdapter),
                                                                     new Type[] { typeof(ILog) },
                                                                     RegisterTypeModule.InstanceScope.InvocationInstance));

            // The network providers are scoped per lifetime scope, so all consumers inside one
            // scope share the same DNS, HTTP, socket and packet-capture providers.
            builder.RegisterType<CommonPacProvider>().As<IPacServicesProvider>().InstancePerLifetimeScope();

            builder.RegisterType<HostControlEvents>().As<IHostControlEvents>().InstancePerLifetimeScope();
            builder.RegisterType<FxDnsProvider>().As<IDnsResolverProvider>().InstancePerLifetimeScope();
            builder.RegisterType<FxHttpProvider>().As<IHttpServicesProvider>().InstancePerLifetimeScope();
            builder.RegisterType<FxSocketProvider>().As<ISocketServicesProvider>().InstancePerLifetimeScope();
            builder.RegisterType<NullPcapProvider>().As<IPcapServicesProvider>().InstancePerLifetimeScope();

            // One timing provider serves the whole container.
            builder.RegisterType<StopWatchTimingProvider>().As<ITimingProvider>().SingleInstance();
        }

        private void RegisterSupportTypes(ContainerBuilder builder)
        {
            // Register host context...
            builder.RegisterType<HostContext>()
                   .As<ITestMonitorHostContext>()
                   .WithParameter(new TypedParameter(typeof(IExecutionEnvironment), null))
                   .WithParameter(new TypedParameter(typeof(IDictionary<string, string>), null))
                   .WithParameter(new TypedParameter(typeof(IMetricsPublisher), null));

            // Director...
            builder.RegisterModule(RegisterTypeModule.CreateInstance(typeof(TestMonitorsDirector),
                                                                     new Type[] { typeof(ITestMonitorsDirector) },
                                                                     RegisterTypeModule.InstanceScope.RegistrationInstance));

            // Enumerator...
            builder.RegisterModule(RegisterTypeModule.CreateInstance(typeof(TestMonitorsEnumerator),
                                                                     new Type[] { typeof(ITestMonitorCollection) },
                                                                     RegisterTypeModule.InstanceScope.RegistrationInstance));

            // Low-level support classes...
            builder.RegisterType<StringProcessor>().As<IStringProcessor>().InstancePerLifetimeScope();

            // The cache provider uses the RegistrationInstance option, while each cache entry uses
            // InvocationInstance.
            builder.RegisterModule(RegisterTypeModule.CreateInstance(typeof(DataFileCacheEntry),
                                                                     new Type[] { typeof(IDataCacheEntry) },
                                                                     RegisterTypeModule.InstanceScope.InvocationInstance));

            builder.RegisterModule(RegisterTypeModule.CreateInstance(typeof(DataFileCacheProvider),
                                                                     new Type[] { typeof(IDataCacheProvider) },
                                                                     RegisterTypeModule.InstanceScope.RegistrationInstance));
        }

        private void RegisterWebDriverCommandsAndEntities(ContainerBuilder builder)
        {
            // Only concrete classes from this assembly are considered. The list is scanned twice:
            // once for commands and once for entities.
            var allTypes = Assembly.GetExecutingAssembly().AllConcreteClassTypes();

            // A type counts as a command only if it sits exactly in WebDriverCommand's namespace
            // and carries CommandMappingAttribute. Sub-namespaces are not matched.
            var namedComponents = from type in allTypes
                                  let attr = type.GetCustomAttribute<CommandMappingAttribute>()
                                  where type.Namespace == WebDriverCommandNamespace
                                     && attr != null
                                  select (type, attr);

            foreach (var named in namedComponents)
            {
                // The name joins the HTTP method and the path. For example, Method "POST" with
                // CommandPath "/session" gives "POST:/session". Callers must build the same string
                // to resolve a command.
                var key = $"{named.attr.Method}:{named.attr.CommandPath}";
                // Item1 is the type in the tuple. If two commands map to the same key, Autofac's
                // last registration for that name wins.
                builder.RegisterType(named.Item1).Named<IWebDriverCommand>(key);
            }

            var entityTypes = from type in allTypes
                              where type.Namespace == WebDriverEntityNamespace
                              select type;

            // Every concrete class in the entity namespace is registered under all of its
            // interfaces, with a new instance on each resolve.
            foreach (var type in entityTypes)
            {
                builder.RegisterType(type).AsImplementedInterfaces();
            }

            // These types are registered by hand with explicit services and lifetimes.
            // NetworkUtilityWrapper and the serializer are per lifetime scope.
            builder.RegisterType<Capabilities.ProxySettings>().As<IProxySettings>();
            builder.RegisterType<NetworkUtilityWrapper>().As<INetworkUtility>().InstancePerLifetimeScope();
            builder.RegisterType<Capabilities.TestMonitorCapabilities>().As<ITestMonitorCapabilities>();
            builder.RegisterType<WebDriver.Serializers.WebDriverEntityJsonSerializer>().As<IWebDriverEntitySerializer>().InstancePerLifetimeScope();

            builder.RegisterType<WebDriverMivoriaMonitorOptions>().As<IWebDriverMivoriaMonitorOptions>();
        }

        private void RegisterWebDriverJsonConverters(ContainerBuilder builder)
        {
            // Only non-public concrete classes in the converter namespace qualify.
            // Type.IsNotPublic is false for nested types, so nested converters are skipped.
            var converterTypes = from cvtrType in Assembly.GetExecutingAssembly().AllConcreteClassTypes().Cast<Type>()
                                 where cvtrType.IsNotPublic &&
                                        cvtrType.Namespace == WebDriverConverterNamespace
                                 select cvtrType;

            foreach (var converterType in converterTypes)
            {
                // Every converter is registered as JsonConverter. A consumer that asks Autofac for
                // a collection of JsonConverter, such as WebDriverEntityJsonSerializer, receives
                // all of them from its scope.
                builder.RegisterType(converterType).As<JsonConverter>().InstancePerLifetimeScope();
            }
        }
        /// <summary>
        /// These namespaces come from anchor types, so the scans follow those types if they move.
        /// The ! asserts that the types have a namespace.
        /// </summary>
        private static readonly string WebDriverCommandNamespace = typeof(WebDriverCommand).Namespace!;
        private static readonly string WebDriverConverterNamespace = typeof(WebDriver.Serializers.Converters.WebDriverEntityJsonConverter<,>).Namespace!;
        private static readonly string WebDriverEntityNamespace = typeof(WebDriverCapabilities).Namespace!;
    }
}
