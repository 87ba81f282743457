/*
 * Defines WebDriver-style command exceptions, each carrying an HTTP-like status and an error
 * string, and an abstract session base that monitor sessions derive from. Commands the base does
 * not handle throw UnknownCommandException through a shared helper, so a derived session overrides
 * only what it implements. Step-related calls read live results through a chain of derived
 * properties: the TestResults entity, then its last monitor result, then that result's last step.
 * GetRequestData checks its callback, picks the step's metrics by flag through GetMetricList, then
 * GetTargetData extracts a value per metric through a lookup table and returns the first one the
 * callback accepts.
 */
namespace MivoRia.Agent.Monitor.Sdk.Support;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Agent.Domain.ValueTypes.Time;
using DataTypes;
using Monitor.Domain.Entities;
using Entities;
using SafeRegex = Common.Shared.SafeRegex.Regex;

/// <summary>
/// Base for command failures. Status is an HTTP-like code (400, 404 or 500 in the subclasses here),
/// Error is a short error string, and the monitor name goes into Data under "monitorName".
/// </summary>
[Serializable]
public abstract class WebDriverCommandException: ApplicationException
{
  public string Error { get; }

  public int Status { get; }

  public WebDriverCommandException(string monitorName, Int32 status, string error, string message)
    : this(monitorName, status, error, message, (Exception)null)
  {
  }

  public WebDriverCommandException(string monitorName, Int32 status, string error, string message, Exception innerEx) : base(message, innerEx)
  {
    Status = status;
    Error  = error;
    Data["monitorName"] = monitorName;
  }

  /// <summary>
  /// Writes Error and Status under the same keys the serialization constructor reads back, so both
  /// survive a round trip; renaming a key on one side only breaks deserialization.
  /// </summary>
  public override void
    GetObjectData(SerializationInfo info, StreamingContext context)
  {
    base.GetObjectData(info, context);
    info.AddValue("Error", Error);
    info.AddValue("Status", Status);
  }

  protected WebDriverCommandException(SerializationInfo info, StreamingContext context) : base(info, context)
  {
    Error  = info.GetString("Error");
    Status = info.GetInt32("Status");
  }
};

/// <summary>
/// Fatal monitor failure, optionally tied to a test. Constructors without a test id use
/// TestId.Invalid, and all of them chain into the four-argument one, which stores the monitor name
/// in Data.
/// </summary>
[Serializable]
public class FatalPluginMonitorException: ApplicationException
{
  public Agent.Domain.ValueTypes.Tests.TestId TestId { get; }

  public FatalPluginMonitorException(string monitorName, Agent.Domain.ValueTypes.Tests.TestId testId, string message, Exception innerException) : base(message, innerException)
  {
    Data["monitorName"] = monitorName;
    TestId = testId;
  }

  public FatalPluginMonitorException(string monitorName, string message)
    : this(monitorName, Agent.Domain.ValueTypes.Tests.TestId.Invalid, message)
  {
  }

  public FatalPluginMonitorException(string monitorName, Agent.Domain.ValueTypes.Tests.TestId testId, string message) : this(monitorName, testId, message, null)
  {
  }

  /// <summary>
  /// No message is passed here, so the text comes from the base exception and the inner exception
  /// carries the detail.
  /// </summary>
  public FatalPluginMonitorException(string monitorName, Agent.Domain.ValueTypes.Tests.TestId testId, Exception innerException) : this(monitorName, testId, null, innerException)
  {
  }

  public FatalPluginMonitorException(string monitorName, string message, Exception innerException) : this(monitorName, Agent.Domain.ValueTypes.Tests.TestId.Invalid, message, innerException)
  {
  }

  protected FatalPluginMonitorException(SerializationInfo info, StreamingContext context) : base(info, context)
  {
  }
}

[Serializable]
public class UnsupportedOperationException: WebDriverCommandException
{
  public UnsupportedOperationException(string monitorName, string message)
    : base(monitorName, 500, "unsupported operation", message)
  {
  }

  protected UnsupportedOperationException(SerializationInfo info, StreamingContext context) : base(info, context)
  {
  }
}

