/*
 * Plugin entry point exposing a display name and the single scheme id "cp-bgp", taking a socket
 * provider from the host and building test sessions after initialization. Initialize builds the
 * default chain unless a factory was injected through the constructor. That chain runs from the
 * command-executor factory through the test-session factory and URL processor down to the RAI
 * client. Initialize then creates the context that every session shares. CreateTestSession passes
 * that context on, so it depends on Initialize having run.
 */
using System.Threading;

using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;


namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor
{
    public class BgpMonitorPlugin : ITestMonitor, IRequiresProvider<ISocketServicesProvider>
    {
        public const string MonitorName = "Mivoria Border Gateway Protocol (BGP) Monitor";

        private static readonly string[] BgpMonitorSchemeIds = new[] { "cp-bgp" };

        private ISocketServicesProvider _socketsProvider;

        private BgpMonitorContext _context;

        private ICommandExecutorSessionFactory<BgpMonitorContext> _commandExecutorSessionFactory;

        public BgpMonitorPlugin()
        {
        }

        public BgpMonitorPlugin(ICommandExecutorSessionFactory<BgpMonitorContext> commandExecutorSessionFactory)
        {
            _commandExecutorSessionFactory = commandExecutorSessionFactory;
        }

        ISocketServicesProvider IRequiresProvider<ISocketServicesProvider>.Provider
        {
            get => _socketsProvider;
            // The provider must be set before Initialize: the RAI client captures the value held
            // at that moment, and a later assignment does not reach it.
            set => _socketsProvider = value;
        }

        string ITestMonitor.Name => MonitorName;

        string[] ITestMonitor.SchemeIds => BgpMonitorSchemeIds;

        public ICommandExecutorSession CreateTestSession(CancellationToken cancellationToken)
        {
            return _commandExecutorSessionFactory.Create(_context, cancellationToken);
        }

        void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
        {
            CreateDependencyTree(hostContext);

            _context = new BgpMonitorContext(hostContext, hostContext.Logger, hostContext.TimingProvider);
        }

        private void CreateDependencyTree(ITestMonitorHostContext hostContext)
        {
            // A factory injected through the second constructor is kept, and neither the default
            // chain nor its logger is built.
            if (_commandExecutorSessionFactory == null)
            {
                ILog log = hostContext.Logger.GetLogger(GetType());

                BgpCommandExecutorSessionFactory commandExecutorSessionFactory = new(
                    new BgpMonitorTestSessionFactory(new BgpUrlProcessor(log, new RaiClient(_socketsProvider, log)))
                );

                _commandExecutorSessionFactory = commandExecutorSessionFactory;
            }
        }
    }
}
