/*
 * Registers policy and policy-converter classes in an Autofac container, found by reflection
 * across the assemblies that ReflectionUtility.GetEntryAssemblyDependentAssemblies returns. A
 * policy class must derive directly from Policy and must not be SystemPolicy. It must also
 * implement an interface named "I" plus its own name and declare a non-public nested type called
 * Default. Converters are non-public, concrete, non-generic-definition classes that implement
 * IPolicyConverter. PolicyConverterFactory is also registered as IPolicyConverterFactory. Every
 * registration is resolved through its interfaces, with one instance per lifetime scope.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Object;
using MivoRia.Agent.Foundation.Policy.Interfaces;

namespace MivoRia.Agent.Foundation.Policy.Internal
{
    internal class PolicyDiscoveryAndRegistrationAutoModule : AutoRegisterModule
    {
        private static readonly Type PolicyConverterInterfaceType = typeof(IPolicyConverter);
        private static readonly Type PolicyType = typeof(Policy);
        private static readonly Type SystemPolicyType = typeof(SystemPolicy);
        /// <summary>
        /// The name of the nested type that a class must declare to count as a policy.
        /// </summary>
        private const string PolicyDefaultNestedClassName = "Default";

        protected override void Load(ContainerBuilder builder)
        {
            DiscoverAndRegisterPolicyClasses(builder);
            DiscoverAndRegisterPolicyConverterClasses(builder);
        }

        private void DiscoverAndRegisterPolicyClasses(ContainerBuilder builder)
        {
            // Scans every type in every listed assembly; the assembly in each tuple is not used
            // after this step.
            var canonicalPolicyClasses = ReflectionUtility.GetEntryAssemblyDependentAssemblies()
                                                          .Cast<Assembly>()
                                                          .SelectMany(asm => asm.GetTypes().Cast<Type>(),
                                                                       (asm, type) => (assembly: asm,
                                                                                        type))
                                                          .Where(e => IsACanonicalPolicyClass(e.type))
                                                          .Select(e => e.type)
                                                          ;
            foreach (var policyImpl in canonicalPolicyClasses)
            {
                // Registered only under its interfaces, so resolving the concrete type directly
                // does not go through this registration.
                builder.RegisterType(policyImpl)
                       .AsImplementedInterfaces()
                       .InstancePerLifetimeScope()
                       ;
            }
        }

        private void DiscoverAndRegisterPolicyConverterClasses(ContainerBuilder builder)
        {
            _ = builder.RegisterType<PolicyConverterFactory>()
                       .As<IPolicyConverterFactory>()
                       .InstancePerLifetimeScope();

            // Type.IsNotPublic is true only for top-level non-public types, so nested converter
            // classes are never picked up.
            var policyConverterTypes = ReflectionUtility.GetEntryAssemblyDependentAssemblies().SelectMany(asm => asm.GetTypes()).Where
            (
                p =>  PolicyConverterInterfaceType.IsAssignableFrom(p) &&
                      p.IsClass &&
                      p.IsNotPublic &&
                      !p.IsAbstract &&
                      !p.IsGenericTypeDefinition
            );

            foreach (var t in policyConverterTypes)
            {
                _ = builder.RegisterType(t)
                       .AsImplementedInterfaces()
                       .InstancePerLifetimeScope();
            }
        }
        /// <summary>
        /// Returns true only when every one of the policy-class tests passes; any failed test
        /// leaves the result false.
        /// </summary>
        private bool IsACanonicalPolicyClass(Type type)
        {
            bool result = false;

            if (!type.IsClass)
            {
                // ... no-op
            }
            else if (type != SystemPolicyType && type.BaseType == PolicyType)
            {
                // For a class FooPolicy, this requires some interface named exactly IFooPolicy.
                // Only the short name is compared, so the interface's namespace does not matter.
                var policyInterfaceName = "I" + type.Name;

                var implementsValidPolicyInterface = type.GetInterfaces()
                                                         .Any(ifaceType_ => ifaceType_.Name == policyInterfaceName);

                if (!implementsValidPolicyInterface)
                {
                    // ... no-op
                }
                else
                {
                    // DeclaredOnly means a Default type inherited from a base class does not
                    // count; it must be declared on this class.
                    var defaultNestedClassType = type.GetNestedType
                    (
                        PolicyDefaultNestedClassName,
                        BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.NonPublic
                    );

                    if (defaultNestedClassType == null)
                    {
                        // ... no-op
                    }
                    else
                    {
                        result = true;
                    }
                }
            }

            return result;
        }
    }
}
