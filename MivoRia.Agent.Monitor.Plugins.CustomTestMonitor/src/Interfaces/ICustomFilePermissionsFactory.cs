/*
 * Contract for obtaining a file permission checker; CustomFilePermissionsFactory implements it.
 */
namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces
{
    internal interface ICustomFilePermissionsFactory
    {
        IFilePermissions Create();
    }
}
