/*
 * Entry point of the SMTP monitor plugin. The host sets the socket and DNS providers through the
 * IRequiresProvider properties, then calls Initialize, which builds the object factory from those
 * providers and the host context. CreateTestSession delegates to that factory, passing the
 * caller's cancellation token. The providers have to be set before Initialize, because the factory
 * receives the values held at that moment and setting them later does not reach it.
 */
using MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor.Factories;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    public class MonitorPlugin : ITestMonitor, IRequiresProvider<ISocketServicesProvider>, IRequiresProvider<IDnsResolverProvider>
    {
        /// <summary>
        /// Scheme identifiers claimed by this monitor; the test session maps them back to smtp and
        /// smtps.
        /// </summary>
        private static readonly string[] SmtpMonitorSchemeIds = new[] { "cp-smtp", "cp-smtps" };

        public const string MonitorName = "Mivoria SMTP Monitor";

        private IDnsResolverProvider _dnsProvider;

        private SmtpObjectFactory _objectFactory;
        private ISocketServicesProvider _socketsProvider;

        /// <summary>
        /// Returns null until Initialize has run, so CreateTestSession depends on Initialize being
        /// called first.
        /// </summary>
        internal virtual ISmtpCommandExecutorSessionFactory CommandExecutorSessionFactory
        {
            get { return _objectFactory; }
        }

        string ITestMonitor.Name
        {
            get { return MonitorName; }
        }

        string[] ITestMonitor.SchemeIds
        {
            get { return SmtpMonitorSchemeIds; }
        }

        ISocketServicesProvider IRequiresProvider<ISocketServicesProvider>.Provider
        {
            get { return _socketsProvider;}
            set { _socketsProvider = value;}
        }

        IDnsResolverProvider IRequiresProvider<IDnsResolverProvider>.Provider
        {
            get { return _dnsProvider;}
            set { _dnsProvider = value;}
        }

        ICommandExecutorSession ITestMonitor.CreateTestSession(CancellationToken cancellationToken)
        {
            return CommandExecutorSessionFactory.Create(cancellationToken);
        }

        void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
        {
            CreateObjectFactory(hostContext,_dnsProvider,_socketsProvider);
        }

        public MonitorPlugin()
        {
        }

        private void CreateObjectFactory(ITestMonitorHostContext hostContext, IDnsResolverProvider dnsProvider, ISocketServicesProvider socketsProvider)
        {
            _objectFactory = new SmtpObjectFactory(hostContext, dnsProvider, socketsProvider);
        }
    }
}
