/*
 * Runs one configured script for a test step and turns the run into metrics. Process first appends
 * a fresh metrics object to the step. It then validates the JSON input: size, syntax, file-name
 * pattern, file location and permissions. The remaining JSON keys go to a process runner as
 * prefixed assignments, and the timing and output are recorded. Validation errors, cancellation
 * and other exceptions are each caught and turned into an error code on the returned metrics.
 * Failures inside logging are swallowed.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Entities;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal
{
    internal class CustomProcessor : ICustomProcessor
    {
        private readonly ITimingProvider _timingProvider;
        private readonly IScriptValidator _scriptValidator;
        private readonly IJsonParser _jsonParser;
        private readonly IScriptFileInfo _scriptFileInfo;
        private readonly IProcessRunnerFactory _processRunnerFactory;
        private readonly ILog _log;


        public CustomProcessor(
            ITimingProvider timingProvider,
            IScriptValidator scriptValidator,
            IJsonParser jsonParser,
            IScriptFileInfo scriptFileInfo,
            IProcessRunnerFactory processRunnerFactory,
            ILoggerServices loggerServices
        )
        {
            _timingProvider = timingProvider;
            _scriptValidator = scriptValidator;
            _jsonParser = jsonParser;
            _scriptFileInfo = scriptFileInfo;
            _processRunnerFactory = processRunnerFactory;
            _log = loggerServices.GetLogger(GetType());
        }

        public IMetricItem Process(Uri url, StepResults stepResults, ICustomMonitorTestSessionPolicy policy, CancellationToken cancellationToken)
        {
            var metrics = CustomMetrics.Create();
            // Appended before any work, so the step carries a metrics entry even when validation
            // fails.
            stepResults.AppendMetric(metrics);

            try
            {
                LogCommand(policy);

                // Cancellation is checked before validation and again before launch. Once the
                // process starts, the runner receives the token itself.
                cancellationToken.ThrowIfCancellationRequested();

                var scriptResult = ValidateScript(policy);

                // Example: {"shell_command_file_name":"a.sh","host":"x"} yields one assignment,
                // CP_UNSAFE_VAR_host = x. The file-name key only picks the script, so it is left
                // out; every other key, including EnforceTestFailure, is passed on.
                Dictionary<string, string> scriptAssignments = scriptResult.JsonDictionary
                    .Where(key => key.Key != "shell_command_file_name")
                    .ToDictionary(p => $"CP_UNSAFE_VAR_{p.Key}", p => p.Value);

                cancellationToken.ThrowIfCancellationRequested();

                ScriptExecuteResult scriptRunResult = null;
                // The timing frame covers only the runner call, not validation.
                Timestamp commandExecutionStarted = _timingProvider.GetTimestamp();

                scriptRunResult = _processRunnerFactory.Create().Run(
                    scriptResult.ScriptFileName,
                    string.Empty,
                    scriptAssignments,
                    policy.MaxStdOutputCaptureResultLength,
                    policy.MaxStdErrorCaptureResultLength,
                    policy.MinStdOutputCaptureFromTailLength,
                    policy.MinStdErrorCaptureFromTailLength,
                    policy.TestId.ToString(),
                    cancellationToken
                );


                metrics.CommandExecutionTiming = new TimeFrame(commandExecutionStarted, _timingProvider.GetTimestamp());

                // Done before the enforced-failure check, so that check's error code replaces
                // whatever the run result set.
                metrics.Accept(scriptRunResult);

                // Example: with "EnforceTestFailure":"3", exit code 3 sets the enforced-failure
                // code. Exit code 0 leaves the metrics as the run result set them.
                if (IsEnforcedTestFailure(scriptResult.JsonDictionary, scriptRunResult.ScriptExitCode))
                {
                    metrics = metrics.With(errorCode: "cp-shell.results.error.enforced-test-failure");
                }
            }
            catch (ValidationException ex)
            {
                // Validators throw with the error code as the message, so the message becomes the
                // metrics error code directly.
                _log.Info($"{nameof(CustomProcessor)}.{nameof(Process)} - [{policy.TestId}] ValidationException: {ex}");
                metrics = metrics.With(errorCode: ex.Message);
            }
            catch (OperationCanceledException ex)
            {
                _log.Info($"{nameof(CustomProcessor)}.{nameof(Process)} - [{policy.TestId}] Operation Canceled: {ex}");
                // Cancellation is the only case that also sets the step's error code; the other
                // catches mark only the metrics.
                metrics = metrics.With(errorCode: "common.results.error.other.too-much-time");
                stepResults.ErrorCode = "common.results.error.other.too-much-time";
            }
            catch (Exception ex)
            {
                _log.Info($"{nameof(CustomProcessor)}.{nameof(Process)} - [{policy.TestId}] Exception: {ex}");
                metrics = metrics.With(errorCode: "common.results.error.unknown-failure");
            }
            finally
            {
                // Runs on every path, so a command-timeout code on the metrics is always copied
                // onto the step as well.
                if (metrics.ErrorCode?.Equals("cp-shell.results.error.command-timeout") == true)
                {
                    stepResults.ErrorCode = "cp-shell.results.error.command-timeout";
                }

                LogResult(metrics, policy);
            }

            return metrics;
        }

        private void LogCommand(ICustomMonitorTestSessionPolicy policy)
        {
            try
            {
                if (!string.IsNullOrEmpty(policy.JsonInput))
                {
                    var command = policy.JsonInput;
                    // Truncated to the policy's MaxLogDumpLength characters; shorter input is
                    // logged whole.
                    command = command.Substring(0, Math.Min(policy.MaxLogDumpLength, command.Length));

                    _log.Debug($"{nameof(CustomProcessor)}.{nameof(LogCommand)} - [{policy.TestId}] " +
                        $"test_id={policy.TestId}\r\n" +
                        $"<< EXEC-COMMAND (1st-10K) >>\r\n{command}");
                }
            }
            catch
            {
                // NOP, don't want to fail a test for just an exception in logging.
            }
        }


        private void LogResult(CustomMetrics metrics, ICustomMonitorTestSessionPolicy policy)
        {
            try
            {
                // Logs nothing when there is no output, for example when validation failed before
                // the runner ran.
                if (metrics.CommandExecutionOutput != null)
                {
                    var output = metrics.CommandExecutionOutput;

                    _log.Debug($"{nameof(CustomProcessor)}.{nameof(LogResult)} - [{policy.TestId}] " +
                        $"test_id={policy.TestId}\r\n" +
                        $"<< RESULT >>\r\n" +
                        $"Exit Code : {metrics.CommandReturnCode}\r\n" +
                        $"Command Exec Time(ms) : {metrics.CommandExecutionTiming}\r\n" +
                        $"Exec Command Result Bytes : {Encoding.UTF8.GetByteCount(output.ToCharArray())}\r\n" +
                        $"Exec Command Results (1st-10K) :\r\n{output.Substring(0, Math.Min(policy.MaxLogDumpLength, output.Length))}");
                }
            }
            catch
            {
                // NOP, don't want to fail a test for just an exception in logging.
            }
        }


        /// <summary>
        /// The order matters. The size check keeps oversized input away from the JSON parser. The
        /// file-name check needs the parsed dictionary, and the path check needs the validated
        /// name. Each step throws ValidationException, which Process catches.
        /// </summary>
        private ScriptResult ValidateScript(ICustomMonitorTestSessionPolicy policy)
        {
            string command = policy.JsonInput;
            _scriptValidator.ValidateCommand(command, policy.CommandMaxLength);

            IReadOnlyDictionary<string, string> deserializedJsonOutput = _jsonParser.ValidateJsonAndReturnDeserializedJsonOutput(command);

            var fileName = _scriptValidator.ValidateFileNameFormat(deserializedJsonOutput, policy.RegexScriptFileName);
            var path = _scriptFileInfo.ValidateAndReturnFilePath(fileName, policy);

            return ScriptResult.Create(path, deserializedJsonOutput);
        }

        /// <summary>
        /// Returns false when the key is missing or not an unsigned integer, such as "-1" or "abc".
        /// A null exit code never equals the parsed value.
        /// </summary>
        private bool IsEnforcedTestFailure(IReadOnlyDictionary<string, string> jsonDictionary, uint? scriptExitCode)
        {
            if (!jsonDictionary.TryGetValue("EnforceTestFailure", out string enforceTestFailureString))
                return false;

            if (!uint.TryParse(enforceTestFailureString, out uint enforceTestFailureCode))
                return false;

            return scriptExitCode == enforceTestFailureCode;
        }
    }
}
