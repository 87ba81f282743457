using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Agent.Monitor.Sdk.Support
{

/// <summary>
///   Provides a base implementation of the <see cref="IWebDriverSession" /> contract.
/// </summary>
public abstract class WebDriverSessionBase: IWebDriverSession
{
  public abstract ITestResults EndSession();

  public abstract void Initialize( ITestMonitorCapabilities desiredCapabilities );

  public abstract Uri CurrentUrl { get; }

  public abstract void Get( Uri url );

  /// <summary>
  /// Runs Dispose(true) before suppressing, so a throwing override leaves the finalizer in place.
  /// </summary>
  public void Dispose()
  {
    this.Dispose( true );

    if( this.ResourceStrategy == ResourceManagementStrategy.HasUnmanagedResources )
    {
      GC.SuppressFinalize( this );
    }
  }

  /// <summary>
  /// Only sessions that declare unmanaged resources do cleanup on finalization.
  /// </summary>
  ~WebDriverSessionBase()
  {
    if( this.ResourceStrategy == ResourceManagementStrategy.HasUnmanagedResources )
    {
      this.Dispose( false );
    }
  }

  protected virtual void Dispose( bool disposing )
  {
    // Marks the session disposed once; derived overrides release their resources and call this
    // base.
    if( !this.IsDisposed )
    {
      this.IsDisposed = true;
    }
  }

  /// <summary>
  ///   Gets the session id for this session.
  /// </summary>
  /// <value>The <see cref="WebDriverSessionId" /> that represents the session id of this session.</value>
  public virtual WebDriverSessionId SessionId { get { return this._SessionId; } }

  /// <summary>
  ///   Deletes the current WebDriver session and releases all resources associated with it.
  /// </summary>
  public virtual void DeleteSession()
  {
    // A second delete throws, because the id is invalidated below after the first succeeds.
    if( !this._SessionId.IsValid )
    {
      throw new InvalidSessionIdException( this.MonitorName, this._SessionId );
    }

    this._SessionId = WebDriverSessionId.InvalidId;
  }

  public virtual void SetTimeouts( Milliseconds? scriptTimeout, Milliseconds? pageLoadTimeout, Milliseconds? implicitWaitTimeout )
  {
    // Every command below throws UnknownCommandException unless a derived session overrides it.
    this.ThrowUnknownCommandException( "SetTimeouts" );
  }

  /// <summary>
  ///   Gets the title of the active window.
  /// </summary>
  /// <value>The title of the active window, as <see cref="System.String"/>.</value>
  public virtual string Title { get { return (string)this.ThrowUnknownCommandException( "Title" ); } }

  /// <summary>
  ///   Navigates the active browser back one entry in its history.
  /// </summary>
  public virtual void Back()
  {
    this.ThrowUnknownCommandException( "Back" );
  }

  /// <summary>
  ///   Navigates the active browser forward one entry in its history.
  /// </summary>
  public virtual void Forward()
  {
    this.ThrowUnknownCommandException( "Forward" );
  }

  /// <summary>
  ///   Refreshes the active browser.
  /// </summary>
  public virtual void Refresh()
  {
    this.ThrowUnknownCommandException( "Refresh" );
  }

  /// <summary>
  ///   Gets the current window handle
  /// </summary>
  /// <value>A <see cref="System.String" /> that is used to uniquely identify the current window handle</value>
  public virtual string WindowHandle
  {
    get { return (string)this.ThrowUnknownCommandException( "WindowHandle" ); }
  }

  /// <summary>
  ///   Gets a list of handles for the current windows.
  /// </summary>
  /// <value>A <see cref="System.Array" /> of <see cref="System.String" /> objects that can be used to uniquely identify windows</value>
  public virtual string[] WindowHandles
  {
    get { return (string[])this.ThrowUnknownCommandException( "WindowHandles" ); }
  }

  /// <summary>
  ///   Gets the size of the current window.
  /// </summary>
  /// <value>A <see cref="Size" /> containing the width and height of the window, in pixels.</value>
  public virtual Size WindowSize
  {
    get { return (Size)this.ThrowUnknownCommandException( "WindowSize" ); }
  }

  /// <summary>
  ///   Closes the active window, and the browser will automatically switch to a different window.
  /// </summary>
  public virtual void CloseWindow()
  {
    this.ThrowUnknownCommandException( "CloseWindow" );
  }

  public virtual void FullscreenWindow()
  {
    this.ThrowUnknownCommandException( "FullscreenWindow" );
  }

  public virtual void MaximizeWindow()
  {
    this.ThrowUnknownCommandException( "MaximizeWindow" );
  }

  /// <summary>
  ///   Sets the size of the specified window.
  /// </summary>
  /// <param name="windowSize">A <see cref="Size" /> containing the size in pixels to which to set the window.</param>
  public virtual void SetWindowSize( Size windowSize )
  {
    this.ThrowUnknownCommandException( "SetWindowSize" );
  }

  public virtual void SwitchToFrame( object frameIdObject )
  {
    this.ThrowUnknownCommandException( "SwitchToFrame" );
  }

  /// <summary>
  ///   Switches the driver to the parent frame of the current frame
  /// </summary>
  public virtual void SwitchToParentFrame()
  {
    this.ThrowUnknownCommandException( "SwitchToParentFrame" );
  }

  /// <summary>
  ///   Switches the driver to the specified window.
  /// </summary>
  /// <param name="windowHandle">The handle to the window to which to switch.</param>
  public virtual void SwitchToWindow( string windowHandle )
  {
    this.ThrowUnknownCommandException( "SwitchToWindow" );
  }

  /// <summary>
  ///   Gets the element that currently has focus.
  /// </summary>
  /// <value>
  ///   An <see cref="IWebDriverElement"/> that represents the element
  ///   in the document that currently has focus.
  /// </value>
  public virtual IWebDriverElement ActiveElement
  {
    get { return (IWebDriverElement)this.ThrowUnknownCommandException( "ActiveElement" ); }
  }

  /// <summary>
  ///   Finds an element, based on the specified search strategy.
  /// </summary>
  /// <param name="strategy">The <see cref="WebDriverElementLocationStrategy"/> used to find the element.</param>
  /// <param name="locator">The locator to be used to find the element.</param>
  /// <param name="startElement">The WebDriver element from which to start the search.</param>
  /// <returns>
  ///   An IWebDriverElement object that represents the element discovered by the search,
  ///   or null if none of the elements meet the search criteria.
  /// </returns>
  public virtual IWebDriverElement FindElement( WebDriverElementLocationStrategy strategy, string locator, IWebDriverElement startElement = null )
  {
    return (IWebDriverElement)this.ThrowUnknownCommandException( "FindElement" );
  }

  /// <summary>
  ///   Finds all elements, based on the specified search strategy.
  /// </summary>
  /// <param name="strategy">The <see cref="WebDriverElementLocationStrategy"/> used to find the element.</param>
  /// <param name="locator">The locator to be used to find the element.</param>
  /// <param name="startElementId">The WebDriver element from which to start the search.</param>
  /// <returns>
  ///   An <see cref="Array"/> of <see cref="IWebDriverElement"/> objects that represent the 
  ///   elements discovered by the search, or an empty array if none of the elements meet
  ///   the search criteria.
  /// </returns>
  public virtual IWebDriverElement[] FindElements( WebDriverElementLocationStrategy strategy,
                                                   string locator,
                                                   IWebDriverElement startElementId = null )
  {
    return (IWebDriverElement[])this.ThrowUnknownCommandException( "FindElements" );
  }

  /// <summary>
  ///   Gets the source of the page last loaded by the browser.
  /// </summary>
  /// <value>
  ///   A <see cref="String"/> representing the source of the page.
  /// </value>
  public virtual string PageSource
  {
    get { return (string)this.ThrowUnknownCommandException( "PageSource" ); }
  }

  /// <summary>
  ///   Executes JavaScript asynchronously in the context of the currently selected frame or window.
  /// </summary>
  /// <param name="javaScript">The JavaScript to execute.</param>
  /// <returns>The value returned by the script.</returns>
  public virtual object ExecuteAsyncScript( string javaScript )
  {
    return this.ThrowUnknownCommandException( "ExecuteAsyncScript" );
  }

  /// <summary>
  ///   Executes JavaScript in the context of the currently selected frame or window.
  /// </summary>
  /// <param name="javaScript">The JavaScript to execute.</param>
  /// <returns>The value returned by the JavaScript execution.</returns>
  public virtual object ExecuteScript( string javaScript )
  {
    return this.ThrowUnknownCommandException( "ExecuteScript" );
  }

  /// <summary>
  /// Adds a cookie
  /// </summary>
  /// <param name="cookie">cookie instance to add</param>
  public virtual void AddCookie( WebDriverCookie cookie )
  {
    this.ThrowUnknownCommandException( "AddCookie" );
  }

  /// <summary>
  ///   Delete all cookies
  /// </summary>
  public virtual void DeleteAllCookies()
  {
    this.ThrowUnknownCommandException( "DeleteAllCookies" );
  }

  /// <summary>
  ///   Deletes a single cookie, with the specified name, of the specified domain, 
  ///   on the specified path, or deletes all cookies of the specified domain and path
  /// </summary>
  /// <param name="name">The name of the cookie to be deleted</param>
  public virtual void DeleteCookie( string name = null )
  {
    this.ThrowUnknownCommandException( "DeleteCookie" );
  }

  /// <summary>
  ///   Gets a set of cookies visible to the current page
  /// </summary>
  /// <param name="name">The name of the cookie to get</param>
  public virtual string GetCookie( string name = null )
  {
    return (string)this.ThrowUnknownCommandException( "GetCookie" );
  }

  /// <summary>
  /// Send a sequence of actions to be performed
  /// </summary>
  /// <param name="actions"></param>
  public virtual void PerformActions( IReadOnlyList<IReadOnlyList<IWebDriverAction>> actions )
  {
    this.ThrowUnknownCommandException( "PerformActions" );
  }

  /// <summary>
  /// Releases any stuck keys or buttons on all virtual input devices
  /// </summary>
  public virtual void ReleaseActions()
  {
    this.ThrowUnknownCommandException( "ReleaseActions" );
  }

  /// <summary>
  /// Accepts the currently displayed alert dialog
  /// </summary>
  public virtual void AcceptAlert()
  {
    this.ThrowUnknownCommandException( "AcceptAlert" );
  }

  /// <summary>
  /// Dismisses the currently displayed alert dialog
  /// </summary>
  public virtual void DismissAlert()
  {
    this.ThrowUnknownCommandException( "DismissAlert" );
  }

  /// <summary>
  /// Gets the text displayed in the currently displayed alert dialog
  /// </summary>
  /// <returns></returns>
  public virtual string GetAlertText()
  {
    return (string)this.ThrowUnknownCommandException( "GetAlertText" );
  }

  /// <summary>
  /// Sends the given text to the currently open alert dialog
  /// </summary>
  public virtual void SendAlertText( string text )
  {
    this.ThrowUnknownCommandException( "SendAlertText" );
  }


  /// <summary>
  ///   Takes a screenshot of the current page.
  /// </summary>
  /// <returns>An <see cref="IWebDriverScreenshot" /> object containing the representation of the screenshot.</returns>
  public virtual IWebDriverScreenshot TakeScreenshot()
  {
    return (IWebDriverScreenshot)this.ThrowUnknownCommandException( "TakeScreenshot" );
  }

  /// <summary>
  /// Creates and adds a <see cref="StepResults"/> entity to the container entity.
  /// </summary>
  /// <param name="stepName">
  /// The name of the step. If null or whitespace is specified, then the entity is named as
  /// specified by NextStepName, if that is set.
  /// </param>
  public virtual void AddStep( string stepName = null, bool skipStepCreation = false )
  {

    // Read once so the null check and the append below use the same results object.
    var monitorResults = this._CurrentMonitorResults;

    if( monitorResults == null )
    {
      this.ThrowUnknownCommandException( "AddStep" );
    }

    // A blank name keeps any earlier pending name instead of clearing it.
    if( !string.IsNullOrWhiteSpace( stepName ) )
    {
      this.NextStepName = stepName;
    }

    // With skipStepCreation the name is only stored and is applied to the next step created.
    if( !skipStepCreation )
    {
      // The new step becomes the last one, so _CurrentStepResults below refers to it.
      _ = monitorResults.AppendStep( new StepResults() );

      if( !string.IsNullOrWhiteSpace( this.NextStepName ) )
      {
        this._CurrentStepResults.StepName = this.NextStepName;
        // Cleared so the pending name is applied to exactly one step.
        this.NextStepName = null;
      }
    }
  }

  /// <summary>
  /// Returns null when no metric matches; an unmapped sourceType throws KeyNotFoundException from
  /// the table lookup.
  /// </summary>
  public object GetRequestData( RequestDataType sourceType, RequestDataFlags flags, Func<object, object> matchExtractCallback )
  {
    if( matchExtractCallback == null )
    {
      this.ThrowInvalidArgumentException( "matchExtractCallback" );
    }

    var metricList = this.GetMetricList( flags );
    // The first matching metric wins, so IsReverse decides whether the earliest or latest request
    // is tried first.
    return metricList == null || !metricList.Any() ?
                null :
                this.GetTargetData( sourceType, metricList, matchExtractCallback );
  }

  /// <summary>
  /// Creates or sets a header on all requests
  /// </summary>
  /// <param name="headerName"></param>
  /// <param name="overrideValue"></param>
  /// <param name="childRegex"></param>
  public virtual void SetHeader( string headerName, string overrideValue, Regex childRegex = null )
  {
    this.ThrowUnknownCommandException( nameof( SetHeader ) );
  }

  /// <summary>
  /// Creates and adds a new indicator to be MivoRia.Agent.Monitor.Domain.Entities.StepResults
  /// </summary>
  /// <param name="id">Id of the indicator</param>
  /// <param name="value">Value of the indicator</param>
  public virtual void SetIndicator( string id, double value )
  {
    // Steps go to the last step of the last monitor result; with none, the command is reported as
    // unknown.
    StepResults currentStepResults = this._CurrentStepResults;

    if( currentStepResults == null )
    {
      this.ThrowUnknownCommandException( "SetIndicator" );
    }

    currentStepResults.AddInsightIndicatorOverride( id, value );
  }

  /// <summary>
  /// Changes the specified Header value for all requests
  /// </summary>
  /// <param name="headerName"></param>
  /// <param name="overrideValue"></param>
  /// <param name="childRegex"></param>
  public virtual void SetHeaderAll( string headerName, string overrideValue, Regex childRegex = null )
  {
    this.ThrowUnknownCommandException( nameof( SetHeaderAll ) );
  }

  /// <summary>
  /// Modifies a specific option used with a test
  /// </summary>
  /// <param name="optionName">Name of the option</param>
  /// <param name="optionValue">Value of the option</param>
  public virtual void SetOption( string optionName, string optionValue, Regex childRegex = null )
  {
    this.ThrowUnknownCommandException( nameof( SetOption ) );
  }

  /// <summary>
  /// Modifies all options during the current and subsequent monitoring operations
  /// </summary>
  /// <param name="optionName">Name of the option</param>
  /// <param name="optionValue">Value of the option</param>
  /// <param name="childRegex"></param>
  public virtual void SetOptionAll( string optionName, string optionValue, Regex childRegex = null )
  {
    this.ThrowUnknownCommandException( nameof( SetOptionAll ) );
  }

  /// <summary>
  /// Modifies the name of the current step.
  /// </summary>
  /// <param name="stepName">Name of the step</param>
  public virtual void SetStepName( string stepName )
  {
    StepResults currentStepResults = this._CurrentStepResults;

    if( currentStepResults == null )
    {
      this.ThrowUnknownCommandException( nameof( SetStepName ) ); 
    }

    // Blank names are rejected here, unlike AddStep, which silently ignores them.
    if( string.IsNullOrWhiteSpace( stepName ) )
    {
      this.ThrowInvalidArgumentException( "stepName" );
    }

    currentStepResults.StepName = stepName;
  }

  /// <summary>
  /// Creates and adds a new tracepoint to be MivoRia.Agent.Monitor.Domain.Entities.StepResults
  /// </summary>
  /// <param name="id">Id of the tracepoint</param>
  /// <param name="value">Value of the tracepoint</param>
  public virtual void SetTracepoint( string id, string value )
  {
    StepResults currentStepResults = this._CurrentStepResults;

    if( currentStepResults == null )
    {
      this.ThrowUnknownCommandException( "SetTracepoint" );
    }

    currentStepResults.AddInsightTracepointOverride( id, value );
  }

  protected WebDriverSessionBase( string monitorName,
                                  ILoggerServices loggerServices,
                                  ResourceManagementStrategy resourceStrategy,
                                  ITestResults testResults )
  {
    // Null passes this check and is rejected below with ArgumentNullException; empty or whitespace
    // gets ArgumentException.
    if( monitorName != null && string.IsNullOrWhiteSpace( monitorName ) )
    {
      throw new ArgumentException( "Cannot be empty or all-whitespace string", "monitorName" );
    }

    if( loggerServices == null )
    {
      throw new ArgumentNullException( "loggerServices" );
    }

    // Logger is keyed by the concrete derived type, not this base.
    this.Log = loggerServices.GetLogger( this.GetType() );
    this.MonitorName = monitorName ?? throw new ArgumentNullException( "monitorName" );
    this.ResourceStrategy = resourceStrategy;
    this.TestResults = testResults?? throw new ArgumentNullException( "testResults" );
    // Each session gets a fresh random id, valid until DeleteSession.
    this._SessionId = new WebDriverSessionId( Guid.NewGuid().ToString() );
  }

  /// <summary>
  /// Throw an exception when an invalid argument has been passed or accessed
  /// </summary>
  /// <param name="argumentNames"></param>
  /// <returns></returns>
  protected virtual object ThrowInvalidArgumentException( params string[] argumentNames )
  {
    // Declared to return object so callers can write a cast-return expression; it always throws.
    throw new InvalidArgumentException( this.MonitorName, argumentNames );
  }

  /// <summary>
  /// Default handler method for functions not implemented by a derived class
  /// </summary>
  /// <param name="commandName"></param>
  /// <returns></returns>
  protected virtual object ThrowUnknownCommandException( string commandName )
  {
    throw new UnknownCommandException( this.MonitorName, commandName );
  }

  protected virtual object ThrowUnsupportedOperationException( string message )
  {
    throw new UnsupportedOperationException( this.MonitorName, message );
  }

  /// <summary>
  /// The first metric is the main request and the rest are its children; for three metrics, child
  /// requests are items 2 and 3.
  /// </summary>
  private IEnumerable<IMetricItem> GetMetricList( RequestDataFlags flags )
  {
    var stepResults = this.ValidateAndGetCurrentStepResults();
    IEnumerable<IMetricItem> metricList = null;

    if( flags.HasFlag( RequestDataFlags.IsChildRequest ) )
    {
      metricList = stepResults.Metrics.Skip( 1 );
    }
    else
    {
      metricList = stepResults.Metrics.Take( 1 );
    }

    // NOTE: I placed this here because I would rather not require the caller to
    //       hold onto the returned colleciton, (which we don't know how/when it wants to use it - deferred execution)
    if( metricList.Any() && flags.HasFlag( RequestDataFlags.IsReverse ) )
    {
      metricList = metricList.Reverse();
    }

    return metricList;
  }

  // Represents the list of delegate functions that take a WaterfallMetricItem and extract data in the format requested
  private static readonly IReadOnlyDictionary<RequestDataType, Func<WaterfallMetricItem, object>> TargetDataTable = new Dictionary<RequestDataType, Func<WaterfallMetricItem, object>>
  {
    { RequestDataType.RequestHeader,  GetRequestHeader },
    { RequestDataType.RequestUrl, GetRequestUrl },
    { RequestDataType.ResponseContent, GetResponseContent },
    { RequestDataType.ResponseHeader, GetResponseHeader }
  };

  private static object GetRequestHeader( WaterfallMetricItem metricItem )
  {
    // Header and body are returned together, and either entry can be null.
    return new List<Domain.DataTypes.EncodedDataBuffer> { metricItem.RequestHeaderDataEncoded, metricItem.RequestBodyEncoded };
  }

  private static object GetRequestUrl( WaterfallMetricItem metricItem ) { return metricItem.Url; }

  private static object GetResponseContent( WaterfallMetricItem metricItem )
  {
    // Encoded body is preferred; raw bytes are used only when no encoded data exists.
    if( metricItem.ResponseBodyEncoded?.HasData == true )
    {
      return metricItem.ResponseBodyEncoded;
    }
    else if( metricItem.ResponseBodyRaw?.Any() == true )
    {
      return metricItem.ResponseBodyRaw;
    }

    return null;
  }

  private static object GetResponseHeader( WaterfallMetricItem metricItem )
  {
    return metricItem.ResponseHeaderDataEncoded;
  }

  /// <summary>
  /// The callback sees only non-null extracted data and returns null to reject it and continue.
  /// </summary>
  private object GetTargetData( RequestDataType sourceType, IEnumerable<IMetricItem> metricList, Func<object, object> matchExtractCallback )
  {
    object result = null;
    var extractCallback = TargetDataTable[ sourceType ];

    // Each metric is cast to WaterfallMetricItem, so any other metric type throws
    // InvalidCastException.
    foreach( WaterfallMetricItem metricItem in metricList )
    {
      result = extractCallback( metricItem );

      if( result != null )
      {
        result = matchExtractCallback( result );
      }

      if( result != null )
      {
        break;
      }
    }

    return result;
  }
  
  /// <summary>
  /// Throws for a missing step, null metrics or zero metrics, so callers can rely on at least one
  /// metric.
  /// </summary>
  private StepResults ValidateAndGetCurrentStepResults()
  {
    var stepResults = this._CurrentStepResults;

    if( stepResults == null )
    {
      // All failures report GetRequestData because this is its only caller.
      this.ThrowUnknownCommandException( "GetRequestData" );
    }

    if( stepResults.Metrics == null )
    {
      this.ThrowUnknownCommandException( "GetRequestData" );
    }

    if( stepResults.Metrics.Count == 0 )
    {
      this.ThrowUnknownCommandException( "GetRequestData" );
    }

    return stepResults;
  }

  private WaterfallMetricItem _CurrentWaterfallMetricItem
  {
    get { return this._CurrentMetricItem as WaterfallMetricItem; }
  }

  private MetricItem _CurrentMetricItem
  {
    // Last() throws on an empty metrics list; the null checks cover only missing objects.
    get { return this._CurrentStepResults?.Metrics?.Last() as MetricItem; }
  }

  private MonitorTestResults _CurrentMonitorResults
  {
    get { return this._CurrentTestResultsEntity?.MonitorResults?.Last() as MonitorTestResults; }
  }

  private PageResult _CurrentPageResult
  {
    get { return this._CurrentStepResults?.PageResult as PageResult; }
  }

  private StepResults _CurrentStepResults
  {
    // LastOrDefault returns null when the monitor result has no steps yet.
    get { return this._CurrentMonitorResults?.StepResults?.LastOrDefault() as StepResults; }
  }

  private TestResults _CurrentTestResultsEntity
  {
    // Null when TestResults is another ITestResults type, which disables the step and request
    // commands.
    get { return this.TestResults as TestResults; }
  }
  
  protected bool IsDisposed { get; set; }

  protected ILog Log { get; }

  protected string MonitorName { get; }

  protected string NextStepName { get; set; }

  protected ResourceManagementStrategy ResourceStrategy { get; }

  protected ITestResults TestResults { get; }

  /// <summary>
  /// Starts invalid and is replaced by the constructor's generated id.
  /// </summary>
  private WebDriverSessionId _SessionId { get; set; } = WebDriverSessionId.InvalidId;
}

}