[Serializable]
public class InvalidSessionIdException: WebDriverCommandException
{
  /// <summary>
  /// Status 404. The message embeds the session id in quotes, and Data["sessionId"] keeps its
  /// string form.
  /// </summary>
  public InvalidSessionIdException(string monitorName, WebDriverSessionId sessionId)
    : base(monitorName, 404, "invalid session id", $@"session id ""{sessionId}"" is not active or does not exist")
  {
    Data["sessionId"] = sessionId.ToString();
  }

  protected InvalidSessionIdException(SerializationInfo info, StreamingContext context) : base(info, context)
  {
  }
}

[Serializable]
public class InvalidArgumentException: WebDriverCommandException
{
  public InvalidArgumentException(string monitorName, params string[] argumentNames)
    : base(monitorName, 400, "invalid argument", "one or more command arguments are malformed or invalid")
  {
    // Joins the names with ", "; for example, "url" and "timeout" become "url, timeout".
    Data["arguments"] = argumentNames.Aggregate((string arg1_, string arg2_) => $"{arg1_}, {arg2_}");
  }

  protected InvalidArgumentException(SerializationInfo info, StreamingContext context) : base(info, context)
  {
  }
}

[Serializable]
public class UnknownCommandException: WebDriverCommandException
{
  /// <summary>
  /// The session base throws this for any command a monitor does not implement; Data["command"]
  /// holds the command name, for example "Back".
  /// </summary>
  public UnknownCommandException(string monitorName, string commandName)
    : base(monitorName, 404, "unknown command", $@"command ""{commandName}"" not implemented by the test monitor")
  {
    Data["command"] = commandName;
  }

  protected UnknownCommandException(SerializationInfo info, StreamingContext context) : base(info, context)
  {
  }
}

[Serializable]
public class UnknownErrorException: WebDriverCommandException
{
  public UnknownErrorException(string monitorName, string message)
    : base(monitorName, 500, "unknown error", message)
  {
  }

  protected UnknownErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
  {
  }
}

[Serializable]
public class ScriptUnresolvedPromisesException: WebDriverCommandException
{
  public ScriptUnresolvedPromisesException(string monitorName)
    : base(monitorName, 500, "session not available.", "One or more promises were unfulfilled. Await keywords may be missing.")
  {
  }

  protected ScriptUnresolvedPromisesException(SerializationInfo info, StreamingContext context) : base(info, context)
  {
  }
}

[Serializable]
public class SessionNotCreatedException: WebDriverCommandException
{
  public SessionNotCreatedException(string monitorName, string message)
    : base(monitorName, 500, "session not created", message)
  {
  }
  protected SessionNotCreatedException(SerializationInfo info, StreamingContext context) : base(info, context)
  {
  }
}

/// <summary>
/// Status 500 and the error "unsupported operation" come from the parent. The message packs the
/// code and details, so code "E1" with details "bad" gives "TestErrorException:E1=bad", while
/// ErrorCode keeps the code alone.
/// </summary>
[Serializable]
public class TestErrorException: UnsupportedOperationException
{
  public string ErrorCode { get; }

  public TestErrorException(string monitorName, string errorCode, string errorDetails)
    : base(monitorName, $"{nameof(TestErrorException)}:{errorCode}={errorDetails}")
  {
    ErrorCode = errorCode;
  }

  protected TestErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
  {
  }
}

/// <summary>
/// Members that a derived session does not override throw UnknownCommandException, apart from the
/// abstract ones and the defaults here for session id, deletion, steps, request data, indicators
/// and tracepoints.
/// </summary>
public abstract class WebDriverSessionBase: Interfaces.IWebDriverSession
{
  /// <summary>
  /// Finalization is suppressed only when the session declares unmanaged resources, matching the
  /// finalizer, which does work only in that case.
  /// </summary>
  public void Dispose()
  {
    Dispose(true);

    if (ResourceStrategy == DataTypes.ResourceManagementStrategy.HasUnmanagedResources)
      GC.SuppressFinalize(this);
  }

  public virtual DataTypes.WebDriverSessionId SessionId => _SessionId;

  public virtual void DeleteSession()
  {
    // A session id starts valid (see the constructor), so the first call succeeds and marks it
    // invalid; a second call throws InvalidSessionIdException with status 404.
    if (!_SessionId.IsValid) throw new InvalidSessionIdException(MonitorName, _SessionId);

    _SessionId = DataTypes.WebDriverSessionId.InvalidId;
  }

