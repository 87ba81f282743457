using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;

/// <summary>
/// Shared per-plugin state handed to every test session; built once in Initialize. Requests are made through the
/// plug-in's own libcurl provider (HttpClient casts them to IHttpRequest): a host-given provider is used only when it
/// is that provider, and it is initialized here with the host's data cache, loggers and the Kerberos sessions.
/// </summary>
public class SnoMonitorContext : IMonitorContext
{
    public SnoMonitorContext(ITestMonitorHostContext hostContext, IDnsResolverProvider dnsProvider, IHttpServicesProvider httpProvider,
        IPacServicesProvider pacServicesProvider, ISocketServicesProvider socketsProvider, IKerberosSessionProvider kerberosSessionProvider,
        ICrlCertRevocationChecker crlCertRevocationChecker)
    {
        HostContext = hostContext ?? throw new ArgumentNullException(nameof(hostContext));
        DnsProvider = dnsProvider;
        PacServicesProvider = pacServicesProvider;
        SocketsProvider = socketsProvider;
        KerberosSessionProvider = kerberosSessionProvider;
        CrlCertRevocationChecker = crlCertRevocationChecker;

        var curlProvider = httpProvider as HttpProvider ?? new HttpProvider();
        curlProvider.Initialize((hostContext as ITestMonitorHostContext2)?.DataCacheProvider, LoggerServices, kerberosSessionProvider);
        HttpProvider = curlProvider;
    }

    public ITestMonitorHostContext HostContext { get; }

    public IDnsResolverProvider DnsProvider { get; }

    public IHttpServicesProvider HttpProvider { get; }

    public IPacServicesProvider PacServicesProvider { get; }

    public ISocketServicesProvider SocketsProvider { get; }

    public IKerberosSessionProvider KerberosSessionProvider { get; }

    public ICrlCertRevocationChecker CrlCertRevocationChecker { get; }

    public ILoggerServices LoggerServices => HostContext.Logger;

    public ITimingProvider TimingProvider => HostContext.TimingProvider;

    public Timestamp CurrentTimestamp => TimingProvider.GetTimestamp();
}
