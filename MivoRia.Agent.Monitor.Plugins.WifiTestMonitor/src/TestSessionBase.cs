/*
 * Common base for this monitor's sessions. It creates the results with the start timestamp, adds
 * one MonitorTestResults, and offers typed accessors that walk results, then the monitor result,
 * then the current step, then the current metric. Initialize builds the policy, so anything that
 * reads Policy must come after it. EndSession stamps the end time, hands the results out and
 * clears the field.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;

namespace MivoRia.Agent.Monitor.Plugins.WifiTestMonitor
{
    internal abstract class TestSessionBase : WebDriverSessionBase
    {
        protected TestSessionBase(MonitorContext context) :
            base(
                Constants.MonitorName,
                context.LoggerServices,
                ResourceManagementStrategy.Immediate,
                Sdk.Entities.TestResults.Create(context.CurrentTimestamp))
        {
            _context = context;
            // Casts the results passed to the base constructor back to the concrete type so that
            // its members can be used.
            _results = (TestResults)TestResults;
            _results.AppendMonitorResult(new MonitorTestResults());
        }
        protected MonitorContext Context => _context;
        /// <summary>
        /// These casts rely on AddStep and AddMetric having appended StepResults and WifiMetrics.
        /// </summary>
        protected WifiMetrics CurrentMetric => (WifiMetrics)CurrentStep.CurrentMetric;
        protected StepResults CurrentStep => (StepResults)CurrentMonitorResult.CurrentStep;
        protected MonitorTestResults CurrentMonitorResult => (MonitorTestResults)_results.CurrentMonitorResult;
        protected Timestamp CurrentTimestamp => _context.CurrentTimestamp;
        public override Uri CurrentUrl => CurrUrl;
        protected Uri CurrUrl { get; set; }

        protected MonitorTestSessionPolicy Policy => _policy;
        protected TestResults Results => _results;

        public override ITestResults EndSession()
        {
            _results.SetEndTime(CurrentTimestamp);

            var result = _results;

            // After this, the accessors that go through _results throw NullReferenceException, so
            // a second EndSession call or a later Get fails.
            _results = null;

            return result;
        }

        /// <summary>
        /// Does nothing by default; MonitorTestSession overrides it to take a measurement.
        /// </summary>
        public override void Get(Uri url)
        {
            // no-op
        }
        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            if (desiredCapabilities == null)
            {
                throw new ArgumentNullException(nameof(desiredCapabilities));
            }

            _policy = new MonitorTestSessionPolicy(desiredCapabilities);
        }

        protected void AddStep()
        {
            CurrentMonitorResult.AppendStep(new StepResults());
        }

        protected void AddMetric()
        {
            CurrentStep.AppendMetric(new WifiMetrics());
        }
        private MonitorContext _context;
        private MonitorTestSessionPolicy _policy;
        private TestResults _results;
    }
}
