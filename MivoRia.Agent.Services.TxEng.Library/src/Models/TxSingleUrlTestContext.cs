/*
 * Runs a single-URL test as a fixed sequence of WebDriver commands: it opens a session whose
 * capabilities come from the first URL's scheme, navigates to that URL, deletes the session, then
 * ends the driver and finalizes the results. StartExecution runs the base-class setup and then
 * hands control to ExecuteSingleUrlTxTest. Three helpers build the command inputs, each by taking
 * a fresh object from its factory and setting one value through the object's mutable interface. On
 * success, failure or cancellation, the finally block dispatches the results and ends the test.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;
using MivoRia.Agent.Foundation.Object.Processes;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;
using MivoRia.Agent.Services.TxEng.Library.Internal;
using MivoRia.Agent.Services.TxEng.Library.Internal.BusinessObjects;
using MivoRia.Agent.Services.TxEng.Library.Internal.WebDriver;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;
using System.Linq;

namespace MivoRia.Agent.Services.TxEng.Library.Models {
    /// <summary>
    /// This type is responsible for handling the execution of a single-url test
    /// utilized when redirect-following is to be employed
    /// </summary>
    internal class TxSingleUrlTestContext : TxTestContext {
        /// <summary>
        /// Each verb and path pair picks the command that CreateWebDriverCommand builds, as the
        /// casts below show: POST with "session" opens a session, POST with "url" navigates, and
        /// DELETE with "session" deletes the session.
        /// </summary>
        private const string PostMethod = "POST";
        private const string DeleteMethod = "DELETE";
        private const string SessionCommandPath = "session";
        private const string NavigateToCommandPath = "url";

        /// <summary>
        /// Set once by the constructor, each of these factories feeds one of the Initialize helpers
        /// at the bottom of the class.
        /// </summary>
        private INewSessionCommandParametersFactory _NewSessionCommandParametersFactory { get; }

        private IWebDriverCapabilitiesFactory _WebDriverCapabilitiesFactory { get; }

        private INavigateToCommandParametersFactory _NavigateToCommandParametersFactory { get; }

        public TxSingleUrlTestContext(ICancellationToken cancellationToken,
            IMessageDispatcher messageDispatcher, IMessagingProvider messagingProvider,
            ITxTestContextPolicy policy, IPlatform platform,
            IStepResultsFactory stepResultsFactory,
            ITestSettingsPolicy testSettingsPolicy,
            ITransactionResultAvailableMessageFactory resultMessageFactory,
            ITxiExecuteScriptMessageFactory executeScriptMessageFactory,
            ITxEnvelopeFactory envelopeFactory,
            ITestResultsFactory resultsFactory,
            IProcessWatcher processWatcher,
            INonBrowserWebDriverRemoteFactory webDriverRemoteFactory,
            IWebDriverCommandFactory webDriverCommandFactory,
            IProxySettingsFactory proxySettingsFactory,
            IProxyConfigPolicy proxyConfigPolicy,
            IMessageHandler<ITxiExecuteWebDriverCommandMessage> executeWebDriverCommandMessageHandler,
            IMessageHandler<ITxiScriptCompleteMessage> txScriptCompleteMessageHandler,
            ITestTimeoutCalculator testTimeoutCalculator,
            ITimingProvider timingProvider,
            INewSessionCommandParametersFactory newSessionCommandParametersFactory,
            IWebDriverCapabilitiesFactory webDriverCapabilitiesFactory,
            INavigateToCommandParametersFactory navigateToCommandParametersFactory) :

            base(cancellationToken, messageDispatcher, messagingProvider,
                policy, platform, stepResultsFactory,
                testSettingsPolicy, resultMessageFactory,
                executeScriptMessageFactory, envelopeFactory, resultsFactory,
                processWatcher, webDriverRemoteFactory, webDriverCommandFactory,
                proxySettingsFactory, proxyConfigPolicy, executeWebDriverCommandMessageHandler,
                txScriptCompleteMessageHandler, testTimeoutCalculator, timingProvider) {

            _NewSessionCommandParametersFactory = newSessionCommandParametersFactory;
            _WebDriverCapabilitiesFactory = webDriverCapabilitiesFactory;
            _NavigateToCommandParametersFactory = navigateToCommandParametersFactory;
        }

        /// <summary>
        /// Setup runs first, and the test then uses the base-class _TxEnvelope alongside the
        /// incoming envelope.
        /// </summary>
        public override void StartExecution(ITestEnvelope testEnvelope, MicroserviceAddress sourceAddress) {
            SetupStartExecution(testEnvelope, sourceAddress);

            ExecuteSingleUrlTxTest(_TxEnvelope, testEnvelope);
        }

        protected virtual void ExecuteSingleUrlTxTest(ITxEnvelope txEnvelope, ITestEnvelope testEnvelope) {
            // Status stays null on success; only the finally block sets it, and only when the
            // results were cleared.
            var status = (string)null;

            try {
                var newSessionCommand = (INewSessionCommand2)CreateWebDriverCommand(PostMethod, SessionCommandPath);

                // Only the first URL is used. Its scheme becomes the capabilities' BrowserName,
                // and an empty Urls list makes First throw, which the general catch handles.
                var capabilities = InitializeWebDriverCapabilities(testEnvelope.Test.Test.Urls.First().Scheme);

                var newSessionCommandParameters = InitializeSessionCommandParameters(capabilities);

                newSessionCommand.Initialize(newSessionCommandParameters, testEnvelope.Test, _ProxySettingsFactory.Create(_ProxyPolicy));

                // NonBrowserSingleUrl mode is passed here, and this command, like the two that
                // follow, carries UniqueMessageId.Invalid.
                DoWebDriverNewSessionCommand(newSessionCommand, UniqueMessageId.Invalid, TestExecutionMode.NonBrowserSingleUrl);

                var navigateToCommand = (INavigateToCommand2)CreateWebDriverCommand(PostMethod, NavigateToCommandPath);

                var navigateToCommandParameters =
                    InitializeNavigateToCommandParameters(testEnvelope.Test.Test.Urls.First().ToString());

                // _WebDriver.MonitorSchemeId is read only after the new-session command has run.
                navigateToCommand.Initialize(navigateToCommandParameters, _WebDriver.MonitorSchemeId);

                _WebDriver.ExecuteWebDriverCommand(navigateToCommand, UniqueMessageId.Invalid);

                var deleteSessionCommand = (IDeleteSessionCommand)CreateWebDriverCommand(DeleteMethod, SessionCommandPath);

                deleteSessionCommand.Initialize(null);

                _WebDriver.ExecuteWebDriverCommand(deleteSessionCommand, UniqueMessageId.Invalid);

                // The returned pair is split: Item2 becomes the total test time and Item1 goes to
                // FinalizeResults as its last argument.
                var endWebDriverResult = _WebDriver.EndWebDriver();

                _TestTotalTime = endWebDriverResult.Item2;

                FinalizeResults(txEnvelope, null, null, endWebDriverResult.Item1);
            }
            catch (OperationCanceledException) {
                // Cancellation is rethrown untouched, so it bypasses both failure handlers, but
                // the finally block still dispatches the results and ends the test.
                throw;
            }
            catch (FatalPluginMonitorException fpme) {
                // Results are cleared before the handler runs, so the finally block marks this run
                // with the drop-test status.
                OnTestFailureSetTestResultsToNull();

                // The monitor name is read from the exception's Data dictionary under
                // "monitorName", and the test id, message and inner exception are passed along
                // with it.
                HandleFatalPluginMonitorException(fpme.Data["monitorName"], fpme.TestId, fpme.Message,
                    fpme.InnerException);
            }
            catch (Exception e) {
                // Any other failure, including an InvalidCastException from the command casts
                // above, also clears the results and reports the message and stack trace.
                OnTestFailureSetTestResultsToNull();

                HandleGeneralWebDriverCommandException(e.Message, e.StackTrace);
            }
            finally {
                // is this Tx-Eng drop test case?
                if (_TestEnvelope.TestResults == null)
                    status = "Handle TxEng drop test.";

                // Dispatch always comes before EndTest, and a null status marks a run that
                // completed normally.
                DispatchTransactionResultsAvailable(_TestEnvelope, status);

                EndTest();
            }
        }

        /// <summary>
        /// The factory's object is cast to its mutable interface to set the Url, and the same
        /// instance is returned through its read-only interface. If the factory's product lacks
        /// that interface, the cast throws and the general catch above handles it.
        /// </summary>
        protected virtual INavigateToCommandParameters InitializeNavigateToCommandParameters(string url) {
            var commandParameters = _NavigateToCommandParametersFactory.Create();

            var mutableCommandParameters = (INavigateToCommandParametersMutable)commandParameters;

            mutableCommandParameters.Url = url;

            return commandParameters;
        }

        /// <summary>
        /// The session parameters follow the same pattern, carrying the capabilities as
        /// DesiredCapabilities.
        /// </summary>
        protected virtual INewSessionCommandParameters InitializeSessionCommandParameters(IWebDriverCapabilities webDriverCapabilities) {
            var commandParameters = _NewSessionCommandParametersFactory.Create();

            var mutableCommandParameters = (INewSessionCommandParametersMutable)commandParameters;

            mutableCommandParameters.DesiredCapabilities = webDriverCapabilities;

            return commandParameters;
        }

        /// <summary>
        /// The caller passes the URL's scheme here, so an https URL gives a BrowserName of "https".
        /// </summary>
        protected virtual IWebDriverCapabilities InitializeWebDriverCapabilities(string monitorSchemeId) {
            var capabilities = _WebDriverCapabilitiesFactory.Create();

            var mutableCapabilities = (IWebDriverCapabilitiesMutable)capabilities;

            mutableCapabilities.BrowserName = monitorSchemeId;

            return capabilities;
        }
    }
}
