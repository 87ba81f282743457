/*
 * Exposes an optional regex timeout, which can be null.
 */
namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces
{
    internal interface IFtpUserSettingsPolicy
    {
        int? RegexTimeout { get; }
    }
}