  public virtual void SetTimeouts(Agent.Domain.ValueTypes.Time.Milliseconds? scriptTimeout, Agent.Domain.ValueTypes.Time.Milliseconds? pageLoadTimeout, Agent.Domain.ValueTypes.Time.Milliseconds? implicitWaitTimeout) => ThrowUnknownCommandException(nameof(SetTimeouts));

  /// <summary>
  /// ThrowUnknownCommandException returns object so it can sit in expression bodies of any type;
  /// the base version throws, so the cast is never reached.
  /// </summary>
  public virtual string Title => (string)ThrowUnknownCommandException(nameof(Title));

  public abstract ITestResults EndSession();

  public abstract void Initialize(Interfaces.ITestMonitorCapabilities desiredCapabilities);

  public abstract Uri CurrentUrl { get; }

  public virtual void Back() => ThrowUnknownCommandException(nameof(Back));

  public virtual void Forward() => ThrowUnknownCommandException(nameof(Forward));

  public abstract void Get(Uri url);

  public virtual void Refresh() => ThrowUnknownCommandException(nameof(Refresh));

  public virtual string WindowHandle => (string)ThrowUnknownCommandException(nameof(WindowHandle));

  public virtual string[] WindowHandles => (string[])ThrowUnknownCommandException(nameof(WindowHandles));

  public virtual System.Drawing.Size WindowSize => (System.Drawing.Size)ThrowUnknownCommandException(nameof(WindowSize));

  public virtual void CloseWindow() => ThrowUnknownCommandException(nameof(CloseWindow));

  public virtual void FullscreenWindow() => ThrowUnknownCommandException(nameof(FullscreenWindow));

  public virtual void MaximizeWindow() =>ThrowUnknownCommandException(nameof(MaximizeWindow));

  public virtual void SetWindowSize(System.Drawing.Size windowSize) => ThrowUnknownCommandException(nameof(SetWindowSize));

  public virtual void SwitchToFrame(object frameIdObject) => ThrowUnknownCommandException(nameof(SwitchToFrame));

  public virtual void SwitchToParentFrame() => ThrowUnknownCommandException(nameof(SwitchToParentFrame));

  public virtual void SwitchToWindow(string windowHandle) => ThrowUnknownCommandException(nameof(SwitchToWindow));

  public virtual Interfaces.IWebDriverElement ActiveElement => (Interfaces.IWebDriverElement)ThrowUnknownCommandException(nameof(ActiveElement));

  public virtual Interfaces.IWebDriverElement FindElement(DataTypes.WebDriverElementLocationStrategy strategy, string locator, Interfaces.IWebDriverElement startElement = null) => (Interfaces.IWebDriverElement)ThrowUnknownCommandException(nameof(FindElement));

  public virtual Interfaces.IWebDriverElement[] FindElements(DataTypes.WebDriverElementLocationStrategy strategy, string locator, Interfaces.IWebDriverElement startElementId = null) => (Interfaces.IWebDriverElement[])ThrowUnknownCommandException(nameof(FindElements));

  public virtual string PageSource => (string)ThrowUnknownCommandException(nameof(PageSource));

  public virtual object ExecuteAsyncScript(string javaScript) => ThrowUnknownCommandException(nameof(ExecuteAsyncScript));

  public virtual object ExecuteScript(string javaScript) => ThrowUnknownCommandException(nameof(ExecuteScript));

  public virtual void AddCookie(DataTypes.WebDriverCookie cookie) => ThrowUnknownCommandException(nameof(AddCookie));

  public virtual void DeleteAllCookies() => ThrowUnknownCommandException(nameof(DeleteAllCookies));

  public virtual void DeleteCookie(string name = null) => ThrowUnknownCommandException(nameof(DeleteCookie));

  public virtual string GetCookie(string name = null) => (string)ThrowUnknownCommandException(nameof(GetCookie));

  public virtual void PerformActions(IReadOnlyList<IReadOnlyList<Interfaces.IWebDriverAction>> actions) => ThrowUnknownCommandException(nameof(PerformActions));

  public virtual void ReleaseActions() => ThrowUnknownCommandException(nameof(ReleaseActions));

