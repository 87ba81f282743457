/*
 * Supplies the rule set for Sftp monitors; like the Ftp set it inherits from AbstractFtpRuleSet
 * and fixes only the monitor type.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

internal class SyntheticNodeSftpRuleSet : AbstractFtpRuleSet
{
    public SyntheticNodeSftpRuleSet(IDebugOnErrorRulesPolicy debugOnErrorRulesPolicy) : base(debugOnErrorRulesPolicy)
    {
        // Runs after the base constructor; Sftp is the key this class is resolved by.
        UpdateRulesFromPolicy(AvailableMonitorTypeFlags.Sftp);
    }

    protected override ISet<Rule> Rules { get; set; }
}
