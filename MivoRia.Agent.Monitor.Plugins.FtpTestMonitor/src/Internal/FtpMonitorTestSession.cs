/*
 * Runs one FTP check as a single-step test session and gathers its result. The constructor seeds
 * the results with one monitor result holding one step, and the step starts at the context's
 * current time. Initialize must run before Get, because Get reads the policy that Initialize
 * builds. Get processes the URL under a per-step time limit and records the returned metrics and a
 * filtered error code on the step. EndSession then stamps the step's end and the whole result's
 * end with the same timestamp.
 */
namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Entities;
    using Interfaces;
    using Monitor.Sdk.Entities;
    using Monitor.Sdk.Interfaces;
    using Monitor.Sdk.Support;

    internal class FtpMonitorTestSession : WebDriverSessionBase
    {
        private readonly CancellationToken _cancellationToken;
        private readonly FtpMonitorContext _context;
        private FtpMonitorTestSessionPolicy _policy;
        private readonly TestResults _results;
        /// <summary>
        /// Error codes the step is allowed to carry; any code from the URL processor that is not in
        /// this list is dropped rather than stored on the step.
        /// </summary>
        private readonly IReadOnlyList<string> _ftpConnectionErrors = new List<string> { "common.results.error.dns-resolution-failure", "common.results.error.connect-timeout", "common.results.error.unknown-connect-failure", "common.results.error.other-socket-failure", "common.results.error.other.too-much-time", "cp-ftp.results.error.connection-failure", "cp-ftp.results.error.connection-time-out", "cp-ftp.results.error.upload-time-out", "cp-ftp.results.error.upload-connection-failure", "cp-ftp.results.error.upload-failure", "cp-ftp.results.error.files-size-time-out", "cp-ftp.results.error.file-size-connection-failure", "cp-ftp.results.error.file-size-failure", "cp-ftp.results.error.download-time-out", "cp-ftp.results.error.download-connection-failure", "cp-ftp.results.error.download-failure", "cp-ftp.results.error.delete-file-not-allowed", "cp-ftp.results.error.delete-time-out", "cp-ftp.results.error.delete-connection-failure", "cp-ftp.results.error.delete-failure", "common.results.error.unknown-internal-failure", "cp-ftp.results.error.unknown-failure", "cp-ftp.results.error.storage-allocation-exceeded", "cp-ftp.results.error.could-not-create-file" };
        private readonly IFtpUrlProcessor _urlProcessor;

        private Uri _currentUrl;

        public FtpMonitorTestSession(FtpMonitorContext context, IFtpUrlProcessor urlProcessor, CancellationToken cancellationToken)
            : base("MivoRia File Transfer Protocol (FTP) Test Monitor", context.LoggerServices, Sdk.DataTypes.ResourceManagementStrategy.MaintainOnlyDuringTestProcessing, Sdk.Entities.TestResults.Create(context.CurrentTimestamp))
        {
            _context = context;
            _urlProcessor = urlProcessor;
            _cancellationToken = cancellationToken;
            // Keeps the base class's results as the concrete type so that monitor results can be
            // appended to them.
            _results = (TestResults)TestResults;

            _results.AppendMonitorResult(new MonitorTestResults());
            CurrentMonitorResult.AppendStep(new StepResults());
            // The end is left invalid here and is filled in only by EndSession.
            CurrentStep.StepTiming = new Agent.Domain.ValueTypes.Time.TimeFrame(_context.CurrentTimestamp, Agent.Domain.ValueTypes.Time.Timestamp.Invalid);
        }

        protected CancellationTokenSource StepCancellationTokenSource { get; set; }
        protected MonitorTestResults CurrentMonitorResult => (MonitorTestResults)_results.CurrentMonitorResult;
        protected StepResults CurrentStep => (StepResults)CurrentMonitorResult.CurrentStep;
        public override Uri CurrentUrl => _currentUrl;

        public override Domain.Entities.ITestResults EndSession()
        {
            Agent.Domain.ValueTypes.Time.Timestamp endTimestamp = _context.CurrentTimestamp;
            // Keeps the begin time set in the constructor and replaces only the end.
            CurrentStep.StepTiming = new Agent.Domain.ValueTypes.Time.TimeFrame(CurrentStep.StepTiming.Begin, endTimestamp);
            _results.SetEndTime(endTimestamp);

            return _results;
        }

        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            _policy = FtpMonitorTestSessionPolicy.Create(desiredCapabilities, _context);
        }

        public override void Get(Uri url)
        {
            Log.Info($"[{_policy.TestId}]---------- FTP Monitor Started ----------");
            // MaxStepTime is truncated to whole seconds and scaled to milliseconds; for example, a
            // MaxStepTime of 30 gives 30 times MillisecondsPerSecond.
            var stepTimeoutTokenSource = StepCancellationTokenSource = new CancellationTokenSource((int)_policy.MaxStepTime * Constants.Constants.MillisecondsPerSecond);
            try
            {
                // The linked token cancels when either the session token or the step timeout
                // fires, and it is the token handed to the URL processor. The property now points
                // at the linked source, so the local variable is what keeps the timeout source for
                // disposal.
                StepCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken, StepCancellationTokenSource.Token);
                _currentUrl = url;
                var metrics = _urlProcessor.Process(url, _policy, StepCancellationTokenSource.Token);

                CurrentStep.AppendMetric(metrics);
                // The metrics are appended even when the returned error code is filtered out.
                CurrentStep.ErrorCode = GetVerifyOnErrorErrorCode(metrics.ErrorCode);
            }
            finally
            {
                stepTimeoutTokenSource?.Dispose();
            }

            Log.Info($"[{_policy.TestId}]---------- FTP Monitor Ended ----------");
        }

        private string GetVerifyOnErrorErrorCode(string errorCode)
        {
            string verifiedStepErrorCode = null;
            
            // For example, "cp-ftp.results.error.upload-failure" is in the list and is returned as
            // is. A null, empty or unlisted code yields null, which leaves the step without an
            // error code.
            if (!String.IsNullOrEmpty(errorCode) && _ftpConnectionErrors.Contains(errorCode))
            {
                verifiedStepErrorCode = errorCode;
            }
            
            return verifiedStepErrorCode;
        }
    }
}
