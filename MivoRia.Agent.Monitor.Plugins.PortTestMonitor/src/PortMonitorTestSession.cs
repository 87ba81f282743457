/*
 * Runs one port test against a URL. Initialize builds the session policy from capabilities, and
 * each Get translates the URL's scheme and passes the URL with the policy to the URL processor.
 * EndSession closes the step timing and the overall results. Construction opens a single step
 * whose end is left invalid until EndSession, and every Get adds its metric to the current step.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Common.Shared.SafeRegex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor
{
    internal class PortMonitorTestSession : WebDriverSessionBase
    {
        private PortMonitorTestSessionPolicy _policy;
        private readonly PortMonitorContext _context;
        private readonly IUrlProcessor<PortTcpMetrics, PortMonitorTestSessionPolicy> _urlProcessor;
        private CancellationToken _cancellationToken;
        private readonly PortTestResults _results;
        private Uri _currentUrl;
        private PortStepResults _portStepResults;

        protected PortStepResults CurrentStep
        {
            get { return _results.CurrentStep; }
        }

        public PortMonitorTestSession(PortMonitorContext context, IUrlProcessor<PortTcpMetrics, PortMonitorTestSessionPolicy> urlProcessor, CancellationToken cancellationToken) :
            base(PortMonitorPlugin.MonitorName, context.LoggerServices, ResourceManagementStrategy.Managed, PortTestResults.Create(context.CurrentTimestamp))
        {
            _context = context;
            _urlProcessor = urlProcessor;
            _cancellationToken = cancellationToken;
            _results = (PortTestResults)TestResults;
            _portStepResults = PortStepResults.Create();
            // The end stays Timestamp.Invalid until EndSession rebuilds the frame, which keeps
            // this begin time.
            _portStepResults.StepTiming = new TimeFrame(_context.CurrentTimestamp, Timestamp.Invalid);
            _results.AddStep(_portStepResults);

            // This only logs; the same token is what the URL processor receives on every Get.
            _cancellationToken.Register(() => Log.Debug("PortMonitorTestSessionGet (PORT-TCP/PORT-UDP) - Token cancellation signaled"));
        }

        public override Uri CurrentUrl
        {
            get { return _currentUrl; }
        }

        public override ITestResults EndSession()
        {
            Timestamp endTime = _context.CurrentTimestamp;
            // The step and the whole results share the same end timestamp.
            CurrentStep.StepTiming = new TimeFrame(CurrentStep.StepTiming.Begin, endTime);
            _results.SetEndTime(endTime);
            return _results;
        }

        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            // Must run before Get, SetOption or SetOptionAll, which use the policy without
            // creating it.
            _policy = PortMonitorTestSessionPolicy.Create(desiredCapabilities);
        }

        public override void Get(Uri url)
        {
            // CurrentUrl keeps the URL as given, not the translated one.
            _currentUrl = url;
            Uri modifiedUrl = GetUriWithTranslatedScheme(url);
            // Only the first metric that the processor yields is added; if there is none,
            // FirstOrDefault passes null.
            CurrentStep.AddMetric(_urlProcessor.Process(modifiedUrl, _policy, _cancellationToken).FirstOrDefault());
        }

        public override void SetOption(string optionName, string optionValue, Regex childRegex = null)
        {
            _policy.SetOption(optionName, optionValue);
        }

        public override void SetOptionAll(string optionName, string optionValue, Regex childRegex = null)
        {
            // childRegex is not used, so setting an option for all behaves the same as SetOption.
            SetOption(optionName, optionValue, childRegex);
        }
        
        private static Uri GetUriWithTranslatedScheme(Uri url)
        {
           UriBuilder builder = new UriBuilder(url);
            if (SchemeMapping.TryGetValue(builder.Scheme, out string mappedScheme))
            {
                builder.Scheme = mappedScheme;
            }
            else
            {
                builder.Scheme = DefaultScheme;
            }
            return builder.Uri;
        }

        private const string DefaultScheme = "tcp";
        /// <summary>
        /// The keys cover every scheme id that PortMonitorPlugin advertises, so only other schemes
        /// fall back to DefaultScheme.
        /// </summary>
        private static readonly Dictionary<string, string> SchemeMapping = new Dictionary<string, string>() 
        {
            {"cp-tcp", "tcp"}, 
            {"cp-tcps", "tcps"}, 
            {"cp-udp", "udp"},
            // the schemes TestEng builds for port tests (080's "cp-transport-" plus the test URL's tcp, tcps or udp)
            {"cp-transport-tcp", "tcp"},
            {"cp-transport-tcps", "tcps"},
            {"cp-transport-udp", "udp"}
        };
    }
}
