/*
 * Extends the SDK IMonitorContext with CurrentTimestamp, which supplies the current time as a
 * Timestamp.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGeneralMonitorContext: IMonitorContext
    {
        Timestamp CurrentTimestamp { get; }
    }
}
