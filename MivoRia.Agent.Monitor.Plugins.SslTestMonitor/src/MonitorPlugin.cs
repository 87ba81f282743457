/*
 * Exposes the SSL monitor to the host by reporting its name and the scheme IDs it handles. It
 * receives the socket and DNS providers through property injection and builds one MonitorContext
 * in Initialize. Each CommandExecutorSession it creates shares that context.
 */
using System.Threading;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
    /// <summary>
    /// The Mivoria SSL Monitor is a test monitor host plugin that performs SSL tests.
    /// </summary>
    public class MonitorPlugin : ITestMonitor, IRequiresProvider<ISocketServicesProvider>, IRequiresProvider<IDnsResolverProvider>
    {
        #region Private Members
        /// <summary>
        /// Only the cp-ssl scheme ID is reported to the host.
        /// </summary>
        private static readonly string[] MonitorSchemeIds = new string[] {Constants.MonitorSslSchemeId
        };
        private ISocketServicesProvider _socketsProvider;
        private IDnsResolverProvider _dnsProvider;
        private MonitorContext _context;
        #endregion

        #region Public Methods

        string ITestMonitor.Name => Constants.MonitorName;
        string[] ITestMonitor.SchemeIds => MonitorSchemeIds;

        #endregion
        #region ITestMonitor

        ISocketServicesProvider IRequiresProvider<ISocketServicesProvider>.Provider
        {
            get
            {
                return _socketsProvider;
            }
            set
            {
                _socketsProvider = value;
            }
        }

        IDnsResolverProvider IRequiresProvider<IDnsResolverProvider>.Provider
        {
            get
            {
                return _dnsProvider;
            }
            set
            {
                _dnsProvider = value;
            }
        }

        ICommandExecutorSession ITestMonitor.CreateTestSession(CancellationToken cancellationToken)
        {
            return new CommandExecutorSession(_context, cancellationToken);
        }

        void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
        {
            // The providers are copied into the context at this moment, so they must be set before
            // Initialize. A provider set afterwards is not seen by the context or by any session,
            // and sessions created before Initialize receive a null context.
            _context = new MonitorContext(hostContext, _dnsProvider, _socketsProvider);
        }
        #endregion

    }
}
