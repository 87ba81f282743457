/*
 * Contract for storing CA certificates at the given file path.
 */
namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    public interface ICaCertificatesProvider
    {
        void StoreCaCertificates(string filePath);
    }
}
