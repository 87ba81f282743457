/*
 * Supplies the rule set for Ftp monitors; rule handling is inherited from AbstractFtpRuleSet,
 * which the Sftp variant shares.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodeFtpRuleSet : AbstractFtpRuleSet
{
    public SyntheticNodeFtpRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        // Runs after the base constructor; Ftp is also this class's registration key.
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.Ftp);
    }

    protected override ISet<Rule> Rules { get; set; }
}
