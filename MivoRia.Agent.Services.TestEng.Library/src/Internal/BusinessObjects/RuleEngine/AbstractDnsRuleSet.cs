/*
 * Fills the rule table for the DNS check: each error key is mapped to an error category and to the
 * follow-up monitor types that AbstractRuleSet.Evaluate returns for it. Every key is listed twice,
 * once with Ping and once with Traceroute, so both come back for any listed key, and no rule here
 * names a Dns follow-up monitor. All keys are typed ErrorType.Dns except the plain timeout key,
 * which is ErrorType.Timeout. The base constructor stores the policy and then calls SetupRules
 * once, so the table exists before any derived constructor body runs.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    /// <summary>
    /// Rules is not overridden here, so a concrete subclass must provide the property that
    /// SetupRules assigns; lookups and policy merging come unchanged from AbstractRuleSet.
    /// </summary>
    internal abstract class AbstractDnsRuleSet : AbstractRuleSet
    {
        /// <summary>
        /// Only forwards the policy; the base constructor rejects null with ArgumentNullException
        /// and then calls SetupRules.
        /// </summary>
        public AbstractDnsRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy) { }

        /// <summary>
        /// Assigns a new set instead of adding to an existing one, so anything placed in Rules
        /// before this call is discarded.
        /// </summary>
        protected override void SetupRules()
        {
            // Keys are matched by exact string equality. Example: "cp-dns.results.error.nx-domain"
            // yields Ping and Traceroute from Evaluate and ErrorType.Dns from GetErrorType, while
            // "cp-dns.results.error.timeout" yields the same two monitor types but
            // ErrorType.Timeout; a key not listed yields an empty list and ErrorType.None.
            Rules = new HashSet<Rule>

            {
                new Rule("cp-dns.results.error.nameserver-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.nameserver-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.nameserver-unreachable", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.nameserver-unreachable", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.form-err", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.form-err", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.serv-fail", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.serv-fail", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.nx-domain", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.nx-domain", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.not-imp", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.not-imp", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.refused", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.refused", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.yx-domain", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.yx-domain", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.yxrr-set", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.yxrr-set", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.nxrr-set", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.nxrr-set", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.not-auth", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.not-auth", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.not-zone", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.not-zone", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.missing-host", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.missing-host", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.nameserver-resolution-timeout", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.nameserver-resolution-timeout", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.no-valid-answers", ErrorType.Dns, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.no-valid-answers", ErrorType.Dns, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-dns.results.error.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-dns.results.error.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Traceroute),
            };
        }
    }
}
