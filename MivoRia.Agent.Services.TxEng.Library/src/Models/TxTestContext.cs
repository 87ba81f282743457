/*
 * Runs one transaction test by starting a Node.js interpreter process, sending it the transaction
 * script, and then carrying out the WebDriver commands the interpreter sends back until it reports
 * that the script is complete. StartExecution checks its inputs, arms the session timeout and
 * builds the transaction envelope. It then starts the interpreter through the process watcher on
 * an output channel named after the watcher, and posts the execute-script message. Two message
 * handlers route interpreter replies to HandleInterpreterMessage, keyed by the id of that
 * execute-script message: a new-session command creates the remote WebDriver, later commands run
 * on it, and a script-complete message ends the WebDriver, merges the results and dispatches them.
 * The completion path and each failure path end in EndTest, which unregisters the instance,
 * disposes resources and raises TestEnded, while many empty protected virtual hooks leave logging
 * and reactions to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Logging;
using MivoRia.Agent.Foundation.Object.Processes;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Messaging;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;
using MivoRia.Agent.Services.TxEng.Library.Interfaces;
using MivoRia.Agent.Services.TxEng.Library.Internal;
using MivoRia.Agent.Services.TxEng.Library.Internal.BusinessObjects;
using MivoRia.Agent.Services.TxEng.Library.Internal.Handlers;
using MivoRia.Agent.Services.TxEng.Library.Internal.WebDriver;

using JetBrains.Annotations;

namespace MivoRia.Agent.Services.TxEng.Library.Models;

internal class TxTestContext : ITxTestContext
{
    private const string DeleteMethod = "DELETE";

    /// <summary>
    /// Key under which the interpreter's ResultsData carries the script's global variables;
    /// FinalizeResults copies that value into the first monitor results.
    /// </summary>
    private const string ResultsDataGlobalVariablesKey = "globalVariables";

    private const string SessionCommandPath = "session";

    /// <summary>
    /// Only the presence of this ContextSettings key is checked, never its value; when present,
    /// CreateContextData uses the heartbeat step limit instead of the normal one.
    /// </summary>
    private const string HeartbeatTestIdentifierKey = "IsHeartbeatTest";

    /// <summary>
    /// Guards ReportExecutionMetrics so metrics are collected at most once per context.
    /// </summary>
    private bool _ExecutionMetricsReported;
    /// <summary>
    /// CPU ticks read from the remote WebDriver when metrics are reported; stays null if there is
    /// no WebDriver or it returns no metrics.
    /// </summary>
    private TestExecutionCpuTicks _ExecutionCpuTicks;

    /// <summary>
    /// Raised by OnTestEnded only after EndTest has disposed the context, so subscribers receive an
    /// instance that is already disposed.
    /// </summary>
    public event EventHandler<EventArgs> TestEnded;

    private ICancellationToken _CancellationToken { get; }

    private ITxiExecuteScriptMessageFactory _ExecuteScriptMessageFactory { get; }

    private IMessageDispatcher _MessageDispatcher { get; }

    private IMessagingProvider2 _MessagingProvider { get; }

    private IPlatform _Platform { get; }

    private IStepResultsFactory _StepResultsFactory { get; }

    private ITestSettingsPolicy _TestSettingsPolicy { get; }

    private ITxTestContextPolicy _Policy { get; }

    private ITransactionResultAvailableMessageFactory _ResultMessageFactory { get; }

    private ITestResultsFactory _TestResultsFactory { get; }

    private ITxEnvelopeFactory _TxEnvelopeFactory { get; }

    private IWebDriverCommandFactory _WebDriverCommandFactory { get; }

    private INonBrowserWebDriverRemoteFactory _WebDriverRemoteFactory { get; }

    /// <summary>
    /// Cleared to null by Dispose after its three event handlers have been detached.
    /// </summary>
    private IProcessWatcher _ProcessWatcher { get; set; }

    private ITestTimeoutCalculator _TestTimeoutCalculator { get; set; }

    /// <summary>
    /// This and the next handler are the injected IMessageHandler objects cast to
    /// IHandleInterpreterResponseMessage; they route interpreter replies to this instance by
    /// message id.
    /// </summary>
    private readonly IHandleInterpreterResponseMessage _ExecuteWebDriverCommandMessageHandler;

    private readonly IHandleInterpreterResponseMessage _TxScriptCompleteMessageHandler;

    private readonly ITimingProvider _TimingProvider;

    /// <summary>
    /// Set by Dispose(bool) on its first run, so any later Dispose call, for example one made after
    /// EndTest, does nothing.
    /// </summary>
    private bool _disposedValue;

    /// <summary>
    /// Created with the context and armed in SetupStartExecution with the maximum test time; its
    /// token is given to the remote WebDriver, and Dispose cancels it and then disposes it.
    /// </summary>
    private CancellationTokenSource _TestSessionTimeoutTokenSource { get; set; } = new CancellationTokenSource();

    protected IProxySettingsFactory _ProxySettingsFactory { get; }

    protected IProxyConfigPolicy _ProxyPolicy { get; }

    /// <summary>
    /// Becomes true on the first script-complete message, so any later one only reaches
    /// SkippingRepeatedScriptCompleteHandling.
    /// </summary>
    protected bool _HasScriptCompletionAlreadyHappened { get; set; } = false;

    protected ITxEnvelope _TxEnvelope { get; set; }

    /// <summary>
    /// Output channel to the interpreter, opened in LaunchInterpreter; SendExecuteScriptMessage and
    /// the remote WebDriver both post on it, so LaunchInterpreter must run before either of them.
    /// </summary>
    private IMessageChannel _MessageChannelToInterpreter { get; set; }

    private MicroserviceAddress _SourceAddress { get; set; }

    /// <summary>
    /// Id of the execute-script message; both handlers register this instance under it, and EndTest
    /// and HandleScriptCompleteMessage unregister it under the same id.
    /// </summary>
    private UniqueMessageId _TestContextMessageId { get; set; }

    /// <summary>
    /// Set by HandleScriptCompleteMessage from EndWebDriver; if no session was ever created it
    /// stays null, and null is what gets passed on to the results factory.
    /// </summary>
    private ITestResults _TestResultsFromWebDriver { get; set; }

    protected ITestEnvelope _TestEnvelope { get; set; }

    /// <summary>
    /// Time frame returned by EndWebDriver; FinalizeResults stores it in the monitor results as the
    /// total test time frame.
    /// </summary>
    protected TimeFrame _TestTotalTime { get; set; }

    protected INonBrowserWebDriverRemote _WebDriver { get; set; }

    /// <summary>
    /// Only stores its dependencies. The messaging provider and both message handlers are cast to
    /// wider interfaces, so an injected object that lacks one of them makes construction fail with
    /// InvalidCastException.
    /// </summary>
    public TxTestContext(
        ICancellationToken cancellationToken,
        IMessageDispatcher messageDispatcher,
        IMessagingProvider messagingProvider,
        [NotNull][Dependency] ITxTestContextPolicy policy,
        IPlatform platform,
        [NotNull][Dependency] IStepResultsFactory stepResultsFactory,
        [NotNull][Dependency] ITestSettingsPolicy testSettingsPolicy,
        [NotNull][Dependency] ITransactionResultAvailableMessageFactory resultMessageFactory,
        ITxiExecuteScriptMessageFactory executeScriptMessageFactory,
        [NotNull][Dependency] ITxEnvelopeFactory envelopeFactory,
        [NotNull][Dependency] ITestResultsFactory resultsFactory,
        [NotNull][Dependency] IProcessWatcher processWatcher,
        [NotNull][Dependency] INonBrowserWebDriverRemoteFactory webDriverRemoteFactory,
        [NotNull][Dependency] IWebDriverCommandFactory webDriverCommandFactory,
        [NotNull][Dependency] IProxySettingsFactory proxySettingsFactory,
        [NotNull][Dependency] IProxyConfigPolicy proxyConfigPolicy,
        [NotNull][Dependency] IMessageHandler<ITxiExecuteWebDriverCommandMessage> executeWebDriverCommandMessageHandler,
        [NotNull][Dependency] IMessageHandler<ITxiScriptCompleteMessage> txScriptCompleteMessageHandler,
        [NotNull][Dependency] ITestTimeoutCalculator testTimeoutCalculator,
        ITimingProvider timingProvider)
    {
        _CancellationToken = cancellationToken;
        _ExecuteScriptMessageFactory = executeScriptMessageFactory;
        _MessageDispatcher = messageDispatcher;
        _MessagingProvider = (IMessagingProvider2)messagingProvider;
        _Platform = platform;
        _Policy = policy;
        _ProcessWatcher = processWatcher;
        _ResultMessageFactory = resultMessageFactory;
        _StepResultsFactory = stepResultsFactory;
        _TestResultsFactory = resultsFactory;
        _TestSettingsPolicy = testSettingsPolicy;
        _TxEnvelopeFactory = envelopeFactory;
        _WebDriverCommandFactory = webDriverCommandFactory;
        _WebDriverRemoteFactory = webDriverRemoteFactory;
        _ProxySettingsFactory = proxySettingsFactory;
        _ProxyPolicy = proxyConfigPolicy;
        _ExecuteWebDriverCommandMessageHandler = (IHandleInterpreterResponseMessage)executeWebDriverCommandMessageHandler;
        _TxScriptCompleteMessageHandler = (IHandleInterpreterResponseMessage)txScriptCompleteMessageHandler;
        _TestTimeoutCalculator = testTimeoutCalculator;
        _TimingProvider = timingProvider;
    }

    public virtual void StartExecution(ITestEnvelope testEnvelope, MicroserviceAddress sourceAddress)
    {
        // The order is required: setup builds _TxEnvelope, LaunchInterpreter opens the channel,
        // and only after both can the execute-script message be posted.
        SetupStartExecution(testEnvelope, sourceAddress);

        LaunchInterpreter();
        SendExecuteScriptMessage(_TxEnvelope);
    }

    /// <summary>
    /// Called from HandleScriptCompleteMessage. It merges the results, reports metrics once, sends
    /// the results to the source address and ends the test. Calling it directly does not set
    /// _HasScriptCompletionAlreadyHappened.
    /// </summary>
    public virtual void ProcessScriptCompletion(ITxEnvelope txEnvelope, string statusCode, string statusMessage)
    {
        if (txEnvelope == null)
        {
            throw new ArgumentNullException(nameof(txEnvelope));
        }

        FinalizeResults(txEnvelope, statusCode, statusMessage, _TestResultsFromWebDriver);

        ReportExecutionMetrics();

        // If the envelope still holds no results after FinalizeResults and the interpreter gave no
        // message, this fixed status message is dispatched instead.
        if (_TestEnvelope.TestResults == null && string.IsNullOrEmpty(statusMessage))
        {
            statusMessage = "Handle TxEng drop test.";
        }

        DispatchTransactionResultsAvailable(_TestEnvelope, statusMessage);

        EndTest();
    }

    /// <summary>
    /// Managed resources are released only when disposing is true, but the references are cleared
    /// either way. Detaching the watcher events stops further callbacks into this instance, and
    /// closing the channel ends posting to the interpreter.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                if (_WebDriver != null)
                {
                    _WebDriver.Dispose();
                }

                if (_ProcessWatcher != null)
                {
                    _ProcessWatcher.ErrorOccurred -= this.HandleInterpreterErrorOccured;
                    _ProcessWatcher.FatalErrorOccurred -= this.ProcessWatcher_FatalErrorOccurred;
                    _ProcessWatcher.OutputReceived -= this.ProcessWatcher_OutputReceived;
                }

                if (_MessageChannelToInterpreter != null)
                {
                    _MessagingProvider.CloseChannel(_MessageChannelToInterpreter);
                }

                if (_TestSessionTimeoutTokenSource != null)
                {
                    // Cancel runs before Dispose so that anything holding the token, such as the
                    // remote WebDriver, sees the cancellation.
                    _TestSessionTimeoutTokenSource.Cancel();
                    _TestSessionTimeoutTokenSource.Dispose();
                }
            }

            _WebDriver = null;
            _MessageChannelToInterpreter = null;
            _TestSessionTimeoutTokenSource = null;
            _ProcessWatcher = null;

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected string GetInputChannelName()
    {
        // The interpreter output channel uses this same prefix plus a dash and the process watcher
        // id; for a watcher id of abc the name ends in .Operations-abc.
        return MicroserviceAddress.Self + ".Operations";
    }

    protected string GetOutputChannelName(string processWatcherId)
    {
        return MicroserviceAddress.Self + ".Operations" + "-" + processWatcherId;
    }

    protected virtual IMessageChannel OpenInterpreterMessageChannel(string channelName)
    {
        // Opened for output only; replies from the interpreter come back through the registered
        // message handlers, not through this channel.
        return _MessagingProvider.OpenChannel(channelName, ChannelDirectionFlags.Output);
    }

    protected virtual IWebDriverCommand CreateWebDriverCommand(string method, string commandPath)
    {
        // The command factory looks commands up by method and path joined with a colon; for
        // example, POST with the path session gives the id POST:session.
        return _WebDriverCommandFactory.CreateById(method + ":" + commandPath);
    }

    protected virtual void DispatchErrorResults(ITestEnvelope testEnvelope, string statusMessage)
    {
        // Builds and delivers the same kind of result-available message as
        // DispatchTransactionResultsAvailable, addressed to the source address saved during setup.
        var messageTest = _ResultMessageFactory.Create(_SourceAddress, testEnvelope, statusMessage);

        _MessageDispatcher.DeliverMessage(messageTest);
    }

    protected virtual void DispatchTransactionResultsAvailable(ITestEnvelope testEnvelope, string statusMessage)
    {
        // The results go back to the address that started the test, which SetupStartExecution
        // stored.
        var messageTest = _ResultMessageFactory.Create(_SourceAddress, testEnvelope, statusMessage);

        _MessageDispatcher.DeliverMessage(messageTest);
    }

    protected virtual void EndTest()
    {
        // Unregistering comes first so no further interpreter message is routed here. Disposal
        // follows, and TestEnded is raised last.
        this._ExecuteWebDriverCommandMessageHandler.UnregisterInstance(_TestContextMessageId);
        this._TxScriptCompleteMessageHandler.UnregisterInstance(_TestContextMessageId);

        Dispose(true);
        this.OnTestEnded();
    }

    protected virtual void FinalizeResults(ITxEnvelope txEnvelope, string statusCode, string statusMessage, ITestResults results)
    {
        // Both casts require the envelope and the timing provider to implement their mutable and
        // internal interfaces; otherwise an InvalidCastException is thrown here.
        var testEnvelope = (ITestEnvelopeMutable)_TestEnvelope;
        var timingProvider = (ITimingProviderInternal)_TimingProvider;

        testEnvelope.ContextSettings["Agent20:TimingProvider:Frequency"] = timingProvider.ClockFrequency.ToString();
        // The UTC base time is stored as the DateTime binary form, written as a decimal string,
        // next to the clock frequency.
        testEnvelope.ContextSettings["Agent20:TimingProvider:UtcBaseTime"] = timingProvider.UtcTimeBase.ToBinary().ToString();

        var testResults = _TestResultsFactory.Create(results);

        // Only the first monitor result is annotated; if there is none, the total time, the global
        // variables and the status code are all left out.
        if (testResults.MonitorResults.Any())
        {
            var monitorResults = testResults.MonitorResults.First();
            var monitorResultsMutable = (IMonitorTestResultsMutable)monitorResults;

            monitorResultsMutable.OtherData["common.results.total-test-time-frame"] = _TestTotalTime;

            if (txEnvelope.ResultsData != null &&
                txEnvelope.ResultsData.TryGetValue(ResultsDataGlobalVariablesKey, out object globalVariables))
            {
                // This is an exact type check, so a subclass of Dictionary<string, object> or any
                // other dictionary type also throws.
                if (globalVariables.GetType() != typeof(Dictionary<string, object>))
                {
                    throw new InvalidDataException(
                        "INTERNAL INTEGRITY FAILURE: Received global variables in non-dictionary form from Interpreter");
                }

                monitorResultsMutable.OtherData["common.results.tx.global-variables"] = globalVariables;
            }

            // A non-null status code goes onto the last step. If there are no steps, an empty step
            // from the factory is appended to hold the error code and details.
            if (statusCode != null)
            {
                IStepResultsMutable lastStepsResults;

                if (monitorResults.StepResults.Any())
                {
                    lastStepsResults = (IStepResultsMutable)monitorResultsMutable.StepResults.Last();
                }
                else
                {
                    lastStepsResults = (IStepResultsMutable)_StepResultsFactory.Create();
                    monitorResultsMutable.StepResults.Add((IStepResults)lastStepsResults);
                }

                lastStepsResults.OtherData["common.results.error-code"] = statusCode;
                lastStepsResults.OtherData["common.results.tx.error-details"] = statusMessage;
            }
        }

        if (_TestEnvelope.TestResults is not null && _TestEnvelope.TestResults.MonitorResults.Any())
        {
            // Monitor results already on the envelope are placed ahead of the new ones in their
            // original order: with existing [A, B] and new [C], inserting A at 0 gives [A, C], and
            // then B at 1 gives [A, B, C].
            var testResultsMutable = (ITestResultsMutable)testResults;

            // don't use AddRange, as Insert will add to the beginning and keep original order
            for (var i = 0; i < _TestEnvelope.TestResults.MonitorResults.Count(); i++)
            {
                // insert the first, so they are reported in the same group
                testResultsMutable.MonitorResults.Insert(i, _TestEnvelope.TestResults.MonitorResults[i]);
            }
        }

        // Replaces the envelope's results with the merged set; ProcessScriptCompletion checks this
        // value right afterwards.
        testEnvelope.TestResults = testResults;
    }

    protected virtual void ReportExecutionMetrics()
    {
        if (_ExecutionMetricsReported)
        {
            return; // no need to report the same metrics more than once, since it happens when script or websocket finishes, whichever comes first
        }

        // The flag is set before the try block, so a failed collection is not attempted again.
        _ExecutionMetricsReported = true;
        try
        {
            // Both null-conditional operators make this a null value rather than an exception when
            // there is no WebDriver or no metrics.
            _ExecutionCpuTicks = _WebDriver?.GetExecutionMetrics()?.CpuTicks;

            LogExecutionMetrics(_ExecutionCpuTicks?.Value);
        }
        catch (Exception ex)
        {
            // Calculating CPU usage is 100% non-critical. If anything goes wrong, just record it.
            HandleExecutionMetricsReportingException(ex.Message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Empty hook; it receives null when no CPU tick value was obtained.
    /// </summary>
    protected virtual void LogExecutionMetrics(long? cpuTicks)
    {
    }

    protected virtual void LaunchInterpreter()
    {
        string workingDirectory;
        string nodePath;

        // The interpreter and Node.js paths are chosen by operating system; any other system
        // throws before a channel is opened or a process is started.
        if (_Platform.OperatingSystem.TypeId == PlatformType.Windows)
        {
            workingDirectory = _Policy.InterpreterPathWindows;
            nodePath = _Policy.NodeJsPathWindows;
        }
        else if (_Platform.OperatingSystem.TypeId == PlatformType.Linux)
        {
            workingDirectory = _Policy.InterpreterPathLinux;
            nodePath = _Policy.NodeJsPathLinux;
        }
        else
        {
            throw new InvalidOperationException("Unknown Operating System!");
        }

        // The same watcher id names the output channel and is passed to the interpreter as its
        // argument.
        var processWatcherId = _ProcessWatcher.Id;

        _MessageChannelToInterpreter = this.OpenInterpreterMessageChannel(this.GetOutputChannelName(processWatcherId));

        // With a null Node.js directory the bare command name is used as given; for example, a
        // directory of /opt/node/bin and the command node give /opt/node/bin/node.
        var executable = nodePath != null ? Path.Combine(nodePath, _Policy.NodeJsCommand) : _Policy.NodeJsCommand;
        // For example, an interpreter file interp.js and watcher id abc give the arguments
        // interp.js abc.
        var arguments = _Policy.InterpreterFilename + " " + processWatcherId;

        // The handlers are subscribed before the process starts, so early output and errors are
        // caught; Dispose detaches these same three.
        _ProcessWatcher.ErrorOccurred += this.HandleInterpreterErrorOccured;
        _ProcessWatcher.OutputReceived += this.ProcessWatcher_OutputReceived;
        _ProcessWatcher.FatalErrorOccurred += this.ProcessWatcher_FatalErrorOccurred;
        // The service cancellation token is passed to the process start; the session timeout token
        // is separate and only reaches the remote WebDriver.
        _ProcessWatcher.StartProcess(executable, arguments, workingDirectory, _CancellationToken.Token);
    }

    protected virtual void SendExecuteScriptMessage(ITxEnvelope txEnvelope)
    {
        var message = _ExecuteScriptMessageFactory.Create(txEnvelope);

        _TestContextMessageId = message.MessageId;

        // Both registrations happen before the post, so even an immediate reply from the
        // interpreter finds this instance registered.
        this._ExecuteWebDriverCommandMessageHandler.RegisterInstance(_TestContextMessageId, this);
        this._TxScriptCompleteMessageHandler.RegisterInstance(_TestContextMessageId, this);

        _MessageChannelToInterpreter.PostMessage(message);
    }

    protected virtual void SetupStartExecution(ITestEnvelope testEnvelope, MicroserviceAddress sourceAddress)
    {
        if (testEnvelope == null)
        {
            throw new ArgumentNullException(nameof(testEnvelope));
        }

        // An invalid address is reported as ArgumentNullException, the same type as a null
        // envelope.
        if (sourceAddress == MicroserviceAddress.Invalid)
        {
            throw new ArgumentNullException(nameof(sourceAddress));
        }

        // Cancellation is checked before any state is changed, so a cancelled start leaves the
        // context untouched.
        _CancellationToken.Token.ThrowIfCancellationRequested();

        _SourceAddress = sourceAddress;
        _TestEnvelope = testEnvelope;

        var test = testEnvelope.Test.Test;

        // CancelAfter takes milliseconds, and the same maximum test time is sent to the
        // interpreter as TxEng:MaxTestTimeMSec, so the session token fires once that budget has
        // passed.
        _TestSessionTimeoutTokenSource.CancelAfter((int)_TestTimeoutCalculator.GetMaxTestTime(testEnvelope));

        _TxEnvelope = _TxEnvelopeFactory.Create(this.CreateContextData(testEnvelope, _TestTimeoutCalculator), test.TransactionScript);
    }

    protected virtual void OnTestFailureSetTestResultsToNull()
    {
        // Called on a command failure before EndTest, so the envelope carries no results for the
        // failed run; it requires a mutable envelope.
        var testEnvelope = (ITestEnvelopeMutable)_TestEnvelope;
        testEnvelope.TestResults = null;
    }

    protected Dictionary<string, string> CreateContextData(ITestEnvelope testEnvelope, ITestTimeoutCalculator testTimeoutCalculator)
    {
        // Builds the string settings the interpreter receives inside the transaction envelope.
        // Each call creates a new execution id GUID and reads the timeout calculator again.
        var test = testEnvelope.Test.Test;
        var testManagement = testEnvelope.Test.TestManagement;

        var maxNumberSteps = testEnvelope.ContextSettings.ContainsKey(HeartbeatTestIdentifierKey)
            ? _TestSettingsPolicy.MaxNumHeartBeatTransactionSteps
            : _TestSettingsPolicy.MaxNumTransactionSteps;

        // test.Urls[0] requires at least one URL; Add throws if any key repeats.
        var dict = new Dictionary<string, string>
        {
            { "TxEng:TestExecutionId", Guid.NewGuid().ToString() },
            { "TxEng:MaxNumSteps", maxNumberSteps.ToString() },
            { "TxEng:MaxPreProcessingTimeMSec", testTimeoutCalculator.GetMaxPreProcessingTime(testEnvelope).ToString() },
            { "TxEng:MaxTestTimeMSec", testTimeoutCalculator.GetMaxTestTime(testEnvelope).ToString() },
            { "TxEng:MonitorSchemeId", test.Urls[0].Scheme },
            { "TxEng:TxRunningCalculationStepTimeValueMSec", testTimeoutCalculator.GetRunningCalculationStepTimeValue(testEnvelope).ToString() },
            { "TxEng:StepTimeoutMSec", testTimeoutCalculator.GetMaxStepTime(testEnvelope).ToString() },
            { "TxEng:JavaScriptVersion", testManagement.ApiTransactionScriptType.ToString() }
        };

        if (test.AuthenticationUserName is not null)
        {
            dict.Add("Symbol:Username", test.AuthenticationUserName);
        }

        if (test.AuthenticationPassword is not null)
        {
            dict.Add("Symbol:Password", test.AuthenticationPassword);
        }

        if (test.AuthenticationTokens is not null)
        {
            foreach (var authToken in test.AuthenticationTokens)
            {
                // Values are formatted with string interpolation, so a null token value becomes an
                // empty string rather than an error; the same holds for the credential fields
                // below.
                dict.Add("Symbol:Library:Token:" + authToken.Key, $"{authToken.Value}");
            }
        }

        if (test.AuthenticationCredentials is not null)
        {
            foreach (var authCredential in test.AuthenticationCredentials)
            {
                dict.Add("Symbol:Library:Username:" + authCredential.Key, $"{authCredential.Value.username}");
                dict.Add("Symbol:Library:Password:" + authCredential.Key, $"{authCredential.Value.password}");
            }
        }

        return dict;
    }

    /// <summary>
    /// Both the standard output and the error events from the process watcher arrive here with the
    /// watcher id and the line; the body does nothing.
    /// </summary>
    protected void HandleInterpreterOutput(string interpId, string message)
    {
    }

    public void HandleInterpreterMessage(IMessage message)
    {
        // A cancelled test throws OperationCanceledException to the caller before anything is
        // handled.
        _CancellationToken.Token.ThrowIfCancellationRequested();

        if (message is ITxiExecuteWebDriverCommandMessage executeWebDriverCommandMessage)
        {
            var webDriverCommand = this.CreateWebDriverCommand(executeWebDriverCommandMessage.Method, executeWebDriverCommandMessage.CommandPath);

            try
            {
                // Only a new-session command creates the WebDriver; every other command needs an
                // existing session.
                if (webDriverCommand is INewSessionCommand newSessionCommand)
                {
                    newSessionCommand.Initialize(executeWebDriverCommandMessage.RequestData, _TestEnvelope.Test, this._ProxySettingsFactory.Create(this._ProxyPolicy));
                    DoWebDriverNewSessionCommand(newSessionCommand, message.MessageId);
                }
                else
                {
                    if (webDriverCommand is INavigateToCommand navigateToCommand)
                    {
                        // Navigation needs the session's scheme, so it reads _WebDriver directly;
                        // with no session this throws inside the try block and the general handler
                        // below ends the test.
                        navigateToCommand.Initialize(executeWebDriverCommandMessage.RequestData, _WebDriver.MonitorSchemeId);

                        webDriverCommand = navigateToCommand;
                    }
                    else
                    {
                        webDriverCommand.Initialize(executeWebDriverCommandMessage.RequestData);
                    }

                    if (_WebDriver != null)
                    {
                        _WebDriver.ExecuteWebDriverCommand(webDriverCommand, message.MessageId);
                    }
                    else
                    {
                        throw new InvalidOperationException("Webdriver session is not initialized!");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Don't log, as it may be a test cancelation
                throw;
            }
            catch (FatalPluginMonitorException fatalPluginMonitorException)
            {
                // A fatal plugin failure clears the results, passes the details to the hook and
                // ends the test without dispatching results; cancellation above is rethrown
                // without ending the test.
                OnTestFailureSetTestResultsToNull();

                HandleFatalPluginMonitorException(
                        fatalPluginMonitorException.Data["monitorName"],
                        fatalPluginMonitorException.TestId,
                        fatalPluginMonitorException.Message,
                        fatalPluginMonitorException.InnerException);

                EndTest();
            }
            catch (Exception e)
            {
                OnTestFailureSetTestResultsToNull();

                HandleGeneralWebDriverCommandException(e.Message, e.StackTrace);

                EndTest();
            }
        }
        else if (message is ITxiScriptCompleteMessage scriptCompleteMessage)
        {
            HandleScriptCompleteMessage(scriptCompleteMessage);
        }
        else
        {
            // An unknown message type throws outside the try block, so it does not end the test.
            throw new InvalidOperationException("INTERNAL INTEGRITY FAILURE: Invalid message type received from Interpreter: " + message.GetType());
        }
    }

    protected virtual void DoWebDriverNewSessionCommand(INewSessionCommand newSessionCommand, UniqueMessageId messageId, TestExecutionMode testExecutionMode = TestExecutionMode.Transactional)
    {
        _CancellationToken.Token.ThrowIfCancellationRequested();
        // The remote WebDriver is bound to the session timeout token and posts to the interpreter
        // channel; it is stored only after InitializeAndStart returns, so a failing start leaves
        // _WebDriver unchanged.
        var webDriverRemote = _WebDriverRemoteFactory.Create(testExecutionMode, _TestSessionTimeoutTokenSource.Token, _MessageChannelToInterpreter);
        webDriverRemote.InitializeAndStart(newSessionCommand, messageId);

        _WebDriver = webDriverRemote;
    }

    protected virtual void HandleScriptCompleteMessage(ITxiScriptCompleteMessage message)
    {
        // Both handlers are unregistered before anything else, so no late command is routed here
        // during completion.
        this._ExecuteWebDriverCommandMessageHandler.UnregisterInstance(_TestContextMessageId);
        this._TxScriptCompleteMessageHandler.UnregisterInstance(_TestContextMessageId);

        if (_HasScriptCompletionAlreadyHappened)
        {
            SkippingRepeatedScriptCompleteHandling();
        }
        else
        {
            _HasScriptCompletionAlreadyHappened = true;

            if (_WebDriver != null)
            {
                // Item1 holds the test results and Item2 the total time frame; without a session
                // both stay unset and completion carries on.
                var testResults = _WebDriver.EndWebDriver();
                _TestResultsFromWebDriver = testResults.Item1;
                _TestTotalTime = testResults.Item2;
            }

            ProcessScriptCompletion(message.TxEnvelope, message.StatusCode, message.StatusMessage);
        }
    }

    protected virtual void OnTestEnded()
    {
        // Raised after disposal and with empty event arguments; nothing happens if there are no
        // subscribers.
        TestEnded?.Invoke(this, EventArgs.Empty);
    }

    private void HandleInterpreterErrorOccured(object sender, DataReceivedEventArgs e)
    {
        // The sender must be an IProcessWatcher, because its id is forwarded together with the
        // line.
        this.HandleInterpreterOutput(((IProcessWatcher)sender).Id, e.Data);
    }

    private void ProcessWatcher_FatalErrorOccurred(object? sender, FatalErrorEventArgs e)
    {
        // A fatal process error is passed to the hook, and the test then ends without results
        // being dispatched.
        HandleProcessWatcherFatalErrorOccurred(e.ErrorString);

        EndTest();
    }

    private void ProcessWatcher_OutputReceived(object sender, DataReceivedEventArgs e)
    {
        // Normal output takes the same route as error output and reaches HandleInterpreterOutput.
        this.HandleInterpreterOutput(((IProcessWatcher)sender).Id, e.Data);
    }

    /// <summary>
    /// <para>
    /// It's implied that this method will be overridden in a subclass and business logic will follow here.
    /// Do not remove this method thinking it's unused
    /// </para>
    /// </summary>
    protected virtual void SkippingRepeatedScriptCompleteHandling()
    {
        // Since ending the WebDriver session will cleanly close the websocket with the browser,
        // the browser will usually close the session and send the ITxiScriptCompleteMessage that we are handling here.
    }

    protected virtual void HandleFatalPluginMonitorException(object monitorName, TestId testId, string message, Exception innerException)
    {
        // Only the inner exception's message and stack trace reach a further hook; the monitor
        // name, test id and outer message are not used here.
        if (innerException != null)
        {
            HandleFatalPluginMonitorInnerException(innerException.Message, innerException.StackTrace);
        }
    }

    /// <summary>
    /// Empty hook for the inner exception of a fatal plugin failure.
    /// </summary>
    protected virtual void HandleFatalPluginMonitorInnerException(string message, string stackTrace)
    {
    }

    /// <summary>
    /// Empty hook that receives the error string from a fatal process watcher error.
    /// </summary>
    protected virtual void HandleProcessWatcherFatalErrorOccurred(string message)
    {
    }

    /// <summary>
    /// Empty hook for a failed WebDriver command; EndTest runs after it whatever it does, unless it
    /// throws.
    /// </summary>
    protected virtual void HandleGeneralWebDriverCommandException(string message, string stackTrace)
    {
    }

    /// <summary>
    /// Empty hook; any exception thrown while collecting metrics ends here instead of stopping
    /// script completion.
    /// </summary>
    protected virtual void HandleExecutionMetricsReportingException(string message, string stackTrace)
    {
    }
}
