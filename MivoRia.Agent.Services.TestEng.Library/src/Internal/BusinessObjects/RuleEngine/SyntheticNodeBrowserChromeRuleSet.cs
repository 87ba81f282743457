/*
 * Supplies the rule set for BrowserChrome monitors; it adds no rules itself and only fixes the
 * monitor type that the inherited AbstractWebBrowserRuleset logic is given.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodeBrowserChromeRuleSet : AbstractWebBrowserRuleset
{
    public SyntheticNodeBrowserChromeRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        // Runs after the base constructor; the flag equals this class's key in the module.
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.BrowserChrome);
    }

    protected override ISet<Rule> Rules { get; set; }
}
