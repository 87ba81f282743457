/*
 * Runs one command-line monitor test as a test session. Initialize builds the per-session logger
 * and session policy from the desired capabilities. Get then resolves CTM metadata from the URL
 * scheme, validates it, configures the monitor policy and hands everything to the test processor.
 * EndSession stamps timing on the results that Get stored. Initialize must run before Get and
 * SetOption, since both use what it creates, and results and metrics stay null until Get has
 * finished processing.
 */
using System;
using System.Threading;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
	/// <summary>
	/// Also passes the processor's execution metrics on through ITestExecutionMetricsProvider,
	/// which the command executor session queries by casting.
	/// </summary>
	internal class GeneralMonitorTestSession : WebDriverSessionBase, ITestExecutionMetricsProvider
	{
		#region Fields
		private readonly CancellationToken _cancellationToken;
		private readonly IGeneralMonitorContext _context;
		private readonly ICtmMetadataManager _ctmMetadataManager;
		/// <summary>
		/// Set at the start of Get, before the metadata lookup, so CurrentUrl holds the requested
		/// URL even when lookup or validation fails.
		/// </summary>
		private Uri? _currentUrl;
		private readonly IGmGlobalPolicy _globalPolicies;
		private readonly IGmTestMonitorPolicy _gmTestMonitorPolicy;
		private readonly IGmTestProcessor _gmTestProcessor;
		private IGmTestSessionPolicy? _gmTestSessionPolicy;
		private readonly IGmTestSessionPolicyFactory _gmTestSessionPolicyFactory;
		/// <summary>
		/// Created in Initialize; Get writes its start and end banners through it, so Initialize
		/// has to come first.
		/// </summary>
		private ILog? _logger;
		private ILoggerServices? _loggerServices;
		private readonly ILoggerServicesFactory _loggerServicesFactory;
		private readonly ICtmMetadataValidator _metadataValidator;
		/// <summary>
		/// Both are taken from the processor's result in Get and stay null if Get never gets that
		/// far.
		/// </summary>
		private IGmTestResults? _results;
		private TestExecutionMetrics? _executionMetrics;
		private readonly Timestamp _stepBeginTimestamp;
		#endregion

		#region Constructors
		public GeneralMonitorTestSession(IGmTestSessionPolicyFactory gmTestSessionPolicyFactory, IGmTestMonitorPolicy gmTestMonitorPolicy,
			IGmTestProcessor gmTestProcessor, ICtmMetadataManager ctmMetadataManager, ICtmMetadataValidator metadataValidator,
			IGmGlobalPolicy globalPolicies, IGeneralMonitorContext context, ILoggerServicesFactory loggerServicesFactory,
			CancellationToken cancellationToken)
			: base("Mivoria General Command-Line Tool Monitor", context?.LoggerServices, ResourceManagementStrategy.Managed, new GmTestResults())
		{
			_gmTestSessionPolicyFactory = gmTestSessionPolicyFactory ?? throw new ArgumentNullException(nameof(gmTestSessionPolicyFactory));
			_gmTestMonitorPolicy = gmTestMonitorPolicy ?? throw new ArgumentNullException(nameof(gmTestMonitorPolicy));
			_gmTestProcessor = gmTestProcessor ?? throw new ArgumentNullException(nameof(gmTestProcessor));
			_ctmMetadataManager = ctmMetadataManager ?? throw new ArgumentNullException(nameof(ctmMetadataManager));
			_metadataValidator = metadataValidator ?? throw new ArgumentNullException(nameof(metadataValidator));
			_globalPolicies = globalPolicies ?? throw new ArgumentNullException(nameof(globalPolicies));
			_context = context;
			_loggerServicesFactory = loggerServicesFactory ?? throw new ArgumentNullException(nameof(loggerServicesFactory));
			_cancellationToken = cancellationToken;
			// The test and its step are timed from the session's creation.
			_stepBeginTimestamp = context.CurrentTimestamp;
		}
		#endregion

		#region Protected Properties
		/// <summary>
		/// The chain uses null propagation, so both properties are null until Get has produced
		/// results with a current entry.
		/// </summary>
		protected IGmMonitorTestResults? CurrentMonitorResult => _results?.CurrentMonitorResult;
		protected IGmStepResults? CurrentStep => CurrentMonitorResult?.CurrentStep;
		#endregion

		#region ITestSession Implementation
		public override Uri? CurrentUrl => _currentUrl;

		/// <summary>
		/// Timing is applied only when results exist; otherwise null is returned unchanged. For
		/// example, a session created at 10 s and ended at 25 s gives a 15 s frame to both the test
		/// and the current step.
		/// </summary>
		public override ITestResults? EndSession()
		{
			if (_results != null)
			{
				var endTimestamp = _context.CurrentTimestamp;
				var timingFrame = new TimeFrame(_stepBeginTimestamp, endTimestamp);
				_results.SetTestTiming(timingFrame);
				CurrentStep?.SetStepTiming(timingFrame);
			}

			return _results;
		}

		public override void Get(Uri? uri)
		{
			if (uri == null)
				throw new ArgumentNullException(nameof(uri));

			_currentUrl = uri;

			ICtmMetadata? metadata;
			// Stays empty when the lookup fails, so the start banner is then logged with an empty
			// tool name.
			string? scheme = string.Empty;

			try
			{
				// The URI scheme is the key into the CTM metadata, and an unknown scheme ends the
				// test with a fatal plugin exception.
				if (!_ctmMetadataManager.TryGetCtmMetadata(uri.Scheme, out metadata))
					throw new FatalPluginMonitorException("Mivoria General Command-Line Tool Monitor", "CTM metadata not found for schemeId: " + uri.Scheme);

				ValidateCtm(metadata);

				// The metadata's Name, not the raw scheme, labels the banners and selects the
				// monitor settings.
				scheme = metadata.Name;
			}
			finally
			{
				// Runs in finally so the start banner is logged even when lookup or validation
				// throws; the host in the logged URL is replaced by its reverse-tokenized form.
				var replacedUri = uri.ToString().Replace(uri.Host, HostNameUtility.ReverseTokenizeWildcardOrSpecialCharactersInHost(uri.Host));
                _logger.Info($"--------- {scheme} CLI Test Monitor Started ----------" + $"(URL={replacedUri})");
			}

			_gmTestMonitorPolicy.AddUriToCapabilities(uri);

			// The cast throws InvalidCastException if the global policy does not implement
			// ITestMonitorPolicy2.
			_gmTestMonitorPolicy.SetMonitorSettings(scheme, (ITestMonitorPolicy2)_globalPolicies.GlobalPolicy);

			var result = _gmTestProcessor.Process(_currentUrl, _gmTestMonitorPolicy, _gmTestSessionPolicy, _loggerServices, _cancellationToken);
			_results = result.TestResults;
			_executionMetrics = result.ExecutionMetrics;

			// The host can only be set after processing, because the current step comes from the
			// processor's results.
			CurrentStep?.SetHost(uri.DnsSafeHost);
			_logger.Info($"---------- {scheme} CLI Monitor Ended ----------");
		}

		public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
		{
			if (desiredCapabilities == null)
				throw new ArgumentNullException(nameof(desiredCapabilities));

			_loggerServices = _loggerServicesFactory.Create(base.SessionId.OpaqueId, desiredCapabilities.Capabilities);
			_logger = _loggerServices.GetLogger(GetType());

			_gmTestSessionPolicy = _gmTestSessionPolicyFactory.Create(desiredCapabilities);
			_gmTestMonitorPolicy.SetMonitorCapabilities(desiredCapabilities);
		}

		public override void SetHeaderAll(string headerName, string overrideValue, Common.Shared.SafeRegex.Regex childRegex = null!)
		{
			//Not implementing as this is specific to general monitor
		}

		public TestExecutionMetrics? GetExecutionMetrics()
		{
			return _executionMetrics;
		}
		#endregion

		#region IInternalTestSession Implementation
		public override void SetOption(string optionName, string optionValue, Common.Shared.SafeRegex.Regex childRegex = null!)
		{
			// The name must be non-blank, and childRegex is not forwarded: the policy always
			// receives null.
			GeneralValidationHelper.VerifyArgument(optionName, nameof(optionName), GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);
			_gmTestSessionPolicy!.SetOption(optionName, optionValue, null);
		}

		public override void SetOptionAll(string optionName, string optionValue, Common.Shared.SafeRegex.Regex childRegex = null!)
		{
			// Validates the same way and then delegates to SetOption, so it has the same effect as
			// SetOption.
			GeneralValidationHelper.VerifyArgument(optionName, nameof(optionName), GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

			SetOption(optionName, optionValue, childRegex);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Only CtmValidationException is wrapped in a fatal plugin exception named after the CTM;
		/// any other exception from the validator propagates unchanged.
		/// </summary>
		private void ValidateCtm(ICtmMetadata? metadata)
		{
			try
			{
				_metadataValidator.Validate(metadata!);
			}
			catch (CtmValidationException ex)
			{
				throw new FatalPluginMonitorException(metadata!.Name!, "Validation of CTM Metadata failed!", ex);
			}
		}
		#endregion
	}
}
