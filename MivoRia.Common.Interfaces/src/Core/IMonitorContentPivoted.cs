/*
 * Adds a pivoted rendering beside the inherited monitor content, per format.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public interface IMonitorContentPivoted : IMonitorContent
    {
        string GetMonitorContentPivoted(MonitorFormat format);
    }
}
