/*
 * Creates a monitor description from its assembly location, key and type name.
 */
namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface ITestMonitorInfoFactory
    {
        ITestMonitorInfo Create(string assemblyLocation, string key, string typeName);
    }
}
