#nullable enable
#define IF_SELF_MSG_CLIENT_HAS_TRANSPORT_THEN_NO_MSG_DISP_ASSUMPTION

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using Autofac;

using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Logging;
using MivoRia.Agent.Foundation.Object;
using MivoRia.Agent.Foundation.Policy;

using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Messaging;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
	/// <summary>
	/// Registered implementations can be overriden here, override modules are loaded after the container has been created.
	/// Modules are loaded in the order they're added.
	/// This also registers common services which do not depend on the container.
	/// </summary>

	#pragma warning disable IDE0060
	internal class TxEngOverrideModule : Module
	#pragma warning restore IDE0060
		{
		private static readonly MicroserviceAddress ThisMicroservice = MicroserviceAddress.Self;

		private static readonly Type PolicyType               = typeof( Policy                );
		private static readonly Type SystemPolicyType         = typeof( ISystemPolicy         );
		private static readonly Type PolicyDictionaryType     = typeof( IPolicyDictionary     );

		 private IDictionary<Type, Type>?   _messageTypeToInterfaceTable;
		 private IDictionary<string, Type>? _messageTypeIdToTypeTable   ;
		
		public  TxEngOverrideModule()
		 {}

		protected override void Load( ContainerBuilder builder )
		{
			RegisterTxEngCoreTypes( builder );
			RegisterDefaultMessagingProvider( builder ); // MUST be after RegisterTxEngCoreTypes
			
			IEnumerable<Assembly> messageTypesTargetQueryAssemblies = MessageHandlerRegistrationUtility.GetMessageTypesTargetQueryAssemblies();
			RegisterMessageHandlersAndBuildMessageTypeTablesForAssemblies( builder, messageTypesTargetQueryAssemblies );

			RegisterRequiredPoliciesAsGlobalSingleton( builder );

			builder.RegisterInstance( _messageTypeToInterfaceTable! ).Named<IReadOnlyDictionary<Type   , Type>>( "MessageTypeToInterfaceTypeTable" );
			builder.RegisterInstance( _messageTypeIdToTypeTable!    ).Named<IReadOnlyDictionary<string , Type>>( "MessageTypeIdToTypeTable"    );
		 }

		//
		// Private methods
		//
		private static void RegisterDefaultMessagingProvider( ContainerBuilder builder )
		{
			builder.RegisterModule( RegisterTypeModule.CreateInstance( typeof(TransportMessagingProvider)
			                                                         , new Type[] { typeof( IMessagingProvider ) }
			                                                         , RegisterTypeModule.InstanceScope.SingleInstance
			                                                         )
			                      );
		 }

		private void RegisterTxEngCoreTypes( ContainerBuilder builder )
		{
			builder.RegisterType<CancellationTokenProvider>().As<ICancellationToken>().AsSelf().SingleInstance();

			#if IF_SELF_MSG_CLIENT_HAS_TRANSPORT_THEN_NO_MSG_DISP_ASSUMPTION
			builder.RegisterType<MessageDispatcher>().Named<IMessageDispatcher               >( "IMessageDispatcher" ).SingleInstance();
			builder.RegisterDecorator<IMessageDispatcher>( ( ctx_, inner_ ) => new SelfMessagingGatewayDecorator( inner_, ctx_.Resolve<ICancellationToken>(), ctx_.Resolve<IMessageReceiver>() )
			                                              , "IMessageDispatcher" 
			                                             ).SingleInstance();
			#endif
		}

		private void RegisterMessageHandlersAndBuildMessageTypeTablesForAssemblies( ContainerBuilder builder, IEnumerable<Assembly> assemblies )
		{
			IEnumerable<Type> allConcreteClasses = MessageHandlerRegistrationUtility.GetAllConcreteClassTypesFromAssemblies( assemblies );

			MessageHandlerRegistrationUtility.RegisterMessageHandlersAndBuildMessageTypeTables( builder
			                                                                                  , allConcreteClasses
			                                                                                  , typeof(IMessageHandler<>)
			                                                                                  , ThisMicroservice
			                                                                                  , ref _messageTypeToInterfaceTable!
			                                                                                  , ref _messageTypeIdToTypeTable!
			                                                                                  , out IEnumerable<MessageHandlerRegistrationUtility.HandlerLookupType> handlerLookupTypes
			                                                                                  );

			foreach ( MessageHandlerRegistrationUtility.HandlerLookupType handlerLookupType in handlerLookupTypes )
			{
				builder.RegisterType( handlerLookupType.Type /* message handler class */ )
				       .AsImplementedInterfaces()
				       .SingleInstance();
			 }
		}

		private void RegisterRequiredPoliciesAsGlobalSingleton( ContainerBuilder builder )
		{
			builder.RegisterType<ProxyConfigPolicy>().AsImplementedInterfaces().SingleInstance();

			RegisterAllPolicyTypesAsSingletons( builder );
		}

		private void RegisterAllPolicyTypesAsSingletons( ContainerBuilder builder )
		{
			#region Scan and register all policy classes

			IEnumerable<Assembly> candiateAssemblies = ReflectionUtility.GetEntryAssemblyDependentAssemblies()
			                                                            .Prepend( Assembly.GetEntryAssembly()! );
				 
			try
			 { 
				foreach ( var availableAssembly in candiateAssemblies.Where( a => a != null ) )
				 {
				    IEnumerable<Type> policyClassTypes = availableAssembly.GetTypes()
				                                                          .Where( t =>    t.IsClass 
				                                                                       && !t.IsAbstract     //  Exclude abstract base classes
				                                                                       && (   t.BaseType == PolicyType
				                                                                           || SystemPolicyType    .IsAssignableFrom( t )
				                                                                           || PolicyDictionaryType.IsAssignableFrom( t )
				                                                                          )
				                                                                 );
				 
				 	 foreach ( var policyClassType in policyClassTypes )
				 	 {
					      builder.RegisterType( policyClassType )
					             .AsImplementedInterfaces()
					             .SingleInstance();
				     }
				  }

			  } 
			 catch ( ReflectionTypeLoadException rtlex )
			 {
			    var loaderExceptions = rtlex.LoaderExceptions?.Where( static e => e != null ) ?? Enumerable.Empty<Exception>();
			    var exSummary        = loaderExceptions.Select( static e => "- " + e!.GetType().Name + ": " + e.Message );
			 
			    string detailedMsg = $"INTERNAL INTEGRITY FAILURE! Failed to load types while registering policy types. " +
			                         $"Assembly: {rtlex.Source ?? "Unknown"}{Environment.NewLine}Loader Exceptions:{Environment.NewLine}{string.Join( Environment.NewLine, exSummary )}";
			  
			    throw new InvalidOperationException( detailedMsg, rtlex ); // NOTE: Throw on true unrecoverable failure in catch
			 }
			 catch ( Exception e )
			 {
			    throw new InvalidOperationException( "INTERNAL INTEGRITY FAILURE! Failed to register policy types.", e ); 
			 }
			 
			#endregion
		}
	 }



}