  public virtual void AcceptAlert() => ThrowUnknownCommandException(nameof(AcceptAlert));

  public virtual void DismissAlert() => ThrowUnknownCommandException(nameof(DismissAlert));

  public virtual string GetAlertText() => (string)ThrowUnknownCommandException(nameof(GetAlertText));

  public virtual void SendAlertText(string text) => ThrowUnknownCommandException(nameof(SendAlertText));

  public virtual Interfaces.IWebDriverScreenshot TakeScreenshot() => (Interfaces.IWebDriverScreenshot)ThrowUnknownCommandException(nameof(TakeScreenshot));

  /// <summary>
  /// Example: AddStep("Login", true) only stores "Login" as the pending name; a later AddStep()
  /// appends a step, names it "Login", then clears the pending name.
  /// </summary>
  public virtual void AddStep(string stepName = null, bool skipStepCreation = false)
  {
    var resultsEntity = _CurrentMonitorResults;
    // Requires an active monitor result; the base helper throws here, so resultsEntity is non-null
    // below.
    if (resultsEntity == null) ThrowUnknownCommandException(nameof(AddStep));

    if (!string.IsNullOrWhiteSpace(stepName))
      NextStepName = stepName;

    if (!skipStepCreation)
    {
      resultsEntity.AppendStep(new StepResults());

      if (!string.IsNullOrWhiteSpace(NextStepName))
      {
        // _CurrentStepResults resolves to the last entry of the monitor result's StepResults, and
        // the pending name is written there after the append.
        _CurrentStepResults.StepName = NextStepName;
        NextStepName = null;
      }
    }
  }

  /// <summary>
  /// Returns null when no metric is selected. Otherwise it returns the first non-null value the
  /// callback produces from a metric's extracted data, or null if no metric yields one.
  /// </summary>
  public object GetRequestData(
    Interfaces.RequestDataType     sourceType,
    Interfaces.RequestDataFlags    flags,
    Func<object, object> matchExtractCallback)
  {
    // This check runs before any results are read, so a null callback fails with
    // InvalidArgumentException even when there is no current step.
    if (matchExtractCallback == null)
      ThrowInvalidArgumentException(nameof(matchExtractCallback));

    var metricList = GetMetricList(flags);
    // GetMetricList guarantees at least one metric, so an empty list here occurs only for a
    // child-request query on a step with a single metric.
    if (metricList is not { } || !metricList.Any()) return null;

    return GetTargetData(sourceType, metricList, matchExtractCallback);
  }

  public virtual void SetHeader(
    string headerName,
    string overrideValue,
    SafeRegex       childRegex = null)
    => ThrowUnknownCommandException(nameof(SetHeader));

  /// <summary>
  /// The first metric of a step counts as the main request and the rest as child requests. Example:
  /// metrics [m, c1, c2] with IsChildRequest and IsReverse yield c2, c1; without IsChildRequest
  /// they yield m alone, and reversing one item changes nothing.
  /// </summary>
  private IEnumerable<IMetricItem> GetMetricList(Interfaces.RequestDataFlags flags)
  {
    var stepResults = ValidateAndGetCurrentStepResults();

    var metricList = (IEnumerable<IMetricItem>)null;
    if (flags.HasFlag(Interfaces.RequestDataFlags.IsChildRequest))
      metricList = stepResults.Metrics.Skip(1);
    else
      metricList = stepResults.Metrics.Take(1);

    if (metricList.Any())
    {
      if (flags.HasFlag(Interfaces.RequestDataFlags.IsReverse))
        metricList = metricList.Reverse();
    }

    return metricList;
  }

  /// <summary>
  /// Throws UnknownCommandException named "GetRequestData" when there is no current step or that
  /// step has no metrics, so a returned step has at least one metric.
  /// </summary>
  private StepResults ValidateAndGetCurrentStepResults()
  {
    var currentStep = _CurrentStepResults;
    if (currentStep == null) ThrowUnknownCommandException("GetRequestData");
    if (currentStep.Metrics == null) ThrowUnknownCommandException("GetRequestData");
    if (currentStep.Metrics.Count == 0) ThrowUnknownCommandException("GetRequestData");
    return currentStep;
  }

