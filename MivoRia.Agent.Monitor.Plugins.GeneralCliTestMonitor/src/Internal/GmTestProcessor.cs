/*
 * Runs one test and turns the monitor's JSON output into validated results. The executor runs
 * under a timeout linked to the caller's token, and an empty output is rejected. When the
 * deserialized results hold no monitor results but a file name, that file is read from the
 * policy's DataDirectory and deserialized in place of the first result. The final results are then
 * validated. IO, memory, validation and cancellation errors are wrapped in
 * FatalPluginMonitorException.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    using System;
    using System.IO;
    using System.IO.Abstractions;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
    using MivoRia.Agent.Monitor.Sdk.Interfaces;

    using MivoRia.Agent.Monitor.Sdk.Support;

    internal class GmTestProcessor : IGmTestProcessor
    {
        private readonly ITestDataSerializer _dataSerializer;

        private readonly IGmTestExecutor _gmTestExecutor;

        /// <summary>
        /// Supplies the timeout for Playwright and Puppeteer schemes; other schemes use the session
        /// policy.
        /// </summary>
        private readonly IGmGlobalPolicy _gmGlobalPolicy;
        private readonly IFileSystem _fileSystem;

        private readonly ITestPolicyValidator _testPolicyValidator;

        private readonly ITestResultValidator _testResultValidator;

        public GmTestProcessor(
            ITestDataSerializer dataSerializer,
            ITestResultValidator testResultValidator,
            IGmTestExecutor gmTestExecutor,
            IGmGlobalPolicy gmGlobalPolicy,
            IFileSystem fileSystem)
        {
            this._dataSerializer = dataSerializer ?? throw new ArgumentNullException(nameof(dataSerializer));
            this._testResultValidator = testResultValidator ?? throw new ArgumentNullException(nameof(testResultValidator));
            this._gmTestExecutor = gmTestExecutor ?? throw new ArgumentNullException(nameof(gmTestExecutor));
            this._gmGlobalPolicy = gmGlobalPolicy ?? throw new ArgumentNullException(nameof(gmGlobalPolicy));
            this._fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public GmTestProcessingResult Process(Uri testUrl, IGmTestMonitorPolicy testMonitorPolicy, IGmTestSessionPolicy testSessionPolicy, ILoggerServices loggerServices, CancellationToken cancellationToken)
        {
            if (testUrl == null)
            {
                throw new ArgumentNullException(nameof(testUrl));
            }

            if (testMonitorPolicy == null)
            {
                throw new ArgumentNullException(nameof(testMonitorPolicy));
            }

            if (testSessionPolicy == null)
            {
                throw new ArgumentNullException(nameof(testSessionPolicy));
            }

            if (loggerServices == null)
            {
                throw new ArgumentNullException(nameof(loggerServices));
            }

            // Declared outside the try so that both stay in scope for the return at the end.
            IGmTestResults2 testResults = null;
            GmExecutionResult executionResult = null;
            try
            {
                // The caller's token is checked here and linked into the timeout source, so both
                // reach the executor.
                cancellationToken.ThrowIfCancellationRequested();
                // The linked source cancels when either the caller's token is cancelled or the
                // timer below fires.
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    // The timeout is in seconds and CancelAfter takes milliseconds: 120 seconds
                    // becomes 120000.
                    cts.CancelAfter((int)(long)this.GetCtmTimeout(testUrl, testSessionPolicy) * 1000);
                    executionResult = this._gmTestExecutor.SafeExecute(
                        testUrl,
                        testMonitorPolicy,
                        loggerServices,
                        cts.Token);
                }

                // This throws, so later code always works with non-blank JSON.
                if (executionResult == null || string.IsNullOrWhiteSpace(executionResult.TestResultJson))
                {
                    this.ThrowFatalPluginMonitorException("Test Result received from CTM must not be Null, Empty or Whitespace.");
                }

                // Deserialize the results from the testOuput...
                testResults = this._dataSerializer.Deserialize(executionResult.TestResultJson);

                // The output only names a result file, with no monitor results inline, so the real
                // results must be loaded from disk.
                if (testResults.MonitorResults.Any() == false && string.IsNullOrWhiteSpace(testResults.FileName) == false)
                {
                    // support for Test file as TestResultJson format changed
                    if (testMonitorPolicy.Settings.TryGetValue("DataDirectory", out var dataDir) == false)
                    {
                        // Throws, so dataDir is set once this block is passed.
                        this.ThrowFatalPluginMonitorException($"Test Monitor policy does not contain DataDirectory.");
                    }

                    // The path is the DataDirectory setting as text plus the file name, for
                    // example "D:\data" + "r.json" gives "D:\data\r.json".
                    var filePath = Path.Combine(dataDir.ToString(), testResults.FileName);
                    if (!this._fileSystem.File.Exists(filePath))
                    {
                        this.ThrowFatalPluginMonitorException("Test result file not found: " + filePath);
                    }

                    // Lines are appended without separators, so line breaks disappear. JSON
                    // tolerates this, because raw line breaks may appear only between tokens.
                    using (var sr = new StreamReader(this._fileSystem.File.OpenRead(filePath)))
                    {
                        var testResult = new StringBuilder();
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            testResult.Append(line);
                        }

                        sr.Close();
                        // The contents of the file replace the results that held only the file
                        // name.
                        testResults = this._dataSerializer.Deserialize(testResult.ToString());
                        testResult = null; // release memory
                    }
                }

                // Validate the testResults...
                this._testResultValidator.Validate(testResults);
            }
            catch (IOException ex)
            {
                // Covers failures while opening or reading the result file.
                this.ThrowFatalPluginMonitorException("IO error while reading file.", ex);
            }
            catch (OutOfMemoryException ex)
            {
                this.ThrowFatalPluginMonitorException("Out of Memory while reading file.", ex);
            }
            catch (TestPolicyValidationException ex)
            {
                // Raised by the policy check inside the executor before the process starts.
                this.ThrowFatalPluginMonitorException("Test Policy validation failed.", ex);
            }
            catch (TestResultValidationException ex)
            {
                this.ThrowFatalPluginMonitorException("Test Result validation failed.", ex);
            }
            catch (OperationCanceledException ex)
            {
                // Catches cancellations that arrive unwrapped, such as the check before the run.
                // Both caller cancellation and the timer are reported as a timeout.
                this.ThrowFatalPluginMonitorException("General Monitor timeout triggered.", ex);
            }

            return new GmTestProcessingResult(testResults, executionResult?.ExecutionMetrics ?? TestExecutionMetrics.Create());
        }

        /// <summary>
        /// Picks the global timeout for Playwright and Puppeteer schemes and the session timeout
        /// for everything else. For example, "cp-playwright-chrome" uses the global value.
        /// </summary>
        private Seconds GetCtmTimeout(Uri testUrl, IGmTestSessionPolicy testSessionPolicy)
        {
            if (!IsPlaywrightOrPuppeteer(testUrl))
            {
                return testSessionPolicy.CtmTimeout;
            }
            else
            {
                return this._gmGlobalPolicy.CtmTimeout;
            }
        }

        private static bool IsPlaywrightOrPuppeteer(Uri testUrl)
        {
            return testUrl.Scheme.StartsWith("cp-playwright-", StringComparison.OrdinalIgnoreCase)
                || testUrl.Scheme.StartsWith("cp-puppeteer-", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Both overloads always throw, with the same monitor name; this one has no inner
        /// exception.
        /// </summary>
        private void ThrowFatalPluginMonitorException(string message)
        {
            throw new FatalPluginMonitorException("Mivoria General Command-Line Tool Monitor", message);
        }
       
        private void ThrowFatalPluginMonitorException(string message, Exception ex)
        {
            throw new FatalPluginMonitorException("Mivoria General Command-Line Tool Monitor", message, ex);
        }
    }
}
