/*
 * Plugin entry point for the cp-imap and cp-imaps schemes. The host sets the socket and DNS
 * providers through IRequiresProvider, then calls Initialize, which builds the object factory with
 * those providers. CreateTestSession then hands each cancellation token to that factory. Providers
 * assigned after Initialize do not reach the factory. Calling CreateTestSession before Initialize
 * finds no factory.
 */
using System.Threading;

using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.FactoryInterfaces;


namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
	public class MonitorPlugin : ITestMonitor, IRequiresProvider<ISocketServicesProvider>, IRequiresProvider<IDnsResolverProvider>
	{
		public const string MonitorName = "Mivoria IMAP Test Monitor";

		/// <summary>
		/// Returns null until Initialize has run; being virtual, it can be overridden by a derived
		/// class.
		/// </summary>
		internal virtual IImapCommandExecutorSessionFactory CommandExecutorSessionFactory { get { return _objectFactory; } }
		string ITestMonitor.Name { get { return MonitorName; } }
		string[] ITestMonitor.SchemeIds { get { return ImapMonitorSchemeIds; } }

		static readonly string[] ImapMonitorSchemeIds = new string[] { "cp-imap", "cp-imaps" };

		MonitorContext _context;
		IDnsResolverProvider _dnsProvider;
		ImapObjectFactory _objectFactory;
		ISocketServicesProvider _socketsProvider;

		ISocketServicesProvider IRequiresProvider<ISocketServicesProvider>.Provider { get { return _socketsProvider; } set { _socketsProvider = value; } }
		IDnsResolverProvider IRequiresProvider<IDnsResolverProvider>.Provider { get { return _dnsProvider; } set { _dnsProvider = value; } }

		ICommandExecutorSession ITestMonitor.CreateTestSession(CancellationToken cancellationToken)
		{
			return CommandExecutorSessionFactory.Create(cancellationToken);
		}

		void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
		{
			// Passes the providers as they are at this moment, so the host must set both before
			// calling Initialize.
			CreateObjectFactory(hostContext, _dnsProvider, _socketsProvider);
		}

		void CreateObjectFactory(ITestMonitorHostContext hostContext, IDnsResolverProvider dnsProvider, ISocketServicesProvider socketsProvider)
		{
			_objectFactory = new ImapObjectFactory(hostContext, dnsProvider, socketsProvider);
		}
	}
}
