#nullable enable
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract for monitor policies; each Create call returns an IGmTestMonitorPolicy.
/// </summary>
internal interface IGmTestMonitorPolicyFactory
{
    /// <summary>
    /// Instantiates the instance of <see cref="IGmTestMonitorPolicy"/> interface.
    /// </summary>
    /// <returns>Instance of <see cref="IGmTestMonitorPolicy"/> interface.</returns>
    IGmTestMonitorPolicy Create();
}
