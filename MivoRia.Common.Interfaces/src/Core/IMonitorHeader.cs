/*
 * Returns an object's monitor header text in the requested format.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public interface IMonitorHeader
    {
        string GetMonitorHeader(MonitorFormat format);
    }
}
