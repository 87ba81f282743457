/*
 * Two-valued flag choosing whether the metric URL gets updated.
 */
namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal enum UpdateMetricUrl
    {
        No,

        Yes
    }
}
