/*
 * Runs the CLI test monitor for one test URL and returns what it wrote to standard output. The URL
 * scheme selects the monitor's CTM metadata, which gives the executable path and whether keepalive
 * is supported. The monitor policy is validated, may get a keepalive descriptor added, is
 * serialized to JSON, and is sent to the process on standard input through a runner from the
 * factory. Failures to find or run the executable surface as fatal plugin monitor exceptions, and
 * the output is logged whether or not the run succeeded.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    internal class GmTestExecutor : IGmTestExecutor
    {
        #region Fields

        private readonly ITestDataSerializer _dataSerializer;
        private readonly ICtmMetadataManager _ctmMetadataManager;
        private readonly IFileSystem _fileSystem;
        private readonly IGmProcessRunnerFactory _gmProcessRunnerFactory;
        private readonly ITestPolicyValidator _testPolicyValidator;
        private readonly IGmGlobalPolicy _globalPolicy;

        #endregion Fields

        #region Constructors

        public GmTestExecutor(ITestDataSerializer dataSerializer, ICtmMetadataManager ctmMetadataManager,
            IGmProcessRunnerFactory gmProcessRunnerFactory, IFileSystem fileSystem,
            ITestPolicyValidator testPolicyValidator,
            IGmGlobalPolicy globalPolicy)
        {
            _dataSerializer = dataSerializer ?? throw new ArgumentNullException(nameof(dataSerializer));
            _ctmMetadataManager = ctmMetadataManager ?? throw new ArgumentNullException(nameof(ctmMetadataManager));
            _gmProcessRunnerFactory = gmProcessRunnerFactory ?? throw new ArgumentNullException(nameof(gmProcessRunnerFactory));
            _testPolicyValidator = testPolicyValidator ?? throw new ArgumentNullException(nameof(testPolicyValidator));
            _globalPolicy = globalPolicy ?? throw new ArgumentNullException(nameof(globalPolicy));

            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        #endregion Constructors

        #region IGmTestExecutor Members
        public string SafeExecute(Uri testUrl, IGmTestMonitorPolicy testMonitorPolicy,
            ILoggerServices loggerServices, CancellationToken cancellationToken)
        {
            if (testUrl == null)
            {
                throw new ArgumentNullException(nameof(testUrl));
            }

            if (loggerServices == null)
            {
                throw new ArgumentNullException(nameof(loggerServices));
            }

            _testPolicyValidator.Validate(testMonitorPolicy);

            var logger = loggerServices.GetLogger(GetType());

            IProcessRunner processRunner = _gmProcessRunnerFactory.Create(loggerServices);

            // The helper always throws, so execution never goes on with a null executable path.
            if (!TryGetMonitorExecutable(testUrl.Scheme, out var executableFile))
            {
                ThrowFatalPluginMonitorException(
                    "Failed to find a Test Monitor Executable for SchemeId: " + testUrl.Scheme + ".");
            }

            // Logs only the file name, not the full monitor location.
            logger.Info("Starting " + Path.GetFileName(executableFile));

            string? monitorOutput = null;
            // The using block disposes the process after the run, including when Run throws.
            using (var monitorProcess = CreateProcess())
            {
                IKeepaliveManager? keepaliveManager = null;
                // The keepalive descriptor has to be added to the policy before Serialize below;
                // otherwise it would be missing from the JSON sent on standard input.
                if (DoesSupportKeepAlive(testUrl.Scheme, logger))
                {
                    // Create and add KeepAliveManager to the ProcessRunner
                    keepaliveManager = new KeepaliveManager(logger, cancellationToken,
                        monitorProcess, _globalPolicy.KeepAliveTimeout, _globalPolicy.WatchdogInterval);
                    // Add KeepAliveFD to Capabilities
                    testMonitorPolicy.AddKeepAliveFdToCapabilities(keepaliveManager.GetKeepAliveFD());
                }

                var jsonData = _dataSerializer.Serialize(testMonitorPolicy);

                GeneralValidationHelper.VerifyArgument(jsonData, "inputData",
                    GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

                // Logs the masked form of the policy, not jsonData itself.
                logger.Info($"{"Input to CTM (STDIN): "}{testMonitorPolicy.GetMaskedJson()}");

                try
                {
                    // The runner gets this process instance, the cancellation token and the
                    // keepalive manager, which is null when keepalive is not supported.
                    monitorOutput = processRunner.Run(executableFile, jsonData, string.Empty, cancellationToken, monitorProcess, keepaliveManager);
                }
                catch (Exception ex)
                {
                    // Every exception from the run is rethrown as a fatal plugin exception that
                    // names the executable and keeps the original as the inner exception.
                    ThrowFatalPluginMonitorException(
                        "Failed to execute CLI-based Test Monitor through a separate Process, the executable file is: " +
                        executableFile, ex);
                }
                finally
                {
                    // Runs on success and on failure alike; a failed run logs null as its output.
                    logger.Info($"{"Output from "}{Path.GetFileName(executableFile)} (STDOUT): {monitorOutput ?? "null"}");
                }
            }

            return monitorOutput;
        }

        #endregion IGmTestExecutor Members

        private bool TryGetMonitorExecutable(string scheme, out string executableFile)
        {
            if (_ctmMetadataManager.TryGetCtmMetadata(scheme, out var metadata))
            {
                // Only the first component's path is used, combined with the monitor location: for
                // example, location /opt/ctm and path run.sh give /opt/ctm/run.sh on Linux. First
                // throws if the component list is empty.
                var executable = metadata!.Components.First().Path;

                executableFile = _fileSystem.Path.Combine(metadata.MonitorLocation, executable);
                return true;
            }

            executableFile = null;
            return false;
        }

        private void ThrowFatalPluginMonitorException(string message, Exception ex = null)
        {
            throw new FatalPluginMonitorException("Mivoria General Command-Line Tool Monitor", message, ex);
        }

        /// <summary>
        /// Looks the metadata up again by scheme. An unknown scheme counts as unsupported. So does
        /// an exception while reading the flag, which is also logged.
        /// </summary>
        private bool DoesSupportKeepAlive(string scheme, ILog logger)
        {
            bool isKeepAliveSupported;
            if (_ctmMetadataManager.TryGetCtmMetadata(scheme, out var metadata))
            {
                try
                {
                    isKeepAliveSupported = metadata!.IsKeepAliveSupported;
                }
                catch (Exception ex)
                {
                    logger.Info($"[DoesSupportKeepAlive] Failed to read IsKeepAliveSupported: {ex.Message}");
                    isKeepAliveSupported = false;
                }
            }
            else
            {
                return false;
            }

            return isKeepAliveSupported;
        }

        private Process CreateProcess()
        {
            // EnableRaisingEvents lets the process raise its Exited event when it ends.
            return new Process
            {
                EnableRaisingEvents = true
            };
        }
    }
}
