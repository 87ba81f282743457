/*
 * Supplies the FTP check's rule table: each error key is mapped to an error category and to the
 * follow-up monitor types that AbstractRuleSet.Evaluate returns for it. Host-name and
 * DNS-resolution keys appear once, pointing to a Dns follow-up monitor. Connection,
 * authentication, transfer and timeout keys appear twice, once for Ping and once for Traceroute.
 * The table is built by SetupRules during base construction and can later be extended through
 * UpdateRulesFromPolicy.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    /// <summary>
    /// Leaves Rules abstract, so a concrete subclass supplies the property; Evaluate, GetErrorType
    /// and UpdateRulesFromPolicy are inherited as they are.
    /// </summary>
    internal abstract class AbstractFtpRuleSet : AbstractRuleSet
    {
        /// <summary>
        /// AbstractRuleSet null-checks and stores the policy before it calls SetupRules, so an
        /// override of SetupRules can already read DebugOnErrorRulesPolicy.
        /// </summary>
        public AbstractFtpRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy) { }

        /// <summary>
        /// Runs from the base constructor, before the body of any derived constructor, so it cannot
        /// rely on state those bodies set up. Rules added through UpdateRulesFromPolicy before a
        /// later call here would be lost, because a fresh set replaces the old one.
        /// </summary>
        protected override void SetupRules()
        {
            // The category follows the failure: every key ending in timeout, and the too-much-time
            // key, is ErrorType.Timeout, and every other non-DNS key, including the authentication
            // and TLS authentication failures, is ErrorType.Connect. Example:
            // "cp-ftp.results.error.download.timeout" gives Ping and Traceroute from Evaluate and
            // Timeout from GetErrorType; "common.results.error.invalid-host-name" gives only Dns
            // and ErrorType.Dns. Some common keys are typed differently in other rule sets, such
            // as connect-timeout and secure-authentication-failure, so each set answers only from
            // its own table.
            Rules = new HashSet<Rule>()
            {
                new Rule("common.results.error.missing-host-name-or-address", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.host-name-too-long", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.invalid-host-name", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.dns-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.connect-timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.connect-timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.other.too-much-time", ErrorType.Timeout, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.other.too-much-time", ErrorType.Timeout, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.secure-authentication-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.secure-authentication-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.command-failure.authentication", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.command-failure.authentication", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.command-failure.authentication-tls", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.command-failure.authentication-tls", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.upload.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.upload.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.upload.failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.upload.failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.upload.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.upload.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.file-size.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.file-size.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.file-size.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.file-size.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.file-size.failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.file-size.failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.download.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.download.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.download.failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.download.failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.download.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.download.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.delete.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.delete.connection-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.delete.failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.delete.failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.delete.file-not-allowed", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.delete.file-not-allowed", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ftp.results.error.delete.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-ftp.results.error.delete.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.Traceroute)
            };
        }
    }
}
