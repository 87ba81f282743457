/*
 * Forms the common base for custom monitor test sessions, owning the session's test results,
 * policy and cancellation. The constructor creates the results with one monitor result and one
 * open step. Initialize must build the policy before Policy is read. EndSession closes the step
 * and the results at a single timestamp and hands the results over.
 */
using System;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal
{
    internal abstract class TestSessionBase : WebDriverSessionBase
    {
        private CustomMonitorContext _context;
        private CustomMonitorTestSessionPolicy _policy;
        private readonly ICustomProcessor _urlProcessor;

        private TestResults _results;

        private readonly CancellationToken _cancellationToken;

        protected CustomMonitorContext Context => _context;

        protected StepResults CurrentStep => (StepResults)CurrentMonitorResult.CurrentStep;

        protected MonitorTestResults CurrentMonitorResult => (MonitorTestResults)_results.CurrentMonitorResult;

        protected Uri CurrUrl { get; set; }
        protected CustomMonitorTestSessionPolicy Policy => _policy;

        protected CancellationTokenSource StepCancellationTokenSource { get; set; }

        protected ICustomProcessor UrlProcessor => _urlProcessor;

        protected CancellationToken CancellationToken => _cancellationToken;

        /// <summary>
        /// After this call _results is null, so CurrentStep, CurrentMonitorResult or a second
        /// EndSession would throw NullReferenceException; the caller becomes the only holder of the
        /// results.
        /// </summary>
        public override ITestResults EndSession()
        {
            var timestamp = _context.CurrentTimestamp;
            CurrentStep.StepTiming = new TimeFrame(CurrentStep.StepTiming.Begin, timestamp);

            _results.SetEndTime(timestamp);

            var currentTestResults = _results;
            _results = null;
            return currentTestResults;
        }

        public override Uri CurrentUrl => CurrUrl;

        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            if (desiredCapabilities is null) throw new ArgumentNullException(nameof(desiredCapabilities));

            _policy = CustomMonitorTestSessionPolicy.Create(desiredCapabilities, _context, PlatformSupportFactory.Create());
        }

        protected void DisposeStepCancellationTokenSource()
        {
            // The null-conditional call lets this run even when no source was ever created.
            StepCancellationTokenSource?.Dispose();
            StepCancellationTokenSource = null;
        }

        protected void InitializeStepCancellationTokenSource()
        {
            // MaxStepTime is cast to a whole number of seconds and then multiplied, so the default
            // 30 seconds gives a 30000 ms timer.
            StepCancellationTokenSource = new CancellationTokenSource((int)(long)Policy.MaxStepTime * 1000);
            // The linked source cancels when either the session token or the step timer fires.
            StepCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, StepCancellationTokenSource.Token);
        }

        protected TestSessionBase(CustomMonitorContext context, ICustomProcessor urlProcessor, CancellationToken cancellationToken)
            : base(Constants.MonitorName, context.LoggerServices, ResourceManagementStrategy.DisposeAfterTestRun, Sdk.Entities.TestResults.Create(context.CurrentTimestamp))
        {
            _context = context;
            _urlProcessor = urlProcessor;
            _cancellationToken = cancellationToken;
            _results = (TestResults)TestResults;
            // CurrentMonitorResult and CurrentStep are reached through the results, so this
            // monitor result and step must exist before the step timing line below.
            _results.AppendMonitorResult(new MonitorTestResults());
            CurrentMonitorResult.AppendStep(new StepResults());
            // The end stays Invalid until EndSession supplies it.
            CurrentStep.StepTiming = new TimeFrame(_context.CurrentTimestamp, Timestamp.Invalid);
        }
    }
}
