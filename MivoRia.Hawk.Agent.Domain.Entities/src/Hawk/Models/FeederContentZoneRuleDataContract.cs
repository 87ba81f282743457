/*
 * Describes one content zone rule: a rule type, an id, a regular expression pattern with its regex
 * flag value, and rule flags. A getter-only interface and a get-set interface are both implemented
 * explicitly over the same public properties, so each view reads the values the other writes.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederContentZoneRuleDataContract : IFeederContentZoneRuleDataContract, IFeederContentZoneRuleDataContractMutable
    {
        AvailableContentZoneRuleType IFeederContentZoneRuleDataContract.ContentZoneRuleType => this.ContentZoneRuleType;
        AvailableContentZoneRuleType IFeederContentZoneRuleDataContractMutable.ContentZoneRuleType { get => this.ContentZoneRuleType; set => this.ContentZoneRuleType = value; }
        int IFeederContentZoneRuleDataContract.Id => this.Id;
        int IFeederContentZoneRuleDataContractMutable.Id { get => this.Id; set => this.Id = value; }
        AvailableRegexFlag IFeederContentZoneRuleDataContract.RegexFlags => this.RegexFlags;
        AvailableRegexFlag IFeederContentZoneRuleDataContractMutable.RegexFlags { get => this.RegexFlags; set => this.RegexFlags = value; }
        /// <summary>
        /// The pattern is kept as a plain string. Nothing here compiles or validates it, so an
        /// invalid or null pattern is accepted without error.
        /// </summary>
        string IFeederContentZoneRuleDataContract.RegexPattern => this.RegexPattern;
        string IFeederContentZoneRuleDataContractMutable.RegexPattern { get => this.RegexPattern; set => this.RegexPattern = value; }
        AvailableContentZoneRuleFlags IFeederContentZoneRuleDataContract.RuleFlags => this.RuleFlags;
        AvailableContentZoneRuleFlags IFeederContentZoneRuleDataContractMutable.RuleFlags { get => this.RuleFlags; set => this.RuleFlags = value; }


        /// <summary>
        /// With no initializer, the enum properties start at their zero value and RegexPattern
        /// starts at null.
        /// </summary>
        public AvailableContentZoneRuleType ContentZoneRuleType { get; set; }
        public int Id { get; set; }
        public AvailableRegexFlag RegexFlags { get; set; }
        public string RegexPattern { get; set; }
        public AvailableContentZoneRuleFlags RuleFlags { get; set; }
    }
}
