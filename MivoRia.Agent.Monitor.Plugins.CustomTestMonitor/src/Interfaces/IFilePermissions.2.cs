/*
 * Declares a path permission check whose outcome is one PermissionError value.
 */
namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces
{
    public enum PermissionError
    {
        None,
        InvalidOwner,
        InvalidPermission,
    }

    internal interface IFilePermissions
    {
        PermissionError CheckFilePermissions(string path);
    }
}
