/*
 * Central factory for the IMAP monitor: one instance implements all four factory interfaces
 * explicitly and passes itself to the sessions it creates, so they can build further objects. The
 * monitor context is created once, in the constructor, and cached for every later request. The
 * cancellation token passed to the command executor factory is stored, and test sessions created
 * afterwards receive it. Executor sessions must therefore be created first, because a test session
 * created earlier gets the default token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Plugins.LogDecorator;
using MivoRia.Agent.Diagnostics.CpuUsageProbe;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Factories;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.Factories
{
	internal class ImapObjectFactory : IImapCommandExecutorSessionFactory, ILoggerServicesFactory, IMonitorContextFactory, IMonitorTestSessionFactory
	{		
		private const string MonitorPrefix = "imap";
		/// <summary>
		/// A single CPU probe is shared by every command executor session this factory creates,
		/// while each session gets its own TestRunCpuTicksAggregator.
		/// </summary>
		private readonly ICpuProbe _cpuProbe = new NetPluginCpuProbe(new LinuxCpuTimeReader(), new LinuxCurrentThreadIdProvider());
		private CancellationToken _cancellationToken = default;

		private readonly ITestMonitorHostContext _hostContext;
		private IMonitorContext _monitorContext;
		private IDnsResolverProvider _dnsProvider;
		private ISocketServicesProvider _socketsProvider;

		public ImapObjectFactory(ITestMonitorHostContext hostContext, IDnsResolverProvider dnsProvider, ISocketServicesProvider socketsProvider)
		{
			_hostContext = hostContext ?? throw new ArgumentNullException(nameof(hostContext));
			_dnsProvider = dnsProvider ?? throw new ArgumentNullException(nameof(dnsProvider));
			_socketsProvider = socketsProvider ?? throw new ArgumentNullException(nameof(socketsProvider));

			// Goes through the cached path in IMonitorContextFactory.Create, so _monitorContext is
			// set before any other member runs.
			_monitorContext = ((IMonitorContextFactory)this).Create();
		}

		#region ILoggerServicesFactory
		ILoggerServices ILoggerServicesFactory.Create(string uniqueId, IReadOnlyDictionary<string, object> capabilities)
		{ 
			// A null, empty or whitespace id raises ArgumentOutOfRangeException, and a null
			// capabilities dictionary raises ArgumentNullException.
			VerifyArgument(uniqueId, nameof(uniqueId));

			if (capabilities == null)
			{
				throw new ArgumentNullException(nameof(capabilities));
			}

			return new LoggerServices(_hostContext.Logger, MonitorPrefix, uniqueId, capabilities);
		}
		#endregion

		#region ImapCommandExecutorSessionFactory
		ICommandExecutorSession IImapCommandExecutorSessionFactory.Create(CancellationToken cancellationToken)
		{
			_cancellationToken = cancellationToken;
			return new CommandExecutorSession(this, cancellationToken, _cpuProbe, new TestRunCpuTicksAggregator(), _hostContext.Logger);
		}
		#endregion
		
		#region IMonitorContextFactory
		IMonitorContext IMonitorContextFactory.Create()
		{
			if (_monitorContext == null)
			{
				_monitorContext = new MonitorContext(_hostContext, _dnsProvider, _socketsProvider);
			}

			return _monitorContext;
		}
		#endregion

		#region IImapTestSessionFactory
		IWebDriverSession IMonitorTestSessionFactory.Create()
		{
			return new MonitorTestSession(((IMonitorContextFactory)this).Create(), this, _cancellationToken);
		}
		#endregion

		#region Local Functions	
		private void VerifyArgument(string paramValue, string paramName)
		{
			if (string.IsNullOrWhiteSpace(paramValue))
			{
				throw new ArgumentOutOfRangeException(paramName);
			}
		}
		#endregion
	}
}
