/*
 * Entry point of the IMAP monitor. The host sets the socket and DNS providers through the
 * IRequiresProvider properties, then calls Initialize, which builds the object factory from the
 * host context and those providers. CreateTestSession hands out each new command executor session
 * through that factory. Providers set after Initialize are not seen by a factory that is already
 * built.
 */
using System.Threading;

using MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.Factories;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    /// <summary>
    /// Monitor Plugin object
    /// </summary>
    public class MonitorPlugin : ITestMonitor, IRequiresProvider<ISocketServicesProvider>, IRequiresProvider<IDnsResolverProvider>
    {
        #region Monitor Identification

        /// <summary>
        /// Monitor name
        /// </summary>
        public const string MonitorName = "Mivoria IMAP Test Monitor";

        /// <summary>
        /// URL schemes this monitor answers to, returned as SchemeIds.
        /// </summary>
        static readonly string[] ImapMonitorSchemeIds = new string[] { "cp-imap", "cp-imaps" };

        #endregion

        #region Object Creation

        MonitorContext _context;
        IDnsResolverProvider _dnsProvider;
        ImapObjectFactory _objectFactory;
        ISocketServicesProvider _socketsProvider;

        /// <summary>
        /// Virtual so a subclass can supply another session factory. It is null until Initialize
        /// has run, so calling CreateTestSession before Initialize throws NullReferenceException.
        /// </summary>
        internal virtual IImapCommandExecutorSessionFactory CommandExecutorSessionFactory => _objectFactory;

        /// <summary>
        /// Only stored here; the value is read when Initialize builds the factory.
        /// </summary>
        ISocketServicesProvider IRequiresProvider<ISocketServicesProvider>.Provider {
            get => _socketsProvider;
            set => _socketsProvider = value;
        }

        IDnsResolverProvider IRequiresProvider<IDnsResolverProvider>.Provider {
            get =>  _dnsProvider;
            set => _dnsProvider = value;
        }

        #endregion

        #region ITestMonitor

        string ITestMonitor.Name => MonitorName;

        string[] ITestMonitor.SchemeIds => ImapMonitorSchemeIds;

        ICommandExecutorSession ITestMonitor.CreateTestSession(CancellationToken cancellationToken)
        {
            return CommandExecutorSessionFactory.Create(cancellationToken);
        }

        void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
        {
            // Set up session context
            CreateObjectFactory(hostContext, _dnsProvider, _socketsProvider);
        }

        #endregion ITestMonitor

        void CreateObjectFactory(ITestMonitorHostContext hostContext, IDnsResolverProvider dnsProvider, ISocketServicesProvider socketsProvider)
        {
            _objectFactory = new ImapObjectFactory(hostContext, dnsProvider, socketsProvider);
        }
    }
}
