/*
 * Names the plugin and root assembly file extensions and gives separate plugin root directories
 * for Linux and Windows.
 */
namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface ITestMonitorHostingPolicy
    {
        string PluginAssemblyExtension { get; }

        string PluginsRootDirectoryLinux { get; }

        string PluginsRootDirectoryWindows { get; }

        string RootAssemblyExtension { get; }
    }
}
