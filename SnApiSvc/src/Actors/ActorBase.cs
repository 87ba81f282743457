/*
 * Runs tests for an actor, either by returning canned mockup data or by launching the test
 * executable as a child process. The constructor stores the injected services and, on the first
 * construction only, creates a process-wide semaphore and queue-wait timeout that every actor
 * instance then shares. Initialize must run before Execute, because Execute reads the Test and
 * WantMockupData values that Initialize sets, and Initialize also registers the test with the
 * mediator. For async tests, the work moves to a thread-pool task that waits for a semaphore slot,
 * builds the arguments including proxy options, runs the process and records its id. Failures on
 * that path are added to ErrorAccumulator instead of being thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Agent.Service.Api.Properties;
using Mivoria.Hawk.Agent.Common;
using Mivoria.Hawk.Agent.Common.Interfaces;

namespace MivoRia.Hawk.Agent.Service.Api.Actors
{
    public abstract class ActorBase
       : IActor
    {
        /// <summary>
        /// Limits how many test processes run at once across all actors. The constructor creates it
        /// lazily with the initial count equal to the maximum count, so every slot starts free.
        /// </summary>
        private static Semaphore _ConcurrentTestSemaphore = null;
        /// <summary>
        /// Milliseconds a queued async test waits for a semaphore slot before it is reported as
        /// timed out. The default is 5 * 60 * 1000 = 300000 ms.
        /// </summary>
        private static int _MaximumTestExecutionQueueWaitTime = 0;

        #region Properties
        protected ITestMediator TestMediator { get; set; }
        protected IHawkSyntheticNodeServiceConfig HawkSyntheticNodeServiceConfig { get; set; }
        protected IErrorAccumulator ErrorAccumulator { get; set; }
        protected ILoggerWrapper Logger { get; set; }
        protected INetworkMediator NetworkMediator { get; set; }
        public ITest Test { get; set; }
        /// <summary>
        /// Set only through Initialize. When true, Execute returns resource data and never starts a
        /// process.
        /// </summary>
        public bool WantMockupData { get; internal set; }
        public string CommandLine { get; set; }
        /// <summary>
        /// Placed between the caller's command line and the proxy options in the process arguments.
        /// </summary>
        public string AdditionalCommandLineOptions { set; get; }

        #endregion

        
        public ActorBase(
            ITestMediator testOrchestrator,
            IHawkSyntheticNodeServiceConfig hawkSyntheticNodeServiceConfig, 
            IErrorAccumulator errorAccumulator,
            ILoggerWrapper loggerWrapper,
            INetworkMediator networkMediator
            )
        {
            TestMediator = testOrchestrator;
            HawkSyntheticNodeServiceConfig = hawkSyntheticNodeServiceConfig;
            ErrorAccumulator = errorAccumulator;
            Logger = loggerWrapper;
            NetworkMediator = networkMediator;

            // Setup runs only while the static semaphore is null, so later actors reuse the first
            // limit and timeout and never re-read the app settings.
            if (_ConcurrentTestSemaphore == null)
            {
                int maximumConcurrentlyExecutingTests;
                // A missing or non-integer setting falls back to 2 concurrent tests.
                if (!int.TryParse(ConfigurationManager.AppSettings["MaxmimumConcurrentlyExecutingTests"],
                    out maximumConcurrentlyExecutingTests))
                {
                    maximumConcurrentlyExecutingTests = 2;
                }

                // Example: a setting of 4 gives Semaphore(4, 4), so four tests run at once and a
                // fifth waits up to the queue wait time.
                _ConcurrentTestSemaphore = new Semaphore(maximumConcurrentlyExecutingTests, maximumConcurrentlyExecutingTests);

                // TryParse writes 0 into the field when it fails. The fallback below is needed
                // because a zero timeout would give up at once whenever no slot is free.
                if (!int.TryParse(ConfigurationManager.AppSettings["MaximumTestExecutionQueueWaitTime"], out _MaximumTestExecutionQueueWaitTime))
                {
                    _MaximumTestExecutionQueueWaitTime = 5 * 60 * 1000;
                }
            }
        }
        
        /// <summary>
        /// Registers the test with the mediator under the bearer token and returns this, so a
        /// caller can chain straight into Execute.
        /// </summary>
        public IActor Initialize(string bearerToken, Test test, bool wantMockupData)
        {
            Test = test;
            WantMockupData = wantMockupData;

            TestMediator.AddTest(bearerToken, test);
            return this;
        }

        /// <summary>
        /// The mockup flag takes precedence over Test.IsAsync. On the async path this method
        /// returns before the test process has run.
        /// </summary>
        public IActor Execute(int testInstance = 0, string commandLine = "")
        {
        	Logger.Debug(() => "Execute called");
            if (WantMockupData)
            {
            	Logger.Debug(() => "Returning mockup data");
            	// Replaces JsonResults with a one-element array, whatever testInstance is.
            	Test.JsonResults = new[] { GetMockupString() };
            }
            else if (Test.IsAsync)
            {
                ExecuteAsync(testInstance, commandLine);
            }
            else
            {
                ExecuteSync(testInstance, commandLine);
            }

            return this;
        }

        #region Helpers

        /// <summary>
        /// By default a test is valid only when it has no parameters. Subclasses that accept
        /// parameters override this.
        /// </summary>
        public virtual bool ValidateParameters()
        {
            Logger.Debug(() => "Default parameter validator called");
            return Test.Parameters.Count == 0;
        }

        /// <summary>
        /// Delegates to InterludeExecuteAsync without awaiting it, so the caller regains control at
        /// once.
        /// </summary>
        public virtual void ExecuteAsync(int testInstance, string commandLine)
        {
            InterludeExecuteAsync(testInstance, commandLine);
        }

        /// <summary>
        /// Returns false to signal that this base class has no synchronous runner. Subclasses
        /// override it.
        /// </summary>
        public virtual bool ExecuteSync(int testInstance, string commandLine)
        {
            Logger.Debug(() => "Unimplemented ExecuteSync() called");
            return false;
        }
        
        /// <summary>
        /// Queues InternalExecuteAsync on the thread pool without keeping its task. The task
        /// returned here therefore does not track the test process, and callers cannot wait for it
        /// to finish.
        /// </summary>
        private async Task InterludeExecuteAsync(int testInstance, string commandLine)
        {
            Task.Run(() => InternalExecuteAsync(testInstance, commandLine));
            await Task.Yield();
        }

        /// <summary>
        /// WaitOne blocks a thread-pool thread until a slot frees or the wait time passes. Once a
        /// slot is taken, the finally block releases it on every path, including the early returns.
        /// </summary>
        private async Task InternalExecuteAsync(int testInstance, string commandLine)
        {
            if (_ConcurrentTestSemaphore.WaitOne(_MaximumTestExecutionQueueWaitTime))
            {
                try
                {
                    Logger.Debug(() => $"testInstance={testInstance}, commandLine={commandLine}");
                    await Task.Yield();

                    // Recorded before launch. MoveLogFile formats this value into the renamed log
                    // file name.
                    Test.StartTime = DateTime.UtcNow;
                    
                    string temporaryWorkingDirectory = null;

                    // The process runs in this fixed directory, and MoveLogFile looks for log
                    // files in its log subfolder.
                    temporaryWorkingDirectory = @"/var/meldalor/hawk/syntheticnode/apisvc/working";

                    ProcessStartInfo processStartInfo = null;
                    try
                    {
                        // The three argument parts are joined with spaces, and a null part becomes
                        // empty text. Evaluating _ProxyConfigCommandLineOptions reads
                        // Test.TestUrl, so an exception from that getter is also caught below, and
                        // the test ends without a process.
                        processStartInfo = new ProcessStartInfo
                        {
                            FileName = Program.SnsvctestPath,
                            Arguments = commandLine + " " + this.AdditionalCommandLineOptions + " " + _ProxyConfigCommandLineOptions,
                            WorkingDirectory = temporaryWorkingDirectory,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true
                        };
                    }
                    catch(Exception e)
                    {
                        var error = new ErrorEntry
                        {
                            code = 500,
                            message = $"Unable to create ProcessStartInfo: {e.Message}"
                        };
                        ErrorAccumulator.Errors.Add(error);
                        Logger.Error(error, e);
                        return;
                    }

                    try
                    {
                        // A failure here is reported but is not fatal, so the process still
                        // launches with the environment it already has.
                        OsDependentWork.SetEnvVars(ref processStartInfo);
                    }
                    catch(Exception e)
                    {
                        var error = new ErrorEntry
                        {
                            code = 500,
                            message = $"OsDependentWork.SetEnvVars exeception: {e.Message}"
                        };
                        ErrorAccumulator.Errors.Add(error);
                        Logger.Error(error, e);
                    }

                    try
                    {
                        Logger.Info(() => $"Executing {processStartInfo.FileName} {processStartInfo.Arguments}");
                        using (var process = new Process())
                        {
                            process.StartInfo = processStartInfo;
                            process.Start();

                            // NOTE: No support for cancelation
                            Test.ProcessIds[testInstance] = process.Id;

                            // Stderr is read asynchronously while stdout is drained synchronously.
                            // This keeps either pipe from filling up and stalling the child while
                            // the other is being read.
                            var errorReader = process.StandardError.ReadToEndAsync();
                            String output = process.StandardOutput.ReadToEnd();
                            String error = errorReader.Result;

                            // Called only after both streams reach end-of-file. The output is only
                            // logged at debug level and is never parsed here.
                            process.WaitForExit();

                            Logger.Debug(() => $"testInstance={testInstance}, standardOutput=\n{output}\nstandardError=\n{error}");
                        }
                    }
                    catch(Exception e)
                    {
                        // The test executable did not successfully start. Somehow set the testresults to reflect the lack of testResults
                        Test.JsonResults[testInstance] = null;
                        // This catch also covers failures after Start, such as reading the
                        // streams. In that case an already recorded process id is overwritten with
                        // -1.
                        Test.ProcessIds[testInstance] = -1;
                        var error = new ErrorEntry
                        {
                            code = 500,
                            message = $"Unable to launch test: {e.Message}"
                        };
                        ErrorAccumulator.Errors.Add(error);
                        Logger.Error(error, e);
                        return;
                    }
                }
                finally
                {
                    _ConcurrentTestSemaphore.Release();
                }
            }
            else
            {
                // This branch never acquired a slot, so it releases nothing. The message converts
                // milliseconds to seconds: 300000 / 1000 gives 300.
                var error = new ErrorEntry
                {
                    code = 500,
                    message = $"Timed out after waiting {_MaximumTestExecutionQueueWaitTime / 1000} seconds to execute: " +
                                $"testInstance={testInstance}, commandLine={commandLine}"
                };
                ErrorAccumulator.Errors.Add(error);
                Logger.Warning(error, null);
            }
        }

        /// <summary>
        /// Copies the first .log file in the working log folder to a new name and returns the
        /// destination path, or null on failure. Index 0 is read before the null check, so an empty
        /// log folder throws. Example: run_old.log with instance 2 becomes run_ followed by the
        /// yyyyMMddHHmmssfff start time, then 2, then .log.
        /// </summary>
        private string MoveLogFile(string temporaryWorkingDirectory, int testInstance)
        {
            var logFilePath = Path.Combine(temporaryWorkingDirectory, "log");
            var sourceLogFilePathName = Path.GetFileName(Directory.GetFiles(logFilePath, "*.log", SearchOption.TopDirectoryOnly)[0]);
            if (sourceLogFilePathName != null)
            {
                // When the name has no underscore, LastIndexOf gives -1, Substring(0, 0) is empty,
                // and the new name is only the timestamp, the instance and the extension.
                var indexOfFirstUnderscore = sourceLogFilePathName.LastIndexOf('_');

                var beforeTimestamp = sourceLogFilePathName.Substring(0, indexOfFirstUnderscore + 1);
                // Nothing separates the timestamp from the instance number, so instance 12 simply
                // adds the two digits after the milliseconds.
                var timestamp = Test.StartTime.ToString("yyyyMMddHHmmssfff");

                var destinationLogFileName = $"{beforeTimestamp}{timestamp}{testInstance}{Path.GetExtension(sourceLogFilePathName)}";
                var sourceCompleteLogFilePathName = Path.Combine(logFilePath, sourceLogFilePathName);
                var destinationCompleteLogFilePathName = Path.Combine(@"/var/meldalor/hawk/syntheticnode/apisvc/working", "log", destinationLogFileName);

                // Reference: https://newbedev.com/how-to-copy-a-file-from-one-directory-to-another-in-c
                const int waitTime = 100;
                // Up to ten open attempts are made. The delay uses tryCount before the increment,
                // so the waits run 0, 100, 200 ... 900 ms, about 4.5 seconds in total. Access,
                // not-found and IO errors are retried, while any other exception ends the method
                // with null.
                var tryCountMax = 10;
                var tryCount = 0;
                FileStream sourceFile = null;
                try
                {
                    while (sourceFile == null && tryCount < tryCountMax)
                    {
                        try
                        {
                            sourceFile = File.Open(sourceCompleteLogFilePathName, FileMode.Open, FileAccess.Read);
                        }
                        catch (UnauthorizedAccessException uae)
                        {
                            var error = new ErrorEntry
                            {
                                code = 500,
                                message = $"Reading log file UnauthorizedAccessException: {uae.Message}"
                            };
                            Logger.Error(error, uae);
                            Task.Delay(waitTime * tryCount++).Wait();
                        }
                        catch (FileNotFoundException fnfe)
                        {
                            var error = new ErrorEntry
                            {
                                code = 500,
                                message = $"Reading log file FileNotFoundException: {fnfe.Message}"
                            };
                            Logger.Error(error, fnfe);
                            Task.Delay(waitTime * tryCount++).Wait();
                        }
                        catch (IOException ioe)
                        {
                            var error = new ErrorEntry
                            {
                                code = 500,
                                message = $"Reading log file IOException: {ioe.Message}"
                            };
                            Logger.Error(error, ioe);
                            Task.Delay(waitTime * tryCount++).Wait();
                        }
                        catch (Exception e)
                        {
                            var error = new ErrorEntry
                            {
                                code = 500,
                                message = $"Reading log file exeception: {e.Message}"
                            };
                            // Only this unexpected-exception case reaches ErrorAccumulator. The
                            // retried cases above are only logged.
                            ErrorAccumulator.Errors.Add(error);
                            Logger.Error(error, e);
                            return null;
                        }
                    }

                    // After ten failed opens the method returns null without adding an entry to
                    // ErrorAccumulator.
                    if (tryCount == tryCountMax)
                    {
                        return null;
                    }

                    try
                    {
                        using (var destinationFile =
                            File.Open(destinationCompleteLogFilePathName, FileMode.Create, FileAccess.Write))
                        {
                            // Wait blocks until the copy completes, so the destination is fully
                            // written before the using block closes it.
                            sourceFile.CopyToAsync(destinationFile).Wait();
                        }
                        
                        return destinationCompleteLogFilePathName;
                    }
                    catch (Exception e)
                    {
                        var error = new ErrorEntry
                        {
                            code = 500,
                            message = $"Writing log file exeception: {e.Message}"
                        };
                        ErrorAccumulator.Errors.Add(error);
                        Logger.Error(error, e);
                        return null;
                    }
                }
                finally
                {
                    // The source stream is disposed on every exit, whether the copy succeeded,
                    // failed or returned early.
                    if (sourceFile != null)
                    {
                        sourceFile.Dispose();
                        sourceFile = null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the whole log into memory. When a results-reporting web error appears, it adds two
        /// errors: a generic busy message and one naming the test id and instance parsed from the
        /// api_url line.
        /// </summary>
        private bool DoesLogFileContainConnectionErrors(string logFilePathName)
        {
            var logFileContents = File.ReadAllText(logFilePathName);
            if (_LogFileCommunicationErrors.Matches(logFileContents).Count > 0)
            {
                var error = new ErrorEntry
                {
                    code = 500,
                    message = "This machine has too much work to accomplish right now. Try again later."
                };
                ErrorAccumulator.Errors.Add(error);
                Logger.Error(error, null);

                var testIdAndTestInstanceMatches = _TestIdAndTestInstance.Matches(logFileContents);
                // Indexing match 0 assumes the log contains an api_url line. Without one, this
                // throws.
                var testId = testIdAndTestInstanceMatches[0].Groups["testId"].Value;
                var testInstance = testIdAndTestInstanceMatches[0].Groups["testInstance"].Value;
                error = new ErrorEntry
                {
                    code = 500,
                    message = $"Lost test results for test: {testId}. testInstance: {testInstance}."
                };
                ErrorAccumulator.Errors.Add(error);
                Logger.Error(error, null);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps Test.TestType to a resource-name prefix. The types mapped to null have no specific
        /// mockup.
        /// </summary>
        private static Dictionary<string, string> _MockupData = new Dictionary<string, string>
        {
            { "dns-trace", "MockupData_DnsTrace_" },
            { "ping", null },
            { "ping-tcp", "MockupData_PingTcp_" },
            { "ping-udp", null },
            { "sno", "MockupData_SingleObject_" },
            { "tr", null },
            { "tr-tcp", "MockupData_TracerouteTcp_" },
            { "tr-udp", null },
        };

        /// <summary>
        /// Matches a single line containing WARN: together with either a DoWebRequest WebException
        /// or a ValidateWebResponse failure.
        /// </summary>
        private static Regex _LogFileCommunicationErrors = new Regex(@".*WARN[:].*(ApiRealTimeSummaryJob[.]DoWebRequest - WebException|ApiRealTimeSummaryJob[.]ValidateWebResponse.*failure).*");
        /// <summary>
        /// The greedy testId group leaves testInstance as the text after the last slash. Example: a
        /// line ending in result/abc/3 gives testId abc and testInstance 3.
        /// </summary>
        private static Regex _TestIdAndTestInstance = new Regex(@".*api[_]url.*[=].*http[:][/][/].*result[/](?<testId>.*)[/](?<testInstance>.*)");

        /// <summary>
        /// Builds the resource name as the prefix plus Success, so ping-tcp looks up
        /// MockupData_PingTcp_Success. A null or unknown mapping leaves the prefix null, and the
        /// lookup becomes plain Success.
        /// </summary>
        private string GetMockupString()
        {
            string mockupPrefix;
            _MockupData.TryGetValue(Test.TestType, out mockupPrefix);
            return Resources.ResourceManager.GetString(mockupPrefix + "Success");
        }

        /// <summary>
        /// Returns no options when TestUrl contains cp_host_proxy. The network-settings-file option
        /// takes precedence over HasProxyConfig. Each option starts with a space, and the port
        /// option can appear without the host. Example: host proxy and port 8080 give "
        /// -CommonHttpProxyServerHost=proxy -CommonHttpProxyServerHostPort=8080".
        /// </summary>
        private string _ProxyConfigCommandLineOptions
        {
            get
            {
                var commandLine = "";
                
                if (!Test.TestUrl.Contains("cp_host_proxy"))
                {
                    if (Test.UseNetworkSettingsFile)
                    {
                        commandLine = " -common_proxy_use_network_settings_file=1";
                    }
                    else if (Test.HasProxyConfig)
                    {
                        if (!string.IsNullOrEmpty(NetworkMediator.CommonHttpProxyServerHost))
                        {
                            commandLine = " -CommonHttpProxyServerHost=" + NetworkMediator.CommonHttpProxyServerHost;
                        }
                        if (!string.IsNullOrEmpty(NetworkMediator.CommonHttpProxyServerHostPort))
                        {
                            commandLine += " -CommonHttpProxyServerHostPort=" + NetworkMediator.CommonHttpProxyServerHostPort;
                        }
                    }
                }

                return commandLine;
            }
        }

        #endregion
    }
}
