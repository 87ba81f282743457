/*
 * Holds the state of one SSH test run: a single step whose timing opens when the session is built
 * and closes in EndSession. Initialize turns the desired capabilities into the session policy, and
 * Get then runs the URL processor under a token that fires on either the session token or the step
 * time limit, storing the metrics and a filtered error code on the step. EndSession stamps the end
 * time on the step and the results and returns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;

using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal
{
    internal class SshMonitorTestSession : WebDriverSessionBase
    {
        private readonly CancellationToken _cancellationToken;
        private readonly SshMonitorContext _context;

        /// <summary>
        /// Error codes that count as connection failures; only these are copied onto the step's
        /// ErrorCode.
        /// </summary>
        private readonly IReadOnlyList<string> _sshConnectionErrors = new List<string>
                                                                      {
                                                                          "common.results.error.connect-timeout",
                                                                          "cp-ssh.results.error.key-exchange-timed-out",
                                                                          "common.results.error.other-socket-failure",
                                                                          "cp-ssh.results.error.connection-failure",
                                                                          "cp-ssh.results.error.connection-to-server-lost"
                                                                      };

        private readonly SshTestResults             _results;
        private readonly ISshUrlProcessor _urlProcessor;
        private Uri                                 _currentUrl;
        private SshMonitorTestSessionPolicy         _policy;
        private CancellationTokenSource             _stepCancellationTokenSource;
        private SshStepResults                      _sshStepResults;
        public SshMonitorTestSession(SshMonitorContext context, ISshUrlProcessor urlProcessor, CancellationToken cancellationToken) : base(SshMonitorPlugin.MonitorName, context.LoggerServices, ResourceManagementStrategy.Immediate, SshTestResults.Create(context.CurrentTimeStamp))
        {
            _context = context;
            _urlProcessor = urlProcessor;
            _cancellationToken = cancellationToken;

            _results = (SshTestResults) TestResults;

            _sshStepResults             = _results.AddStep();
            // The end is left as Timestamp.Invalid until EndSession fills it in.
            CurrentStep.StepTiming      = new TimeFrame(_context.CurrentTimeStamp, Timestamp.Invalid);

            // Only logs; cancellation itself reaches the processor through the linked token built
            // in Get.
            _cancellationToken.Register(() => Log.Debug("SshMonitorTestSessionGet (Mivoria Secure Shell Protocol (SSH) Test Monitor) - Token cancellation signaled"));
        }

        public override Uri CurrentUrl => _currentUrl;
        protected SshStepResults CurrentStep => _results.CurrentStep;

        public override ITestResults EndSession()
        {
            var endTimestamp = _context.CurrentTimeStamp;
            // Keeps the begin stamp from the constructor and sets the same end time on the step
            // and the whole result.
            CurrentStep.StepTiming = new TimeFrame(CurrentStep.StepTiming.Begin, endTimestamp);
            _results.SetEndTime(endTimestamp);

            return _results;
        }

        public override void Get(Uri url)
        {
            Log.Info("---------- SSH Monitor Started ----------");

            _currentUrl = url;

            // MaximumStepTime is multiplied by 1000 into milliseconds, so a value of 30 gives a
            // 30000 ms timer; _policy must already be set by Initialize.
            _stepCancellationTokenSource = new CancellationTokenSource((Int32) _policy.MaximumStepTime * 1000);
            // The linked source cancels when either the session token or the step timer fires, so
            // the processor sees one token for both limits.
            _stepCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken,
                                                                                           _stepCancellationTokenSource.Token);

            var metrics = _urlProcessor.Process(url, _policy, _stepCancellationTokenSource.Token);

            CurrentStep.AddMetric(metrics);

            // Metrics keep every error code, while the step carries only connection-class ones:
            // connect-timeout is copied, command-too-long yields null.
            CurrentStep.ErrorCode = GetVerifyOnErrorErrorCode(metrics.ErrorCode);

            Log.Info("---------- SSH Monitor Ended ----------");
        }

        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            _policy = SshMonitorTestSessionPolicy.Create(desiredCapabilities);
        }

        private string GetVerifyOnErrorErrorCode(string errorCode)
        {
            string individualErrorKey = null;
            if (!string.IsNullOrEmpty(errorCode) && _sshConnectionErrors.Contains(errorCode))
                individualErrorKey = errorCode;

            return individualErrorKey;
        }
    }
}
