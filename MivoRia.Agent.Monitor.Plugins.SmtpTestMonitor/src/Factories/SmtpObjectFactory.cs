/*
 * Builds the SMTP monitor's collaborators from one host context and the DNS and socket providers,
 * with each kind of object coming from its own explicitly implemented factory interface. A single
 * monitor context is created in the constructor and reused by every test session. Command executor
 * sessions receive this object as their factory. Logger services carry the fixed "smtp" prefix
 * together with the caller's id and capabilities.
 */
using MivoRia.Agent.Diagnostics.CpuUsageProbe;
using MivoRia.Agent.Monitor.Plugins.LogDecorator;
using MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor.Factories;

internal class SmtpObjectFactory:
    ISmtpCommandExecutorSessionFactory, ILoggerServicesFactory,
    IMonitorContextFactory, IMonitorTestSessionFactory

{
    private const string MonitorPrefix = "smtp";
    private CancellationToken _cancellationToken;
    private readonly ITestMonitorHostContext _hostContext;
    private IMonitorContext? _monitorContext;
    private readonly IDnsResolverProvider _dnsProvider;
    private readonly ISocketServicesProvider _socketsProvider;

    public SmtpObjectFactory(ITestMonitorHostContext hostContext,
                            IDnsResolverProvider dnsProvider,
                            ISocketServicesProvider socketsProvider)
    {
        _hostContext = hostContext ?? throw new ArgumentNullException(nameof(hostContext));
        _dnsProvider = dnsProvider ?? throw new ArgumentNullException(nameof(dnsProvider));
        _socketsProvider = socketsProvider ?? throw new ArgumentNullException(nameof(socketsProvider));
        // The context is built eagerly here, so it exists before any session is requested; later
        // Create calls return this same instance.
        _monitorContext = ((IMonitorContextFactory)this).Create();
    }

    ILoggerServices ILoggerServicesFactory.Create(string uniqueId, IReadOnlyDictionary<string, object> capabilities)
    {
        // A null, empty or whitespace-only id throws ArgumentOutOfRangeException, while null
        // capabilities throw ArgumentNullException.
        VerifyArgument(uniqueId, nameof(uniqueId));
        if (capabilities == null)
            throw new ArgumentNullException(nameof(capabilities));

        return new LoggerServices(_hostContext.Logger, MonitorPrefix, uniqueId, capabilities);
    }

    ICommandExecutorSession ISmtpCommandExecutorSessionFactory.Create(CancellationToken cancellationToken)
    {
        _cancellationToken = cancellationToken;
        // Each call yields a new session with its own CPU probe and tick aggregator, and passes
        // this factory object in alongside the token.
        return new CommandExecutorSession(this, cancellationToken,
            new NetPluginCpuProbe(new LinuxCpuTimeReader(), new LinuxCurrentThreadIdProvider()), new TestRunCpuTicksAggregator(), _hostContext.Logger);
    }

    IMonitorContext IMonitorContextFactory.Create()
    {
        if (_monitorContext == null)
            _monitorContext = new MonitorContext(_hostContext, _dnsProvider, _socketsProvider);
        return _monitorContext;
    }

    IWebDriverSession IMonitorTestSessionFactory.Create()
    {
        // Every test session shares the single cached monitor context rather than getting a fresh
        // one.
        return new MonitorTestSession(((IMonitorContextFactory)this).Create(), this);
    }

    private void VerifyArgument(string paramValue, string paramName)
    {
        if (!String.IsNullOrWhiteSpace(paramValue))
            return;

        throw new ArgumentOutOfRangeException(paramName);
    }
}
