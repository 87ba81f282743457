/*
 * Validates a file name under a session policy and returns the resulting path.
 */
namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;

interface IScriptFileInfo
{
    string ValidateAndReturnFilePath(string fileName, ICustomMonitorTestSessionPolicy policy);
}
