/*
 * Checks that a context from the command line names a microservice, by matching it against the
 * property names of IMicroserviceDirectory.
 */
using System;
using System.Linq;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    internal class CommandContextDiscoverer : ICommandContextDiscoverer
    {
        private IReflectionUtilities ReflectionUtilities { get; }

        public CommandContextDiscoverer(IReflectionUtilities reflectionUtilities)
        {
            ReflectionUtilities = reflectionUtilities;
        }

        public bool ValidateContext(string context)
        {
            // Null and blank names fail with argument exceptions before any reflection runs.
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (string.IsNullOrWhiteSpace(context))
                throw new ArgumentException("Can not be an empty or all-whitespace string", nameof(context));

            var microserviceDirectoryPropertiesNames =
                ReflectionUtilities.GetPropertiesNames(typeof(IMicroserviceDirectory));

            // Matching ignores case, so "svc" and "Svc" both pass, and the parser still stores the
            // argument as typed.
            if (!microserviceDirectoryPropertiesNames.Contains(context, StringComparer.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(context + " is not a valid microservice.");
            }

            // This never returns false, because an invalid name throws, so callers rely on the
            // exception.
            return true;
        }
    }
}
