/*
 * Creates a new test session bound to the shared monitor context.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor.FactoryInterfaces;

internal interface IMonitorTestSessionFactory
{
    IWebDriverSession Create();
}
