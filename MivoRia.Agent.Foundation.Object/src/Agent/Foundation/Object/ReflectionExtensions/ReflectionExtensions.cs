using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace MivoRia.Agent.Foundation.Object.ReflectionExtensions
{
    /// <summary>
    /// Provides additional generics based extension methods
    /// </summary>
    /// <remarks>
    /// This class should not depend on any agent specific classes
    /// </remarks>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Gets all assemblies residing in the same folder as of the target assembly
        /// </summary>
        public static IEnumerable<Assembly> AllAssembliesInSameAssemblyDirectory(this Assembly assembly)
        {
            // Only DLL files beside the assembly are considered; each load uses its base name, so
            // resolution follows the normal load context rather than the file path.
            if (assembly is null) throw new ArgumentNullException(nameof(assembly));

            var targetAsyDir = Path.GetDirectoryName(assembly.Location);
            // The enumeration is lazy, so files are listed and loaded when the result is iterated,
            // not when this returns.
            var filesInDir = Directory.EnumerateFiles(targetAsyDir, "*.dll");
            var assemblies = filesInDir.Select(moduleFileName => new { moduleFileName, baseFileName = Path.GetFileNameWithoutExtension(moduleFileName) })
                                       .Select(e => new { e, moduleAssy = SafeLoadAssembly(e.baseFileName) })
                                       .Where(e => e.moduleAssy != null)
                                       .Select(e => e.moduleAssy);
            return assemblies;
        }

        /// <summary>
        /// Gets the class types defined in the target assembly
        /// </summary>
        /// <returns>An enumerable of Type instances dynamically flagged through reflection</returns>
        public static IEnumerable<Type> AllConcreteClassTypes(this Assembly assembly)
        {
            if (assembly is null) throw new ArgumentNullException(nameof(assembly));
            IEnumerable<Type> allTypes;
            try
            {
                // Abstract classes are excluded, so every type returned can in principle be
                // instantiated.
                var allConcreteClsTypes = assembly.GetTypes().Cast<Type>().Where(type => type.IsClass && !type.IsAbstract);
                allTypes = allConcreteClsTypes;
            }
            catch (ReflectionTypeLoadException ex)
            {
                // NOTE: Excluding those types that could not be loaded from subsequent result values
                allTypes = ex.Types.Where(t => t != null && t.IsClass && !t.IsAbstract);
            }

            return allTypes;
        }

        /// <summary>
        /// Enumerates over the source sequence of class types while yielding the ones that implement the target generic interface type
        /// </summary>
        public static IEnumerable<Type> WhereTypeImplementsGenericInterface(this IEnumerable<Type> types, Type genericInterfaceType)
        {
            if (types is null) throw new ArgumentNullException(nameof(types));
            if (genericInterfaceType is null) throw new ArgumentNullException(nameof(genericInterfaceType));

            // A type implementing the interface with several different type arguments appears once
            // per matching interface.
            var filteredTypes = from type in types.Cast<Type>()
                                let typeInfo = type.GetTypeInfo()
                                from interfaceType in typeInfo.ImplementedInterfaces.Cast<Type>()
                                where interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == genericInterfaceType
                                select type;
            return filteredTypes;
        }

        /// <summary>
        /// Load an assembly safely off the base name suppressing any exceptions that may occur
        /// The assumption being the source tranport on the other hand will detect missing/corrupted assemblies and report the error elsewhere
        /// if this is somehow the responsibility of the agent
        /// </summary>
        static Assembly SafeLoadAssembly(string asmBaseName)
        {
            Assembly moduleAssy = null;
            try
            {
                var assyName = new AssemblyName(asmBaseName);
                // Any exception, including a bad format or a missing file, ends in null instead of
                // propagating.
                moduleAssy = Assembly.Load(assyName);
            }
            catch { }
            return moduleAssy;
        }
    }
}
