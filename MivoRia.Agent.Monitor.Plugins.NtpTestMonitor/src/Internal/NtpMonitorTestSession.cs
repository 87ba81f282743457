using System;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Internal;

/// <summary>
/// One NTP test: Get queries the server of the URL and records one step with one metric.
/// </summary>
internal class NtpMonitorTestSession : WebDriverSessionBase
{
    private const string MonitorName = "Mivoria Network Time Protocol (NTP) Text Monitor";

    private readonly IMonitorContext _context;
    private readonly IUrlProcessor _urlProcessor;
    private readonly ILoggerServicesFactory _loggerServicesFactory;
    private readonly CancellationToken _cancellationToken;
    private readonly NtpTestResults _results;

    private Uri _currentUrl;
    private NtpMonitorTestSessionPolicy _policy;
    private ILoggerServices _testLoggerServices;

    public NtpMonitorTestSession(IMonitorContext context, IUrlProcessor urlProcessor, ILoggerServicesFactory loggerServicesFactory, CancellationToken cancellationToken)
        : base(MonitorName, context.LoggerServices, ResourceManagementStrategy.Sync, NtpTestResults.Create(context.TimingProvider.GetTimestamp()))
    {
        _context = context;
        _urlProcessor = urlProcessor;
        _loggerServicesFactory = loggerServicesFactory;
        _cancellationToken = cancellationToken;
        // The base keeps the results object passed above, so this cast always holds.
        _results = (NtpTestResults) TestResults;
    }

    public override Uri CurrentUrl => _currentUrl;

    /// <summary>
    /// Each call moves the end time to now.
    /// </summary>
    public override ITestResults EndSession()
    {
        _results.SetEndTime(_context.TimingProvider.GetTimestamp());
        return _results;
    }

    public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
    {
        // Get and SetOption use the policy, so this must run before either.
        _policy = NtpMonitorTestSessionPolicy.Create(desiredCapabilities);
        // The per-test logger tags each line with this session's id and the test id of the capabilities.
        _testLoggerServices = _loggerServicesFactory.Create(SessionId.ToString(), desiredCapabilities.Capabilities);
    }

    public override void Get(Uri url)
    {
        Log.Info("---------- NTP Monitor Started ----------");
        _currentUrl = url;

        // The step is added first, so it stays in the results even if processing throws.
        var step = NtpStepResults.Create();
        _results.AddStep(step);
        var begin = _context.TimingProvider.GetTimestamp();

        // The step is limited to the policy's maximum step time, on top of the session token.
        using (var stepTimeout = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken))
        {
            // MaxStepTime counts seconds: 30 cancels the step after 30 s, or sooner if the session
            // token is cancelled first.
            stepTimeout.CancelAfter(TimeSpan.FromSeconds((double) _policy.MaxStepTime));
            // Uses the context's logger when no per-test logger was made.
            step.AddMetric(_urlProcessor.Process(url, _policy, _testLoggerServices ?? _context.LoggerServices, stepTimeout.Token));
        }

        // Timing covers creating the step and processing the URL; if Process throws, neither the
        // timing nor the end line is written.
        step.StepTiming = new TimeFrame(begin, _context.TimingProvider.GetTimestamp());
        Log.Info("---------- NTP Monitor Ended ----------");
    }

    /// <summary>
    /// childRegex is ignored; every option goes to the single policy, which is why SetOptionAll
    /// only forwards here.
    /// </summary>
    public override void SetOption(string optionName, string optionValue, Regex childRegex = null)
    {
        _policy.SetOption(optionName, optionValue);
    }

    public override void SetOptionAll(string optionName, string optionValue, Regex childRegex = null)
    {
        SetOption(optionName, optionValue, childRegex);
    }
}
