/*
 * Holds the host context and the DNS and socket providers for one NTP monitor; the logger and
 * timing provider are read from the host context on every access, not stored.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;

public class NtpMonitorContext : IMonitorContext
{
    public NtpMonitorContext
    (
        ITestMonitorHostContext hostContext, IDnsResolverProvider dnsProvider,
        ISocketServicesProvider socketsProvider
    )
    {
        HostContext = hostContext;
        DnsProvider = dnsProvider;
        SocketsProvider = socketsProvider;
    }

    public ITestMonitorHostContext HostContext { get; }
    public IDnsResolverProvider DnsProvider { get; private set; }

    public ISocketServicesProvider SocketsProvider { get; private set; }

    public ILoggerServices LoggerServices => HostContext.Logger;

    public ITimingProvider TimingProvider => HostContext.TimingProvider;
}
