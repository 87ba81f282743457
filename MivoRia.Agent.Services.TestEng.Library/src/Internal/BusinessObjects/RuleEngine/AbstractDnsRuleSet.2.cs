/*
 * Declares the DNS monitor's error table: sixteen error keys, each paired with both TracerouteUdp
 * and TracerouteIcmp as child monitor types, for thirty-two rules in all. The base constructor
 * calls SetupRules, so the set is built before any derived constructor body runs. Evaluate then
 * returns the child types listed for a key, and GetErrorType returns the key's category. This
 * class does not implement the abstract Rules property, so a concrete subclass must supply the
 * storage that SetupRules writes into.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

//DNS monitor rule set

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    /// <summary>
    /// As built here, every key pairs with both TracerouteUdp and TracerouteIcmp, so Evaluate
    /// returns a two-element list for any of them and an empty list for any other key. Every rule
    /// carries ErrorType.Dns except "cp-dns.results.error.timeout". GetErrorType therefore returns
    /// Timeout for that key and Dns for, say, "cp-dns.results.error.refused".
    /// </summary>
    internal abstract class AbstractDnsRuleSet : AbstractRuleSet
    {
        /// <summary>
        /// Only forwards the policy. The base rejects null with ArgumentNullException and then
        /// fills Rules through SetupRules, so Rules is already populated when this body runs.
        /// </summary>
        public AbstractDnsRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
        {
        }

        /// <summary>
        /// Assigns a new set rather than adding to the existing one, so any rules merged earlier
        /// through UpdateRulesFromPolicy would be dropped; a policy merge has to run after this.
        /// Lookups compare keys with ordinal, case-sensitive ==, so the string inside each Rule
        /// must match the incoming key, not the region label above it. For example, the NXDomain
        /// block answers only to "cp-dns.results.error.nx-domain", and the yx-rr-set block only to
        /// "cp-dns.results.error.yxrr-set". The rules after the final-result marker are matched the
        /// same way as the ones in regions; the marker only groups them.
        /// </summary>
        protected override void SetupRules()
        {
            // DNS
            Rules = new HashSet<Rule>
            {
                #region cp-dns.results.error.nameserver-resolution-failure

                new Rule("cp-dns.results.error.nameserver-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.nameserver-resolution-failure", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-dns.results.error.nameserver-unreachable

                new Rule("cp-dns.results.error.nameserver-unreachable", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.nameserver-unreachable", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-dns.results.error.form-err

                new Rule("cp-dns.results.error.form-err", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.form-err", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-dns.results.error.serv-fail

                new Rule("cp-dns.results.error.serv-fail", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.serv-fail", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-dns.results.error.NXDomain

                new Rule("cp-dns.results.error.nx-domain", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.nx-domain", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-dns.results.error.not-imp

                new Rule("cp-dns.results.error.not-imp", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.not-imp", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-dns.results.error.refused

                new Rule("cp-dns.results.error.refused", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.refused", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-dns.results.error.yx-domain

                new Rule("cp-dns.results.error.yx-domain", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.yx-domain", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-dns.results.error.yx-rr-set

                new Rule("cp-dns.results.error.yxrr-set", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.yxrr-set", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-dns.results.error.nxrr-set

                new Rule("cp-dns.results.error.nxrr-set", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.nxrr-set", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-dns.results.error.not-auth

                new Rule("cp-dns.results.error.not-auth", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.not-auth", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-dns.results.error.not-zone

                new Rule("cp-dns.results.error.not-zone", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.not-zone", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                //----FINAL RESULT OF INTERMEDIARY ERROR CODES
                new Rule("cp-dns.results.error.missing-host", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.missing-host", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-dns.results.error.nameserver-resolution-timeout", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.nameserver-resolution-timeout", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-dns.results.error.no-valid-answers", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.no-valid-answers", ErrorType.Dns, AvailableMonitorTypeFlags.TracerouteIcmp),

                new Rule("cp-dns.results.error.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.TracerouteUdp),
                new Rule("cp-dns.results.error.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.TracerouteIcmp)
            };
        }
    }
}
