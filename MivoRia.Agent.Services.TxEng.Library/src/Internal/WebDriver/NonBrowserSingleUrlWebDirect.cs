/*
 * A variant of NonBrowserWebDriverRemote for single-URL tests that drives the monitor session
 * directly instead of answering the interpreter. Commands run through the base class's plain
 * session call and their responses are discarded. The message ids passed in are ignored, so
 * nothing is posted back over the channel. Starting validates the command, creates the monitor
 * session, runs the new-session command and installs the session, without recording a session id
 * or subscribing to host control errors.
 */
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using System.Threading;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.WebDriver
{
    internal class NonBrowserSingleUrlWebDirect : NonBrowserWebDriverRemote
    {
        public NonBrowserSingleUrlWebDirect(CancellationToken cancellationToken,
                                            IHostControlEvents hostControlEvents,
                                            IMessageChannel messageChannelToInterpreter,
                                            ITestMonitorsDirector testMonitorsDirector,
                                            ITimingProvider timingProvider,
                                            ITxiStopTestExecutionMessageFactory stopTestExecutionMessageFactory,
                                            ITxiWebDriverCommandResponseMessageFactory webDriverCommandResponseMessageFactory,
                                            IWebDriverEntitySerializer webDriverEntitySerializer) :
            base(cancellationToken,
                 hostControlEvents,
                 messageChannelToInterpreter,
                 testMonitorsDirector,
                 timingProvider,
                 stopTestExecutionMessageFactory,
                 webDriverCommandResponseMessageFactory,
                 webDriverEntitySerializer)
        {
        }

        public override void ExecuteWebDriverCommand(IWebDriverCommand command, UniqueMessageId messageId)
        {
            try
            {
                try
                {
                    base.ExecuteWebDriverCommand(command);
                }
                catch (WebDriverCommandException e)
                {
                    // Command failures go to an overridable hook that does nothing by default, so
                    // they are swallowed. Exceptions of other types still propagate.
                    HandleWebDriverCommandException(e.Message, e.StackTrace);
                }
            }
            finally
            {
                // The finally ensures a delete-session command ends the session and captures
                // results even when the command failed.
                if (command is IDeleteSessionCommand)
                {
                    EndWebDriver();
                }
            }
        }

        public override void InitializeAndStart(INewSessionCommand command, UniqueMessageId returnMessageId)
        {
            base.ValidateAndInitialize(command);
            var session = base.CreateMonitorTestSession(command);
            // Any failure here propagates to the caller unchanged. The session is installed only
            // after the new-session command has succeeded.
            base.ExecuteWebDriverCommand(command, session);
            base.InitializeSession(session);
        }

        protected virtual void HandleWebDriverCommandException(string message, string stackTrace)
        {
        }
    }
}
