/*
 * Returns an object's monitor footer text in the requested format.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public interface IMonitorFooter
    {
        string GetMonitorFooter(MonitorFormat format);
    }
}
