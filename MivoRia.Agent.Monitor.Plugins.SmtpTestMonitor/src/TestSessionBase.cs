/*
 * Runs one SMTP test session and collects its results, and the class attributes map escaping
 * exceptions such as SocketException or AuthenticationException to TestOperationException with a
 * result error code. The constructor creates the results with one monitor result appended, and
 * Initialize then builds the logger and the policy from the capabilities, so Policy and logger are
 * null until it runs. Derived sessions call AddStepMetric or AddStep then AddMetric, and the
 * Current* properties reach through the results to the newest step and metric. EndSession stamps
 * the end time and hands the results to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Attributes;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    /// <summary>
    /// Encapsulates the necessities for a Test Session.
    /// </summary>
    [MapAlternateExceptionType(typeof(ArgumentException), typeof(TestOperationException), "common.results.error.input-argument")]
    [MapAlternateExceptionType(typeof(ArgumentNullException), typeof(TestOperationException), "common.results.error.input-argument-null")]
    [MapAlternateExceptionType(typeof(TaskCanceledException), typeof(TestOperationException), "common.results.error.task-cancelled")]
    [MapAlternateExceptionType(typeof(WebException), typeof(TestOperationException), "cp-snmp.results.error.get-failure")]
    [MapAlternateExceptionType(typeof(UnauthorizedAccessException), typeof(TestOperationException), "cp-snmp.results.error.get-failure")]
    [MapAlternateExceptionType(typeof(SocketException), typeof(TestOperationException), "cp-snmp.results.error.get-failure")]
    [MapAlternateExceptionType(typeof(ProtocolViolationException), typeof(TestOperationException), "cp-snmp.results.error.get-failure")]
    [MapAlternateExceptionType(typeof(AuthenticationException), typeof(TestOperationException), "cp-snmp.results.error.get-failure")]
    internal abstract class TestSessionBase : WebDriverSessionBase
    {
        /// <summary>
        /// Context casts this field to MonitorContext, so a context of any other type throws
        /// InvalidCastException on first use.
        /// </summary>
        private readonly IMonitorContext _context;
        private readonly ILoggerServicesFactory _loggerServicesFactory;
        /// <summary>
        /// Stays null until Initialize runs.
        /// </summary>
        private MonitorTestSessionPolicy _policy;
        private TestResults _results;
        protected ILog logger;
        protected ILoggerServices loggerServices;

        public override ITestResults EndSession()
        {
            // The end time comes from the context clock, the same clock that set the start time in
            // the constructor.
            _results.SetEndTime(CurrentTimestamp);
            var ret = _results;
            // The session gives up its reference, so after this the Current* properties and
            // Results see null and no longer reach the handed-over results.
            _results = null;
            return ret;
        }

        protected MonitorContext Context => (MonitorContext)_context;

        /// <summary>
        /// Gets the active metric.
        /// Metric changes may occur during test runs, so use this instead of test results.
        /// </summary>
        protected SmtpMetrics CurrentMetric => (SmtpMetrics)CurrentStep.CurrentMetric;

        protected StepResults CurrentStep => (StepResults)CurrentMonitorResult.CurrentStep;

        /// <summary>
        /// Every Current* property resolves through _results, so each throws NullReferenceException
        /// once EndSession has cleared it.
        /// </summary>
        protected MonitorTestResults CurrentMonitorResult => (MonitorTestResults)_results.CurrentMonitorResult;

        protected Timestamp CurrentTimestamp => Context.CurrentTimestamp;

        protected Uri CurrUrl { get; set; }

        protected MonitorTestSessionPolicy Policy => _policy;

        protected TestResults Results => _results;

        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            if (desiredCapabilities == null)
            {
                throw new ArgumentNullException(nameof(desiredCapabilities));
            }
            // Each session gets its own logger services keyed by its opaque id; the cast throws
            // InvalidCastException if the capabilities are not a read-only dictionary.
            loggerServices = _loggerServicesFactory.Create(SessionId.OpaqueId, (IReadOnlyDictionary<string, object>)desiredCapabilities.Capabilities);
            logger = loggerServices.GetLogger(GetType());
            _policy = new MonitorTestSessionPolicy(desiredCapabilities);
        }

        public override Uri CurrentUrl => CurrUrl;

        /// <summary>
        /// Does nothing here; derived sessions override it to run the test.
        /// </summary>
        public override void Get(Uri url) { }

        protected void AddStep()
        {
            CurrentMonitorResult.AppendStep(new StepResults());
        }

        protected void AddMetric()
        {
            CurrentStep.AppendMetric(new SmtpMetrics());
        }

        /// <summary>
        /// The URL is set first, and the step must be appended before the metric because AddMetric
        /// appends to CurrentStep.
        /// </summary>
        protected void AddStepMetric(Uri url)
        {
            CurrUrl = url;
            AddStep();
            AddMetric();
        }

        /// <summary>
        /// Constructs a new instance of this implementation of the TestSessionBase class with specified context and logger services factory values.
        /// </summary>
        /// <param name="context">context to use to query test results for</param>
        /// <param name="loggerServicesFactory">logger services factory to use to perform logging for test results</param>
        protected TestSessionBase(IMonitorContext context, ILoggerServicesFactory loggerServicesFactory)
            : base("Mivoria SMTP Monitor", context.LoggerServices, ResourceManagementStrategy.FreeTestResources, Sdk.Entities.TestResults.Create(((MonitorContext)context).CurrentTimestamp))
        {
            _context = context;
            _loggerServicesFactory = loggerServicesFactory;
            // This is the same object that was handed to the base constructor, kept here with its
            // concrete type.
            _results = (TestResults)TestResults;
            // The monitor result is appended now so that CurrentMonitorResult exists before the
            // first AddStep.
            _results.AppendMonitorResult(new MonitorTestResults());
        }
    }
}
