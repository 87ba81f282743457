using System;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
  /// <summary>
  /// Provides base implementation for all next-generation sessions.
  /// </summary>
  /// <seealso cref="WebDriverSessionBase" />
  internal abstract class TestSessionBase : WebDriverSessionBase
  {
    /// <summary>
    /// Results belong to the session until EndSession hands them over.
    /// </summary>
    private readonly MonitorContext _context;
    private MonitorTestSessionPolicy _policy;
    private TestResults _results;

    protected MonitorContext Context => _context;

    /// <summary>
    /// Casts assume every step and metric was added through AddStep and AddMetric; any other type
    /// throws InvalidCastException.
    /// </summary>
    protected SslMetrics CurrentMetric => (SslMetrics)CurrentStep.CurrentMetric;

    protected StepResults CurrentStep => (StepResults)CurrentMonitorResult.CurrentStep;

    protected MonitorTestResults CurrentMonitorResult => (MonitorTestResults)_results.CurrentMonitorResult;

    protected Timestamp CurrentTimestamp => _context.CurrentTimestamp;

    protected Uri CurrUrl { get; set; }

    protected MonitorTestSessionPolicy Policy => _policy;

    protected TestResults Results => _results;

    /// <summary>
    /// Ends the test session and returns the collected results.
    /// </summary>
    public override ITestResults EndSession()
    {
      // End time is taken from the context clock so that it matches the timestamps the steps use.
      _results.SetEndTime(CurrentTimestamp);

      var result = _results;
      // Clearing the field hands the results to the caller; after this any use of
      // CurrentMonitorResult throws NullReferenceException.
      _results = null;

      return result;
    }

    /// <summary>
    /// Initializes the session policy based on the <param name="desiredCapabilities"></param>.
    /// </summary>
    /// <exception cref="ArgumentNullException">desiredCapabilities</exception>
    public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
    {
      if (desiredCapabilities == null)
      {
        throw new ArgumentNullException(nameof(desiredCapabilities));
      }

      // Policy is null until Initialize runs, so Policy must not be used before it.
      _policy = new MonitorTestSessionPolicy(desiredCapabilities);
    }

    public override Uri CurrentUrl => CurrUrl;

    /// <summary>
    /// Does nothing; no page is loaded, and CurrentUrl reflects only what CurrUrl is set to.
    /// </summary>
    public override void Get(Uri url) { }

    /// <summary>
    /// Stores new test step in test results.
    /// </summary>
    protected void AddStep()
    {
      CurrentMonitorResult.AppendStep(new StepResults());
    }

    /// <summary>
    /// Stores new metric in the current test step.
    /// </summary>
    protected void AddMetric()
    {
      CurrentStep.AppendMetric(new SslMetrics());
    }

    /// <summary>
    /// Initializes the session and its test results.
    /// </summary>
    protected TestSessionBase(MonitorContext context) : base("Mivoria Secure Sockets Layer (SSL) Monitor", context.LoggerServices, ResourceManagementStrategy.Release, Sdk.Entities.TestResults.Create(context.CurrentTimestamp))
    {
      _context = context;
      // The base class owns the created TestResults; a single monitor result is appended so the
      // current-step accessors have a target right away.
      _results = (TestResults)base.TestResults;
      _results.AppendMonitorResult(new MonitorTestResults());
    }
  }
}
