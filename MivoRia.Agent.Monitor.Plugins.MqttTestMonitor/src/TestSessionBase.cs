// ==============================================================================
// TestSessionBase.cs: 
//
//  This file contains the definition for base test session functionalities
// ==============================================================================

using System;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.MqttTestMonitor
{
    /// <summary>
    /// base implementation of a (non-scripted) monitor session
    /// </summary>
    internal abstract class TestSessionBase : WebDriverSessionBase
    {
        #region Properties

        /// <summary>
        /// Gets the current monitor context
        /// </summary>
        protected MonitorContext Context { get { return _context; } }

        /// <summary>
        /// Gets the current monitor's current metric result
        /// </summary>
        protected MqttMetrics CurrentMetric { get { return CurrentStep.CurrentMetric; } }

        /// <summary>
        /// Gets the current monitor's current step result
        /// </summary>
        protected StepResults CurrentStep { get { return _results.CurrentStep; } }

        /// <summary>
        /// Gets the current monitor timestamp
        /// </summary>
        protected Timestamp CurrentTimestamp { get { return _context.CurrentTimestamp; } }

        /// <summary>
        /// Gets/sets the current url
        /// </summary>
        protected Uri CurrUrl { get; set; }

        /// <summary>
        /// Gets the test policy
        /// </summary>
        protected MonitorTestSessionPolicy Policy { get { return _policy; } }

        /// <summary>
        /// Gets the test results
        /// </summary>
        protected TestResults Results { get { return _results; } }

        #endregion

        /// <summary>
        /// Initializes an instance of the <see cref="TestSessionBase"/> class
        /// </summary>
        /// <param name="context">the test monitor context to use</param>
        protected TestSessionBase(MonitorContext context)
            : base("Mivoria MQ Telemetry Transport (MQTT) Text Monitor", context.LoggerServices, default(ResourceManagementStrategy), global::MivoRia.Agent.Monitor.Plugins.MqttTestMonitor.TestResults.Create(context.CurrentTimestamp))
        {
            _context = context;
            // The begin timestamp is taken from the context at construction, so the test timeframe
            // includes any time spent in Initialize.
            Timestamp testBeginTimestamp = CurrentTimestamp;
            _results = (TestResults)base.TestResults;
        }

        #region Public Methods

        /// <summary>
        /// Ends the session
        /// </summary>
        /// <returns>the test results at the end of the session</returns>
        public override TestResults EndSession()
        {
            // The end time must be set before OtherData is first read, because OtherData caches
            // the timeframe on first access.
            _results.SetEndTime(CurrentTimestamp);

            TestResults result = _results;
            // Clearing the field ends the session; any later call to Get, CurrentStep or
            // EndSession throws NullReferenceException.
            _results = null;

            return result;
        }

        /// <summary>
        /// Initializes the session with the specified capabilities
        /// </summary>
        /// <param name="desiredCapabilities">the desired monitor capabilities</param>
        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            if (desiredCapabilities is null)
            {
                throw new ArgumentNullException("desiredCapabilities");
            }

            // Replaces any earlier policy; Policy is null until Initialize has run.
            _policy = new MonitorTestSessionPolicy(desiredCapabilities);
        }

        /// <summary>
        /// Gets the current url
        /// </summary>
        public override Uri CurrentUrl { get { return CurrUrl; } }

        /// <summary>
        /// Sets the current url and adds a new step with a new metric result
        /// </summary>
        /// <param name="url">the test url</param>
        public override void Get(Uri url)
        {
            CurrUrl = url;

            // The step must be added before the metric, since AddMetric goes to the newest step
            // and CurrentStep is null before any step exists.
            _ = _results.AddStep();
            // Every Get starts a new step holding exactly one metric, which CurrentMetric then
            // returns.
            _ = _results.CurrentStep.AddMetric();
        }
        #endregion

        /// <summary>
        /// Builds the message only when info logging is on.
        /// </summary>
        protected void LogInfoException(Func<Tuple<string, Exception>> messageAndException)
        {
            if (Log.IsInfoEnabled)
            {
                var entry = messageAndException();
                Log.Info(entry.Item1, entry.Item2);
            }
        }

        #region Fields

        private MonitorContext _context;
        private MonitorTestSessionPolicy _policy;
        private TestResults _results;

        #endregion
    }
}
