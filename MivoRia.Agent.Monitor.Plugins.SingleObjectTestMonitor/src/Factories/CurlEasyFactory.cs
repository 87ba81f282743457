/*
 * Creates a new CurlEasyWrapper on every call and returns it as ICurlEasy.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

internal class CurlEasyFactory
{
    public static ICurlEasy Create()
    {
        return new CurlEasyWrapper();
    }

}
