/*
 * Creates plugin loaders and takes each one back through Cleanup.
 */
namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface IPluginLoaderFactory
    {
        IPluginLoader Create();

        void Cleanup(IPluginLoader pluginLoader);
    }
}
