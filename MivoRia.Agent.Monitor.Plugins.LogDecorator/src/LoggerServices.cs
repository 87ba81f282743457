/*
 * Decorates another logger factory so that the loggers it hands out prefix every message with a
 * context built from a monitor prefix, a unique id and a test id taken from a capabilities
 * dictionary. The four-argument constructor checks its inputs, builds that context once, then logs
 * all capabilities at debug level with the values of five named keys masked. GetLogger wraps the
 * inner logger for a type in Log with the stored context.
 */
using MivoRia.Agent.Monitor.Plugins.LogDecorator.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using System;
using System.Collections.Generic;
using System.Text;

namespace MivoRia.Agent.Monitor.Plugins.LogDecorator
{
    public class LoggerServices : ILoggerServices
    {
        private const string Hyphen = "-";

        private readonly ILoggerServices _loggerServices;

        /// <summary>
        /// Stays empty unless the four-argument constructor sets it, and every GetLogger call reads
        /// it.
        /// </summary>
        private string _context = string.Empty;


        public LoggerServices(ILoggerServices loggerServices)
        {
            _loggerServices = loggerServices ?? throw new ArgumentNullException(nameof(loggerServices));
        }

        public LoggerServices(ILoggerServices loggerServices, string monitorPrefix,
            string uniqueId, IReadOnlyDictionary<string, object> capabilities)
        {
            _loggerServices = loggerServices ?? throw new ArgumentNullException(nameof(loggerServices));

            // The null checks run before the whitespace checks, so null throws
            // ArgumentNullException while an empty or blank string throws
            // ArgumentOutOfRangeException.
            if (monitorPrefix == null)
                throw new ArgumentNullException(nameof(monitorPrefix));

            if (uniqueId == null)
                throw new ArgumentNullException(nameof(uniqueId));

            if (capabilities == null)
                throw new ArgumentNullException(nameof(capabilities));

            if (string.IsNullOrWhiteSpace(monitorPrefix))
                throw new ArgumentOutOfRangeException(nameof(monitorPrefix));

            if (string.IsNullOrWhiteSpace(uniqueId))
                throw new ArgumentOutOfRangeException(nameof(uniqueId));

            // The order matters: LogCapabilities calls GetLogger, which reads _context, so the
            // context must be set first for the capabilities dump to carry the prefix. An empty
            // capabilities dictionary fails here because no test id is found.
            _context = GenerateContext(monitorPrefix, uniqueId, capabilities);
            LogCapabilities(monitorPrefix, capabilities);
        }

        public ILog GetLogger(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            var log = _loggerServices.GetLogger(type);

            return new Log(log, _context);
        }

        private string GenerateContext(string monitorPrefix, string uniqueId, IReadOnlyDictionary<string, object> capabilities)
        {
            var testId = GetTestId(capabilities);
            return GenerateContext(monitorPrefix, uniqueId, testId);
        }

        /// <summary>
        /// Hyphens are removed only from the unique id. For example, prefix "web", id "a1-b2" and a
        /// test id whose string form is "T7" give "web-a1b2-T7".
        /// </summary>
        private string GenerateContext(string monitorPrefix, string uniqueId, TestId testId)
        {
            uniqueId = uniqueId.Replace(Hyphen, string.Empty);
            return $"{monitorPrefix}{Hyphen}{uniqueId}{Hyphen}{testId}";
        }

        private TestId GetTestId(IReadOnlyDictionary<string, object> capabilities)
        {
            // The value must be present and already be a TestId instance. A string or any other
            // type under this key throws ArgumentException, just as a missing key does.
            if (capabilities.TryGetValue("common.test.test-id", out var tIdObj) &&
                    tIdObj is TestId testIdValue)
                return testIdValue;

            throw new ArgumentException("Valid Test ID could not be found in capabilities dictionary.");
        }

        private void LogCapabilities(string monitorPrefix, IReadOnlyDictionary<string, object> capabilities)
        {
            var capabilitiesSb = new StringBuilder($"Received {monitorPrefix.ToUpper()} Capabilities...{Environment.NewLine}");

            foreach (var capability in capabilities)
            {
                var capKey = $"Capabilities[{capability.Key}]";
                // Values under these five keys are printed as "*****", with the key match ignoring
                // case. Every other value is printed in its string form.
                var capVal = capability.Key.Equals("common.test.auth-username", StringComparison.InvariantCultureIgnoreCase)
                             || capability.Key.Equals("common.test.auth-password", StringComparison.InvariantCultureIgnoreCase)
                             || capability.Key.Equals("test.common.certificate-pass-phrase", StringComparison.InvariantCultureIgnoreCase)
                             || capability.Key.Equals("test.proxy.username", StringComparison.InvariantCultureIgnoreCase)
                             || capability.Key.Equals("test.proxy.password", StringComparison.InvariantCultureIgnoreCase)
                    ? "*****" : capability.Value;

                capabilitiesSb.AppendLine($"{capKey} = {capVal}");
            }

            var logger = GetLogger(GetType());
            // The StringBuilder itself is passed as the message, and Log's Decorate turns it into
            // text with the context tag in front.
            logger.Debug(capabilitiesSb);
        }
    }
}
