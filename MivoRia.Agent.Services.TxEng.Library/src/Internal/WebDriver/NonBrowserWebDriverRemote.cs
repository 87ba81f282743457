/*
 * Bridges the transaction interpreter and a monitor test session. Commands arriving with message
 * ids run on the session, and their status code and JSON body are posted back over the interpreter
 * channel. InitializeAndStart creates the session from a new-session command, after which
 * ExecuteWebDriverCommand may be called repeatedly. A delete-session command, or a direct call to
 * EndWebDriver, ends the session and stores its results and total time frame. While a session is
 * active, the object also listens to shared host control events and forwards monitor errors for
 * its own session id. Dispose unsubscribes, disposes the session and drops the channel.
 */
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.WebDriver
{
    internal class NonBrowserWebDriverRemote :
        INonBrowserWebDriverRemote,
        IDisposable,
        ITestExecutionMetricsProvider
    {
        /// <summary>
        /// Set by the first Dispose call so that later calls do nothing.
        /// </summary>
        private bool disposedValue;

        private CancellationToken _CancellationToken { get; }
        private IHostControlEvents _HostControlEvents { get; }
        /// <summary>
        /// Taken from the new-session response with double quotes removed. It is used to pick out
        /// this session's host control errors.
        /// </summary>
        private WebDriverSessionId _SessionId { get; set; }
        private IMessageChannel _MessageChannelToInterpreter { get; set; }
        private ICommandExecutorSession _Session { get; set; }
        private ITestMonitorsDirector _TestsMonitorsDirector { get; }
        /// <summary>
        /// Becomes non-null once the session has been ended, which keeps EndWebDriver from ending
        /// it a second time.
        /// </summary>
        private ITestResults _TestResultsFromWebDriver { get; set; }
        private ITimingProvider _TimingProvider { get; set; }
        private TimeFrame _TotalTestTimeFrame { get; set; }
        private ITxiStopTestExecutionMessageFactory _StopTestExecutionMessageFactory { get; }
        private ITxiWebDriverCommandResponseMessageFactory _WebDriverCommandResponseMessageFactory { get; }
        private IWebDriverEntitySerializer _WebDriverEntitySerializer { get; }
        /// <summary>
        /// Taken in ValidateAndInitialize and used as the start of the total test time frame.
        /// </summary>
        private Timestamp _WebDriverStartTimestamp { get; set; }

        /// <summary>
        /// Null until a new-session command has been validated; it is included in every mapped
        /// error.
        /// </summary>
        public string MonitorSchemeId { get; private set; }

        public NonBrowserWebDriverRemote(CancellationToken cancellationToken,
                                         IHostControlEvents hostControlEvents,
                                         IMessageChannel messageChannelToInterpreter,
                                         ITestMonitorsDirector testMonitorsDirector,
                                         ITimingProvider timingProvider,
                                         ITxiStopTestExecutionMessageFactory stopTestExecutionMessageFactory,
                                         ITxiWebDriverCommandResponseMessageFactory webDriverCommandResponseMessageFactory,
                                         IWebDriverEntitySerializer webDriverEntitySerializer)
        {
            _CancellationToken = cancellationToken;
            _HostControlEvents = hostControlEvents;
            _MessageChannelToInterpreter = messageChannelToInterpreter;
            _TestsMonitorsDirector = testMonitorsDirector;
            _TimingProvider = timingProvider;
            _StopTestExecutionMessageFactory = stopTestExecutionMessageFactory;
            _WebDriverCommandResponseMessageFactory = webDriverCommandResponseMessageFactory;
            _WebDriverEntitySerializer = webDriverEntitySerializer;
        }

        public virtual Tuple<ITestResults, TimeFrame> EndWebDriver()
        {
            // Runs only once per session. Later calls, or calls made before a session exists,
            // return whatever results and time frame are already stored.
            if (_Session != null && _TestResultsFromWebDriver == null)
            {
                _TestResultsFromWebDriver = _Session.EndSession();
                _TotalTestTimeFrame = new TimeFrame(_WebDriverStartTimestamp, _TimingProvider.GetTimestamp());
            }

            return Tuple.Create(_TestResultsFromWebDriver, _TotalTestTimeFrame);
        }

        public virtual TestExecutionMetrics GetExecutionMetrics()
        {
            // Falls back to metrics built from a null value when there is no session, when the
            // session does not provide metrics, or when it returns null.
            var metrics = (_Session as ITestExecutionMetricsProvider)?.GetExecutionMetrics();
            if (metrics == null)
            {
                metrics = TestExecutionMetrics.Create(default(long?));
            }

            return metrics;
        }

        public virtual void ExecuteWebDriverCommand(IWebDriverCommand command, UniqueMessageId messageId)
        {
            // A WebDriverCommandException inside the helper becomes a status and error body, so a
            // response is still posted. Other exceptions propagate before anything is sent, and an
            // invalid message id posts nothing.
            ExecuteWebDriverCommand(command, out var statusCode, out var jsonResponse);
            SendResponseMessageToInterpreter(statusCode, jsonResponse, messageId);
        }

        public virtual void InitializeAndStart(INewSessionCommand command, UniqueMessageId returnMessageId)
        {
            // Starts as success; the catches below replace it with the exception's status.
            ushort statusCode = 200;
            string jsonResponse = null;

            try
            {
                try
                {
                    InitializeAndStart(command, out jsonResponse);
                    // Host control errors are subscribed to only after initialization succeeds, so
                    // a failed start leaves no handler on the shared events.
                    _HostControlEvents.OnSendControlMessage += HostControlEvents_OnSendMessage;
                }
                catch (WebDriverCommandException e)
                {
                    statusCode = (ushort)e.Status;
                    jsonResponse = CreateErrorJsonResponse(e);
                    throw;
                }
                catch (Exception e)
                {
                    // Unexpected exceptions are wrapped only to produce the status and body sent
                    // back; the original exception is what gets rethrown.
                    var error = new UnknownErrorException(MonitorSchemeId, e.Message);
                    statusCode = (ushort)error.Status;
                    jsonResponse = CreateErrorJsonResponse(error);
                    throw;
                }
            }
            finally
            {
                // The finally sends the response on success and failure alike. For example, it
                // sends 200 with the session JSON, or the error's status with an error body.
                if (returnMessageId != UniqueMessageId.Invalid)
                {
                    SendResponseMessageToInterpreter(statusCode, jsonResponse, returnMessageId);
                }
            }
        }

        protected virtual ICommandExecutorSession CreateMonitorTestSession(INewSessionCommand command)
        {
            return CreateMonitorTestSession(command.MonitorSchemeId);
        }

        protected virtual ICommandExecutorSession CreateMonitorTestSession(string monitorSchemeId)
        {
            try
            {
                return _TestsMonitorsDirector.CreateMonitorTestSession(monitorSchemeId, _CancellationToken);
            }
            catch (ArgumentException e)
            {
                // Catch order matters. ArgumentException, NotSupportedException and
                // OperationCanceledException become WebDriver errors carrying the scheme id, and
                // existing WebDriverCommandException instances pass through untouched. Anything
                // else becomes an unknown error.
                throw new InvalidArgumentException(monitorSchemeId, new[] { e.ParamName });
            }
            catch (NotSupportedException e)
            {
                throw new UnsupportedOperationException(monitorSchemeId, e.Message);
            }
            catch (OperationCanceledException)
            {
                throw new SessionNotCreatedException(monitorSchemeId, "session creation canceled due to timeout or system shutdown");
            }
            catch (WebDriverCommandException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnknownErrorException(monitorSchemeId, e.Message);
            }
        }

        protected virtual void ExecuteWebDriverCommand(IWebDriverCommand command, out ushort statusCode, out string jsonResponse)
        {
            statusCode = 200;
            jsonResponse = null;

            try
            {
                try
                {
                    if (_Session != null)
                    {
                        var response = ExecuteWebDriverCommand(command);
                        jsonResponse = CreateJsonResponseFromWebdriverResponse(response);
                    }
                    else
                    {
                        // No session exists before a successful start or after Dispose; this
                        // exception reports that case for the scheme.
                        throw new ScriptUnresolvedPromisesException(MonitorSchemeId);
                    }
                }
                catch (WebDriverCommandException e)
                {
                    // Only WebDriverCommandException failures become a status and error body here;
                    // other exceptions propagate to the caller.
                    statusCode = (ushort)e.Status;
                    jsonResponse = CreateErrorJsonResponse(e);
                }
            }
            finally
            {
                // A delete-session command ends the session in the finally, so results are
                // captured even when the command itself failed.
                if (command is IDeleteSessionCommand)
                {
                    EndWebDriver();
                }
            }
        }

        protected virtual IWebDriverCommandResponse ExecuteWebDriverCommand(IWebDriverCommand command)
        {
            return _Session.ExecuteCommand(command);
        }

        protected virtual IWebDriverCommandResponse ExecuteWebDriverCommand(INewSessionCommand command, ICommandExecutorSession session)
        {
            var response = session.ExecuteCommand(command);
            // A null new-session response is treated as a failed session creation.
            if (response == null)
            {
                throw new SessionNotCreatedException(command.MonitorSchemeId, "monitor returned null response");
            }

            return response;
        }

        protected virtual void InitializeAndStart(INewSessionCommand command, out string jsonResponse)
        {
            // Validation records the scheme id and start timestamp first. Errors raised by the
            // later steps then carry the scheme id, and the time frame begins here.
            ValidateAndInitialize(command);
            var session = CreateMonitorTestSession(command);
            var response = ExecuteWebDriverCommand(command, session);
            // The cast requires a new-session response, and a response of another type makes it
            // throw. Double quotes are stripped from the returned id, so a quoted id and an
            // unquoted one give the same session id.
            _SessionId = new WebDriverSessionId(((INewSessionCommandResponse)response).SessionId.Replace("\"", ""));
            jsonResponse = CreateJsonResponseFromWebdriverResponse(response);
            // The session is stored last, so any earlier failure leaves the object without a
            // session.
            InitializeSession(session);
        }

        protected virtual void InitializeSession(ICommandExecutorSession session)
        {
            _Session = session;
        }

        protected virtual void SendMonitorErrorToInterpreter(string errorCode, string errorMessage)
        {
            var message = _StopTestExecutionMessageFactory.Create(errorCode, errorMessage);
            _MessageChannelToInterpreter.PostMessage(message);
        }

        protected virtual void SendResponseMessageToInterpreter(ushort responseCode, string responseData, UniqueMessageId returnMessageId)
        {
            // Responses are dropped silently once Dispose has cleared the channel, or when the
            // caller has no message id to answer.
            if (_MessageChannelToInterpreter == null || returnMessageId == UniqueMessageId.Invalid)
            {
                return;
            }

            var message = _WebDriverCommandResponseMessageFactory.Create(responseCode, responseData, returnMessageId);
            _MessageChannelToInterpreter.PostMessage(message);
        }

        protected virtual void ValidateAndInitialize(INewSessionCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            MonitorSchemeId = command.MonitorSchemeId;
            _WebDriverStartTimestamp = _TimingProvider.GetTimestamp();
        }

        protected virtual void ThrowInvalidOperationException(string message, Exception innerException)
        {
            throw new InvalidOperationException(message, innerException);
        }

        protected virtual void ThrowNotSupportedException(string message)
        {
            throw new NotSupportedException(message);
        }

        protected virtual void HostControlEvents_OnSendMessage(object sender, HostControlEventArgs args)
        {
            if (args is HostControlErrorEventArgs errorArgs)
            {
                try
                {
                    // Handlers on the shared host control events see errors for every session.
                    // Only errors whose id matches this session's, ignoring case, are forwarded as
                    // stop messages.
                    if (args.SessionId.ToString().Equals(_SessionId.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        SendMonitorErrorToInterpreter(errorArgs.ErrorCode, errorArgs.ErrorMessage);
                    }
                }
                catch (Exception e)
                {
                    // Any failure while forwarding is rethrown as InvalidOperationException, with
                    // the original as its inner exception.
                    ThrowInvalidOperationException("HostControl failed to send monitor error to TxInterp!", e);
                }
            }
            else
            {
                // Only error events are handled; any other event type raises
                // NotSupportedException.
                ThrowNotSupportedException("INTERNAL INTEGRITY FAILURE: Non-Error message was sent to the host. This has not been implemented yet.");
            }
        }

        private string CreateErrorJsonResponse(WebDriverCommandException e)
        {
            try
            {
                // Builds a body of the form {"value": {"error", "message", "stacktrace", "data"}}
                // from the exception, with Data converted to a JSON object.
                var error = new JObject
                {
                    { "error", e.Error },
                    { "message", e.Message },
                    { "stacktrace", e.StackTrace },
                    { "data", JObject.FromObject(e.Data) }
                };

                var response = new JObject
                {
                    { "value", error }
                };

                return response.ToString();
            }
            catch (Exception ex)
            {
                // A failure while building the body is itself reported as an unknown error for the
                // scheme.
                throw new UnknownErrorException(MonitorSchemeId, $"INTERNAL SERIALIZATION ERROR: {ex}");
            }
        }

        private string CreateJsonResponseFromWebdriverResponse(IWebDriverCommandResponse response)
        {
            string jsonResponse;

            if (response != null)
            {
                try
                {
                    var serializedValue = _WebDriverEntitySerializer.Serialize(response);
                    // The serialized response is wrapped as the value member by string
                    // concatenation; for example, a serialized 42 gives { "value": 42 }. A null
                    // response gives a null value below.
                    jsonResponse = "{ \"value\": " + serializedValue + " }";
                }
                catch (Exception e)
                {
                    throw new UnknownErrorException(MonitorSchemeId, $"INTERNAL SERIALIZATION ERROR: {e}");
                }
            }
            else
            {
                jsonResponse = "{ \"value\": null }";
            }

            return jsonResponse;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Unsubscribing here stops the shared host control events from reaching a
                    // disposed object.
                    _HostControlEvents.OnSendControlMessage -= HostControlEvents_OnSendMessage;
                    ((IDisposable)_Session)?.Dispose();
                }

                // Clearing the channel and session makes later responses no-ops and makes later
                // commands report a missing session.
                _MessageChannelToInterpreter = null;
                _Session = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
