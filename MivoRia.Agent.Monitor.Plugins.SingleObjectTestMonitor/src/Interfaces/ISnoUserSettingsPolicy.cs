/*
 * Exposes optional, nullable user-level settings: regex timeout, HTTP version, per-URL byte limit
 * and the Kerberos switch.
 */
namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    interface ISnoUserSettingsPolicy
    {
        int? BypassRegexTimeout { get; }
        int? HttpVersion { get; }
        int? MaxBytesPerUrl { get; }
        bool? IsKerberosEnabled { get; }
    }
}
