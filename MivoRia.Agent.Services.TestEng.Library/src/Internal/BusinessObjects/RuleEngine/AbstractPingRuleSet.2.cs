/*
 * Declares the ping monitor's error table of nine rules, one per key, which SetupRules builds when
 * the base constructor runs. Rules is not implemented here, so a concrete subclass must supply it.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

//PING monitor rule set
namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    internal abstract class AbstractPingRuleSet : AbstractRuleSet
    {
        public AbstractPingRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
        {
        }

        protected override void SetupRules()
        {
            // Unlike the other tables, no key lists TracerouteUdp. Four host and address keys map
            // to Dns with ErrorType.Dns, four reachability keys map to TracerouteIcmp with
            // Connect, and "cp-ping.results.error.timeout" maps to TracerouteIcmp with Timeout.
            // Evaluate therefore returns at most one flag here; destination-unreachable, for
            // example, gives just TracerouteIcmp. Assigning a new set discards earlier additions,
            // so policy rules must be merged afterwards.
            Rules = new HashSet<Rule>
            {
                #region cp-ping.results.error.hostname-too-long

                new Rule("cp-ping.results.error.hostname-too-long", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),

                #endregion

                #region cp-ping.results.error.invalid-host-address

                new Rule("cp-ping.results.error.invalid-host-address", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),

                #endregion
                #region common.results.error.other.invalid-url

                new Rule("common.results.error.other.invalid-url", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),

                #endregion

                #region cp-ping.results.error.resolution-failed

                new Rule("cp-ping.results.error.resolution-failed", ErrorType.Dns, AvailableMonitorTypeFlags.Dns),

                #endregion

                #region cp-ping.results.error.address-failure

                new Rule("cp-ping.results.error.address-failure", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ping.results.error.destination-unreachable

                new Rule("cp-ping.results.error.destination-unreachable", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ping.results.error.network-unreachable

                new Rule("cp-ping.results.error.network-unreachable", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ping.results.error.destination-unrecognized

                new Rule("cp-ping.results.error.destination-unrecognized", ErrorType.Connect, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion

                #region cp-ping.results.error.timeout

                new Rule("cp-ping.results.error.timeout", ErrorType.Timeout, AvailableMonitorTypeFlags.TracerouteIcmp),

                #endregion
            };
        }
    }
}
