using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MivoRia.Agent.Foundation.Object;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

/// <summary>
/// MivoRia.Agent.Services.Tools.EngTool.Library.Internal namespace.
/// </summary>
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    /// <summary>
    /// Finds a policy interface by command name among classes that follow the policy shape.
    /// </summary>
    internal class PolicyDiscoverer : IPolicyDiscoverer
    {
        // The 'Policy' type under engine Policy namespace.
        private static readonly Type PolicyType = typeof(Policy);

        // The string value constants for 'interface' name first char
        private const string InterfaceNameFirstChar = "I";

        // The string value constants for 'policy default' nested class name
        private const string PolicyDefaultNestedClassName = "Default";

        /// <summary>
        ///  Implements the GetPolicyType
        /// </summary>
        /// <param name="policyName">The policyName</param>
        KeyValuePair<Type, IEnumerable<PropertyInfo>> IPolicyDiscoverer.GetPolicyType(string policyName)
        {
            if (policyName == null) throw new ArgumentNullException(nameof(policyName));
            if (string.IsNullOrWhiteSpace(policyName)) throw new ArgumentException($"cannot be empty or all-whitespace string", nameof(policyName));

            // Search for all types that are valid to become policies  and   whose names are equal to the specified 'policyName'.
            var interfaceName = InterfaceNameFirstChar + policyName + "Policy";

            // Every loaded type is scanned on each call. The query is lazy, so Count and Single
            // each scan again.
            var locations = ReflectionUtility.GetEntryAssemblyDependentAssemblies()
                .Cast<Assembly>()
                .SelectMany(asm => asm
                    .GetTypes()
                    .Cast<Type>()
                    .Select(type => new { asm, type }))
                .Where(c => IsACanonicalPolicyClass(c.type))
                .SelectMany(c => c.type.GetInterfaces().Where(x => x.Name.Contains("Policy")), (c, interfaceType) => new { c, interfaceType })
                .Where(c => c.interfaceType.Name.Equals(interfaceName, StringComparison.CurrentCultureIgnoreCase))
                .Select(c => KeyValuePair.Create(c.interfaceType, c.interfaceType.GetProperties()
                    .Where(prop => Attribute.IsDefined(prop, typeof(CommandLineArgAttribute)) || Attribute.IsDefined(prop, typeof(CommandLineValueAttribute)))));




            var total = locations.Count();
            // Exactly one match is required. No match and more than one match both throw.
            switch (total)
            {
                case 0:
                    throw new InvalidOperationException($"Policy with name {policyName} do not exist.");

                case 1:
                    return locations.Single();

                default:
                    // If we find multiple types that are candidate for this request (conflicting)...
                    throw new InvalidOperationException($"Multiple policy with same name: {policyName} exist.");
            }
        }

        /// <summary>
        /// A policy class must derive directly from Policy and implement an interface named "I"
        /// plus the class name. It must also declare a nonpublic static nested "Default" class.
        /// </summary>
        private bool IsACanonicalPolicyClass(Type type)
        {
            bool retValue = false;

            if (!type.IsClass)
                return false;

            // Discard invalid states.
            if (type.BaseType != PolicyType)
                return retValue;

            var policyInterfaceName = InterfaceNameFirstChar + type.Name;
            if (type.GetInterfaces().Any(ifaceType_ => ifaceType_.Name == policyInterfaceName) == false)
                return retValue;

            var defaultPolicyNestedClass = type.GetNestedType(PolicyDefaultNestedClassName, BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.NonPublic);
            if (defaultPolicyNestedClass == null)
                return retValue;

            retValue = true;
            return retValue;
        }
    }
}
