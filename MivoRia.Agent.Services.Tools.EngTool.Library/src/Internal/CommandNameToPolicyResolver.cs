/*
 * Resolves a command name to a policy interface type and its properties by delegating entirely to
 * the injected policy discoverer. Whatever the discoverer throws for a null, blank, unknown or
 * ambiguous name passes through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MivoRia.Agent.Foundation.Container;

/// <summary>
/// MivoRia.Agent.Services.Tools.EngTool.Library.Internal namespace.
/// </summary>
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    internal class CommandNameToPolicyResolver : ICommandNameToPolicyResolver
    {
        private IPolicyDiscoverer PolicyDiscoverer { get; }

        public CommandNameToPolicyResolver(IPolicyDiscoverer policyDiscoverer)
        {
            PolicyDiscoverer = policyDiscoverer;
        }

        public KeyValuePair<Type, IEnumerable<PropertyInfo>> GetPolicyTypeFromCommand(string command)
        {
            return PolicyDiscoverer.GetPolicyType(command);
        }
    }
}
