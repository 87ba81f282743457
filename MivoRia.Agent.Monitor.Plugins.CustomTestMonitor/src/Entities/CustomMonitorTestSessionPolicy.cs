/*
 * Gathers the limits and inputs a custom test session runs under: command length, step time, log
 * and output capture sizes, script file name pattern, JSON input and test id. Each starts at a
 * built-in default. Create copies the platform's fallback sandbox path, writes the received
 * capabilities to the debug log with credential values masked, and then overwrites the defaults
 * from the capabilities it recognizes. SetOption later feeds a single name and value through the
 * same capability mapping.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using SafeRegex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Entities
{
    internal class CustomMonitorTestSessionPolicy : ICustomMonitorTestSessionPolicy
    {
        /// <summary>
        /// Default step limit of 30 seconds, which TestSessionBase turns into a 30000 ms step
        /// cancellation timer.
        /// </summary>
        private static readonly Seconds DefaultMaxStepTime = new Seconds(30);

        public int CommandMaxLength { get; set; } = DefaultExecCommandMaxLength;

        public Seconds MaxStepTime { get; set; } = DefaultMaxStepTime;

        public int MaxLogDumpLength { get; set; } = DefaultMaxLogDumpLength;

        public int MaxStdErrorCaptureResultLength { get; set; } = DefaultMaxStdErrorCaptureResultLength;

        public int MaxStdOutputCaptureResultLength { get; set; } = DefaultMaxStdOutputCaptureResultLength;

        public int MinStdErrorCaptureFromTailLength { get; set; } = DefaultMinStdErrorCaptureFromTailLength;

        public int MinStdOutputCaptureFromTailLength { get; set; } = DefaultMinStdoutCaptureFromTailLength;

        public Regex RegexScriptFileName { get; set; } = DefaultRegexScriptFileName;

        /// <summary>
        /// Stays null unless the common.test.send-data-bytes capability supplies a byte array.
        /// </summary>
        public string JsonInput { get; set; } = null;

        /// <summary>
        /// Set only in Create from the platform support object; no capability changes it.
        /// </summary>
        public string SandboxDirectoryFallbackPath { get; private set; }

        private const int DefaultExecCommandMaxLength = 1000;
        private const int DefaultMaxLogDumpLength = 10000;
        private const int DefaultMaxStdErrorCaptureResultLength = 2000;
        private const int DefaultMaxStdOutputCaptureResultLength = 10000;
        private const int DefaultMinStdErrorCaptureFromTailLength = 1000;
        private const int DefaultMinStdoutCaptureFromTailLength = 5000;

        /// <summary>
        /// Accepts names made only of ASCII letters, digits, underscores and dots, at least one
        /// character long: "run_1.sh" matches, while "run-1.sh" and "dir/run.sh" do not.
        /// </summary>
        private static readonly SafeRegex DefaultRegexScriptFileName = new SafeRegex("^[a-zA-Z0-9_.]+$", RegexOptions.Compiled);

        /// <summary>
        /// Invalid until the common.test.test-id capability carries a TestId value.
        /// </summary>
        public TestId TestId { get; set; } = TestId.Invalid;

        public static CustomMonitorTestSessionPolicy Create(ITestMonitorCapabilities desiredCapabilities, IMonitorContext context, IPlatformSupport platformSupport)
        {
            var policy = new CustomMonitorTestSessionPolicy
            {
                SandboxDirectoryFallbackPath = platformSupport.SandboxDirectoryFallbackPath
            };

            // Logging reads the raw capability dictionary, so it shows every received entry,
            // including those SetCapabilities ignores.
            LogCapabilities(desiredCapabilities, context, policy);
            SetCapabilities(policy, desiredCapabilities.Capabilities);

            return policy;
        }

        public void SetOption(string optionName, object optionValue, SafeRegex regEx = null)
        {
            // Only the name is checked here; the value goes through SetCapabilities, so an unknown
            // name or a value of the wrong type is ignored without error.
            if (string.IsNullOrWhiteSpace(optionName))
            {
                throw new Sdk.Support.InvalidArgumentException(Constants.MonitorName, new[] { "Option Name may not be null, empty, or whitespace." });
            }

            SetCapabilities(this, new Dictionary<string, object>
                {
                    {optionName, optionValue},
                });
        }

        private static void LogCapabilities(ITestMonitorCapabilities desiredCapabilities, IMonitorContext context, CustomMonitorTestSessionPolicy policy)
        {
            // The logger is named after the policy's runtime type.
            var logger = context.LoggerServices.GetLogger(policy.GetType());

            var builder = new StringBuilder("Received Custom Capabilities..." + Environment.NewLine);
            foreach (var entry in desiredCapabilities.Capabilities)
            {
                var keyString = $"Capabilities[{entry.Key}]";

                // These five keys are matched case-insensitively and their values are printed as
                // asterisks; every other key's value is written as it is.
                var valueString = (entry.Key.Equals("common.test.auth-username", StringComparison.InvariantCultureIgnoreCase) ||
                                   entry.Key.Equals("common.test.auth-password", StringComparison.InvariantCultureIgnoreCase) ||
                                   entry.Key.Equals("test.common.certificate-pass-phrase", StringComparison.InvariantCultureIgnoreCase) ||
                                   entry.Key.Equals("test.proxy.username", StringComparison.InvariantCultureIgnoreCase) ||
                                   entry.Key.Equals("test.proxy.password", StringComparison.InvariantCultureIgnoreCase))
                    ? "*****"
                    : entry.Value as object;

                // The key text is right-aligned in a 50-character field, so a short key gets
                // leading spaces, and longer keys are not cut.
                builder.AppendLine($"{keyString,50} = {valueString}");
            }

            // Written at debug level as one multi-line message.
            logger.Debug(builder.ToString());
        }

        /// <summary>
        /// Each recognized key overrides its default only when it is present and holds a value of
        /// exactly the expected type. A missing key or a mismatched type, such as "500" as a string
        /// or 500L as a long for cp-shell.command-max-length, leaves the current value. Keys absent
        /// from the dictionary are not touched, so a call through SetOption changes only its one
        /// option.
        /// </summary>
        private static void SetCapabilities(CustomMonitorTestSessionPolicy policy, IReadOnlyDictionary<string, object> capabilities)
        {
            if (capabilities.TryGetValue("cp-shell.command-max-length", out var capabilityValue) && capabilityValue is int intValue)
            {
                policy.CommandMaxLength = intValue;
            }

            if (capabilities.TryGetValue("common.test.max-step-time", out capabilityValue) && capabilityValue is Seconds secondsValue)
            {
                policy.MaxStepTime = secondsValue;
            }

            if (capabilities.TryGetValue("common.test.max-log-dump-length", out capabilityValue) && capabilityValue is int maxLogDumpLength)
            {
                policy.MaxLogDumpLength = maxLogDumpLength;
            }

            if (capabilities.TryGetValue("cp-shell.max-std-error-length", out capabilityValue) && capabilityValue is int maxStdErrorCaptureResultLength)
            {
                policy.MaxStdErrorCaptureResultLength = maxStdErrorCaptureResultLength;
            }

            if (capabilities.TryGetValue("cp-shell.max-std-output-length", out capabilityValue) && capabilityValue is int intValue1)
            {
                policy.MaxStdOutputCaptureResultLength = intValue1;
            }

            if (capabilities.TryGetValue("cp-shell.min-std-error-tail-length", out capabilityValue) && capabilityValue is int intValue2)
            {
                policy.MinStdErrorCaptureFromTailLength = intValue2;
            }

            if (capabilities.TryGetValue("cp-shell.min-std-output-tail-length", out capabilityValue) && capabilityValue is int intValue3)
            {
                policy.MinStdOutputCaptureFromTailLength = intValue3;
            }

            // The value must already be a Regex object; a pattern string is not compiled here.
            if (capabilities.TryGetValue("cp-shell.script-file-name-regex", out capabilityValue) && capabilityValue is Regex regexValue)
            {
                policy.RegexScriptFileName = regexValue;
            }

            // The bytes are decoded as UTF-8 text and stored as the JSON input without being
            // parsed here.
            if (capabilities.TryGetValue("common.test.send-data-bytes", out capabilityValue) && capabilityValue is byte[] bytes)
            {
                policy.JsonInput = Encoding.UTF8.GetString(bytes);
            }

            if (capabilities.TryGetValue("common.test.test-id", out capabilityValue) && capabilityValue is TestId testId)
            {
                policy.TestId = testId;
            }
        }
    }
}
