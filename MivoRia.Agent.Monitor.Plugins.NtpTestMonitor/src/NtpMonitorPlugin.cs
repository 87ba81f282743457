using System.Threading;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor
{
    /// <summary>
    /// Test monitor for cp-ntp; the host sets both providers, then calls Initialize before any
    /// session is created.
    /// </summary>
    public class NtpMonitorPlugin : ITestMonitor, IRequiresProvider<ISocketServicesProvider>, IRequiresProvider<IDnsResolverProvider>
    {
        public const string MonitorName = "Mivoria Network Time Protocol (NTP) Text Monitor";

        /// <summary>
        /// One array is shared by every instance and returned by SchemeIds, so callers must not
        /// change it.
        /// </summary>
        private static readonly string[] MonitorSchemeIds = { "cp-ntp" };

        private IDnsResolverProvider _dnsProvider;
        private ISocketServicesProvider _socketsProvider;
        private INtpCommandExecutorSessionFactory _sessionFactory;

        IDnsResolverProvider IRequiresProvider<IDnsResolverProvider>.Provider
        {
            get => _dnsProvider;
            set => _dnsProvider = value;
        }

        ISocketServicesProvider IRequiresProvider<ISocketServicesProvider>.Provider
        {
            get => _socketsProvider;
            set => _socketsProvider = value;
        }

        public string Name => MonitorName;

        public string[] SchemeIds => MonitorSchemeIds;

        public void Initialize(ITestMonitorHostContext hostContext)
        {
            // The factory gets the provider values held now, so both providers must be set before
            // Initialize; a provider set later does not reach the factory.
            _sessionFactory = new NtpObjectFactory(hostContext, _dnsProvider, _socketsProvider);
        }

        public ICommandExecutorSession CreateTestSession(CancellationToken cancellationToken)
        {
            // Initialize must have run first; until then the factory is null.
            return _sessionFactory.Create(cancellationToken);
        }
    }
}
