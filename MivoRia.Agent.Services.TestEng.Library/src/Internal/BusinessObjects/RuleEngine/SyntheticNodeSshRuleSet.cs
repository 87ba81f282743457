/*
 * Debug-on-error rule set for SSH tests, pairing SSH and common error codes with an error category
 * and a follow-up monitor type. DNS-resolution and invalid-host errors pair with a ping test.
 * Connection, handshake, command-execution and too-much-time errors pair with both a traceroute
 * and a TCP port test. The constructor passes the rules policy to the base class and then updates
 * the rules from that policy under the SshTest monitor type.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    /// <summary>
    /// SyntheticNodeSshRuleSet
    /// </summary>
    internal class SyntheticNodeSshRuleSet : AbstractRuleSet
    {
        public SyntheticNodeSshRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
        {
            UpdateRulesFromPolicy(AvailableMonitorTypeFlags.SshTest);
        }

        /// <summary>
        /// Rules specific for SyntheticNodeSshRuleSet
        /// </summary>
        protected override ISet<Rule> Rules { get; set; }

        /// <summary>
        /// Setting up SyntheticNodeSsh Rules.
        /// </summary>
        protected override void SetupRules()
        {
            // Each connect-category code is listed twice, once with Traceroute and once with
            // TcpPort, so one such error code is tied to two monitor types; for example,
            // "common.results.error.cannot-connect" appears with both. The too-much-time code is
            // filed under Connect, not Timeout.
            Rules = new HashSet<Rule>
            {
                new Rule("common.results.error.dns-resolution-failure",ErrorType.Dns, AvailableMonitorTypeFlags.PingTest),
                new Rule("cp-ssh.results.error.invalid-host", ErrorType.Dns, AvailableMonitorTypeFlags.PingTest),

                new Rule("cp-ssh.results.error.command-execution-failed", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ssh.results.error.handshake-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("cp-ssh.results.error.handshake-timeout", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.cannot-connect", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),
                new Rule("common.results.error.other.too-much-time", ErrorType.Connect, AvailableMonitorTypeFlags.Traceroute),

                new Rule("cp-ssh.results.error.command-execution-failed", ErrorType.Connect, AvailableMonitorTypeFlags.TcpPort),
                new Rule("cp-ssh.results.error.handshake-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TcpPort),
                new Rule("cp-ssh.results.error.handshake-timeout", ErrorType.Connect, AvailableMonitorTypeFlags.TcpPort),
                new Rule("common.results.error.cannot-connect", ErrorType.Connect, AvailableMonitorTypeFlags.TcpPort),
                new Rule("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TcpPort),
                new Rule("common.results.error.other.too-much-time", ErrorType.Connect, AvailableMonitorTypeFlags.TcpPort),
            };
        }
    }
}
