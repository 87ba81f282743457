using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Object.ReflectionExtensions;

namespace MivoRia.Agent.Domain.Entities.Test.Internal
{
    /// <summary>
    /// This object will be registered with Autofac to build all Entity Domain interfaces.
    /// This will allow us to be fully decoupled from the objects and only have to provide our interfaces to consumers at run-time.
    /// </summary>
    internal class TestEntitiesAutoModule : AutoRegisterModule
	{
		// Entity details
		internal static readonly Type EntityInterfaceType = typeof(IBaseTest);
		/// <summary>
		/// Concrete entities are found in this type's assembly and namespace; a model moved to
		/// another namespace is never registered.
		/// </summary>
		internal static readonly Type EntityType          = typeof(BaseTest);

		/// <summary>
		/// Interfaces whose names end with this suffix are not registered, so consumers resolve
		/// only the public interfaces.
		/// </summary>
		internal const string MutableSuffix = "Mutable";

		#region Internal Static Members

		internal static System.Reflection.Assembly EntityAssembly => EntityType.Assembly;

		internal static string EntityInterfaceTypeNamespace => EntityInterfaceType.Namespace;

		internal static string EntityTypeNamespace => EntityType.Namespace;

		#endregion

		/// <summary>
		/// Each entity gets a new instance per resolve, so no two consumers share one mutable
		/// model.
		/// </summary>
		protected override void Load(ContainerBuilder builder)
		{
			IEnumerable<(Type entityType, Type interfaceType)> entityTypeAndInterfaceTypesToRegister = TestEntitiesAutoModule.GetAllEntityTypes();

			// Interface Registrations

			//This section will take the discovery we did, and register the types into our Autofac builder based on interfaces names.
			foreach ((Type entityType, Type interfaceType) entityTypeAndInterfaceTypes in entityTypeAndInterfaceTypesToRegister)
			{
				// An entity implementing several eligible interfaces gets one registration per
				// interface, each giving a new instance.
				builder.RegisterType(entityTypeAndInterfaceTypes.entityType).As(entityTypeAndInterfaceTypes.interfaceType).InstancePerDependency();
			}
		}

		/// <summary>
		/// Keeps only the interfaces a class adds itself: public, in the interface namespace, not
		/// Mutable, and not inherited from a base class. WebBrowserTest, for example, registers as
		/// IWebBrowserTest but not as IWebTest, which WebTest already implements.
		/// </summary>
		internal static IEnumerable<(Type entityType, Type interfaceType)> GetAllEntityTypes()
		{
			// Grab all entities that we know about at startup, and match the entity interfaces to the entity to setup registration.
			IEnumerable<(Type entityType, Type interfaceType)> entityTypeAndInterfaceTypesToRegister = TestEntitiesAutoModule.EntityAssembly
				.AllConcreteClassTypes().Cast<Type>()
				// The non-public types in this Assembly that match the Namespace
				.Where(entityType => entityType.IsNotPublic && entityType.Namespace == TestEntitiesAutoModule.EntityTypeNamespace)
				.Select(entityType => (entityType, baseInterfaceTypes: TestEntitiesAutoModule.GetBaseInterfaceTypes(entityType)))
				.SelectMany(t => t.entityType.GetInterfaces().Cast<Type>(),
					(t, interfaceType) => (t.entityType, t.baseInterfaceTypes, interfaceType))
				.Where(t => t.interfaceType.IsPublic
					&& !t.interfaceType.Name.EndsWith(TestEntitiesAutoModule.MutableSuffix, StringComparison.InvariantCulture)
					&& t.interfaceType.Namespace == TestEntitiesAutoModule.EntityInterfaceTypeNamespace
					&& !t.baseInterfaceTypes.Contains(t.interfaceType))
				.Select(t => (t.entityType, t.interfaceType));

			return entityTypeAndInterfaceTypesToRegister;
		}

		/// <summary>
		/// Walks the whole BaseType chain up to object and collects every interface found;
		/// duplicates may appear and are harmless for Contains.
		/// </summary>
		internal static IEnumerable<Type> GetBaseInterfaceTypes(Type classType)
		{
			List<Type> interfaceTypes = new List<Type>();

			Type baseType = classType.BaseType;
			if (baseType != null)
			{
				IEnumerable<Type> tmpInterfaceTypes = baseType.GetInterfaces();
				if (tmpInterfaceTypes != null)
					interfaceTypes.AddRange(tmpInterfaceTypes);

				tmpInterfaceTypes = TestEntitiesAutoModule.GetBaseInterfaceTypes(baseType);

				interfaceTypes.AddRange(tmpInterfaceTypes);
			}

			return interfaceTypes;
		}
	}
}
