/*
 * Builds the base URLs the agent uses to reach its core servers by joining each endpoint path with
 * the server the lists policy currently reports for that endpoint's group. The first construction
 * in a process fills a shared Default set of URLs from the lists policy and formatter, and each
 * instance copies those into its own properties before PopulateProperties runs. The instance then
 * listens to the lists policy's PropertyChanged event. A static table maps the four watched server
 * property names to update methods, and each method rebuilds only its server's URLs and raises one
 * change notification per URL. The Last*Value properties hold the server string each group was
 * last built from, so a repeated notification with an unchanged value does nothing.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;

/// <summary>
/// Path and family properties are set from Default's constants and never reassigned in this class,
/// while the base URL properties are seeded in the constructor and some are reassigned by the
/// Update methods.
/// </summary>
internal class CoreServersPolicy : Policy, ICoreServersPolicy2, ICoreServersPolicy
{
  private const string CurrentCaptureServerPropertyName = "CurrentCaptureServer";
  private const string CurrentDataCenterCaptureServerPropertyName = "CurrentDataCenterCaptureServer";
  private const string CurrentLogServerPropertyName = "CurrentLogServer";
  private const string CurrentScheduleServerPropertyName = "CurrentScheduleServer";

  /// <summary>
  /// Property initializers run before this body, so every path and family already holds its Default
  /// constant when the base URLs are seeded; the base URL properties start null until the copies
  /// below.
  /// </summary>
  public CoreServersPolicy(ISystemPolicy systemPolicy
                           , IPolicyDictionary policyDictionary
                           , ICoreServersListsPolicy coreServersListsPolicy
                           , ICoreServersUrlFormatter coreServersUrlFormatter)
    : base(systemPolicy, policyDictionary, null)
  {
    this.ServersListsPolicy = coreServersListsPolicy;
    // Default.Initialize does its work only on its first call in the process, so the defaults
    // reflect whichever lists policy and formatter the first instance received; a later instance
    // with different servers still starts from those first URLs until a change notification
    // rebuilds them.
    Default.Initialize(coreServersListsPolicy as ICoreServersListsPolicy3, coreServersUrlFormatter);
    // Copied from Default rather than recomputed, so every instance starts with the same thirteen
    // base URLs.
    this.CaptureDataUploadEndpointBaseUrl = Default.CaptureDataUploadEndpointBaseUrl;
    this.DataCenterCaptureDataUploadEndpointBaseUrl = Default.DataCenterCaptureDataUploadEndpointBaseUrl;
    this.DynamicConfigEndpointBaseUrl = Default.DynamicConfigEndpointBaseUrl;
    // No Update method reassigns the instant test results or locator scripts URLs, so server
    // changes never alter these two on the instance.
    this.InstantTestResultsEndpointBaseUrl = Default.InstantTestResultsEndpointBaseUrl;
    this.LocatorScriptsEndpointBaseUrl = Default.LocatorScriptsEndpointBaseUrl;
    this.ScheduledTestResultsEndpointBaseUrl = Default.ScheduledTestResultsEndpointBaseUrl;
    this.TestsAckEndpointBaseUrl = Default.TestsAckEndpointBaseUrl;
    this.TestsQueryEndpointBaseUrl = Default.TestsQueryEndpointBaseUrl;
    this.SchedulerHealthCheckEndpointBaseUrl = Default.SchedulerHealthCheckEndpointBaseUrl;
    this.LoggerHealthCheckEndpointBaseUrl = Default.LoggerHealthCheckEndpointBaseUrl;
    this.CaptureServerHealthCheckEndpointBaseUrl = Default.CaptureServerHealthCheckEndpointBaseUrl;
    this.DataCenterCaptureServerHealthCheckEndpointBaseUrl = Default.DataCenterCaptureServerHealthCheckEndpointBaseUrl;
    this.FeederEndpointBaseUrl = Default.FeederEndpointBaseUrl;
    this.PopulateProperties();
    // This is a direct cast, so a lists policy that does not implement INotifyPropertyChanged
    // makes construction fail with InvalidCastException.
    INotifyPropertyChanged changeNotifier = (INotifyPropertyChanged)coreServersListsPolicy;
    // The Last*Value properties are still null here, so the first notification for a non-null
    // server rebuilds that group's URLs even when the server equals the one Default used.
    changeNotifier.PropertyChanged += this.ServersListsPolicy_PropertyChanged;
    this.CoreServersUrlFormatter = coreServersUrlFormatter;
  }
  /// <summary>
  /// Each Path is the second argument handed to the formatter when the matching base URL is built,
  /// joined with whichever server the owning Update method reads.
  /// </summary>
  public string CaptureDataUploadEndpointPath { get; private set; } = Default.CaptureDataUploadEndpointPath;

  /// <summary>
  /// The family tags which server an endpoint belongs to, but this class never reads the families;
  /// each Update method picks its server directly.
  /// </summary>
  public CoreServerFamily CaptureDataUploadEndpointServerFamily { get; private set; } = Default.CaptureDataUploadEndpointServerFamily;

  public string DynamicConfigEndpointPath { get; private set; } = Default.DynamicConfigEndpointPath;

  public CoreServerFamily DynamicConfigEndpointServerFamily { get; private set; } = Default.DynamicConfigEndpointServerFamily;

  public string InstantTestResultsEndpointPath { get; private set; } = Default.InstantTestResultsEndpointPath;

  /// <summary>
  /// Instant test results and locator scripts are the only two endpoints on the instance tagged
  /// None.
  /// </summary>
  public CoreServerFamily InstantTestResultsEndpointServerFamily { get; private set; } = Default.InstantTestResultsEndpointServerFamily;

  public string LocatorScriptsEndpointPath { get; private set; } = Default.LocatorScriptsEndpointPath;

  public CoreServerFamily LocatorScriptsEndpointServerFamily { get; private set; } = Default.LocatorScriptsEndpointServerFamily;

  public string ScheduledTestResultsEndpointPath { get; private set; } = Default.ScheduledTestResultsEndpointPath;

  public CoreServerFamily ScheduledTestResultsEndpointServerFamily { get; private set; } = Default.ScheduledTestResultsEndpointServerFamily;

  public string TestsAckEndpointPath { get; private set; } = Default.TestsAckEndpointPath;

  public CoreServerFamily TestsAckEndpointServerFamily { get; private set; } = Default.TestsAckEndpointServerFamily;

  public string TestsQueryEndpointPath { get; private set; } = Default.TestsQueryEndpointPath;

  public CoreServerFamily TestsQueryEndpointServerFamily { get; private set; } = Default.TestsQueryEndpointServerFamily;

  public string DataCenterCaptureDataUploadEndpointPath { get; private set; } = Default.DataCenterCaptureDataUploadEndpointPath;

  public CoreServerFamily DataCenterCaptureDataUploadEndpointServerFamily { get; private set; } = Default.DataCenterCaptureDataUploadEndpointServerFamily;

  public string SchedulerHealthCheckEndpointPath { get; private set; } = Default.SchedulerHealthCheckEndpointPath;

  public CoreServerFamily SchedulerHealthCheckEndpointServerFamily { get; private set; } = Default.SchedulerHealthCheckServerFamily;

  public string LoggerHealthCheckEndpointPath { get; private set; } = Default.LoggerHealthCheckEndpointPath;

  public CoreServerFamily LoggerHealthCheckEndpointServerFamily { get; private set; } = Default.LoggerHealthCheckServerFamily;

  public string CaptureServerHealthCheckEndpointPath { get; private set; } = Default.CaptureServerHealthCheckEndpointPath;

  public CoreServerFamily CaptureServerHealthCheckEndpointServerFamily { get; private set; } = Default.CaptureServerHealthCheckServerFamily;

  public string DataCenterCaptureServerHealthCheckEndpointPath { get; private set; } = Default.DataCenterCaptureHealthCheckEndpointPath;

  public CoreServerFamily DataCenterCaptureServerHealthCheckEndpointServerFamily { get; private set; } = Default.DataCenterCaptureServerHealthCheckServerFamily;

  public string FileRefEndpointPath { get; private set; } = Default.FileRefEndpointPath;

  public string FeederEndpointPath { get; private set; } = Default.FeederEndpointPath;

  public CoreServerFamily FeederEndpointServerFamily { get; private set; } = Default.FeederEndpointServerFamily;

  /// <summary>
  /// The Update methods map servers to base URLs as follows: capture server to upload and capture
  /// health; data center capture server to its upload and health; log server to scheduled results
  /// and logger health; schedule server to dynamic config, tests ack, tests query, feeder and
  /// scheduler health.
  /// </summary>
  public Uri CaptureDataUploadEndpointBaseUrl { get; private set; }

  public Uri DynamicConfigEndpointBaseUrl { get; private set; }

  public Uri InstantTestResultsEndpointBaseUrl { get; private set; }

  public Uri LocatorScriptsEndpointBaseUrl { get; private set; }

  public Uri ScheduledTestResultsEndpointBaseUrl { get; private set; }

  public Uri TestsAckEndpointBaseUrl { get; private set; }

  public Uri TestsQueryEndpointBaseUrl { get; private set; }

  public Uri DataCenterCaptureDataUploadEndpointBaseUrl { get; private set; }

  public Uri SchedulerHealthCheckEndpointBaseUrl { get; private set; }

  public Uri LoggerHealthCheckEndpointBaseUrl { get; private set; }

  public Uri CaptureServerHealthCheckEndpointBaseUrl { get; private set; }

  public Uri DataCenterCaptureServerHealthCheckEndpointBaseUrl { get; private set; }

  public Uri FeederEndpointBaseUrl { get; private set; }

  /// <summary>
  /// Used by every Make helper and Update method to join a server string with an endpoint path.
  /// </summary>
  protected ICoreServersUrlFormatter CoreServersUrlFormatter { get; }

  protected ICoreServersListsPolicy ServersListsPolicy { get; }

  /// <summary>
  /// Resolved with as on every access, so it is null when the lists policy implements only
  /// ICoreServersListsPolicy; only the data center capture update reads it.
  /// </summary>
  protected ICoreServersListsPolicy3 ServersListsPolicy3 => this.ServersListsPolicy as ICoreServersListsPolicy3;

  /// <summary>
  /// Each of these is null until its group's first change notification. Comparisons are ordinal, so
  /// a difference in case alone counts as a change.
  /// </summary>
  protected string LastCaptureServerValue { get; private set; }

  protected string LastDataCenterCaptureServerValue { get; private set; }

  protected string LastLogServerValue { get; private set; }

  protected string LastScheduleServerValue { get; private set; }
  /// <summary>
  /// Each Make helper passes one server and one endpoint path to the formatter; the health check
  /// and feeder URLs in the Update methods make the same call inline.
  /// </summary>
  protected Uri MakeCaptureDataUploadEndpointBaseUrl(string currentCaptureServer)
    => this.CoreServersUrlFormatter.MakeEndpointBaseUrl(currentCaptureServer, this.CaptureDataUploadEndpointPath);
  protected Uri MakeDataCenterCaptureDataUploadEndpointBaseUrl(string currentDataCenterCaptureServer)
    => this.CoreServersUrlFormatter.MakeEndpointBaseUrl(currentDataCenterCaptureServer
                                                        , this.DataCenterCaptureDataUploadEndpointPath);
  protected Uri MakeDynamicConfigEndpointBaseUrl(string currentScheduleServer)
    => this.CoreServersUrlFormatter.MakeEndpointBaseUrl(currentScheduleServer, this.DynamicConfigEndpointPath);
  protected Uri MakeScheduledTestResultsEndpointBaseUrl(string currentLogServer)
    => this.CoreServersUrlFormatter.MakeEndpointBaseUrl(currentLogServer, this.ScheduledTestResultsEndpointPath);
  protected Uri MakeTestsAckEndpointBaseUrl(string currentScheduleServer)
    => this.CoreServersUrlFormatter.MakeEndpointBaseUrl(currentScheduleServer, this.TestsAckEndpointPath);
  protected Uri MakeTestsQueryEndpointBaseUrl(string currentScheduleServer)
    => this.CoreServersUrlFormatter.MakeEndpointBaseUrl(currentScheduleServer, this.TestsQueryEndpointPath);

  /// <summary>
  /// Looks up the changed property's name in the static table and runs the matching update on this
  /// instance. Any other property name raised by the lists policy is ignored, so only the four
  /// watched servers trigger a rebuild.
  /// </summary>
  protected void ServersListsPolicy_PropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    if (WatchedCoreServersListsPropertiesTable.TryGetValue(e.PropertyName, out Action<CoreServersPolicy> action))
    {
      action.Invoke(this);
    }
  }

  protected void UpdateCaptureServerEndpoints()
  {
    string currentCaptureServer = this.ServersListsPolicy.CurrentCaptureServer;
    // CompareOrdinal treats two nulls as equal and is case-sensitive. For example, a notification
    // for "cap1" after the group was built from "cap1" returns here, while "Cap1" rebuilds both
    // URLs.
    if (string.CompareOrdinal(this.LastCaptureServerValue, currentCaptureServer) == 0)
    {
      return;
    }
    // The new value is recorded before the URLs are rebuilt. A repeat notification for the same
    // server, even one set off by a listener of the events below, therefore returns at the check
    // above.
    this.LastCaptureServerValue = currentCaptureServer;
    this.CaptureDataUploadEndpointBaseUrl = this.MakeCaptureDataUploadEndpointBaseUrl(currentCaptureServer);
    // Each URL raises its own PropertyChanged right after it is assigned. A listener reacting to
    // the upload URL already sees it updated, but still sees the health check URL at its old
    // value.
    this.OnPropertyChanged(nameof(this.CaptureDataUploadEndpointBaseUrl));
    this.CaptureServerHealthCheckEndpointBaseUrl = this.CoreServersUrlFormatter.MakeEndpointBaseUrl(currentCaptureServer
                                                                                                    , this.CaptureServerHealthCheckEndpointPath);
    this.OnPropertyChanged(nameof(this.CaptureServerHealthCheckEndpointBaseUrl));
  }

  protected void UpdateDataCenterCaptureServerEndpoints()
  {
    // Reads through the ICoreServersListsPolicy3 view, the same interface the watch table uses to
    // name this property.
    string currentCaptureServer = this.ServersListsPolicy3.CurrentDataCenterCaptureServer;
    if (string.CompareOrdinal(this.LastDataCenterCaptureServerValue, currentCaptureServer) == 0)
    {
      return;
    }
    this.LastDataCenterCaptureServerValue = currentCaptureServer;
    this.DataCenterCaptureDataUploadEndpointBaseUrl
      = this.MakeDataCenterCaptureDataUploadEndpointBaseUrl(currentCaptureServer);
    this.OnPropertyChanged(nameof(this.DataCenterCaptureDataUploadEndpointBaseUrl));
    this.DataCenterCaptureServerHealthCheckEndpointBaseUrl
      = this.CoreServersUrlFormatter.MakeEndpointBaseUrl(currentCaptureServer
                                                         , this.DataCenterCaptureServerHealthCheckEndpointPath);
    this.OnPropertyChanged(nameof(this.DataCenterCaptureServerHealthCheckEndpointBaseUrl));
  }

  protected void UpdateLogServerEndpoints()
  {
    // The log server backs scheduled test results and the logger health check; Default also builds
    // instant test results from the log server, but that URL is not rebuilt here.
    string testResultLogServer = this.ServersListsPolicy.CurrentLogServer;
    if (string.CompareOrdinal(this.LastLogServerValue, testResultLogServer) == 0)
    {
      return;
    }
    this.LastLogServerValue = testResultLogServer;
    this.ScheduledTestResultsEndpointBaseUrl = this.MakeScheduledTestResultsEndpointBaseUrl(testResultLogServer);
    this.OnPropertyChanged(nameof(this.ScheduledTestResultsEndpointBaseUrl));
    this.LoggerHealthCheckEndpointBaseUrl = this.CoreServersUrlFormatter.MakeEndpointBaseUrl(testResultLogServer
                                                                                             , this.LoggerHealthCheckEndpointPath);
    this.OnPropertyChanged(nameof(this.LoggerHealthCheckEndpointBaseUrl));
  }

  protected void UpdateScheduleServerEndpoints()
  {
    // The schedule server backs five endpoints, the most of any group, and all five are rebuilt
    // and announced one after another when it changes.
    string currentScheduleServer = this.ServersListsPolicy.CurrentScheduleServer;
    if (string.CompareOrdinal(this.LastScheduleServerValue, currentScheduleServer) == 0)
    {
      return;
    }
    this.LastScheduleServerValue = currentScheduleServer;
    this.DynamicConfigEndpointBaseUrl = this.MakeDynamicConfigEndpointBaseUrl(currentScheduleServer);
    this.OnPropertyChanged(nameof(this.DynamicConfigEndpointBaseUrl));
    this.TestsAckEndpointBaseUrl = this.MakeTestsAckEndpointBaseUrl(currentScheduleServer);
    this.OnPropertyChanged(nameof(this.TestsAckEndpointBaseUrl));
    this.TestsQueryEndpointBaseUrl = this.MakeTestsQueryEndpointBaseUrl(currentScheduleServer);
    this.OnPropertyChanged(nameof(this.TestsQueryEndpointBaseUrl));
    this.FeederEndpointBaseUrl = this.CoreServersUrlFormatter.MakeEndpointBaseUrl(currentScheduleServer
                                                                                  , this.FeederEndpointPath);
    this.OnPropertyChanged(nameof(this.FeederEndpointBaseUrl));
    this.SchedulerHealthCheckEndpointBaseUrl = this.CoreServersUrlFormatter.MakeEndpointBaseUrl(currentScheduleServer
                                                                                                , this.SchedulerHealthCheckEndpointPath);
    this.OnPropertyChanged(nameof(this.SchedulerHealthCheckEndpointBaseUrl));
  }
  /// <summary>
  /// Shared by all instances: the constants give each endpoint's path and server family, and the
  /// static URLs are filled once by Initialize.
  /// </summary>
  private static class Default
  {
    public const string CaptureDataUploadEndpointPath = "/hawkcaptureserver/up.ashx";
    public const CoreServerFamily CaptureDataUploadEndpointServerFamily
      = CoreServerFamily.Capture;
    /// <summary>
    /// Capture and data center capture share the same upload and health paths and differ only in
    /// the server they are joined with. Tests ack and tests query likewise share one
    /// schedule-server path, and instant and scheduled test results share one log-server path.
    /// </summary>
    public const string DataCenterCaptureDataUploadEndpointPath = "/hawkcaptureserver/up.ashx";
    public const CoreServerFamily DataCenterCaptureDataUploadEndpointServerFamily
      = CoreServerFamily.DataCenterCapture;
    public const string DynamicConfigEndpointPath = "/hawkscheduleserver/sncfg.ashx";
    public const CoreServerFamily DynamicConfigEndpointServerFamily = CoreServerFamily.Scheduler;
    public const string InstantTestResultsEndpointPath = "/hawklogserver/sn.ashx";
    public const CoreServerFamily InstantTestResultsEndpointServerFamily = CoreServerFamily.None;
    public const string LocatorScriptsEndpointPath = "/autoinstallpublishingserver/autoinstall.ashx";
    public const CoreServerFamily LocatorScriptsEndpointServerFamily = CoreServerFamily.None;
    public const string ScheduledTestResultsEndpointPath = "/hawklogserver/sn.ashx";
    public const CoreServerFamily ScheduledTestResultsEndpointServerFamily = CoreServerFamily.Logger;
    public const string TestsAckEndpointPath = "/hawkscheduleserver/sn.ashx";
    public const CoreServerFamily TestsAckEndpointServerFamily = CoreServerFamily.Scheduler;
    public const string TestsQueryEndpointPath = "/hawkscheduleserver/sn.ashx";
    public const CoreServerFamily TestsQueryEndpointServerFamily = CoreServerFamily.Scheduler;
    public const string SchedulerHealthCheckEndpointPath = "/hawkscheduleserver/health";
    public const CoreServerFamily SchedulerHealthCheckServerFamily = CoreServerFamily.Scheduler;
    public const string LoggerHealthCheckEndpointPath = "/hawklogserver/health";
    public const CoreServerFamily LoggerHealthCheckServerFamily = CoreServerFamily.Logger;
    public const string CaptureServerHealthCheckEndpointPath = "/hawkcaptureserver/health";
    public const CoreServerFamily CaptureServerHealthCheckServerFamily = CoreServerFamily.Capture;
    public const string DataCenterCaptureHealthCheckEndpointPath = "/hawkcaptureserver/health";
    public const CoreServerFamily DataCenterCaptureServerHealthCheckServerFamily = CoreServerFamily.DataCenterCapture;
    public const string FileRefEndpointPath = "/hawkscheduleserver/fileref.ashx";
    public const CoreServerFamily FileRefEndpointServerFamily = CoreServerFamily.Scheduler;
    public const string FeederEndpointPath = "/hawkscheduleserver/snfeed.ashx";
    public const CoreServerFamily FeederEndpointServerFamily = CoreServerFamily.Scheduler;

    public static Uri CaptureDataUploadEndpointBaseUrl { get; private set; }

    public static Uri DataCenterCaptureDataUploadEndpointBaseUrl { get; private set; }

    public static Uri DynamicConfigEndpointBaseUrl { get; private set; }

    public static Uri InstantTestResultsEndpointBaseUrl { get; private set; }

    public static Uri LocatorScriptsEndpointBaseUrl { get; private set; }

    public static Uri ScheduledTestResultsEndpointBaseUrl { get; private set; }

    public static Uri TestsAckEndpointBaseUrl { get; private set; }

    public static Uri TestsQueryEndpointBaseUrl { get; private set; }

    public static Uri SchedulerHealthCheckEndpointBaseUrl { get; private set; }

    public static Uri LoggerHealthCheckEndpointBaseUrl { get; private set; }

    public static Uri CaptureServerHealthCheckEndpointBaseUrl { get; private set; }

    public static Uri DataCenterCaptureServerHealthCheckEndpointBaseUrl { get; private set; }

    public static Uri FileRefBaseUrl { get; private set; }

    public static Uri FeederEndpointBaseUrl { get; private set; }
    private static bool __IsInitialized { get; set; }
    /// <summary>
    /// Runs its body only on the first call and returns at the guard on every later call, whatever
    /// arguments it is given. Each server is read from the lists policy at the moment the URL is
    /// built.
    /// </summary>
    public static void Initialize(ICoreServersListsPolicy3 coreServersListsPolicy
                                  , ICoreServersUrlFormatter coreServersUrlFormatter)
    {
      if (__IsInitialized)
      {
        return;
      }
      Default.CaptureDataUploadEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentCaptureServer
                                                      , CaptureDataUploadEndpointPath);
      Default.DataCenterCaptureDataUploadEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentDataCenterCaptureServer
                                                      , DataCenterCaptureDataUploadEndpointPath);
      Default.DynamicConfigEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentScheduleServer
                                                      , DynamicConfigEndpointPath);
      Default.InstantTestResultsEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentLogServer
                                                      , InstantTestResultsEndpointPath);
      // The locator scripts URL is the only one built from a fixed host name rather than a server
      // reported by the lists policy, and its family is None.
      Default.LocatorScriptsEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl("scripts-staging.example"
                                                      , LocatorScriptsEndpointPath);
      Default.ScheduledTestResultsEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentLogServer
                                                      , ScheduledTestResultsEndpointPath);
      Default.TestsAckEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentScheduleServer
                                                      , TestsAckEndpointPath);
      Default.TestsQueryEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentScheduleServer
                                                      , TestsQueryEndpointPath);
      Default.SchedulerHealthCheckEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentScheduleServer
                                                      , SchedulerHealthCheckEndpointPath);
      Default.LoggerHealthCheckEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentLogServer
                                                      , LoggerHealthCheckEndpointPath);
      Default.CaptureServerHealthCheckEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentCaptureServer
                                                      , CaptureServerHealthCheckEndpointPath);
      Default.DataCenterCaptureServerHealthCheckEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentDataCenterCaptureServer
                                                      , DataCenterCaptureHealthCheckEndpointPath);
      Default.FileRefBaseUrl = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentScheduleServer
                                                                           , FileRefEndpointPath);
      Default.FeederEndpointBaseUrl
        = coreServersUrlFormatter.MakeEndpointBaseUrl(coreServersListsPolicy.CurrentScheduleServer
                                                      , FeederEndpointPath);
      // The flag is set only after every URL is built. If the formatter or lists policy throws,
      // the flag stays false and the next construction runs the whole body again.
      __IsInitialized = true;
    }
  }
  /// <summary>
  /// Keys use nameof on the interface properties, so renaming a property keeps the table in step
  /// with the name the lists policy raises. Each value takes the instance as its argument because
  /// the table is static and shared by every instance.
  /// </summary>
  private static readonly IReadOnlyDictionary<string, Action<CoreServersPolicy>> WatchedCoreServersListsPropertiesTable
    = new Dictionary<string, Action<CoreServersPolicy>>
    {
        {nameof(ICoreServersListsPolicy.CurrentCaptureServer), policy_ => policy_.UpdateCaptureServerEndpoints()}
      , {
          nameof(ICoreServersListsPolicy3.CurrentDataCenterCaptureServer)
          , policy_ => policy_.UpdateDataCenterCaptureServerEndpoints()
        }, {nameof(ICoreServersListsPolicy.CurrentLogServer), policy_ => policy_.UpdateLogServerEndpoints()}
      , {nameof(ICoreServersListsPolicy.CurrentScheduleServer), policy_ => policy_.UpdateScheduleServerEndpoints()}
    };
}
