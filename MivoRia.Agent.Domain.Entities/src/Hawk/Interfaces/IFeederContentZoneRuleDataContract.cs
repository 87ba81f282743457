/*
 * Exposes a get-only content zone rule: a rule type, a regex pattern with nullable regex flags,
 * and a set of rule flags.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederContentZoneRuleDataContract
    {
        AvailableContentZoneRuleType ContentZoneRuleType { get; }
        int Id { get; }
        AvailableRegexFlag? RegexFlags { get; }
        string RegexPattern { get; }
        AvailableContentZoneRuleFlags RuleFlags { get; }
    }
}
