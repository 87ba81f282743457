/*
 * Supplies the rule set registered under the Web key, inheriting its rules from AbstractWebRuleSet
 * and setting only the monitor type flag.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodeSingleObjectRuleSet : AbstractWebRuleSet
{
    public SyntheticNodeSingleObjectRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        // The flag is Web, which matches this class's key in the module.
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.Web);
    }

    protected override ISet<Rule> Rules { get; set; }
}
