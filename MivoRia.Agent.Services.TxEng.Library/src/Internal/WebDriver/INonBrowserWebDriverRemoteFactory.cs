/*
 * Builds a non-browser web driver for an execution mode, given a cancellation token and the
 * message channel used to reach the interpreter.
 */
using System.Threading;
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.WebDriver
{
    internal interface INonBrowserWebDriverRemoteFactory
    {
        INonBrowserWebDriverRemote Create(TestExecutionMode testExecutionMode,
                                          CancellationToken cancellationToken,
                                          IMessageChannel messageChannelToInterpreter);
    }
}
