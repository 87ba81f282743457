/*
 * Supplies the rule set registered under WebApi, inheriting its rules from AbstractWebRuleSet and
 * setting only the monitor type flag.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodeEmulatedApiRuleSet : AbstractWebRuleSet
{
    public SyntheticNodeEmulatedApiRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        // The flag is WebApi, the key this class is resolved by, even though the class name says
        // emulated API.
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.WebApi);
    }

    protected override ISet<Rule> Rules { get; set; }
}
