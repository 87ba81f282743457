using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Features.AttributeFilters;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Logging;
using MivoRia.Agent.Foundation.Security;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Channels;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.State;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Linux.Sockets;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Windows.NamedPipes;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Interprocess.Linux;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.State;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Support;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Interprocess;
using MivoRia.Agent.Services.Messages.Registration;
using JsonFlatFileDataStore;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Linux;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Factories;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Messaging;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Foundation.Platform;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
	/// <summary>
	/// Autofac module for the worker process: registers transports, messaging, policies, proxy,
	/// state storage and every message handler found in the target assemblies, then publishes the
	/// handler lookup tables as named instances.
	/// </summary>
	internal class MicroserviceAutoModule : AutoRegisterModule
	{
		protected override void Load(ContainerBuilder builder)
		{
			RegisterThirdPartyAbstractions(builder);
			RegisterMicroserviceProcessCoreTypes(builder);
			RegisterDefaultMessagingProvider(builder);

			RegisterControlAndSystemMessagesModules(builder);
			RegisterPolicySynchronizer(builder);
			RegisterProxyTypes(builder);
			RegisterRepositoryTypes(builder);
			
			// Now register the known message handler types:
			var messageTypesTargetAssemblies = MessageHandlerRegistrationUtility.GetMessageTypesTargetQueryAssemblies();
			// Must run before the two table registrations below: it fills
			// _messageTypeToInterfaceTable and _messageTypeIdToTypeTable through ref, and until
			// then both fields hold null.
			RegisterMessageHandlersAndBuildMessageTypeTablesForAssemblies(builder, messageTypesTargetAssemblies);
			// Store the message dispatch tables for lookup access later.
			builder.RegisterInstance(_messageTypeToInterfaceTable).Named<IReadOnlyDictionary<Type, Type>>("MessageTypeToInterfaceTypeTable");
			// Consumers resolve these tables by name, so the strings
			// "MessageTypeToInterfaceTypeTable" and "MessageTypeIdToTypeTable" must match exactly
			// at every resolve site.
			builder.RegisterInstance(_messageTypeIdToTypeTable).Named<IReadOnlyDictionary<string, Type>>("MessageTypeIdToTypeTable");
		}

		static readonly MicroserviceAddress ThisMicroservice = MicroserviceAddress.Self;

		static void RegisterControlAndSystemMessagesModules(ContainerBuilder builder_)										
		{
            // Register the ControlMessagesModule. This module should always be present.
            ControlMessagesModule controlMessagesModule = new ControlMessagesModule();
            builder_.RegisterModule(controlMessagesModule);
		}

		static void RegisterDefaultMessagingProvider(ContainerBuilder builder_)
		{
			// Intermicroservice message transport type registration:
			// Servers and clients:
			builder_.RegisterType<MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Linux.Sockets.SocketServer>().Keyed<ITransportServer>(PlatformType.Linux).InstancePerDependency();
			builder_.RegisterType<MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Linux.Sockets.SocketClient>().Keyed<ITransportClient>(PlatformType.Linux).InstancePerDependency();
			builder_.RegisterType<MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Linux.Sockets.SocketServer>().Keyed<ITransportServer>(PlatformType.Unix).InstancePerDependency();
			builder_.RegisterType<MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Linux.Sockets.SocketClient>().Keyed<ITransportClient>(PlatformType.Unix).InstancePerDependency();
			builder_.RegisterType<MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Windows.NamedPipes.NamedPipeServer>().Keyed<ITransportServer>(PlatformType.Windows).InstancePerDependency();
			builder_.RegisterType<MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Windows.NamedPipes.NamedPipeClient>().Keyed<ITransportClient>(PlatformType.Windows).InstancePerDependency();
			// SameKeyDependency scope lets the provider pick up the transport keyed for the same
			// platform.
			builder_.RegisterModule(RegisterTypeModule.CreateInstance(typeof(TransportMessagingProvider), new[] { typeof(IMessagingProvider) }, RegisterTypeModule.InstanceScope.SameKeyDependency, null, false));

			// Registration of service producer handling in agent microservices to communicate with the main agent microservice.
			// The service producer is the microservice in which this code is running:
            builder_.RegisterModule(RegisterTypeModule.CreateInstance(typeof(TransportMessageChannel), new[] { typeof(IMessageChannel) }, RegisterTypeModule.InstanceScope.SameInstance, "Linux", false));
			// The Linux channel comes from the module registration above with key "Linux"; Unix
			// and Windows get plain keyed registrations, one new channel per dependency.
			// Keyed by name: TransportMessagingProvider.OpenChannel resolves by osInfo.TypeId.ToString().
			builder_.RegisterType<TransportMessageChannel>().Keyed<IMessageChannel>(PlatformType.Unix.ToString()).InstancePerDependency();
			builder_.RegisterType<TransportMessageChannel>().Keyed<IMessageChannel>(PlatformType.Windows.ToString()).InstancePerDependency();
			builder_.RegisterType<TransportObjectFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
		}

		static void RegisterMicroserviceProcessCoreTypes(ContainerBuilder builder_)
		{
            // Microservice process infrastructure module:
            builder_.RegisterModule(RegisterTypeModule.CreateInstance(typeof(MicroserviceApplication), new[] { typeof(IMicroserviceApplication) }, RegisterTypeModule.InstanceScope.LifetimeScope, null, false));
			builder_.RegisterType<MicroserviceController>().As<IMicroserviceController>().AsSelf().InstancePerLifetimeScope();
			builder_.RegisterType<CancellationTokenProvider>().As<ICancellationToken>().AsSelf().InstancePerLifetimeScope();
			builder_.RegisterType<MessageFeatureDispatcher>().As<IMessageReceiver>().WithAttributeFiltering().InstancePerLifetimeScope();
			// Registered by name rather than As<IMessageDispatcher>() so the named decorator below
			// wraps it; resolving the undecorated type directly would skip self-address steering.
			builder_.RegisterType<MessageDispatcher>().Named<IMessageDispatcher>("IMessageDispatcher").InstancePerLifetimeScope();

			// Register a decorator on the message dispatcher whose job is to determine if the self enqueue address is in use,
			// so that self bound messages can be steered to local endpoint receivers.
			// Note: The dispatcher must always be scoped as an interface like IMessageDispatcher rather than an interface that may
			// inherit from it such as IAdvancedMessageDispatcher because the same instance will need to be used, under
			// advanced dispatch operations, using an advanced message dispatcher interface or simple message dispatcher interface.
			builder_.RegisterDecorator<IMessageDispatcher>((ctx, inner) => new SelfMessagingGatewayDecorator(inner, ctx.Resolve<ICancellationToken>(), ctx.Resolve<IMessageReceiver>()), "IMessageDispatcher").InstancePerLifetimeScope();
			builder_.RegisterType<DynamicResponseMessageRouter>().As<IDynamicResponseMessageRouter>().InstancePerLifetimeScope();
			builder_.RegisterType<DynamicResponseMessagingGateway>().As<IDynamicResponseMessagingGateway>().InstancePerLifetimeScope();

			// The derived mapper is the one exposed, so callers get core-server, node and
			// test-monitor settings together.
			builder_.RegisterType<SyntheticNodeConfigurationDataEntityMapper2>().As<ISyntheticNodeConfigurationDataEntityMapper>().InstancePerLifetimeScope();
			builder_.RegisterType<LegacyEncryptionProvider>().As<IEncryptionProvider>().InstancePerLifetimeScope();

			builder_.RegisterModule(RegisterTypeModule.CreateInstance(typeof(TriggerAction), new[] { typeof(ITriggerAction) }, RegisterTypeModule.InstanceScope.SameInstance, null, false));

			builder_.RegisterType<ObjectFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
			builder_.RegisterType<CoreServersUrlFormatter>().As<ICoreServersUrlFormatter>().InstancePerLifetimeScope();

			// ExternallyOwned: the container never disposes shared variables, so whoever resolves
			// one must dispose it.
			builder_.RegisterGeneric(typeof(LinuxSharedVariable<>)).As(typeof(ISharedVariable<>)).ExternallyOwned();
			// The int variant is also registered through the module with SameInstance scope, and
			// this later registration takes precedence for ISharedVariable<int>.
			builder_.RegisterModule(RegisterTypeModule.CreateInstance(typeof(LinuxSharedVariable<int>), new[] { typeof(ISharedVariable<int>) }, RegisterTypeModule.InstanceScope.SameInstance, null, true));
			// One shared-memory API wrapper for the whole container.
			builder_.RegisterType<SharedMemoryApiWrapper>().As<ISharedMemoryApi>().SingleInstance();
		}

		static void RegisterPolicySynchronizer(ContainerBuilder builder_)
		{
			builder_.RegisterModule(RegisterTypeModule.CreateInstance(typeof(CachingPolicySynchronizer), new[] { typeof(IPolicySynchronizer) }, RegisterTypeModule.InstanceScope.SameKeyDependency, null, false));
		}

		static void RegisterProxyTypes(ContainerBuilder builder_)
		{
			builder_.RegisterModule(RegisterTypeModule.CreateInstance(typeof(CommonWebProxy), new[] { typeof(IWebProxyNotifyCredentialChanged) }, RegisterTypeModule.InstanceScope.SameKeyDependency, null, false));
		}

		static void RegisterRepositoryTypes(ContainerBuilder builder_)
		{
			builder_.RegisterModule(RegisterTypeModule.CreateInstance(typeof(JsonFileMicroserviceStateRepository), new[] { typeof(IMicroserviceStateRepository) }, RegisterTypeModule.InstanceScope.SameKeyDependency, null, false));
			// No lifetime is given, so Autofac's default of one instance per dependency applies.
			builder_.RegisterType<JsonFileMicroserviceStateRepositoryCriteria>().As<Interfaces.Storage.IRepositoryCriteria<string>>();
		}

		static void RegisterThirdPartyAbstractions(ContainerBuilder builder_)
		{
			// IO
			builder_.RegisterType<FileSystem>().As<IFileSystem>().InstancePerLifetimeScope();
			// DataStore
			builder_.RegisterType<DataStore>().As<IDataStore>().InstancePerLifetimeScope();
		}

		// Gets the message dispatch tables mapping message type and small message type id to the message handler registration type in
		// Microservice and Interprocess messaging:
		void RegisterMessageHandlersAndBuildMessageTypeTablesForAssemblies(
			ContainerBuilder            builder_,
			IEnumerable<Assembly>       assemblies_
		)
		{
			// Stage 1: Obtain the types of classes implementing the IMessageHandler<> interface:
			var typesFound = MessageHandlerRegistrationUtility.GetAllConcreteClassTypesFromAssemblies(assemblies_);
			// Stage 2: Build the messages and message type->remoted microservice binding registration tables, used also to establish listeners for those messages:
			IEnumerable<MessageHandlerRegistrationUtility.HandlerLookupType> handlerTypes;
			MessageHandlerRegistrationUtility.RegisterMessageHandlersAndBuildMessageTypeTables(
				builder_,
				typesFound, typeof(IMessageHandler<>),                /* The types we want must be classes and implement some variant of IMessageHandler<> */
				ThisMicroservice,
				ref _messageTypeToInterfaceTable,
				ref _messageTypeIdToTypeTable,
				out handlerTypes
			);
			// Register the real handler types to the remaining concrete message handler interfaces.
			foreach (var ht in handlerTypes)
			{
				// Every handler type returned in handlerTypes gets registered against all of its
				// interfaces, one instance per lifetime scope.
				builder_.RegisterType(ht.Type)
					.AsImplementedInterfaces()
					.InstancePerLifetimeScope();
			}
		}

		/// <summary>
		/// Filled only by RegisterMessageHandlersAndBuildMessageTypeTablesForAssemblies; stays null
		/// until Load reaches that call.
		/// </summary>
		IDictionary<Type, Type> _messageTypeToInterfaceTable;
		IDictionary<string, Type> _messageTypeIdToTypeTable;
	}
}
