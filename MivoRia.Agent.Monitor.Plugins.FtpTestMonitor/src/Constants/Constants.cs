/*
 * Holds the seconds-to-milliseconds factor; for example, 30 seconds is 30000 milliseconds.
 */
namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Constants;

internal static class Constants
{
    public const int MillisecondsPerSecond = 1000;
}
