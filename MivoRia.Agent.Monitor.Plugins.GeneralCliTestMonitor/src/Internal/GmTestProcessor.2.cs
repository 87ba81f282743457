/*
 * Runs one command-line test through the executor and turns its JSON output into validated test
 * results. Process checks its arguments and sets a timeout that GetCtmTimeout picks from the test
 * URL scheme. It then executes the test and deserializes the output. When that output has no
 * monitor results and only names a file, it reads the file from the policy's DataDirectory and
 * deserializes again. The results then go through the result validator, and the exception types
 * caught in Process are rethrown as FatalPluginMonitorException tagged with MonitorType.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    internal class GmTestProcessor : IGmTestProcessor
    {
        private const string MonitorType = "Mivoria General Command-Line Tool Monitor";
        private const string SchemaUrlPlaywrightPrefix = "cp-playwright-";
        private const string SchemaUrlPuppeteerPrefix = "cp-puppeteer-";

        private readonly ITestDataSerializer _dataSerializer;
        private readonly IGmTestExecutor _gmTestExecutor;
        private readonly IGmGlobalPolicy _gmGlobalPolicy;
        private readonly IFileSystem _fileSystem;
        private readonly ITestPolicyValidator _testPolicyValidator;
        private readonly ITestResultValidator _testResultValidator;
        /// <summary>
        /// Each of the five constructor parameters is required; a null one throws
        /// ArgumentNullException naming it.
        /// </summary>
        public GmTestProcessor(
            ITestDataSerializer dataSerializer,
            ITestResultValidator testResultValidator,
            IGmTestExecutor gmTestExecutor,
            IGmGlobalPolicy gmGlobalPolicy,
            IFileSystem fileSystem)
        {
            _dataSerializer = dataSerializer ?? throw new ArgumentNullException(nameof(dataSerializer));
            _testResultValidator = testResultValidator ?? throw new ArgumentNullException(nameof(testResultValidator));
            _gmTestExecutor = gmTestExecutor ?? throw new ArgumentNullException(nameof(gmTestExecutor));
            _gmGlobalPolicy = gmGlobalPolicy ?? throw new ArgumentNullException(nameof(gmGlobalPolicy));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        /// <summary>
        /// The null checks run before the try block, so their ArgumentNullException reaches the
        /// caller unwrapped.
        /// </summary>
        public IGmTestResults Process(Uri testUrl, IGmTestMonitorPolicy testMonitorPolicy, IGmTestSessionPolicy testSessionPolicy, ILoggerServices loggerServices, CancellationToken cancellationToken)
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

            IGmTestResults2 testResult = null;
            try
            {
                // A token that is already cancelled on entry is reported through the
                // OperationCanceledException handler below, with the same timeout message as a
                // real timeout.
                cancellationToken.ThrowIfCancellationRequested();

                string rawJson;
                // The timeout is in whole seconds and becomes milliseconds here, so 30 seconds
                // gives a 30000 ms token. The token is linked to the caller's cancellationToken
                // and passed to the executor.
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    cts.CancelAfter((int)(long)GetCtmTimeout(testUrl, testSessionPolicy) * 1000);
                    rawJson = _gmTestExecutor.SafeExecute(testUrl, testMonitorPolicy, loggerServices, cts.Token);
                }

                // This check comes before deserializing because TestDataSerializer.Deserialize
                // rejects blank input with argument exceptions, and no handler here wraps those.
                if (string.IsNullOrWhiteSpace(rawJson))
                {
                    ThrowFatalPluginMonitorException("Test Result received from CTM must not be Null, Empty or Whitespace.");
                }

                testResult = _dataSerializer.Deserialize(rawJson);

                // If data is deferred to a file, read data from disk
                if (!testResult.MonitorResults.Any() && !string.IsNullOrWhiteSpace(testResult.FileName))
                {

                    // This is reached only when the deserialized output has no monitor results but
                    // names a file, so a missing DataDirectory setting leaves no path to read and
                    // is fatal.
                    if (!testMonitorPolicy.Settings.TryGetValue("DataDirectory", out var dataDirectory))
                    {
                        ThrowFatalPluginMonitorException("Test Monitor policy does not contain DataDirectory.");
                    }

                    // For example, DataDirectory "C:\data" and FileName "r1.json" give
                    // "C:\data\r1.json"; if FileName is already rooted, Path.Combine returns it
                    // unchanged.
                    var resultsFile = Path.Combine(dataDirectory.ToString(), testResult.FileName);

                    if (!_fileSystem.File.Exists(resultsFile))
                    {
                        ThrowFatalPluginMonitorException($"Test result file not found: {resultsFile}");
                    }

                    // Lines are joined with no separator, so JSON spread over several lines still
                    // parses. The file's result then fully replaces the first one.
                    using (var reader = new StreamReader(_fileSystem.File.OpenRead(resultsFile)))
                    {
                        var sb = new StringBuilder();
                        string line; // expects that output json is a single line
                        while ((line = reader.ReadLine()) != null)
                        {
                            sb.Append(line);
                        }
                        reader.Close();
                        testResult = _dataSerializer.Deserialize(sb.ToString());
                    }
                }

                // Validation runs on whichever result was kept, either the executor output or the
                // file contents.
                _testResultValidator.Validate(testResult);

            }
            catch (IOException ex)
            {
                ThrowFatalPluginMonitorException("IO error while reading file.", ex);
            }
            catch (OutOfMemoryException ex)
            {
                ThrowFatalPluginMonitorException("Out of Memory while reading file.", ex);
            }
            catch (TestPolicyValidationException ex)
            {
                ThrowFatalPluginMonitorException("Test Policy validation failed.", ex);
            }
            catch (TestResultValidationException ex)
            {
                ThrowFatalPluginMonitorException("Test Result validation failed.", ex);
            }
            catch (OperationCanceledException ex)
            {
                // Because the token is linked, both the timeout and a cancellation by the caller
                // end up here with the same timeout message.
                ThrowFatalPluginMonitorException("General Monitor timeout triggered.", ex);
            }

            // This is reached only when nothing was thrown, so testResult has passed validation.
            return testResult;
        }

        /// <summary>
        /// Playwright and Puppeteer tests use the global CTM timeout, and every other scheme uses
        /// the session policy's timeout.
        /// </summary>
        private Seconds GetCtmTimeout(Uri testUrl, IGmTestSessionPolicy testSessionPolicy)
        {
            if (IsPlaywrightOrPuppeteer(testUrl))
            {
                return _gmGlobalPolicy.CtmTimeout;
            }

            return testSessionPolicy.CtmTimeout;
        }

        /// <summary>
        /// Matches by scheme prefix and ignores case, so a scheme such as "cp-playwright-chrome"
        /// matches while "https" does not.
        /// </summary>
        private static bool IsPlaywrightOrPuppeteer(Uri testUrl)
        {
            return testUrl.Scheme.StartsWith(SchemaUrlPlaywrightPrefix, StringComparison.OrdinalIgnoreCase)
                || testUrl.Scheme.StartsWith(SchemaUrlPuppeteerPrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// These helpers always throw, and callers depend on that to stop, for example at the
        /// DataDirectory check, where dataDirectory would otherwise be used unset.
        /// </summary>
        private void ThrowFatalPluginMonitorException(string message)
        {
            throw new FatalPluginMonitorException(MonitorType, message);
        }

        private void ThrowFatalPluginMonitorException(string message, Exception ex)
        {
            throw new FatalPluginMonitorException(MonitorType, message, ex);
        }

    }
}
