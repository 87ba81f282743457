/*
 * Two-value switch for whether non-HTTP headers are included or excluded.
 */
namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal enum NonHttpHeaders
    {
        Include,
        Exclude,
    }
}
