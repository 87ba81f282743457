/*
 * Scans a platform-specific plugin directory tree for monitor assemblies and yields an
 * ITestMonitorInfo for each public class that implements ITestMonitor and has a public
 * parameterless constructor. Each read of MonitorsCollection builds a new deferred query, so every
 * enumeration reloads the assemblies. Loaders are cleaned up right after each load. Load and
 * reflection failures go to an empty overridable hook, and that file contributes nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
 
namespace MivoRia.Agent.Monitor.Hosting.Support
{
    public class TestMonitorsEnumerator : ITestMonitorCollection
    {
        private TestMonitorsEnumerator()
        { 
        }

        protected virtual string PluginAssemblyExtension { get; }

        protected virtual string PluginDirPath { get; }

        protected virtual string RootAssemblyExtension { get; }
        
        protected IPluginLoaderFactory PluginLoaderFactory { get; }
        /// <summary>
        /// The Windows directory is used only when TypeId is Windows; every other platform gets the
        /// Linux directory.
        /// </summary>
        public TestMonitorsEnumerator(IOperatingSystemInfo platformOsInfo, ITestMonitorHostingPolicy policy, ITestMonitorInfoFactory monitorInfoFactory, IPluginLoaderFactory pluginLoaderFactory)
        {
            MonitorInfoFactory = monitorInfoFactory;
            PluginLoaderFactory = pluginLoaderFactory;

            PluginAssemblyExtension = policy.PluginAssemblyExtension;
            PluginDirPath = platformOsInfo.TypeId == PlatformType.Windows ? policy.PluginsRootDirectoryWindows : policy.PluginsRootDirectoryLinux;
            RootAssemblyExtension = policy.RootAssemblyExtension;
        }

        protected virtual ITestMonitorInfoFactory MonitorInfoFactory { get; }

        private void InternalLoadAssembly(string pluginFile, ref Assembly assembly)
        {
            // Cleanup runs before the assembly is returned, so no loader outlives this call.
            var pluginLoader = PluginLoaderFactory.Create();
            assembly = pluginLoader.LoadPlugin(pluginFile);
            PluginLoaderFactory.Cleanup(pluginLoader);
        }

        protected virtual IEnumerable<ITestMonitorInfo> GetIteratorImpl()
        {
            // Files whose load fails yield null and are dropped. A missing version attribute
            // becomes an empty version string, which still feeds the plugin key, and each
            // surviving assembly then expands into its monitor classes.
            IEnumerable<ITestMonitorInfo> iterator =
                    (from pluginFile in GetMonitorPluginFilesInDirectory()
                     let asm = new { pluginFile, Assembly = SafeLoadAssembly(pluginFile) }
                     where asm.Assembly != null
                     let fi = new FileInfo(asm.pluginFile)
                     let asmFileVersAttr = asm.Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>() ?? new AssemblyFileVersionAttribute(string.Empty)
                     let asmVersAttr = asm.Assembly.GetCustomAttribute<AssemblyVersionAttribute>() ?? new AssemblyVersionAttribute(string.Empty) 
                     let key = MakePluginId(fi.CreationTimeUtc, fi.Length, asm.Assembly.CodeBase, asmFileVersAttr.Version, asmVersAttr.Version)
                     from mi in GetTestMonitorClassesInAssembly(asm.Assembly, key)
                     select mi);

            return iterator;
        }

        protected virtual IEnumerable<string> GetMonitorPluginFilesInDirectory()
        {
            // Files must pass two filters. With RootAssemblyExtension "dll" and
            // PluginAssemblyExtension "Monitor.dll", "a/b.Http.Monitor.dll" passes both, while
            // "a/b.dll" passes only the directory pattern.
            string monitorExtension = '.' + PluginAssemblyExtension;

            IEnumerable<string> iterator = (
                from file in SafeDirectoryEnumerateFiles()
                where file.EndsWith(monitorExtension, StringComparison.InvariantCultureIgnoreCase)
                select file);

            return iterator;
        }

        protected virtual IEnumerable<ITestMonitorInfo> GetTestMonitorClassesInAssembly(Assembly assembly, string key)
        {
            IEnumerable<ITestMonitorInfo> monitorClasses = new List<ITestMonitorInfo>();
            try
            {
                monitorClasses = from typeInfo in assembly.GetExportedTypes()
                    where typeInfo.IsClass && typeInfo.IsPublic &&
                          typeof(Sdk.Interfaces.ITestMonitor).IsAssignableFrom(typeInfo) && typeInfo.GetConstructor(Type.EmptyTypes) != null
                    select MonitorInfoFactory.Create(assembly.Location, key, typeInfo.FullName);
                // ToList runs the filter inside the try so its errors reach the handler. If
                // GetExportedTypes throws, the empty list is returned.
                monitorClasses = monitorClasses.ToList();
            }
            catch (Exception ex)
            {
                HandlePluginAssemblyLoadFailure(assembly.CodeBase, ex);
            }

            return monitorClasses;
        }

        protected virtual void HandlePluginAssemblyLoadFailure(string pluginFile, Exception ex)
        {
        }

        protected virtual string MakePluginId(DateTime fileDate, long fileSize, string codeBase, string asmFileVerStr, string asmVerStr)
        {
            // The int hash codes are widened to long before XOR with the file date and size.
            // String hash codes in .NET Core vary between process runs, so ids are comparable only
            // within one process.
            return (codeBase.GetHashCode() ^
                    fileDate.ToBinary() ^
                    fileSize ^
                    asmFileVerStr.GetHashCode() ^
                    asmVerStr.GetHashCode()).ToString();
        }

        protected virtual IEnumerable<string> SafeDirectoryEnumerateFiles()
        {
            IEnumerable<string> files;
            try
            {
                // Only exceptions from this call are caught, and the fallback single empty string
                // fails the extension filter.
                files = Directory.EnumerateFiles(PluginDirPath, "*." + RootAssemblyExtension, SearchOption.AllDirectories);
            }
            catch (Exception)
            {
                files = new[] {string.Empty}.AsEnumerable();
            }

            return files;
        }

        /// <summary>
        /// Returns null on failure, which the where clause in GetIteratorImpl drops.
        /// </summary>
        protected virtual Assembly SafeLoadAssembly(string pluginFile)
        {
            Assembly assembly = null;
            try
            {
                InternalLoadAssembly(pluginFile, ref assembly);
            }
            catch (Exception ex)
            {
                HandlePluginAssemblyLoadFailure(pluginFile, ex);
            }

            return assembly;
        }

        public virtual IEnumerable<ITestMonitorInfo> MonitorsCollection => GetIteratorImpl();
    }
}
