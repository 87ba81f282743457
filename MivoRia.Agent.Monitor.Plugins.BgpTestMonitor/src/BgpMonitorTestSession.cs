/*
 * Runs one BGP check per Get call and records it as a step in the test results. Initialize must
 * come first. It builds the session policy from the requested capabilities and host configuration;
 * Get passes that policy to the URL processor and SetOption modifies it. Get turns each failure
 * type into a result error code instead of letting it escape, and the step receives its timing
 * whether processing succeeds or fails. EndSession stamps the end time and returns the results
 * object the steps were added to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;

using MivoRia.Common.Shared.SafeRegex;

using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor
{
    internal class BgpMonitorTestSession : WebDriverSessionBase
    {
        /// <summary>
        /// Null until Initialize runs; Get and SetOption rely on it.
        /// </summary>
        private BgpMonitorTestSessionPolicy _policy;

        private readonly BgpMonitorContext _context;

        private readonly IUrlProcessor<BgpMetrics, BgpMonitorTestSessionPolicy> _urlProcessor;

        private readonly CancellationToken _cancellationToken;

        private readonly BgpTestResults _results;

        private Uri _currentUrl = null;

        public BgpMonitorTestSession(
            BgpMonitorContext context,
            IUrlProcessor<BgpMetrics, BgpMonitorTestSessionPolicy> urlProcessor,
            CancellationToken cancellationToken) :
            base(BgpMonitorPlugin.MonitorName, context.LoggerServices, ResourceManagementStrategy.AlwaysDisconnected,
                BgpTestResults.Create(context.CurrentTimestamp))
        {
            _context = context;
            _urlProcessor = urlProcessor;
            _cancellationToken = cancellationToken;
            // Cast to reach the BGP-specific members of the results passed to the base
            // constructor.
            _results = (BgpTestResults)TestResults;

            // The registration only logs; stopping the work is left to the token passed into the
            // URL processor.
            _cancellationToken.Register(() =>
            {
                Log.Debug($"BgpMonitorTestSessionGet ({BgpMonitorPlugin.MonitorName}) - Token cancellation signaled");
            });
        }

        public override Uri CurrentUrl => _currentUrl;

        public override ITestResults EndSession()
        {
            _results.SetEndTime(_context.CurrentTimestamp);

            return _results;
        }

        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            _policy = BgpMonitorTestSessionPolicy.Create(desiredCapabilities, _context.HostContext.Configuration);
        }

        public override void Get(Uri url)
        {
            Log.Info("---------- BGP Monitor Started ----------");

            // Set before processing, so CurrentUrl reports this URL even when the check fails.
            _currentUrl = url;

            BgpStepResults stepResults = _results.CurrentMonitorTestResults.AddStep();
            Timestamp startTimestamp = _context.TimingProvider.GetTimestamp();

            try
            {
                IReadOnlyList<BgpMetrics> metricsList = _urlProcessor.Process(url, _policy, _cancellationToken);


                string path = url.AbsolutePath == "/" ? string.Empty : url.AbsolutePath;
                string prefix = url.Host + path;

                if (metricsList.Count > 0)
                {
                    foreach (BgpMetrics bgpMetrics in metricsList)
                    {
                        stepResults.AddMetric(bgpMetrics);
                    }
                }

                // Only reached when processing succeeds, so failed steps are not given a prefix
                // here.
                stepResults.Prefix=prefix;
            }
            catch (OperationCanceledException)
            {
                // Cancellation, whether raised by the processor or re-thrown by the RAI client, is
                // reported as too much time.
                stepResults.ErrorCode = "common.results.error.other.too-much-time";
            }
            catch (Exceptions.BgpConnectionErrorException ex)
            {
                stepResults.ErrorCode = "common.results.error.cannot-connect";
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"{nameof(Get)} - connection error:{Environment.NewLine}{ex}");
                }
            }
            catch (Exceptions.BgpInvalidUrlException ex)
            {
                stepResults.ErrorCode = "cp-bgp.results.error.invalid-url-failure";
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"{nameof(Get)} - invalid url error:{Environment.NewLine}{ex}");
                }
            }
            catch (Exception ex)
            {
                // Catches everything else, including the BgpInternalException raised for
                // unparsable responses; the specific handlers must stay before this one.
                stepResults.ErrorCode = "cp-bgp.results.error.unknown-failure";
                if (Log.IsErrorEnabled)
                {
                    Log.Error($"{nameof(Get)} - internal error!{Environment.NewLine}{ex}");
                }
            }

            // Spans from before the processor call to now, so it covers failures as well as
            // successes.
            stepResults.StepTiming = new TimeFrame(startTimestamp, _context.TimingProvider.GetTimestamp());
        }

        public override void SetHeader(string headerName, string overrideValue, Regex childRegex = null)
        {
            //NOP
        }

        public override void SetHeaderAll(string headerName, string overrideValue, Regex childRegex = null)
        {
            //NOP
        }

        public override void SetOption(string optionName, string optionValue, Regex childRegex = null)
        {
            // Options change the policy in place, so they affect every later Get.
            _policy.SetOption(optionName, optionValue, childRegex);
        }

        public override void SetOptionAll(string optionName, string optionValue, Regex childRegex = null)
        {
            // The All variant does the same as SetOption, forwarding childRegex unchanged.
            SetOption(optionName, optionValue, childRegex);
        }
    }
}
