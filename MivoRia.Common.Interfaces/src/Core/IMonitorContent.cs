/*
 * Returns an object's monitor content rendered in the requested MonitorFormat.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public interface IMonitorContent
    {
        string GetMonitorContent(MonitorFormat format);
    }
}
