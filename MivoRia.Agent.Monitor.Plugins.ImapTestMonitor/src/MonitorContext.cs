/*
 * Bundles the host context with the DNS and socket providers that IMAP sessions use. Logger,
 * timing provider and timestamp are read through the host context on each access.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
	class MonitorContext : IMonitorContext
	{
		public MonitorContext(ITestMonitorHostContext hostContext, IDnsResolverProvider dnsProvider, ISocketServicesProvider socketsProvider)
		{
			HostContext = hostContext;
			DnsProvider = dnsProvider;
			SocketsProvider = socketsProvider;
		}
		public ITestMonitorHostContext HostContext { get; private set; }
		public IDnsResolverProvider DnsProvider { get; private set; }
		public ISocketServicesProvider SocketsProvider { get; private set; }
		/// <summary>
		/// These pass-throughs dereference HostContext on each access, so a null host context only
		/// fails when one of them is read.
		/// </summary>
		public ILoggerServices LoggerServices { get { return HostContext.Logger; } }
		public ITimingProvider TimingProvider { get { return HostContext.TimingProvider; } }
		/// <summary>
		/// Each read calls the timing provider again and returns a new timestamp.
		/// </summary>
		public Timestamp CurrentTimestamp { get { return TimingProvider.GetTimestamp(); } }
	}
}
