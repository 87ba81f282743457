using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MivoRia.Hawk.Agent.Foundation.Object.ReflectionExtensions;
using Microsoft.Extensions.DependencyModel;

namespace MivoRia.Hawk.Agent.Foundation.Object
{
    public static class ReflectionUtility
    {
        /// <summary>
        /// Loads only project-reference style libraries of the running app, skipping NuGet packages
        /// and entries carrying a path. The query is lazy, so Assembly.Load runs, and may throw,
        /// during enumeration.
        /// </summary>
        public static IEnumerable<Assembly> GetEntryAssemblyDependentAssemblies()
        {
            var dependentAsms = from runtimeLibrary in DependencyContext.Default.RuntimeLibraries
                where runtimeLibrary.Path == null && runtimeLibrary.Type != "package"
                select new { runtimeLibrary, asmName = new AssemblyName(runtimeLibrary.Name)}
                into e
                select Assembly.Load(e.asmName);

            return dependentAsms;
        }
    }
}
