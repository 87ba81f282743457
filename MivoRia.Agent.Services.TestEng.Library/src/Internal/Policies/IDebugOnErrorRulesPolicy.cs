/*
 * Gives, for each primary monitor type, the set of debug-on-error rules configured for it. Because
 * each value is a set, a monitor type holds each equal Rule only once.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies {

    internal interface IDebugOnErrorRulesPolicy {

        [PolicyDescription("Dictionary containing the combination of Primary Monitors and the associated configured rule.")]
        IReadOnlyDictionary<AvailableMonitorTypeFlags, IReadOnlySet<Rule>> MonitorErrorCodeRulesTable { get; }
    }
}
