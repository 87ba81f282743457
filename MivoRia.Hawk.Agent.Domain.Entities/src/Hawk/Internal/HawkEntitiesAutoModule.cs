/*
 * Registers this assembly's internal entity classes and validators with an Autofac container by
 * scanning for them rather than listing them one by one. Load runs the base module's registrations
 * first, then two scans keyed on the namespaces of SyntheticNodeTest and
 * SyntheticNodeTestValidator.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Autofac;

    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators;
    using MivoRia.Hawk.Agent.Foundation.Container;
    using MivoRia.Hawk.Agent.Foundation.Object.ReflectionExtensions;

    internal class HawkEntitiesAutoModule
        : AutoRegisterModule
    {
        /// <summary>
        /// The namespace and assembly of SyntheticNodeTest anchor the entity scan, so moving that
        /// class changes which types get registered.
        /// </summary>
        protected static readonly Type EntityType = typeof(SyntheticNodeTest);
        protected static readonly string EntityTypeNamespace = EntityType.Namespace;
        protected static readonly Assembly SelfAssembly = EntityType.Assembly;

        protected static readonly Type ValidatorType = typeof(SyntheticNodeTestValidator);
        protected static readonly string ValidatorTypeNamespace = ValidatorType.Namespace;

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            RegisterEntityTypes(builder);
            RegisterValidatorTypes(builder);
        }

        /// <summary>
        /// Registers each internal class in the entity namespace once for every interface it
        /// implements, skipping interfaces whose names end in Mutable, with a new instance per
        /// resolve; if two classes share an interface, Autofac resolves the one registered last.
        /// </summary>
        protected void RegisterEntityTypes(ContainerBuilder builder)
        {
            foreach (KeyValuePair<Type, Type> keyValuePair in SelfAssembly.AllConcreteClassTypes()
                .Where(type => type.IsNotPublic && type.Namespace == EntityTypeNamespace)
                .SelectMany(
                    type => type.GetInterfaces(),
                    (type, interfaceType) => new {type, interfaceType})
                .Where(@as => !@as.interfaceType.Name.EndsWith("Mutable"))
                .Select(@as => KeyValuePair.Create(@as.type, @as.interfaceType)))
            {
                builder.RegisterType(keyValuePair.Key).As(keyValuePair.Value).InstancePerDependency();
            }
        }

        protected void RegisterValidatorTypes(ContainerBuilder builder)
        {
            IEnumerable<Type> validatorTypes = SelfAssembly.AllConcreteClassTypes()
                .Where(type => type.IsNotPublic && type.Namespace == ValidatorTypeNamespace);
            // Validators are exposed as all their interfaces and shared within a lifetime scope.
            builder.RegisterTypes(validatorTypes.ToArray())
                .AsImplementedInterfaces().InstancePerLifetimeScope();
        }
    }
}
