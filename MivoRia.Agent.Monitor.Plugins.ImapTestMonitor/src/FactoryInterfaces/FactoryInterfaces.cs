/*
 * Declares four single-method factory contracts: for command executor sessions, logger services,
 * the monitor context and test sessions. ImapObjectFactory implements all of them explicitly.
 */
using System.Collections.Generic;
using System.Threading;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.FactoryInterfaces
{
	internal interface IImapCommandExecutorSessionFactory
	{
		ICommandExecutorSession Create(CancellationToken cancellationToken);
	}

	internal interface ILoggerServicesFactory
	{
		ILoggerServices Create(string uniqueId, IReadOnlyDictionary<string, object> capabilities);
	}

	internal interface IMonitorContextFactory
	{
		IMonitorContext Create();
	}

	internal interface IMonitorTestSessionFactory
	{
		IWebDriverSession Create();
	}
}
