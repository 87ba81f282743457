/*
 * Connects the agent host to the SMTP test sessions. The host first sets the socket and DNS
 * providers through the explicit IRequiresProvider properties and then calls Initialize, which
 * bundles them with the host context into one MonitorContext. CreateTestSession passes that shared
 * context to each new CommandExecutorSession. The providers must be set before Initialize, because
 * the context keeps the values it was given then; a session created before Initialize receives a
 * null context.
 */
#region Using Directives

using MivoRia.Agent.Monitor.Sdk.Interfaces;

using System.Threading;

#endregion

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
	/// <summary>
	/// Plugin class.
	/// </summary>
	public class MonitorPlugin : ITestMonitor, IRequiresProvider<ISocketServicesProvider>, IRequiresProvider<IDnsResolverProvider>
	{
		#region Plugin Static Fields

		/// <summary>
		/// These are the cp-smtp and cp-smtps schemes that UriSchemeRecover in MonitorTestSession
		/// turns into smtp or smtps and uses to set the secure flag.
		/// </summary>
		private static readonly string[] MonitorSchemeIds = { "cp-smtp", "cp-smtps" };

		#endregion Plugin Static Fields

		#region Properties

		#region ITestMonitor Implementation

		/// <inheritdoc/>
		string ITestMonitor.Name => "Mivoria Simple Mail Transfer Protocol (SMTP) Test Monitor";

		/// <inheritdoc/>
		string[] ITestMonitor.SchemeIds => MonitorSchemeIds;

		#endregion ITestMonitor Implementation

		#region IRequiresDnsProvider Implementation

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

		/// <inheritdoc/>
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

		#endregion IRequiresDnsProvider Implementation

		#endregion Properties

		#region Member Fields

		private ISocketServicesProvider _socketsProvider;
		private IDnsResolverProvider _dnsProvider;
		private MonitorContext _context;

		#endregion Member Fields

		#region ITestMonitor Methods

		/// <inheritdoc/>
		ICommandExecutorSession ITestMonitor.CreateTestSession(CancellationToken cancellationToken)
		{
			return new CommandExecutorSession(_context, cancellationToken);
		}

		/// <inheritdoc/>
		void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
		{
			// Built once and shared by every later session, so providers assigned after this call
			// do not reach any session.
			_context = new MonitorContext(hostContext, _dnsProvider, _socketsProvider);
		}

		#endregion ITestMonitor Methods
	}
}