  /// <summary>
  /// Maps each request data type to the field extractor that GetTargetData applies to every metric;
  /// a type missing from this table makes the lookup throw KeyNotFoundException.
  /// </summary>
  private static readonly IReadOnlyDictionary
    <Interfaces.RequestDataType, Func<WaterfallMetricItem, object>> TargetDataTable = new Dictionary
      <Interfaces.RequestDataType, Func<WaterfallMetricItem, object>>
      {
        {Interfaces.RequestDataType.RequestHeader, GetRequestHeader},
        {Interfaces.RequestDataType.RequestUrl,    GetRequestUrl},
        {Interfaces.RequestDataType.ResponseContent,    GetResponseContent},
        {Interfaces.RequestDataType.ResponseHeader,    GetResponseHeader}
      };

  /// <summary>
  /// Yields a two-item list, header buffer first and body buffer second, so the match callback
  /// receives both together.
  /// </summary>
  private static object GetRequestHeader(WaterfallMetricItem metricItem)
  {
    return new List<Domain.DataTypes.EncodedDataBuffer>
    {
      metricItem.RequestHeaderDataEncoded,
      metricItem.RequestBodyEncoded
    };
  }

  private static object GetRequestUrl(WaterfallMetricItem metricItem)
{
  return metricItem.Url;
}

  /// <summary>
  /// Prefers the encoded body when it has data and falls back to the raw body when that is
  /// non-empty. Otherwise it returns null, so GetTargetData moves on to the next metric.
  /// </summary>
  private static object GetResponseContent(WaterfallMetricItem metricItem)
  {
    return metricItem.ResponseBodyEncoded is { HasData: true } ? metricItem.ResponseBodyEncoded : metricItem.ResponseBodyRaw is { } && metricItem.ResponseBodyRaw.Any() ? metricItem.ResponseBodyRaw : null;
  }

  private static object GetResponseHeader(WaterfallMetricItem metricItem)
  {
    return metricItem.ResponseHeaderDataEncoded;
  }

  /// <summary>
  /// Walks the metrics in the order GetMetricList chose; Cast throws InvalidCastException if a
  /// metric is not a WaterfallMetricItem.
  /// </summary>
  private object GetTargetData(
    Interfaces.RequestDataType          sourceType,
    IEnumerable<IMetricItem>      metricList,
    Func<object, object> matchExtractCallback)
  {
    object result             = null;
    var    targetExtractCallback = TargetDataTable[sourceType];

    foreach (var metricItem in metricList.Cast<WaterfallMetricItem>())
    {
      // A null extraction skips the callback. A non-null callback result ends the loop, so the
      // earliest matching metric wins.
      result = targetExtractCallback(metricItem);
      if (result != null)
        result = matchExtractCallback(result);

      if (result != null)
      {
        break;
      }
    }

    return result;
  }

  public virtual void SetHeaderAll(
    string              headerName,
    string              overrideValue,
    SafeRegex childRegex = null)
    => ThrowUnknownCommandException(nameof(SetHeaderAll));

  /// <summary>
  /// Needs a current step; the override is recorded on that step under the given id.
  /// </summary>
  public virtual void SetIndicator(string id, double value)
  {
    var currentStepResults = _CurrentStepResults;
    if (currentStepResults == null) ThrowUnknownCommandException(nameof(SetIndicator));

    currentStepResults.AddInsightIndicatorOverride(id, value);
  }

  public virtual void SetOption(
    string               optionName,
    string               optionValue,
    SafeRegex childRegex = null)
    => ThrowUnknownCommandException(nameof(SetOption));

  public virtual void SetOptionAll(
    string              optionName,
    string              optionValue,
    SafeRegex childRegex = null)
    => ThrowUnknownCommandException(nameof(SetOptionAll));

  public virtual void SetStepName(string stepName)
  {
    var currentResults = _CurrentStepResults;
    if (currentResults == null) ThrowUnknownCommandException(nameof(SetStepName));
    // The missing-step check runs first, so without a step a blank name still yields
    // UnknownCommandException rather than InvalidArgumentException.
    if (string.IsNullOrWhiteSpace(stepName)) ThrowInvalidArgumentException(nameof(stepName));

    currentResults.StepName = stepName;
  }

