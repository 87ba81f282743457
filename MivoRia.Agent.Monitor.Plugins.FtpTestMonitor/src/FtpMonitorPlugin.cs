/*
 * Registers an FTP test monitor under three scheme ids and receives its socket, DNS and PAC
 * providers through explicit interface properties that the host sets. Initialize builds the shared
 * FtpMonitorContext from the host context and the DNS and PAC providers. It then wires a default
 * chain of factories, unless one was passed to the constructor: session executor, test session,
 * URL processor, then client type with a proxy provider factory. CreateTestSession passes that
 * single context into the factory for every session, so Initialize must run first; before it,
 * _context is null.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Sdk.Tools;
using System.Runtime.CompilerServices;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor
{
    public class FtpMonitorPlugin : ITestMonitor,
        IRequiresProvider<ISocketServicesProvider>,
        IRequiresProvider<IDnsResolverProvider>,
        IRequiresProvider<IPacServicesProvider>
    {
        private ISocketServicesProvider _socketsProvider;
        private IDnsResolverProvider _dnsProvider;
        /// <summary>
        /// Assigned only in Initialize and shared by every session this plugin creates.
        /// </summary>
        private FtpMonitorContext _context;
        private ICommandExecutorSessionFactory<FtpMonitorContext> _commandExecutorSessionFactory;
        private IPacServicesProvider _pacServicesProvider;

        public const string MonitorName = "Mivoria File Transfer Protocol (FTP) Test Monitor";
        private static readonly string[] FtpMonitorSchemeIds = { "cp-ftp", "cp-ftps", "cp-sftp" };

        public FtpMonitorPlugin()
        {
        }

        /// <summary>
        /// A factory given here is kept by CreateDependencyTree, which then builds none of the
        /// default chain.
        /// </summary>
        public FtpMonitorPlugin(ICommandExecutorSessionFactory<FtpMonitorContext> commandExecutorSessionFactory)
        {
            _commandExecutorSessionFactory = commandExecutorSessionFactory;
        }

        #region Providers

        ISocketServicesProvider IRequiresProvider<ISocketServicesProvider>.Provider
        {
            get => _socketsProvider;
            set => _socketsProvider = value;
        }

        IDnsResolverProvider IRequiresProvider<IDnsResolverProvider>.Provider
        {
            get => _dnsProvider;
            set => _dnsProvider = value;
        }

        IPacServicesProvider IRequiresProvider<IPacServicesProvider>.Provider
        {
            get => _pacServicesProvider;
            set => _pacServicesProvider = value;
        }

        #endregion

        #region ITestMonitor API

        string ITestMonitor.Name => MonitorName;

        string[] ITestMonitor.SchemeIds => FtpMonitorSchemeIds;

        public ICommandExecutorSession CreateTestSession(CancellationToken cancellationToken)
        {
            return _commandExecutorSessionFactory.Create(_context, cancellationToken);
        }

        void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
        {
            // Must come before CreateDependencyTree, because the default FtpUrlProcessor is
            // constructed with the current _context value.
            _context = new FtpMonitorContext(hostContext, _dnsProvider, _pacServicesProvider);
            CreateDependencyTree(hostContext);
        }

        #endregion ITestMonitor API

        #region Helper Methods

        private void CreateDependencyTree(ITestMonitorHostContext hostContext)
        {
            // Skips the default chain when a factory was already injected, so an injected factory
            // is never replaced.
            if (_commandExecutorSessionFactory == null)
            {
                // The client type factory receives the host's timing provider and a logger named
                // after this plugin type, so every FTP client it builds times and logs through the
                // host.
                _commandExecutorSessionFactory = new Factories.FtpCommandExecutorSessionFactory(
                    new Factories.FtpMonitorTestSessionFactory(
                        new Internal.FtpUrlProcessor(
                            _context,
                            new Factories.FtpClientTypeFactory(
                                hostContext.TimingProvider,
                                hostContext.Logger.GetLogger(GetType()),
                                new Factories.FtpClientFactory(),
                                new Factories.BufferGeneratorFactory()),
                            new FtpProxyProviderFactory()
                        )
                    )
                );
            }            
        }

        #endregion
    }
}
