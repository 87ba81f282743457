using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MivoRia.Agent.Foundation.Object.ReflectionExtensions;
using Microsoft.Extensions.DependencyModel;

namespace MivoRia.Agent.Foundation.Object
{
    public static class ReflectionUtility
    {
        /// <summary>
        /// Loads only project-reference style libraries of the running app, skipping NuGet packages,
        /// plain file references (System.Data.Linq, the "X.Reference" twin of a project whose
        /// assembly name differs from its file name) and entries carrying a path. The query is lazy,
        /// so Assembly.Load runs, and may throw, during enumeration.
        /// </summary>
        public static IEnumerable<Assembly> GetEntryAssemblyDependentAssemblies()
        {
            var dependentAsms = from runtimeLibrary in DependencyContext.Default.RuntimeLibraries
                where runtimeLibrary.Path == null && runtimeLibrary.Type == "project"
                select new { runtimeLibrary, asmName = new AssemblyName(runtimeLibrary.Name)}
                into e
                select Assembly.Load(e.asmName);

            return dependentAsms;
        }

        /// <summary>
        /// Directory and simple name of the entry assembly, e.g. ("/opt/mivoria/CommEng", "CommEng"),
        /// from which the service's configuration file names are made.
        /// </summary>
        public static (string dir, string name) GetAssemblyDirectoryAndClassName()
        {
            var entry = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            var dir = string.IsNullOrEmpty(entry.Location) ? System.AppContext.BaseDirectory : Path.GetDirectoryName(entry.Location);
            return (dir, entry.GetName().Name);
        }
    }
}
