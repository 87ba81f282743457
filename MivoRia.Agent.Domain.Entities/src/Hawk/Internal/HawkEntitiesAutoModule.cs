/*
 * Registers classes from the assembly that holds SyntheticNodeTest into an Autofac container. Load
 * runs the base module's loading, then entity registration, then validator registration. Both
 * scans keep only top-level non-public classes from AllConcreteClassTypes whose namespace equals
 * an anchor type's namespace; entities and validators differ in which interfaces they are exposed
 * as and in instance lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Autofac;

using MivoRia.Agent.Domain.Entities.Hawk.Models;
using MivoRia.Agent.Domain.Entities.Hawk.Validators;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Object;
using MivoRia.Agent.Foundation.Object.ReflectionExtensions;

namespace MivoRia.Agent.Domain.Entities.Hawk.Internal
{
    internal class HawkEntitiesAutoModule : AutoRegisterModule
    {
        /// <summary>
        /// The scanned assembly and both namespaces come from these anchor types, so moving either
        /// type changes what gets registered.
        /// </summary>
        protected static readonly Type EntityType = typeof(SyntheticNodeTest);
        protected static readonly string EntityTypeNamespace = EntityType.Namespace;
        protected static readonly Assembly SelfAssembly = EntityType.Assembly;

        protected static readonly Type ValidatorType = typeof(Validator);
        protected static readonly string ValidatorTypeNamespace = ValidatorType.Namespace;


        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            RegisterEntityTypes(builder);
            RegisterValidatorTypes(builder);
        }

        protected void RegisterEntityTypes(ContainerBuilder builder)
        {
            // Each class is paired with every interface it implements except names ending in
            // "Mutable"; a class implementing IFoo and IFooMutable resolves only as IFoo.
            var types =
                SelfAssembly.AllConcreteClassTypes()
                    .Where(type => type.IsNotPublic && type.Namespace == EntityTypeNamespace)
                    .SelectMany(type => type.GetInterfaces(),
                                (type, interfaceType) => new { type, interfaceType })
                    .Where(@as => !@as.interfaceType.Name.EndsWith("Mutable"))
                    .Select(@as => KeyValuePair.Create(@as.type, @as.interfaceType));

            foreach (var typePair in types)
            {
                // Per dependency, every resolve builds a new entity.
                builder.RegisterType(typePair.Key)
                       .As(typePair.Value)
                       .InstancePerDependency();
            }
        }

        protected void RegisterValidatorTypes(ContainerBuilder builder)
        {
            var validatorTypes =
                SelfAssembly.AllConcreteClassTypes()
                    .Where(type => type.IsNotPublic && type.Namespace == ValidatorTypeNamespace);

            // One validator instance is shared per lifetime scope and exposed under all its
            // interfaces, with no "Mutable" filtering.
            builder.RegisterTypes(validatorTypes.ToArray())
                   .AsImplementedInterfaces()
                   .InstancePerLifetimeScope();
        }
    }
}
