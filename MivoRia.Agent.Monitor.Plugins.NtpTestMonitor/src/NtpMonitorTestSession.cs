/*
 * Holds the state of one NTP test run and turns each Get call into one result step. Initialize
 * must run before Get or SetOption, because both use the policy it builds from the capabilities.
 * Get times the URL processor call with the context's timing provider and records the metrics and
 * the step's time frame. EndSession stamps the end time and returns the collected results.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor
{
    class NtpMonitorTestSession : WebDriverSessionBase
    {
        private readonly NtpMonitorContext _context;
        private readonly IUrlProcessor<NtpMetrics, NtpMonitorTestSessionPolicy> _urlProcessor;
        private readonly CancellationToken _cancellationToken;
        private readonly NtpTestResults _results;

        private Uri _currentUrl;
        private NtpMonitorTestSessionPolicy _policy;

        #region .Ctor / .Dtor

        public NtpMonitorTestSession(NtpMonitorContext context, IUrlProcessor<NtpMetrics, NtpMonitorTestSessionPolicy> urlProcessor, CancellationToken cancellationToken)
            : base("Mivoria Network Time Protocol (NTP) Text Monitor", context.LoggerServices, ResourceManagementStrategy.Sync, NtpTestResults.Create(context.CurrentTimestamp))
        {
            _context = context;
            _urlProcessor = urlProcessor;
            _cancellationToken = cancellationToken;
            // Casts the results given to the base constructor, created by NtpTestResults.Create,
            // back to the NTP type so that AddStep and SetEndTime are reachable.
            _results = (NtpTestResults)TestResults;

            // This only logs the cancellation; the URL processor observes the token itself and
            // reports cancellation as an error code.
            _cancellationToken.Register(() => Log.Debug($"{nameof(NtpMonitorTestSession)}{nameof(Get)} ({"Mivoria Network Time Protocol (NTP) Text Monitor"}) - Token " + "cancellation signaled"));
        }

        #endregion


        #region Implementation of IWebDriverSession

        public override Uri CurrentUrl => _currentUrl;


        public override ITestResults EndSession()
        {
            // Reads the context clock each time it is called, so calling it again moves the end
            // time forward.
            _results.SetEndTime(_context.CurrentTimestamp);

            return _results;
        }

        #endregion

        #region Implementation of WebDriverSession

        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            _policy = NtpMonitorTestSessionPolicy.Create(desiredCapabilities);
        }


        public override void Get(Uri url)
        {
            Log.Info("---------- NTP Monitor Started ----------");

            _currentUrl = url;

            var step = _results.AddStep();
            // The start timestamp is taken after the step is added, so the frame covers only the
            // processing.
            var timestamp = _context.TimingProvider.GetTimestamp();

            step.AddMetric(
                _urlProcessor.Process(url, _policy, _cancellationToken)
            );

            // CurrentStep is expected to be the step added above, so its timing spans the whole
            // processor call, DNS and SNTP included.
            _results.CurrentStep.StepTiming = new TimeFrame(timestamp, _context.TimingProvider.GetTimestamp());
        }


        public override void SetOption(string optionName, string optionValue, Regex childRegex = null)
        {
            // The child regex is ignored, and options go into the single policy, which is null
            // until Initialize has run.
            _policy.SetOption(optionName, optionValue);
        }

        public override void SetOptionAll(string optionName, string optionValue, Regex childRegex = null)
        {
            // There are no child elements to walk, so the all-variant does exactly what SetOption
            // does.
            SetOption(optionName, optionValue, childRegex);
        }

        #endregion
    }
}
