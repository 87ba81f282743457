/*
 * One content-zone rule: a rule type, a regex pattern with its flags, and rule flags, in read-only
 * and settable forms.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederContentZoneRuleDataContract
    {
        AvailableContentZoneRuleType ContentZoneRuleType { get; }
        int Id { get; }
        /// <summary>
        /// AvailableRegexFlag is the project's own enum, not
        /// System.Text.RegularExpressions.RegexOptions, so it is not directly a value for building
        /// a Regex.
        /// </summary>
        AvailableRegexFlag RegexFlags { get;  }
        string RegexPattern { get; }
        AvailableContentZoneRuleFlags RuleFlags { get; }
    }

    public interface IFeederContentZoneRuleDataContractMutable
    {
        AvailableContentZoneRuleType ContentZoneRuleType { get; set; }
        int Id { get; set; }
        AvailableRegexFlag RegexFlags { get; set; }
        string RegexPattern { get; set; }
        AvailableContentZoneRuleFlags RuleFlags { get; set; }
    }
}
