/*
 * Header visibility states, parallel to OptionType: pending New versus Applicable.
 */
namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http
{
    internal enum HeaderType
    {
        New = 0,
        Applicable = 1
    }
}
