/*
 * Base for IMAP test sessions. It creates the TestResults handed to the web-driver base, reads the
 * session policy in Initialize, opens a new step with one metric on each Get, and hands the
 * results back in EndSession. Subclasses read Policy, CurrentStep and CurrentMetric, so Initialize
 * and Get must run before those are used.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    internal abstract class TestSessionBase : WebDriverSessionBase
    {
        private MonitorContext _context;

        private MonitorTestSessionPolicy _policy;

        private TestResults _results;

        protected MonitorContext Context => _context;

        /// <summary>
        /// Throws NullReferenceException if read before the first Get, because no step exists yet.
        /// </summary>
        protected ImapMetrics CurrentMetric => CurrentStep.CurrentMetric;

        protected StepResults CurrentStep => _results.CurrentStep;

        protected Timestamp CurrentTimestamp => _context.CurrentTimestamp;

        protected Uri CurrUrl { get; set; }

        protected MonitorTestSessionPolicy Policy => _policy;

        protected TestResults Results => _results;

        protected TestSessionBase(MonitorContext context) : base(Constants.MonitorName, context.LoggerServices,
            testResults: TestResults.Create(context.CurrentTimestamp))
        {
            _context = context;
            // Casts the base class's TestResults back to the concrete object created in the base
            // call above.
            _results = (TestResults)TestResults;
        }

        public override ITestResults EndSession()
        {
            _results.SetEndTime(CurrentTimestamp);

            TestResults results = _results;
            // Clearing the field ends the session. Later calls that reach _results, such as Get or
            // a second EndSession, will fail.
            _results = null;

            return results;
        }

        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            if (desiredCapabilities == null)
            {
                throw new ArgumentNullException(nameof(desiredCapabilities));
            }
            _policy = new MonitorTestSessionPolicy(desiredCapabilities);
        }

        public override void Get(Uri url)
        {
            CurrUrl = url;
            _results.AddStep().AddMetric();
        }

        public override Uri CurrentUrl
        {
            get
            {
                return CurrUrl;
            }
        }
    }
}
