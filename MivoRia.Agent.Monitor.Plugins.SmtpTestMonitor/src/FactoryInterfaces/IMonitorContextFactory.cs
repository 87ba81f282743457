/*
 * Supplies the monitor context; the shown implementation returns one cached instance.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor.FactoryInterfaces;

internal interface IMonitorContextFactory
{
    IMonitorContext Create();
}
