/*
 * Creates ICurlEasy instances, for example CurlEasyWrapper, on demand.
 */
namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface ICurlEasyFactory
    {
        ICurlEasy Create();
    }
}
