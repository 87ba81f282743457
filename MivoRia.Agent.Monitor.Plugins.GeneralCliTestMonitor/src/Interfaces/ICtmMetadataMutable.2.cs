/*
 * Exposes MonitorLocation with a setter, whereas ICtmMetadata declares it with a getter only.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmMetadataMutable
    {
        public string MonitorLocation { get; set; }
    }
}
