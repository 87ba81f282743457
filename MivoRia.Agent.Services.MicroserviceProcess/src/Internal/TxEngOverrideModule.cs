using Autofac;
using MivoRia.Agent.Foundation.Logging;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
    /// <summary>
    /// Supplementary <see cref="Autofac.Module"/> that is used to register the core TX engine types beyond
    /// those that registration by package discovery finds. Some types need additonal handling or are
    /// classified as part of the core operation of the agent and not as part of a specific package.
    /// </summary>
    internal class TxEngOverrideModule : Autofac.Module
    {
        /// <summary>
        /// Passed to handler registration as the address of this process.
        /// </summary>
        private static readonly MicroserviceAddress ThisMicroservice = MicroserviceAddress.Self;
        private static readonly Type PolicyType = typeof(Foundation.Policy.Policy);
        private static readonly Type SystemPolicyType = typeof(ISystemPolicy);
        private static readonly Type PolicyDictionaryType = typeof(IPolicyDictionary);
        /// <summary>
        /// Filled through the ref arguments during Load and null until then.
        /// </summary>
        private IDictionary<Type, Type> _messageTypeToInterfaceTable;
        private IDictionary<string, Type> _messageTypeIdToTypeTable;

        /// <summary>
        /// Initializes an instance of the <see cref="TxEngOverrideModule"/> class.
        /// </summary>
        public TxEngOverrideModule()
        {
        }   // end constructor ()

        /// <inheritdoc/>
        protected override void Load(Autofac.ContainerBuilder builder)
        {
            // The tables registered at the end of Load are filled by the handler scan, so that
            // scan must run before they are registered.
            RegisterTxEngCoreTypes(builder);
            RegisterDefaultMessagingProvider(builder);

            IEnumerable<Assembly> assemblies = MessageHandlerRegistrationUtility.GetMessageTypesTargetQueryAssemblies();
            RegisterMessageHandlersAndBuildMessageTypeTablesForAssemblies(builder, assemblies);
            RegisterRequiredPoliciesAsGlobalSingleton(builder);

            // These registrations must stay after the handler scan: before it, the tables are
            // still null.
            builder.RegisterInstance(_messageTypeToInterfaceTable).Named<IReadOnlyDictionary<Type, Type>>("MessageTypeToInterfaceTypeTable");
            builder.RegisterInstance(_messageTypeIdToTypeTable).Named<IReadOnlyDictionary<string, Type>>("MessageTypeIdToTypeTable");
        }   // end method Load ()

        private static void RegisterDefaultMessagingProvider(ContainerBuilder builder)
        {
            var providerRegModule = (Autofac.Core.IModule)RegisterTypeModule.CreateInstance(typeof(TransportMessagingProvider), new Type[] { typeof(IMessagingProvider) }, RegisterTypeModule.InstanceScope.SingleInstance, null, false);
            builder.RegisterModule(providerRegModule);
        }   // end method RegisterDefaultMessagingProvider ()

        private void RegisterTxEngCoreTypes(ContainerBuilder builder)
        {
            // Manual type registrations with support for type dependency injection
            builder.RegisterType<CancellationTokenProvider>().As<ICancellationToken>().AsSelf().SingleInstance();

            // Override MessageDispatcher type registration with our own provider which injects messaging gateway specializations
            builder.RegisterType<MessageDispatcher>().Named<IMessageDispatcher>(nameof(IMessageDispatcher)).SingleInstance();
            // The decorator applies only to the registration named above, so the two names must
            // match. Resolving IMessageDispatcher then yields the decorator around one shared
            // MessageDispatcher.
            builder.RegisterDecorator<IMessageDispatcher>((ctx_, inner_) => new SelfMessagingGatewayDecorator(inner_, ctx_.Resolve<ICancellationToken>(), ctx_.Resolve<IMessageReceiver>()), nameof(IMessageDispatcher)).SingleInstance();
        }   // end method RegisterTxEngCoreTypes ()

        private void RegisterMessageHandlersAndBuildMessageTypeTablesForAssemblies(ContainerBuilder builder, IEnumerable<Assembly> assemblies)
        {
            IEnumerable<Type> allClassTypes = MessageHandlerRegistrationUtility.GetAllConcreteClassTypesFromAssemblies(assemblies);
            MessageHandlerRegistrationUtility.RegisterMessageHandlersAndBuildMessageTypeTables(builder, allClassTypes, typeof(IMessageHandler<>), ThisMicroservice, ref _messageTypeToInterfaceTable, ref _messageTypeIdToTypeTable, out IEnumerable<MessageHandlerRegistrationUtility.HandlerLookupType> handlerLookupTypes);

            foreach (MessageHandlerRegistrationUtility.HandlerLookupType handlerType in handlerLookupTypes)
            {
                // Each handler type becomes one singleton exposed under every interface it
                // implements.
                builder.RegisterType(handlerType.Type).AsImplementedInterfaces().SingleInstance();
            }   // end foreach
        }   // end method RegisterMessageHandlersAndBuildMessageTypeTablesForAssemblies ()

        private void RegisterRequiredPoliciesAsGlobalSingleton(ContainerBuilder builder)
        {
            // The proxy policy is registered explicitly, in addition to the assembly scan below.
            builder.RegisterType<Proxy.ProxyConfigPolicy>().AsImplementedInterfaces().SingleInstance();
            RegisterAllPolicyTypesAsSingletons(builder);
        }   // end method RegisterRequiredPoliciesAsGlobalSingleton ()

        private void RegisterAllPolicyTypesAsSingletons(ContainerBuilder builder)
        {
            // The entry assembly is scanned first. GetEntryAssembly can return null in some hosts,
            // and the filter below drops that entry.
            var enumeratedAssemblies = Foundation.Object.ReflectionUtility.GetEntryAssemblyDependentAssemblies().Prepend(Assembly.GetEntryAssembly());

            try
            {
                foreach (Assembly assembly in enumeratedAssemblies.Where(a => a != null))
                {
                    // The base-type test matches only direct subclasses of Policy. Deeper
                    // descendants qualify only through ISystemPolicy or IPolicyDictionary.
                    var types = assembly.GetTypes().Where(t => t.IsClass == true
                        && t.IsAbstract == false
                        && (t.BaseType == PolicyType || SystemPolicyType.IsAssignableFrom(t) || PolicyDictionaryType.IsAssignableFrom(t))
                    );
                    foreach (Type p in types)
                    {
                        // A policy made for the name its caller passes (each plug-in's TestMonitorPolicy) is
                        // built per request; one shared instance would hand the first name's policy to all.
                        if (p.GetConstructors().Any(c => c.GetParameters().Any(a => a.ParameterType == typeof(string) && !a.IsOptional)))
                            builder.RegisterType(p).AsImplementedInterfaces();
                        else
                            builder.RegisterType(p).AsImplementedInterfaces().SingleInstance();
                    }   // end foreach
                }   // end foreach
            }   // end try

            catch (ReflectionTypeLoadException ex)
            {
                // LoaderExceptions can be null or hold null entries; both reduce to an empty list
                // so the message still builds.
                var loaderExceptions = ex.LoaderExceptions?.Where(e => e != null) ?? Enumerable.Empty<Exception>();
                IEnumerable<string> loaderMessages = loaderExceptions.Select(e => $"- {e.GetType().Name}: {e.Message}");
                string concatenatedMessages = string.Join(Environment.NewLine, loaderMessages);
                string fullMessage = $"INTERNAL INTEGRITY FAILURE! Failed to load types while registering policy types. " +
                    $"Assembly: {ex.Source ?? "Unknown"}" + Environment.NewLine +
                    $"Loader Exceptions:{Environment.NewLine}{concatenatedMessages}";

                throw new InvalidOperationException(fullMessage, ex);
            }   // end catch ReflectionTypeLoadException

            catch (Exception ex)
            {
                // Any other failure is wrapped as well, so a failed policy scan surfaces as
                // InvalidOperationException.
                throw new InvalidOperationException("INTERNAL INTEGRITY FAILURE! Failed to register policy types.", ex);
            }   // end catch Exception

        }   // end method RegisterAllPolicyTypesAsSingletons ()
    }   // end class TxEngOverrideModule ()
}   // end namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
