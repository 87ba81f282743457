using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
	/// <summary>
	/// Context encapsulation class
	/// </summary>
	internal class MonitorContext
	{
		#region Public Properties

		/// <summary>
		/// Gets a reference to Test Monitor Host controller.
		/// </summary>
		public ITestMonitorHostContext HostContext
		{
			// The host context is set only by the constructor. Logger, timing provider and current
			// timestamp are read through it on every access, so it must not be null when they are
			// used.
			get;
			private set;
		}

		/// <summary>
		/// Gets a reference to DNS provider.
		/// </summary>
		public IDnsResolverProvider DnsProvider
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a reference to sockets provider.
		/// </summary>
		public ISocketServicesProvider SocketsProvider
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a logger.
		/// </summary>
		public ILoggerServices LoggerServices => HostContext.Logger;

		/// <summary>
		/// Gets a timing provider.
		/// </summary>
		public ITimingProvider TimingProvider => HostContext.TimingProvider;

		/// <summary>
		/// Gets a current <see cref="Timestamp"/>.
		/// </summary>
		public Timestamp CurrentTimestamp => TimingProvider.GetTimestamp();

		#endregion Public Properties

		#region Constructor

		/// <summary>
		/// Constructs a new instance of class
		///  <see cref="MonitorContext"/>.
		/// </summary>
		/// <param name="hostContext">A reference to Host context controller.</param>
		/// <param name="dnsProvider">A reference to DNS provider.</param>
		/// <param name="socketsProvider">A reference to sockets provider.</param>
		public MonitorContext(
			ITestMonitorHostContext hostContext,
			IDnsResolverProvider dnsProvider,
			ISocketServicesProvider socketsProvider)
		{
			// Providers are stored as given without checks. A null provider shows up only when a
			// test first uses it.
			HostContext = hostContext;

			DnsProvider = dnsProvider;

			SocketsProvider = socketsProvider;
		}

		#endregion Constructor
	}
}
