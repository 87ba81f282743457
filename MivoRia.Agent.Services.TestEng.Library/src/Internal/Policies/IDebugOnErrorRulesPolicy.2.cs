/*
 * Policy table mapping each primary monitor type to a read-only set of Rule. Rule sets receive
 * this policy in their constructors and update from it under their own monitor type.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface IDebugOnErrorRulesPolicy
    {
        [PolicyDescription("Dictionary containing the combination of Primary Monitors and the associated configured rule.")]
        IReadOnlyDictionary<AvailableMonitorTypeFlags, IReadOnlySet<Rule>> MonitorErrorCodeRulesTable { get; }
    }
}
