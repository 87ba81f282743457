/*
 * Lets the host register this monitor: it reports the name and scheme ids, takes the socket and
 * DNS providers through the two Provider setters, and on Initialize captures them with the host
 * context in one MonitorContext. CreateTestSession then gives that shared context to each new
 * CommandExecutorSession. The providers must be set before Initialize, and Initialize must run
 * before any session is created, or the sessions receive null references.
 */
namespace MivoRia.Agent.Monitor.Plugins.MqttTestMonitor
{
    using MivoRia.Agent.Monitor.Sdk.Interfaces;
    using System.Threading;

    public class MonitorPlugin : ITestMonitor, IRequiresProvider<ISocketServicesProvider>, IRequiresProvider<IDnsResolverProvider>
    {
        #region Fields

        private ISocketServicesProvider _socketsProvider;
        private IDnsResolverProvider _dnsProvider;
        private MonitorContext _context;

        /// <summary>
        /// Only the prefixed ids are exposed, and MonitorTestSession maps each one back to a plain
        /// protocol scheme.
        /// </summary>
        private static readonly string[] MonitorSchemeIds = new string[]
            {
                Constants.MonitorMqttSchemeId,
                Constants.MonitorMqttsSchemeId,
                Constants.MonitorTcpSchmeId,
                Constants.MonitorTlsSchmeId,
                Constants.MonitorWebSocketSchemeId,
                Constants.MonitorSecureWebSocketSchemeId,
            };

        #endregion Fields

        #region Explicitly Implemented Interfaces

        string ITestMonitor.Name { get { return Constants.MonitorName; } }

        string[] ITestMonitor.SchemeIds { get { return MonitorSchemeIds; } }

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
            return new CommandExecutorSession(_context, cancellationToken);
        }

        void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
        {
            _context = new MonitorContext(hostContext, _dnsProvider, _socketsProvider);
        }

        #endregion Explicitly Implemented Interfaces
    }
}
