/*
 * Runs one command-line test monitor as a web-driver-style session. Initialize builds the logger,
 * the session policy and the monitor capabilities from the desired capabilities. Get finds the
 * monitor's metadata by the URL scheme, validates it, and passes the URL and both policies to the
 * test processor. EndSession then puts timing onto the results the processor returned. Initialize
 * must run before Get or the option setters, because they use the logger, the logger services and
 * the session policy that it creates.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
using MivoRia.Common.Shared.SafeRegex;
using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    internal class GeneralMonitorTestSession : WebDriverSessionBase
    {
        #region Fields

        /// <summary>
        /// The token is passed to the test processor in Get; the session itself never checks it.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        private readonly IGeneralMonitorContext _context;
        private readonly ICtmMetadataManager _ctmMetadataManager;
        private Uri? _currentUrl;
        private readonly IGmGlobalPolicy _globalPolicies;
        private readonly IGmTestMonitorPolicy _gmTestMonitorPolicy;
        private readonly IGmTestProcessor _gmTestProcessor;
        private IGmTestSessionPolicy? _gmTestSessionPolicy;
        private readonly IGmTestSessionPolicyFactory _gmTestSessionPolicyFactory;
        private ILog? _logger;
        private ILoggerServices? _loggerServices;
        private readonly ILoggerServicesFactory _loggerServicesFactory;
        private readonly ICtmMetadataValidator _metadataValidator;
        /// <summary>
        /// Null until Get has run the processor; EndSession returns it as it is, so a session that
        /// never ran Get ends with null results.
        /// </summary>
        private IGmTestResults? _results;
        /// <summary>
        /// Start of the timed span; EndSession measures from here to the context's current
        /// timestamp.
        /// </summary>
        private readonly Timestamp _stepBeginTimestamp;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Both properties chain null-conditionally, so they yield null before Get has produced
        /// results, or when the results have no current monitor result or step.
        /// </summary>
        protected IGmMonitorTestResults? CurrentMonitorResult => _results?.CurrentMonitorResult;

        protected IGmStepResults? CurrentStep => CurrentMonitorResult?.CurrentStep;

        public override Uri? CurrentUrl => _currentUrl;

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Measures one time frame and applies it to the whole test, and also to the current step
        /// when there is one. For example, a start at t=10 s and an end at t=15 s give both a
        /// five-second frame.
        /// </summary>
        public override ITestResults? EndSession()
        {
            if (_results != null)
            {
                var endTimestamp = _context.CurrentTimestamp;
                var testTiming = new TimeFrame(_stepBeginTimestamp, endTimestamp);
                _results.SetTestTiming(testTiming);

                CurrentStep?.SetStepTiming(testTiming);
            }

            return _results;
        }

        public override void Get(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // Stored before the metadata lookup, so CurrentUrl reports this URL even when the
            // lookup or the validation throws.
            _currentUrl = uri;

            ICtmMetadata? ctm;
            // Starts empty so that the finally block can still log if the lookup throws before a
            // name is known.
            var monitorName = string.Empty;
            try
            {
                // The URL scheme is the key into the CTM metadata; an unknown scheme ends the run
                // with a fatal plugin exception.
                if (!_ctmMetadataManager.TryGetCtmMetadata(uri.Scheme, out ctm))
                {
                    throw new FatalPluginMonitorException("Mivoria General Command-Line Tool Monitor",
                        "CTM metadata not found for schemeId: " + uri.Scheme);
                }

                ValidateCtm(ctm);
                monitorName = ctm.Name;
            }
            finally
            {
                // Runs whether or not the lookup and validation succeeded, so a failed start is
                // still logged with its URL and a blank monitor name.
                _logger.Info($"--------- {monitorName} CLI Test Monitor Started ----------(URL={uri})");
            }

            // Capabilities and settings are placed on the monitor policy, which is updated in
            // place, before Process reads it.
            _gmTestMonitorPolicy.AddUriToCapabilities(uri);

            _gmTestMonitorPolicy.SetMonitorSettings(monitorName, _globalPolicies.GlobalPolicy);

            _results = _gmTestProcessor.Process(_currentUrl, _gmTestMonitorPolicy, _gmTestSessionPolicy,
                _loggerServices,
                _cancellationToken);

            // Records the URL's host on the step the processor left current; this is skipped when
            // there is no current step.
            CurrentStep?.SetHost(uri.DnsSafeHost);

            _logger.Info($"---------- {monitorName} CLI Monitor Ended ----------");
        }

        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
            if (desiredCapabilities == null)
            {
                throw new ArgumentNullException(nameof(desiredCapabilities));
            }

            _loggerServices = _loggerServicesFactory.Create(SessionId.OpaqueId, desiredCapabilities.Capabilities);
            _logger = _loggerServices.GetLogger(GetType());

            _gmTestSessionPolicy = _gmTestSessionPolicyFactory.Create(desiredCapabilities);

            _gmTestMonitorPolicy.SetMonitorCapabilities(desiredCapabilities);
        }

        public override void SetHeaderAll(string headerName, string? overrideValue, Regex? childRegex = null)
        {
        }

        public override void SetOption(string optionName, string? optionValue, Regex? childRegex = null)
        {
            // Rejects null, empty or whitespace names before the policy is touched. The policy
            // call always receives null as its regex, so childRegex has no effect here.
            GeneralValidationHelper.VerifyArgument(optionName, nameof(optionName),
                GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

            _gmTestSessionPolicy.SetOption(optionName, optionValue, null);
        }

        public override void SetOptionAll(string optionName, string? optionValue, Regex? childRegex = null)
        {
            GeneralValidationHelper.VerifyArgument(optionName, nameof(optionName),
                GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

            // Checks the name and then delegates to SetOption, so an option set here reaches the
            // session policy in the same way as one set through SetOption.
            SetOption(optionName, optionValue, childRegex);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Turns a validator failure into a fatal plugin exception that names the monitor and keeps
        /// the validator's exception as the inner exception; other exception types pass through
        /// unchanged.
        /// </summary>
        private void ValidateCtm(ICtmMetadata metadata)
        {
            try
            {
                _metadataValidator.Validate(metadata);
            }
            catch (CtmValidationException cmvex)
            {
                throw new FatalPluginMonitorException(
                    metadata.Name,
                    "Validation of CTM Metadata failed!",
                    cmvex);
            }
        }

        #endregion Private Methods
    }
}
