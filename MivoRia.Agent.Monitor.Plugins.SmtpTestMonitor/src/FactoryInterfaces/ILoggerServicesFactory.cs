/*
 * Creates logger services for one monitor instance from its unique id and capabilities.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor.FactoryInterfaces;

internal interface ILoggerServicesFactory
{
    ILoggerServices Create(string uniqueId, IReadOnlyDictionary<string, object> capabilities);
}
