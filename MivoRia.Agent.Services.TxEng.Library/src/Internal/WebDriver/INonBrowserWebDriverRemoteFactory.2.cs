/*
 * Builds a non-browser web driver remote for an execution mode, with a cancellation token and an
 * interpreter message channel.
 */
using System.Threading;

using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.WebDriver;

internal interface INonBrowserWebDriverRemoteFactory
{
	INonBrowserWebDriverRemote Create(
		TestExecutionMode testExecutionMode,
		CancellationToken cancellationToken,
		IMessageChannel messageChannelToInterpreter);
}
