/*
 * Exposes the port monitor to the host. It reports its name and the URL schemes it accepts,
 * receives socket and DNS providers through property injection, and hands out command executor
 * sessions. Initialize must run after both providers are set and before CreateTestSession, because
 * it builds the factory chain from the providers' current values and creates the context that
 * every session shares.
 */
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Tools;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor
{
    public class PortMonitorPlugin : ITestMonitor, IRequiresProvider<ISocketServicesProvider>, IRequiresProvider<IDnsResolverProvider>
    {
        public const string MonitorName = "Mivoria TCP/IP Port-TCP/Port-UDP Test Monitor";
        public const string ShortMonitorName = "PORT-TCP/PORT-UDP";
        private ISocketServicesProvider _socketsProvider;
        private IDnsResolverProvider _dnsProvider;
        private PortMonitorContext _context;
        string ITestMonitor.Name => MonitorName;

        /// <summary>
        /// Every scheme listed here has an entry in the session's scheme mapping.
        /// </summary>
        string[] ITestMonitor.SchemeIds => MonitorSchemeIds;

        ISocketServicesProvider IRequiresProvider<ISocketServicesProvider>.Provider
        {
            get { return _socketsProvider; }
            set { _socketsProvider = value; }
        }

        IDnsResolverProvider IRequiresProvider<IDnsResolverProvider>.Provider
        {
            get { return _dnsProvider; }
            set { _dnsProvider = value; }
        }

        ICommandExecutorSession ITestMonitor.CreateTestSession(CancellationToken cancellationToken)
        {
            // Every session shares the one context created in Initialize. Before Initialize the
            // context is null, and so is the factory unless one was injected.
            return _commandExecutorSessionFactory.Create(_context, cancellationToken);
        }

        void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
        {
            CreateDependencyTree(hostContext);
            _context = new PortMonitorContext(hostContext, hostContext.Logger, hostContext.TimingProvider);
        }
        
        /// <summary>
        /// The "cp-transport-*" schemes are the ones TestEng builds; the session maps them like the short forms.
        /// </summary>
        private static readonly string[] MonitorSchemeIds = { "cp-tcp", "cp-tcps", "cp-udp", "cp-transport-tcp", "cp-transport-tcps", "cp-transport-udp"};
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PortMonitorPlugin" /> class.
        /// </summary>
        public PortMonitorPlugin()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PortMonitorPlugin" /> class.
        /// </summary>
        /// <param name="commandExecutorSessionFactory">The command executor session factory.</param>
        public PortMonitorPlugin(ICommandExecutorSessionFactory<PortMonitorContext> commandExecutorSessionFactory)
        {
            // With a factory injected here, Initialize skips building the default chain, so the
            // socket and DNS providers are not used to build anything.
            _commandExecutorSessionFactory = commandExecutorSessionFactory;
        }

        private void CreateDependencyTree(ITestMonitorHostContext hostContext)
        {
            if (_commandExecutorSessionFactory != null)
                return;
            // The chain, outermost first, is the command executor session factory, then the test
            // session factory, then one URL processor. That processor combines timing, sockets, a
            // logger for this type, a timed DNS resolver, the response processor and a client
            // factory. The providers are captured as they are at this call, so replacing them
            // later does not reach the chain.
            _commandExecutorSessionFactory = new PortCommandExecutorSessionFactory(
                new PortMonitorTestSessionFactory(new PortUrlProcessor(hostContext.TimingProvider,
                                                                             _socketsProvider,
                                                                             hostContext.Logger.GetLogger(GetType()),
                                                                             new SafeTimedDnsResolver(_dnsProvider),
                                                                              new PortResponseProcessor(),
                                                                             new PortClientFactory(hostContext.TimingProvider, _socketsProvider))));
        }

        private ICommandExecutorSessionFactory<PortMonitorContext> _commandExecutorSessionFactory;
    }
}
