/*
 * Wraps the monitor host context and exposes its logger and timing provider. The constructor
 * checks that the host, its timing provider and its logger are all present, so a context is never
 * built over a missing one. CurrentTimestamp asks the timing provider anew on every read rather
 * than storing a value.
 */
using System;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;

internal class GeneralMonitorContext : IGeneralMonitorContext
{
    public GeneralMonitorContext(ITestMonitorHostContext hostContext)
    {
        HostContext = hostContext ?? throw new ArgumentNullException(nameof(hostContext));

        if (HostContext.TimingProvider == null)
        {
            throw new ArgumentNullException(nameof(HostContext.TimingProvider));
        }

        if (HostContext.Logger == null)
        {
            throw new ArgumentNullException(nameof(HostContext.Logger));
        }
    }

    #region IGeneralMonitorContext Members

    public Timestamp CurrentTimestamp => TimingProvider.GetTimestamp();

    public ILoggerServices LoggerServices => HostContext.Logger;

    public ITimingProvider TimingProvider => HostContext.TimingProvider;

    #endregion

    #region IMonitorContext Members

    public ITestMonitorHostContext HostContext { get; }

    #endregion
}
