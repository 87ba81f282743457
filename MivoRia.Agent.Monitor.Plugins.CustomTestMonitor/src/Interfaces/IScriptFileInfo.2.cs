/*
 * Contract mapping a script file name, under a session policy, to a file path.
 */
namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces
{
    internal interface IScriptFileInfo
    {
        string ValidateAndReturnFilePath(string fileName, ICustomMonitorTestSessionPolicy policy);
    }
}
