/*
 * Settable twin of the content zone rule; RegexFlags stays nullable, so null can be kept apart
 * from any flag value.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederContentZoneRuleDataContractMutable
    {
        AvailableContentZoneRuleType ContentZoneRuleType { get; set; }
        int Id { get; set; }
        AvailableRegexFlag? RegexFlags { get; set; }
        string RegexPattern { get; set; }
        AvailableContentZoneRuleFlags RuleFlags { get; set; }
    }
}
