/*
 * Supplies the hosting defaults for plugins: the root plugin directory for Linux and for Windows,
 * and the file extensions for plugin and root assemblies. Each value is a property that starts at
 * its constant in Default.
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Monitor.Hosting.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
    internal class TestMonitorHostingPolicy : Policy, ITestMonitorHostingPolicy
    {
        /// <summary>
        /// A plugin assembly must end in "monitor.dll", which is narrower than the plain "dll" used
        /// for root assemblies. The setters are protected.
        /// </summary>
        public string PluginAssemblyExtension { get; protected set; } = Default.PluginAssemblyExtension;
        public string PluginsRootDirectoryLinux { get; protected set; } = Default.PluginsRootDirectoryLinux;
        public string PluginsRootDirectoryWindows { get; protected set; } = Default.PluginsRootDirectoryWindows;
        public string RootAssemblyExtension { get; protected set; } = Default.RootAssemblyExtension;

        // Constructors
        public TestMonitorHostingPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary)
        {
        }

        // Private types
        private static class Default
        {
            // Fields
            public const string PluginAssemblyExtension = "monitor.dll";

            /// <summary>
            /// Fixed install paths. Windows uses a verbatim string, so the backslashes are kept
            /// literally.
            /// </summary>
            public const string PluginsRootDirectoryLinux = "/opt/MivoRia/Agent/Plugins";
            public const string PluginsRootDirectoryWindows = @"c:\Program Files\MivoRia\Agent\Plugins";
            public const string RootAssemblyExtension = "dll";
        }
    }
}
