/*
 * Marks a host as either Root or Child, the only two levels.
 */
namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal enum HostLevel
    {
        Root,

        Child,
    }
}
