using Autofac;
using MivoRia.Agent.Foundation.Object;
using MivoRia.Agent.Foundation.Object.ReflectionExtensions;
using MivoRia.Agent.Services.Messages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Registration;
using MivoRia.Agent.Services.MicroserviceProcess.Extensions;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
	/// <summary>
	/// Discovers message handlers and message types across the service's assemblies and builds the
	/// tables that map message types to their interfaces and type ids to types.
	/// </summary>
	internal static class MessageHandlerRegistrationUtility
	{
		private const string MicroserviceLibrarySuffix = ".Library";
		private const string UnitTestLibrarySuffix = ".UnitTests";
		private static readonly string ControlMessagesInterfacesNamespace = typeof( IStopMessage ).Namespace;
		private static readonly Assembly MessagesAssembly = typeof( ControlMessagesModule ).Assembly;
		public static Assembly FindSupportLibraryAssembly()
		{
			// With no entry assembly the name becomes just the suffix, so any file name ending in
			// ".Library" would match.
			string acceptedSupportLibraryName = Assembly.GetEntryAssembly()?.GetName().Name + MicroserviceLibrarySuffix;

			List<Assembly> foundLibraries = ReflectionUtility.GetEntryAssemblyDependentAssemblies()
			  .Select( assembly => new { assembly, baseFileName = Path.GetFileNameWithoutExtension( assembly.Location ) } )
			  .Where( a => a.baseFileName.EndsWith( acceptedSupportLibraryName, StringComparison.InvariantCultureIgnoreCase ) )
			  .Select( a => a.assembly )
			  .ToList();

			// The match is a case-insensitive suffix test on the file name, so two dependent
			// assemblies can both qualify; that is treated as a setup error rather than picking
			// one.
			if( foundLibraries.Count() > 1 ) {
				throw new InvalidOperationException(
					$"INTERNAL ERROR! Multiple assemblies were found that match the expected support library name for this microservice. " +
					$"Expected support library name: {acceptedSupportLibraryName}." +
					$"Matching assemblies: {string.Join( ", ", foundLibraries.Select( a_ => a_.FullName ) )}." );
			}

			// Null when no support library is found, which is allowed: the service may live in the
			// entry assembly itself.
			return foundLibraries.FirstOrDefault();
		}

		public static IEnumerable<Assembly> GetMessageTypesTargetQueryAssemblies()
		{
			List<Assembly> assembliesTargetList = new List<Assembly> {
				typeof(MessageHandlerRegistrationUtility).Assembly, // the microservice app process hosting assembly
                MessagesAssembly, // the assembly containing all of the messages
                Assembly.GetEntryAssembly() // the entry point assembly for this microservice
			};

			Assembly supportLibraryAssembly = FindSupportLibraryAssembly(); // the library assembly which hosts the microservice implementation, if it is built as a separate project.
			if( supportLibraryAssembly != null )
				assembliesTargetList.Add( supportLibraryAssembly );

			// include anything which appears to be a microservice unit test assembly
			FindAndAddUnitTestLibraryAssembly( assembliesTargetList );

			return assembliesTargetList;
		}

		/// <summary>
		/// Calls to this method are removed at compile time unless DEBUG is defined, so release
		/// builds never scan unit test assemblies.
		/// </summary>
		[Conditional( "DEBUG" )]
		public static void FindAndAddUnitTestLibraryAssembly( IList<Assembly> assemblies )
		{
			var foundLibraries = ReflectionUtility.GetEntryAssemblyDependentAssemblies()
				.Select( assembly => new { assembly, baseFileName = Path.GetFileNameWithoutExtension( assembly.Location ) } )
				.Where( a => a.baseFileName.EndsWith( UnitTestLibrarySuffix, StringComparison.InvariantCultureIgnoreCase ) )
				.Select( a => a.assembly );
			// Only the first unit test assembly found is added, even if several match.
			Assembly unitTestAssembly = foundLibraries.FirstOrDefault();
			if( unitTestAssembly != null )
				assemblies.Add( unitTestAssembly );
		}

		public static IEnumerable<Type> GetAllConcreteClassTypesFromAssemblies( IEnumerable<Assembly> assemblies )
		{
			// the query below performs the following steps;
			// 1. for each assembly in the target list, project all non-interface and non-abstract classes from the assembly into a new stream
			// 2. project the inner enumerable of types created in step one to a new stream, selecting the type only
			// 3. flatten (aka project the stream of the projected output of the individual assemblies into a single output stream)
			var allConcreteClassTypes = assemblies.Cast<Assembly>().SelectMany( asm => asm.AllConcreteClassTypes().Cast<Type>(), ( asm, type ) => type );

			return allConcreteClassTypes;
		}

		public class HandlerLookupType
		{
			public Type Type { get; set; }
			public Type InterfaceType { get; set; }
			public Type MessageInterfaceType { get; set; }
		}

		/// <summary>
		/// One result per matching interface, so a class handling several message interfaces yields
		/// several entries. The query is deferred and runs again each time it is enumerated.
		/// </summary>
		public static IEnumerable<HandlerLookupType> GetMessageHandlerTypes( IEnumerable<Type> concreteClassTypes, Type msgHandlerIfaceType )
		{
			// the query syntax below operates as follows;
			// for each type we find in loaded assemblies
			// yield each generic interface it implements whose definition is the message handler interface,
			// together with the message interface type it handles
			var result = from type in concreteClassTypes
						 let typeInfo = type.GetTypeInfo()
						 from interfaceType in typeInfo.ImplementedInterfaces
						 where interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == msgHandlerIfaceType
						 select new HandlerLookupType {
							 // The handler interface is expected to take exactly one generic
							 // argument, the message interface.
							 Type = type, InterfaceType = interfaceType, MessageInterfaceType = interfaceType.GenericTypeArguments[0]
						 };

			return result;
		}

		public class MessageLookupType
		{
			public MessageTypeId TypeId { get; set; }
			public Type MessageType { get; set; }
			public Type InterfaceType { get; set; }
		}

		/// <summary>
		/// A concrete type is kept when it implements any interface that some handler handles; a
		/// type implementing two such interfaces yields two entries. The handler list is searched
		/// once per interface, and it is itself re-queried on each pass if it came from the
		/// deferred query above.
		/// </summary>
		public static IEnumerable<MessageLookupType> GetMessageTypesUsedByMessageHandlers( IEnumerable<Type> concreteClassTypes, IEnumerable<HandlerLookupType> handlerTypes, MicroserviceAddress currentMicroserviceAddress )
		{
			// as above, but with additional filtering. beginning from the the above query, where all message type information is gathered, we are reducing results to
			// only those that are part of the handlerTypes list (we don't worry about components that are just interface implementations, only message handlers)
			var result = from type in concreteClassTypes
						 let typeInfo = type.GetTypeInfo()
						 from interfaceType in typeInfo.ImplementedInterfaces
						 where handlerTypes.Any( ht_ => ht_.MessageInterfaceType == interfaceType )
						 select new MessageLookupType {
							 TypeId = new MessageTypeId( GetMicroserviceAddressFromMessageInterfaceType( interfaceType, currentMicroserviceAddress ), type ), MessageType = type, InterfaceType = interfaceType
						 };

			return result;
		}

		private static MicroserviceAddress GetMicroserviceAddressFromMessageInterfaceType( Type messageInterfaceType, MicroserviceAddress currentMicroserviceAddress )
		{
			// The owner is read from the namespace, which only holds for message interfaces
			// declared in the messages assembly.
			if( messageInterfaceType.Assembly != MessagesAssembly ) {
				throw new ArgumentException( $"INTERNAL ERROR! Interface {messageInterfaceType.FullName} is not " +
				  $"declared in the Messages assembly ({MessagesAssembly.FullName}) as required. The interface, " +
				  $"its concrete implementation class and supporting serializers and registration modules are required to be defined in the Messages assembly under the appropriate namespace segment that that identifies the owning microservice." );
			}

			// Control messages such as stop are owned by whichever service is running, not by a
			// fixed one.
			if( messageInterfaceType.Namespace == ControlMessagesInterfacesNamespace ) {
				// a control message interface, return the current microservice address
				return currentMicroserviceAddress;
			}

			// break the namespace into tokens such that we split across each ".", selecting the last token which tells us the owner of the message, aka the "reply to" microservice
			var microserviceAddress = new MicroserviceAddress( messageInterfaceType.Namespace.Split( '.' ).Last() );
			// For an interface in namespace "A.B.Billing" the owner address is "Billing".
			return microserviceAddress;
		}

		/// <summary>
		/// This method posesses the ability to mutate the source tables provided by reference and
		/// augment those appropriately to account for new messages discovered by this iteration through
		/// reflection.
		/// </summary>
		public static void RegisterMessageHandlersAndBuildMessageTypeTables( ContainerBuilder builder,
		  IEnumerable<Type> allConcreteClassTypes, Type msgHandlerIfaceType,
		  MicroserviceAddress currentMicroserviceAddress, ref IDictionary<Type, Type> messageTypeToInterfaceTable,
		  ref IDictionary<string, Type> messageTypeIdToTypeTable, out IEnumerable<HandlerLookupType> handlerTypes )
		{
			// message handler registration section
			handlerTypes = GetMessageHandlerTypes( allConcreteClassTypes, msgHandlerIfaceType );

			// Enumerated twice below, which runs the query twice.
			IEnumerable<MessageLookupType> microserviceMessageHandlerMessageTypes =
			  GetMessageTypesUsedByMessageHandlers( allConcreteClassTypes, handlerTypes, currentMicroserviceAddress );

			// merge with tables provided by reference from callers.
			messageTypeToInterfaceTable = messageTypeToInterfaceTable.Merge( microserviceMessageHandlerMessageTypes.GroupBy( te_ => te_.MessageType ).ToDictionary(
				g_ => g_.Key,
				g_ => g_.First().InterfaceType ) );

			// The key is the type id's string value, so two message types producing the same id
			// would also throw here.
			messageTypeIdToTypeTable = messageTypeIdToTypeTable.Merge( microserviceMessageHandlerMessageTypes.Select( te_ => new { Id = te_.TypeId.Value, te_.MessageType } ).Distinct().ToDictionary(
				te_ => te_.Id,
				te_ => te_.MessageType ) );
			// end message handler registration section
		}
	}
}
