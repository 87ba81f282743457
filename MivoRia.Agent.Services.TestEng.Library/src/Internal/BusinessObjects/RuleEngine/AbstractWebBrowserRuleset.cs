/*
 * Supplies the web-browser check's rule table, covering DNS, connection, timeout, missing-response
 * and certificate or TLS errors; it is the only one of these rule sets to use
 * ErrorType.ResponseFailure. DNS and host-name keys appear once with a Dns follow-up monitor, and
 * every other key appears twice so that Evaluate returns both Ping and Traceroute. SetupRules
 * builds the table once during base construction, and AbstractRuleSet answers every lookup from
 * it.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    /// <summary>
    /// Leaves Rules abstract, so a concrete subclass supplies the property that SetupRules fills.
    /// </summary>
    internal abstract class AbstractWebBrowserRuleset : AbstractRuleSet
    {
        /// <summary>
        /// Protected, while the other rule sets have public constructors; because the class is
        /// abstract, only derived constructors can call it either way.
        /// </summary>
        protected AbstractWebBrowserRuleset(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy) { }

        /// <summary>
        /// Replaces Rules with a new set each time it runs, so rules merged from the policy before
        /// that call are dropped; it runs once from the base constructor, before derived
        /// constructor bodies.
        /// </summary>
        protected override void SetupRules()
        {
            // Timeout-like keys are split by category: too-much-time-request, connect-timeout and
            // other.too-much-time are Timeout, while other.tls-handshake-timeout is Ssl along with
            // the certificate keys. Example: "common.results.error.ssl-cert-revoked" gives Ping
            // and Traceroute from Evaluate and ErrorType.Ssl from GetErrorType;
            // "common.results.error.other.missing-return-code" gives the same monitors with
            // ResponseFailure; "common.results.error.other.dns-failure" gives only Dns with
            // ErrorType.Dns. Because every key in a pair shares one category, GetErrorType gets
            // the same answer whichever matching rule it reads first.
            Rules = new HashSet<Rule>()
            {
                new Rule("common.results.error.dns-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.host-name-too-long", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.invalid-host-name", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.missing-host-name-or-address", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.other.dns-failure", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.cannot-connect", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.cannot-connect", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.other.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.other.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.server-closed-connection", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.server-closed-connection", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.too-much-time-request", ErrorType.Timeout, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.too-much-time-request", ErrorType.Timeout, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.connect-timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.connect-timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.other.too-much-time", ErrorType.Timeout, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.other.too-much-time", ErrorType.Timeout, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.other.missing-return-code", ErrorType.ResponseFailure, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.other.missing-return-code", ErrorType.ResponseFailure, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.other-certificate-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.other-certificate-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.other.tls-handshake-timeout", ErrorType.Ssl, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.other.tls-handshake-timeout", ErrorType.Ssl, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.ssl-cert-authority-invalid", ErrorType.Ssl, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.ssl-cert-authority-invalid", ErrorType.Ssl, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.ssl-cert-cn-invalid", ErrorType.Ssl, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.ssl-cert-cn-invalid", ErrorType.Ssl, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.ssl-cert-date-invalid", ErrorType.Ssl, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.ssl-cert-date-invalid", ErrorType.Ssl, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.ssl-cert-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.ssl-cert-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.ssl-cert-revoked", ErrorType.Ssl, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.ssl-cert-revoked", ErrorType.Ssl, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.other-ssl-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.other-ssl-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.Traceroute)
            };
        }
    }
}
