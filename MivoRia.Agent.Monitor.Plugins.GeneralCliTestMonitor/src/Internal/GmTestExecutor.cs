/*
 * Runs an external command-line test monitor for one test URL. It validates the monitor policy and
 * finds the executable registered for the URL scheme in the metadata. It then serializes the
 * policy to JSON and passes it to the process on standard input, returning the captured output
 * with execution metrics. When the metadata marks keepalive support, a KeepaliveManager is
 * attached to the same Process. Its descriptor is added to the policy capabilities before
 * serialization, so the child receives it in its input. Failures to find or run the executable are
 * rethrown as FatalPluginMonitorException, and the Process is disposed once the run ends.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Abstractions;
    using System.Linq;
    using System.Threading;
    using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
    using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
    using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Internal;
    using MivoRia.Agent.Monitor.Sdk.Interfaces;
    using MivoRia.Agent.Monitor.Sdk.Support;

    internal class GmTestExecutor : IGmTestExecutor
    {
        private readonly ITestDataSerializer _dataSerializer;

        private readonly ICtmMetadataManager _ctmMetadataManager;

        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Creates a process runner on each call, bound to that call's logger services.
        /// </summary>
        private readonly IGmProcessRunnerFactory _gmProcessRunnerFactory;

        private readonly ITestPolicyValidator _testPolicyValidator;

        /// <summary>
        /// Supplies the keepalive timeout and watchdog interval for KeepaliveManager.
        /// </summary>
        private readonly IGmGlobalPolicy _globalPolicy;

        public GmTestExecutor(ITestDataSerializer dataSerializer, ICtmMetadataManager ctmMetadataManager, IGmProcessRunnerFactory gmProcessRunnerFactory, IFileSystem fileSystem, ITestPolicyValidator testPolicyValidator, IGmGlobalPolicy globalPolicy)
        {
            this._dataSerializer = dataSerializer ?? throw new ArgumentNullException(nameof(dataSerializer));
            this._ctmMetadataManager = ctmMetadataManager ?? throw new ArgumentNullException(nameof(ctmMetadataManager));
            this._gmProcessRunnerFactory = gmProcessRunnerFactory ?? throw new ArgumentNullException(nameof(gmProcessRunnerFactory));
            this._testPolicyValidator = testPolicyValidator ?? throw new ArgumentNullException(nameof(testPolicyValidator));
            this._globalPolicy = globalPolicy ?? throw new ArgumentNullException(nameof(globalPolicy));
            this._fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        /// <summary>
        /// testMonitorPolicy is not checked for null here. The validator call below handles that,
        /// and it runs before any process is created.
        /// </summary>
        public GmExecutionResult SafeExecute(Uri testUrl, IGmTestMonitorPolicy testMonitorPolicy, ILoggerServices loggerServices, CancellationToken cancellationToken)
        {
            if (testUrl == null)
            {
                throw new ArgumentNullException(nameof(testUrl));
            }

            if (loggerServices == null)
            {
                throw new ArgumentNullException(nameof(loggerServices));
            }

            // TestPolicyValidator throws when Capabilities is null or empty, or when Settings is
            // null.
            this._testPolicyValidator.Validate(testMonitorPolicy);

            var logger = loggerServices.GetLogger(this.GetType());

            var gmProcessRunner = this._gmProcessRunnerFactory.Create(loggerServices);

            // ThrowFatalPluginMonitorException always throws, so after this block executableFile
            // holds a combined path.
            if (!this.TryGetMonitorExecutable(testUrl.Scheme, out var executableFile))
            {
                this.ThrowFatalPluginMonitorException($"Failed to find a Test Monitor Executable for SchemeId: {testUrl.Scheme}.");
            }

            logger.Info("Starting " + Path.GetFileName(executableFile));

            string ctmOutput = null;
            TestExecutionMetrics metrics = TestExecutionMetrics.Create();
            // Created before the try so that the outer finally disposes it on every path. The same
            // instance goes to both the keepalive manager and the runner.
            var process = this.CreateProcess();

            try
            {
                IKeepaliveManager keepaliveManager = null;
                // Looks up the scheme metadata a second time. An unknown scheme or an unreadable
                // flag means the run goes ahead without keepalive.
                if (this.DoesSupportKeepAlive(testUrl.Scheme, logger))
                {
                    keepaliveManager = new KeepaliveManager(logger, cancellationToken, process, this._globalPolicy.KeepAliveTimeout, this._globalPolicy.WatchdogInterval);
                    // This must happen before Serialize below; otherwise the descriptor would not
                    // appear in the JSON sent to the process.
                    testMonitorPolicy.AddKeepAliveFdToCapabilities(keepaliveManager.GetKeepAliveFD());
                }

                string jsonInput = this._dataSerializer.Serialize(testMonitorPolicy);

                // Rejects blank serializer output. The exception from this check is not caught by
                // the inner try, so it reaches the caller unwrapped.
                GeneralValidationHelper.VerifyArgument(jsonInput, "inputData", GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

                // Logs the masked form of the policy rather than jsonInput.
                logger.Info("Input to CTM (STDIN): " + testMonitorPolicy.GetMaskedJson());

                try
                {
                    // Arguments are empty, so the whole policy reaches the executable only through
                    // standard input.
                    GmExecutionResult result = gmProcessRunner.RunWithMetrics(
                            executableFile: executableFile,
                            input: jsonInput,
                            arguments: string.Empty,
                            cancellationToken: cancellationToken,
                            existingProcess: process,
                            keepaliveManager: keepaliveManager);

                    ctmOutput = result.TestResultJson;
                    metrics = result.ExecutionMetrics;
                }
                catch (Exception ex)
                {
                    // Any failure of the run, including cancellation, is wrapped as fatal with the
                    // original exception kept as inner.
                    this.ThrowFatalPluginMonitorException($"Failed to execute CLI-based Test Monitor through a separate Process, the executable file is: " + executableFile, ex);
                }
                finally
                {
                    // Runs on success and failure alike. It logs "null" when the runner threw
                    // before any output was assigned.
                    logger.Info("Output from " + Path.GetFileName(executableFile) + " (STDOUT): " + (ctmOutput ?? "null"));
                }

                // Reached only after a successful run; every failure path above throws.
                return new GmExecutionResult(ctmOutput, metrics);
            }
            finally
            {
                process?.Dispose();
            }

        }

        /// <summary>
        /// The executable path is the first component's Path combined with MonitorLocation, for
        /// example "C:\ctm" + "run.exe" gives "C:\ctm\run.exe". First() throws
        /// InvalidOperationException if Components is empty.
        /// </summary>
        private bool TryGetMonitorExecutable(string scheme, out string executableFile)
        {
            if (this._ctmMetadataManager.TryGetCtmMetadata(scheme, out var ctmMetadata))
            {
                var file = ctmMetadata.Components.First().Path;
                executableFile = this._fileSystem.Path.Combine(ctmMetadata.MonitorLocation, file);
                return true;
            }

            executableFile = null;
            return false;
        }

        /// <summary>
        /// Always throws, which is why the callers need no return after calling it.
        /// </summary>
        private void ThrowFatalPluginMonitorException(string message, Exception ex = null)
        {
            throw new FatalPluginMonitorException("Mivoria General Command-Line Tool Monitor", message, ex);
        }

        /// <summary>
        /// Reading IsKeepAliveSupported is guarded. Any exception it raises is logged and treated
        /// as no keepalive support.
        /// </summary>
        private bool DoesSupportKeepAlive(string scheme, ILog logger)
        {
            if (this._ctmMetadataManager.TryGetCtmMetadata(scheme, out var ctmMetadata))
            {
                try
                {
                    return ctmMetadata.IsKeepAliveSupported;
                }
                catch (Exception ex)
                {
                    logger.Info($"[DoesSupportKeepAlive] Failed to read IsKeepAliveSupported: {ex.Message}");
                    return false;
                }
            }

            return false;
        }

        private Process CreateProcess()
        {
            return new Process();
        }
    }
}
