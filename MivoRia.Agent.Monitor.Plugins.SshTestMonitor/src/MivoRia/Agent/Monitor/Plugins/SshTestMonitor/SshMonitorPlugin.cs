/*
 * Exposes the SSH test monitor to the host: it declares the "cp-ssh" scheme and a display name,
 * takes DNS and socket providers through explicit provider properties, and hands out command
 * executor sessions. Initialize builds a shared SshMonitorContext from the host context and the
 * DNS provider, then, unless a session factory was injected, builds the default factory chain with
 * SshUrlProcessor and the client adapter factory inside it. The DNS provider must be assigned
 * before Initialize, and Initialize must run before CreateTestSession, because each step reads
 * state the earlier one stored.
 */
using System.Threading;

using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;

using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Factories;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Processors;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;
using MivoRia.Agent.Monitor.Sdk;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor
{
    public class SshMonitorPlugin : ITestMonitor, IRequiresProvider<ISocketServicesProvider>, IRequiresProvider<IDnsResolverProvider>
    {
        /// <summary>
        /// URL schemes this monitor answers for; SchemeIds returns this same array.
        /// </summary>
        private static readonly string[] MonitorSchemeIds = new []
        {
            "cp-ssh",
        };

        private ICommandExecutorSessionFactory<SshMonitorContext> _commandExecutorSessionFactory;
        private IDnsResolverProvider _dnsResolverProvider;
        private ISocketServicesProvider _socketServicesProvider;
        private SshMonitorContext _sshMonitorContext;

        public SshMonitorPlugin()
        {
        }

        /// <summary>
        /// Lets a caller supply its own session factory; CreateDependencyTree then keeps it and
        /// builds nothing.
        /// </summary>
        public SshMonitorPlugin(ICommandExecutorSessionFactory<SshMonitorContext> commandExecutorSessionFactory)
        {
            _commandExecutorSessionFactory = commandExecutorSessionFactory;
        }

        /// <summary>
        /// Also passed to the test session base class as its monitor name.
        /// </summary>
        public const string MonitorName = "Mivoria Secure Shell Protocol (SSH) Test Monitor";

        IDnsResolverProvider IRequiresProvider<IDnsResolverProvider>.Provider
        {
            get => _dnsResolverProvider;
            set => _dnsResolverProvider = value;
        }

        ISocketServicesProvider IRequiresProvider<ISocketServicesProvider>.Provider
        {
            get => _socketServicesProvider;
            set => _socketServicesProvider = value;
        }

        public string Name => MonitorName;

        public string [] SchemeIds => MonitorSchemeIds;


        /// <summary>
        /// Every session shares the one context built in Initialize; _sshMonitorContext is null
        /// until Initialize has run.
        /// </summary>
        public ICommandExecutorSession CreateTestSession(CancellationToken cancellationToken)
        {
            return _commandExecutorSessionFactory.Create(_sshMonitorContext, cancellationToken);
        }

        public void Initialize(ITestMonitorHostContext hostContext)
        {
            // Reads _dnsResolverProvider at this moment, so a provider assigned after this call
            // never reaches the context.
            _sshMonitorContext = new SshMonitorContext(hostContext, _dnsResolverProvider);

            CreateDependencyTree(hostContext);
        }

        private void CreateDependencyTree(ITestMonitorHostContext hostContext)
        {

            // Builds the default chain only when none was injected; each factory in it gets the
            // shared context or the host's timing provider.
            if(_commandExecutorSessionFactory == null)
            {
                _commandExecutorSessionFactory  =   new SshCommandExecutorSessionFactory(new SshMonitorTestSessionFactory(new SshUrlProcessor(_sshMonitorContext, 
                                                                                            new SshClientAdapterFactory(new AuthenticationTypeProviderFactory(),
                                                                                                                        new SshDotNetFactory(), 
                                                                                                                        hostContext.TimingProvider,
                                                                                                                        new SshCommandFactory(hostContext.TimingProvider)))));
            }
        }
    }
}
