/*
 * Supplies the transport check's rule table and, unlike the DNS, FTP, ping and web-browser rule
 * sets, implements Rules itself. Host-name keys map to ErrorType.Dns with a Dns follow-up monitor.
 * Connection and socket failures, including connect-timeout, map to Connect, and TLS failures,
 * including the handshake timeout, map to Ssl, each with both Ping and Traceroute follow-ups.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    internal abstract class AbstractTransportRuleSet : AbstractRuleSet
    {
        public AbstractTransportRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy) { }
        /// <summary>
        /// A plain auto-property: the set assigned by SetupRules is the one that Evaluate and
        /// GetErrorType read and UpdateRulesFromPolicy extends.
        /// </summary>
        protected override ISet<Rule> Rules { get; set; }

        protected override void SetupRules()
        {
            // No key here maps to ErrorType.Timeout: "common.results.error.connect-timeout" gives
            // Connect and "common.results.error.other.tls-handshake-timeout" gives Ssl, each with
            // Ping and Traceroute from Evaluate.
            Rules = new HashSet<Rule>()
            {
                new Rule("common.results.error.dns-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.host-name-too-long", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.missing-host-name-or-address", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.invalid-host-name", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),
                new Rule("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.connect-timeout", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.connect-timeout", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-transport.results.error.socket-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Ping),
                new Rule("cp-transport.results.error.socket-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.secure-authentication-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.secure-authentication-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.other.tls-handshake-timeout", ErrorType.Ssl, AvailableMonitorTypeFlags.Ping),
                new Rule("common.results.error.other.tls-handshake-timeout", ErrorType.Ssl, AvailableMonitorTypeFlags.Traceroute)
            };
        }
    }
}
