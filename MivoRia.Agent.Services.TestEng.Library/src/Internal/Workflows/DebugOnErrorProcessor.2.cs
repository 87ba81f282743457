/*
 * Produces debug-on-error child tests, which are follow-up monitor tests that a rule set selects
 * from the primary monitor's error or from an error inside one of its child requests.
 * GetChildTestTypeFlags chooses between two paths. The child-request path runs when
 * EnableDebugOnErrorChild is set and the primary error is classed as Timeout or None. Otherwise
 * the primary-error path runs. GetDebugOnErrorTests marks each resulting envelope in its context
 * settings. For a DnsTraversal parent with a ping override, it repoints DnsDirect children at the
 * DNS server found in the parent's results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Autofac.Core.Registration;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    class DebugOnErrorProcessor : AbstractChildTestProcessor, IDebugOnErrorProcessor
    {
        private const AvailableMonitorTypeFlags DnsTraceMonitorFlag = AvailableMonitorTypeFlags.DnsTrace;

        protected IDebugOnErrorRuleSetFactory DebugOnErrorRuleSetFactory { get; }

        public DebugOnErrorProcessor(
            IMonitorTypeSchemeIdTable monitorTypeSchemeIdTable,
            ITestEnvelopeBuilderFactory testEnvelopeBuilderFactory,
            ITestMonitorTypePrioritizerBo monitorTypePrioritizer,
            IDisabledCtmsPolicy disabledCtmsPolicy,
            IDebugOnErrorRuleSetFactory debugOnErrorruleSetFactory)
            : base(monitorTypeSchemeIdTable, testEnvelopeBuilderFactory, monitorTypePrioritizer, disabledCtmsPolicy)
        {
            DebugOnErrorRuleSetFactory = debugOnErrorruleSetFactory;
        }

        /// <summary>
        /// Returns an empty list with IsDebugOnError false in three cases: no rule set exists for
        /// the monitor, neither path applies, or the monitor type has no rule set registered.
        /// </summary>
        protected override (IEnumerable<AvailableMonitorTypeFlags> PrioritizedMonitorTypes, string NextMonitorErrorCode, bool IsDebugOnError) GetChildTestTypeFlags(ITestEnvelope value)
        {
            var isDebugOnError = false;
            var nextMonitorErrorCode = string.Empty;
            IEnumerable<AvailableMonitorTypeFlags> debugOnErrors = new List<AvailableMonitorTypeFlags>();
            // First() throws when no monitor types are prioritized.
            var currentHarmonyMonitor = GetPrioritizedMonitorTypes(value).First();

            try
            {
                var debugOnErrorRules = DebugOnErrorRuleSetFactory.Create(currentHarmonyMonitor);
                if (debugOnErrorRules == null) return (debugOnErrors, string.Empty, isDebugOnError);

                // Stays None when the primary monitor reported no error code, which still lets the
                // child-request path run.
                var errorType = ErrorType.None;

                // isError is kept separately because the primary-error path needs both a true
                // result and a non-blank code.
                var isError = TryGetErrorCode(value, currentHarmonyMonitor, out var currentHarmonyMonitorErrorCode);
                if (!string.IsNullOrWhiteSpace(currentHarmonyMonitorErrorCode))
                    errorType = debugOnErrorRules.GetErrorType(currentHarmonyMonitorErrorCode);

                // The child-request path wins. A primary error of another type falls through to
                // the primary-error path, which also needs EnableDebugOnError.
                if (IsDebugOnErrorChildEnabled(value) && (errorType == ErrorType.Timeout || errorType == ErrorType.None))
                {
                    (debugOnErrors, nextMonitorErrorCode, isDebugOnError) = EvaluateDebugOnErrorForChildRequest(value, debugOnErrorRules);
                }
                else if (IsDebugOnErrorEnabled(value) && isError && !string.IsNullOrWhiteSpace(currentHarmonyMonitorErrorCode))
                {
                    // ToList evaluates the rules inside the try block.
                    debugOnErrors = debugOnErrorRules.Evaluate(currentHarmonyMonitorErrorCode).ToList();
                }
            }
            catch (ComponentNotRegisteredException)
            {
                // A monitor type missing from the container is absorbed through a hook that does
                // nothing here. The values assigned so far are returned, which are the empty
                // defaults when Create threw.
                HandleDebugOnErrorForUnregisteredMonitor(currentHarmonyMonitor.ToString(), "This monitor is not registered for debug on error processing in harmony rule engine.");
            }

            return (debugOnErrors, nextMonitorErrorCode, isDebugOnError);
        }

        public IList<ITestEnvelope> GetDebugOnErrorTests(ITestEnvelope testEnvelope)
        {
            var debugOnErrorTests = GetChildTestEnvelopes(testEnvelope);
            foreach (var debugOnErrorTest in debugOnErrorTests)
            {
                // The cast expects every built envelope to also implement ITestEnvelopeMutable;
                // otherwise it throws InvalidCastException.
                var testEnvelopeMutable = (ITestEnvelopeMutable)debugOnErrorTest;
                // Stored as the string form of true, "True".
                testEnvelopeMutable.ContextSettings["Is-Debug-on-Error-Test"] = true.ToString();
                var currentHarmonyMonitor = GetPrioritizedMonitorTypes(testEnvelope).First();
                // All three conditions are required: a DnsTraversal parent, a DnsDirect child, and
                // a non-empty PingOverride on the parent's test.
                if (currentHarmonyMonitor.HasFlag(AvailableMonitorTypeFlags.DnsTraversal) && debugOnErrorTest.GetMonitorTypeBitFlags().HasFlag(AvailableMonitorTypeFlags.DnsDirect) && !string.IsNullOrEmpty(testEnvelope.Test.Test.PingOverride))
                {
                    UpdateChildTestUrlForDnsDirectTests(debugOnErrorTest, testEnvelope);
                }
            }

            return debugOnErrorTests;
        }

        /// <summary>
        /// Extension point for derived classes; the base version does nothing.
        /// </summary>
        protected virtual void HandleDebugOnErrorForUnregisteredMonitor(string monitorType, string message)
        {
        }

        private string ExtractHostNameFromChildUrl(string childUrlOrHost)
        {
            var hostName = childUrlOrHost;
            if (Uri.TryCreate(childUrlOrHost, UriKind.Absolute, out var childurl))
                hostName = childurl.Host;

            return hostName;
        }

        /// <summary>
        /// Collects every metric in the first monitor result's steps that carries a waterfall error
        /// code, in step and metric order. The host address and URL become empty strings when
        /// absent. The result is an empty list when the results, monitor results or steps are null
        /// or empty.
        /// </summary>
        private List<(string Error, string HostAddress, string Url)> GetChildRequestErrors(ITestEnvelope value)
        {
            var childRequestErrors = new List<(string error, string hostAddress, string url)>();

            var testResults = value.GetTestResults();

            if (testResults != null && testResults.MonitorResults !=null && testResults.MonitorResults.Any() && testResults.MonitorResults.FirstOrDefault() != null && testResults.MonitorResults.First().StepResults != null &&  testResults.MonitorResults.First().StepResults.Any())
            {
                foreach (var steps in testResults.MonitorResults.First().StepResults)
                {
                    var erroredMetrics = steps.Metrics.Where(metric => metric.MetricData.ContainsKey("common.results.waterfall.error-code"));
                    foreach (var metric in erroredMetrics)
                    {
                        childRequestErrors.Add((metric.MetricData["common.results.waterfall.error-code"].ToString(), metric.MetricData.ContainsKey("common.results.host.address") ? metric.MetricData["common.results.host.address"].ToString() : string.Empty,   metric.MetricData.ContainsKey("common.results.waterfall.url") ? metric.MetricData["common.results.waterfall.url"].ToString() : string.Empty));
                    }
                }
            }

            return childRequestErrors;
        }

        /// <summary>
        /// Prefers the DNS server IP address over the server name and returns null when neither is
        /// present. It expects at least one monitor result and one step result.
        /// </summary>
        private string GetHostOrIpAddressForDnsDirect(ITestEnvelope testEnvelope)
        {
            string? dnsDirectHostOrIPAddress = null;

            var otherData = testEnvelope.GetTestResults().MonitorResults[0]?.StepResults[0]?.OtherData;
            if (otherData != null && otherData.Any())
            {
                // The address counts only when stored as an IPAddress, and the name only when
                // stored as a string.
                if (otherData.TryGetValue<IPAddress>("cp-dns.results.server.address", out var ipDest))
                    dnsDirectHostOrIPAddress = ipDest.ToString();
                if (string.IsNullOrEmpty(dnsDirectHostOrIPAddress) && otherData.TryGetValue<string>("cp-dns.results.server.name", out var  hostDest))
                    dnsDirectHostOrIPAddress = hostDest;
            }

            return dnsDirectHostOrIPAddress;
        }

        private (IEnumerable<AvailableMonitorTypeFlags> PrioritizedMonitorTypes, string NextMonitorErrorCode, bool IsDebugOnError)
            EvaluateDebugOnErrorForChildRequest(ITestEnvelope value, IRuleSet debugOnErrorRules)
        {
            var isDebugOnError = false;
            var nextMonitorErrorCode = string.Empty;
            var debugOnErrors = new List<AvailableMonitorTypeFlags>();

            var childRequestErrors = GetChildRequestErrors(value);
            // Only errors that the rule set classifies as something other than None activate
            // debug-on-error. Of these, only the first is used below.
            var errorsActivatingDoE = childRequestErrors.Where(err => debugOnErrorRules.GetErrorType(err.Error) != ErrorType.None).ToList();

            if (errorsActivatingDoE.Any())
            {
                isDebugOnError = true;
                var errorType = debugOnErrorRules.GetErrorType(errorsActivatingDoE[0].Error);
                debugOnErrors = debugOnErrorRules.Evaluate(errorsActivatingDoE[0].Error).ToList();
                nextMonitorErrorCode = string.IsNullOrWhiteSpace(errorsActivatingDoE[0].HostAddress) ? ExtractHostNameFromChildUrl(errorsActivatingDoE[0].Url) : errorsActivatingDoE[0].HostAddress;

                // A timeout with no host address discards the rule output and runs a single
                // DnsTrace test instead.
                if (string.IsNullOrWhiteSpace(errorsActivatingDoE[0].HostAddress) && errorType == ErrorType.Timeout)
                    debugOnErrors = new List<AvailableMonitorTypeFlags> { DnsTraceMonitorFlag };
            }

            return (debugOnErrors, nextMonitorErrorCode, isDebugOnError);        
        }

        private void UpdateChildTestUrlForDnsDirectTests(ITestEnvelope debugOnErrorTest, ITestEnvelope testEnvelope)
        {
            var hostOrIpAddress = GetHostOrIpAddressForDnsDirect(testEnvelope);
            if (!string.IsNullOrEmpty(hostOrIpAddress))
            {
                // Only the host of the child's first URL is replaced; scheme, port and path are
                // kept.
                var childTestUrlBuilder = new UriBuilder(debugOnErrorTest.Test.Test.Urls[0]) { Host = hostOrIpAddress };
                IList<Uri> urlList = new List<Uri> { childTestUrlBuilder.Uri };
                var childTestWithUrl = (ITestSettingsMutable)(debugOnErrorTest.Test.Test);
                // Assumes the child's test settings are mutable. All of its URLs are replaced by
                // the single rewritten one.
                childTestWithUrl.Urls = urlList;
            }
        }

        /// <summary>
        /// Gates the primary-error path.
        /// </summary>
        private bool IsDebugOnErrorEnabled(ITestEnvelope value) => value.HasTestFlag(AvailableTestFlag.EnableDebugOnError);

        /// <summary>
        /// Gates the child-request path, which is checked first.
        /// </summary>
        private bool IsDebugOnErrorChildEnabled(ITestEnvelope value) => value.HasTestFlag(AvailableTestFlag.EnableDebugOnErrorChild);
    }
}
