/*
 * Shared base for IMAP test sessions, built on WebDriverSessionBase. The constructor creates a
 * TestResults stamped with the context's current time, passes it to the base class and then keeps
 * it, typed, in _results. Get adds a step with one metric for each URL, and EndSession stamps the
 * end time and hands the results over. Initialize sets up the logger, policy and scrubber from the
 * capabilities.
 */
using System;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using ILog = MivoRia.Agent.Monitor.Sdk.Interfaces.ILog;
using ScrubberFactory = MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Factories.ScrubberFactory;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Monitor.Sdk.DataTypes;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
	internal abstract class TestSessionBase : WebDriverSessionBase
	{
		#region Fields
		private IMonitorContext _context;
		private ILoggerServices _loggerServices;
		private readonly ILoggerServicesFactory _loggerServicesFactory = null; 
		private MonitorTestSessionPolicy _policy = null;
		private TestResults _results = null;
		#endregion

		#region Properties
		/// <summary>
		/// The context passed to the constructor must be a MonitorContext, or these casts and the
		/// constructor's own cast throw InvalidCastException.
		/// </summary>
		protected MonitorContext Context => (MonitorContext)_context;
		protected ImapMetrics CurrentMetric => (ImapMetrics)CurrentStep.CurrentMetric;
		protected StepResults CurrentStep => (StepResults)_results.CurrentStep;
		protected Timestamp CurrentTimestamp => ((MonitorContext)_context).CurrentTimestamp;
		protected Uri CurrUrl { get; set; }
		protected ILog logger;
		protected MonitorTestSessionPolicy Policy => _policy;
		protected ITestResults Results => _results;
		protected IScrubber scrubber;
		#endregion

		public override ITestResults EndSession()
		{
			_results.SetEndTime(CurrentTimestamp);
			TestResults testSessionResults = _results;
			// Clearing _results ends the session: afterwards, Get, CurrentStep and a second
			// EndSession find _results null and throw NullReferenceException.
			_results = null;

			return testSessionResults;
		}

		public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
		{
			if (desiredCapabilities == null)
			{
				throw new ArgumentNullException(nameof(desiredCapabilities));
			}

			// Requires a non-empty SessionId.OpaqueId, which the logger factory checks. This call
			// must come before the scrubber is created, because the scrubber uses these logger
			// services.
			_loggerServices = _loggerServicesFactory.Create(SessionId.OpaqueId, desiredCapabilities.Capabilities);

			// get logger to be used for the class
			logger = _loggerServices.GetLogger(GetType());

			// get policy 
			_policy = new MonitorTestSessionPolicy(desiredCapabilities);

			// Get scrubber 
			scrubber = ScrubberFactory.Create(_policy.RegexTimeout, _loggerServices);
		}

	  public override void Get(Uri url)
		{
			CurrUrl = url;

			var currStep = _results.AddStep();
			var metric = ((StepResults)currStep).AddMetric();			
		}

		public override Uri CurrentUrl
		{
			get
			{
				return CurrUrl;
			}
		}

	   protected TestSessionBase(IMonitorContext context, ILoggerServicesFactory loggerServicesFactory) 
			: base("Mivoria IMAP Test Monitor", context.LoggerServices, default(ResourceManagementStrategy), global::MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.TestResults.Create(((MonitorContext)context).CurrentTimestamp))
		{
			_context = context;
			_loggerServicesFactory = loggerServicesFactory;
			_results = (TestResults)TestResults;			
		}
	}
}
