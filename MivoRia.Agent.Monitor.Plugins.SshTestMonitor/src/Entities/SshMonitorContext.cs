/*
 * Bundles the services an SSH monitor run needs. The logger and timing provider are taken from the
 * host context once, at construction.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;

public class SshMonitorContext : IMonitorContext
{
    /// <summary>
    /// This is evaluated on every access, so two reads give two different timestamps.
    /// </summary>
    public Timestamp CurrentTimeStamp => TimingProvider.GetTimestamp();
    public IDnsResolverProvider DnsResolverProvider { get; }
    public ITestMonitorHostContext HostContext { get; }
    public ILoggerServices LoggerServices { get; }
    public ITimingProvider TimingProvider { get; }

    public SshMonitorContext(ITestMonitorHostContext hostContext, IDnsResolverProvider dnsResolverProvider)
    {
        DnsResolverProvider = dnsResolverProvider;
        HostContext = hostContext;
        LoggerServices = hostContext.Logger;
        TimingProvider = hostContext.TimingProvider;
    }
}
