/*
 * Base session for the SMTP test monitor. It keeps the monitor context, builds the session policy
 * from the capabilities given to Initialize, and owns a results tree: one monitor result holding
 * steps, each with an SmtpMetrics. Derived sessions call AddStepMetric per URL, and the Current
 * properties then reach the newest step and metric through casts. EndSession stamps the end time
 * and hands the results to the caller.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    internal abstract class TestSessionBase : WebDriverSessionBase
    {
        #region Members

        private MonitorContext _context;
        private MonitorTestSessionPolicy _policy;
        private TestResults _results;

        #endregion
        #region Properties

        protected MonitorContext Context => _context;

        /// <summary>
        /// AddMetric appends SmtpMetrics, which this cast expects. AddStep and AddMetric must have
        /// run before it is read.
        /// </summary>
        protected SmtpMetrics CurrentMetric => (SmtpMetrics)CurrentStep.CurrentMetric;
        
        protected StepResults CurrentStep => (StepResults)CurrentMonitorResult.CurrentStep;

        protected MonitorTestResults CurrentMonitorResult => (MonitorTestResults)_results.CurrentMonitorResult;
        
        protected Timestamp CurrentTimestamp => _context.CurrentTimestamp;
        
        protected Uri CurrUrl { get; set; }
        
        protected MonitorTestSessionPolicy Policy => _policy;
        
        protected TestResults Results => _results;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// The results object is created for the base constructor and read back through the
        /// TestResults property. One monitor result is appended at once, so CurrentMonitorResult
        /// has a target before any step exists.
        /// </summary>
        protected TestSessionBase(MonitorContext context)
            : base("Mivoria Simple Mail Transfer Protocol (SMTP) Test Monitor", context.LoggerServices, ResourceManagementStrategy.OwnResourceManaged, MivoRia.Agent.Monitor.Sdk.Entities.TestResults.Create(context.CurrentTimestamp))
        {
            _context = context;
            _results = (TestResults)TestResults;
            _results.AppendMonitorResult(new MonitorTestResults());
        }

        #endregion

        #region WebDriverSessionBase Members

        public override ITestResults EndSession()
        {
            _results.SetEndTime(CurrentTimestamp);

            TestResults ret_ = _results;
            // After the results are handed over, Results returns null and CurrentMonitorResult and
            // the properties built on it can no longer be read.
            _results = null;
            
            return ret_;
        }

        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            if (desiredCapabilities == null)
            {
                throw new ArgumentNullException(nameof(desiredCapabilities));
            }

            // Policy stays null until this runs.
            _policy = new MonitorTestSessionPolicy(desiredCapabilities);
        }

        /// <summary>
        /// Get does nothing, so this reports the URL last given to AddStepMetric.
        /// </summary>
        public override Uri CurrentUrl => CurrUrl;
        
        public override void Get(Uri url)
        {
        }

        #endregion
        #region Help Methods

        protected void AddStep()
        {
            CurrentMonitorResult.AppendStep(new StepResults());
        }

        protected void AddMetric()
        {
            CurrentStep.AppendMetric(new SmtpMetrics());
        }

        protected void AddStepMetric(Uri url)
        {
            CurrUrl = url;

            // The step comes first because AddMetric appends to the current step.
            AddStep();
            AddMetric();
        }

        #endregion
    }
}
