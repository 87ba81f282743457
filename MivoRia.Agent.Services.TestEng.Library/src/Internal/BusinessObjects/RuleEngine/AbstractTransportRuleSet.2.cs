/*
 * Declares the transport monitor's error table of nine keys and fourteen rules. Unlike the other
 * tables, it also implements the Rules storage itself. The base constructor calls SetupRules,
 * which assigns that auto-property before this class's constructor body runs; Evaluate and
 * GetErrorType then read it.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

//TRANSPORT monitor rule set
namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    internal abstract class AbstractTransportRuleSet : AbstractRuleSet
    {
        public AbstractTransportRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
        {
        }

        /// <summary>
        /// An auto-property's backing field needs no setup from this class's constructor. Setting
        /// it from the base constructor's early SetupRules call therefore works before that
        /// constructor body has run.
        /// </summary>
        protected override ISet<Rule> Rules { get; set; }

        protected override void SetupRules()
        {
            // Four host-name keys map to Dns with ErrorType.Dns. The unknown-connect-failure,
            // connect-timeout and socket-failure keys map to both traceroute types with Connect,
            // and the two TLS-related keys map to both with Ssl. So
            // GetErrorType("common.results.error.secure-authentication-failure") returns Ssl here
            // but Connect in the FTP table, while Evaluate gives TracerouteUdp and TracerouteIcmp
            // in both. Assigning a new set drops anything added earlier, so policy rules go in
            // after this.
            Rules = new HashSet<Rule>
            {
                #region common.results.error.dns-resolution-failure

                new Rule("common.results.error.dns-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),

                #endregion

                #region common.results.error.host-name-too-long

                new Rule("common.results.error.host-name-too-long", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),

                #endregion

                #region common.results.error.missing-host-name-or-address

                new Rule("common.results.error.missing-host-name-or-address", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),

                #endregion

                #region common.results.error.invalid-host-name

                new Rule("common.results.error.invalid-host-name", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),

                #endregion

                #region common.results.error.unknown-connect-failure

                new Rule("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("common.results.error.unknown-connect-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region common.results.error.connect-timeout

                new Rule("common.results.error.connect-timeout", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("common.results.error.connect-timeout", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-transport.results.error.socket-failure

                new Rule("cp-transport.results.error.socket-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-transport.results.error.socket-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region common.results.error.secure-authentication-failure

                new Rule("common.results.error.secure-authentication-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("common.results.error.secure-authentication-failure", ErrorType.Ssl, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region common.results.error.other.tls-handshake-timeout

                new Rule("common.results.error.other.tls-handshake-timeout", ErrorType.Ssl, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("common.results.error.other.tls-handshake-timeout", ErrorType.Ssl, AvailableMonitorTypeFlags.TracerouteIcmp)
                
                #endregion
            };
        }
    }
}
