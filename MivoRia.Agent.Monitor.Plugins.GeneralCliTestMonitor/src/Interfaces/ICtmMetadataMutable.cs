/*
 * Exposes a settable MonitorLocation, the writable counterpart of the read-only property on
 * ICtmMetadata.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmMetadataMutable
    {
        string MonitorLocation { get; set; }
    }
}
