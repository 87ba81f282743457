/*
 * Writable counterpart of ITestMonitorInfo that lets each of the three values be reassigned.
 */
namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface ITestMonitorInfoMutable
    {
        string AssemblyLocation { get; set; }

        string Key { get; set; }

        string TypeName { get; set; }
    }
}
