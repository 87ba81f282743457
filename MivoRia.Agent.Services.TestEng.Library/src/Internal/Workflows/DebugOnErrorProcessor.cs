using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Autofac.Core.Registration;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    /// <summary>
    /// Debug-on-Error child test processor.
    /// [ Primary test (Error)] ->> [ Child Test ] ->> [ Child Test T ] ->>.
    /// Logical flow:
    /// 1. Primary test result is analyzed.
    /// 2. Using the error code of the result, the monitor types of the next child test are determined by the rule engine.
    /// 3. For child tests, the first failing sub-request determines the monitor types and the target host or IP of the next child test.
    /// 4. DNS Trace is removed from the next child test when its target is an IP address.
    /// </summary>
    internal class DebugOnErrorProcessor : AbstractChildTestProcessor, IDebugOnErrorProcessor
    {
        private static readonly AvailableMonitorTypeFlags DnsTraceMonitorFlag = AvailableMonitorTypeFlags.DnsTrace;

        /// <summary>
        /// Factory Instance for Rule Engine
        /// </summary>
        protected IDebugOnErrorRuleSetFactory DebugOnErrorRuleSetFactory { get; }

        /// <summary>
        /// Calls base constructor to initialize base properties.
        /// </summary>
        /// <param name="monitorTypeSchemeIdTable">Monitor Type Scheme Id Table</param>
        /// <param name="testEnvelopeBuilderFactory">Test Evnelope Builder Factory</param>
        /// <param name="monitorTypePrioritizer">Monitor Type Prioritizer</param>
        /// <param name="disabledCtmsPolicy">Disabled Ctms policy</param>
        /// <param name="debugOnErrorruleSetFactory">Debug On Error ruleset Factory</param>
        public DebugOnErrorProcessor(IMonitorTypeSchemeIdTable monitorTypeSchemeIdTable, ITestEnvelopeBuilderFactory testEnvelopeBuilderFactory,
            ITestMonitorTypePrioritizerBo monitorTypePrioritizer, IDisabledCtmsPolicy disabledCtmsPolicy, IDebugOnErrorRuleSetFactory debugOnErrorruleSetFactory)
            : base(monitorTypeSchemeIdTable, testEnvelopeBuilderFactory, monitorTypePrioritizer, disabledCtmsPolicy)
        {
            this.DebugOnErrorRuleSetFactory = debugOnErrorruleSetFactory;
        }

        /// <summary>
        /// Evaluates Debug On Error rule engine mapping to determine the next child test monitor type flags and target host/IP,
        /// based on the error code of the most recently executed child test (or the primary test).
        /// If the resulting target is an IP address, DNS Trace (<see cref="AvailableMonitorTypeFlags.DnsTrace"/>)
        /// cannot be re-targeted in the chain and is removed when present.
        /// </summary>
        /// <param name="value">Current Envelope</param>
        /// <param name="initialHostOrIp">Primary Test Host or IP address (used when no child error code determines the target)</param>
        /// <returns>Monitor Type flags for child test, resulting host/IP address, and whether the determination came from a child error code.</returns>
        protected override (IEnumerable<AvailableMonitorTypeFlags> monitorTypeFlags, string resolvedHostOrIpAddress, bool isSubRequestError) GetChildTestTypeFlags(ITestEnvelope value, string initialHostOrIp)
        {
            // These defaults are returned when no rule set exists, and they stay in place when the
            // rule set is not registered.
            var isSubRequestError = false;
            var resolvedHostOrIpAddress = string.Empty;
            IEnumerable<AvailableMonitorTypeFlags> nextMonitorTypeFlags = new List<AvailableMonitorTypeFlags>();
            // This sits outside the try, so a test with no prioritized monitor type throws
            // InvalidOperationException to the caller.
            var primaryMonitorType = GetPrioritizedMonitorTypes(value).First();

            try
            {
                // When no rule set is registered for this monitor type, this throws the
                // ComponentNotRegisteredException handled below.
                var debugOnErrorRules = this.DebugOnErrorRuleSetFactory.Create(primaryMonitorType);

                // A null rule set returns empty flags before the IP filter runs.
                if (debugOnErrorRules == null)
                    return (nextMonitorTypeFlags, string.Empty, isSubRequestError);

                // By default, error type of test is None
                var errorType = ErrorType.None;
                var hasErrorCode = TryGetErrorCode(value, primaryMonitorType, out var errorCodeForChildDebugging);

                // A blank code keeps the type None, which sends a child test to the sub-request
                // scan.
                if (!string.IsNullOrWhiteSpace(errorCodeForChildDebugging))
                    errorType = debugOnErrorRules.GetErrorType(errorCodeForChildDebugging);

                // Eligible for Debug-On-Error dns attempts
                // Only expect to run child DoE tests if the test is successful (or timed out)
                if (IsDebugOnErrorChildEnabled(value) &&
                    (errorType == ErrorType.Timeout || errorType == ErrorType.None))
                {
                    (nextMonitorTypeFlags, resolvedHostOrIpAddress, isSubRequestError) =
                        EvaluateDebugOnErrorForChildRequest(value, debugOnErrorRules);
                }
                else if (IsDebugOnErrorEnabled(value) && hasErrorCode && !string.IsNullOrWhiteSpace(errorCodeForChildDebugging))
                {
                    // Parent path: flags come straight from the parent's own error code, and the
                    // target stays the initial host.
                    nextMonitorTypeFlags = debugOnErrorRules.Evaluate(errorCodeForChildDebugging).ToList();
                }
            }
            catch (ComponentNotRegisteredException)
            {
                // Execution continues with empty flags, so no child test types are produced for
                // this monitor type.
                HandleDebugOnErrorForUnregisteredMonitor(primaryMonitorType.ToString(), "This monitor is not registered for debug on error processing in harmony rule engine.");
            }

            // Determine final target of debug on error attempt
            var childTarget = !isSubRequestError || string.IsNullOrWhiteSpace(resolvedHostOrIpAddress) ?
                                        initialHostOrIp : resolvedHostOrIpAddress;

            // The target checked here is the resolved host only when it came from a failing
            // sub-request and is not blank. Otherwise it is the initial host. The returned host is
            // the raw resolved value, which may be empty.
            nextMonitorTypeFlags = FilterDnsTraceForIpTarget(value, childTarget, nextMonitorTypeFlags);

            return (nextMonitorTypeFlags, resolvedHostOrIpAddress, isSubRequestError);
        }

        /// <summary>
        /// Builds the Debug-on-Error child tests for the given test.
        /// </summary>
        /// <param name="testEnvelope">Current Envelope</param>
        /// <returns>Debug-on-Error child test envelopes</returns>
        public IList<ITestEnvelope> GetDebugOnErrorTests(ITestEnvelope testEnvelope)
        {
            var childTest = GetChildTestEnvelopes(testEnvelope);

            foreach (var envelope in childTest)
            {
                // Every built envelope is assumed to implement ITestEnvelopeMutable, otherwise
                // this throws InvalidCastException.
                var mutableEnvelope = (ITestEnvelopeMutable)envelope;

                // Identify attempt captured test
                mutableEnvelope.ContextSettings["Is-Debug-on-Error-Test"] = true.ToString();

                // This uses the parent's prioritized types, so the check is the same for every
                // child.
                var primaryMonitorType = GetPrioritizedMonitorTypes(testEnvelope).First();

                // Host must be set to IP for DNS next test
                if (primaryMonitorType.HasFlag(AvailableMonitorTypeFlags.Dns) &&
                    envelope.GetMonitorTypeBitFlags().HasFlag(AvailableMonitorTypeFlags.Traceroute)
                    && !string.IsNullOrEmpty(testEnvelope.Test.Test.PingOverride)) //PingOverride : DNS IP   
                {
                    // Only DNS parents whose child runs Traceroute and whose PingOverride is set
                    // get their child URL host rewritten.
                    UpdateChildTestUrlForDnsDirectTests(envelope, testEnvelope);
                }

                var primaryTestId = testEnvelope.GetTestId().ToString();
                var childTestId = envelope.GetTestId().ToString();
                // This is read after the possible rewrite, so the reported host is the one the
                // child will use. It requires at least one URL.
                var childTargetHost = envelope.Test.Test.Urls[0].Host;
                var message = $"Debug-on-Error child test {childTestId} for primary test {primaryTestId} will target {childTargetHost}.";
                HandleDebugOnErrorChildTargetHostOrIP(primaryTestId, childTestId, childTargetHost, message);
            }

            return childTest;
        }

        /// <summary>
        ///  Debug On Error Handle for Unitendified Monitor
        /// </summary>
        /// <param name="monitorType">Monitor type in string format</param>
        /// <param name="message">Message</param>
        protected virtual void HandleDebugOnErrorForUnregisteredMonitor(string monitorType, string message)
        {
        }

        /// <summary>
        /// Invoked when the child target is an IP address so DNS Trace IP transformation cannot be applied.
        /// </summary>
        /// <param name="targetIpAddress">Target IP address that prevents DNS Trace retargeting</param>
        /// <param name="message">Message</param>
        protected virtual void HandleDnsTraceSkippedForIpTarget(string targetIpAddress, string message)
        {
        }

        /// <summary>
        /// Basically logs the primary and child test id's and host/IP address that will be targeted for notification
        /// </summary>
        /// <param name="primaryTestId">Test id (string representation) for the main test</param>
        /// <param name="childTestId">Test id (string representation) for the child test</param>
        /// <param name="finalHostOrIpAddress">Host/IP address of target </param>
        /// <param name="message">Message</param>
        protected virtual void HandleDebugOnErrorChildTargetHostOrIP(string primaryTestId, string childTestId, string finalHostOrIpAddress, string message)
        {
        }

        /// <summary>
        /// Extracts host name from child url
        /// </summary>
        /// <param name="childUrlOrHost"></param>
        /// <returns></returns>
        private string ExtractHostNameFromChildUrl(string childUrlOrHost)
        {
            // Input that is not an absolute URI, such as a bare host name, is returned unchanged.
            var extractedHostNameFromChildUrl = childUrlOrHost;

            if (Uri.TryCreate(childUrlOrHost, UriKind.Absolute, out var uri))
                extractedHostNameFromChildUrl = uri.Host;

            return extractedHostNameFromChildUrl;
        }

        /// <summary>
        /// Gets child request error codes, host and ip address, and url
        /// </summary>
        /// <param name="value">Test envelope</param>
        /// <returns>Child request error codes, host and ip address, and url</returns>
        private List<(string errorCode, string hostAddress, string url)> GetChildRequestErrors(ITestEnvelope value)
        {
            // This stays empty when there are no results, no monitor results, or no steps.
            var childRequestErrors = new List<(string errorCode, string hostAddress, string url)>();

            ITestResults testResults = value.GetTestResults();

            //skip if there is no data
            if (testResults?.MonitorResults != null && testResults.MonitorResults.Any() &&
                testResults.MonitorResults.FirstOrDefault() is { } monitorResults &&
                monitorResults.StepResults != null && monitorResults.StepResults.Any())
            {
                // Only the first monitor result is scanned, step by step and then metric by
                // metric. That order decides which failure counts as first.
                foreach (var stepResults in monitorResults.StepResults)
                {
                    // Every metric carrying a waterfall error code is kept, including codes the
                    // rule set later rates as None.
                    var requests = stepResults.Metrics.Where(metric => metric.MetricData
                        .ContainsKey("common.results.waterfall.error-code"));

                    foreach (var request in requests)
                    {
                        // A missing host or URL is stored as an empty string so later blank checks
                        // can pick the fallback.
                        childRequestErrors.Add(new(
                            request.MetricData["common.results.waterfall.error-code"].ToString(),
                            request.MetricData.ContainsKey("common.results.host.address")
                                ? request.MetricData["common.results.host.address"].ToString()
                                : string.Empty,
                            request.MetricData.ContainsKey("common.results.waterfall.url")
                                ? request.MetricData["common.results.waterfall.url"].ToString()
                                : string.Empty));
                    }
                }
            }

            return childRequestErrors;
        }

        /// <summary>
        /// Gets host or ip address for dns server from other data in first step
        /// </summary>
        /// <param name="testEnvelope">Test Envelope</param>
        /// <returns>Host or ip address for dns server</returns>
        private string? GetHostOrIpAddressForDnsDirect(ITestEnvelope testEnvelope)
        {
            // This stays null when neither a server address nor a server name is found.
            string? hostOrIpAddress = null;

            // The null-conditional operators guard only null elements. Empty MonitorResults or
            // StepResults throw on index 0.
            IReadOnlyDictionary<string, object>? firstOtherData =
                        testEnvelope.GetTestResults().MonitorResults[0]?.StepResults[0]?.OtherData;
            //Prefer Ip as Host

            if (firstOtherData != null && firstOtherData.Any())
            {
                // The server address is preferred. The server name is tried only when the address
                // gives nothing.
                if (firstOtherData.TryGetValue("cp-dns.results.server.address", out IPAddress? originatingIpAddress))
                    hostOrIpAddress = originatingIpAddress.ToString();

                if (string.IsNullOrEmpty(hostOrIpAddress))
                {
                    if (firstOtherData.TryGetValue("cp-dns.results.server.name", out string? originatingHost))
                        hostOrIpAddress = originatingHost;
                }
            }

            return hostOrIpAddress;
        }

        /// <summary>
        /// Evaluates which child requests (requests resulting from debug on error tests) resulted in non zero error code and builds the test request for next child request
        /// </summary>
        /// <param name="value">Test envelope</param>
        /// <param name="debugOnErrorRules">Rule set to be evaluated</param>
        /// <returns>Monitor types and target host or ip addresses for next child debug on error request chain</returns>
        private (IEnumerable<AvailableMonitorTypeFlags> monitorTypeFlags, string targetHostOrIpAddress, bool isSubRequestError) EvaluateDebugOnErrorForChildRequest(ITestEnvelope value, IRuleSet debugOnErrorRules)
        {
            var isSubRequestError = false;
            var targetHostOrIpAddress = string.Empty;
            IEnumerable<AvailableMonitorTypeFlags> nextChildTestMonitorTypeFlags = new List<AvailableMonitorTypeFlags>();

            var firstRequestDocErrors = GetChildRequestErrors(value);

            // Only codes the rule set classifies as something other than None become candidates.
            var candidateErrors = firstRequestDocErrors.Where(err =>
                    debugOnErrorRules.GetErrorType(err.errorCode) != ErrorType.None)
                .ToList();

            if (candidateErrors.Any())
            {
                isSubRequestError = true;

                // The first candidate in scan order decides both the types and the target, and
                // later failures are ignored.
                var firstFailure = candidateErrors.First();
                var firstErrorType = debugOnErrorRules.GetErrorType(firstFailure.errorCode);
                nextChildTestMonitorTypeFlags = debugOnErrorRules.Evaluate(firstFailure.errorCode).ToList();
                // The recorded host address wins. Otherwise the host comes from the URL. When both
                // are blank the target is empty, and the caller falls back to the initial host.
                targetHostOrIpAddress = string.IsNullOrWhiteSpace(firstFailure.hostAddress) ?
                    ExtractHostNameFromChildUrl(firstFailure.url) : firstFailure.hostAddress;

                // If we got timeouts and don't have Host Address to go with we are making a wild guess that previous DNS request failed,
                // and proceed to DNS trace
                if (string.IsNullOrWhiteSpace(firstFailure.hostAddress)
                    && firstErrorType == ErrorType.Timeout)
                    nextChildTestMonitorTypeFlags = new List<AvailableMonitorTypeFlags>
                        { AvailableMonitorTypeFlags.DnsTrace };
            }

            return (nextChildTestMonitorTypeFlags, targetHostOrIpAddress, isSubRequestError);
        }

        /// <summary>
        /// Updates child test url with dns ip
        /// </summary>
        /// <param name="debugOnErrorTest">Debug on error test envelope</param>
        /// <param name="testEnvelope">Test envelope</param>
        private void UpdateChildTestUrlForDnsDirectTests(ITestEnvelope debugOnErrorTest, ITestEnvelope testEnvelope)
        {
            // Host must be set to IP for DNS next test
            var hostOrIpAddressForDnsDirect = GetHostOrIpAddressForDnsDirect(testEnvelope);
            //populate target host or ip address with value form Test Other Data
            if (!string.IsNullOrEmpty(hostOrIpAddressForDnsDirect))
            {
                // The first URL's scheme, port and path are kept, and only the host is replaced.
                UriBuilder builder = new UriBuilder(debugOnErrorTest.Test.Test.Urls[0]);
                builder.Host = hostOrIpAddressForDnsDirect;

                // The whole URL list is replaced by this single entry, so any further URLs are
                // dropped.
                var urls = new List<Uri> { builder.Uri };
                // The child's settings are assumed to implement ITestSettingsMutable, otherwise
                // this throws InvalidCastException.
                ITestSettingsMutable testSettings = (ITestSettingsMutable)debugOnErrorTest.Test.Test;
                testSettings.Urls = urls;
            }
        }

        /// <summary>
        /// Filter out the DnsTrace monitor type from the monitor types in the child test.
        /// </summary>
        /// <param name="testEnvelope">Test envelope</param>
        /// <param name="childTarget">Target Host Value</param>
        /// <param name="monitorTestFlags">Flags</param>
        /// <returns>Updated Flags</returns>
        private IEnumerable<AvailableMonitorTypeFlags> FilterDnsTraceForIpTarget(ITestEnvelope testEnvelope, string childTarget, IEnumerable<AvailableMonitorTypeFlags> monitorTestFlags)
        {
            var childTargetHostAddress = string.Empty;

            // Once IP transformation is triggered by re, we are not expecting attempt of getting ip as host for dns
            if (!IPAddress.TryParse(childTarget, out var ipAddress))
                return monitorTestFlags;

            // TryParse also accepts short IPv4 forms. For example, "10.1" parses and is reported
            // as 10.0.0.1.
            childTargetHostAddress = ipAddress.ToString();

            // This is a copy, so the caller's sequence is not modified.
            var newMonitorTestFlags = monitorTestFlags.ToList();

            // Remove deletes only the first DnsTrace entry. The handler runs only when one was
            // actually removed.
            if (newMonitorTestFlags.Remove(AvailableMonitorTypeFlags.DnsTrace))
            {
                var primaryTestId = testEnvelope.GetTestId();
                var message = $"Debug-on-Error DNS Traversal was skipped for testId: {primaryTestId}, " +
                              $"because its target is an IP address ({childTargetHostAddress}); DNS Traversal requires a hostname.";
                HandleDnsTraceSkippedForIpTarget(childTargetHostAddress, message);
            }

            return newMonitorTestFlags;
        }

        private bool IsDebugOnErrorEnabled(ITestEnvelope value)
        {
           // The parent-level flag gates the direct error-code path.
           return value.HasTestFlag(AvailableTestFlag.DebugOnError);
        }
        private bool IsDebugOnErrorChildEnabled(ITestEnvelope value)
        {
            // The child-level flag gates the sub-request scan, which runs only for results rated
            // None or Timeout.
            return value.HasTestFlag(AvailableTestFlag.DebugOnErrorChild);
        }
    }
}
