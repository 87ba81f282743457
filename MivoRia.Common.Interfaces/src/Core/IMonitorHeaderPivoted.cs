/*
 * Adds a pivoted header rendering beside the inherited header, per format.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public interface IMonitorHeaderPivoted : IMonitorHeader
    {
        string GetMonitorHeaderPivoted(MonitorFormat format);
    }
}
