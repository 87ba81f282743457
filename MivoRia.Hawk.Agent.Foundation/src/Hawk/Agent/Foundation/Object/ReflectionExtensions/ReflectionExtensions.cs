/*
 * Reflection helpers for type discovery: they load every DLL beside an assembly, list its concrete
 * classes, and filter types by an open generic interface they implement. The helpers chain, for
 * example AllAssembliesInSameAssemblyDirectory, then SelectMany over AllConcreteClassTypes, then
 * WhereTypeImplementsGenericInterface. The filtering and loading run as the results are
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MivoRia.Hawk.Agent.Foundation.Object.ReflectionExtensions
{
    public static class ReflectionExtensions
    {
        public static IEnumerable<Assembly> AllAssembliesInSameAssemblyDirectory(this Assembly assembly)
        {
            if(assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }
            // Each file is loaded by its simple name, not by its path, so the runtime resolves it
            // through its normal probing. A file that fails to load, such as one that is not a
            // managed assembly, becomes null and is filtered out instead of throwing.
            var assemblies = from moduleFileName in Directory.EnumerateFiles(Path.GetDirectoryName(assembly.Location), "*.dll") 
                select new
                {
                    moduleFileName,
                    baseFileName = Path.GetFileNameWithoutExtension(moduleFileName)
                }
                into e 
                select new
                {
                    e,
                    moduleAssy = SafeLoadAssembly(e.baseFileName)
                } into e
                where e.moduleAssy != null
                select e.moduleAssy;

            return assemblies;
        }

        public static IEnumerable<Type> AllConcreteClassTypes(this Assembly assembly)
        {
            if(assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }
            // GetTypes runs when this method is called, so a ReflectionTypeLoadException surfaces
            // here. Static classes are dropped as well, because they are abstract in metadata.
            var classTypes = from type in assembly.GetTypes().Cast<Type>()
                where type.IsClass
                where !type.IsAbstract
                select type;

            return classTypes;
        }

        public static IEnumerable<Type> WhereTypeImplementsGenericInterface(this IEnumerable<Type> types, Type genericInterfaceType)
        {
            if(types == null)
            {
                throw new ArgumentNullException(nameof(types));
            }
            if(genericInterfaceType == null)
            {
                throw new ArgumentNullException(nameof(genericInterfaceType));
            }
            // genericInterfaceType must be an open definition such as typeof(IHandler<>), because
            // a closed type never equals a GetGenericTypeDefinition result. Inherited interfaces
            // count too, and a type implementing both IHandler<int> and IHandler<string> is
            // yielded twice.
            var resolvedTypes = from type in types.Cast<Type>()
                select new
                {
                    type,
                    typeInfo = type.GetTypeInfo()
                }
                into e 
                from interfaceType in e.typeInfo.ImplementedInterfaces.Cast<Type>() 
                select new
                {
                    e,
                    interfaceType
                } into e 
                where e.interfaceType.IsGenericType
                where e.interfaceType.GetGenericTypeDefinition() == genericInterfaceType 
                select e.e.type;

            return resolvedTypes;
        }

        /// <summary>
        /// Every exception from Assembly.Load is swallowed and null is returned instead.
        /// </summary>
        private static Assembly SafeLoadAssembly(string asmBaseName)
        {
            Assembly asm = null;
            try
            {
                asm = Assembly.Load(new AssemblyName(asmBaseName));
            }
            catch
            {
            }
            return asm;
        }
    }
}
