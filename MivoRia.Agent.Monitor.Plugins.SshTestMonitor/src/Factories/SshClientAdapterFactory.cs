/*
 * Builds an SshClientAdapter for each probe from dependencies shared across probes. The connection
 * type is created from the metric's address and port together with the policy. That happens while
 * the arguments are evaluated, before the adapter's constructor runs. An exception from the
 * authentication-type factory therefore propagates to the caller instead of being turned into an
 * error code by the adapter.
 */
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Adapter;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Factories;

internal class SshClientAdapterFactory : ISshClientAdapterFactory
{
    private IAuthenticationTypeProviderFactory _authenticationTypeProviderFactory;
    private ISshCommandFactory _sshCommandFactory;
    private ISshNetFactory _sshDotNetFactory;
    private ITimingProvider _timingProvider;

    public SshClientAdapterFactory(IAuthenticationTypeProviderFactory authenticationTypeProviderFactory,
            ISshNetFactory sshDotNetFactory, ITimingProvider timingProvider, ISshCommandFactory sshCommandFactory)
    {
        _authenticationTypeProviderFactory = authenticationTypeProviderFactory;
        _sshCommandFactory = sshCommandFactory;
        _sshDotNetFactory = sshDotNetFactory;
        _timingProvider = timingProvider;
    }

    public ISshClientAdapter Create(
        ILog logger, 
        SshMetrics currentMetric,
        SshMonitorTestSessionPolicy testSessionPolicy
    )
    {
        return new SshClientAdapter(
            logger,
            _timingProvider, 
            currentMetric, 
            _authenticationTypeProviderFactory.Create(currentMetric.Address, currentMetric.Port, testSessionPolicy),
            testSessionPolicy,
            _sshDotNetFactory,
            _sshCommandFactory
        );
    }
}
