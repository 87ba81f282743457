/*
 * Registers PolicySourceFactory, plus every non-public concrete class in the executing assembly
 * that sits in the namespace of EnvironmentVariablePolicySource and implements IPolicySource. Each
 * such class must carry PolicySourcePriorityAttribute, or loading fails. A class with no platform
 * attribute is registered as a plain IPolicySource. A class with platform attributes is registered
 * once per platform, keyed by that platform value. A HashSet of (priority, platform) pairs rejects
 * duplicate priorities as the types are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Object.ReflectionExtensions;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Foundation.Policy.Interfaces;

namespace MivoRia.Agent.Foundation.Policy.Internal
{
    internal class PolicySourceAutoModule : AutoRegisterModule
    {
        /// <summary>
        /// The namespace of EnvironmentVariablePolicySource marks which types count as policy
        /// sources.
        /// </summary>
        private string PolicySourcesNamespace = typeof(PolicySources.EnvironmentVariablePolicySource).Namespace;

        protected override void Load(ContainerBuilder builder)
        {
            DiscoverAndRegisterPolicySourceClasses(builder);
        }

        #region Private methods 

        private void DiscoverAndRegisterPolicySourceClasses(ContainerBuilder builder)
        {
            _ = builder.RegisterType<PolicySourceFactory>()
                       .As<IPolicySourceFactory>()
                       .InstancePerLifetimeScope();

            // IsNotPublic holds only for top-level internal types, so nested classes in that
            // namespace are not picked up.
            var policySourceTypes = Assembly.GetExecutingAssembly().AllConcreteClassTypes()
                                                               .Cast<Type>()
                                                               .Where(policySourceType => policySourceType.Namespace == PolicySourcesNamespace
                                                                                               &&   policySourceType.IsNotPublic
                                                                                               &&   policySourceType.GetInterfaces().Contains(typeof(IPolicySource)))
                                                               ;
            // A null platform in a pair stands for an unkeyed source that applies on every
            // platform.
            var uniquenessTracker = new HashSet<(PolicySourcePriority, PlatformType?)>();
            foreach (var policySourceType in policySourceTypes)
            {
                var priorityAttribute = policySourceType.GetCustomAttribute<PolicySourcePriorityAttribute>();

                // A source without a priority stops container setup, because the factory sorts by
                // that attribute.
                if (priorityAttribute == null)
                {
                    throw new InvalidOperationException("INTERNAL INTEGRITY FAILURE: Policy source policySourceType missing priority");
                }

                var customPlatformAttributes = policySourceType.GetCustomAttributes<PolicySourcePlatformAttribute>();

                if (customPlatformAttributes.Count() == 0)
                {
                    // Two unkeyed sources with the same priority fail here; for example, a second
                    // Priority90 source throws. This check looks only at other unkeyed entries.
                    if (!uniquenessTracker.Contains((priorityAttribute.Priority, null)))
                        uniquenessTracker.Add((priorityAttribute.Priority, null));
                    else
                        throw new InvalidOperationException($"Encountered duplicate priority: {priorityAttribute.Priority} for type: {nameof(policySourceType)}");

                    _ = builder.RegisterType(policySourceType)
                               .As<IPolicySource>()
                               .InstancePerLifetimeScope();
                }
                else
                {
                    foreach (var platformAttribute in customPlatformAttributes)
                    {
                        // PlatformType.Unknown is rejected, since it never matches a real OS key
                        // used at resolve time.
                        if (platformAttribute.Platform != PlatformType.Unknown)
                        {
                            // A platform entry is refused if its (priority, platform) pair is
                            // taken, or if an unkeyed source already holds that priority.
                            if (!uniquenessTracker.Contains((priorityAttribute.Priority, platformAttribute.Platform))
                                 &&
                                !uniquenessTracker.Contains((priorityAttribute.Priority, null))
                               )
                                uniquenessTracker.Add((priorityAttribute.Priority, platformAttribute.Platform));
                            else
                                throw new InvalidOperationException($"Encountered duplicate priority: {priorityAttribute.Priority} for type: {nameof(policySourceType)} and platform: {platformAttribute.Platform.GetType().Name}");

                            // Keyed by platform value; PolicySourceFactory later resolves the list
                            // keyed by the current OS TypeId.
                            _ = builder.RegisterType(policySourceType)
                                       .Keyed<IPolicySource>(platformAttribute.Platform)
                                       .InstancePerLifetimeScope();
                        }
                        else
                        {
                            throw new InvalidOperationException($"Encountered Unknown platform type for f" +
                                                                 $"or type: {nameof(policySourceType)}");
                        }
                    }
                }
            }
        }
        #endregion
    }
}
