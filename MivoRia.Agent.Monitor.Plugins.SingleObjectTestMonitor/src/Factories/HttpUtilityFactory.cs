using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

internal class HttpUtilityFactory
{
    /// <summary>
    /// Returns a new status-line utility on every call; nothing is cached.
    /// </summary>
    public static IHttpStatusLineUtility Create(ILoggerServices loggerServices)
    {
        return new HttpStatusLineUtility(loggerServices);
    }
}