  public virtual void SetTracepoint(string id, string value)
  {
    var currentStepResults = _CurrentStepResults;
    if (currentStepResults == null) ThrowUnknownCommandException(nameof(SetTracepoint));

    currentStepResults.AddInsightTracepointOverride(id, value);
  }

  protected bool IsDisposed { get; set; }

  /// <summary>
  /// The logger is fetched before monitorName is checked for null, which is rejected at the
  /// MonitorName assignment; a non-null but blank name fails earlier with ArgumentException. Each
  /// new session gets a fresh GUID as its id, so it starts valid.
  /// </summary>
  protected WebDriverSessionBase(
    string                                  monitorName,
    Interfaces.ILoggerServices       loggerServices,
    DataTypes.ResourceManagementStrategy resourceStrategy,
    ITestResults        testResults)
  {
    if (monitorName != null && String.IsNullOrWhiteSpace(monitorName))
      throw new ArgumentException("Cannot be empty or all-whitespace string", nameof(monitorName));

    if (loggerServices == null)
      throw new ArgumentNullException(nameof(loggerServices));

    Log = loggerServices.GetLogger(this.GetType());
    MonitorName = monitorName ?? throw new ArgumentNullException(nameof(monitorName));
    ResourceStrategy = resourceStrategy;
    TestResults = testResults ?? throw new ArgumentNullException(nameof(testResults));

    _SessionId = new DataTypes.WebDriverSessionId(Guid.NewGuid().ToString());
  }

  /// <summary>
  /// Runs cleanup only for sessions that declare unmanaged resources, the same case in which
  /// Dispose() suppresses finalization.
  /// </summary>
  ~WebDriverSessionBase()
  {
    if (ResourceStrategy == DataTypes.ResourceManagementStrategy.HasUnmanagedResources)
      Dispose(false);
  }

  protected virtual void Dispose(bool disposing)
  {
    // IsDisposed turns every call after the first, whether from Dispose() or the finalizer, into a
    // no-op.
    if (IsDisposed) return;

    if (disposing)
    {
    }

    if (ResourceStrategy == DataTypes.ResourceManagementStrategy.HasUnmanagedResources)
    {
    }

    IsDisposed = true;
  }

  protected Interfaces.ILog Log { get; }

  protected string MonitorName { get; }

  /// <summary>
  /// Holds the name given to AddStep until a step is created to receive it.
  /// </summary>
  protected string NextStepName { get; set; }

  protected DataTypes.ResourceManagementStrategy ResourceStrategy { get; }

  protected virtual object ThrowInvalidArgumentException(params string[] argumentNames) => throw new InvalidArgumentException(MonitorName, argumentNames);

  protected virtual object ThrowUnknownCommandException(string commandName) => throw new UnknownCommandException(MonitorName, commandName);

  protected virtual object ThrowUnsupportedOperationException(string message) => throw new UnsupportedOperationException(MonitorName, message);

  protected Domain.Entities.ITestResults TestResults { get; }

  /// <summary>
  /// The constructor overwrites this with a new GUID id, and DeleteSession resets it to InvalidId.
  /// </summary>
  private DataTypes.WebDriverSessionId _SessionId { get; set; } = DataTypes.WebDriverSessionId.InvalidId;
  private MetricItem                   _CurrentMetricItem   => _CurrentStepResults?.Metrics?.Last() as MetricItem;
  /// <summary>
  /// Last() throws on an empty MonitorResults list, so step calls need at least one monitor result
  /// once TestResults is the concrete type; any other ITestResults type makes the whole chain null.
  /// </summary>
  private MonitorTestResults           _CurrentMonitorResults    => _CurrentTestResultsEntity?.MonitorResults?.Last() as MonitorTestResults;
  private PageResult                   _CurrentPageResult        => _CurrentStepResults?.PageResult as PageResult;
  /// <summary>
  /// LastOrDefault gives null when no step exists yet, and the step methods turn that into
  /// UnknownCommandException.
  /// </summary>
  private StepResults                  _CurrentStepResults       => _CurrentMonitorResults?.StepResults?.LastOrDefault() as StepResults;
  private TestResults                  _CurrentTestResultsEntity => TestResults as TestResults;

  private WaterfallMetricItem      _CurrentWaterfallMetricItem => _CurrentMetricItem as WaterfallMetricItem;
}
