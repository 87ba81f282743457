/*
 * One factory object serves five factory interfaces of the NTP monitor, building everything from
 * one host context and its DNS and socket providers. It creates loggers, command executor
 * sessions, the monitor context, test sessions and URL processors. The monitor context is built
 * once in the constructor and shared by every test session. The cancellation token passed to
 * INtpCommandExecutorSessionFactory.Create is stored and given to test sessions created
 * afterwards, so that call has to come first for a session to see cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.LogDecorator;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Adapters;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using IDnsResolverProvider = MivoRia.Agent.Monitor.Sdk.Interfaces.IDnsResolverProvider;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Factories;

internal class NtpObjectFactory : INtpCommandExecutorSessionFactory, ILoggerServicesFactory, IMonitorContextFactory,
    IMonitorTestSessionFactory, IUrlProcessorFactory
{
    public NtpObjectFactory
    (
        ITestMonitorHostContext hostContext,
        IDnsResolverProvider dnsProvider,
        ISocketServicesProvider socketsProvider
    )
    {
        // All three dependencies are required; a null throws ArgumentNullException before the
        // monitor context is built from them.
        _hostContext = hostContext ?? throw new ArgumentNullException(nameof(hostContext));
        _dnsProvider = dnsProvider ?? throw new ArgumentNullException(nameof(dnsProvider));
        _socketsProvider = socketsProvider ?? throw new ArgumentNullException(nameof(socketsProvider));
        _monitorContext = ((IMonitorContextFactory) this).Create();
    }

    ILoggerServices ILoggerServicesFactory.Create(string uniqueId,
        IReadOnlyDictionary<string, object> capabilities)
    {
        // uniqueId must contain a non-whitespace character, otherwise ArgumentOutOfRangeException
        // is thrown.
        VerifyArgument(uniqueId, nameof(uniqueId));
        if (capabilities == null) throw new ArgumentNullException(nameof(capabilities));
        var safeLogger = _hostContext.Logger;
        return new LoggerServices(safeLogger, MonitorPrefix, uniqueId, capabilities);
    }

    ICommandExecutorSession
        INtpCommandExecutorSessionFactory.Create(
            CancellationToken cancellationToken)
    {
        // Replaces the token for all later test sessions; sessions already created keep the token
        // value they were given.
        _cancellationToken = cancellationToken;
        return new Internal.NtpCommandExecutorSession(this);
    }

    IMonitorContext IMonitorContextFactory.Create()
    {
        if (_monitorContext == null)
            _monitorContext = new NtpMonitorContext(_hostContext, _dnsProvider, _socketsProvider);

        return _monitorContext;
    }

    IWebDriverSession IMonitorTestSessionFactory.Create()
    {
        // Until an executor session has been created, _cancellationToken is the default token,
        // which can never be cancelled.
        return new Internal.NtpMonitorTestSession(
            ((IMonitorContextFactory) this).Create(),
            ((IUrlProcessorFactory) this).Create(),
            this,
            _cancellationToken
            );
    }

    IUrlProcessor IUrlProcessorFactory.Create()
    {
        // Each call builds a new SNTP client adapter and processor; only the providers are shared.
        return new Internal.NtpUrlProcessor(
            new SntpClientAdapter(_socketsProvider, _hostContext.TimingProvider),
            _dnsProvider
        );
    }

    private void VerifyArgument(string paramValue, string paramName)
    {
        if (!string.IsNullOrWhiteSpace(paramValue))
            return;
        throw new ArgumentOutOfRangeException(paramName);
    }

    private const string MonitorPrefix = "ntp";
    private CancellationToken _cancellationToken;
    private readonly IDnsResolverProvider _dnsProvider;
    private readonly ISocketServicesProvider _socketsProvider;
    private readonly ITestMonitorHostContext _hostContext;
    private IMonitorContext _monitorContext;
}
