/*
 * Names the failing test step; None, zero, is the default value.
 */
namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Enums
{
    internal enum ErrorType
    {
        None = 0,
        Connect = 1,
        Delete = 2,
        Download = 3,
        FileSize = 4,
        Upload = 5
    }
}
