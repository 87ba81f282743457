/*
 * Read-only view of a monitor's assembly location, key and type name.
 */
namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface ITestMonitorInfo
    {
        string AssemblyLocation { get; }

        string Key { get; }

        string TypeName { get; }
    }
}
