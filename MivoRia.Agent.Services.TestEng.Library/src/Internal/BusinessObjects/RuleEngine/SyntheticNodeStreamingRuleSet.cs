/*
 * Debug-on-error rule set for streaming tests that defines no rules of its own in this class: it
 * builds on AbstractWebBrowserRuleset and, once constructed, updates its rules from the policy
 * under the StreamingTestEx monitor type.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    /// <summary>
    /// SyntheticNodeStreamingRuleSet
    /// </summary>
    internal class SyntheticNodeStreamingRuleSet : AbstractWebBrowserRuleset
    {
        /// <summary>
        /// Constructor for SyntheticNodeStreamingRuleSet
        /// </summary>
        /// <param name="debugOnErrorRulesPolicy"></param>
        public SyntheticNodeStreamingRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy):base(debugOnErrorRulesPolicy)
        {
            UpdateRulesFromPolicy(AvailableMonitorTypeFlags.StreamingTestEx);
        }

        protected override ISet<Rule> Rules { get; set; }
    }
}
