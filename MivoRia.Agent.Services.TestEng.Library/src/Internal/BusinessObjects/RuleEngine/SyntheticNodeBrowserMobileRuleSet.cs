/*
 * Supplies the rule set for BrowserMobile monitors, taking every rule from
 * AbstractWebBrowserRuleset and fixing only the monitor type flag.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodeBrowserMobileRuleSet : AbstractWebBrowserRuleset
{
    public SyntheticNodeBrowserMobileRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        // Runs after the base constructor; BrowserMobile is also this class's Autofac key.
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.BrowserMobile);
    }

    protected override ISet<Rule> Rules { get; set; }
}
